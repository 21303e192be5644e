using sytevel.Common.Core.Xpo.Service.Contract;
using sytevel.Service.Core.Xpo.Service;

namespace sytevel.Service.Core.Host
{
    /// <summary>
    /// The object service the host offers when no other is configured: the duplex object service over the
    /// default service layer (IObjectService and IObjectDuplexService endpoints).
    /// </summary>
    public class HostObjectService : ObjectDuplexService, IObjectDuplexService
    {
    }
}
