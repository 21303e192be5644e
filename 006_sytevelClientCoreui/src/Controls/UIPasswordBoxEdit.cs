/*
 * Password editor with a ShowNullTextAlways flag. Setting it to true switches off the inherited
 * ShowNullText and ShowNullTextForEmptyValue options, and setting it back to false restores
 * neither.
 */
using DevExpress.Xpf.Editors;
using System.Windows;

namespace sytevel.Client.Core.ui.Controls {
	public class UIPasswordBoxEdit : PasswordBoxEdit {
		public static readonly DependencyProperty ShowNullTextAlwaysProperty = DependencyProperty.Register("ShowNullTextAlways", typeof(bool), typeof(UIPasswordBoxEdit), null);

		public UIPasswordBoxEdit() { }
		public bool ShowNullTextAlways { get { return (bool)GetValue(ShowNullTextAlwaysProperty); } set { SetValue(ShowNullTextAlwaysProperty, value); } }

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
			if (e.Property != null && e.Property.Name == "ShowNullTextAlways") {
				if (this.ShowNullTextAlways == true) {
					this.ShowNullText = false;
					this.ShowNullTextForEmptyValue = false;
				}
			}
			base.OnPropertyChanged(e);
		}
	}
}
