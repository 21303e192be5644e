/*
 * Declares the duplex WCF service contract. It takes the generic object operations from
 * IObjectDuplexService, sends callbacks through IServiceCallback and adds one search operation.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using DevExpress.Xpo.DB;
using sytevel.Common.Core.Xpo.Service.Contract;
using sytevel.Common.Stammdatendienst.Model;
using sytevel.Common.Stammdatendienst.Model.Enumerations;

namespace sytevel.Common.Stammdatendienst.Contract
{
    [ServiceContract(CallbackContract = typeof(IServiceCallback))]
    public interface IStammdatendienstService : IObjectDuplexService
    {
        #region Custom Operations

        /// <summary>
        /// Takes a search term plus a form type and returns a string array wrapped in an
        /// OperationResult.
        /// </summary>
        [OperationContract]
        OperationResult<string[]> SucheHPN(string suchbegriff, Muster muster);

        #endregion
    }
}
