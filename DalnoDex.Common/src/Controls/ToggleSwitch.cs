using System.Windows;
using System.Windows.Controls.Primitives;

namespace DalnoDex.Common.Controls
{
    /// <summary>
    /// On/off switch: a ToggleButton drawn as a sliding knob (template in Themes/Generic.xaml).
    /// IsOn is the checked state; each click flips it and raises Click.
    /// </summary>
    public class ToggleSwitch : ToggleButton
    {
        static ToggleSwitch()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToggleSwitch), new FrameworkPropertyMetadata(typeof(ToggleSwitch)));
        }

        public bool IsOn
        {
            get => IsChecked == true;
            set => IsChecked = value;
        }
    }
}
