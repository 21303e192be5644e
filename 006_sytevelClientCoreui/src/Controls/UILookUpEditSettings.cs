/*
 * Builds lookup editors whose item list comes from an entity context, and keeps that context's
 * filter source entity in step with the view model. CreateEditor applies the inherited settings to
 * a new UILookUpEdit and then runs ApplySettings. ApplySettings reads the path of the binding on
 * EntityContextSource. When the path has the form "Collection/<property>" and the DataContext is
 * both a collection view model and a session provider, it resolves Context from the
 * EntityContextAttribute on that item property and fills the editor's ItemsSource. It then binds
 * the editor and, for filtered contexts, FilterSourceEntity. OnPropertyChanged re-runs
 * ApplySettings or pushes filter changes whenever one of the three routed properties changes.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Common.Extensions;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace sytevel.Client.Core.ui.Controls {
	public class UILookUpEditSettings : DevExpress.Xpf.Grid.LookUp.LookUpEditSettings {
		/// <summary>
		/// Only the path of the binding set on this property is used; its value is never read here,
		/// so setting it directly without a binding has no effect on the editor.
		/// </summary>
		public static readonly DependencyProperty EntityContextSourceProperty = DependencyProperty.Register("EntityContextSource", typeof(object), typeof(UILookUpEditSettings), null);
		public static readonly DependencyProperty FilterSourceEntityProperty = DependencyProperty.Register("FilterSourceEntity", typeof(object), typeof(UILookUpEditSettings), null);
		public static readonly DependencyProperty UpdateFilterSourceEntityProperty = DependencyProperty.Register("UpdateFilterSourceEntity", typeof(object), typeof(UILookUpEditSettings), null);
		public static readonly DependencyProperty IsEntityContextChangedProperty = DependencyProperty.Register("IsEntityContextChangedProperty", typeof(bool), typeof(UILookUpEditSettings), null);
		public static readonly DependencyProperty ProcessNewValueMethodNameProperty = DependencyProperty.Register("ProcessNewValueMethodName", typeof(string), typeof(UILookUpEditSettings), null);

		public UILookUpEditSettings() { }
		/// <summary>
		/// The assignEditorSettings and optimizationMode arguments are not used; the inherited
		/// settings are always applied before the entity context wiring.
		/// </summary>
		public override IBaseEdit CreateEditor(bool assignEditorSettings, IDefaultEditorViewInfo defaultViewInfo, DevExpress.Xpf.Editors.Helpers.EditorOptimizationMode optimizationMode) {
			UILookUpEdit baseEdit = new UILookUpEdit();
			base.ApplyToEdit(baseEdit, true, defaultViewInfo);

			baseEdit = ApplySettings(baseEdit);

			return baseEdit;
		}

		/// <summary>
		/// Returns the same editor instance it was given; a null editor, for example when no editor
		/// exists yet at a property change, passes through unchanged.
		/// </summary>
		private UILookUpEdit ApplySettings(UILookUpEdit editor) {
			if (editor != null) {
				Binding entityContextSourceBinding = BindingOperations.GetBindingExpression(this, UILookUpEditSettings.EntityContextSourceProperty)?.ParentBinding;

				if (entityContextSourceBinding != null) {
					string contextSourcePath = entityContextSourceBinding.Path.Path;

					// Runs when no context is resolved yet or the existing one is filtered. In the
					// filtered case the resolution block below is skipped because Context is
					// already set, but ItemsSource is still refreshed.
					if (Context == null || (Context?.HasFilter ?? false)) {
						// For a path such as "Collection/Customer", the text after the slash is
						// used as the name of a public property on the view model's ItemType.
						if (DataContext != null && DataContext.IsInstanceOf(typeof(ui.ViewModel.Interfaces.ISupportCollectionViewModel)) && DataContext.IsInstanceOf(typeof(Common.Core.Xpo.IXPSessionProvider)) && contextSourcePath.StartsWith("Collection/", System.StringComparison.OrdinalIgnoreCase)) {
							string propName = contextSourcePath.SubstringAfter("/", System.StringComparison.OrdinalIgnoreCase);
							ui.ViewModel.Interfaces.ISupportCollectionViewModel contextVM = DataContext as ui.ViewModel.Interfaces.ISupportCollectionViewModel;
							if (Context == null && contextVM != null && contextVM.ItemType != null && !string.IsNullOrEmpty(propName)) {
								// GetProperty returns null for an unknown or non-public name,
								// which leaves Context unresolved and the editor without items.
								System.Reflection.PropertyInfo propInfo = contextVM.ItemType.GetProperty(propName);
								if (propInfo != null) {
									Common.Core.Xpo.Attributes.EntityContextAttribute propContextAttribute = propInfo.GetCustomAttribute<Common.Core.Xpo.Attributes.EntityContextAttribute>();
									if (propContextAttribute != null && propContextAttribute.Type != null) {
										IEntityContext ctx = null;
										IEntity sourceEntity = null;
										// A source entity for a filtered context is taken only
										// when the view model also exposes an entity; otherwise
										// the filtered context receives null.
										if (contextVM != null && ((IXPSessionProvider)contextVM).Session != null && contextVM.IsInstanceOf(typeof(ui.ViewModel.Interfaces.ISupportEntityViewModel))) {
											sourceEntity = (contextVM as ui.ViewModel.Interfaces.ISupportEntityViewModel).Entity;
										}
										ctx = ((IXPSessionProvider)contextVM).Session.GetEntityContext(propContextAttribute.Type);
										if (ctx != null && ctx.IsInstanceOf(typeof(IFilteredEntityContext))) {
											(ctx as IFilteredEntityContext).ContextSourceEntity = sourceEntity;
										}
										if (Context == null) {
											Context = ctx;
										}
									}
								}
							}
							// Items are assigned only for a non-empty collection. EndUpdate(true)
							// sits in finally so the view model leaves update mode even if reading
							// EntityCollection throws.
							if (contextVM != null && !contextVM.IsEmpty && Context != null) {
								try {
									contextVM.BeginUpdate();
									editor.ItemsSource = Context.EntityCollection;
								}
								finally {
									contextVM.EndUpdate(true);
								}
							}
						}
					}

					// The editor is bound only once. Later calls from OnPropertyChanged do not
					// rebind it or hand it a newly resolved Context.
					if (!BindingOperations.IsDataBound(editor, UILookUpEdit.EntityContextSourceProperty)) {
						Binding bind = new Binding(contextSourcePath);
						bind.Mode = BindingMode.OneWay;
						bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
						bind.Source = this.DataContext;
						editor.DataContext = this.DataContext;
						editor.Context = Context;
						editor.SetBinding(UILookUpEdit.EntityContextSourceProperty, bind);
					}

					// Binding FilterSourceEntity to the view model's "Entity" lets
					// OnPropertyChanged push each new current entity into the filtered context
					// without further calls.
					if (!BindingOperations.IsDataBound(this, UILookUpEditSettings.FilterSourceEntityProperty)) {
						if (Context?.HasFilter ?? false) {
							Binding bind = new Binding("Entity");
							bind.Mode = BindingMode.OneWay;
							bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
							bind.Source = this.DataContext;
							this.SetBinding(UILookUpEditSettings.FilterSourceEntityProperty, bind);
						}
					}
				}
			}

			return editor;
		}

		/// <summary>
		/// A value that is not an IEntity is passed on as null. Nothing happens once the context's
		/// session is disposed.
		/// </summary>
		private void OnFilterSourceEntityChanged() {
			if (Context != null) {
				IEntity sourceEntity = FilterSourceEntity as IEntity;
				if (Context?.Session.IsDisposed() == false) {
					(Context as IFilteredEntityContext).ContextSourceEntity = sourceEntity;
				}
			}
		}

		/// <summary>
		/// The new value itself is ignored. Any change of UpdateFilterSourceEntity just triggers
		/// UpdateFilter, so a binding must produce a different value to cause a refilter.
		/// </summary>
		private void OnUpdateFilterSourceEntityChanged() {
			if (Context != null) {
				if (Context?.Session.IsDisposed() == false) {
					(Context as IFilteredEntityContext).UpdateFilter();
				}
			}
		}

		public object EntityContextSource {
			get { return GetValue(EntityContextSourceProperty) as object; }
			set { SetValue(EntityContextSourceProperty, value); }
		}

		public object FilterSourceEntity {
			get { return GetValue(FilterSourceEntityProperty) as object; }
			set { SetValue(FilterSourceEntityProperty, value); }
		}

		public object UpdateFilterSourceEntity {
			get { return GetValue(UpdateFilterSourceEntityProperty) as object; }
			set { SetValue(UpdateFilterSourceEntityProperty, value); }
		}

		public bool IsEntityContextChanged {
			get { return (bool)GetValue(IsEntityContextChangedProperty); }
			set { SetValue(IsEntityContextChangedProperty, value); }
		}

		public string ProcessNewValueMethodName {
			get { return GetValue(ProcessNewValueMethodNameProperty) as string; }
			set { SetValue(ProcessNewValueMethodNameProperty, value); }
		}

		/// <summary>
		/// A plain property with no change notification. Editors get it only at the moment they are
		/// first bound.
		/// </summary>
		public IEntityContext Context {
			get; set;
		}

		/// <summary>
		/// Changes are matched by property name before the base handler runs.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
			if (e.Property != null && e.Property.Name == "EntityContextSource") {
				ApplySettings(base.Editor as UILookUpEdit);
			} else if (e.Property != null && e.Property.Name == "FilterSourceEntity") {
				OnFilterSourceEntityChanged();
			} else if (e.Property != null && e.Property.Name == "UpdateFilterSourceEntity") {
				OnUpdateFilterSourceEntityChanged();
			}
			base.OnPropertyChanged(e);
		}
	}
}
