using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using sytevel.Client.Core.ui.Services;
using sytevel.Components.Dateitransfer.ui.Client.ViewModel;

namespace sytevel.Components.Dateitransfer.ui.Client.View
{
    /// <summary>
    /// Main window of the upload client, which the launcher opens for the verb "Upload". Its view
    /// model gets the window's services (documents shown as tabs, message boxes, the window itself);
    /// the ribbon and the documents find them through their parent.
    /// </summary>
    public partial class UploadServiceMainView : DXWindow
    {
        public UploadServiceMainView()
        {
            InitializeComponent();
            var viewModel = UploadServiceMainViewModel.Create();
            IServiceContainer services = ((ISupportServices)viewModel).ServiceContainer;
            services.RegisterService(new DockingDocumentUIService { DocumentGroup = Documents });
            services.RegisterService(new UIMessageBoxService());
            services.RegisterService(new UICurrentWindowService(this));
            DataContext = viewModel;
            Loaded += (s, e) => viewModel.Loaded();
            Closing += (s, e) => viewModel.Close(e);
        }
    }
}
