/*
 * WCF contract extending XPO's ISerializableObjectLayerService with Hello and ExecuteAtServer,
 * which targets an object by type name and identity.
 */
using System.ServiceModel;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Exceptions;

namespace sytevel.Common.Core.Xpo.Service.Contract
{
    /// <summary>
    /// Requires a session-capable binding.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IObjectService : ISerializableObjectLayerService
    {
        [OperationContract]
        OperationResult<string> Hello();

        [OperationContract]
        object ExecuteAtServer(string typeName, string identity, string command, object[] args, bool commitWhenDone = true);
    }
}
