using System.ComponentModel;
using System.Windows.Controls;
using sytevel.Components.Dateitransfer.ui.Client.ViewModel;

namespace sytevel.Components.Dateitransfer.ui.Client.View
{
    /// <summary>
    /// Document view of a root folder, created by name by the upload window's document service, which
    /// hands its view model the parent and the root folder. The folder view's view model is a child of
    /// this one (it shares its unit of work and receives the ribbon commands routed to the document)
    /// and shows the selected folder.
    /// </summary>
    public partial class RootFolderView : UserControl
    {
        public RootFolderView()
        {
            InitializeComponent();
            var viewModel = RootFolderViewModel.Create();
            var folderViewModel = FolderViewModel.Create();
            folderViewModel.ParentViewModel = viewModel;
            ((INotifyPropertyChanged)viewModel).PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(RootFolderViewModel.SelectedEntity))
                    folderViewModel.Parameter = viewModel.SelectedEntity;
            };
            Folders.IsKeyboardFocusWithinChanged += (s, e) => viewModel.IsKeyboardFocusWithinChanged(e);
            Folder.DataContext = folderViewModel;
            DataContext = viewModel;
            Loaded += (s, e) => viewModel.Loaded();
        }
    }
}
