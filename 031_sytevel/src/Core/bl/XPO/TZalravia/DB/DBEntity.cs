/*
 * Abstract base for persistent XPO entities of the TZalravia database. It gives each instance a
 * UOID, keeps per-location state and offers hooks that subclasses override. On construction and on
 * saving, a UOID is drawn from the licence table of the TZalravia data layer, except in client
 * sessions. Saving then runs validation, compatibility members and location serialization in that
 * order before the base save. Compatibility members are extra XPO members created by reflection
 * that fill the class-ID, station and set-number columns of linked records. Record locks use an
 * Advantage reader kept in a field and closed when the session is disposed. Deletion rules per
 * location are built lazily and merged into the general deletion rules.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.ServiceModel;
using Advantage.Data.Provider;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using NLog;
using sytevel.Common.Core;
using sytevel.Common.Core.Daten;
using sytevel.Common.Core.Validation;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.Enumerations;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Common.Core.Xpo.Service;
using sytevel.Common.Data.Abstractions;
using sytevel.Common.Enumerations;
using sytevel.Common.Extensions;
using sytevel.Common.SYREVAN.TZalravia.DB;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.Database;
using sytevel.Core.bl.XPO.TZalravia.Extensions;
using DBObjectTypeAttribute = sytevel.Core.bl.XPO.TZalravia.Attributes.DBObjectTypeAttribute;
using sytevel.Service.Core.Xpo.Ads;

namespace sytevel.Core.bl.XPO.TZalravia.DB
{
    /// <summary>
    /// Marked NonPersistent, so XPO maps no table of its own for this base; the concrete subclasses
    /// carry the tables, each keyed by UOID.
    /// </summary>
    [NonPersistent]
    public abstract class DBEntity : XPBaseEntity, sytevel.Common.Core.Daten.IEntity, ITZalraviaEntity, ISupportLocationRemove, ISupportLocationDeletionsRules
    {
        #region Fields

        static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Reader positioned on this entity's row. LockRecord opens it once and reuses it for later
        /// lock and unlock calls; OnSessionDisposed closes it.
        /// </summary>
        private AdsExtendedReader reader;
        /// <summary>
        /// Messages gathered by AddValidationResult. The list is created on first use and handed
        /// out by ValidateLegacy2.
        /// </summary>
        private List<ValidationResult> validationResults;
        /// <summary>
        /// Cache of the default unit of work for each location identity, built by the
        /// LocationUnitOfWorks getter.
        /// </summary>
        private Dictionary<string, UnitOfWork> locationUnitOfWorks;
        private string identity;
        private XPCollection<LocationMapping> locationMappings;
        /// <summary>
        /// Location deletion rules keyed by location identity, built once by
        /// BuildLocationDeletionRules and cleared by ResetLocationDeletionRules.
        /// </summary>
        private ConcurrentDictionary<string, IList<IDeletionRule>> _locationDeletionRules;

        #endregion

        #region Properties

        /// <summary>
        /// The IEntity ID is the UOID, so both interfaces identify the entity by the same key.
        /// </summary>
        string sytevel.Common.Core.Daten.IEntity.ID => UOID;

        /// <summary>
        /// Runs the OnEntityRemove hook from outside without deleting the object; OnDeleting calls
        /// the same hook during a real delete.
        /// </summary>
        public void OnEntityRemoveFromTZalravia()
        {
            OnEntityRemove();
        }

        /// <summary>
        /// Switches XPO's optimistic lock check off for the whole shared session, not just this
        /// object, each time an entity is constructed.
        /// </summary>
        public DBEntity(Session session) : base(session)
        {
            Session.LockingOption = LockingOption.None;
            // Serializable client sessions get no dispose handler. Every other entity adds its own
            // handler so its lock reader is closed with the session.
            if (!Session.ObjectLayer.IsInstanceOf<SerializableObjectLayerClient>())
            {
                Session.Disposed += (s, e) => OnSessionDisposed();
            }
        }

        [NonPersistent]
        protected Dictionary<string, UnitOfWork> LocationUnitOfWorks
        {
            // Built on first access only when the session is not a serializable client and
            // location properties are enabled for this entity. Otherwise it returns null, and the
            // check runs again on every later access.
            get
            {
                if (locationUnitOfWorks == null)
                {
                    if (!Session.ObjectLayer.IsInstanceOf<SerializableObjectLayerClient>())
                    {
                        if (Session.GetDataLayer<TZalraviaDataLayer>().IsLocationPropertiesEnabled(this))
                        {
                            locationUnitOfWorks = new Dictionary<string, UnitOfWork>();
                            foreach (string locationIdentity in Session.GetDataLayer<TZalraviaDataLayer>().GetLocationIdentities())
                            {
                                // One default unit of work per identity reported by the data
                                // layer. Dictionary.Add throws ArgumentException if the data layer
                                // lists the same identity twice.
                                UnitOfWork locationUnitOfWork = Session.GetDataLayer<TZalraviaDataLayer>().GetDefaultLocationUnitOfWorkById(locationIdentity);
                                locationUnitOfWorks.Add(locationIdentity, locationUnitOfWork);
                            }
                        }
                    }
                }

                return locationUnitOfWorks;
            }
        }

        [NonPersistent]
        public string Identity => identity;

        [IgnoreKopieren]
        [DevExpress.Xpo.Key]
        [Persistent("UOID")]
        [Size(12)]
        public string UOID
        {
            // The private setter goes through SetPropertyValue so XPO records the change and
            // stores the new key.
            get => identity;
            // Assigned only by Identify, using the value from GetNextUOID.
            private set => SetPropertyValue(nameof(UOID), ref identity, value);
        }

        [IgnoreKopieren]
        [Persistent("_UOID")]
        [Size(8)]
        public string ClassID
        {
            // Get-only, yet persisted to the _UOID column. XPO reads the value from this getter
            // when saving.
            get
            {
                // The class ID is read from the DBObjectTypeAttribute on the concrete type;
                // without one (and outside net entities) an empty string is stored.
                object[] a = this.GetType().GetCustomAttributes(typeof(DBObjectTypeAttribute), false);

                // GetCustomAttributes is called with inherit false, so an attribute on a base
                // class is not seen and each concrete type needs its own.
                if (a.Length > 0)
                {
                    DBObjectTypeAttribute dboa = a[0] as DBObjectTypeAttribute;
                    return dboa.ClassID;
                }
                // Net entities name their class ID themselves.
                return (this as DBNetEntity)?.ClassID ?? String.Empty;
            }
        }

        [IgnoreKopieren]
        [Persistent("STATION_")]
        [Size(2)]
        public string Station => "00";

        [NonPersistent]
        public XPCollection<LocationMapping> LocationMappings
        {
            get
            {
                // Loaded once per instance with all mappings whose SourceID equals this UOID.
                // Later calls return the cached collection.
                if (locationMappings == null)
                {
                    CriteriaOperator filter = XPQuery<LocationMapping>.TransformExpression(Session, locationmapping => locationmapping.SourceID == UOID);
                    locationMappings = new DevExpress.Xpo.XPCollection<LocationMapping>(Session, filter);

                    List<string> locationIdentities = Session.GetDataLayer<TZalraviaDataLayer>().GetLocationIdentities();
                    // When there are fewer mappings than location identities, AddLocationMappings
                    // creates the missing ones in separate units of work and reloads this
                    // collection. The collection is therefore assigned first, so that method
                    // reuses it.
                    if (locationMappings.Count() < locationIdentities.Count())
                    {
                        AddLocationMappings();
                    }
                }

                return locationMappings;
            }
        }

        #endregion

        #region FrameworkMethods

        public override void AfterConstruction()
        {
            // A 32-character GUID is set first so the key is never null. Identify then swaps it
            // for a number from the licence table when IsUOID rejects the current value.
            if (identity == null)
            {
                identity = Guid.NewGuid().ToString("N");
            }
            Identify();
            // Defaults run after Identify, so a Default override can already read the final UOID.
            Default();

            // Object services and their clients need the compatibility members right away, not
            // only at save time.
            if (Session.IsObjectService() || Session.IsObjectServiceClient())
            {
                AddCompatibilityMembers();
            }

            // Mapping rows are committed straight to the data layer, so object service clients
            // skip this step.
            if (!Session.IsObjectServiceClient())
            {
                AddLocationMappings();
            }

            base.AfterConstruction();
        }

        /// <summary>
        /// Hook for initial values, called once from AfterConstruction after the UOID is set.
        /// </summary>
        protected virtual void Default()
        { }

        /// <summary>
        /// Hook called from OnLoaded, except for object service clients, to read location-specific
        /// values.
        /// </summary>
        protected virtual void LocationUnSerialize()
        { }

        /// <summary>
        /// Hook called from OnSaving for objects that are not deleted, except for object service
        /// clients, to write location-specific values.
        /// </summary>
        protected virtual void LocationSerialize()
        { }

        /// <summary>
        /// Hook for removing location data. The public LocationRemove() passes null, so overrides
        /// must accept a null list.
        /// </summary>
        protected virtual void LocationRemove(List<string> locationUserKeys)
        { }

        protected TZalraviaDataLayer GetDataLayer()
        {
            return Session.GetDataLayer<TZalraviaDataLayer>();
        }

        /// <summary>
        /// The unit of work this entity lives in.
        /// </summary>
        public XPUnitOfWork GetXPUnitOfWork()
        {
            // The cast throws InvalidCastException when the session is not an XPUnitOfWork.
            return (XPUnitOfWork)Session;
        }

        /// <summary>
        /// The unit of work this entity lives in, plain or nested.
        /// </summary>
        public UnitOfWork GetUnitOfWork()
        {
            // The cast throws InvalidCastException when the session is a plain Session rather than
            // a UnitOfWork.
            return (UnitOfWork)Session;
        }

        protected string GetObjectDescriptor()
        {
            // Throws InvalidCastException if the concrete type does not implement
            // ISupportObjectDescriptor.
            return ((ISupportObjectDescriptor)this).GetObjectDescriptor();
        }

        /// <summary>
        /// Reference to this entity as the legacy program reads it: character 255, the class ID
        /// padded to 8 characters and the UOID.
        /// </summary>
        public string GetLinkReference()
        {
            // For example, ClassID "ABC" gives the char 255, then "ABC" plus five spaces, then the
            // UOID. PadRight never shortens, so a longer class ID is kept whole.
            return string.Format("{0}{1}{2}", Convert.ToChar(255), ClassID.PadRight(8), UOID);
        }

        protected override void OnSessionDisposed()
        {
            // The reader is closed and released only if it is still open; an already closed reader
            // stays referenced.
            if (reader != null)
            {
                if (!reader.IsClosed)
                {
                    reader.Close();
                    reader = null;
                }
            }
            base.OnSessionDisposed();
        }

        private string GetNextUOID()
        {
            string UOID = String.Empty;

            // Serializable and object service clients cannot reach the licence table, so they keep
            // the key they already have.
            if (Session.ObjectLayer.IsInstanceOf<SerializableObjectLayerClient>() || Session.IsObjectServiceClient())
            {
                UOID = this.UOID;
            }
            else if (Session.DataLayer.IsInstanceOf<TZalraviaDataLayer>())
            {
                TZalraviaDataLayer dataLayer = Session.DataLayer as TZalraviaDataLayer;

                // A UOID can only be drawn after a licence has been allocated in the licence
                // table; otherwise saving or constructing fails here.
                if (!dataLayer.LicenceTable.IsAllocated())
                {
                    throw new InvalidOperationException(string.Format("Es wurde keine Lizenz alloziiert."));
                }
                UOID = dataLayer.LicenceTable.AdsGetNextUOID(false);
            }
            else
            {
                // Any data layer other than TZalraviaDataLayer is refused, because only it owns
                // the licence table.
                throw new InvalidOperationException(string.Format("Es wird ein ungültiger DataLayer vom Typ '{0}' verwendet.", Session.DataLayer));
            }

            return UOID;
        }

        public void Identify()
        {
            // A key is drawn only while the current value is not a valid UOID, so repeated calls
            // keep an existing key. AfterConstruction, OnSaving and AddCompatibilityMembers (for
            // referenced entities) all call this.
            if (!UOID.IsUOID())
            {
                UOID = GetNextUOID();
            }
        }

        protected override void OnSaving()
        {
            // Identify runs first so that validation, the set-number columns (UOID plus set
            // number) and the location mappings all see the final key.
            Identify();

            Logging.Write($"saving: '{ToString()}'", LoggingSeverity.Debug);

            // Deleted objects skip validation and LocationSerialize, but their compatibility
            // members are still refreshed.
            if (!IsDeleted)
            {
                Validate();
            }
            AddCompatibilityMembers();

            if (!IsDeleted && !this.Session.IsObjectServiceClient())
            {
                LocationSerialize();
            }

            base.OnSaving();
            // Cleared only after the base save, so the base still sees the object as modified
            // while it runs.
            IsModified = false;
        }

        protected override void OnSaved()
        {
            base.OnSaved();
        }

        protected override void OnDeleting()
        {
            // Null-conditional so a missing session or data layer falls into the server branch
            // rather than throwing here.
            if (Session?.DataLayer?.IsInstanceOf<IClientDataLayer>() == true)
            {
                // Benachrichtigung wurde clientseitig bereits durchgeführt
            }
            else
            {                
                // QueryDelete runs before the remove hooks, so an exception from it stops the
                // delete before OnEntityRemove and LocationRemove run.
                QueryDelete();

                OnEntityRemove();
                LocationRemove();
            }

            base.OnDeleting();
        }

        /// <summary>
        /// Hook for work on removal. It is called by OnDeleting and by OnEntityRemoveFromTZalravia.
        /// </summary>
        protected virtual void OnEntityRemove()
        { }

        public void LocationRemove()
        {
            LocationRemove(null);
        }

        protected override void OnBuildValidationRules()
        {
            base.OnBuildValidationRules();
        }

        protected override void OnLoaded()
        {
            _logger.Trace("{0} OnLoaded", this.GetObjectDescriptor());
            // OperationContext.Current is non-null inside a WCF operation, so objects loaded on
            // the service side also get the compatibility members.
            if (Session.ObjectLayer.IsInstanceOf<SerializableObjectLayerClient>() || OperationContext.Current != null)
            {
                AddCompatibilityMembers();
            }
            _logger.Trace("{0} OnLoaded -> after AddCompatibilityMembers", this.GetObjectDescriptor());

            // Object service clients skip LocationUnSerialize; they leave location values as they
            // were loaded.
            if (!Session.IsObjectServiceClient())
            {
                LocationUnSerialize();
            }
            _logger.Trace("{0} OnLoaded -> after LocationUnSerialize", this.GetObjectDescriptor());

            base.OnLoaded();
        }        
        #endregion

        #region Locks

        /// <summary>
        /// Returns whether this entity's row is locked by the reader afterwards. With
        /// throwOnException false, a failed lock yields false instead of an exception.
        /// </summary>
        protected bool LockRecord(bool throwOnException = true)
        {
            bool isLocked = false;

            IDbConnection dbConnection = GetDataLayer().GetAdsConnectionProvider().Connection;
            AdsConnection connection = dbConnection as AdsConnection;

            if (connection == null)
            {
                throw new InvalidOperationException(string.Format("Es wird eine ungültige Datenbankverbindung vom Typ '{0}' verwendet.", dbConnection?.GetType()));
            }

            // Locking needs an open Advantage connection from the data layer's connection
            // provider; a missing or closed connection throws.
            if (connection.State != ConnectionState.Open)
            {
                throw new InvalidOperationException(string.Format("Die Datenbankverbindung vom Typ '{0}' ist nicht geöffnet.", connection.GetType()));
            }

            if (reader == null)
            {
                // The query selects this entity's own row by UOID from the mapped table. The
                // parameterised UOID avoids embedding the key in the SQL text.
                AdsCommand command = new AdsCommand(string.Format("SELECT * FROM [{0}] WHERE UOID = :uoid;", this.ClassInfo.TableName), connection);
                command.Parameters.Add(new AdsParameter("uoid", this.UOID));
                reader = command.ExecuteExtendedReader(CommandBehavior.Default);
            }

            if (reader != null)
            {
                // An existing lock is kept rather than requested again. The result is then always
                // read back from the reader, not assumed.
                if (!reader.IsRecordLocked())
                {
                    try
                    {
                        reader.LockRecord();
                    }
                    catch (Exception)
                    {
                        if (throwOnException)
                        {
                            throw;
                        }
                    }
                }
                isLocked = reader.IsRecordLocked();
            }

            _logger.Trace("Entity: '{0}', Session: '{1}', LockRecord: '{2}'", this.ToString(StringFormat.ObjectTypeAndIdentity), this.Session, isLocked);

            return isLocked;
        }

        protected bool UnLockRecord()
        {
            // Counts as unlocked when no reader exists or the row was not locked. The reader stays
            // open for a later LockRecord.
            bool isUnlocked = true;
            if (reader != null)
            {
                if (reader.IsRecordLocked())
                {
                    reader.UnlockRecord();
                    isUnlocked = !reader.IsRecordLocked();
                }
            }

            _logger.Trace("Entity: '{0}', Session: '{1}', UnLockRecord: '{2}'", this.ToString(StringFormat.ObjectTypeAndIdentity), this.Session, isUnlocked);

            return isUnlocked;
        }
        #endregion

        #region CompatibilitySetsAndReferences

        private void AddCompatibilityMembers()
        {
            // Members are added to the shared class info at run time. FindMember is tried first,
            // so repeated calls reuse the same member and only refresh its value.
            XPClassInfo classInfo = Session.GetClassInfo(this) as XPClassInfo;
            Type t = this.GetType();
            
            #region Association (Referenzen)

            // Only public properties are inspected here; non-public fields are handled in the Sets
            // section below.
            foreach (PropertyInfo pi in t.GetProperties())
            {
                object[] associationAttributes = pi.GetCustomAttributes(typeof(DevExpress.Xpo.AssociationAttribute), true);
                object[] dbOneToOneAssociationAttributes = pi.GetCustomAttributes(typeof(DBOneToOneAssociationAttribute), true);
                object[] dbEntityAssociation = pi.GetCustomAttributes(typeof(DBEntityAssociation), true);
                if (associationAttributes.Length > 0 || dbOneToOneAssociationAttributes.Length > 0)
                {
                    object[] dbSetAttribute = pi.GetCustomAttributes(typeof(DBSetAttribute), true);
                    // Collection properties: plain XPCollection, a subclass of it, or the generic
                    // XPCollection<> definition.
                    if (pi.PropertyType == typeof(DevExpress.Xpo.XPCollection) || pi.PropertyType.IsSubclassOf(typeof(DevExpress.Xpo.XPCollection)) || (pi.PropertyType.IsGenericType && (pi.PropertyType.GetGenericTypeDefinition() == typeof(DevExpress.Xpo.XPCollection<>) || pi.PropertyType.GetGenericTypeDefinition().IsSubclassOf(typeof(XPCollection<>)))))
                    {
                        if (dbSetAttribute.Length > 0)
                        {
                            DBSetAttribute dbsa = dbSetAttribute[0] as DBSetAttribute;
                            // An empty ColumnName means no set-number column is written for this
                            // set.
                            if (dbsa.ColumnName != String.Empty)
                            {
                                #region SetNoStringMap

                                XPCustomMemberInfo xmi = classInfo.FindMember(dbsa.ColumnName) as XPCustomMemberInfo;

                                if (xmi == null)
                                {
                                    xmi = classInfo.CreateMember(dbsa.ColumnName, typeof(string));
                                }
                                // Set-number value: the UOID followed by SetNo as two hex digits.
                                // For example, SetNo 10 appends "0A".
                                xmi.SetValue(this, UOID + dbsa.SetNo.ToString("X2"));
                                #endregion                                
                            }
                        }
                    }
                    else
                    {
                        // Single reference to another entity: the referenced object's class ID
                        // goes into a string member named DBLinkClassID_ plus the property name,
                        // or null when the reference is empty.
                        if (pi.PropertyType.IsSubclassOf(typeof(DBEntity)))
                        {
                            #region ClassIDMap

                            DBEntity o = pi.GetValue(this, null) as DBEntity;

                            XPCustomMemberInfo xmi = classInfo.FindMember("DBLinkClassID_" + pi.Name) as XPCustomMemberInfo;

                            if (xmi == null)
                            {
                                xmi = classInfo.CreateMember("DBLinkClassID_" + pi.Name, typeof(string), new PersistentAttribute("_" + pi.Name));
                            }
                            xmi.SetValue(this, o == null ? null : o.ClassID);

                            // If the reference property has its own PersistentAttribute, the
                            // class-ID column becomes "_" plus its MapTo. For example, MapTo "OWN"
                            // gives "_OWN"; a differing mapping is replaced.
                            PersistentAttribute persistentAttribute = pi.GetCustomAttribute(typeof(PersistentAttribute), true) as PersistentAttribute;

                            if (xmi != null && persistentAttribute != null)
                            {
                                PersistentAttribute xa = xmi.GetAttributeInfo(typeof(PersistentAttribute)) as PersistentAttribute;
                                if (xa != null)
                                {
                                    if (!xa.MapTo.Equals($"_{persistentAttribute.MapTo}", StringComparison.OrdinalIgnoreCase))
                                    {
                                        xmi.RemoveAttribute(typeof(PersistentAttribute));
                                        xmi.AddAttribute(new PersistentAttribute($"_{persistentAttribute.MapTo}"));
                                    }
                                }
                                else
                                {
                                    xmi.AddAttribute(new PersistentAttribute($"_{persistentAttribute.MapTo}"));
                                }
                            }

                            #endregion

                            #region SerialMap

                            // Companion station member named DBLinkStationID_ plus the property
                            // name, stored in a column with a trailing "_" (for example "OWN_").
                            // Its value is always set to null.
                            XPCustomMemberInfo xmi2 = classInfo.FindMember("DBLinkStationID_" + pi.Name) as XPCustomMemberInfo;

                            if (xmi2 == null)
                            {
                                xmi2 = classInfo.CreateMember("DBLinkStationID_" + pi.Name, typeof(string), new PersistentAttribute(pi.Name + "_"));
                            }
                            xmi2.SetValue(this, null);

                            if (xmi != null && persistentAttribute != null)
                            {
                                PersistentAttribute xa = xmi2.GetAttributeInfo(typeof(PersistentAttribute)) as PersistentAttribute;
                                if (xa != null)
                                {
                                    if (!xa.MapTo.Equals($"{persistentAttribute.MapTo}_", StringComparison.OrdinalIgnoreCase))
                                    {
                                        xmi2.RemoveAttribute(typeof(PersistentAttribute));
                                        xmi2.AddAttribute(new PersistentAttribute($"{persistentAttribute.MapTo}_"));
                                    }
                                }
                                else
                                {
                                    xmi2.AddAttribute(new PersistentAttribute($"{persistentAttribute.MapTo}_"));
                                }
                            }

                            #endregion
                        }
                    }
                }
                else
                {
                    // References tagged DBEntityAssociation without an XPO association: the
                    // referenced entity is identified and assigned back, so it has its key before
                    // this entity is stored.
                    if (dbEntityAssociation.Length > 0)
                    {
                        if (pi.PropertyType == typeof(DBEntity) || pi.PropertyType.IsSubclassOf(typeof(DBEntity)))
                        {
                            if (pi.GetValue(this, null) is DBEntity dbEntity && dbEntity != null)
                            {
                                dbEntity.Identify();
                                pi.SetValue(this, dbEntity);
                            }
                        }
                    }
                }
            }
            #endregion

            #region Sets (Kollektionen)
            
            // Without DeclaredOnly this call returns protected and internal fields inherited from
            // base classes, but not their private fields.
            foreach (FieldInfo fi in t.GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
            {
                object[] dbSetAttribute = fi.GetCustomAttributes(typeof(DBSetAttribute), true);
                if (dbSetAttribute.Length > 0)
                {
                    DBSetAttribute dbsa = dbSetAttribute[0] as DBSetAttribute;

                    if (dbsa.ColumnName != String.Empty)
                    {
                        #region SetNoStringMap

                        XPCustomMemberInfo xmi = classInfo.FindMember(dbsa.ColumnName) as XPCustomMemberInfo;

                        if (xmi == null)
                        {
                            xmi = classInfo.CreateMember(dbsa.ColumnName, typeof(string));
                        }
                        // Same set-number rule as for collection properties: the UOID plus SetNo
                        // as two hex digits.
                        xmi.SetValue(this, UOID + dbsa.SetNo.ToString("X2"));
                        #endregion
                    }
                }
            }
            #endregion
        }

        private void AddLocationMappings()
        {
            // Creates one mapping for each location whose ClusterClassSym is "XMIG" and that has
            // no mapping for this entity yet.
            if (Session.GetDataLayer<TZalraviaDataLayer>().IsLocationMappingEnabled(this))
            {
                if (locationMappings == null)
                {
                    CriteriaOperator filter = XPQuery<LocationMapping>.TransformExpression(Session, locationmapping => locationmapping.SourceID == UOID);
                    locationMappings = new XPCollection<LocationMapping>(Session, filter);
                }

                List<Location> locations = Session.Query<Location>().Where(location => location.ClusterClassSym == "XMIG").ToList();
                foreach (Location location in locations)
                {
                    // A mapping counts as present when its Location has the same UOID; mappings
                    // without a Location are ignored.
                    int count = locationMappings.Where(mapping => mapping.Location != null && mapping.Location.UOID == location.UOID).ToList().Count();

                    if (count == 0)
                    {
                        // Each mapping is committed in its own unit of work on the same data
                        // layer. It is written at once, independent of whether this entity's
                        // session ever commits.
                        using (UnitOfWork unitOfWork = new XPUnitOfWork(Session.DataLayer))
                        {
                            // The location is loaded again inside the new unit of work, because
                            // XPO does not allow referencing an object from another session.
                            Location l = unitOfWork.GetObjectByKey<Location>(location.UOID);

                            LocationMapping locationmapping = new LocationMapping(unitOfWork);
                            locationmapping.Location = l;
                            locationmapping.SourceClassID = ClassID;
                            locationmapping.SourceID = UOID;

                            // Only the default location's mapping starts active; the others keep
                            // IsActive at its default.
                            if (location.IsDefaultLocation == true)
                            {
                                locationmapping.IsActive = true;
                            }
                            Logging.Write($"entity '{UOID}', entityType: '{this.GetType()}', LocationMapping: '{locationmapping.Location.UserKey}', isActive: '{locationmapping.IsActive}' added", LoggingSeverity.Debug);
                            unitOfWork.CommitChanges();
                        }

                        // Reload makes the cached collection see the row just committed by the
                        // other unit of work.
                        locationMappings.Reload();
                    }
                }
            }
        }

        #endregion

        #region Validation

        protected void AddValidationResult(string propertyName, string message)
        {
            try
            {
                // Any failure while adding is wrapped in an exception naming the property and
                // message.
                if (validationResults == null)
                {
                    validationResults = new List<ValidationResult>();
                }
                // Each result is tied to exactly one member name, the given property.
                ValidationResult validationResult = new ValidationResult(message, new List<string>() { propertyName });
                validationResults.Add(validationResult);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Die Meldung {1} für die Eigenschaft {0} kann der Auflistung nicht hinzugefügt werden.", propertyName, message), ex);
            }
        }

        protected void ClearValidationResults()
        {
            if (validationResults != null)
            {
                validationResults.Clear();
            }
        }

        /// <summary>
        /// Returns the accumulated list itself, never null, including entries from earlier runs
        /// until ClearValidationResults is called.
        /// </summary>
        public virtual IEnumerable<ValidationResult> ValidateLegacy2(ValidationContext validationContext)
        {
            if (validationResults == null)
            {
                validationResults = new List<ValidationResult>();
            }
            return validationResults;
        }
        #endregion

        protected override string GetCaption()
        {
            // The caption shows the UOID, or the provisional GUID before Identify has replaced it.
            return Identity;
        }

        ConcurrentDictionary<string, IList<IDeletionRule>> ISupportLocationDeletionsRules.GetLocationDeletionRules()
        {
            return BuildLocationDeletionRules();
        }

        ConcurrentDictionary<string, IList<IDeletionRule>> BuildLocationDeletionRules()
        {
            // The field is assigned before the loop, so GetLocationDeletionRules called from
            // inside an override returns the dictionary being filled rather than starting over.
            // The base hook adds nothing, so without overrides the dictionary stays empty.
            if (_locationDeletionRules == null)
            {
                _locationDeletionRules = new ConcurrentDictionary<string, IList<IDeletionRule>>();
                // building Regeln
                foreach (var locationIdentity in GetDataLayer().GetLocationIdentities())
                {
                    OnBuildLocationDeletionRules(locationIdentity);
                }
            }
            return _locationDeletionRules;
        }

        protected virtual void OnBuildLocationDeletionRules(string locationIdentiy)
        { }

        /// <summary>
        /// Clears the location rules and the general rules together, so the next
        /// OnBuildDeletionRules rebuilds both and merges them again.
        /// </summary>
        protected void ResetLocationDeletionRules()
        {
            _locationDeletionRules = null;
            ResetDeletionRules();
        }

        protected override void OnBuildDeletionRules()
        {
            base.OnBuildDeletionRules();
            // Every concrete entity must expose its rule list through
            // ISupportDeletionRulesInternal; a type without it, or with a null list, throws here.
            if (!this.IsInstanceOf<ISupportDeletionRulesInternal>())
            {
                throw new InvalidOperationException($"Das Objekt '{this}' vom Typ '{GetType()}' implementiert das Interface '{typeof(ISupportDeletionRulesInternal)}' nicht.");
            }
            var deletionRules = ((ISupportDeletionRulesInternal)this).GetDeletionRules();
            if (deletionRules == null)
            {
                throw new InvalidOperationException($"Das Objekt '{this}' vom Typ '{GetType()}' hat keine Auflistung für die Löschregeln.");
            }
            var locationDeletionRules = BuildLocationDeletionRules();
            // Rules for every location are appended to the general list, so a general deletion
            // check covers all locations.
            foreach (var rulesForLocation in locationDeletionRules.Values)
            {
                foreach (var deletionRule in rulesForLocation)
                {
                    deletionRules.Add(deletionRule);
                }
            }
        }

        protected void LocationQueryDelete(string locationIdentity)
        {
            // A null or empty identity throws before any rule is checked; otherwise only that one
            // location's rules are checked.
            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(locationIdentity, nameof(locationIdentity));

            this.CheckObjectLocationDeletionRules(locationIdentity);
        }
    }
}
