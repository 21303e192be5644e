/*
 * Code-behind for a DevExpress DXWindow. The constructor only loads the XAML-defined content
 * through InitializeComponent and adds no logic of its own.
 */
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.LayoutControl;

namespace sytevel.Client.Core.ui.MessageBox.View
{
	/// <summary>
	/// Interaction logic for SelectAvailableSmartCardReaderMessageBoxView.xaml
	/// </summary>
	public partial class SelectAvailableSmartCardReaderMessageBoxView : DXWindow
	{
		#region public methods
		public SelectAvailableSmartCardReaderMessageBoxView()
		{
			InitializeComponent();
		}
		#endregion
	}
}
