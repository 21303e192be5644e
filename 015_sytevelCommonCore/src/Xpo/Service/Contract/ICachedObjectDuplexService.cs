using System.ServiceModel;

namespace sytevel.Common.Core.Xpo.Service.Contract
{
    /// <summary>
    /// Cached object service whose server reports back to the caller through IServiceCallback.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IServiceCallback))]
    public interface ICachedObjectDuplexService : ICachedObjectService
    {
    }
}
