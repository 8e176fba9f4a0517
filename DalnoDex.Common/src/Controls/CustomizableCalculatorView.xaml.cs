using DalnoDex.Core.Models.Setting;
using System.Windows;
using System.Windows.Controls;

namespace DalnoDex.Common.Controls
{
    /// <summary>
    /// The calculator with the extra keys of a key layout: each cell of CalculatorSetting that is
    /// not None puts its key (√ or ^) at that row and column above the keypad.
    /// </summary>
    public partial class CustomizableCalculatorView : UserControl
    {
        public CustomizableCalculatorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The setter stores the layout in the view model and then rebuilds the keys. A layout set
        /// on the view model directly does not rebuild them.
        /// </summary>
        public CalculatorKeyType[,] CalculatorSetting
        {
            get => Calculator.ViewModel.CalculatorSetting;
            set
            {
                Calculator.ViewModel.CalculatorSetting = value;
                BuildExtraKeys(value);
            }
        }

        private void BuildExtraKeys(CalculatorKeyType[,] layout)
        {
            var grid = Calculator.ExtraKeys;
            // Keys from the previous layout are removed first, so setting a layout twice never
            // stacks buttons.
            grid.Children.Clear();
            grid.RowDefinitions.Clear();
            grid.ColumnDefinitions.Clear();
            // The grid stays collapsed unless at least one cell gets a key; a null or all-None
            // layout shows nothing.
            grid.Visibility = Visibility.Collapsed;
            if (layout == null)
            {
                return;
            }

            var rows = layout.GetLength(0);
            var columns = layout.GetLength(1);
            for (var r = 0; r < rows; r++) grid.RowDefinitions.Add(new RowDefinition());
            for (var c = 0; c < columns; c++) grid.ColumnDefinitions.Add(new ColumnDefinition());
            // Each row is 40 high, so a 2-row layout gives a grid 80 high.
            grid.Height = 40 * rows;

            var vm = Calculator.ViewModel;
            for (var r = 0; r < rows; r++)
            {
                for (var c = 0; c < columns; c++)
                {
                    Button button;
                    switch (layout[r, c])
                    {
                        case CalculatorKeyType.Root:
                            button = new Button { Content = "√", Command = vm.RootCommand };
                            break;
                        case CalculatorKeyType.Power:
                            // Power has no command of its own; it sends "^" through the operator
                            // command.
                            button = new Button { Content = "xʸ", Command = vm.OperaterCommand, CommandParameter = "^" };
                            break;
                        default:
                            // None, and any other value, leaves the cell empty.
                            continue;
                    }
                    // The button is not focusable, so clicking it leaves keyboard focus where it
                    // was.
                    button.Focusable = false;
                    button.Margin = new Thickness(2);
                    button.FontSize = 18;
                    Grid.SetRow(button, r);
                    Grid.SetColumn(button, c);
                    grid.Children.Add(button);
                    grid.Visibility = Visibility.Visible;
                }
            }
        }
    }
}
