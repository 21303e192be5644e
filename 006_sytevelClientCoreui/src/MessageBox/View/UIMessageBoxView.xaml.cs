using DevExpress.Xpf.Core;

namespace sytevel.Client.Core.ui.MessageBox.View
{
	/// <summary>
	/// Interaction logic for UIMessageBoxView.xaml
	/// </summary>
	public partial class UIMessageBoxView : DXWindow
	{
		#region public methods
		/// <summary>
		/// Plain message box window defined in XAML.
		/// </summary>
		public UIMessageBoxView()
		{
			InitializeComponent();
		}
		#endregion
	}
}
