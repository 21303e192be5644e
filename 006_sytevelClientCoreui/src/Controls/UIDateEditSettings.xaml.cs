/*
 * Adds a bindable EditValue to DevExpress date edit settings and passes that property to
 * OnLoadedPrepareEditorSettings once the settings object has loaded.
 */
using DevExpress.Xpf.Editors.Settings;
using sytevel.Client.Core.ui.Extensions;
using System.Windows;

namespace sytevel.Client.Core.ui.Controls
{
    public class UIDateEditSettings : DateEditSettings
    {
        /// <summary>
        /// Typed object with no metadata, so the default is null.
        /// </summary>
        public static readonly DependencyProperty EditValueProperty
            = DependencyProperty.Register("EditValue", typeof(object), typeof(UIDateEditSettings), null);

        public object EditValue
        {
            get { return GetValue(EditValueProperty); }
            set { SetValue(EditValueProperty, value); }
        }

        public UIDateEditSettings()
        {
            Loaded += (s, e) =>
            {
                this.OnLoadedPrepareEditorSettings(EditValueProperty);
            };
        }
    }
}
