using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DevExpress.Xpf.Editors;
using sytevel.Client.Core.ui.Extensions;

namespace sytevel.Client.Core.ui.Controls
{
    /// <summary>
    /// Combo box editor that supports alternative display values, following the same preparation
    /// steps as UIAutoCompleteEdit but with no context source.
    /// </summary>
    public class UIComboBoxEdit : ComboBoxEdit, ISupportAlternativeValuesProvider
    {
        #region UseAlternativeValuesProperty
        /// <summary>
        /// Identifies the <see cref="UseAlternativeValues"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty UseAlternativeValuesProperty =
        DependencyProperty.Register(nameof(UseAlternativeValues),
            typeof(bool),
            typeof(UIComboBoxEdit),
            null);

        /// <summary>
        /// Identifies the <see cref="ShowNullTextAlways"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowNullTextAlwaysProperty =
            DependencyProperty.Register(nameof(ShowNullTextAlways),
                typeof(bool),
                typeof(UIComboBoxEdit),
                null);

                        /// <summary>
        /// Identifies the <see cref="IsAlternativeValueSelected"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsAlternativeValueSelectedProperty =
            DependencyProperty.Register(nameof(IsAlternativeValueSelected),
                typeof(bool),
                typeof(UIComboBoxEdit),
                null);
        #endregion

        public UIComboBoxEdit() {
            // Preparation is deferred to Loaded, and it is repeated on every value change so the
            // alternative value state follows the current value.
            Loaded += (s, e) => {
                this.OnLoadedPrepareEditor();
            };

            EditValueChanged += (s, e) => {
                this.OnPrepareEditor();
            };
        }

        /// <summary>Gets or sets whether an alternative value is currently selected on this editor.</summary>
        /// <value>True if an alternative value is selected</value>
        public bool IsAlternativeValueSelected {
            get => ((bool) GetValue(IsAlternativeValueSelectedProperty));
            set => SetValue(IsAlternativeValueSelectedProperty, value);
        }

        /// <summary>Gets or sets whether we use alternative values on this editor. Alternative values can be label that are displayed on grid columns for columns hosting combobox editors.</summary>
        /// <value>True if the editor uses alternative display values from its context</value>
        public bool UseAlternativeValues {
            get => ((bool)GetValue(UseAlternativeValuesProperty));
            set => SetValue(UseAlternativeValuesProperty, value);
        }

        /// <summary>Gets or sets the ShowNullTextAlways flag. When set, ShowNullText and ShowNullTextForEmptyValue are turned off.</summary>
        /// <value>True to turn off the editor's own null text handling</value>
        public bool ShowNullTextAlways {
            get => ((bool)GetValue(ShowNullTextAlwaysProperty));
            set => SetValue(ShowNullTextAlwaysProperty, value);
        }

        /// <summary>
        /// Handler for alternative value changes. It only verifies the alternative values again,
        /// and no subscription to it appears in this class.
        /// </summary>
        void OnAlternativeValuesChanged(object sender, sytevel.Common.Core.Xpo.AlternativeValuesChangedEventArgs e) {
            // Can be only be called from this assemblies classes. So no need to raise a public event here. Just notify dependents
            this.DoVerifyAlternativeValues();
        }

        /// <inheritdoc />
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if ((e.Property != null) && (e.Property.Name == "ShowNullTextAlways")) {
                // Only turning the flag on has an effect. Turning it off leaves both null text
                // settings false.
                if (ShowNullTextAlways) {
                    ShowNullText = false;
                    ShowNullTextForEmptyValue = false;
                }
            }
            base.OnPropertyChanged(e);
        }
    }
}
