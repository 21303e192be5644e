/*
 * Minimal wizard page contract, and a WPF FrameworkElement already has matching Visibility and
 * DataContext properties.
 */
using System.Windows;

namespace sytevel.Client.Core.ui.Wizard.View {
    public interface IWizardPageView {
        Visibility Visibility { get; set; }
        object DataContext { get; set; }
    }
}
