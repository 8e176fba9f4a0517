/*
 * Code-behind of the exam page: it passes control and key events to the ExamViewModel in
 * DataContext, shows a clicked image in a full-size overlay, and opens or closes a calculator.
 * Depending on the display setting, the calculator is either an owned window kept in
 * calculatorWindow or the OS calculator driven through the shared OsCalculatorManager, whose alive
 * state the toggle button mirrors. On Loaded the view model is initialized, and the in-app
 * calculator is closed whenever the dialog value or the exam state changes.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalnoDex.Common.ViewModels;

namespace DalnoDex.FrontEnd.BeltaLor.Views.SubViews
{
    /// <summary>
    /// ExamView.xaml の相互作用ロジック
    /// </summary>
    public partial class ExamView : UserControl
    {
        /// <summary>
        /// The open in-app calculator, or null when none is open. Both close paths reset it
        /// together with the toggle button, so non-null goes with a checked button.
        /// </summary>
        private Window calculatorWindow;

        public ExamView()
        {
            InitializeComponent();
            Loaded += (s, e) => Common.Utils.OsCalculatorManager.Current.Elapsed += OnCurrentOnElapsed;
            Unloaded += (s, e) => Common.Utils.OsCalculatorManager.Current.Elapsed -= OnCurrentOnElapsed;
        }

        /// <summary>
        /// The handler is attached while the view is loaded and detached when it is unloaded;
        /// the finalizer detaches it as well.
        /// </summary>
        ~ExamView()
        {
            Common.Utils.OsCalculatorManager.Current.Elapsed -= OnCurrentOnElapsed;
        }

        /// <summary>
        /// The manager reports whether the OS calculator is running, and the button follows it, so
        /// a calculator closed outside the app also unchecks the button.
        /// </summary>
        private void OnCurrentOnElapsed(object sender, bool alive)
        {
            CalcToggleButton.IsChecked = alive;
        }

        /// <summary>
        /// The Image inside the button's template is looked up by the name MaximizeImage; if that
        /// name is missing from the template, FindName returns null and setting Source throws.
        /// </summary>
        private void PageControl_ClickImageEvent(Image image)
        {
            MaximizeImageButton.Visibility = Visibility.Visible;
            (MaximizeImageButton.Template.FindName("MaximizeImage", MaximizeImageButton) as Image)
                .Source = image.Source;
        }

        /// <summary>
        /// Clearing Source stops the overlay from holding the enlarged picture once it is hidden.
        /// </summary>
        private void MaximizeImageButton_Click(object sender, RoutedEventArgs e)
        {
            MaximizeImageButton.Visibility = Visibility.Collapsed;
            (MaximizeImageButton.Template.FindName("MaximizeImage", MaximizeImageButton) as Image)
                .Source = null;
        }

        /// <summary>
        /// Uses a soft cast, so without an ExamViewModel the error is dropped, whereas the handlers
        /// below cast directly and throw.
        /// </summary>
        private void SoundControl_OnError(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as ExamViewModel;
            viewModel?.SoundError(sender, e);
        }

        #region 電卓制御

        /// <summary>
        /// Chooses the calculator by setting: App and CustomApp open or close an owned window, Os
        /// toggles the system calculator, and any other value does nothing.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            var examViewModel = (Common.ViewModels.ExamViewModel)this.DataContext;

            switch (examViewModel.Setting.Display.ButtonCalculator)
            {
                case Core.Models.Setting.ButtonCalculatorType.App:
                case Core.Models.Setting.ButtonCalculatorType.CustomApp:
                    ToggleAppCalculator(examViewModel);
                    break;
                case Core.Models.Setting.ButtonCalculatorType.Os:
                    ToggleOsCalculator();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 電卓起動処理
        /// </summary>
        private void ToggleOsCalculator()
        {
            // The button stays off for 2000 ms so repeated clicks cannot toggle the OS calculator
            // again while it starts or closes.
            this.CalcToggleButton.IsEnabled = false;
            // Invoke returns at the first await of the async lambda, so the toggle below runs at
            // once and the re-enable happens later on the UI thread.
            Application.Current.Dispatcher.Invoke(
                async () =>
                {
                    await Task.Delay(2000);
                    this.CalcToggleButton.IsEnabled = true;
                });
            Common.Utils.OsCalculatorManager.Current.ToggleOsCalculator();
        }

        private void ToggleAppCalculator(Common.ViewModels.ExamViewModel examViewModel)
        {
            // A click while a window is open closes it instead of opening a second one.
            if (calculatorWindow != null)
            {
                CloseCalculator();
                return;
            }

            var examWindow = Window.GetWindow(this);
            if (examViewModel.Setting.Display.ButtonCalculator == Core.Models.Setting.ButtonCalculatorType.CustomApp)
            {
                calculatorWindow = new Common.Controls.CustomizableCalculatorWindow(examViewModel.Setting.Display.ButtonCalculatorSetting);
            }
            else
            {
                calculatorWindow = new Common.Controls.CalculatorWindow();
            }
            
            calculatorWindow.Owner = Window.GetWindow(this);
            calculatorWindow.Title = "電卓";
            calculatorWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Covers the user closing the window directly: the handler clears the field and
            // unchecks the button.
            calculatorWindow.Closed += CalculatorWindowOnClosed;

            // 高さ358ｍｍ幅230ｍｍの比率で、画面の高さに合わせてサイズを決める
            calculatorWindow.Height = examWindow.ActualHeight * 358 / 1080;
            // Example: an exam window 1080 px high gives a calculator 358 px high and 230 px wide;
            // at 720 px it is about 238.7 by 153.3.
            calculatorWindow.Width = calculatorWindow.Height * 230 / 358;
            // Manual lets Top and Left take effect, placing the window at the right edge of the
            // exam window's width, e.g. Left 1920 - 230 = 1690 for a 1920 by 1080 exam window.
            calculatorWindow.WindowStartupLocation = WindowStartupLocation.Manual;
            calculatorWindow.Top = 0;
            calculatorWindow.Left = examWindow.ActualWidth - calculatorWindow.Width;

            calculatorWindow.Show();

            CalcToggleButton.IsChecked = true;
        }

        private void CalculatorWindowOnClosed(object sender, System.EventArgs e)
        {
            CalcToggleButton.IsChecked = false;
            calculatorWindow = null;
        }

        private void CloseCalculator()
        {
            if (calculatorWindow == null)
            {
                return;
            }

            // The Closed handler is removed first so Close does not run it; this method resets the
            // field and button itself.
            calculatorWindow.Closed -= CalculatorWindowOnClosed;
            calculatorWindow.Close();
            calculatorWindow = null;

            CalcToggleButton.IsChecked = false;
        }

        private void ExamView_OnLoaded(object sender, RoutedEventArgs e)
        {
            // DataContext must already be an ExamViewModel when Loaded fires, or this cast throws;
            // Initialize runs on every Loaded event.
            var viewModel = (Common.ViewModels.ExamViewModel)this.DataContext;
            viewModel.Initialize();
            // Focus inside the view, so that its key gesture below reaches it.
            Focus();
            // Any change of the dialog's Value closes the in-app calculator.
            viewModel.Dialog.PropertyChanged += (o, args) =>
                                                {
                                                    if (args.PropertyName == "Value")
                                                    {
                                                        this.CloseCalculator();
                                                    }
                                                };
            // A change of the exam logic's CurrentState also closes it, through Dispatcher.Invoke
            // so the window is closed on the thread that owns it.
            viewModel.Logic.PropertyChanged += (o, args) =>
                                               {
                                                   if (args.PropertyName == "CurrentState")
                                                   {
                                                       this.Dispatcher.Invoke(CloseCalculator);
                                                   }
                                               };
        }

        #endregion

        #region View model calls

        /// <summary>
        /// These handlers cast DataContext directly and pass each control event to the matching
        /// view-model method.
        /// </summary>
        private void PageControl_OnCompleted(object sender, RoutedEventArgs e)
        {
            ((Common.ViewModels.ExamViewModel)DataContext).PageCompleted();
        }

        private void PageControl_OnAnswer(object sender, RoutedEventArgs e)
        {
            ((Common.ViewModels.ExamViewModel)DataContext).Answer();
        }

        private void SoundControl_OnCompleted(object sender, RoutedEventArgs e)
        {
            ((Common.ViewModels.ExamViewModel)DataContext).SoundCompleted();
        }

        private void ToggleIndex_Click(object sender, RoutedEventArgs e)
        {
            ((Common.ViewModels.ExamViewModel)DataContext).ToggleIndex();
        }

        /// <summary>
        /// Ctrl+Shift+S shows the start button of a shortcut-start exam (exam_logic_type 3).
        /// </summary>
        private void ExamView_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers must equal exactly Control and Shift, so Ctrl+Alt+Shift+S does not match;
            // being a preview handler, it sees the key before focused child controls.
            if (e.Key == Key.S && Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
            {
                ((Common.ViewModels.ExamViewModel)DataContext).ShowStartButton();
            }
        }

        #endregion
    }
}
