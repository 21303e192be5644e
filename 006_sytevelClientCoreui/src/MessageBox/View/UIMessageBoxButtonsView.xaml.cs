/*
 * WPF user control code-behind whose constructor only loads its XAML markup, adding no behavior of
 * its own.
 */
namespace sytevel.Client.Core.ui.MessageBox.View
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaktionslogik für UIMessageBoxButtonsView.xaml
    /// </summary>
    public partial class UIMessageBoxButtonsView : UserControl
    {
        public UIMessageBoxButtonsView()
        {
            // Builds the element tree from the XAML; without this call the control renders empty.
            this.InitializeComponent();
        }
    }
}
