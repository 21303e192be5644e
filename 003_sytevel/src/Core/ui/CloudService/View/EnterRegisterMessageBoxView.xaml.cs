using DevExpress.Xpf.Core;

namespace sytevel.Core.ui.CloudService.View
{
    /// <summary>
    /// Dialog asking for the register number, opened by name through the message box service.
    /// </summary>
    public partial class EnterRegisterMessageBoxView : DXWindow
    {
        public EnterRegisterMessageBoxView()
        {
            InitializeComponent();
        }
    }
}
