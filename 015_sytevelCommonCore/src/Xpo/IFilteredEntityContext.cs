/*
 * An entity context with a settable source entity and an UpdateFilter call.
 */
namespace sytevel.Common.Core.Xpo
{
    public interface IFilteredEntityContext : IEntityContext
    {
        IEntity ContextSourceEntity { get; set; }

        void UpdateFilter();
    }
}
