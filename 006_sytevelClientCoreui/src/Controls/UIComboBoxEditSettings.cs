/*
 * Column editor settings that make grid columns create UIComboBoxEdit instances. No extra
 * configuration is added; the editor type alone brings the alternative-value and null-text
 * behaviour with it.
 */
using System.Windows;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid.LookUp;
using sytevel.Client.Core.ui.ViewModel.Interfaces;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.Extensions;

namespace sytevel.Client.Core.ui.Controls
{
    public class UIComboBoxEditSettings : ComboBoxEditSettings
    {
        /// <inheritdoc />
        public override IBaseEdit CreateEditor(bool assignEditorSettings = true, IDefaultEditorViewInfo defaultViewInfo = null,
            EditorOptimizationMode optimizationMode = EditorOptimizationMode.UnLoaded)
        {
            UIComboBoxEdit editor = new UIComboBoxEdit();

            // Passes true whatever value assignEditorSettings has.
            ApplyToEdit(editor, true, defaultViewInfo);

            return editor;
        }
    }
}
