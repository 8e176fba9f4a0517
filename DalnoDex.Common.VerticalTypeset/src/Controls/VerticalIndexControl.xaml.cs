/*
 * Shows a question index: one entry per question, labelled 【n】, each with numbered slots for its
 * main statements that carry answers. A slot gets the answered brush when its first answer is
 * marked answered, and an accent border and mark when the user flagged the statement. Any change
 * to the three dependency properties or to visibility rebuilds the whole list. Clicking a slot
 * raises the tunnelling ClickIndex event carrying that slot's data, and the back button only hides
 * the control.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DalnoDex.Common.Models;
using DalnoDex.Core.Models.Examination;

namespace DalnoDex.Common.VerticalTypeset.Controls
{
    /// <summary>
    /// VerticalIndexControl.xaml の相互作用ロジック
    /// </summary>
    public partial class VerticalIndexControl : UserControl
    {
        public VerticalIndexControl()
        {
            InitializeComponent();

            // The labels are set only once the control has loaded, as strings containing ruby
            // markup.
            Loaded += (sender, args) =>
            {
                NormalButtonText.Text = "<ruby>未解答<rt>みかいとう</rt></ruby>";
                AnsweredButtonText.Text = "<ruby>解答<rt>かいとう</rt></ruby>ずみ";
                MarkedButtonText.Text = "チェックしたもの";
            };

            // Rebuilds on both showing and hiding, so reopening the panel reflects answers given
            // meanwhile.
            IsVisibleChanged += (sender, args) => { Update(); };
        }


        /// <summary>
        /// Tunnel routing runs the event from the element tree root down to this control, so
        /// ancestors see it before handlers on the control itself.
        /// </summary>
        public static RoutedEvent ClickIndexEvent =
            EventManager.RegisterRoutedEvent("ClickIndex",
                RoutingStrategy.Tunnel, typeof(RoutedEventHandler),
                typeof(VerticalIndexControl));

        // インスタンスハンドラ
        public event RoutedEventHandler ClickIndex
        {
            add { AddHandler(ClickIndexEvent, value); }
            remove { RemoveHandler(ClickIndexEvent, value); }
        }


        public static readonly DependencyProperty CurrentQuestionProperty =
            DependencyProperty.Register("CurrentQuestion", typeof(object),
                typeof(VerticalIndexControl), new PropertyMetadata(OnPropertyChanged));

        public object CurrentQuestion
        {
            get { return GetValue(CurrentQuestionProperty); }
            set { SetValue(CurrentQuestionProperty, value); }
        }

        public string BackButtonText { get; set; }

        public static readonly DependencyProperty QuestionsProperty =
            DependencyProperty.Register("Questions", typeof(List<Question>),
                typeof(VerticalIndexControl), new PropertyMetadata(OnPropertyChanged));

        public List<Question> Questions
        {
            get { return (List<Question>) GetValue(QuestionsProperty); }
            set { SetValue(QuestionsProperty, value); }
        }

        public static readonly DependencyProperty CurrentFocusIndexProperty =
            DependencyProperty.Register("CurrentFocusIndex", typeof(int),
                typeof(VerticalIndexControl), new PropertyMetadata(OnPropertyChanged));

        public int CurrentFocusIndex
        {
            get { return (int) GetValue(CurrentFocusIndexProperty); }
            set { SetValue(CurrentFocusIndexProperty, value); }
        }

        /// <summary>
        /// All three properties share this callback; Update never reads CurrentQuestion or
        /// CurrentFocusIndex, so a change to either only triggers a rebuild.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as VerticalIndexControl).Update();
        }

        private void Update()
        {
            // A null Questions leaves the previous ItemsSource in place.
            if (Questions != null)
            {
                // Select is lazy, so the IndexItems are built when the ItemsControl enumerates the
                // sequence.
                ItemsControl.ItemsSource = Questions.Select((x, i) =>
                {
                    // Index 0 becomes the label 【1】.
                    var result = new IndexItem("【" + (i + 1) + "】", i);

                    // Statements without answers are dropped before numbering, so slot numbers
                    // count only the kept statements and can differ from the statements'
                    // positions.
                    result.StatementItems = x.MainStatements.Where(y => y.Answers != null && y.Answers.Count > 0).Select(
                        (y, j) =>
                        {
                            var ret = new StatementItem((j + 1).ToString(), j, result);
                            ret.Border = Brushes.Black;

                            // Only the first answer decides the answered colour.
                            if (y.Answers.First().Response.IsAnswered)
                            {
                                // FindResource throws if the brush is not defined in scope.
                                ret.Background = (Brush) FindResource("IsAnsweredBrush");
                            }

                            if (y.MainStatementUserResponse.Marked)
                            {
                                ret.Border = (Brush) FindResource("AccentBrush");
                                ret.MarkVisibility = Visibility.Visible;
                                ret.BorderThickness = 2;
                                ret.BorderMargin = new Thickness(5, 0, 5, 0);
                            }

                            return ret;
                        }).ToList();

                    return result;
                });
            }
        }

        /// <summary>
        /// Builds the number digit by digit from the right, prepending. A 万/億/兆/京 marker goes at
        /// the start of each non-zero 4-digit group, and a 1 in a tens/hundreds/thousands place is
        /// written as the place character alone. E.g. 1234 builds 四, 三十四, 二百三十四, then 千二百三十四; 10000
        /// gives 一万. Negative input skips the loop and returns an empty string.
        /// </summary>
        private string ToKansuji(long number)
        {
            if (number == 0L) return "〇";

            string[] shiArray = {"", "十", "百", "千"};
            string[] manArray = {"", "万", "億", "兆", "京"};
            string[] suujiArray = {"", "一", "二", "三", "四", "五", "六", "七", "八", "九"};
            var result = "";
            for (var i = 0; number > 0; i++, number /= 10)
            {
                var shiIndex = i % 4;
                var digit = (int) (number % 10);
                if (shiIndex == 0 && number % 10000 > 0)
                    result = manArray[i / 4] + result;
                if (shiIndex != 0 && digit == 1)
                    result = shiArray[shiIndex] + result;
                else if (digit != 0)
                    result = suujiArray[digit] + shiArray[shiIndex] + result;
            }

            return result;
        }

        /// <summary>
        /// A slot button raises ClickIndex with its StatementItem as the original source.
        /// </summary>
        private void StatementButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is the slot's StatementItem; a sender that is not a
            // FrameworkElement would make the cast throw.
            RaiseEvent(new RoutedEventArgs(ClickIndexEvent, ((FrameworkElement) sender).DataContext));
        }

        private void BackButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Collapsing fires IsVisibleChanged, which rebuilds the list.
            Visibility = Visibility.Collapsed;
        }
    }
}
