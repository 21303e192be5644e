using DevExpress.Xpo;

namespace sytevel.Common.Core.Xpo.Service
{
    /// <summary>
    /// Data layer of the object service on the server side.
    /// </summary>
    public interface IServiceDataLayer : IDataLayer
    {
    }
}
