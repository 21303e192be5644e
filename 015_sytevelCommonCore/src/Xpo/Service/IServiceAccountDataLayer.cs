/*
 * A service data layer that also exposes a Registration string.
 */
using System.Security;
using DevExpress.Xpo.DB;

namespace sytevel.Common.Core.Xpo.Service
{
    public interface IServiceAccountDataLayer : IServiceDataLayer
    {
        string Registration { get; }
    }
}
