/*
 * Template-based control that draws Text as vertical type onto the PART_Canvas canvas of its
 * template through a VerticalTextFormatter. Changes to Text, EmSize, IsGuide or CharacterMax
 * redraw, as does applying the template. Before the template is applied, _canvas is null and Draw
 * does nothing. After each draw the control sizes itself to the canvas's Width and Height.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DalnoDex.Common.VerticalTypeset.Controls
{
    public class VerticalTextBlock : Control
    {

        static VerticalTextBlock()
        {
            // The default style, and with it the template that must hold PART_Canvas, is looked up
            // under the VerticalTextBlock type key.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(VerticalTextBlock), new FrameworkPropertyMetadata(typeof(VerticalTextBlock)));

        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(VerticalTextBlock), new PropertyMetadata(OnChanged));
        /// <summary>
        /// Defaults when unset: EmSize 25.0, IsGuide false, CharacterMax 23.
        /// </summary>
        public static readonly DependencyProperty EmSizeProperty = DependencyProperty.Register("EmSize", typeof(double), typeof(VerticalTextBlock), new PropertyMetadata(25.0, OnChanged));        
        public static readonly DependencyProperty IsGuideProperty = DependencyProperty.Register("IsGuide", typeof(bool), typeof(VerticalTextBlock), new PropertyMetadata(false, OnChanged));
        public static readonly DependencyProperty CharacterMaxProperty = DependencyProperty.Register("CharacterMax", typeof(int), typeof(VerticalTextBlock), new FrameworkPropertyMetadata(23, OnChanged));

        public VerticalTextBlock()
        {
            // Keeps the control out of Tab navigation.
            IsTabStop = false;
        }
        private Canvas _canvas;

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as VerticalTextBlock).Draw();
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public double EmSize
        {
            get { return (double)GetValue(EmSizeProperty); }
            set { SetValue(EmSizeProperty, value); }
        }

        public bool IsGuide
        {
            get { return (bool)GetValue(IsGuideProperty); }
            set { SetValue(IsGuideProperty, value); }
        }

        public int CharacterMax
        {
            get { return (int)GetValue(CharacterMaxProperty); }
            set { SetValue(CharacterMaxProperty, value); }
        }

        

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // If the template has no element of that name, _canvas stays null and Draw returns
            // early; a named element that is not a Canvas makes this cast throw.
            _canvas = (Canvas)Template.FindName("PART_Canvas", this);
            Draw();
        }
        private VerticalTextFormatter _formatter;
        private void Draw()
        {
            if (_canvas == null) return;
            // A new formatter is created on every draw, bound to the same canvas, with EmSize and
            // CharacterMax assigned before SetText is called.
            _formatter = new VerticalTextFormatter(_canvas);
            _formatter.EmSize = EmSize;
            _formatter.CharacterMax = CharacterMax;
            _formatter.SetText(Text);
            // Copies whatever size the canvas has after SetText, so the control's layout size
            // follows the drawn text.
            this.Width = _canvas.Width;
            this.Height = _canvas.Height;
        }
    }
}
