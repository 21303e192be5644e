using System.Windows.Controls;
using sytevel.Client.Core.ui.ViewModel;

namespace sytevel.Components.Dateitransfer.ui.Client.View
{
    /// <summary>
    /// Documents and upload progress of a folder; RootFolderView sets its FolderViewModel.
    /// </summary>
    public partial class FolderView : UserControl
    {
        public FolderView()
        {
            InitializeComponent();
            Documents.IsKeyboardFocusWithinChanged += (s, e) => (DataContext as UIViewModel)?.IsKeyboardFocusWithinChanged(e);
            Loaded += (s, e) => (DataContext as UIViewModel)?.Loaded();
        }
    }
}
