/*
 * Turns a resource name into its localized text for data binding. Convert finds a public property
 * of that name on Resources by reflection and reads it, returning the name itself when no such
 * property exists. One shared instance is exposed through Current.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DalnoDex.FrontEnd.Zenledor.Properties;

namespace DalnoDex.FrontEnd.Zenledor.Converters
{
    public class ResourceConverter : IValueConverter
    {
        private static readonly ResourceConverter _current;

        static ResourceConverter()
        {
            _current = new ResourceConverter();
        }

        public static ResourceConverter Current
        {
            get { return _current; }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var propertyName = value as string;
            // Both null and non-string values end up here, because 'as' yields null for either.
            if (propertyName == null)
                throw new ArgumentNullException("value");

            var type = typeof(Resources);
            var property = type.GetProperty(propertyName);
            if (property == null)
                return propertyName;

            return property.GetValue(type, null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
