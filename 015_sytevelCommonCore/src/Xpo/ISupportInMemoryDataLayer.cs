/*
 * A data layer that also offers an in-memory data layer, plus created and default in-memory units
 * of work.
 */
using DevExpress.Xpo;

namespace sytevel.Common.Core.Xpo
{
    public interface ISupportInMemoryDataLayer : IDataLayer
    {
        IDBDataLayer InMemoryDataLayer { get; }

        XPUnitOfWork CreateInMemoryUnitOfWork();

        XPUnitOfWork DefaultInMemoryUnitOfWork { get; }
    }
}
