using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpo.Metadata.Helpers;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Exceptions;
using DevExpress.Xpo.Helpers;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB.Helpers;
using sytevel.Common.Core.Xpo;
using sytevel.Service.Core.Xpo.Ads;
using sytevel.Service.Core.Xpo.Extensions;
using sytevel.Common.Core;
using sytevel.Common.Core.Extensions;
using sytevel.Common.Core.Xpo.Service;
using sytevel.Config.Service.SYREVAN.Database;
using sytevel.Common.Core.Xpo.DB;
using sytevel.Common.Core.CloudService.Interfaces;

namespace sytevel.Core.bl.XPO.TZalravia.Database
{
    /// <summary>
    /// Bietet die Datenbankfunktion an.
    /// </summary>
    public class TZalraviaSimpleDataLayer : AdsSimpleDataLayer, ITZalraviaDataLayer, IDBAccountDataLayer, IServiceAccountDataLayer
    {
        #region Private
        /// <summary>
        /// Daten über die Verwendung der Datenfelder welche mit einem Unterstrich enden.
        /// </summary>
        private Dictionary<string, DBTableInfo> linkFieldInfos;

        /// <summary>
        /// Relevante Ergänzung für die Datenbankabfragen wenn rekursive Aufrufe durchgeführt werden sollen.
        /// </summary>
        private bool? useCompatibilityMode;
        #endregion
        #region Contructor
        /// <summary>
        /// Erstellt eine neue Datenbankschicht.
        /// </summary>
        /// <param name="registration">Registrierung</param>
        /// <param name="provider">Datenspeicher (z. B. ein Provider eines anderen Datalayer).</param>
        /// <param name="objectsToDisposeOnDisconnect">Objekte-To-Dispose-On-Disconnect</param>
        public TZalraviaSimpleDataLayer(
            string registration,
            IDataStore provider,
            IDisposable[] objectsToDisposeOnDisconnect) : base(provider, objectsToDisposeOnDisconnect)
        {
            // Empty or invalid registrations throw at construction, so an existing instance always
            // holds a checked value.
            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(registration, nameof(registration));
            registration.IsValidRegistrationNo(true);
            this.Registration = registration;
        }

        /// <summary>
        /// Erstellt eine neue Datenbankschicht.
        /// </summary>
        /// <param name="registration">Registrierung</param>
        /// <param name="dictionary">Wörterbuch der persistierten Klassen (Aufbau der Datenbanktabellen).</param>
        /// <param name="provider">Datenspeicher (z. B. ein Provider eines anderen Datalayer).</param>
        /// <param name="objectsToDisposeOnDisconnect">Objekte-To-Dispose-On-Disconnect</param>
        public TZalraviaSimpleDataLayer(
            string registration,
            XPDictionary dictionary,
            IDataStore provider,
            IDisposable[] objectsToDisposeOnDisconnect) : base(dictionary, provider, objectsToDisposeOnDisconnect)
        {
            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(registration, nameof(registration));
            registration.IsValidRegistrationNo(true);
            this.Registration = registration;
        }
        #endregion
        #region Public
        #region ITZalraviaDataLayer
        /// <inheritdoc/>
        public string Registration { get; private set; }
        /// <inheritdoc/>
        public Dictionary<string, DBTableInfo> LinkFieldInfos
        {
            get
            {
                // Loaded lazily on first access and cached for the layer's lifetime; schema
                // changes made later are not picked up.
                if (linkFieldInfos == null)
                {
                    // This runs a query through this layer, so it must not be triggered before the
                    // underlying store can answer.
                    linkFieldInfos = this.GetLinkFieldInfos();
                }
                return linkFieldInfos;
            }
        }
        /// <inheritdoc/>
        public bool? UseCompatibilityMode
        {
            get
            {
                // The setting is read once; changes made while running take effect only in a new
                // data layer.
                if (!useCompatibilityMode.HasValue)
                {
                    Settings settings = new Settings();
                    useCompatibilityMode = settings.UseCompatibilityMode;
                }
                return useCompatibilityMode;
            }
        }
        /// <summary>
        /// Location members: locations are reported as disabled, while HasLocations and the
        /// location lookups below throw NotImplementedException when called.
        /// </summary>
        public bool IsLocationsEnabled => false;

        public IConfigurationSettings ConfigurationSettings => null;

        public bool HasLocations => throw new NotImplementedException();
        #endregion
        #region xpo
        /// <summary>
        /// Gibt die Daten die über die Select-Statements von der Datenbank ausgewählt wurden zurück.
        /// </summary>
        /// <param name="selects">Select-Statements</param>
        /// <returns>Ausgewählte Daten</returns>
        public override SelectedData SelectData(params SelectStatement[] selects)
        {
            // The type-table redirect must run first, so compatibility filtering sees the final
            // table names; "_XPObjectType" is then matched only if it is itself a link table.
            this.ChangeObjectTypeTable(selects);
            // Both steps modify the caller's statements in place before they are passed to the
            // base implementation.
            this.AddCompatibilityCriteriaOperatos(selects);
            return base.SelectData(selects);
        }
        #endregion
        
        
        #region IServiceDataLayer
        public Type GetClassType(int objectType)
        {
            throw new NotImplementedException();
        }

        public Type GetClassType(string classID)
        {
            throw new NotImplementedException();
        }

        public UnitOfWork GetLocationUnitOfWorkById(string locationUserKey)
        {
            throw new NotImplementedException();
        }

        public List<string> GetLocationIdentities()
        {
            throw new NotImplementedException();
        }
        #endregion
        #endregion
    }
}
