/*
 * IObjectService client combining XPO serializable object layer interfaces with WCF communication
 * lifetime, exposing the service channel, a client object layer, typed channels and client units
 * of work.
 */
using System;
using System.ServiceModel;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Helpers;
using sytevel.Common.Core.Xpo.Service.Contract;

namespace sytevel.Common.Core.Xpo.Service
{
    public interface IObjectServiceClient : ISerializableObjectLayer, ISerializableObjectLayerProvider, ISerializableObjectLayerEx, ICommunicationObject, IDisposable
	{
		IObjectService ClientChannel { get; }

		IObjectLayer ClientObjectLayer { get; }

		IContractType GetChannel<IContractType>() where IContractType : class, IObjectService;

		UnitOfWork GetClientUnitOfWork();
	}
}
