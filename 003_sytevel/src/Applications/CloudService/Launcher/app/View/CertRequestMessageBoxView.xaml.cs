/*
 * Code-behind for a DevExpress DXWindow. Its constructor only loads the XAML-defined content, and
 * the window has no logic of its own.
 */
using DevExpress.Xpf.Core;
using System.Windows;
using DevExpress.Xpf.Editors;
using System.ComponentModel.DataAnnotations;

namespace sytevel.Applications.CloudService.Launcher.app.View
{
    /// <summary>
    /// Interaktionslogik für CertRequestMessageBoxView.xaml
    /// </summary>
    public partial class CertRequestMessageBoxView : DXWindow
    {
        public CertRequestMessageBoxView()
        {
            InitializeComponent();
        }
    }
}
