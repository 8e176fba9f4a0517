/*
 * Lets the user pick the shared colour style, normal or inverse, either with a toggle switch or
 * with two separate buttons. Each of them writes ColorInverseService.Current.ColorStyle. On load,
 * the switch reflects the current style.
 */
using DalnoDex.Common.Services;
using DalnoDex.Core.Models;
using System.Windows;
using System.Windows.Controls;

namespace DalnoDex.Common.Controls
{
    /// <summary>
    /// ColorInverseButton.xaml の相互作用ロジック
    /// </summary>
    public partial class ColorInverseButton : UserControl
    {
        public ColorInverseButton()
        {
            InitializeComponent();

            this.Loaded += OnLoaded;
        }

        protected void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The switch is only turned on, for the inverse style; otherwise it keeps the state
            // set in markup.
            if (ColorInverseService.Current.ColorStyle == ColorStyles.Inverse)
            {
                Switch.IsOn = true;
            }
        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            if (Switch.IsOn)
            {
                ColorInverseService.Current.ColorStyle = ColorStyles.Inverse;
            }
            else
            {
                ColorInverseService.Current.ColorStyle = ColorStyles.Normal;
            }
        }

        private void OnClickNormalButton(object sender, RoutedEventArgs e)
        {
            ColorInverseService.Current.ColorStyle = ColorStyles.Normal;
        }

        private void OnClickInverseButton(object sender, RoutedEventArgs e)
        {
            ColorInverseService.Current.ColorStyle = ColorStyles.Inverse;
        }
    }
}
