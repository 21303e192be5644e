using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using sytevel.Client.Core.ui.Controls;
using sytevel.Common.Core.Xpo;

namespace sytevel.Client.Core.ui.Extensions
{
    public static partial class UIExtensions
    {
        /// <summary>
        /// Once the editor is loaded: read-only state from the entity bound through the property,
        /// and the alternative values button when the editor uses alternative values.
        /// </summary>
        public static void OnLoadedPrepareEditor(this TextEdit editor, DependencyProperty dependencyProperty)
        {
            editor.OnPrepareEditor(dependencyProperty);

            if (editor is ISupportAlternativeValuesProvider provider && provider.UseAlternativeValues)
            {
                editor.DoVerifyAlternativeValues(dependencyProperty);
            }
        }

        /// <summary>
        /// The same for editor settings: the editor they created last turns read-only when the
        /// entity bound through the settings' property locks it.
        /// </summary>
        public static void OnLoadedPrepareEditorSettings(this BaseEditSettings settings, DependencyProperty dependencyProperty)
        {
            var expression = BindingOperations.GetBindingExpression(settings, dependencyProperty);
            if (expression?.ResolvedSource is IEntity entity && !string.IsNullOrEmpty(expression.ResolvedSourcePropertyName) && settings.Editor is BaseEdit editor)
            {
                editor.IsReadOnly = entity.IsPropertyReadOnly(expression.ResolvedSourcePropertyName);
            }
        }

        /// <summary>
        /// The property of the binding source that the element's dependency property is bound to;
        /// null without a resolved binding.
        /// </summary>
        public static PropertyInfo GetBindingPropertyInfoByBindingExpression(this DependencyObject element, DependencyProperty dependencyProperty)
        {
            var expression = BindingOperations.GetBindingExpression(element, dependencyProperty);
            if (expression?.ResolvedSource == null || string.IsNullOrEmpty(expression.ResolvedSourcePropertyName))
            {
                return null;
            }

            return expression.ResolvedSource.GetType().GetProperty(expression.ResolvedSourcePropertyName);
        }

        /// <summary>
        /// Every element of type T in the logical tree below the root.
        /// </summary>
        public static IEnumerable<T> FindLogicalChildrenOfType<T>(this DependencyObject root) where T : DependencyObject
        {
            foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
            {
                if (child is T match)
                {
                    yield return match;
                }

                foreach (var descendant in child.FindLogicalChildrenOfType<T>())
                {
                    yield return descendant;
                }
            }
        }
    }
}
