/*
 * Disposable client for the cached object service, exposing its WCF client channel, typed service
 * channel and data layer, plus a typed channel getter and client units of work.
 */
using System;
using System.ServiceModel;
using DevExpress.Xpo;
using sytevel.Common.Core.Xpo.Service.Contract;

namespace sytevel.Common.Core.Xpo.Service
{
    public interface ICachedObjectServiceClient : IDisposable
    {
        IClientChannel ClientChannel { get; }

        ICachedObjectService ClientObjectChannel { get; }

        IDataLayer ClientDataLayer { get; }

        IContractType GetChannel<IContractType>() where IContractType : class, ICachedObjectService;

        UnitOfWork GetClientUnitOfWork();
    }
}
