/*
 * Extends the DevExpress date editor with three boolean dependency properties and runs editor
 * preparation through the OnLoadedPrepareEditor and OnPrepareEditor extension methods on load and
 * after every edit value change. Setting ShowNullTextAlways to true switches off the base
 * control's own null-text flags.
 */
using DevExpress.Xpf.Editors;
using sytevel.Client.Core.ui.Extensions;
using sytevel.Common.Core.Xpo;
using System.Windows;

namespace sytevel.Client.Core.ui.Controls
{
    public class UIDateEdit : DateEdit, ISupportAlternativeValuesProvider
    {
        /// <summary>
        /// Registered with null metadata, so this and the other two flags default to false.
        /// </summary>
        public static readonly DependencyProperty UseAlternativeValuesProperty
        = DependencyProperty.Register("UseAlternativeValues", typeof(bool), typeof(UIDateEdit), null);

        public static readonly DependencyProperty ShowNullTextAlwaysProperty
            = DependencyProperty.Register("ShowNullTextAlways", typeof(bool), typeof(UIDateEdit), null);

        public static readonly DependencyProperty IsAlternativeValueSelectedProperty
            = DependencyProperty.Register("IsAlternativeValueSelected", typeof(bool), typeof(UIDateEdit), null);

        public bool IsAlternativeValueSelected
        {
            get { return (bool)GetValue(IsAlternativeValueSelectedProperty); }
            set { SetValue(IsAlternativeValueSelectedProperty, value); }
        }

        public bool UseAlternativeValues
        {
            get { return (bool)GetValue(UseAlternativeValuesProperty); }
            set { SetValue(UseAlternativeValuesProperty, value); }
        }

        public bool ShowNullTextAlways
        {
            get { return (bool)GetValue(ShowNullTextAlwaysProperty); }
            set { SetValue(ShowNullTextAlwaysProperty, value); }
        }

        /// <summary>
        /// Preparation is tied to events rather than run here, because bindings and templates are
        /// not yet in place during construction.
        /// </summary>
        public UIDateEdit()
        {
            Loaded += (s, e) => {
                this.OnLoadedPrepareEditor();
            };

            EditValueChanged += (s, e) =>
            {
                this.OnPrepareEditor();
            };
        }

        /// <summary>
        /// Forwards any alternative-values change to DoVerifyAlternativeValues.
        /// </summary>
        private void OnAlternativeValuesChanged(object sender, AlternativeValuesChangedEventArgs e)
        {
            this.DoVerifyAlternativeValues();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // This only reacts when the flag becomes true; setting it back to false leaves
            // ShowNullText and ShowNullTextForEmptyValue off.
            if (e.Property?.Name == "ShowNullTextAlways" && this.ShowNullTextAlways)
            {
                this.ShowNullText = false;
                this.ShowNullTextForEmptyValue = false;
            }

            // The base call comes last, so DevExpress processes the change after the null-text
            // flags have been adjusted.
            base.OnPropertyChanged(e);
        }
    }
}
