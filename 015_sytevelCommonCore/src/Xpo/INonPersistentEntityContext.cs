namespace sytevel.Common.Core.Xpo
{
    /// <summary>
    /// Declares the NonPersistent EntityContext interface.
    /// </summary>
    /// <typeparam name="TEntity">The type of the entity.</typeparam>
    public interface INonPersistentEntityContext<TEntity> : IEntityContext
    {
        /// <summary>
        /// Hides the base Collection with a typed binding list of non-persistent entities.
        /// </summary>
        new Collections.IEntityBindingList<TEntity> Collection { get; }

        /// <summary>
        /// Rebuilds the collection, because these entities are not loaded from the database.
        /// </summary>
        void Refresh();
    }
}
