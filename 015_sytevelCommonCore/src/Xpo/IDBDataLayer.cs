/*
 * Extends the XPO IDataLayer with its connection provider store, a SecureString connection string,
 * a data source directory and disposal settings.
 */
using System;
using System.Security;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;

namespace sytevel.Common.Core.Xpo
{
    public interface IDBDataLayer : IDataLayer
    {
        bool ClearOnDispose { get; set; }

        IDisposable[] ObjectsToDisposeOnDisconnect { get; }

        IDataStore ConnectionProvider { get; }

        SecureString ConnectionString { get; }

        string DataSourceDirectory { get; }
    }
}
