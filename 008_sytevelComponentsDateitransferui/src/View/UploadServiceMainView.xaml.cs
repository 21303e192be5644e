using DevExpress.Xpf.Core;

namespace sytevel.Components.Dateitransfer.ui.Client.View
{
    /// <summary>
    /// Main window of the upload client, which the launcher opens for the verb "Upload".
    /// </summary>
    public partial class UploadServiceMainView : DXWindow
    {
        public UploadServiceMainView()
        {
            InitializeComponent();
        }
    }
}
