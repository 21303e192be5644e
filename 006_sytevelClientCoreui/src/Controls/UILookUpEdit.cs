/*
 * A DevExpress lookup editor that ties itself to an entity context, hands unknown typed text to a
 * view-model method, and saves and restores the popup grid's layout. The constructor wires every
 * handler: Loaded and EditValueChanged queue editor preparation on the dispatcher, ProcessNewValue
 * calls a named method on the view model, and the popup open and close events restore or save the
 * layout under the view model's layout id. OnPropertyChanged reacts to EntityContextSource and
 * ShowNullTextAlways before passing the change to the base editor. A companion style class moves
 * the find and null buttons into the popup.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Popups;
using DevExpress.Xpf.Grid.LookUp;
using Microsoft.Extensions.Logging;
using NLog;
using sytevel.Client.Core.ui.Extensions;
using sytevel.Client.Core.ui.Settings;
using sytevel.Client.Core.ui.ViewModel;
using sytevel.Client.Core.ui.ViewModel.Interfaces;
using sytevel.Common.Attributes;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Extensions;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace sytevel.Client.Core.ui.Controls
{
    public class UILookUpEdit : LookUpEdit, ISupportAlternativeValuesProvider
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #region DependencyProperties
        /// <summary>
        /// Changes to this property are caught by name in OnPropertyChanged, which prepares the
        /// editor and queues an items-source update.
        /// </summary>
        public static readonly DependencyProperty EntityContextSourceProperty = DependencyProperty.Register("EntityContextSource", typeof(object), typeof(UILookUpEdit));

        /// <summary>
        /// Registered without metadata, so this and the other flags default to false.
        /// </summary>
        public static readonly DependencyProperty UseAlternativeValuesProperty = DependencyProperty.Register("UseAlternativeValues", typeof(bool), typeof(UILookUpEdit));

        public static readonly DependencyProperty ShowNullTextAlwaysProperty = DependencyProperty.Register("ShowNullTextAlways", typeof(bool), typeof(UILookUpEdit));

        public static readonly DependencyProperty IsAlternativeValueSelectedProperty = DependencyProperty.Register("IsAlternativeValueSelected", typeof(bool), typeof(UILookUpEdit));
        #endregion

        #region Wraped Properties
        public bool IsAlternativeValueSelected
        {
            get
            {
                return (bool)GetValue(IsAlternativeValueSelectedProperty);
            }
            set
            {
                SetValue(IsAlternativeValueSelectedProperty, value);
            }
        }

        public bool UseAlternativeValues
        {
            get => (bool)GetValue(UseAlternativeValuesProperty);
            set => SetValue(UseAlternativeValuesProperty, value);
        }

        public bool ShowNullTextAlways
        {
            get => (bool)GetValue(ShowNullTextAlwaysProperty);
            set => SetValue(ShowNullTextAlwaysProperty, value);
        }


        public object EntityContextSource
        {
            get => GetValue(EntityContextSourceProperty);
            set => SetValue(EntityContextSourceProperty, value);
        }

        /// <summary>
        /// A plain CLR property with no change notification, so bindings to it are not updated when
        /// it is set.
        /// </summary>
        public IEntityContext Context { get; set; }

        public UILookUpEdit()
        {
            // Queued with BeginInvoke so preparation runs on a later dispatcher turn, after the
            // Loaded handling in progress has finished.
            Loaded += (s, e) => Dispatcher.BeginInvoke(new Action(() =>
            {
                this.OnLoadedPrepareEditor(EntityContextSourceProperty);
            }));

            EditValueChanged += (s, e) => Dispatcher.BeginInvoke(new Action(() =>
            {
                this.OnPrepareEditor(EntityContextSourceProperty);

                // OnEditValueChanged runs only when the settings are missing or are not
                // UILookUpEditSettings, and only if ValueMember is set.
                if (this.Settings == null || this.Settings.IsInstanceOf(typeof(UILookUpEditSettings)) == false)
                {
                    if (string.IsNullOrEmpty(ValueMember) == false)
                    {
                        this.OnEditValueChanged(e);
                    }
                }
            }));


            // Read once, in the constructor, so changing AllowRejectUnknownValues afterwards
            // neither adds nor removes this handler.
            if (this.AllowRejectUnknownValues == false)
            {
                this.ProcessNewValue += (s, e) =>
                {
                    IBaseEdit targetEdit = this;

                    // The hook needs settings of type UILookUpEditSettings whose DataContext is a
                    // UIViewModel; otherwise unknown text gets no handling here.
                    if (targetEdit != null && targetEdit.Settings != null && targetEdit.Settings.DataContext != null && targetEdit.Settings.DataContext.IsInstanceOf(typeof(UIViewModel)) && targetEdit.Settings.IsInstanceOf(typeof(UILookUpEditSettings)))
                    {
                        UILookUpEditSettings settings = targetEdit.Settings as UILookUpEditSettings;

                        if (string.IsNullOrEmpty(settings.ProcessNewValueMethodName) == false)
                        {
                            UIViewModel dc = targetEdit.Settings.DataContext as UIViewModel;

                            // Only public instance methods are searched; if none has the
                            // configured name, nothing is invoked and the items source is not
                            // refreshed.
                            MethodInfo m = dc.GetType().GetMethod(settings.ProcessNewValueMethodName, BindingFlags.Instance | BindingFlags.Public);

                            if (m != null)
                            {
                                // The typed text is passed as the single argument, so the target
                                // method must take exactly one parameter that accepts a string.
                                m.Invoke(dc, new object[] { e.DisplayText });

                                // Refresh runs only when ItemsSource is an ICollectionView, so the
                                // view re-reads its source after the method has run.
                                if (this.ItemsSource != null && this.ItemsSource.IsInstanceOf(typeof(ICollectionView)))
                                {
                                    (this.ItemsSource as ICollectionView).Refresh();
                                }
                            }
                        }
                    }

                };

            }


            PopupOpened += (s, e) =>
            {
                IBaseEdit targetEdit = this;

                IUIViewModel viewModel = null;

                // The editor's own DataContext wins over Settings.DataContext when both are view
                // models.
                if (targetEdit != null && targetEdit.DataContext != null && targetEdit.DataContext.IsInstanceOf(typeof(IUIViewModel)))
                {
                    viewModel = targetEdit.DataContext as IUIViewModel;
                }
                else if (targetEdit != null && targetEdit.Settings != null && targetEdit.Settings.DataContext != null && targetEdit.Settings.DataContext.IsInstanceOf(typeof(IUIViewModel)))
                {
                    viewModel = targetEdit.Settings.DataContext as IUIViewModel;
                }

                // Without a non-empty layout id nothing is restored, so the grid keeps its current
                // layout.
                if(viewModel != null && string.IsNullOrEmpty(viewModel.GetLayoutSettingsId()) == false)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var grid = this.GetGridControl();

                        // If ClientWindowSettings.Default is null, the restore is skipped
                        // silently.
                        ClientWindowSettings.Default?.RestoreLayoutSettings(grid, viewModel.GetLayoutSettingsId());
                    }));
                }
            };

            // Mirrors PopupOpened: the view model is resolved the same way and the layout is saved
            // instead of restored.
            PopupClosing += (s, e) =>
            {
                IBaseEdit targetEdit = this;

                IUIViewModel viewModel = null;

                if (targetEdit != null && targetEdit.DataContext != null && targetEdit.DataContext.IsInstanceOf(typeof(IUIViewModel)))
                {
                    viewModel = targetEdit.DataContext as IUIViewModel;
                }
                else if (targetEdit != null && targetEdit.Settings != null && targetEdit.Settings.DataContext != null && targetEdit.Settings.DataContext.IsInstanceOf(typeof(IUIViewModel)))
                {
                    viewModel = targetEdit.Settings.DataContext as IUIViewModel;
                }

                if (viewModel != null && string.IsNullOrEmpty(viewModel.GetLayoutSettingsId()) == false)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var grid = this.GetGridControl();

                        // Uses the same layout id as the restore, so the next popup opening gets
                        // back the layout saved here.
                        ClientWindowSettings.Default?.SaveLayoutSettings(grid, viewModel.GetLayoutSettingsId());
                    }));
                }
            };
        }

        private void OnAlternativeValuesChanged(object sender, AlternativeValuesChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.DoVerifyAlternativeValues();
            }));
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The property is matched by its registered name, so renaming the registration without
            // changing this string would stop the handling.
            if(e.Property != null && e.Property.Name == "EntityContextSource")
            {
                this.OnPrepareEditor(EntityContextSourceProperty);

                // UpdateItemSourceByContext gets false when the settings are UILookUpEditSettings
                // and true in every other case, including null settings.
                if (Settings != null && Settings.IsInstanceOf(typeof(UILookUpEditSettings)))
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.UpdateItemSourceByContext(false);
                    }));
                }
                else
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.UpdateItemSourceByContext(true);
                    }));
                }
            }
            else if(e.Property != null && e.Property.Name == "ShowNullTextAlways")
            {
                // Turning this on switches off ShowNullText and ShowNullTextForEmptyValue; turning
                // it off leaves both as they are.
                if(ShowNullTextAlways)
                {
                    ShowNullText = false;
                    ShowNullTextForEmptyValue = false;
                }
            }

            // The base call comes after the custom handling, so DevExpress processes each property
            // only once this class has reacted.
            base.OnPropertyChanged(e);
        }
        #endregion
    }

    /// <summary>
    /// Search-lookup style settings that move the find and null-value buttons into the popup and
    /// commit a selection on mouse release.
    /// </summary>
    public class UISearchLookUpEditStyleSettings : SearchLookUpEditStyleSettings
    {
        protected override EditorPlacement GetFindButtonPlacement(LookUpEditBase editor)
        {
            return EditorPlacement.Popup;
        }

        protected override EditorPlacement GetNullValueButtonPlacement(LookUpEditBase editor)
        {
            return EditorPlacement.Popup;
        }

        protected override DevExpress.Xpf.Editors.Popups.SelectionEventMode GetSelectionEventMode(DevExpress.Xpf.Editors.Internal.ISelectorEdit edit)
        {
            // MouseUp means a row is taken when the button is released, not when it is first
            // pressed.
            return SelectionEventMode.MouseUp;
        }
    }
}
