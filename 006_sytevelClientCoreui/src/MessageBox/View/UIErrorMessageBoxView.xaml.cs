/*
 * Code-behind for the error dialog's DXWindow; it only loads its XAML content and holds no logic.
 */
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.LayoutControl;

namespace sytevel.Client.Core.ui.MessageBox.View
{
	/// <summary>
	/// Interaction logic for UIErrorMessageBoxView.xaml
	/// </summary>
	public partial class UIErrorMessageBoxView : DXWindow
	{
		#region public methods
		public UIErrorMessageBoxView()
		{
			InitializeComponent();
		}
		#endregion
	}
}
