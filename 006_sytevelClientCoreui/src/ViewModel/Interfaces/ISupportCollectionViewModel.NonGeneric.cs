using sytevel.Common.Core.Xpo;

namespace sytevel.Client.Core.ui.ViewModel.Interfaces {
    /// <summary>
    /// A list view model independent of its item type: the type of its items, and Begin/EndUpdate
    /// around changes made in one go (EndUpdate refreshes the list unless skipRefresh).
    /// </summary>
    public interface ISupportCollectionViewModel {
        System.Type ItemType { get; }
        bool IsEmpty { get; }
        void BeginUpdate();
        void EndUpdate(bool skipRefresh = false);
    }

    /// <summary>
    /// A list view model that also edits the entity the list belongs to.
    /// </summary>
    public interface ICollectionWithEntityViewModel {
        IEntity Entity { get; }
    }
}
