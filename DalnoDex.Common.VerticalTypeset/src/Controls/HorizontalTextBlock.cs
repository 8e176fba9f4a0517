/*
 * Lays out the Text string on the template's PART_Canvas through HorizontalTextFormatter. It
 * redraws whenever Text or CharacterMax changes, and once more when the template is applied, and
 * then takes its own size from the canvas.
 */
using System.Windows;
using System.Windows.Controls;

namespace DalnoDex.Common.VerticalTypeset.Controls
{
    public class HorizontalTextBlock : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(HorizontalTextBlock), new PropertyMetadata(null, OnChanged));

        /// <summary>
        /// CharacterMax defaults to 23 and, like Text, triggers a redraw through OnChanged.
        /// </summary>
        public static readonly DependencyProperty CharacterMaxProperty = DependencyProperty.Register("CharacterMax", typeof(int), typeof(HorizontalTextBlock), new FrameworkPropertyMetadata(23, OnChanged));

        private Canvas _canvas;

        static HorizontalTextBlock()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HorizontalTextBlock), new FrameworkPropertyMetadata(typeof(HorizontalTextBlock)));
        }

        public HorizontalTextBlock()
        {
            IsTabStop = false;
        }

        public int CharacterMax
        {
            get
            {
                return (int)GetValue(CharacterMaxProperty);
            }
            set
            {
                SetValue(CharacterMaxProperty, value);
            }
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

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var htb = (HorizontalTextBlock)d;
            htb.Draw();
        }

        private void Draw()
        {
            // Property changes that arrive before the template is applied are skipped;
            // OnApplyTemplate draws the values current at that point.
            if (_canvas == null) return;
            // A fresh formatter is built on every draw. FontSize is read only here, so changing
            // FontSize alone does not redraw.
            var f = new HorizontalTextFormatter(_canvas);

            f.EmSize = FontSize;
            f.CharacterMax = CharacterMax;
            f.SetText(Text);
            // The control takes the canvas size as it stands after SetText.
            Width = _canvas.Width;
            Height = _canvas.Height;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _canvas = (Canvas)Template.FindName("PART_Canvas", this);
            Draw();
        }
    }
}
