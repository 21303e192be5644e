// Plain stand-in for DevExpress.Xpf.Editors (DevExpress WPF editors): the editor classes the
// project's own editors derive from, their settings (the editors a grid column creates) and the
// helper types of their signatures, with the members the WPF parts call.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Editors.Settings;

namespace DevExpress.Xpf.Editors
{
    public interface IBaseEdit
    {
        object EditValue { get; set; }
        BaseEditSettings Settings { get; }
        object DataContext { get; set; }
    }

    public interface IDefaultEditorViewInfo
    {
    }

    public enum EditorPlacement
    {
        None,
        EditBox,
        Popup
    }

    public class EditValueChangedEventArgs : RoutedEventArgs
    {
        public EditValueChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public delegate void EditValueChangedEventHandler(object sender, EditValueChangedEventArgs e);

    public class ProcessNewValueEventArgs : RoutedEventArgs
    {
        public ProcessNewValueEventArgs(string displayText)
        {
            DisplayText = displayText;
        }

        public string DisplayText { get; private set; }
    }

    public delegate void ProcessNewValueEventHandler(object sender, ProcessNewValueEventArgs e);

    /// <summary>Editor holding one value (EditValue); raises EditValueChanged when it changes.</summary>
    public class BaseEdit : Control, IBaseEdit
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(nameof(EditValue), typeof(object), typeof(BaseEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((BaseEdit)d).OnEditValueChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(BaseEdit));
        public static readonly DependencyProperty ShowNullTextProperty = DependencyProperty.Register(nameof(ShowNullText), typeof(bool), typeof(BaseEdit), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowNullTextForEmptyValueProperty = DependencyProperty.Register(nameof(ShowNullTextForEmptyValue), typeof(bool), typeof(BaseEdit), new PropertyMetadata(true));

        public event EditValueChangedEventHandler EditValueChanged;

        public object EditValue { get => GetValue(EditValueProperty); set => SetValue(EditValueProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public bool ShowNullText { get => (bool)GetValue(ShowNullTextProperty); set => SetValue(ShowNullTextProperty, value); }
        public bool ShowNullTextForEmptyValue { get => (bool)GetValue(ShowNullTextForEmptyValueProperty); set => SetValue(ShowNullTextForEmptyValueProperty, value); }

        /// <summary>The settings that created this editor, if a grid column created it.</summary>
        public BaseEditSettings Settings { get; internal set; }

        protected virtual void OnEditValueChanged(object oldValue, object newValue)
        {
            EditValueChanged?.Invoke(this, new EditValueChangedEventArgs(oldValue, newValue));
        }
    }

    /// <summary>Shows EditValue in a text box.</summary>
    public class TextEdit : BaseEdit
    {
        static TextEdit()
        {
            var box = new FrameworkElementFactory(typeof(TextBox));
            box.SetBinding(TextBox.TextProperty, new Binding(nameof(EditValue))
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            box.SetBinding(TextBoxBase.IsReadOnlyProperty, new Binding(nameof(IsReadOnly)) { RelativeSource = RelativeSource.TemplatedParent });
            TemplateProperty.OverrideMetadata(typeof(TextEdit), new FrameworkPropertyMetadata(new ControlTemplate(typeof(TextEdit)) { VisualTree = box }));
        }

        public void Select(int start, int length)
        {
        }
    }

    public class ButtonEdit : TextEdit
    {
    }

    public class PopupBaseEdit : ButtonEdit
    {
        public event RoutedEventHandler PopupOpened;
        public event CancelEventHandler PopupClosing;
    }

    public class DateEdit : PopupBaseEdit
    {
    }

    /// <summary>Takes the password typed into a password box as EditValue.</summary>
    public class PasswordBoxEdit : BaseEdit
    {
        static PasswordBoxEdit()
        {
            var box = new FrameworkElementFactory(typeof(PasswordBox));
            box.AddHandler(PasswordBox.PasswordChangedEvent, new RoutedEventHandler((sender, e) =>
            {
                var passwordBox = (PasswordBox)sender;
                ((PasswordBoxEdit)passwordBox.TemplatedParent).EditValue = passwordBox.Password;
            }));
            TemplateProperty.OverrideMetadata(typeof(PasswordBoxEdit), new FrameworkPropertyMetadata(new ControlTemplate(typeof(PasswordBoxEdit)) { VisualTree = box }));
        }
    }

    public class CheckEdit : BaseEdit
    {
    }

    /// <summary>Editor choosing from ItemsSource.</summary>
    public class LookUpEditBase : PopupBaseEdit
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(object), typeof(LookUpEditBase));
        public static readonly DependencyProperty ValueMemberProperty = DependencyProperty.Register(nameof(ValueMember), typeof(string), typeof(LookUpEditBase));

        public event ProcessNewValueEventHandler ProcessNewValue;

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string ValueMember { get => (string)GetValue(ValueMemberProperty); set => SetValue(ValueMemberProperty, value); }
        public bool AllowRejectUnknownValues { get; set; }
    }

    public class ComboBoxEdit : LookUpEditBase
    {
    }
}

namespace DevExpress.Xpf.Editors.Helpers
{
    public enum EditorOptimizationMode
    {
        Disabled,
        UnLoaded,
        Simple
    }

    /// <summary>A field to sort by and its direction.</summary>
    public class SortingInfo
    {
        public SortingInfo(string fieldName, ListSortDirection orderBy)
        {
            FieldName = fieldName;
            OrderBy = orderBy;
        }

        public string FieldName { get; private set; }
        public ListSortDirection OrderBy { get; private set; }
    }
}

namespace DevExpress.Xpf.Editors.Settings
{
    /// <summary>Describes an editor; a grid column creates its cell editors through CreateEditor.</summary>
    public class BaseEditSettings : FrameworkContentElement
    {
        /// <summary>The editor created last by these settings.</summary>
        public IBaseEdit Editor { get; private set; }

        public virtual IBaseEdit CreateEditor(bool assignEditorSettings, IDefaultEditorViewInfo defaultViewInfo, EditorOptimizationMode optimizationMode)
        {
            var editor = CreateEditorInstance();
            ApplyToEdit(editor, assignEditorSettings, defaultViewInfo);
            return editor;
        }

        /// <summary>Ties the editor to these settings and hands it their data context.</summary>
        public virtual void ApplyToEdit(IBaseEdit edit, bool assignEditorSettings, IDefaultEditorViewInfo defaultViewInfo)
        {
            Editor = edit;
            if (assignEditorSettings && edit is BaseEdit baseEdit)
            {
                baseEdit.Settings = this;
            }

            if (edit.DataContext == null)
            {
                edit.DataContext = DataContext;
            }
        }

        protected virtual IBaseEdit CreateEditorInstance()
        {
            return new TextEdit();
        }
    }

    public class TextEditSettings : BaseEditSettings
    {
    }

    public class CheckEditSettings : BaseEditSettings
    {
        protected override IBaseEdit CreateEditorInstance() => new CheckEdit();
    }

    public class PopupBaseEditSettings : TextEditSettings
    {
    }

    public class DateEditSettings : PopupBaseEditSettings
    {
        protected override IBaseEdit CreateEditorInstance() => new DateEdit();
    }

    public class LookUpEditSettingsBase : PopupBaseEditSettings
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(object), typeof(LookUpEditSettingsBase));

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string ValueMember { get; set; }

        public override void ApplyToEdit(IBaseEdit edit, bool assignEditorSettings, IDefaultEditorViewInfo defaultViewInfo)
        {
            base.ApplyToEdit(edit, assignEditorSettings, defaultViewInfo);
            if (edit is LookUpEditBase lookUp)
            {
                if (ItemsSource != null) lookUp.ItemsSource = ItemsSource;
                if (ValueMember != null) lookUp.ValueMember = ValueMember;
            }
        }
    }

