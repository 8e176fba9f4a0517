/*
 * Shows a modal MessageBoxWindow in place of the system message box. Show moves itself onto the UI
 * thread and maps the MessageBoxButton value onto the window's two buttons. It colours the status
 * bar through StatusBrush and returns the result set by the button handlers once ShowDialog
 * returns.
 */
using System.Windows;
using System.Windows.Media;
using DalnoDex.Common.Controls;

namespace DalnoDex.Common.Utils
{
    /// <summary>
    /// Colour of the message box's status bar.
    /// </summary>
    public enum MessageBoxUtilStatus
    {
        Normal,
        Light,
        Information,
        Success,
        Warning,
        Failure,
        Error,
    }

    /// <summary>
    /// Modal message box (MessageBoxWindow) with a coloured status bar. OK and Yes give the first
    /// button, Cancel and No the second.
    /// </summary>
    public static class MessageBoxUtil
    {
        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxUtilStatus status = MessageBoxUtilStatus.Normal)
        {
            // Callers on worker threads get the box on the UI thread.
            var dispatcher = Application.Current.Dispatcher;
            // Invoke blocks the worker thread until the dialog on the UI thread closes, so the
            // worker gets the same result a UI-thread caller would.
            if (!dispatcher.CheckAccess())
            {
                return dispatcher.Invoke(() => Show(text, caption, button, status));
            }

            var isYesNo = button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel;
            // hasCancel is true for every value but OK, so OKCancel, YesNo and YesNoCancel all
            // show two buttons. YesNoCancel shows only Yes and No, and Cancel is never returned
            // for it.
            var hasCancel = button != MessageBoxButton.OK;
            // Closing the window without a button gives the second button's result, as Alt+F4 on
            // a system message box does.
            var result = hasCancel ? (isYesNo ? MessageBoxResult.No : MessageBoxResult.Cancel) : MessageBoxResult.OK;

            var window = new MessageBoxWindow
            {
                Title = caption,
                Topmost = true,
            };
            window.MessageBoxText.Text = text;
            window.StatusColorBar.Fill = StatusBrush(status);
            window.OkButton.Content = isYesNo ? "Yes" : "OK";
            window.CancelButton.Content = isYesNo ? "No" : "Cancel";
            window.CancelButton.Visibility = hasCancel ? Visibility.Visible : Visibility.Collapsed;
            window.OkButton.IsDefault = true;
            // With IsDefault, Enter presses the first button, and with IsCancel, Escape presses
            // the second. For OK alone no button is the cancel button, so Escape does nothing.
            window.CancelButton.IsCancel = hasCancel;
            window.OkButton.Click += (_, _) =>
            {
                result = isYesNo ? MessageBoxResult.Yes : MessageBoxResult.OK;
                window.Close();
            };
            window.CancelButton.Click += (_, _) =>
            {
                result = isYesNo ? MessageBoxResult.No : MessageBoxResult.Cancel;
                window.Close();
            };

            var owner = Application.Current.MainWindow;
            // Owning the box keeps it above the main window and centred on it. When there is no
            // main window, or it is not yet visible, the box is centred on the screen instead.
            if (owner != null && owner.IsVisible)
            {
                window.Owner = owner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            window.ShowDialog();
            return result;
        }

        /// <summary>
        /// Normal, and any value without its own case, falls to gray.
        /// </summary>
        private static Brush StatusBrush(MessageBoxUtilStatus status)
        {
            switch (status)
            {
                case MessageBoxUtilStatus.Light: return Brushes.LightGray;
                case MessageBoxUtilStatus.Information: return Brushes.DodgerBlue;
                case MessageBoxUtilStatus.Success: return Brushes.ForestGreen;
                case MessageBoxUtilStatus.Warning: return Brushes.Orange;
                case MessageBoxUtilStatus.Failure: return Brushes.Red;
                case MessageBoxUtilStatus.Error: return Brushes.DarkRed;
                default: return Brushes.Gray;
            }
        }
    }
}
