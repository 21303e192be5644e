/*
 * Column editor settings whose CreateEditor returns a UICheckEdit instead of the base check
 * editor. The base settings are applied to it directly through ApplyToEdit.
 */
using System.Windows;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Editors.Settings;

namespace sytevel.Client.Core.ui.Controls
{
    public class UICheckEditSettings : CheckEditSettings
    {
        #region Overrides of CheckEditSettingsBase

        public override IBaseEdit CreateEditor(bool assignEditorSettings = true, IDefaultEditorViewInfo defaultViewInfo = null, EditorOptimizationMode optimizationMode = EditorOptimizationMode.UnLoaded)
        {
            var editor = new UICheckEdit();

            // Always passes true, ignoring assignEditorSettings.
            ApplyToEdit(editor, true, defaultViewInfo);

            return editor;
        }

        #endregion
    }
}
