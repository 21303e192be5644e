/*
 * Exposes a view model's items as a typed bindable list, and adds sorting support through
 * ISortingProvider.
 */
using sytevel.Common.Core.Collections;

namespace sytevel.Client.Core.ui.ViewModel.Interfaces {
    public interface ISupportCollectionViewModel<T> : ISupportCollectionViewModel, ui.ComponentModel.ISortingProvider {
        IDataBindingList<T> Collection { get; }
    }
}
