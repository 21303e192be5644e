using System.ServiceModel;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Exceptions;

namespace sytevel.Common.Core.Xpo.Service.Contract
{
    /// <summary>
    /// Schnittstelle für den LokalClient.<br />
    /// Die Methode Hello wird nur vom ObjectServer verwendet um festzustellen ob der ObjectServer gestartet ist.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface ICachedObjectService : ICachedDataStoreWarpService
    {
        /// <summary>
        /// Cheap call used to check that the server is running.
        /// </summary>
        [OperationContract]
        OperationResult<string> Hello();

		/// <summary>
		/// Runs a command on the named object on the server; pass commitWhenDone false to leave the
		/// changes uncommitted.
		/// </summary>
		[OperationContract]
		object ExecuteAtServer(string typeName, string identity, string command, object[] args, bool commitWhenDone = true);
	}
}
