using System.Windows.Controls;

namespace sytevel.Client.Core.ui.View
{
    /// <summary>
    /// Splash screen shown by name while a program starts; shows state text and progress.
    /// </summary>
    public partial class UISplashScreenView : UserControl
    {
        public UISplashScreenView()
        {
            InitializeComponent();
        }
    }
}
