using System.ServiceModel;
using sytevel.Common.Core.Xpo.Service.Contract;

namespace sytevel.Core.bl.XPO.TZalravia.Service
{
    /// <summary>
    /// Object service contract of the practice database (TZalravia entities).
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface ITZalraviaObjectService : IObjectService
    {
    }

    /// <summary>
    /// Cached object service contract of the practice database; services built on it (e.g. the
    /// file transfer) add their own operations.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface ITZalraviaCachedObjectService : ICachedObjectService
    {
    }
}
