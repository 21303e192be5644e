/*
 * A cached XPO data store that also exposes a Registration string.
 */
using System.Security;
using DevExpress.Xpo.DB;

namespace sytevel.Common.Core.Xpo.Service
{
    public interface IAccountDataStore : ICachedDataStore
    {
        string Registration { get; }
    }
}
