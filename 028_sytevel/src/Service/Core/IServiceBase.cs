/*
 * Declares the read-only session, caption, registration and login identity a disposable service
 * exposes.
 */
using System;

namespace sytevel.Service.Core
{
    public interface IServiceBase: IDisposable
    {
        #region Properties

        string SessionId { get; }
        string Caption { get; }
        string Registration { get; }
        string Login { get; }
        string LoginFullName { get; }

        #endregion Properties
    }
}
