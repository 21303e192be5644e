/*
 * Code-behind for a DevExpress DXWindow; the constructor only loads the content defined in the
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;

namespace sytevel.Client.Core.ui.Wizard.View
{
    /// <summary>
    /// Interaktionslogik für UIWizardView.xaml
    /// </summary>
    public partial class UIWizardView : DXWindow
    {
        public UIWizardView()
        {
            InitializeComponent();
        }
    }
}
