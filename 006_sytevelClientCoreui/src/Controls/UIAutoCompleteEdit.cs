using DevExpress.Xpf.Grid.LookUp;
using NLog;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DevExpress.Xpf.Editors;
using sytevel.Client.Core.ui.Extensions;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Common.Extensions;

namespace sytevel.Client.Core.ui.Controls
{
    /// <summary>
    /// Lookup editor whose choices come from an autocomplete context selected through
    /// AutoCompleteContextSource.
    /// </summary>
    public class UIAutoCompleteEdit: LookUpEdit, ISupportAlternativeValuesProvider
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #region AutoCompleteContextSourceProperty
        /// <summary>
        /// Identifies the <see cref="AutoCompleteContextSource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AutoCompleteContextSourceProperty =
            DependencyProperty.Register(nameof(AutoCompleteContextSource),
                typeof(object),
                typeof(UIAutoCompleteEdit),
                null);

        /// <summary>
        /// Identifies the <see cref="UseAlternativeValues"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty UseAlternativeValuesProperty =
        DependencyProperty.Register(nameof(UseAlternativeValues),
            typeof(bool),
            typeof(UIAutoCompleteEdit),
            null);

        /// <summary>
        /// Identifies the <see cref="ShowNullTextAlways"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowNullTextAlwaysProperty =
            DependencyProperty.Register(nameof(ShowNullTextAlways),
                typeof(bool),
                typeof(UIAutoCompleteEdit),
                null);

        /// <summary>
        /// Identifies the <see cref="IsAlternativeValueSelected"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsAlternativeValueSelectedProperty =
            DependencyProperty.Register(nameof(IsAlternativeValueSelected),
                typeof(bool),
                typeof(UIAutoCompleteEdit),
                null);
        #endregion

        public UIAutoCompleteEdit() {
            // Preparation is deferred to Loaded so the bound context source is available; every
            // value change prepares the editor again.
            Loaded += (s, e) => {
                this.OnLoadedPrepareEditor(AutoCompleteContextSourceProperty);
            };

            EditValueChanged += (s, e) => {
                this.OnPrepareEditor();
            };
        }

        /// <summary>Gets or sets the auto complete context source to use</summary>
        /// <value>The auto complete context source</value>
        public object AutoCompleteContextSource {
            get => GetValue(AutoCompleteContextSourceProperty);
            set => SetValue(AutoCompleteContextSourceProperty, value);
        }

        /// <summary>Gets or sets whether an alternative value is currently selected on this editor.</summary>
        /// <value>True if an alternative value is selected</value>
        public bool IsAlternativeValueSelected {
            get => ((bool) GetValue(IsAlternativeValueSelectedProperty));
            set => SetValue(IsAlternativeValueSelectedProperty, value);
        }

        /// <summary>Gets or sets whether we use alternative values on this editor. Alternative values can be label that are displayed on grid columns for columns hosting autocomplete editors.</summary>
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

        /// <summary>Gets or sets the autocomplete context.</summary>
        /// <value>The context.</value>
        public IAutoCompleteContext Context { get; set; }

        /// <inheritdoc />
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // When the editor was created by UIAutoCompleteEditSettings, the refresh is called
            // with false; a standalone editor gets true.
            if ((e.Property != null) && (e.Property.Name == "AutoCompleteContextSource")) {
                if ((Settings != null) && Settings.IsInstanceOf(typeof(UIAutoCompleteEditSettings))) {
                    this.UpdateItemSourceByContext(false);
                }
                else {
                    this.UpdateItemSourceByContext(true);
                }
            }
            else if ((e.Property != null) && (e.Property.Name == "ShowNullTextAlways")) {
                // Only turning the flag on has an effect. Turning it off does not restore
                // ShowNullText or ShowNullTextForEmptyValue.
                if (ShowNullTextAlways) {
                    ShowNullText = false;
                    ShowNullTextForEmptyValue = false;
                }
            }
            base.OnPropertyChanged(e);
        }
    }
}
