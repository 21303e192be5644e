/*
 * Column editor settings that create UIAutoCompleteEdit instances and supply them with an
 * autocomplete context found through reflection. CreateEditor builds the editor, copies the base
 * lookup settings onto it and then calls ApplySettings. When AutoCompleteContextSource is bound to
 * a path starting with "Collection/", ApplySettings reads an AutoCompleteContextAttribute from the
 * matching property of the view model's ItemType and asks the view model's session for that
 * context. The context is kept in Context, so the first one resolved is reused by every later
 * editor these settings create. A SourceEntity binding to the view model's Entity makes
 * OnPropertyChanged reload the context's collection whenever the entity changes.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid.LookUp;
using sytevel.Client.Core.ui.ViewModel.Interfaces;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Common.Extensions;

namespace sytevel.Client.Core.ui.Controls
{
    public class UIAutoCompleteEditSettings : LookUpEditSettings
    {
        #region SourceContextModelProperty

        /// <summary>
        /// Identifies the <see cref="AutoCompleteContextSource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AutoCompleteContextSourceProperty =
            DependencyProperty.Register(nameof(AutoCompleteContextSource),
                typeof(object),
                typeof(UIAutoCompleteEditSettings),
                null);

        /// <summary>
        /// Identifies the <see cref="SourceEntity"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SourceEntityProperty =
            DependencyProperty.Register(nameof(SourceEntity),
                typeof(object),
                typeof(UIAutoCompleteEditSettings),
                null);

        /// <summary>
        /// Identifies the <see cref="IsContextChanged"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsContextChangedProperty =
            DependencyProperty.Register(nameof(IsContextChanged),
                typeof(bool),
                typeof(UIAutoCompleteEditSettings),
                null);
        #endregion

        /// <inheritdoc />
        public override IBaseEdit CreateEditor(bool assignEditorSettings = true, IDefaultEditorViewInfo defaultViewInfo = null,
            EditorOptimizationMode optimizationMode = EditorOptimizationMode.UnLoaded)
        {
            UIAutoCompleteEdit editor = new UIAutoCompleteEdit();

            // ApplySettings runs after ApplyToEdit, so the Context and ItemsSource it assigns are
            // written last. assignEditorSettings is not consulted; true is always passed.
            this.ApplyToEdit(editor, true, defaultViewInfo);

            ApplySettings(editor);

            return editor;
        }

        private UIAutoCompleteEdit ApplySettings(UIAutoCompleteEdit editor) {
            // Outside a running application the editor is returned with only the base settings.
            if (this.IsInDesignMode()) {
                return editor;
            }

            if (editor != null) {
                // The binding is read from these settings, not from the editor. Without one,
                // nothing further is done, including the SourceEntity binding.
                BindingExpression bindingExpression = GetBindingExpression(AutoCompleteContextSourceProperty);
                if (bindingExpression != null && bindingExpression.ParentBinding != null) {
                    string sourcePath = bindingExpression.ParentBinding.Path.Path;

                    // All of these must hold: no cached Context, a DataContext that is both a
                    // collection view model and a session provider, and a path such as
                    // "Collection/Customer" (matched case-insensitively).
                    if ((Context == null) &&
                        (DataContext != null) &&
                        (DataContext.IsInstanceOf(typeof(ISupportCollectionViewModel)) &&
                         (DataContext.IsInstanceOf(typeof(IXPSessionProvider)) &&
                                  (sourcePath.StartsWith("Collection/", System.StringComparison.OrdinalIgnoreCase))))) {

                        string propertyName = sourcePath.SubstringAfter("/", System.StringComparison.OrdinalIgnoreCase);
                        ISupportCollectionViewModel viewModel =
                            DataContext as ISupportCollectionViewModel;

                        if ((Context == null) && viewModel != null && (viewModel.ItemType != null) &&
                            !string.IsNullOrEmpty(propertyName)) {
                            // GetProperty finds only public members with this exact name. If none
                            // exists, or it has no attribute, Context stays null and the editor
                            // gets no items.
                            PropertyInfo property = viewModel.ItemType.GetProperty(propertyName);
                            if (property != null) {
                                AutoCompleteContextAttribute autoCompleteContextAttribute =
                                    property.GetCustomAttribute<AutoCompleteContextAttribute>();
                                if ((autoCompleteContextAttribute != null) && autoCompleteContextAttribute.Type != null) {
                                    IAutoCompleteContext autoCompleteContext =
                                        ((IXPSessionProvider) viewModel).Session.GetAutoCompleteContext(autoCompleteContextAttribute.Type);
                                    // Only the first resolved context is kept, so a later
                                    // DataContext cannot replace it on these settings.
                                    if (Context == null) {
                                        Context = autoCompleteContext;
                                    }
                                }
                            }
                        }
                    }


                    // BINDING

                    if (BindingOperations.IsDataBound(editor, UIAutoCompleteEdit.AutoCompleteContextSourceProperty) == false &&
                        Context != null) {
                        // Context is dereferenced here, so it is only applied once it has been
                        // resolved.
                        editor.Context = Context;
                        // Items come straight from the context's ValueCollection.
                        // Context.ReloadCollection in OnPropertyChanged refreshes that same
                        // collection.
                        editor.ItemsSource = Context.ValueCollection;
                    }

                    if (BindingOperations.IsDataBound(editor, SourceEntityProperty) == false) {
                        Binding b = new Binding(nameof(ICollectionWithEntityViewModel.Entity));
                        b.Mode = BindingMode.OneWay;
                        b.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                        // The binding source is the DataContext at creation time, so a later
                        // DataContext change does not move this binding.
                        b.Source = DataContext;
                        SetBinding(SourceEntityProperty, b);
                    }
                }
            }

            return editor;
        }

        /// <summary>Gets or sets the auto complete context source to use</summary>
        /// <value>The auto complete context source</value>
        public object AutoCompleteContextSource
        {
            get => (GetValue(AutoCompleteContextSourceProperty));
            set => SetValue(AutoCompleteContextSourceProperty, value);
        }

        /// <summary>Gets or sets whether the autocomplete context changed on filling up the SourceEntity</summary>
        /// <value>True if the context changed</value>
        public bool IsContextChanged
        {
            // The property is registered with no metadata, so its default is false and the cast
            // never sees null.
            get => ((bool)GetValue(IsContextChangedProperty));
            set => SetValue(IsContextChangedProperty, value);
        }

        /// <summary>Gets or sets the source entity of the autocomplete grid values</summary>
        /// <value>The source entity.</value>
        public object SourceEntity {
            get => (GetValue(SourceEntityProperty));
            set => SetValue(SourceEntityProperty, value);
        }

        /// <summary>Gets or sets the autocomplete context (if already initialized)</summary>
        /// <value>The context.</value>
        public IAutoCompleteContext Context { get; set; }

        /// <inheritdoc />
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Properties are matched by name, so only changes to SourceEntity start a reload.
            if ((e.Property != null) && (e.Property.Name == nameof(SourceEntity))) {
                // Reloading is skipped if no context has been resolved yet or if its session is
                // already disposed.
                if (Context != null && !Context.Session.IsDisposed()) {
                    Context.ReloadCollection();
                }
            }
            base.OnPropertyChanged(e);
        }
    }
}
