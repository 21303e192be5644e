/*
 * Extension methods that connect DevExpress WPF editors to the entity behind their bindings. Each
 * method reads the editor's binding expression for a given dependency property to get the resolved
 * source object and, through GetBindingPropertyInfoByBindingExpression, the bound property with
 * its attributes. The prepare methods copy the entity's read-only state onto the editor. The
 * alternative-value methods show a button when the entity reports other values for the property,
 * open a popup menu of them on click, and write the chosen value back into the editor. The
 * UpdateItemSourceByContext overloads fetch a context named by a property attribute, use its
 * collection as items source and can add an EditValue binding, while OnEditValueChanged pushes
 * lookup selections back to the bound entity when no two-way binding does that.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Data.Async.Helpers;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors;
using DevExpress.Xpo;
using DevExpress.Xpo.Helpers;
using DevExpress.Xpo.Metadata;
using NLog;
using sytevel.Client.Core.ui.Controls;
using sytevel.Client.Core.ui.ViewModel.Interfaces;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.Extensions;

namespace sytevel.Client.Core.ui.Extensions
{
    public static partial class UIExtensions
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Convenience overload that passes EditValueProperty as the bound property to the
        /// two-argument OnLoadedPrepareEditor.
        /// </summary>
        public static void OnLoadedPrepareEditor(this TextEdit editor)
        {
            OnLoadedPrepareEditor(editor, BaseEdit.EditValueProperty);
        }

        /// <summary>
        /// Convenience overload for the usual case, where the editor's EditValue carries the
        /// binding whose source decides read-only state.
        /// </summary>
        public static void OnPrepareEditor(this TextEdit editor)
        {
            OnPrepareEditor(editor, BaseEdit.EditValueProperty);
        }

        /// <summary>
        /// Sets IsReadOnly from the bound entity's IsPropertyReadOnly answer for the bound property
        /// name. The editor is left untouched when the property is not data-bound, when the
        /// resolved source is not an IEntity, or when the source property name is empty. Because
        /// both branches assign IsReadOnly, a later call can make an editor editable again once the
        /// entity allows it.
        /// </summary>
        public static void OnPrepareEditor(this TextEdit editor, DependencyProperty dependencyProperty)
        {
            if (BindingOperations.IsDataBound(editor, dependencyProperty))
            {
                var expression = editor.GetBindingExpression(dependencyProperty);
                if (expression != null)
                {
                    // ResolvedSource is the object that actually owns the last path segment, so
                    // for a nested path such as Order.Customer.Name this is the customer, not the
                    // DataContext.
                    IEntity boundEntity = expression.ResolvedSource as IEntity;
                    string boundPropertyName = expression.ResolvedSourcePropertyName;
                    if (boundEntity != null && !string.IsNullOrEmpty(boundPropertyName))
                    {
                        if (boundEntity.IsPropertyReadOnly(boundPropertyName))
                        {
                            editor.IsReadOnly = true;
                        }
                        else
                        {
                            editor.IsReadOnly = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Convenience overload that checks alternative values for the property bound to EditValue.
        /// </summary>
        public static void DoVerifyAlternativeValues(this BaseEdit editor)
        {
            DoVerifyAlternativeValues(editor, BaseEdit.EditValueProperty);
        }

        /// <summary>
        /// Shows the alternative-values button in the editor template when the bound entity has
        /// other candidate values for the bound property. Before comparing, it works out the
        /// editor's current value in the same form the entity uses. For entity-typed properties
        /// edited in a UILookUpEdit, that means turning a string identity back into an entity. It
        /// does nothing when there is no binding, the source is not an IEntity, or the property
        /// cannot be resolved.
        /// </summary>
        public static void DoVerifyAlternativeValues(this BaseEdit editor, DependencyProperty dependencyProperty)
        {
            if (editor.GetBindingExpression(dependencyProperty) == null) return;

            if (editor.GetBindingExpression(dependencyProperty).ResolvedSource is IEntity entity)
            {
                PropertyInfo propertyInfo = editor.GetBindingPropertyInfoByBindingExpression(dependencyProperty);
                if (propertyInfo != null)
                {
                    object editValue = editor.EditValue;
                    // The exact type comparison means subclasses of UILookUpEdit skip this
                    // resolution and compare the raw EditValue instead.
                    if (propertyInfo.PropertyType.IsInstanceOf(typeof(IEntity)) && editor.GetType() == typeof(UILookUpEdit))
                    {
                        UILookUpEdit lookUpEditor = editor as UILookUpEdit;
                        if (lookUpEditor.EditValue != null)
                        {
                            if (lookUpEditor.EditValue.IsInstanceOf(typeof(IEntity)))
                            {
                                editValue = lookUpEditor.EditValue;
                            }
                            else if (lookUpEditor.EditValue is string)
                            {
                                string identity = (string)lookUpEditor.EditValue;
                                if (lookUpEditor.Context != null)
                                {
                                    // Sessions that are units of work, or entity classes the
                                    // session treats as persistent, are resolved by key through
                                    // the session. Other cases search the lookup's own ItemsSource
                                    // by Identity, which yields null when no item matches.
                                    if (lookUpEditor.Context.Session.IsInstanceOf(typeof(XPUnitOfWork)) || lookUpEditor.Context.Session.GetClassInfo(entity.GetType()).IsPersistent)
                                    {
                                        editValue = XpoExtensions.GetEntityByKey(lookUpEditor.Context.Session, lookUpEditor.Context.ContextType, identity);
                                    }
                                    else
                                    {
                                        // This cast to IEnumerable<IEntity> expects the items
                                        // source to be a sequence of entities, as set by
                                        // UpdateItemSourceByContext.
                                        var data = (lookUpEditor.ItemsSource as IEnumerable<IEntity>)
                                            .Where(e => e.Identity == identity);
                                        editValue = data.FirstOrDefault();
                                    }
                                }
                            }
                        }
                    }

                    IList<object> alternativeValues = entity.GetAlternativePropertyValues(propertyInfo.Name);
                    // The button appears when there are two or more alternatives, or exactly one
                    // that differs from the current value. For example, alternatives ["A"] with
                    // value "A" show nothing, ["B"] with value "A" shows the button, and ["A","B"]
                    // always shows it. A null or empty list never shows it.
                    if ((alternativeValues != null && alternativeValues.Count > 1) || (alternativeValues != null && alternativeValues.Count == 1 && !alternativeValues[0].Equals(editValue)))
                    {
                        // Das entsprechende Icon einblenden.
                        Button button = editor.Template.FindName("PART_AlternativeValuesButton", editor) as Button;

                        // The handler is attached only while the button is not yet visible and the
                        // button is then made visible, so repeated calls do not stack several
                        // Click handlers on the same button.
                        if (button != null && button.Visibility != Visibility.Visible)
                        {
                            button.Click += (s, e) =>
                            {
                                OnValuesButtonClicked(editor, dependencyProperty);
                            };
                            button.Visibility = Visibility.Visible;
                        }
                        Border contentBorder = editor.Template.FindName("PART_ContentBorder", editor) as Border;
                        if (contentBorder != null)
                        {
                            // Pulls the content border two units to the left so the content sits
                            // flush against the newly shown button.
                            contentBorder.Margin = new Thickness(-2, 0, 0, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a popup menu listing the entity's alternative values for the bound property and
        /// shows it at the alternatives button. The current editor value is appended as an extra
        /// item when it is set and not already in the list. Each item routes its click to
        /// OnValuesContextMenuItemClicked, which writes the item's content into the editor.
        /// </summary>
        private static void OnValuesButtonClicked(this BaseEdit editor, DependencyProperty dependencyProperty)
        {
            if (editor.GetBindingExpression(dependencyProperty) == null) return;
            if (editor.GetBindingExpression(dependencyProperty).ResolvedSource is IEntity entity)
            {
                PropertyInfo propertyInfo = editor.GetBindingPropertyInfoByBindingExpression(dependencyProperty);
                if (propertyInfo != null)
                {
                    IList<object> alternativeValues = entity.GetAlternativePropertyValues(propertyInfo.Name);
                    if (alternativeValues != null)
                    {
                        // A fresh BarManager and PopupMenu are created on every click, and the
                        // menu is registered as the manager's DX context menu before items are
                        // added.
                        BarManager barManager = new BarManager();
                        PopupMenu popupMenu = new PopupMenu();
                        BarButtonItem buttonItem = null;
                        barManager.SetValue(BarManager.DXContextMenuProperty, popupMenu);

                        foreach (object val in alternativeValues)
                        {
                            buttonItem = new BarButtonItem();
                            // Dates are shown as day.month.year text so that
                            // OnValuesContextMenuItemClicked can parse the same fixed format back
                            // with ParseExact.
                            if (val.GetType() == typeof(DateTime))
                            {
                                buttonItem.Content = String.Format("{0:dd.MM.yyyy}", val);
                            }
                            else
                            {
                                // Non-date values are stored as the item content as they are, so
                                // entity items keep the entity object that the click handler later
                                // reads as IEntity.
                                buttonItem.Content = val;
                            }

                            buttonItem.ItemClick += (s, e) =>
                            {
                                OnValuesContextMenuItemClicked(editor, e, dependencyProperty);
                            };
                            popupMenu.Items.Add(buttonItem);
                        }

                        // Show current value as button or menuitem whenever something was a value was selected
                        if ((editor.EditValue != null && editor.EditValue.GetType() == typeof(string) && !string.IsNullOrEmpty((string)editor.EditValue)) || (editor.EditValue != null && editor.EditValue.GetType() != typeof(string)))
                        {
                            // The current editor value should only be added as menu item IN CASE ITS NOT IN THE ALTERNATIVE VALUE LIST.
                            if (!alternativeValues.Contains(editor.EditValue))
                            {
                                // Only a non-empty string or any non-null non-string value reaches
                                // here. A null or empty editor value adds no current-value item.
                                buttonItem = new BarButtonItem();
                                if (editor.EditValue != null && editor.EditValue.GetType() == typeof(DateTime))
                                { buttonItem.Content = String.Format("{0:dd.MM.yyyy}", editor.EditValue); }

                                else if (propertyInfo.PropertyType.IsInstanceOf(typeof(IEntity)) && editor.GetType() == typeof(UILookUpEdit))
                                {
                                    UILookUpEdit lookUpEditor = editor as UILookUpEdit;
                                    IEntity lookupEntity = null;
                                    if (lookUpEditor.EditValue != null)
                                    {
                                        if (lookUpEditor.EditValue.IsInstanceOf(typeof(IEntity)))
                                        {
                                            lookupEntity = lookUpEditor.EditValue as IEntity;
                                        }
                                        else if (lookUpEditor.EditValue is string)
                                        {
                                            string identity = (string)lookUpEditor.EditValue;
                                            if (lookUpEditor.Context != null)
                                            {
                                                // Mirrors the split in DoVerifyAlternativeValues.
                                                // Non-persistent entity classes outside a unit of
                                                // work are searched in ItemsSource by Identity, and
                                                // all other cases are fetched by key through the
                                                // context session.
                                                if (!lookUpEditor.Context.Session.GetClassInfo(entity.GetType()).IsPersistent && !lookUpEditor.Context.Session.IsInstanceOf(typeof(XPUnitOfWork)))
                                                {
                                                    lookupEntity = (lookUpEditor.ItemsSource as IEnumerable<IEntity>).Where(e => e.Identity == identity).FirstOrDefault();
                                                }
                                                else if (lookUpEditor.Context != null)
                                                {
                                                    lookupEntity = XpoExtensions.GetEntityByKey(lookUpEditor.Context.Session, lookUpEditor.Context.ContextType, identity);
                                                }
                                            }
                                        }
                                    }
                                    // The lookup entity is checked against the alternatives again,
                                    // because the earlier Contains compared the raw string
                                    // identity rather than the entity. When no entity was found,
                                    // or it is already listed, Content stays null and the item is
                                    // dropped below.
                                    if (lookupEntity != null && !alternativeValues.Contains(lookupEntity))
                                    { buttonItem.Content = lookupEntity; }
                                }
                                else
                                { buttonItem.Content = editor.EditValue; }

                                // Items whose content ended up null, such as an unresolved lookup
                                // identity, are never added to the menu.
                                if (buttonItem.Content != null)
                                {
                                    buttonItem.ItemClick += (s, e) =>
                                    {
                                        OnValuesContextMenuItemClicked(editor, e, dependencyProperty);
                                    };
                                    popupMenu.Items.Add(buttonItem);
                                }
                            }
                        }

                        // Anzeige
                        Button button = editor.Template.FindName("PART_AlternativeValuesButton", editor) as Button;
                        // If the template has no button of that name, the menu is built but never
                        // shown.
                        if (button != null)
                        {
                            popupMenu.ShowPopup(button);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the clicked menu item's content into the editor, converting it according to the
        /// bound property's type. Date properties parse the dd.MM.yyyy text produced for the menu,
        /// so a value with a time of day comes back as midnight of that day. Entity properties
        /// receive the item entity's Identity string, which matches the string EditValue form that
        /// lookup editors resolve elsewhere.
        /// </summary>
        private static void OnValuesContextMenuItemClicked(this BaseEdit editor, ItemClickEventArgs e, DependencyProperty dependencyProperty)
        {
            if (editor.GetBindingExpression(dependencyProperty) == null) return;
            object boundEntity = editor.GetBindingExpression(dependencyProperty).ResolvedSource;
            PropertyInfo propertyInfo = editor.GetBindingPropertyInfoByBindingExpression(dependencyProperty);
            if (boundEntity != null && propertyInfo != null)
            {
                if (propertyInfo.PropertyType == (typeof(DateTime)) || propertyInfo.PropertyType == (typeof(Nullable<DateTime>)))
                {
                    editor.EditValue = DateTime.ParseExact(e.Item.Content as string, "dd.MM.yyyy", CultureInfo.InvariantCulture);
                }
                else if (propertyInfo.PropertyType.IsInstanceOf(typeof(IEntity)))
                {
                    // Relies on entity menu items holding IEntity content, which is how
                    // OnValuesButtonClicked fills them for entity values.
                    IEntity val = e.Item.Content as IEntity;
                    editor.EditValue = val.Identity;
                }
                else
                {
                    editor.EditValue = e.Item.Content;
                }
            }

            // Looked up by reflection, so only editor types that declare a settable
            // IsAlternativeValueSelected property are flagged. Other editors are skipped silently.
            PropertyInfo propInfoSelectionProp = editor.GetType().GetProperty("IsAlternativeValueSelected");
            if (propInfoSelectionProp != null)
            {
                propInfoSelectionProp.SetValue(editor, true);
            }
        }

        /// <summary>
        /// Fills a lookup editor's ItemsSource and Context from an entity context chosen by the
        /// EntityContextAttribute on the property bound to EntityContextSource. The binding source
        /// is either an entity, whose session supplies the context, or a view model exposing a unit
        /// of work. When bindToEditValue is set and the property holds an entity, it also binds
        /// EditValue to that entity reference.
        /// </summary>
        public static void UpdateItemSourceByContext(this UILookUpEdit editor, bool bindToEditValue)
        {
            if (editor.GetBindingExpression(UILookUpEdit.EntityContextSourceProperty) == null) return;

            IEntity entity = editor.GetBindingExpression(UILookUpEdit.EntityContextSourceProperty).ResolvedSource as IEntity;
            // The same resolved source is tried both as an entity and as a view model, and the
            // entity branch below takes precedence when both apply.
            ISupportUnitOfWorkViewModel viewModelWithUow = editor.GetBindingExpression(UILookUpEdit.EntityContextSourceProperty).ResolvedSource as ISupportUnitOfWorkViewModel;
            PropertyInfo pinfo = editor.GetBindingPropertyInfoByBindingExpression(UILookUpEdit.EntityContextSourceProperty);
            if (entity != null && pinfo != null)
            {
                EntityContextAttribute contextProviderAttribute = pinfo.GetCustomAttribute<EntityContextAttribute>();
                if (contextProviderAttribute != null && contextProviderAttribute.Type != null)
                {
                    IEntityContext context = null;
                    if (entity != null && entity.Session != null)
                    {
                        context = entity.Session.GetEntityContext(contextProviderAttribute.Type);
                    }

                    if (context != null && context.IsInstanceOf(typeof(IFilteredEntityContext)))
                    {
                        // When the filtered context already points at this entity, only
                        // UpdateFilter is called. Otherwise the entity is assigned as the new
                        // ContextSourceEntity.
                        if (((IFilteredEntityContext)context).ContextSourceEntity == entity)
                        {
                            // Accepted original effort to reduce touching of the XPCollection, because we are updating the filter anyway when it comes to that.
                            // This can be a host of a potentially incoherently fetched collection item which maybe contains an old state of a data row (for example with IsLocked).
                            ((IFilteredEntityContext)context).UpdateFilter();
                        }
                        else
                        {
                            ((IFilteredEntityContext)context).ContextSourceEntity = entity;
                        }
                    }

                    if (context != null)
                    {
                        editor.ItemsSource = context.EntityCollection;
                    }

                    // Assigned even when no context was found, so the editor's Context becomes
                    // null in that case.
                    editor.Context = context;
                }
            }
            else if (viewModelWithUow != null && pinfo != null)
            {
                EntityContextAttribute contextProviderAttribute = pinfo.GetCustomAttribute<EntityContextAttribute>();
                if (contextProviderAttribute != null && contextProviderAttribute.Type != null)
                {
                    IEntityContext context = null;
                    if (viewModelWithUow != null && viewModelWithUow.UnitOfWork != null)
                    {
                        // View models share the context of their unit of work. No filter source is
                        // set here, unlike the entity branch.
                        context = viewModelWithUow.UnitOfWork.GetEntityContext(contextProviderAttribute.Type);
                    }

                    if (context != null)
                    {
                        editor.ItemsSource = context.EntityCollection;
                    }

                    editor.Context = context;
                }
            }

            // Binding to editvalue
            if (bindToEditValue && pinfo != null && pinfo.PropertyType.IsInstanceOf(typeof(IEntity)))
            {
                var editvalueBinding = editor.GetBindingExpression(BaseEdit.EditValueProperty);

                // EditValue already initilized with proxy to reduce the possibility of two versions of one entity.
                if (editvalueBinding == null || (entity != null && editvalueBinding.ResolvedSource != null && editvalueBinding.ResolvedSource.IsInstanceOf(entity.GetType()) && editvalueBinding.ResolvedSource != entity))
                {
                    var sourceProperty = editor.GetBindingExpression(UILookUpEdit.EntityContextSourceProperty).ParentBinding.Path;
                    if (sourceProperty != null && !string.IsNullOrEmpty(sourceProperty.Path))
                    {
                        if (string.IsNullOrEmpty(editor.ValueMember))
                        {
                            // Relies on Context having been set above; the key property of the
                            // referenced class becomes the value member, with Identity as the
                            // fallback when the class has no key property.
                            XPClassInfo classinfo = editor.Context.Session.GetClassInfo(pinfo.PropertyType);
                            editor.ValueMember = classinfo.KeyProperty?.Name;

                            if (string.IsNullOrEmpty(editor.ValueMember))
                            {
                                editor.ValueMember = nameof(IEntity.Identity);
                            }
                        }

                        var persistentAttribute = pinfo.PropertyType.GetCustomAttribute<PersistentAttribute>();
                        string bindingProperty = string.Empty;
                        BindingMode bindingMode = BindingMode.OneWay;

                        // For a persistent owner whose referenced type carries
                        // PersistentAttribute, the path is the property name followed by !Key in
                        // two-way mode. Otherwise it is property/ValueMember in one-way mode. For
                        // example, a property Customer with ValueMember Identity gives
                        // "Customer/Identity", read-only from the editor's side.
                        if (entity != null && entity.ClassInfo.IsPersistent && persistentAttribute != null)
                        {
                            bindingProperty = $"{pinfo.Name}!Key";
                            bindingMode = BindingMode.TwoWay;
                        }
                        else
                        {
                            bindingProperty = $"{pinfo.Name}/{editor.ValueMember}";
                            bindingMode = BindingMode.OneWay;
                        }

                        Binding editValueBinding = new Binding(bindingProperty)
                        {
                            Mode = bindingMode,
                            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                            Source = entity,
                            BindsDirectlyToSource = true
                        };
                        // Replaces any existing EditValue binding on the editor with the one built
                        // here.
                        editor.SetBinding(BaseEdit.EditValueProperty, editValueBinding);
                    }
                }
            }
        }

        /// <summary>
        /// Copies a lookup selection back into the entity property bound to EntityContextSource. It
        /// does nothing without a context or source binding, or when EditValue is already bound
        /// two-way, since that binding writes the value back itself. It writes only when the source
        /// and its property info resolve, the property type passes the IsInstanceOf check against
        /// ISessionProvider, and the property carries EntityContextAttribute.
        /// </summary>
        public static void OnEditValueChanged(this UILookUpEdit editor, EditValueChangedEventArgs args)
        {
            if (editor.Context == null) return;
            if (editor.GetBindingExpression(UILookUpEdit.EntityContextSourceProperty) == null) return;

            var editvalueExpression = editor.GetBindingExpression(BaseEdit.EditValueProperty);
            if (editvalueExpression != null && editvalueExpression.ParentBinding.Mode == BindingMode.TwoWay) return;

            object val = args.NewValue;
            object boundEntity = editor.GetBindingExpression(UILookUpEdit.EntityContextSourceProperty).ResolvedSource;
            PropertyInfo boundPropertyInfo = editor.GetBindingPropertyInfoByBindingExpression(UILookUpEdit.EntityContextSourceProperty);
            if (boundEntity != null && boundPropertyInfo != null && boundPropertyInfo.PropertyType.IsInstanceOf(typeof(ISessionProvider)) && boundPropertyInfo.GetCustomAttribute<EntityContextAttribute>() != null)
            {
                // A string value is a key. A non-empty key is fetched from the context session for
                // the context type, and an empty string clears the property. Both writes happen
                // only for entity-typed properties.
                if (val != null && val.GetType() == (typeof(string)))
                {
                    string strVal = (string)val;
                    if (!string.IsNullOrEmpty(strVal))
                    {
                        object entity = null;
                        entity = XpoExtensions.GetEntityByKey(editor.Context.Session, editor.Context.ContextType, strVal);
                        if (boundPropertyInfo.PropertyType.IsInstanceOf(typeof(IEntity)))
                        { boundPropertyInfo.SetValue(boundEntity, entity); }
                    }
                    else if (string.IsNullOrEmpty(strVal) && boundPropertyInfo.PropertyType.IsInstanceOf(typeof(IEntity)))
                    {
                        boundPropertyInfo.SetValue(boundEntity, null);
                    }
                }
                else
                {
                    // Rows from another thread arrive wrapped in a read-only proxy. The entity is
                    // fetched again by its Identity in the editor's session, so the property
                    // receives an object from that session rather than the proxied row.
                    if (val != null && val.IsInstanceOf(typeof(ReadonlyThreadSafeProxyForObjectFromAnotherThread)))
                    {
                        ReadonlyThreadSafeProxyForObjectFromAnotherThread threadSafeProxy = val as ReadonlyThreadSafeProxyForObjectFromAnotherThread;
                        IEntity fetchedVal = XpoExtensions.GetEntityByKey(editor.Context.Session, editor.Context.ContextType, (threadSafeProxy.OriginalRow as IEntity).Identity);
                        boundPropertyInfo.SetValue(boundEntity, fetchedVal);
                    }
                    else if (val != null && val.IsInstanceOf(typeof(IEntity)) && boundPropertyInfo.PropertyType.IsInstanceOf(typeof(IEntity)))
                    {
                        boundPropertyInfo.SetValue(boundEntity, val);
                    }
                    else
                    {
                        // Any other value, including null, clears the bound property.
                        boundPropertyInfo.SetValue(boundEntity, null);
                    }
                }
            }
        }

        /// <summary>
        /// Auto-complete counterpart of the lookup overload. It takes the
        /// AutoCompleteContextAttribute from the property bound to AutoCompleteContextSource, asks
        /// the entity's session for that context and uses its ValueCollection as items source. Only
        /// an entity source is supported here; there is no view-model branch.
        /// </summary>
        public static void UpdateItemSourceByContext(this UIAutoCompleteEdit editor, bool bindToEditValue)
        {
            if (editor.GetBindingExpression(UIAutoCompleteEdit.AutoCompleteContextSourceProperty) == null) return;

            IEntity entity = editor.GetBindingExpression(UIAutoCompleteEdit.AutoCompleteContextSourceProperty).ResolvedSource as IEntity;
            // The property info and the entity both come from the AutoCompleteContextSource
            // binding; the auto-complete branch only runs when both
            // resolve.
            PropertyInfo pinfo = editor.GetBindingPropertyInfoByBindingExpression(UIAutoCompleteEdit.AutoCompleteContextSourceProperty);
            if (entity != null && pinfo != null)
            {
                AutoCompleteContextAttribute contextProviderAttribute = pinfo.GetCustomAttribute<AutoCompleteContextAttribute>();
                if (contextProviderAttribute != null && contextProviderAttribute.Type != null)
                {
                    IAutoCompleteContext context = null;
                    if (entity != null && entity.Session != null)
                    {
                        context = entity.Session.GetAutoCompleteContext(contextProviderAttribute.Type);
                    }

                    if (context != null)
                    {
                        editor.ItemsSource = context.ValueCollection;
                    }

                    // Assigned even when the lookup failed, so a missing context leaves Context
                    // null.
                    editor.Context = context;
                }
            }

            // Binding to editvalue
            if (bindToEditValue && pinfo != null && pinfo.PropertyType.IsInstanceOf(typeof(IEntity)) && editor.GetBindingExpression(BaseEdit.EditValueProperty) == null)
            {
                var sourceProperty = editor.GetBindingExpression(UIAutoCompleteEdit.AutoCompleteContextSourceProperty).ParentBinding.Path;
                if (sourceProperty != null && !string.IsNullOrEmpty(sourceProperty.Path))
                {
                    if (string.IsNullOrEmpty(editor.ValueMember))
                    {
                        // Relies on Context being set and on the referenced class having a key
                        // property, since its Name is read without a null check.
                        XPClassInfo classinfo = editor.Context.Session.GetClassInfo(pinfo.PropertyType);
                        editor.ValueMember = classinfo.KeyProperty.Name;
                    }

                    string bindingProperty = string.Empty;
                    BindingMode bindingMode = BindingMode.OneWay;

                    // The binding always targets the property itself in two-way mode, so the
                    // editor reads and writes the entity reference directly instead of a key path.
                    bindingProperty = $"{pinfo.Name}";
                    bindingMode = BindingMode.TwoWay;

                    Binding editValueBinding = new Binding(bindingProperty)
                    {
                        Mode = bindingMode,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                        Source = entity,
                        BindsDirectlyToSource = true
                    };
                    editor.SetBinding(BaseEdit.EditValueProperty, editValueBinding);
                }
            }
        }
    }
}
