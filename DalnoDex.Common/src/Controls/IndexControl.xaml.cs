/*
 * Builds the question index for an exam from the shared IExaminationLogic and lets hosts react
 * when an index button is clicked. Assigning Logic subscribes the control to the logic's
 * PropertyChanged. Update then rebuilds the ItemsControl's source and the legend labels whenever
 * the control loads, its visibility changes, or the current question, current statement index or
 * question list changes. The exam's MarkMode decides the layout: one group per question in
 * CustomOnly and ActiveOnly, or one flat group of every answerable statement otherwise.
 */
using DalnoDex.Common.Models;
using DalnoDex.Core.Domains.Logic;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Utils;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DalnoDex.Common.Controls
{
    /// <summary>
    /// IndexControl.xaml の相互作用ロジック
    /// </summary>
    public partial class IndexControl : UserControl
    {
        /// <summary>
        /// Tunnel routing sends the event from the root of the tree down to this control, so
        /// handlers on ancestors run before any on the control itself; the clicked item's
        /// DataContext becomes the event's source.
        /// </summary>
        public static RoutedEvent ClickIndexEvent = EventManager.RegisterRoutedEvent("ClickIndex", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(IndexControl));
        public event RoutedEventHandler ClickIndex
        {
            add { base.AddHandler(ClickIndexEvent, value); }
            remove { base.RemoveHandler(ClickIndexEvent, value); }
        }
        /// <summary>
        /// Setting this property runs OnPropertyChanged, which subscribes to the new logic's
        /// PropertyChanged through AttachLogic.
        /// </summary>
        public IExaminationLogic Logic
        {
            get { return (IExaminationLogic)GetValue(LogicProperty); }
            set { SetValue(LogicProperty, value); }
        }
        public string BackButtonText { get; set; }
        public static readonly DependencyProperty LogicProperty =
            DependencyProperty.Register("Logic", typeof(IExaminationLogic), typeof(IndexControl), new PropertyMetadata(null, OnPropertyChanged));

        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IndexControl)d).AttachLogic();
        }

        public IndexControl()
        {
            InitializeComponent();
            // Default legend labels are set before Update so that a valid MarkUsageSetting can
            // replace them.
            Loaded += (sender, args) =>
            {
                this.NormalButtonText.Text = "未解答";
                this.AnsweredButtonText.Text = "解答ずみ";
                this.CurrentButtonText.Text = "解答中";
                this.MarkedButtonText.Text = "チェックしたもの";
                Update();
            };
            // Rebuilding on visibility change makes the index show current progress each time it
            // is shown again.
            IsVisibleChanged += (sender, args) =>
            {
                Update();
            };
        }

        private void AttachLogic()
        {
            // A null Logic subscribes nothing, and Update then leaves the list unchanged.
            if (Logic != null)
            {
                Logic.PropertyChanged += LogicOnPropertyChanged;
            }
        }
        private void Update()
        {
            if (Logic?.Setting?.Display?.MarkUsageSetting != null)
            {
                if (!string.IsNullOrEmpty(Logic.Setting.Display.MarkUsageSetting))
                {
                    // The setting must split into exactly five parts, and the first is skipped:
                    // "a|b|c|d|e" gives Normal "b", Answered "c", Marked "d", Current "e". Any
                    // other count keeps the existing labels.
                    var texts = Logic.Setting.Display.MarkUsageSetting.Split('|');
                    if (texts.Length == 5)
                    {
                        this.NormalButtonText.Text = texts[1];
                        this.AnsweredButtonText.Text = texts[2];
                        this.MarkedButtonText.Text = texts[3];
                        this.CurrentButtonText.Text = texts[4];
                    }
                }
            }

            // Without questions, only the legend labels are refreshed.
            if (Logic?.Questions == null)
                return;
            if (Logic.Setting.Exam.MarkMode == MarkMode.CustomOnly)
            {
                // CustomOnly builds one IndexItem per question, keyed by its position i, and
                // colours both answered and current statements.
                ItemsControl.ItemsSource = Logic.Questions.Select((x, i) =>
                {
                    var data = new IndexItem("", i);
                    // Only statements with at least one answer are listed, and j counts within
                    // that filtered list. The first answer's response alone decides the answered
                    // colour.
                    data.StatementItems = x.MainStatements.Where(y => y.Answers != null && y.Answers.Count > 0)
                        .Select<MainStatement, StatementItem>((y, j) =>
                        {
                            var item = new MainStatementItem(StatementHeaderUtil.CreateIndexString(Logic, x, y), j, data, x, y)
                            {
                                ButtonWidth = Logic?.Setting?.Display?.IndexButtonWidth ?? 71.5f
                            };
                            if (y.Answers.First().Response.IsAnswered)
                            {
                                item.Background = (Brush)FindResource("IsAnsweredBrush");
                            }
                            if (x == Logic.CurrentQuestion)
                            {
                                item.OuterBackground = (Brush)FindResource("CurrentBrush");
                            }
                            return item;
                        }).ToList();
                    return data;
                });
            }
            else if (Logic.Setting.Exam.MarkMode == MarkMode.ActiveOnly)
            {
                // ActiveOnly marks only the current question and never the answered state, so the
                // normal and answered legend entries are hidden.
                ItemsControl.ItemsSource = Logic.Questions.Select((x, i) =>
                {
                    var data = new IndexItem("", i);
                    var statementItems = x.MainStatements.Where(y => y.Answers != null && y.Answers.Count > 0)
                        .Select<MainStatement, StatementItem>((y, j) =>
                        {
                            var item = new MainStatementItem(StatementHeaderUtil.CreateIndexString(Logic, x, y), j, data, x, y)
                            {
                                ButtonWidth = Logic?.Setting?.Display?.IndexButtonWidth ?? 71.5f
                            };
                            if (x == Logic.CurrentQuestion)
                            {
                                item.OuterBackground = (Brush)FindResource("CurrentBrush");
                            }
                            return item;
                        });
                    // These run as the ItemsControl enumerates the deferred projection, once per
                    // question.
                    NormalButtonBody.Visibility = Visibility.Collapsed;
                    NormalButtonText.Visibility = Visibility.Collapsed;
                    AnsweredButtonBody.Visibility = Visibility.Collapsed;
                    AnsweredButtonText.Visibility = Visibility.Collapsed;
                    // For such a question only its first answerable statement gets a button; First
                    // requires at least one to exist.
                    if (CommonTypeUtil.IsAbsolute(x.UseCommon))
                    {
                        data.StatementItems.Add(statementItems.First());
                    }
                    else
                    {
                        data.StatementItems = statementItems.ToList();
                    }
                    return data;
                });
            }
            else
            {
                // Other modes put every question's statements into a single group at index 0
                // rather than one group per question.
                var all = new IndexItem("", 0);
                foreach (var question in Logic.Questions)
                {
                    var list = question.MainStatements.Where(y => y.Answers != null && y.Answers.Count > 0)
                        .Select((y, j) =>
                        {
                            // j restarts at 0 for each question, while every item points to the
                            // same shared group.
                            var item = new MainStatementItem(StatementHeaderUtil.CreateIndexString(Logic, question, y), j, all, question, y)
                            {
                                ButtonWidth = Logic?.Setting?.Display?.IndexButtonWidth ?? 71.5f
                            };
                            if (y.Answers.First().Response.IsAnswered)
                            {
                                item.Background = (Brush)FindResource("IsAnsweredBrush");
                            }
                            if (question == Logic.CurrentQuestion)
                            {
                                item.OuterBackground = (Brush)FindResource("CurrentBrush");
                            }
                            return item;
                        }).ToList();
                    all.StatementItems.AddRange(list);
                }
                // The ItemsControl still receives a sequence, here with the single group.
                ItemsControl.ItemsSource = new[] { all };
            }
        }

        /// <summary>
        /// Tells the hosts which index item was clicked; the item is the event's source. The
        /// button's command (the exam view model's IndexCommand) moves to it.
        /// </summary>
        private void IndexButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(ClickIndexEvent, ((Button)sender).DataContext));
        }

        private void LogicOnPropertyChanged(
            object o, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only these three property names cause a rebuild; other changes are ignored.
            if (new[] { nameof(IExaminationLogic.CurrentQuestion), nameof(IExaminationLogic.CurrentMainStatementIndex), nameof(IExaminationLogic.Questions) }.Contains(propertyChangedEventArgs.PropertyName))
            {
                // Invoke runs Update on the control's UI thread and blocks the caller until it
                // finishes, because Update touches UI elements.
                this.Dispatcher.Invoke(Update);
            } 
        }

    }
}
