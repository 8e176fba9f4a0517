using System.Windows;

namespace DalnoDex.Common.Views
{
    /// <summary>
    /// Busy overlay shown while a request runs (LoginViewModel raises it with a
    /// TransitionMessage; its DataContext is a BusyViewModel).
    /// </summary>
    public partial class BusyWindow : Window
    {
        public BusyWindow()
        {
            InitializeComponent();
        }
    }
}
