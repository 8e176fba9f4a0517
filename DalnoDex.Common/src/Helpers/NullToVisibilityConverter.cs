using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DalnoDex.Common.Converters
{
    /// <summary>
    /// null なら Visible, それ以外なら Collapsed (未選択のときだけプレースホルダを見せる).
    /// </summary>
    public class NullToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Works one way only: a binding that pushes a value back through this converter throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
