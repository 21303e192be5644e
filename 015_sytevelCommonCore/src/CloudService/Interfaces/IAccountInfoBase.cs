using System;

namespace sytevel.Common.Core.CloudService.Interfaces
{
    /// <summary>
    /// Minimal account identity that can be disposed independently of the full account info.
    /// </summary>
    public interface IAccountInfoBase : IDisposable
    {
        /// <summary>
        /// Name des Loginkontos am Cloud-Server.
        /// </summary>
        string Registration { get; }

        /// <summary>
        /// Caption meant for display, separate from the login name in Registration.
        /// </summary>
        string DisplayName { get; }
    }
}
