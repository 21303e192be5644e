/*
 * Data layer exposing its cached object service client, which can also be fetched by client type.
 */
using DevExpress.Xpo;

namespace sytevel.Common.Core.Xpo.Service
{
    public interface IClientDataLayer : IDataLayer
	{
		ICachedObjectServiceClient Client { get; }

		TServiceClient GetClient<TServiceClient>() where TServiceClient: class, ICachedObjectServiceClient;
	}
}
