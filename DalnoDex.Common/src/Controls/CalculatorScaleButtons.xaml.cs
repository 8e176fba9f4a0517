/*
 * Keeps exactly one of three size buttons highlighted and pushes a matching scale factor into the
 * shared CalculatorScaleService when one is clicked. The Small button starts highlighted, and each
 * click first dims all three and then highlights the sender.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DalnoDex.Common.Services;

namespace DalnoDex.Common.Controls;

public partial class CalculatorScaleButtons : UserControl
{
    private readonly SolidColorBrush _backgroundBrush =
        new((Color)ColorConverter.ConvertFromString("#10407D"));

    private readonly SolidColorBrush _primaryBrush = Brushes.Orange;

    public CalculatorScaleButtons()
    {
        InitializeComponent();

        SmallButton.Background = _primaryBrush;
    }

    private void Button_OnClick(object sender, RoutedEventArgs e)
    {
        var button = sender as Button;

        // All three are reset first, so the previous selection is cleared whichever button was
        // clicked.
        SmallButton.Background = _backgroundBrush;
        MediumButton.Background = _backgroundBrush;
        LargeButton.Background = _backgroundBrush;

        if (button != null) button.Background = _primaryBrush;

        // Dispatch is by the button's Name, e.g. MediumButton sets Scale to 1.3; any other name
        // leaves Scale unchanged.
        switch (button?.Name)
        {
            case "SmallButton":
                CalculatorScaleService.Current.Scale = 1;
                break;

            case "MediumButton":
                CalculatorScaleService.Current.Scale = 1.3;
                break;

            case "LargeButton":
                CalculatorScaleService.Current.Scale = 1.5;
                break;
        }
    }
}
