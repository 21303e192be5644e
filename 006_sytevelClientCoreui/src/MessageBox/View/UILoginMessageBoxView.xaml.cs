/*
 * Code-behind for the login dialog's DXWindow; it only loads its XAML content and adds no
 * behaviour.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.LayoutControl;

namespace sytevel.Client.Core.ui.MessageBox.View
{
	/// <summary>
	/// Interaction logic for UILoginMessageBoxView.xaml
	/// </summary>
	public partial class UILoginMessageBoxView : DXWindow
	{
		#region public methods
		public UILoginMessageBoxView()
		{
			InitializeComponent();
		}
		#endregion
	}
}
