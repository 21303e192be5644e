using System.Collections.ObjectModel;
using DevExpress.Xpf.Editors.Helpers;

namespace sytevel.Client.Core.ui.ComponentModel {
    /// <summary>
    /// The sort fields a grid bound to the view model applies, in order of priority.
    /// </summary>
    public interface ISortingProvider {
        ObservableCollection<SortingInfo> Sorting { get; }
    }
}
