using System.Collections.Generic;
using System.Windows;
using Livet;
using Reactive.Bindings;

namespace DalnoDex.Common.ViewModels
{
    /// <summary>
    /// State of a program's main window: the screen shown (CurrentContent), the title, the
    /// full-screen state and the log text. Scenarios set CurrentContent to change the screen.
    /// </summary>
    public class MainWindowViewModel : ViewModel
    {
        private const int MaxLogLines = 500;
        private readonly Queue<string> _logLines = new Queue<string>();
        private ViewModel _currentContent;

        public MainWindowViewModel()
        {
            Title = new ReactiveProperty<string>("");
            IsKeepAspectRadio = new ReactiveProperty<bool>(false);
            WindowState = new ReactiveProperty<WindowState>(System.Windows.WindowState.Normal);
            WindowStyle = new ReactiveProperty<WindowStyle>(System.Windows.WindowStyle.SingleBorderWindow);
            PreviewKeyDownCommand = new ReactiveCommand();
            Log = new ReactiveProperty<string>("");
        }

        /// <summary>
        /// The screen shown in the window's content area.
        /// </summary>
        public ViewModel CurrentContent
        {
            get => _currentContent;
            set
            {
                if (_currentContent == value)
                    return;
                _currentContent = value;
                RaisePropertyChanged(nameof(CurrentContent));
            }
        }

        public ReactiveProperty<string> Title { get; }

        public ReactiveProperty<bool> IsKeepAspectRadio { get; }

        public ReactiveProperty<WindowState> WindowState { get; set; }

        public ReactiveProperty<WindowStyle> WindowStyle { get; set; }

        /// <summary>
        /// Bound to the window's PreviewKeyDown; the parameter is the KeyEventArgs.
        /// </summary>
        public ReactiveCommand PreviewKeyDownCommand { get; }

        /// <summary>
        /// The latest lines written through Logging, for a log box.
        /// </summary>
        public ReactiveProperty<string> Log { get; }

        public virtual void Initialize()
        {
        }

        /// <summary>
        /// true: a maximised borderless window; false: a normal window with a border.
        /// </summary>
        public void FullScreen(bool isFullScreen)
        {
            if (isFullScreen)
            {
                // The style changes first, so the maximised window covers the taskbar.
                WindowStyle.Value = System.Windows.WindowStyle.None;
                WindowState.Value = System.Windows.WindowState.Maximized;
            }
            else
            {
                WindowState.Value = System.Windows.WindowState.Normal;
                WindowStyle.Value = System.Windows.WindowStyle.SingleBorderWindow;
            }
        }

        /// <summary>
        /// Adds a line to Log, which keeps the last MaxLogLines lines. Loggers call this from any
        /// thread.
        /// </summary>
        public void Logging(string message)
        {
            lock (_logLines)
            {
                _logLines.Enqueue(message);
                if (_logLines.Count > MaxLogLines)
                    _logLines.Dequeue();
                Log.Value = string.Join(System.Environment.NewLine, _logLines);
            }
        }
    }
}
