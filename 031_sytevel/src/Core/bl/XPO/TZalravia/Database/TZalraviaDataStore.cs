using System;
using DevExpress.Xpo.DB;
using sytevel.Common.Core.Xpo.Service;
using sytevel.Service.Core.Xpo.Ads;

namespace sytevel.Core.bl.XPO.TZalravia.Database
{
    /// <summary>
    /// Lokale Datenbank.
    /// </summary>
    public class TZalraviaDataStore : AdsDataStore, IAccountDataStore
    {
        /// <summary>
        /// Erzeugt einen Datensatzspeicher.
        /// </summary>
        /// <param name="registration">Registration</param>
        /// <param name="dataStore">DataStore.</param>
        /// <param name="objectsToDisposeOnDisconnect">Objects to dispose on disconnect</param>
        public TZalraviaDataStore(
            string registration,
            IDataStore dataStore,
            System.IDisposable[] objectsToDisposeOnDisconnect
        ) : base(dataStore, objectsToDisposeOnDisconnect)
        {
            // Stored without validation; the data layer checks the registration number, but this
            // store does not.
            this.Registration = registration;
        }

        /// <summary>
        /// Gets or sets the registration.
        /// </summary>
        /// <value>
        /// The registration.
        /// </value>
        public string Registration { get; private set; }
    }
}
