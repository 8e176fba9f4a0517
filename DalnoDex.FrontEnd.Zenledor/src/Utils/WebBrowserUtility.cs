/*
 * Exposes a bindable string attached property whose changes are turned into a Uri and written to a
 * WebBrowser's Source, so a view model can drive navigation by binding.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DalnoDex.FrontEnd.Zenledor.Utils
{
    public static class WebBrowserUtility
    {
        public static readonly DependencyProperty BindableSourceProperty =
            DependencyProperty.RegisterAttached("BindableSource", typeof(string), typeof(WebBrowserUtility),
            new UIPropertyMetadata(null, BindableSourcePropertyChanged));

        public static string GetBindableSource(DependencyObject obj)
        {
            return (string)obj.GetValue(BindableSourceProperty);
        }

        public static void SetBindableSource(DependencyObject obj, string value)
        {
            obj.SetValue(BindableSourceProperty, value);
        }

        /// <summary>
        /// Ignored on anything but a WebBrowser; null or empty clears Source, and a string that new
        /// Uri cannot parse as an absolute URI throws here.
        /// </summary>
        public static void BindableSourcePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is WebBrowser)
            {
                string newValue = e.NewValue as string;
                (o as WebBrowser).Source = !string.IsNullOrEmpty(newValue) ? new Uri(newValue) : null;
            }
        }
    }
}
