using System.Collections.Generic;
using DevExpress.Xpo;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.DB;
using sytevel.Common.Core.Xpo.Service;
using sytevel.Service.Core.Xpo.Ads;

namespace sytevel.Core.bl.XPO.TZalravia.Database {

    /// <summary>
    /// Combines the ADS, database account and service account layers into one data layer.
    /// </summary>
    public interface ITZalraviaDataLayer : IAdsDataLayer, IDBAccountDataLayer, IServiceAccountDataLayer {

        /// <summary>
        /// The registration of the account (named by both account layers).
        /// </summary>
        new string Registration { get; }

        /// <summary>
        /// FK-Feldinformationen
        /// <br>Key = Entität + Name des Link-Felds, wie im Datafield XMLELEMENT angegeben (z.B. Patient/CID oder PATXID)</br>
        /// </summary>
        Dictionary<string, DBTableInfo> LinkFieldInfos { get; }

        /// <summary>
        /// Compatibility mode
        /// </summary>
        bool? UseCompatibilityMode { get; }

        /// <summary>
        /// Returns a unit of work for one location, identified by a string taken from
        /// GetLocationIdentities.
        /// </summary>
        UnitOfWork GetLocationUnitOfWorkById(string locationIdentity);
        List<string> GetLocationIdentities();
        bool HasLocations { get; }
    }
}
