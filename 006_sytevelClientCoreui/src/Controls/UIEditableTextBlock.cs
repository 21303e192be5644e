/*
 * A WPF control that shows Text in a read-only text block and swaps it for a DevExpress TextEdit
 * to edit it in place. Edit mode starts on a double-click, on F2, or when the default Messenger
 * delivers an EnterEditModeMessage whose Sender is this control's DataContext. Return or loss of
 * focus leaves edit mode and keeps the edited text, while Escape first writes back the text saved
 * on entry. Every path works by toggling the Visibility of the two template children that
 * OnApplyTemplate captures, so the template must be applied before any of them runs.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Editors;

using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using sytevel.Client.Core.ui.Messages;

namespace sytevel.Client.Core.ui.Controls
{
    [TemplatePart(Type = typeof(Grid), Name = GRID_NAME)]
    [TemplatePart(Type = typeof(TextBlock), Name = TEXTBLOCK_DISPLAYTEXT_NAME)]
    [TemplatePart(Type = typeof(TextEdit), Name = TEXTEDIT_EDITTEXT_NAME)]
    public class UIEditableTextBlock : Control
    {
        private const string GRID_NAME = "PART_GridContainer";
        private const string TEXTBLOCK_DISPLAYTEXT_NAME = "PART_TextBlock";
        private const string TEXTEDIT_EDITTEXT_NAME = "PART_TexEdit";

        private Grid gridContainer;
        private TextBlock textBlock;
        private TextEdit textEdit;

        /// <summary>
        /// Holds the Text value captured on entering edit mode so that Escape can restore it; it is
        /// null until edit mode has been entered once.
        /// </summary>
        private string oldValue;

        static UIEditableTextBlock()
        {
            // The default style key is overridden only when the design-mode default for this type
            // is false, so the control looks up a style keyed to its own type only outside a
            // designer.
            if (!(bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(UIEditableTextBlock)).DefaultValue) {
                DefaultStyleKeyProperty.OverrideMetadata(typeof(UIEditableTextBlock), new FrameworkPropertyMetadata(typeof(UIEditableTextBlock)));
            }
        }
        public UIEditableTextBlock()
        {
            TextBlockForegroundColor = SystemColors.ControlTextBrush;
            TextBoxForegroundColor = SystemColors.ControlTextBrush;
            // Every instance receives every EnterEditModeMessage and filters by DataContext in
            // OnEnterEditModeMessage.
            Messenger.Default.Register<EnterEditModeMessage>(this, OnEnterEditModeMessage);
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(UIEditableTextBlock), new UIPropertyMetadata(string.Empty));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty TextBlockForegroundColorProperty =
            DependencyProperty.Register("TextBlockForegroundColor", typeof(Brush), typeof(UIEditableTextBlock), new UIPropertyMetadata(null));
        public Brush TextBlockForegroundColor
        {
            get { return (Brush)GetValue(TextBlockForegroundColorProperty); }
            set { SetValue(TextBlockForegroundColorProperty, value); }
        }
        public static readonly DependencyProperty TextBlockBackgroundColorProperty =
            DependencyProperty.Register("TextBlockBackgroundColor", typeof(Brush), typeof(UIEditableTextBlock), new UIPropertyMetadata(null));
        public Brush TextBlockBackgroundColor
        {
            get { return (Brush)GetValue(TextBlockBackgroundColorProperty); }
            set { SetValue(TextBlockBackgroundColorProperty, value); }
        }

        public static readonly DependencyProperty TextEditForegroundColorProperty =
            DependencyProperty.Register("TextBoxForegroundColor", typeof(Brush), typeof(UIEditableTextBlock), new UIPropertyMetadata(null));
        public Brush TextBoxForegroundColor
        {
            get { return (Brush)GetValue(TextEditForegroundColorProperty); }
            set { SetValue(TextEditForegroundColorProperty, value); }
        }
        public static readonly DependencyProperty TextEditBackgroundColorProperty =
            DependencyProperty.Register("TextBoxBackgroundColor", typeof(Brush), typeof(UIEditableTextBlock), new UIPropertyMetadata(null));
        public Brush TextBoxBackgroundColor
        {
            get { return (Brush)GetValue(TextEditBackgroundColorProperty); }
            set { SetValue(TextEditBackgroundColorProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The grid is looked up by name, but its children are taken by position: index 0 must
            // be the TextBlock and index 1 the TextEdit. A child of another type leaves its field
            // null, and the edit methods assume both fields are set.
            gridContainer = Template.FindName(GRID_NAME, this) as Grid;
            if (gridContainer != null)
            {
                textBlock = gridContainer.Children[0] as TextBlock;
                textEdit = gridContainer.Children[1] as TextEdit;
            }
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            EnterEditMode();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.F2)
            {
                EnterEditMode();
            }
        }

        private void OnEnterEditModeMessage(EnterEditModeMessage message)
        {
            // This is a reference comparison, so when rows are bound to separate items, one
            // message switches only the row whose item sent it.
            if (DataContext == message.Sender)
            {
                EnterEditMode();
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.Key == Key.Return)
            {
                LeaveEditMode();
            }
            else if (e.Key == Key.Escape)
            {
                // The saved text is restored before the editor is hidden, which discards whatever
                // was typed during this session.
                Text = oldValue;
                LeaveEditMode();
            }
        }

        private void EnterEditMode()
        {
            // The value is captured before the editor appears so that Escape can return to exactly
            // this value.
            oldValue = Text;
            textBlock.Visibility = Visibility.Hidden;
            textEdit.Visibility = Visibility.Visible;
            textEdit.Focus();
            // Places the caret at the start with nothing selected.
            textEdit.Select(0, 0);
            // The handler is attached only while editing, so that focus leaving the editor ends
            // the session like Return does.
            textEdit.LostFocus += OnTextEditLostFocus;
        }

        private void LeaveEditMode()
        {
            textBlock.Visibility = Visibility.Visible;
            textEdit.Visibility = Visibility.Hidden;
            // Detaching here keeps later focus changes outside edit mode from calling
            // LeaveEditMode again.
            textEdit.LostFocus -= OnTextEditLostFocus;
        }

        private void OnTextEditLostFocus(object sender, RoutedEventArgs e)
        {
            // Losing focus keeps the edited Text, just as Return does.
            LeaveEditMode();
        }
    }
}
