/*
 * WPF control that hosts a VerticalRichTextBox from its template, inside a
 * SetRegionWindowsFormsHost, and keeps the two in step. A Text change is pushed into the rich edit
 * box only when the strings differ. The box's TextChanged writes back to Text, and the equality
 * check stops the two from feeding each other. IsVertical is forwarded the same way, and values
 * set before the template exists are copied over in OnApplyTemplate. Keyboard focus reaching this
 * control is handed to the hosted box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using DalnoDex.Common.VerticalTypeset;
using System.Windows.Interop;

namespace DalnoDex.Common.VerticalTypeset.Controls
{
    public class VerticalTextBox : Control
    {

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(VerticalTextBox), new PropertyMetadata(OnTextChanged));
        static VerticalTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(VerticalTextBox), new FrameworkPropertyMetadata(typeof(VerticalTextBox)));
        }

        public VerticalTextBox()
        {

        }
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (VerticalTextBox)d;
            // Before the template is applied the change is only stored, and OnApplyTemplate copies
            // it later. When the box itself raised the change, the strings are equal and nothing
            // is written back.
            if (control._verticalRichTextBox != null &&
                control._verticalRichTextBox.Text != (string)e.NewValue)
            {
                control._verticalRichTextBox.Text = control.Text;
            }
        }

        public static readonly DependencyProperty IsVerticalProperty = DependencyProperty.Register("IsVertical", typeof(bool), typeof(VerticalTextBox), new PropertyMetadata(IsVerticalChanged));

        private static void IsVerticalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (VerticalTextBox)d;
            // Same null guard as for Text; OnApplyTemplate copies IsVertical once the box exists.
            if (control._verticalRichTextBox != null)
            {
                control._verticalRichTextBox.IsVertical = control.IsVertical;
            }
        }
        public bool IsVertical
        {
            get { return (bool)GetValue(IsVerticalProperty); }
            set { SetValue(IsVerticalProperty, value); }
        }

        private VerticalRichTextBox _verticalRichTextBox;

        private SetRegionWindowsFormsHost _windowsFormsHost;

        public VerticalRichTextBox VerticalRichTextBox
        {
            get { return _verticalRichTextBox; }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must contain parts named "WindowsFormsHost" and "VerticalRichTextBox";
            // without the rich text box, the property assignments below throw.
            _windowsFormsHost = (SetRegionWindowsFormsHost)Template.FindName("WindowsFormsHost", this);
            _verticalRichTextBox = (VerticalRichTextBox)Template.FindName("VerticalRichTextBox", this);
            _verticalRichTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            _verticalRichTextBox.Text = this.Text;
            _verticalRichTextBox.Multiline = true;
            // Font size follows the box width on later resizes only, in points. For example, a
            // width of 74 gives 74 / 3.7 = 20.
            _verticalRichTextBox.SizeChanged += (sender, args) =>
            {
                _verticalRichTextBox.Font =
                    new System.Drawing.Font(new System.Drawing.FontFamily("MS Gothic"), _verticalRichTextBox.Width / 3.7f);
            };
            _verticalRichTextBox.IsVertical = this.IsVertical;
            // The handler is attached after the initial Text copy, so that first assignment does
            // not echo back into the dependency property.
            _verticalRichTextBox.TextChanged += (sender, args) =>
            {
                Text = _verticalRichTextBox.Text;
            };

        }


        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnPreviewGotKeyboardFocus(e);
            // Once the hosted box exists, the WPF focus request is marked handled and focus moves
            // to the Windows Forms box; before that, focus proceeds normally.
            if (_verticalRichTextBox != null)
            {
                _verticalRichTextBox.Focus();
                e.Handled = true;
            }


        }
    }

}
