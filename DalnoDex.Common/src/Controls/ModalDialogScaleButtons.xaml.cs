/*
 * Two buttons set the shared modal dialog scale: 2 for large and 1 for standard. ThemeColor paints
 * both buttons' border and text with a darker shade of itself. The shade is applied whenever the
 * property changes and once more on load.
 */
using DalnoDex.Common.Services;
using DalnoDex.Core.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DalnoDex.Common.Controls
{
    public partial class ModalDialogScaleButtons : UserControl
    {
        public static readonly DependencyProperty ThemeColorProperty =
            DependencyProperty.Register(
                nameof(ThemeColor),
                typeof(Color),
                typeof(ModalDialogScaleButtons),
                new PropertyMetadata(
                    Color.FromRgb(0x10, 0x40, 0x7d), // Default Blue
                    OnThemeColorChanged
                )
            );

        public Color ThemeColor
        {
            get => (Color)GetValue(ThemeColorProperty);
            set => SetValue(ThemeColorProperty, value);
        }

        private static void OnThemeColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ModalDialogScaleButtons control)
            {
                var hsv = ((Color)e.NewValue).ToHSV();
                // Halves the HSV value component while keeping hue and saturation, so the buttons
                // get a darker shade of the theme colour.
                hsv.V *= 0.5f;
                var brush = new SolidColorBrush(hsv.ToRGB());
                if (control.LargeButton != null)
                {
                    control.LargeButton!.BorderBrush = brush;
                    control.LargeButton!.Foreground = brush;
                }

                if (control.StandardButton != null)
                {
                    control.StandardButton!.BorderBrush = brush;
                    control.StandardButton!.Foreground = brush;
                }
            }
        }

        public ModalDialogScaleButtons()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // WPF does not call a change callback for a property's default value, so the colour is
            // applied here, passing the current value as both old and new.
            OnThemeColorChanged(this, new DependencyPropertyChangedEventArgs(ThemeColorProperty, ThemeColor, ThemeColor));
        }

        private void Button_OnClick(object sender, RoutedEventArgs e)
        {
            // The button is chosen by its Name from markup, and any other name changes nothing.
            var buttonName = (sender as Button)?.Name;
            switch (buttonName)
            {
                case "LargeButton":
                    ModalDialogScaleService.Current.Scale = 2;
                    break;
                case "StandardButton":
                    ModalDialogScaleService.Current.Scale = 1;
                    break;
            }
        }
    }
}
