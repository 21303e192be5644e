namespace sytevel.Common.Core.Xpo
{
    /// <summary>
    /// A filtered context that reads from the default in-memory data layer.
    /// </summary>
    public interface IInMemoryFilteredContext : IFilteredEntityContext
    {
    }
}
