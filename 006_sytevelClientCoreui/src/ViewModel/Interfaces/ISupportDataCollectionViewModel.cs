/*
 * Adds selection to the collection contract: one current item plus a list of selected items. A
 * second form also carries a separate Data object of its own type.
 */
using sytevel.Common.Core.Collections;

namespace sytevel.Client.Core.ui.ViewModel.Interfaces {

    public interface ISupportDataCollectionViewModel<TCollectionData> : ISupportCollectionViewModel<TCollectionData> where TCollectionData : class {
        TCollectionData SelectedItem { get; set; }
        IDataBindingList<TCollectionData> SelectedItems { get; }
    }

    /// <summary>
    /// Data is declared here instead of inherited, so this interface cannot be assigned to
    /// ISupportDataViewModel.
    /// </summary>
    public interface ISupportDataCollectionViewModel<TData, TCollectionData> : ISupportDataCollectionViewModel<TCollectionData> where TData : class where TCollectionData : class {
        TData Data { get; }
    }
}
