/*
 * Widens a ComboBox to fit its drop-down content. Once the control is loaded, the popup content is
 * measured with unlimited space, and MinWidth becomes that width plus the current width.
 */
namespace DalnoDex.Common.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public class ComboBoxAutoWidth : ComboBox
    {
        private int _selected;
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _selected = this.SelectedIndex;
            // The selection is cleared while measuring and restored from _selected afterwards.
            this.SelectedIndex = -1;
            this.Loaded += this.OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var popup = GetTemplateChild("PART_Popup") as Popup;
            FrameworkElement content = popup.Child as FrameworkElement;
            content.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            this.MinWidth = content.DesiredSize.Width + this.ActualWidth;
            this.SelectedIndex = _selected;
            // Unhooked so the measurement runs only once per template application.
            this.Loaded -= this.OnLoaded;
        }
    }
}
