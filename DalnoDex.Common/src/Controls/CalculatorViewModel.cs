/*
 * Runs a calculator as a state machine driven by commands, and keyboard keys are translated into
 * the same Number, Operater, Result, Clear, BackSpace, Negative and Root commands that the
 * on-screen keys use. Typed text collects in Display, and its subscription derives the formatted
 * DisplayString. When an operator is pressed, the shown value moves to Total and the symbol to
 * _operater. Calculate combines Total and Display with the pending operator and writes the result
 * back into Display, so chains are evaluated strictly left to right: 2 + 3 * 4 gives 20. State
 * decides which commands take effect, and a calculation error holds State at Error until
 * ClearCommand.
 */
using DalnoDex.Core.Annotations;
using DalnoDex.Core.Models.Setting;
using Reactive.Bindings;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace DalnoDex.Common.Controls
{
    /// <summary>
    /// CalculatorView.xaml の ViewModel.
    /// </summary>
    internal class CalculatorViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 演算子.
        /// </summary>
        string _operater;

        /// <summary>
        /// Right operand of the last '=' calculation; a repeated '=' puts it back into Display so
        /// the same operation is applied again to the new result.
        /// </summary>
        string resultMemoryValue;

        /// <summary>
        /// プロパティが変更された時に発生するイベント.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 計算機の状態.
        /// </summary>
        State _state;

        /// <summary>
        /// 計算機の状態を取得または設定します.
        /// </summary>
        public State State
        {
            get
            {
                return _state ;
            }
            set
            {
                _state = value ;
                // State is a plain field, unlike the ReactiveProperty members, so bindings only
                // learn of its changes through this notification.
                OnPropertyChanged(nameof(State)) ;
            }
        }

        /// <summary>
        /// 表示されている数字.
        /// </summary>
        public ReactiveProperty<string> Display { get; } = new ReactiveProperty<string>("0");
        /// <summary>
        /// 表示されている数字（文字列）.
        /// </summary>
        public ReactiveProperty<string> DisplayString { get; } = new ReactiveProperty<string>("0");
        /// <summary>
        /// 計算に使用された数字.
        /// </summary>
        public ReactiveProperty<string> Total { get; private set; } = new ReactiveProperty<string>("0");
        /// <summary>
        /// 計算に使用された数字（文字列）.
        /// </summary>
        public ReactiveProperty<string> TotalString { get; private set; } = new ReactiveProperty<string>("0");

        /// <summary>
        /// 今までの計算履歴.
        /// </summary>
        public ReactiveProperty<string> History { get; private set; } = new ReactiveProperty<string>();

        /// <summary>
        /// 数字キー入力時のコマンド.
        /// </summary>
        public ReactiveCommand NumberCommand { get; } = new ReactiveCommand();
        /// <summary>
        /// 演算子入力時のコマンド.
        /// </summary>
        public ReactiveCommand OperaterCommand { get; } = new ReactiveCommand();
        /// <summary>
        /// クリア時のコマンド.
        /// </summary>
        public ReactiveCommand ClearCommand { get; } = new ReactiveCommand();
        /// <summary>
        /// 結果を出すコマンド.
        /// </summary>
        public ReactiveCommand ResultCommand { get; } = new ReactiveCommand();
        /// <summary>
        /// キーボードキー入力時のコマンド.
        /// </summary>
        public ReactiveCommand PreviewKeyDownCommand { get; } = new ReactiveCommand();
        /// <summary>
        /// 一文字戻すコマンド.
        /// </summary>
        public ReactiveCommand BackSpaceCommand { get; } = new ReactiveCommand();
        /// <summary>
        /// 数値を反転させるコマンド.
        /// </summary>
        public ReactiveCommand NegativeCommand { get; } = new ReactiveCommand();
        /// <summary>
        /// 平方根（√）を計算するコマンド.
        /// </summary>
        public ReactiveCommand RootCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// 計算機のキー設定.
        /// </summary>
        public CalculatorKeyType[,] CalculatorSetting { get; set; }

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public CalculatorViewModel()
        {
            // キーボードでキー入力された時.
            this.PreviewKeyDownCommand.Subscribe(x =>
            {
                // The parameter is the raw KeyEventArgs passed on by the view; any other parameter
                // is ignored.
                KeyEventArgs keyEventArgs = x as KeyEventArgs;
                if (keyEventArgs != null)
                {
                    // While an IME is active the key arrives as ImeProcessed, so the real key is
                    // read from ImeProcessedKey.
                    var key = keyEventArgs.Key == Key.ImeProcessed ? keyEventArgs.ImeProcessedKey : keyEventArgs.Key;
                    // Marked handled before any mapping, so every key, mapped or not, stops here
                    // instead of reaching other handlers.
                    keyEventArgs.Handled = true;
                    if (key >= Key.D0 && key <= Key.D9)
                    {
                        // D0 to D9 are consecutive enum values, so the offset is the digit: Key.D7
                        // gives 7. Digit keys are matched before any modifier check.
                        var i = (int)key - (int)Key.D0;
                        this.NumberCommand.Execute(i.ToString());
                        return;
                    }

                    if (key >= Key.NumPad0 && key <= Key.NumPad9)
                    {
                        var i = (int)key - (int)Key.NumPad0;
                        this.NumberCommand.Execute(i.ToString());
                        return;
                    }

                    if (key == Key.Decimal || key == Key.OemPeriod)
                    {
                        this.NumberCommand.Execute(".");
                        return;
                    }

                    if (key == Key.Add)
                    {
                        this.OperaterCommand.Execute("+");
                        return;
                    }

                    if (key == Key.Subtract)
                    {
                        this.OperaterCommand.Execute("-");
                        return;
                    }

                    if (key == Key.Multiply)
                    {
                        this.OperaterCommand.Execute("*");
                        return;
                    }

                    if (key == Key.Divide)
                    {
                        this.OperaterCommand.Execute("/");
                        return;
                    }

                    // These two keys mean minus and divide only with no modifier held; with Shift
                    // they fall through to the checks below.
                    if (Keyboard.Modifiers == ModifierKeys.None)
                    {
                        if (key == Key.OemMinus)
                        {
                            this.OperaterCommand.Execute("-");
                            return;
                        }

                        if (key == Key.Oem2)
                        {
                            this.OperaterCommand.Execute("/");
                            return;
                        }
                    }

                    // The root and power shortcuts work only when the key layout in
                    // CalculatorSetting contains that key.
                    if (key == Key.Oem3 && HasCalculatorKey(CalculatorKeyType.Root))
                    {
                        this.RootCommand.Execute();
                        return;
                    }

                    if (key == Key.Oem7 && HasCalculatorKey(CalculatorKeyType.Power))
                    {
                        this.OperaterCommand.Execute("^");
                        return;
                    }

                    // On the main keyboard, plus and multiply need Shift together with these OEM
                    // keys.
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                    {
                        if (key == Key.OemPlus)
                        {
                            this.OperaterCommand.Execute("+");
                            return;
                        }

                        if (key == Key.Oem1)
                        {
                            this.OperaterCommand.Execute("*");
                            return;
                        }
                    }

                    if (key == Key.Enter)
                    {
                        this.ResultCommand.Execute();
                        return;
                    }

                    if (key == Key.Escape)
                    {
                        this.ClearCommand.Execute();
                        return;
                    }

                    if (key == Key.Back)
                    {
                        this.BackSpaceCommand.Execute();
                        return;
                    }

                    if (key == Key.F9)
                    {
                        this.NegativeCommand.Execute();
                        return;
                    }
                }
                return;
            });

            // 演算子キー入力時の処理.
            this.OperaterCommand.Subscribe(x =>
            {
                // Operators are ignored while in Error until ClearCommand runs.
                if (this.State == State.Error)
                {
                    return;
                }
                string operater = (string)x;
                // An operator pressed right after another replaces it: the last History character,
                // which is the previous symbol, is swapped and nothing is calculated. For example,
                // History "2+" followed by "*" becomes "2*".
                if (this.State == State.Operater)
                {
                    // 以前に押された演算記号を演算履歴と変数から削除する
                    this.History.Value = this.History.Value.Substring(0, this.History.Value.Length - 1);
                    _operater = operater;
                    // 演算記号のみ反映
                    this.History.Value += _operater;
                    return;
                }
                // After '=', the shown result becomes the left operand of a new calculation
                // instead of being combined with the old operator.
                if (this.State == State.Result)
                {
                    // イコールキーを押した後に演算記号を押した時はそのまま演算記号を続けられるようにする
                    _operater = null;
                }

                // 現在押されている数字を履歴に追加
                this.History.Value += DisplayString.Value;
                try
                {
                    // With an operator pending, the previous step is evaluated first. For example,
                    // after 2 + 3, pressing '*' makes Calculate turn Total 2 and Display 3 into
                    // Display 5, which then becomes the new Total.
                    if (_operater != null)
                    {
                        Calculate();
                    }

                    _operater = operater;
                    // 中央の数字に入力されている数字と文字列を記憶
                    Total.Value = Display.Value;
                    // Display's subscription has already reformatted DisplayString from the new
                    // Display value, so TotalString receives the formatted result.
                    TotalString.Value = DisplayString.Value;
                    // 演算履歴に演算記号を追加
                    this.History.Value += _operater;
                    // ステータスを演算子に更新、再度押されたときはここには来ない
                    this.State = State.Operater;
                }
                catch
                {
                    // Any exception from Calculate, such as division by zero or overflow, shows
                    // ERROR and blocks further input until cleared.
                    this.DisplayString.Value = "ERROR";
                    this.State = State.Error;
                }
            });

            this.BackSpaceCommand.Subscribe(x =>
            {
                // Backspace only edits a number being typed; a shown result or a pending operator
                // is left unchanged.
                if (this.State != State.Number)
                {
                    return;
                }
                var length = Display.Value.Length;
                if (length > 1)
                {
                    Display.Value = Display.Value.Substring(0, length - 1);
                }
                else
                {
                    // Removing the last character leaves "0" rather than an empty display.
                    ClearDisplay();
                }
            });
            // 数字キー入力時の処理.
            this.NumberCommand.Subscribe(x =>
            {
                if (this.State == State.Error)
                {
                    return;
                }
                // Typing after a result starts a new calculation, because Clear resets the
                // operands, operator, history and State.
                if (this.State == State.Result)
                {
                    // 結果が表示されている状態で数字が押されたら全クリアして数字入力を開始する
                    ClearCommand.Execute();
                }
                if ((string)x == ".")
                {
                    // A decimal point that starts a new number becomes "0."; a second point in the
                    // same number is ignored.
                    if (this.State != State.Number)
                    {
                        Display.Value = "0";
                    }
                    // 既に小数点が入力されているか
                    if (Display.Value.Contains("."))
                    {
                        return;
                    }
                }
                else
                {
                    // A new operand replaces whatever was shown, and a lone leading "0" is
                    // dropped, so "0" then "5" gives "5" rather than "05".
                    if (this.State != State.Number)
                    {
                        Display.Value = "";
                    }
                    if (Display.Value == "0")
                    {
                        Display.Value = "";
                    }
                }
                // At most 10 characters, counting the decimal point, plus one for a minus sign.
                // Extra keys are dropped, yet State still becomes Number.
                int maxLength = 10 + (Display.Value.Contains('-') ? 1 : 0);
                if (Display.Value.Length < maxLength)
                {
                    Display.Value += x?.ToString(); // 数値入力
                }
                this.State = State.Number;
            });

            this.Display.Subscribe(x =>
            {
                // Derives DisplayString from every Display change. Text that does not parse as
                // decimal leaves DisplayString as it is.
                if (x == "ERROR")
                {
                    DisplayString.Value = "ERROR";
                    this.State = State.Error;
                }
                else if (decimal.TryParse(this.Display.Value, out decimal value))
                {
                    var strDisplay = this.Display.Value.Split('.');

                    // Only the integer part gets group separators, and the typed fraction is
                    // appended as text, so trailing zeros such as "1.50" stay visible while
                    // typing. For example, "1234.5" becomes "1,234.5" with a comma separator.
                    var integerOfValue = Math.Truncate(value);
                    // 数値フォーマットを整える（入力時は値が大きすぎて例外になってしまうので、ここだけ行う）
                    this.DisplayString.Value = string.Format("{0:#,0}", integerOfValue);
                    // Truncating -0.5 gives 0, which formats without a sign, so the minus is added
                    // back and "-0.5" shows as "-0.5".
                    if (integerOfValue == 0 && value < 0)
                    {
                        this.DisplayString.Value = string.Format("-{0}", this.DisplayString.Value);
                    }
                    if (strDisplay.Length > 1)
                    {
                        this.DisplayString.Value += "." + strDisplay[1];
                    }

                    // Values at or above 10,000,000,000, or at or below -100,000,000,000, switch
                    // to exponent notation such as "1.000000E+010".
                    if (value >= 10000000000m || value <= -100000000000m)
                    {
                        this.DisplayString.Value = string.Format("{0:E}", value);
                        return;
                    }

                    // Counts digits only, ignoring sign, point and separators; beyond 10 digits
                    // the extra characters are cut from the end. For example, "123.45678901" has
                    // 11 digits and becomes "123.4567890".
                    var strValue = this.DisplayString.Value.Replace("-", "").Replace(".", "").Replace(",","");
                    if(strValue.Length > 10)
                    {
                        var removedLength = strValue.Length - 10;
                        this.DisplayString.Value = this.DisplayString.Value.Substring(0, this.DisplayString.Value.Length - removedLength);
                    }
                }
            });

            // クリアキー入力時の処理.
            this.ClearCommand.Subscribe(x =>
            {
                ClearDisplay();
                // DisplayString is reset directly because ReactiveProperty skips an unchanged
                // value: when Display already holds "0", its subscription would not run and an
                // ERROR text would remain.
                this.DisplayString.Value = "0";
                ClearHistory();
                // Total and TotalString become null rather than "0". Calculate returns early
                // whenever Total does not parse.
                this.Total.Value = null;
                this.TotalString.Value = null;
                this._operater = null;
                this.State = State.Initialize;
            });

            // イコールキー入力時の処理.
            this.ResultCommand.Subscribe(x =>
            {
                if (this.State == State.Error)
                {
                    return;
                }
                // '=' does nothing without a pending operator or directly after one, so "2 + =" is
                // ignored.
                if (this._operater == null || this.State == State.Operater)
                {
                    return;
                }

                try
                {
                    // A repeated '=' reapplies the last operation to the result. After 2 + 3 = 5,
                    // another '=' sets Total to 5 and Display back to 3, giving 8.
                    if (this.State == State.Result)
                    {
                        // イコールキーが連続で押されたときに演算記号が使用されることを防止
                        this.Total.Value = this.Display.Value;
                        // 演算記号が連続で押されたときに前回の余計な演算が走るのを防止
                        this.Display.Value = resultMemoryValue;
                        Calculate();
                        this.ClearHistory();
                        this.State = State.Result;
                        return;
                    }
                    // 演算記号が連続で押されたときに前回の余計な演算が走るのを防止
                    resultMemoryValue = Display.Value;

                    // History is emptied once a result is shown.
                    Calculate();
                    this.ClearHistory();
                    this.State = State.Result;
                }
                catch
                {
                    this.DisplayString.Value = "ERROR";
                    this.State = State.Error;
                }
            });

            this.NegativeCommand.Subscribe(x =>
            {
                // The sign toggles only for a number being typed or a shown result, and Display's
                // subscription reformats the toggled value.
                if (this.State == State.Number ||
                    this.State == State.Result)
                {
                    Negate();
                }
            });
            this.RootCommand.Subscribe(x =>
            {
                // RootCommand does not check State, and Display text that does not parse is
                // ignored.
                if (!decimal.TryParse(Display.Value, out decimal value))
                {
                    return;
                }
                // The root is computed in double, so a negative input gives NaN and shows ERROR.
                // Otherwise the double is written as text, and Display's subscription parses it as
                // decimal.
                Double result = Math.Sqrt((double)value);
                if (Double.IsNaN(result))
                {
                    this.DisplayString.Value = "ERROR";
                    this.State = State.Error;
                    return;
                }
                Display.Value = (result).ToString() ;
            });
        }

        /// <summary>
        /// 計算結果を反転する.
        /// </summary>
        private void Negate()
        {
            // Toggles a leading minus: "-5" becomes "5", and "5" becomes "-5".
            if (Display.Value.Contains('-'))
            {
                Display.Value = Display.Value.Substring(1);
            }
            else
            {
                Display.Value = "-" + Display.Value;
            }
        }

        /// <summary>
        /// 現在表示している数字を 0 に戻す.
        /// </summary>
        private void ClearDisplay()
        {
            this.Display.Value = "0";
        }

        /// <summary>
        /// 計算履歴をクリアする.
        /// </summary>
        private void ClearHistory()
        {
            this.History.Value = "";
        }

        /// <summary>
        /// 計算を行う.
        /// </summary>
        private void Calculate()
        {
            // Display is the right operand and Total the left; if either fails to parse, Display
            // stays unchanged.
            if (!decimal.TryParse(Display.Value, out decimal x))
            {
                return;
            }
            if (!decimal.TryParse(Total.Value, out decimal value))
            {
                return;
            }
            decimal result = default;
            // An operator outside these cases leaves result at zero. Decimal division by zero and
            // decimal overflow throw, and the callers catch them and show ERROR.
            switch (this._operater)
            {
                case "+":
                    result = value + x;
                    break;
                case "-":
                    result = value - x;
                    break;
                case "*":
                    result = value * x;
                    break;
                case "/":
                    result = value / x;
                    break;
                case "^":
                    // Power is computed in double; a result outside the decimal range makes the
                    // cast throw, which the callers turn into ERROR.
                    result = (decimal)Math.Pow((double)value, (double)x);
                    break;
            }
            // Multiplying by 1,000,000,000 throws OverflowException once the magnitude exceeds
            // about 7.9e19, so such results also end in ERROR. The final value goes to Display as
            // text for its subscription to format.
            result = (decimal.Parse((result * 1000000000).ToString() ?? ""))
                / 1000000000;
            result /= 1.00000000000m;
            this.Display.Value = (result).ToString() ;
        }

        /// <summary>
        /// 指定したプロパティの変更を通知する.
        /// </summary>
        /// <param name="propertyName">プロパティ名.</param>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool HasCalculatorKey(CalculatorKeyType keyType)
        {
            // Flattens the two-dimensional key layout so every cell is searched; a null layout
            // counts as having no keys.
            return CalculatorSetting != null && CalculatorSetting.Cast<CalculatorKeyType>().Contains(keyType);
        }
    }
}
