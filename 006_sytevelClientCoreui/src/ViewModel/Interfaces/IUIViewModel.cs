using System;
using System.Collections.Generic;
using System.Windows;
using DevExpress.Mvvm;

namespace sytevel.Client.Core.ui.ViewModel.Interfaces {
    /// <summary>
    /// Contract of every view model of the client: parent and parameter from the view, progress,
    /// children that commands are routed to, and the view events it is told of.
    /// </summary>
    public interface IUIViewModel : ISupportParentViewModel, ISupportParameter, ISupportProgressViewModel, IDisposable, ISupportChildViewModel {
        void IsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e);
        void Loaded();
    }

    /// <summary>
    /// The registered child view models; commands run by name reach them after their parent.
    /// </summary>
    public interface ISupportChildViewModel {
        IList<IUIViewModel> ChildViewModels { get; }
    }
}
