/*
 * Entity version of the selection contract: a current entity, a list of selected entities, and
 * session access through IXPSessionProvider. Unlike the data versions, the entity type parameters
 * have no class constraint.
 */
using sytevel.Common.Core.Collections;
using sytevel.Common.Core.Xpo;

namespace sytevel.Client.Core.ui.ViewModel.Interfaces {
    public interface ISupportEntityCollectionViewModel<TCollectionEntity> : ISupportCollectionViewModel<TCollectionEntity>, IXPSessionProvider {
        TCollectionEntity SelectedEntity { get; set; }
        IDataBindingList<TCollectionEntity> SelectedEntities { get; }
    }

    /// <summary>
    /// Entity is typed TEntity here, unlike the untyped IEntity of ISupportEntityViewModel.
    /// </summary>
    public interface ISupportEntityCollectionViewModel<TEntity, TCollectionEntity> : ISupportEntityCollectionViewModel<TCollectionEntity>, IXPSessionProvider {
        TEntity Entity { get; }
    }
}
