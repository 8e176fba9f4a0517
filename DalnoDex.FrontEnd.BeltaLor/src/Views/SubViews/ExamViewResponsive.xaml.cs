/*
 * Code-behind of the exam page whose footer switches between a one-row and a two-row layout
 * depending on its width. It passes control and key events to the ExamViewModel in DataContext,
 * shows a clicked image in a full-size overlay, and opens or closes either an owned calculator
 * window kept in calculatorWindow or the OS calculator. On Loaded the view model is initialized,
 * and the in-app calculator is closed whenever the dialog value or the exam state changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DalnoDex.FrontEnd.BeltaLor.Views.SubViews
{
    /// <summary>
    /// 画面幅に応じてフッターのレイアウトを切り替える試験画面
    /// </summary>
    public partial class ExamViewResponsive : UserControl
    {
        /// <summary>
        /// The open in-app calculator, or null when none is open; both close paths reset it along
        /// with the toggle button.
        /// </summary>
        private Window calculatorWindow;

        public ExamViewResponsive()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The template's Image is found by the name MaximizeImage, so if that name is absent,
        /// FindName returns null and this line throws.
        /// </summary>
        private void PageControl_ClickImageEvent(Image image)
        {
            MaximizeImageButton.Visibility = Visibility.Visible;
            (MaximizeImageButton.Template.FindName("MaximizeImage", MaximizeImageButton) as Image)
                .Source = image.Source;
        }

        private void MaximizeImageButton_Click(object sender, RoutedEventArgs e)
        {
            MaximizeImageButton.Visibility = Visibility.Collapsed;
            (MaximizeImageButton.Template.FindName("MaximizeImage", MaximizeImageButton) as Image)
                .Source = null;
        }

        /// <summary>
        /// Soft cast: without an ExamViewModel the error is ignored, while the handlers below cast
        /// directly and throw.
        /// </summary>
        private void SoundControl_OnError(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as Common.ViewModels.ExamViewModel;
            viewModel?.SoundError(sender, e);
        }

        #region 電卓制御

        /// <summary>
        /// App and CustomApp open or close an owned window, Os toggles the system calculator, and
        /// any other setting does nothing.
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

        private void ToggleOsCalculator()
        {
            // Here the toggle button is neither disabled nor updated from the OS calculator's
            // state.
            Common.Utils.OsCalculatorManager.Current.ToggleOsCalculator();
        }

        private void ToggleAppCalculator(Common.ViewModels.ExamViewModel examViewModel)
        {
            // A second click closes the open window instead of opening another.
            if (calculatorWindow != null)
            {
                CloseCalculator();
                return;
            }

            var examWindow = Window.GetWindow(this);
            // CustomApp builds its calculator from ButtonCalculatorSetting; App uses the plain
            // CalculatorWindow.
            if (examViewModel.Setting.Display.ButtonCalculator == Core.Models.Setting.ButtonCalculatorType.CustomApp)
            {
                calculatorWindow = new Common.Controls.CustomizableCalculatorWindow(
                    examViewModel.Setting.Display.ButtonCalculatorSetting);
            }
            else
            {
                calculatorWindow = new Common.Controls.CalculatorWindow();
            }

            calculatorWindow.Owner = Window.GetWindow(this);
            calculatorWindow.Title = "電卓";
            calculatorWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // When the user closes the window directly, this handler clears the field and unchecks
            // the button.
            calculatorWindow.Closed += CalculatorWindowOnClosed;

            // 高さ358ｍｍ幅230ｍｍの比率で、画面の高さに合わせてサイズを決める
            calculatorWindow.Height = 358 * examWindow.ActualHeight / 1080;
            // Example: an exam window 900 px high gives 358 × 900 / 1080 ≈ 298.3 px height and
            // 298.3 × 230 / 358 ≈ 191.7 px width.
            calculatorWindow.Width = calculatorWindow.Height * 230 / 358;
            // Manual makes Top and Left apply: the window sits at Top 0 with Left equal to the
            // exam window's width minus its own, e.g. 1280 - 191.7 = 1088.3.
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

            // Removing the Closed handler before Close stops it from running; the field and button
            // are reset right here instead.
            calculatorWindow.Closed -= CalculatorWindowOnClosed;
            calculatorWindow.Close();
            calculatorWindow = null;

            CalcToggleButton.IsChecked = false;
        }

        private void ExamView_OnLoaded(object sender, RoutedEventArgs e)
        {
            // DataContext must be an ExamViewModel by Loaded or the cast throws; Initialize runs
            // on each Loaded event.
            var viewModel = (Common.ViewModels.ExamViewModel)this.DataContext;
            viewModel.Initialize();
            // Focus inside the view, so that its key gesture below reaches it.
            Focus();
            // A change of the dialog's Value closes the in-app calculator.
            viewModel.Dialog.PropertyChanged += (o, args) =>
                                                {
                                                    if (args.PropertyName == "Value")
                                                    {
                                                        this.CloseCalculator();
                                                    }
                                                };
            // A CurrentState change also closes it, marshalled with Dispatcher.Invoke so the
            // window is closed on its owning thread.
            viewModel.Logic.PropertyChanged += (o, args) =>
                                               {
                                                   if (args.PropertyName == "CurrentState")
                                                   {
                                                       this.Dispatcher.Invoke(CloseCalculator);
                                                   }
                                               };
        }

        #endregion

        /// <summary>
        /// When the third footer column is no wider than the navigation view's last measured
        /// desired width, the footer turns into an 80 px, two-row layout: the font size changer
        /// moves to row 0 and the navigation spans columns 1 and 2 above a 25 px bottom row.
        /// Otherwise it uses one 45 px row with the navigation in column 2. Example: a 300 px
        /// column with navigation wanting 320 px picks the two-row layout.
        /// </summary>
        private void ExaminationFooter_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ExaminationFooter.ColumnDefinitions[2].ActualWidth <= ExamNavigationView.DesiredSize.Width)
            {
                Grid.SetRow(FontSizeChanger, 0);
                FontSizeChanger.Margin = new Thickness(0, 0, 0, 10);
                Grid.SetColumn(ExamNavigationView, 1);
                Grid.SetColumnSpan(ExamNavigationView, 2);
                ExaminationFooter.Height = 80;
                ExaminationFooterBottomRow.Height = new GridLength(25);
            }
            else
            {
                Grid.SetRow(FontSizeChanger, 1);
                FontSizeChanger.Margin = new Thickness(0, 0, 0, 0);
                Grid.SetColumn(ExamNavigationView, 2);
                Grid.SetColumnSpan(ExamNavigationView, 1);
                ExaminationFooter.Height = 45;
                ExaminationFooterBottomRow.Height = new GridLength(45);
                // Only the wide branch resets the left column to one star.
                ExaminationFooterLeftColumn.Width = new GridLength(1, GridUnitType.Star);
            }
        }

        #region View model calls

        /// <summary>
        /// Each handler below casts DataContext directly and calls the matching view-model method.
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
            // Requires exactly Control and Shift as modifiers, so adding Alt does not match; the
            // preview event arrives before focused child controls handle the key.
            if (e.Key == Key.S && Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
            {
                ((Common.ViewModels.ExamViewModel)DataContext).ShowStartButton();
            }
        }

        #endregion
    }
}
