/*
 * Opens the main database through the base data layer and builds an object-type-number-to-class
 * map. It registers which entity types carry per-location mappings or properties, and opens one
 * LocationDataLayer per location database. From those it hands out shared or fresh units of work
 * for the main store, an in-memory store and each location. GetDictionary runs before the instance
 * exists, because the base constructor needs the metadata; it adds extra string members for link
 * and set columns. The constructors then call Default, which fills the type map, the location
 * registrations, the location layers and the in-memory layer in that order. Dispose releases the
 * units of work, location layers and licence table before the base layer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Security.Principal;
using System.Threading.Tasks;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Helpers;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpo.Metadata.Helpers;
using NLog;
using sytevel.Common.Core;
using sytevel.Common.Core.CloudService.Interfaces;
using sytevel.Common.Core.Extensions;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.DB;
using sytevel.Common.Core.Xpo.Service;
using sytevel.Common.Extensions;
using sytevel.Common.SYREVAN.Contexts;
using sytevel.Common.SYREVAN.Daten;
using sytevel.Config.Service.SYREVAN.Database;
using sytevel.Core.bl.XPO.KTR302;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.CS;
using sytevel.Core.bl.XPO.TZalravia.DB;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Core.bl.XPO.TZalravia.RS;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;
using sytevel.Core.bl.XPO.TZalravia.UM;
using sytevel.Service.Core.Xpo.Ads;
using DBEntity = sytevel.Core.bl.XPO.TZalravia.DB.DBEntity;
using DBObjectTypeAttribute = sytevel.Core.bl.XPO.TZalravia.Attributes.DBObjectTypeAttribute;

namespace sytevel.Core.bl.XPO.TZalravia.Database;

public class TZalraviaDataLayer : AdsDataLayer, ITZalraviaDataLayer, ISupportInMemoryDataLayer
{
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

    public const string OBJECTTYPE_TABLE = "_XPObjectType";

    /// <summary>
    /// Shared unit of work on this layer, created lazily by VersionInfo, CurrentUser or
    /// SetCurrentUser, whichever runs first, and disposed in Dispose.
    /// </summary>
    private UnitOfWork unitOfWork;

    /// <summary>
    /// Cache of one unit of work per location identity, filled by GetDefaultLocationUnitOfWorkById;
    /// the keys use the caller's spelling, while layer lookup ignores case.
    /// </summary>
    private readonly ConcurrentDictionary<string, UnitOfWork> standortUnitOfWorks = new();

    private Ktr302Controller ktr302Controller;

    private VersionInfo versionInfo;

    private List<Type> locationMappingTypes;

    private List<Type> locationPropertiesTypes;

    private List<LocationDataLayer> locationDataLayers;

    /// <summary>
    /// Maps a numeric object type to its persistent class; filled once in Default and read by both
    /// GetClassType overloads and GetObjectType.
    /// </summary>
    private Dictionary<int, Type> classTypes;

    private XPUnitOfWork entityServerUnitOfWork;

    private XPUnitOfWork entityServerInMemoryUnitOfWork;

    private _User currentUser;

    private Dictionary<string, DBTableInfo> linkFieldInfos;

    private bool? useCompatibilityMode;

    /// <summary>
    /// Lazily creates one unit of work on this layer and returns that same instance on every later
    /// call.
    /// </summary>
    public XPUnitOfWork EntityServerUnitOfWork
    {
        get
        {
            if (entityServerUnitOfWork == null)
            {
                entityServerUnitOfWork = new XPUnitOfWork(this);
            }

            return entityServerUnitOfWork;
        }
    }

    /// <summary>
    /// Like EntityServerUnitOfWork, but bound to InMemoryDataLayer, which Default must already have
    /// set.
    /// </summary>
    public XPUnitOfWork EntityServerInMemoryUnitOfWork
    {
        get
        {
            if (entityServerInMemoryUnitOfWork == null)
            {
                entityServerInMemoryUnitOfWork = new XPUnitOfWork(InMemoryDataLayer);
            }

            return entityServerInMemoryUnitOfWork;
        }
    }

    XPUnitOfWork ISupportInMemoryDataLayer.DefaultInMemoryUnitOfWork => EntityServerInMemoryUnitOfWork;

    public IDBDataLayer InMemoryDataLayer { get; private set; }

    public IAccountInfo AccountInfo { get; private set; }

    public string Registration { get; private set; }

    public IConfigurationSettings ConfigurationSettings { get; private set; }

    public IAdsLicenceTable LicenceTable { get; private set; }

    /// <summary>
    /// The first call reads the first VersionInfo row through the shared unit of work. Every call
    /// then reloads it, so each access goes back to the database. The result stays null while the
    /// table is empty.
    /// </summary>
    public VersionInfo VersionInfo
    {
        get
        {
            if (versionInfo == null)
            {
                if (unitOfWork == null)
                {
                    unitOfWork = new XPUnitOfWork(this);
                }

                XPQuery<VersionInfo> source = new XPQuery<VersionInfo>(unitOfWork);
                versionInfo = source.FirstOrDefault();
            }

            versionInfo?.Reload();

            return versionInfo;
        }
    }

    /// <summary>
    /// Returns a NoUser placeholder whenever no user is set, including after SetCurrentUser found
    /// no match or was passed an empty identity, so callers never get null.
    /// </summary>
    public _User CurrentUser
    {
        get
        {
            if (currentUser == null)
            {
                if (unitOfWork == null)
                {
                    unitOfWork = new XPUnitOfWork(this);
                }

                currentUser = new NoUser(unitOfWork);
            }

            return currentUser;
        }
    }

    public string DataDirectory => ConfigurationSettings.GetDataDirectory();

    public string LogDirectory => Path.Combine(DataDirectory, "LOG");

    public bool HasLocations { get; private set; }

    /// <summary>
    /// Computed on first access by the extension helper and kept for the lifetime of the layer.
    /// </summary>
    public Dictionary<string, DBTableInfo> LinkFieldInfos =>
        linkFieldInfos ??= TZalraviaDataLayerExtensions.GetLinkFieldInfos(this);

    /// <summary>
    /// Reads Settings only once; the first value read, even false, is kept and later changes to the
    /// settings are not seen.
    /// </summary>
    public bool? UseCompatibilityMode
    {
        get
        {
            useCompatibilityMode ??= new Settings().UseCompatibilityMode;

            return useCompatibilityMode;
        }
    }

    public bool IsLocationsEnabled => true;

    public UnitOfWork UnitOfWork => unitOfWork;

    /// <summary>
    /// Account-based constructor using the default persistent assemblies. The licence table is
    /// created only for writable connections, and Default runs last because it queries the database
    /// through this layer.
    /// </summary>
    public TZalraviaDataLayer(IAccountInfo accountInfo, IDataStore provider, IDisposable[] objectsToDisposeOnDisconnect)
        : base(GetDictionary(null), provider, objectsToDisposeOnDisconnect)
    {
        ExceptionFactory.ThrowIfArgumentIsNull(accountInfo, "accountInfo");
        Registration = accountInfo.Registration;
        ConfigurationSettings = accountInfo.ConfigurationSettings;
        AccountInfo = accountInfo;
        if (!base.IsReadOnly)
        {
            LicenceTable = new AdsLicenceTable(this);
        }

        Default();
    }

    /// <summary>
    /// Same as the first constructor, but the metadata comes from the given assemblies instead of
    /// the two default ones.
    /// </summary>
    public TZalraviaDataLayer(IAccountInfo accountInfo, Assembly[] persistentObjectsAssemblies, IDataStore provider,
        IDisposable[] objectsToDisposeOnDisconnect)
        : base(GetDictionary(persistentObjectsAssemblies), provider, objectsToDisposeOnDisconnect)
    {
        ExceptionFactory.ThrowIfArgumentIsNull(accountInfo, "accountInfo");
        Registration = accountInfo.Registration;
        ConfigurationSettings = accountInfo.ConfigurationSettings;
        AccountInfo = accountInfo;
        if (!base.IsReadOnly)
        {
            LicenceTable = new AdsLicenceTable(this);
        }

        Default();
    }

    /// <summary>
    /// Internal variant that takes registration and settings directly; AccountInfo and LicenceTable
    /// stay null on layers built this way.
    /// </summary>
    internal TZalraviaDataLayer(string registration, IConfigurationSettings configurationSettings, IDataStore provider,
        IDisposable[] objectsToDisposeOnDisconnect)
        : base(GetDictionary(null), provider, objectsToDisposeOnDisconnect)
    {
        ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(registration, "registration");
        ExceptionFactory.ThrowIfArgumentIsNull(configurationSettings, "configurationSettings");
        Registration = registration;
        ConfigurationSettings = configurationSettings;
        Default();
    }

    /// <summary>
    /// Reads the DBObjectTypeAttribute of each persistent, non-abstract class. The fixed entries
    /// below are added after that scan. Dictionary.Add throws on a key that is already present, so
    /// a number may come from the attribute scan or from this list, but not from both. The same
    /// applies when Default runs a second time on the same instance.
    /// </summary>
    protected void Default()
    {
        if (classTypes == null)
        {
            classTypes = new Dictionary<int, Type>();
        }

        foreach (XPClassInfo @class in base.Dictionary.Classes)
        {
            if (!@class.IsPersistent || @class.IsAbstract)
            {
                continue;
            }

            DBObjectTypeAttribute dBObjectTypeAttribute = @class.Attributes.Where((Attribute attrib) =>
                attrib.GetType() == typeof(DBObjectTypeAttribute)).FirstOrDefault() as DBObjectTypeAttribute;
            if (dBObjectTypeAttribute != null)
            {
                classTypes.Add(dBObjectTypeAttribute.ObjectType, @class.ClassType);
            }
        }

        classTypes.Add(22830, typeof(Diagnosegruppe));
        classTypes.Add(23762, typeof(Einzelfallnachweis));
        classTypes.Add(23763, typeof(Leistungsvorlage));
        classTypes.Add(16561, typeof(Provisionsabrechnungsposition));
        classTypes.Add(1186597, typeof(PatientFileLink));
        // Registration must come before ConnectLocations, and IsLocationMappingEnabled reads these
        // lists together with HasLocations, which ConnectLocations sets.
        RegisterLocationMapping(typeof(_User));
        RegisterLocationMapping(typeof(Item));
        RegisterLocationMapping(typeof(_InvoiceCase));
        RegisterLocationMapping(typeof(Provider));
        RegisterLocationProperties(typeof(Patient));
        ConnectLocations();
        InMemoryDataLayer =
            InMemoryConnectionHelper.GetInMemoryDataLayer<KostentraegerInfo, InMemoryEntityAttribute>(AutoCreateOption
                .DatabaseAndSchema);
    }

    /// <summary>
    /// The user is looked up in a nested unit of work and then mapped to its object in the shared
    /// parent unit of work. That way the stored reference stays valid after the nested one is
    /// disposed. A missing user leaves currentUser null.
    /// </summary>
    public void SetCurrentUser(string identity)
    {
        if (string.IsNullOrEmpty(identity))
        {
            currentUser = null;
        }
        else
        {
            if (unitOfWork == null)
            {
                unitOfWork = new XPUnitOfWork(this);
            }

            using (NestedUnitOfWork nestedUnitOfWork = unitOfWork.BeginNestedUnitOfWork())
            {
                _User foundUser = (from user in new XPQuery<_User>(nestedUnitOfWork)
                                   where user.UOID == identity
                                   select user).FirstOrDefault();
                currentUser = ((foundUser != null) ? (nestedUnitOfWork.GetParentObject(foundUser) as _User) : null);
            }
        }

        string message = $"SetCurrentUser to: '{identity}', UserName: '{currentUser?.Login ?? string.Empty}'";
        Logging.Write(message, LoggingSeverity.Debug);
    }

    /// <summary>
    /// Each call returns a new unit of work that the caller owns and must dispose.
    /// </summary>
    public XPUnitOfWork CreateUnitOfWork()
    {
        return new XPUnitOfWork(this);
    }

    public XPUnitOfWork CreateInMemoryUnitOfWork()
    {
        return new XPUnitOfWork(InMemoryDataLayer);
    }

    /// <summary>
    /// Throws instead of returning null when the number was never registered.
    /// </summary>
    public Type GetClassType(int objectType)
    {
        Type value = null;
        if (!classTypes.TryGetValue(objectType, out value))
        {
            throw new InvalidOperationException(
                string.Format("Es existiert keine Klasse mit dem ObjectType '{0}'.", objectType));
        }

        return value;
    }

    /// <summary>
    /// Converts the class ID to an object type number first, so an unknown ID fails with the
    /// derived number in the message.
    /// </summary>
    public Type GetClassType(string classID)
    {
        Type value = null;
        int objectType = DBObjectTypeAttribute.GetObjectTypeByClassID(classID);
        if (!classTypes.TryGetValue(objectType, out value))
        {
            throw new InvalidOperationException(string.Format(
                "Es existiert keine Klasse mit dem ObjectType '{0}' für die ClassID '{1}'.", objectType, classID));
        }

        return value;
    }

    /// <summary>
    /// Linear search over the map; it returns the first key whose class matches. The nullable
    /// return type is never null here, because a miss throws.
    /// </summary>
    public int? GetObjectType(Type classType)
    {
        int? result = null;
        result = classTypes.Where((KeyValuePair<int, Type> ct) => ct.Value == classType).Select((KeyValuePair<int, Type> ct) => (int?)ct.Key)
            .FirstOrDefault();
        if (!result.HasValue)
        {
            throw new InvalidOperationException(
                string.Format("Es existiert keine Klasse mit dem Typ '{0}'.", classType));
        }

        return result;
    }

    /// <summary>
    /// Both extension calls return nothing, so anything they do reaches base.SelectData only
    /// through the selects array passed to them, and it must happen before the query runs.
    /// </summary>
    public override SelectedData SelectData(params SelectStatement[] selects)
    {
        this.ChangeObjectTypeTable(selects);
        this.AddCompatibilityCriteriaOperatos(selects);
        return base.SelectData(selects);
    }

    /// <summary>
    /// Created on first use and cached. The configured KTR302 directory is used if set; otherwise
    /// it falls back to DataDirectory\ETC.
    /// </summary>
    public Ktr302Controller GetKtr302Controller()
    {
        if (ktr302Controller == null)
        {
            string ktr302Directory = ConfigurationSettings.GetKTR302DatabaseDirectory();
            if (string.IsNullOrEmpty(ktr302Directory))
            {
                ktr302Directory = Path.Combine(DataDirectory, "ETC");
            }

            if (string.IsNullOrEmpty(ktr302Directory))
            {
                throw new InvalidOperationException(string.Format(
                    "Das Verzeichnis '{0}' für die Kostenträgertabelle ist ungültig", ktr302Directory));
            }

            ktr302Controller = new Ktr302Controller(ktr302Directory, base.ServerType);
        }

        return ktr302Controller;
    }

    public string GetLogFileName(string logFileNamePrefix)
    {
        return FileLogging.GetLogFileName(LogDirectory, logFileNamePrefix);
    }

    /// <summary>
    /// Builds one LocationDataLayer per reachable location database and sets HasLocations from
    /// whether any XMIG-cluster Location rows exist.
    /// </summary>
    private void ConnectLocations()
    {
        if (locationDataLayers == null)
        {
            locationDataLayers = new List<LocationDataLayer>();
        }

        // If the connection's user ID equals a fixed user ID, the location databases are opened
        // with a second fixed user ID. Otherwise they use the caller's own user ID.
        AdsUserInfo adsUserInfo = new AdsUserInfo(base.UserID.ToUnsecureString());
        AdsUserInfo obj = new AdsUserInfo("<ADS_SERVICE_USER_ID>");
        string userIDFromLocation = null;
        if (adsUserInfo.UserID.Compare(obj.UserID))
        {
            userIDFromLocation = "<ADS_LOCATION_USER_ID>";
        }
        else
        {
            userIDFromLocation = adsUserInfo.UserID.ToUnsecureString();
        }

        // This local unit of work hides the field of the same name and is disposed once the
        // locations have been read.
        using (UnitOfWork unitOfWork = new UnitOfWork(this))
        {
            List<Location> list = new XPQuery<Location>(unitOfWork).Where((Location location) => location.ClusterClassSym == "XMIG")
                .ToList();
            // With no Location rows there is a single location with identity and user key "XMIG".
            // Its database is TPX\XMIG.ADD under DataSourceDirectory and its directory is
            // DataDirectory\TPX.
            if (list.Count == 0)
            {
                HasLocations = false;
                string dataSource = Path.Combine(this.DataSourceDirectory, "TPX\\XMIG.ADD");
                SecureString connectionPassword = null;
                using (AdsConnectionInfo adsConnectionInfo = new AdsConnectionInfo
                       {
                           DataSource = dataSource,
                           ServerType = base.ServerType,
                           UserID = userIDFromLocation,
                           IsReadOnly = base.IsReadOnly
                       })
                {
                    // If the connection attempt fails, no layer is added, and later lookups for
                    // "XMIG" throw in GetLocationDataLayerById.
                    if (adsConnectionInfo.AdsTryConnect(out connectionPassword))
                    {
                        IDataStore locationProvider =
                            AdsConnectionHelper.GetAdsProvider(connectionPassword, AutoCreateOption.SchemaAlreadyExists,
                                out var objectsToDisposeOnDisconnect);
                        Logging.Write(
                            string.Format("Initialize Database Layer '{0}'",
                                AdsConnectionInfo.GetConnectionStringWithoutPassword(connectionPassword)),
                            LoggingSeverity.Debug);
                        LocationDataLayer item = new LocationDataLayer(this, "XMIG", "XMIG",
                            Path.Combine(DataDirectory, "TPX"), locationProvider,
                            objectsToDisposeOnDisconnect);
                        locationDataLayers.Add(item);
                    }
                }
            }
            else
            {
                HasLocations = true;
                foreach (Location siteLocation in list)
                {
                    // ConnectionString is a directory. A value such as ".\STO1" starts with ".\",
                    // so the database path becomes DataSourceDirectory\STO1\XMIG.ADD and the
                    // location directory becomes DataDirectory\STO1. Absolute values are used as
                    // they are.
                    string siteDatabasePath = Path.Combine(siteLocation.ConnectionString, "XMIG.ADD");
                    string siteDirectory = siteLocation.ConnectionString;
                    if (siteDatabasePath.StartsWith(".\\"))
                    {
                        siteDatabasePath = Path.Combine(this.DataSourceDirectory, siteDatabasePath.Substring(2));
                        siteDirectory = Path.Combine(DataDirectory, siteDirectory.Substring(2));
                    }

                    SecureString connectionPassword2 = null;
                    using (AdsConnectionInfo adsConnectionInfo2 = new AdsConnectionInfo
                           {
                               DataSource = siteDatabasePath,
                               ServerType = base.ServerType,
                               UserID = userIDFromLocation,
                               IsReadOnly = base.IsReadOnly
                           })
                    {
                        // A location whose connection fails is skipped, so the list may hold fewer
                        // layers than there are Location rows.
                        if (adsConnectionInfo2.AdsTryConnect(out connectionPassword2))
                        {
                            IDataStore locationProvider2 =
                                AdsConnectionHelper.GetAdsProvider(connectionPassword2,
                                    AutoCreateOption.SchemaAlreadyExists, out var objectsToDisposeOnDisconnect2);
                            Logging.Write(
                                string.Format("Initialize Database Layer '{0}'",
                                    AdsConnectionInfo.GetConnectionStringWithoutPassword(connectionPassword2)),
                                LoggingSeverity.Debug);
                            LocationDataLayer siteDataLayer = new LocationDataLayer(this, siteLocation.Identity, siteLocation.UserKey, siteDirectory,
                                locationProvider2, objectsToDisposeOnDisconnect2);
                            locationDataLayers.Add(siteDataLayer);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The first call for an identity creates a unit of work and caches it; later calls return the
    /// same instance. These cached instances belong to this layer and are disposed in Dispose, so
    /// callers must not dispose them.
    /// </summary>
    public UnitOfWork GetDefaultLocationUnitOfWorkById(string locationIdentity)
    {
        // Check if Locations exist at all. If not we return the Default XMIG standort.
        if (!this.HasLocations && string.IsNullOrEmpty(locationIdentity))
        {
            locationIdentity = "XMIG";
        }

        if (string.IsNullOrEmpty(locationIdentity))
        {
            throw new ArgumentNullException("locationIdentity");
        }

        if (!standortUnitOfWorks.TryGetValue(locationIdentity, out var value))
        {
            value = new XPUnitOfWork(GetLocationDataLayerById(locationIdentity));
            standortUnitOfWorks.TryAdd(locationIdentity, value);
        }

        return value;
    }

    /// <summary>
    /// Unlike GetDefaultLocationUnitOfWorkById, each call returns a new unit of work that the
    /// caller must dispose.
    /// </summary>
    public UnitOfWork GetLocationUnitOfWorkById(string locationIdentity)
    {
        // Check if Locations exist at all. If not we return the Default XMIG standort.
        if (!this.HasLocations && string.IsNullOrEmpty(locationIdentity))
        {
            locationIdentity = "XMIG";
        }

        if (string.IsNullOrEmpty(locationIdentity))
        {
            throw new ArgumentNullException("locationIdentity");
        }

        return new XPUnitOfWork(GetLocationDataLayerById(locationIdentity));
    }

    /// <summary>
    /// Matches the identity without regard to case. An empty identity with HasLocations true stays
    /// empty, finds no layer and throws.
    /// </summary>
    public LocationDataLayer GetLocationDataLayerById(string locationIdentity)
    {
        if (string.IsNullOrEmpty(locationIdentity) && !this.HasLocations)
        {
            locationIdentity = "XMIG";
        }

        LocationDataLayer locationDataLayer = locationDataLayers.Where((location) =>
                location.Identity.Equals(locationIdentity, StringComparison.OrdinalIgnoreCase))
            .FirstOrDefault();
        if (locationDataLayer == null)
        {
            throw new InvalidOperationException(string.Format(
                "Es wurde kein Terminplanstandort mit der Identity '{0}' gefunden.", locationIdentity));
        }

        return locationDataLayer;
    }

    /// <summary>
    /// Throws only if ConnectLocations has not run; after construction the list exists even when it
    /// is empty.
    /// </summary>
    public List<LocationDataLayer> GetLocationDataLayers()
    {
        if (locationDataLayers == null)
        {
            throw new InvalidOperationException("Es wurden keine Terminplanstandorte gefunden.");
        }

        return locationDataLayers;
    }

    public List<string> GetLocationIdentities()
    {
        return GetLocationDataLayers().Select((locationDataLayer) => locationDataLayer.Identity)
            .ToList();
    }

    /// <summary>
    /// Maps a location user key to its identity, ignoring case. With no Location rows, an empty key
    /// means "XMIG".
    /// </summary>
    public string GetLocationIdentityByUserKey(string locationUserKey)
    {
        if (!this.HasLocations && string.IsNullOrEmpty(locationUserKey))
        {
            locationUserKey = "XMIG";
        }

        string locationIdentity = GetLocationDataLayers()?.Where((locationDataLayer) =>
                locationDataLayer.UserKey.Equals(locationUserKey, StringComparison.OrdinalIgnoreCase))
            .Select((locationDataLayer) => locationDataLayer.Identity)
            .FirstOrDefault();
        if (string.IsNullOrEmpty(locationIdentity))
        {
            throw new InvalidOperationException(
                "Es wurde kein Terminplanstandort '" + locationUserKey + "' gefunden.");
        }

        return locationIdentity;
    }

    /// <summary>
    /// Returns the identities of the entity's mappings whose Location is set and whose IsActive
    /// equals the argument. If the entity is not mapping-enabled and there are no Location rows, a
    /// request for active locations yields just "XMIG". In every other case the list is empty.
    /// </summary>
    public List<string> GetLocationIdentities(DBEntity entity, bool isActive)
    {
        List<string> list = new List<string>();
        try
        {
            if (IsLocationMappingEnabled(entity))
            {
                foreach (LocationMapping item in entity.LocationMappings.Where((LocationMapping mapping) =>
                             mapping.Location != null && mapping.IsActive == isActive))
                {
                    list.Add(item.Location.Identity);
                    Logging.Write(
                        $"LocationMapping: '{entity.UOID}', Type: '{entity.GetType()}', Location: '{item.Location.Identity}', IsActive: '{item.IsActive}'",
                        LoggingSeverity.Trace);
                }
            }
            else if (!HasLocations && isActive)
            {
                list.Add("XMIG");
            }
        }
        catch (Exception)
        {
            throw;
        }

        return list;
    }

    public List<string> GetLocationUserKeys()
    {
        return (from locationDataLayer in GetLocationDataLayers()
            select locationDataLayer.UserKey).ToList();
    }

    /// <summary>
    /// Same selection as GetLocationIdentities(entity, isActive), but it returns each location's
    /// UserKey instead of its Identity.
    /// </summary>
    public List<string> GetLocationUserKeys(DBEntity entity, bool isActive)
    {
        List<string> list = new List<string>();
        try
        {
            if (IsLocationMappingEnabled(entity))
            {
                foreach (LocationMapping item in entity.LocationMappings.Where((LocationMapping mapping) =>
                             mapping.Location != null && mapping.IsActive == isActive))
                {
                    list.Add(item.Location.UserKey);
                    Logging.Write(
                        $"LocationMapping: '{entity.UOID}', Type: '{entity.GetType()}', Location: '{item.Location.UserKey}', IsActive: '{item.IsActive}'",
                        LoggingSeverity.Trace);
                }
            }
            else if (!HasLocations && isActive)
            {
                list.Add("XMIG");
            }
        }
        catch (Exception)
        {
            throw;
        }

        return list;
    }

    /// <summary>
    /// Adds the type only once, so registering it twice has no effect.
    /// </summary>
    private void RegisterLocationMapping(Type type)
    {
        if (type == null)
        {
            throw new ArgumentNullException("type");
        }

        if (locationMappingTypes == null)
        {
            locationMappingTypes = new List<Type>();
        }

        if (!locationMappingTypes.Contains(type))
        {
            locationMappingTypes.Add(type);
        }
    }

    /// <summary>
    /// True only when Location rows exist and the entity is an instance of one of the registered
    /// mapping types.
    /// </summary>
    public bool IsLocationMappingEnabled(DBEntity entity)
    {
        bool result = false;
        if (entity == null)
        {
            throw new ArgumentNullException("entity");
        }

        if (HasLocations && locationMappingTypes.Where((mapping) => entity.IsInstanceOf(mapping)).Count() > 0)
        {
            result = true;
        }

        return result;
    }

    private void RegisterLocationProperties(Type type)
    {
        if (type == null)
        {
            throw new ArgumentNullException("type");
        }

        if (locationPropertiesTypes == null)
        {
            locationPropertiesTypes = new List<Type>();
        }

        if (!locationPropertiesTypes.Contains(type))
        {
            locationPropertiesTypes.Add(type);
        }
    }

    /// <summary>
    /// Unlike IsLocationMappingEnabled, this does not depend on HasLocations; it checks only the
    /// registered property types, of which Default registers Patient.
    /// </summary>
    public bool IsLocationPropertiesEnabled(DBEntity entity)
    {
        bool result = false;
        if (entity == null)
        {
            throw new ArgumentNullException("entity");
        }

        if (locationPropertiesTypes.Where((type) => entity.IsInstanceOf(type)).Count() > 0)
        {
            result = true;
        }

        return result;
    }

    /// <summary>
    /// Static because the base constructor needs the dictionary before the instance exists. Classes
    /// are found through a reflection dictionary over the given assemblies, or over the two default
    /// ones when null. They are then looked up in a new dictionary, which receives the extra
    /// members.
    /// </summary>
    public static XPDictionary GetDictionary(Assembly[] persistentObjectsAssemblies)
    {
        XPDictionary xPDictionary =
            new XPReflectionDictionary(typeof(DBEntity).Assembly.GetName().Name);
        XPReflectionDictionary xPReflectionDictionary = null;
        if (persistentObjectsAssemblies == null)
        {
            persistentObjectsAssemblies = new Assembly[2]
            {
                typeof(sytevel.Common.Core.Xpo.DBEntity).Assembly, typeof(DBEntity).Assembly
            };
            xPReflectionDictionary = XPReflectionDictionary.GetDictionary(persistentObjectsAssemblies);
        }
        else
        {
            xPReflectionDictionary = XPReflectionDictionary.GetDictionary(persistentObjectsAssemblies);
        }

        foreach (XPClassInfo @class in xPReflectionDictionary.Classes)
        {
            AddCompatibilityMembers(ref xPDictionary, @class.ClassType);
        }

        return xPDictionary;
    }

    /// <summary>
    /// The class info is fetched from the target dictionary before the DBEntity check, and only
    /// DBEntity and its subclasses get extra members.
    /// </summary>
    private static void AddCompatibilityMembers(ref XPDictionary dictionary, Type type)
    {
        XPClassInfo classInfo = dictionary.GetClassInfo(type);
        PropertyInfo[] properties = type.GetProperties();
        if (!(classInfo.ClassType == typeof(DBEntity)) && !classInfo.ClassType.IsSubclassOf(typeof(DBEntity)))
        {
            return;
        }

        foreach (PropertyInfo propertyInfo in properties)
        {
            object[] associationAttributes = propertyInfo.GetCustomAttributes(typeof(AssociationAttribute), inherit: true);
            object[] oneToOneAttributes = propertyInfo.GetCustomAttributes(typeof(DBOneToOneAssociationAttribute),
                inherit: true);
            // Only association properties, plain or one-to-one, produce extra members.
            if (associationAttributes.Length == 0 && oneToOneAttributes.Length == 0)
            {
                continue;
            }

            object[] setAttributes = propertyInfo.GetCustomAttributes(typeof(DBSetAttribute), inherit: true);
            // Collection properties with a DBSetAttribute get a string member named after its
            // column, unless a custom member with that name already exists.
            if ((propertyInfo.PropertyType == typeof(XPCollection) ||
                 propertyInfo.PropertyType.IsSubclassOf(typeof(XPCollection)) ||
                 (propertyInfo.PropertyType.IsGenericType &&
                  (propertyInfo.PropertyType.GetGenericTypeDefinition() == typeof(XPCollection<>) ||
                   propertyInfo.PropertyType.GetGenericTypeDefinition().IsSubclassOf(typeof(XPCollection<>))))) &&
                setAttributes.Length != 0)
            {
                if (setAttributes[0] is DBSetAttribute { ColumnName: var columnName } &&
                    columnName != string.Empty &&
                    !(classInfo.FindMember(columnName) is XPCustomMemberInfo))
                {
                    classInfo.CreateMember(columnName, typeof(string));
                }
            }
            else
            {
                // A reference to another entity gets two string members, DBLinkClassID_X stored as
                // "_X" and DBLinkStationID_X stored as "X_". For a property Patient with a
                // Persistent attribute mapping to "PAT", the columns become "_PAT" and "PAT_"
                // instead.
                if (!propertyInfo.PropertyType.IsSubclassOf(typeof(DBEntity)))
                {
                    continue;
                }

                XPCustomMemberInfo classIdMember =
                    classInfo.FindMember("DBLinkClassID_" + propertyInfo.Name) as XPCustomMemberInfo;
                if (classIdMember == null)
                {
                    classIdMember = classInfo.CreateMember("DBLinkClassID_" + propertyInfo.Name, typeof(string),
                        new PersistentAttribute("_" + propertyInfo.Name));
                }

                PersistentAttribute persistentAttribute =
                    propertyInfo.GetCustomAttribute(typeof(PersistentAttribute), inherit: true) as PersistentAttribute;
                if (classIdMember != null && persistentAttribute != null)
                {
                    // Any Persistent attribute already on the member is removed first, so the
                    // member keeps a single column mapping.
                    if (classIdMember.GetAttributeInfo(typeof(PersistentAttribute)) is PersistentAttribute)
                    {
                        classIdMember.RemoveAttribute(typeof(PersistentAttribute));
                    }

                    classIdMember.AddAttribute(new PersistentAttribute($"_{persistentAttribute.MapTo}"));
                }

                XPCustomMemberInfo stationIdMember =
                    classInfo.FindMember("DBLinkStationID_" + propertyInfo.Name) as XPCustomMemberInfo;
                if (stationIdMember == null)
                {
                    stationIdMember = classInfo.CreateMember("DBLinkStationID_" + propertyInfo.Name, typeof(string),
                        new PersistentAttribute(propertyInfo.Name + "_"));
                }

                if (classIdMember != null && persistentAttribute != null)
                {
                    if (stationIdMember.GetAttributeInfo(typeof(PersistentAttribute)) is PersistentAttribute)
                    {
                        stationIdMember.RemoveAttribute(typeof(PersistentAttribute));
                    }

                    stationIdMember.AddAttribute(new PersistentAttribute($"{persistentAttribute.MapTo}_"));
                }
            }
        }

        // Non-public instance fields with a DBSetAttribute also get a string member for the
        // column. Empty column names and columns that already exist as custom members are skipped.
        FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
        foreach (FieldInfo fieldInfo in fields)
        {
            object[] fieldSetAttributes =
                fieldInfo.GetCustomAttributes(typeof(DBSetAttribute), inherit: true);
            if (fieldSetAttributes.Length == 0 ||
                !(fieldSetAttributes[0] is DBSetAttribute { ColumnName: var columnName2 }) ||
                (!(columnName2 != string.Empty) || classInfo.FindMember(columnName2) is XPCustomMemberInfo))
            {
                continue;
            }

            classInfo.CreateMember(columnName2, typeof(string));
        }
    }

    /// <summary>
    /// Runs the two loads one after the other on the thread pool and blocks the caller until both
    /// finish; the second starts only after the first completes. An exception from either reaches
    /// the caller through GetResult.
    /// </summary>
    public void LoadInMemoryContexts()
    {
        Task.Run(async () =>
        {
            await KostentraegerInfoContext.LoadEntitiesAsync().ConfigureAwait(continueOnCapturedContext: false);
            await DiagnosegruppeContext.LoadEntitiesAsync().ConfigureAwait(continueOnCapturedContext: false);
        }).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Disposal order: the shared unit of work, then the cached location units of work before the
    /// location layers they use, then the entity server units of work and the licence table, and
    /// the base layer last.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            Logging.Write($"disposing TZalraviaDataLayer for connection to '{base.DataDictionary}'",
                LoggingSeverity.Debug);
            if (unitOfWork != null)
            {
                unitOfWork.Dispose();
                unitOfWork = null;
            }

            if (standortUnitOfWorks != null)
            {
                foreach (KeyValuePair<string, UnitOfWork> standortUnitOfWork in standortUnitOfWorks)
                {
                    standortUnitOfWork.Value?.Dispose();
                }
            }

            if (locationDataLayers != null)
            {
                foreach (LocationDataLayer locationDataLayer in locationDataLayers)
                {
                    locationDataLayer.Dispose();
                }
            }

            // Reading these properties creates the unit of work if it did not exist yet, so both
            // are constructed here before being disposed.
            EntityServerInMemoryUnitOfWork?.Dispose();
            EntityServerUnitOfWork?.Dispose();
            if (LicenceTable != null)
            {
                LicenceTable.Dispose();
                LicenceTable = null;
            }
        }

        base.Dispose(disposing);
    }
}
