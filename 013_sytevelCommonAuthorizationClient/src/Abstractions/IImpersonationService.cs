using System;
using System.Threading.Tasks;

namespace sytevel.Common.Authorization.Client.Abstractions
{
    /// <summary>
    /// Swaps the current request's token for an impersonation token; Dispose puts the origin token back.
    /// </summary>
    public interface IImpersonationService : IDisposable
    {
        Task ImpersonateAsync();
    }
}