    public class ComboBoxEditSettings : LookUpEditSettingsBase
    {
        protected override IBaseEdit CreateEditorInstance() => new ComboBoxEdit();
    }
}

namespace DevExpress.Xpf.Editors.Popups
{
    public enum SelectionEventMode
    {
        MouseDown,
        MouseUp
    }
}

namespace DevExpress.Xpf.Editors.Internal
{
    public interface ISelectorEdit
    {
    }

    /// <summary>Chooses the template that shows a validation error; the stand-in has none of its own.</summary>
    public class ValidationErrorTemplateSelector
    {
        public virtual RenderTemplate SelectTemplate(FrameworkElement chrome, FrameworkRenderElementContext context, object content)
        {
            return null;
        }
    }
}

namespace DevExpress.Xpf.Editors.Validation
{
    public class ValidationError
    {
        public ValidationError(object errorContent, Exception exception, XtraEditors.DXErrorProvider.ErrorType errorType)
        {
            ErrorContent = errorContent;
            Exception = exception;
            ErrorType = errorType;
        }

        public object ErrorContent { get; private set; }
        public Exception Exception { get; private set; }
        public XtraEditors.DXErrorProvider.ErrorType ErrorType { get; private set; }
    }
}

namespace DevExpress.XtraEditors.DXErrorProvider
{
    public enum ErrorType
    {
        None,
        Default,
        Information,
        Warning,
        Critical,
        User1,
        User2,
        User3,
        User4,
        User5,
        User6,
        User7,
        User8,
        User9
    }
}
