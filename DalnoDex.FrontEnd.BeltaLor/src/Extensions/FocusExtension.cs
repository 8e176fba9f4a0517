/*
 * Attached bool property that moves keyboard focus to its element whenever the value changes to
 * true; changing it to false leaves focus where it is.
 */
using System.Windows;

namespace DalnoDex.FrontEnd.BeltaLor.Extensions
{
    public static class FocusExtension
    {
        public static readonly DependencyProperty IsFocusedProperty =
            DependencyProperty.RegisterAttached("IsFocused", typeof(bool), typeof(FocusExtension), new UIPropertyMetadata(false, OnIsFocusedPropertyChanged));

        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        private static void OnIsFocusedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast requires the property to be set on a UIElement. The callback fires only
            // when the value changes, so focusing again needs the value to go back to false first.
            var fe = (UIElement)d;

            if ((bool)e.NewValue)
            {
                fe.Focus();
            }
        }
    }
}
