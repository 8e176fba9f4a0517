/*
 * Builds one exam page in a vertical layout. It turns a Question and an exam logic object into
 * statement panels laid out right to left in MainStatementGrid, each with answer fields
 * (handwriting images, numeric boxes or vertical text boxes) bound to that answer's response.
 * Setting Logic or Source re-renders the page. _Render fills four parallel lists that
 * CurrentFocusIndex indexes, and UpdateFocus uses them to focus the field, highlight its labels,
 * load its ink into TabletBox and scroll it into view. TabletBox's Confirm, Next and Back events
 * feed back into the logic object, and Confirm stores the drawn ink as a Base64 PNG in the focused
 * answer's response. Rendering is an awaited chain of dispatcher steps that ends by raising
 * Completed and clearing IsBusy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DalnoDex.Common.Behaviors;
using DalnoDex.Common.Utils;
using DalnoDex.Common.VerticalTypeset.Utils;
using DalnoDex.Core.Domains.Logic;
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.UserResponse;
using DalnoDex.Core.Utils;
using FontAwesome.WPF;
using CheckBox = System.Windows.Controls.CheckBox;
using Image = System.Windows.Controls.Image;
using Label = System.Windows.Controls.Label;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;

namespace DalnoDex.Common.VerticalTypeset.Controls
{
    public partial class VerticalPageControl : UserControl
    {
        /// <summary>
        /// Answers in the order their fields were created. Index i is the answer whose field is
        /// _verticalTextBoxList[i] and whose number label is _answerLabelList[i], so Confirm writes
        /// ink into _answers[CurrentFocusIndex].
        /// </summary>
        private List<InputAnswer> _answers;

        /// <summary>
        /// Statementと紐づくラベルのリスト
        /// </summary>
        private List<Label> _labelList;

        /// <summary>
        /// 垂直テキストボックスのリスト
        /// </summary>
        private List<FrameworkElement> _verticalTextBoxList;

        /// <summary>
        /// 入力方式
        /// </summary>
        private InputMethodType _inputMethodType;

        /// <summary>
        /// Set to false at the start of each render and to true by CreateAnswersBox when any answer
        /// on the page uses Ime "t". _Render reads it afterwards to show and enable TabletBox, or
        /// to hide it.
        /// </summary>
        private bool hasTableAnswer;

        /// <summary>
        /// Answerと紐づくラベルのリスト
        /// </summary>
        private List<Label> _answerLabelList;

        /// <summary>
        /// 処理完了時のイベント
        /// </summary>
        public static RoutedEvent CompletedEvent = EventManager.RegisterRoutedEvent("Completed",
            RoutingStrategy.Tunnel, typeof (RoutedEventHandler), typeof (VerticalPageControl));

        /// <summary>
        /// Registered with tunnel routing like CompletedEvent; the Answer event below adds and
        /// removes handlers for it.
        /// </summary>
        public static RoutedEvent AnswerEvent = EventManager.RegisterRoutedEvent("Answer", RoutingStrategy.Tunnel,
            typeof (RoutedEventHandler), typeof (VerticalPageControl));

        /// <summary>
        /// 試験実行オブジェクト
        /// </summary>
        public static readonly DependencyProperty LogicProperty =
            DependencyProperty.Register("Logic", typeof (IExaminationLogic), typeof (VerticalPageControl),
                new PropertyMetadata(null, OnSourceChanged));

        /// <summary>
        /// 現在画面のフォーカスを持っているMainStatementのIndex(CurrentのIndexと異なるものもある)
        /// </summary>
        public static readonly DependencyProperty CurrentFocusIndexProperty =
            DependencyProperty.Register("CurrentFocusIndex", typeof (int),
                typeof (VerticalPageControl),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnFocusIndexChanged));

        /// <summary>
        /// Questionを取得/設定する
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof (Question), typeof (VerticalPageControl),
                new PropertyMetadata(null, OnSourceChanged));

        /// <summary>
        /// ビジー状態を取得/設定する
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof (bool), typeof (VerticalPageControl),
                new PropertyMetadata());

        /// <summary>
        /// 主利き手を取得/設定する 
        /// </summary>
        public static readonly DependencyProperty DominantHandTypeProperty =
            DependencyProperty.Register("DominantHandType", typeof (DominantHandType), typeof (VerticalPageControl),
                new PropertyMetadata(DominantHandType.Righty, PropertyChangedCallback));

        /// <summary>
        /// ビジー状態を取得/設定する
        /// </summary>
        public bool IsBusy
        {
            get { return (bool) GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        /// <summary>
        /// 主利き手を取得/設定する
        /// </summary>
        public DominantHandType DominantHandType
        {
            get { return (DominantHandType) GetValue(DominantHandTypeProperty); }
            set { SetValue(DominantHandTypeProperty, value); }
        }

        /// <summary>
        /// Only logs the new hand. The value reaches TabletBox when UpdateFocus or the end of
        /// _Render copies DominantHandType onto it.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var control = (VerticalPageControl) dependencyObject;
            Logger.Info("DominantHandType=" + control.DominantHandType.ToString());
        }

        /// <summary>
        /// ユーザーコントロールを初期化する
        /// </summary>
        public VerticalPageControl()
        {
            InitializeComponent();

            // These three TabletBox events drive the page: Confirm stores ink for the focused
            // answer, while Next and Back forward to the logic object's main-statement navigation.
            TabletBox.Confirm += OnTabletBoxOnConfirm;
            TabletBox.Next += OnTabletBoxOnNext;
            TabletBox.Back += OnTabletBoxOnBack;

            // Handlers are removed on Unloaded so TabletBox no longer calls into this control once
            // it has left the visual tree.
            Unloaded += (sender, args) =>
            {
                Logger.Info("Unloaded, Remove Events");

                TabletBox.Confirm -= OnTabletBoxOnConfirm;
                TabletBox.Next -= OnTabletBoxOnNext;
                TabletBox.Back -= OnTabletBoxOnBack;
            };
        }

        private void OnTabletBoxOnBack(object sender, RoutedEventArgs args)
        {
            // Passes true for this user-driven move, while the move queued after Confirm passes
            // false.
            Logic.MoveBackMainStatement(true);
        }

        private void OnTabletBoxOnNext(object sender, RoutedEventArgs args)
        {
            Logic.MoveNextMainStatement(true);
        }

        private void OnTabletBoxOnConfirm(object sender, RoutedEventArgs args)
        {
            // Ink is read back from whichever answer field has focus; a focused field that is
            // not a tablet Image is left as it is.
            var image = _verticalTextBoxList[CurrentFocusIndex] as Image;
            if (image == null)
            {
                return;
            }

            // Logic is paused here, and both branches below end with ReStart, so every path past
            // the Image check pairs Pause with ReStart.
            Logic.Pause();
            var bmp = TabletBox.GetBitmap();
            // The focused Image shows the new bitmap at once; the stored response is updated below
            // from the same bitmap.
            image.Source = bmp;

            // Converting to Pbgra32 makes every pixel four bytes in blue, green, red, alpha order,
            // which the scan below relies on.
            var fcb = new FormatConvertedBitmap(bmp, PixelFormats.Pbgra32, null, 0);
            byte[] pixels = new byte[bmp.PixelWidth * bmp.PixelHeight * 4];
            // Stride is the byte length of one row, rounded up to whole bytes. At 32 bits per
            // pixel, a 100-pixel-wide bitmap gives (100 * 32 + 7) / 8 = 400, the same as
            // PixelWidth * 4 used to size the buffer.
            int stride = (bmp.PixelWidth * fcb.Format.BitsPerPixel + 7) / 8;
            fcb.CopyPixels(pixels, stride, 0);

            // A pixel counts as ink when its blue, green or red byte is below 255. The alpha byte
            // at j + 3 is never checked, so only a bitmap whose every pixel is 255 in all three
            // colour bytes is treated as empty.
            bool isEmptyInk = true;
            for (int j = 0; j < pixels.Length; j += 4)
            {
                if (pixels[j] < 255 || pixels[j + 1] < 255 || pixels[j + 2] < 255)
                {
                    isEmptyInk = false;
                    break;
                }
            }

            // An empty drawing sets the response to null instead of saving a blank image; both
            // branches then advance the same way.
            if (isEmptyInk)
            {
                ((InputUserResponse) _answers[CurrentFocusIndex].Response).Value = null;
                // DoEvents lets pending UI work run before the move is queued. The move is queued
                // at Background priority, so Logic.ReStart on the following line runs first and
                // the move runs once the dispatcher reaches idle work.
                WpfUtil.DoEvents();
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    Logic.MoveNextMainStatement(false);
                }));
                Logic.ReStart();
            }
            else
            {
                // The ink is saved as a single-frame PNG and stored Base64-encoded.
                // CreateAnswersBox decodes this same format to redraw the ink when the page is
                // rendered again.
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bmp));

                using (var ms = new MemoryStream())
                {
                    encoder.Save(ms);
                    ((InputUserResponse) _answers[CurrentFocusIndex].Response).Value = Convert.ToBase64String(ms.ToArray());

                    WpfUtil.DoEvents();
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        Logic.MoveNextMainStatement(false);
                    }));
                    Logic.ReStart();
                }
            }
        }

        /// <summary>
        /// 試験実行オブジェクトを取得/設定する
        /// </summary>
        public IExaminationLogic Logic
        {
            // Changing Logic re-renders the page just as changing Source does, since both
            // properties register OnSourceChanged.
            get { return (IExaminationLogic) GetValue(LogicProperty); }
            set { SetValue(LogicProperty, value); }
        }

        /// <summary>
        /// 現在画面のフォーカスを持っているMainStatementのIndex(CurrentのIndexと異なるものもある)
        /// </summary>
        public int CurrentFocusIndex
        {
            // The property binds two-way by default, so focus moves made by this control flow back
            // to a bound source. Every change to a new value runs UpdateFocus through
            // OnFocusIndexChanged.
            get { return (int) GetValue(CurrentFocusIndexProperty); }
            set { SetValue(CurrentFocusIndexProperty, value); }
        }

        /// <summary>
        /// Questionを取得/設定する
        /// </summary>
        public Question Source
        {
            get { return (Question) GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private void UpdateFocus()
        {
            // Returns when no fields exist yet or there is no question, for example when
            // CurrentFocusIndex changes before a render has filled the list.
            if (_verticalTextBoxList == null || _verticalTextBoxList.Count < 1 || Source == null)
            {
                return; // 解答欄がない
            }

            // An index past the last field is ignored rather than clamped, so the previously
            // focused field keeps its focus and highlight.
            if (CurrentFocusIndex >= _verticalTextBoxList.Count)
            {
                return;
            }

            // _verticalTextBoxList, _answerLabelList and _answers are all indexed by
            // CurrentFocusIndex, so the code relies on them having matching entries at each index.
            // _labelList gains one entry per main statement, even one without answers, so its
            // label is reached through the Tag of the focused answer label.
            var box = _verticalTextBoxList[CurrentFocusIndex];
            // A tablet field is an Image inside a Button that has Focusable set to true, so focus
            // goes to that Button. Text fields take focus themselves.
            if (box.Focusable)
            {
                box.Focus();
            }
            else
            {
                ((UIElement) box.Parent).Focus();
            }

            // Every statement label is cleared first, so only the one tied to the focused answer
            // label through its Tag keeps the CurrentBrush background.
            foreach (var label in _labelList)
            {
                label.Background = Brushes.Transparent;
            }
            ((Label) _answerLabelList[CurrentFocusIndex].Tag).Background = (Brush) FindResource("CurrentBrush");

            // The answer labels follow the same clear-then-set pattern and mark only the label at
            // CurrentFocusIndex.
            foreach (var label in _answerLabelList)
            {
                label.Background = Brushes.Transparent;
            }
            _answerLabelList[CurrentFocusIndex].Background = (Brush) FindResource("CurrentBrush");

            // For a tablet field, TabletBox is loaded with the field's confirmed ink, or cleared
            // when there is none, so the pad shows the focused answer's drawing. A clone is passed
            // so the pad gets its own copy, and the cast expects the RenderTargetBitmap that
            // CreateAnswersBox draws into.
            if (box is Image)
            {
                TabletBox.DominantHandType = DominantHandType;
                if (((Image) box).Source != null)
                {
                    TabletBox.SetBitmap((RenderTargetBitmap) ((Image) box).Source.Clone());
                }
                else
                {
                    TabletBox.Clear();
                }
                TabletBox.IsTabletInitialized = true;
            }

            // 表示を調整する
            Dispatcher.BeginInvoke((Action)(() =>
            {
                // Runs at Background priority so layout has produced ActualWidth values. The box's
                // distance from the grid's right edge, minus half the spare viewer space, becomes
                // the vertical offset. Example: grid width 1000 with the box at X 700 gives 300;
                // viewer height 400 and box width 50 subtract (400 - 50) / 2 = 175, giving 125.
                var point = box.TranslatePoint(new Point(0, 0), MainStatementGrid);
                var boxTop = MainStatementGrid.ActualWidth - point.X;
                boxTop = boxTop - ((MainStatementScrollViewer.ActualHeight - box.ActualWidth)/2);
                MainStatementScrollViewer.ScrollToVerticalOffset(boxTop);
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// 処理が完了した時に発生するイベント
        /// </summary>
        public event RoutedEventHandler Completed
        {
            // Handlers attach to the routed CompletedEvent, which _Render raises near the end of
            // each render that gets past the null-question check.
            add { AddHandler(CompletedEvent, value); }
            remove { RemoveHandler(CompletedEvent, value); }
        }

        /// <summary>
        /// Answer入力欄への入力があった時に発生するイベント。
        /// </summary>
        public event RoutedEventHandler Answer
        {
            add { AddHandler(AnswerEvent, value); }
            remove { RemoveHandler(AnswerEvent, value); }
        }

        private static void OnLogicChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// フォーカスの場所が変わった時の処理
        /// このメソッドはstatic専用です
        /// </summary>
        private static void OnFocusIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((VerticalPageControl) d).UpdateFocus();
        }

        /// <summary>
        /// データの更新
        /// </summary>
        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((VerticalPageControl) d).Render();
        }

        /// <summary>
        /// もんだいを描画する
        /// </summary>
        private void Render()
        {
            // Changes to Logic and Source both land here, so a render needs both to be set;
            // whichever is assigned last triggers the build.
            if (Logic == null || Source == null)
            {
                return;
            }

            // IsBusy is raised and DoEvents pumps the dispatcher so the busy state can be drawn
            // before the build. _Render is async void, so Render returns at its first await, and
            // IsBusy is cleared only at the end of _Render.
            IsBusy = true;
            WpfUtil.DoEvents();
            _Render();
        }

        private async void _Render()
        {
            bool hasNeedAdjustmentCommonStackWidth = false;

            // 入力方式
            var userService = Logic.UserService as Services.BralaRelUserService;
            // The input method setting is read only when the user service is that concrete type;
            // otherwise _inputMethodType keeps its previous value.
            if (userService != null)
            {
                _inputMethodType = userService.LoadBralaRelUserSetting().InputMethodType;
            }

            // 各Stackの初期化
            CommonStack.Children.Clear();
            MainStatementGrid.Children.Clear();

            var stopwatch = new Stopwatch();
            stopwatch.Start();

            // All four lists and hasTableAnswer are replaced before any field is built, so indices
            // from the previous question never mix with new ones. CreateAnswersBox then appends to
            // the lists in field order.
            _verticalTextBoxList = new List<FrameworkElement>();
            _answers = new List<InputAnswer>();
            _labelList = new List<Label>();
            _answerLabelList = new List<Label>(); // 解答欄ラベル
            this.hasTableAnswer = false; // 状態リセット

            // 描画完了までUIを触らせない
            IsEnabled = false;

            // Both scroll viewers go back to their start so a new question does not open at the
            // old scroll position.
            CommonScrollViewer.ScrollToHome();
            MainStatementScrollViewer.ScrollToHome();

            var question = Source;
            // With no question, the top row, splitter and left column collapse to zero and
            // TabletBox is hidden and disabled. _Render returns here before Completed is raised.
            if (question == null)
            {
                TopRow.Height = new GridLength(0);
                SplitterRow.Height = new GridLength(0);

                SplitterColumn.Width = new GridLength(0);
                LeftColumn.Width = new GridLength(0);
                RightColumn.Width = new GridLength(150, GridUnitType.Star); // ダミー

                TabletBox.Visibility = Visibility.Hidden;
                TabletBox.Enabled = false;

                Logger.Info("[PageControl] question=null");
                return;
            }

            // コンテキスト情報
            if (question.UseContext == UseContextType.Context)
            {
                this.SplitterColumn.Width = new GridLength(0);
            }
            else if (question.UseContext == UseContextType.Statement)
            {
                this.SplitterColumn.Width = default(GridLength);
            }
            Grid.SetColumn(this.CommonScrollViewer, 2);
            this.SplitterColumn.Width = default(GridLength); // auto

            this.LeftColumn.Width = new GridLength(1, GridUnitType.Star);

            // 問題文
            if (question.CommonStatements != null)
            {
                // Common statements are built with isCommon set to true, which sets CharacterMax
                // to 26 on their text blocks. The flag set here later triggers the RightColumn
                // width adjustment.
                var box = CreateOptionBox(question.CommonStatements, true);
                hasNeedAdjustmentCommonStackWidth = true;
                CommonStack.Children.Add(box);
            }

            // ここに入れた全てのAnswerは共通の解答欄のグループ
            var rowIndex = 1;
            var commonAnswersStackPanel = new StackPanel();
            commonAnswersStackPanel.Orientation = Orientation.Horizontal;
            commonAnswersStackPanel.HorizontalAlignment = HorizontalAlignment.Right;
            commonAnswersStackPanel.Margin = new Thickness(20, 20, 20, 20);

            var statementStackPanel = new StackPanel();
            statementStackPanel.Orientation = Orientation.Horizontal;
            statementStackPanel.HorizontalAlignment = HorizontalAlignment.Right;
            statementStackPanel.Margin = new Thickness(20, 20, 20, 20);

            // Columns are rebuilt on each render. Column 0 is a star-sized filler and column 1
            // holds the last statement, and each further statement adds a 10-pixel gap column and
            // an auto column after it. Example: 3 main statements give 2 + 2 * 2 = 6 columns.
            MainStatementGrid.ColumnDefinitions.Clear();
            // 右端の解答欄の分
            MainStatementGrid.ColumnDefinitions.Add(new ColumnDefinition());

            // 解答欄の分
            var labelColumnDefinition = new ColumnDefinition();
            labelColumnDefinition.Width = new GridLength(1, GridUnitType.Auto);
            MainStatementGrid.ColumnDefinitions.Add(labelColumnDefinition);

            // 縦書き文章と解答欄の分(解答欄はこれで枯渇する)
            for (var i = 0; i < question.MainStatements.Count - 1; i++)
            {
                // 間を開ける
                var columnDefinition = new ColumnDefinition();
                columnDefinition.Width = new GridLength(10);
                MainStatementGrid.ColumnDefinitions.Add(columnDefinition);

                columnDefinition = new ColumnDefinition();
                columnDefinition.Width = new GridLength(1, GridUnitType.Auto);
                MainStatementGrid.ColumnDefinitions.Add(columnDefinition);
            }

            // When the logic reports a next question, row 2 of the filler column gets a button
            // that calls Logic.Next and sets CurrentFocusIndex to 0. Otherwise row 2 shows the
            // closing message. Setting 0 when the index already is 0 does not run
            // OnFocusIndexChanged, since the callback fires only on a changed value.
            if (Logic.IsNextable)
            {
                // 「つぎのもんだいへ」ボタンの構築 → 押下時に次の画面へ
                var nextStackPanel = new StackPanel();
                nextStackPanel.Orientation = Orientation.Horizontal;

                var nextFaw = new ImageAwesome(); // 左向きのアイコン
                nextFaw.Icon = FontAwesomeIcon.CaretLeft;
                nextFaw.Height = 18;
                nextFaw.VerticalAlignment = VerticalAlignment.Center;
                nextFaw.Margin = new Thickness(0, 0, 5, 0);

                var nextButtonLabel = new VerticalTextBlock();
                nextButtonLabel.FontSize = 18.0;
                nextButtonLabel.Text = "つぎのもんだいへ";
                nextButtonLabel.Foreground = Brushes.Black;
                nextButtonLabel.VerticalAlignment = VerticalAlignment.Center;

                nextStackPanel.Children.Add(nextFaw);
                nextStackPanel.Children.Add(nextButtonLabel);

                var nextButton = new Button();
                nextButton.Background = Brushes.White;
                nextButton.Content = nextStackPanel;
                nextButton.Width = 100;
                nextButton.VerticalAlignment = VerticalAlignment.Top;
                nextButton.HorizontalAlignment = HorizontalAlignment.Right;
                nextButton.Click += (sender, args) =>
                {
                    Logic.Next();
                    CurrentFocusIndex = 0;
                };
                Grid.SetRow(nextButton, 2);
                MainStatementGrid.Children.Add(nextButton);
            }
            else
            {
                // もんだい終了
                var lastQuestionLabel = new VerticalTextBlock();
                lastQuestionLabel.Text = "これでもんだいはおわりです";
                lastQuestionLabel.FontSize = 18.0;
                lastQuestionLabel.Foreground = Brushes.Black;
                lastQuestionLabel.VerticalAlignment = VerticalAlignment.Center;
                lastQuestionLabel.Margin = new Thickness(40, -100, 40, 0);
                Grid.SetRow(lastQuestionLabel, 2);
                MainStatementGrid.Children.Add(lastQuestionLabel);
            }

            // MainStatementとAnswerの構築
            for (var i = 0; i < question.MainStatements.Count; i++)
            {
                var mainStatement = question.MainStatements.ElementAt(i);
                // Statements fill the odd columns from right to left. With 6 columns, i = 0 goes
                // to column 5, i = 1 to column 3 and i = 2 to column 1, so the first statement is
                // rightmost.
                var columnIndex = MainStatementGrid.ColumnDefinitions.Count - 1 - (i*2);
                // statementIndex is 1-based. It is shown on the labels, and statementIndex - 1
                // indexes _labelList and the answer fields.
                var statementIndex = i + 1;

                var stackPanel = new StackPanel();
                stackPanel.Orientation = Orientation.Horizontal;
                stackPanel.HorizontalAlignment = HorizontalAlignment.Right;
                stackPanel.Margin = new Thickness(0, 0, 0, 20);

                var vwrapPanel = new StackPanel();
                vwrapPanel.HorizontalAlignment = HorizontalAlignment.Right;
                vwrapPanel.Orientation = Orientation.Vertical;

                // もんだい番号
                var indexLabel = new Label();
                indexLabel.Content = statementIndex.ToString();
                indexLabel.FontFamily = new FontFamily("MS Mincho");
                indexLabel.FontSize = 20;
                indexLabel.Width = 50;
                indexLabel.Height = 30;
                indexLabel.HorizontalContentAlignment = HorizontalAlignment.Center;
                indexLabel.HorizontalAlignment = HorizontalAlignment.Right;
                indexLabel.Margin = new Thickness(0, 0, 0, 10);

                // ステートメントに紐づくラベルのリストに追加
                _labelList.Add(indexLabel);

                // A statement with no answers still adds its label to _labelList, which keeps
                // _labelList[statementIndex - 1] aligned with its statement; the label is only
                // hidden.
                if (mainStatement.Answers.Count == 0)
                {
                    // 解答なしはラベル非表示
                    indexLabel.Visibility = Visibility.Hidden;
                }

                vwrapPanel.Children.Add(indexLabel);

                // Statement
                var box = CreateOptionBox(mainStatement.Statements);
                vwrapPanel.Children.Add(box);
                box.HorizontalAlignment = HorizontalAlignment.Right;
                box.Margin = new Thickness(0, 0, 5, 0);

                // The number label and statement text share one vertical panel in the statement's
                // column, in row 0 since no row is set.
                Grid.SetColumn(vwrapPanel, columnIndex);
                MainStatementGrid.Children.Add(vwrapPanel);

                // Sub Statement
                if (mainStatement.SubStatements != null && mainStatement.SubStatements.Count > 0)
                {
                    stackPanel.Children.Add(CreateOptionBox(mainStatement.SubStatements));
                }

                // Answer
                if (mainStatement.Answers != null)
                {
                    // With rowIndex at 1, each statement's answers go into row 2 of that
                    // statement's own column.
                    if (rowIndex == 1)
                    {
                        // 共通解答欄は横に並べるだけ
                        var answersPanel = CreateAnswersBox(mainStatement, statementIndex);
                        answersPanel.HorizontalAlignment = HorizontalAlignment.Right;
                        Grid.SetColumn(answersPanel, columnIndex);
                        Grid.SetRow(answersPanel, 2);
                        MainStatementGrid.Children.Add(answersPanel);

                        // Clicking the statement panel moves focus to this statement's field.
                        // statementIndex - 1 indexes _verticalTextBoxList and matches this
                        // statement's field when each earlier statement contributed exactly one
                        // field; the Count check keeps the index inside the list.
                        vwrapPanel.MouseDown += (sender, args) =>
                        {
                            // 背景部分をクリックした時は解答欄ダイアログにフォーカスを当てる
                            if (_verticalTextBoxList.Count> statementIndex - 1)
                            {
                                CurrentFocusIndex = statementIndex - 1;
                            }
                        };
                        // Focus entering any field in the panel sets the index the same way, and
                        // the CurrentFocusIndex callback then runs UpdateFocus for highlight,
                        // tablet loading and scrolling.
                        answersPanel.GotFocus += (sender, args) =>
                        {
                            CurrentFocusIndex = statementIndex - 1;
                        };
                        answersPanel.LostFocus += (sender, args) =>
                        {
                        };
                    }
                    else
                    {
                        // 通常解答 Statementと同じ列に並べて描画
                        stackPanel.Children.Add(CreateAnswersBox(mainStatement, statementIndex));
                    }
                }
            }

            if (rowIndex == 1)
            {
                // 「解答欄」ラベル
                var commonLabel = new VerticalTextBlock{Text = "解答欄", EmSize = 20, Margin = new Thickness(20, 0, 0, 0)};
                statementStackPanel.Children.Add(commonLabel);
            }

            // Each step below is awaited, so they run in order after pending UI work: enabling the
            // page and focusing the field at CurrentFocusIndex, then TabletBox setup, then the
            // width adjustment, then Completed.
            WpfUtil.DoEvents();
            await Dispatcher.BeginInvoke((Action)(() =>
            {
                // ユーザーが訂正できるように表示完了後はUIを触らせる
                IsEnabled = true;

                UpdateFocus(); // 最初の解答欄にフォーカスを当てる
            }));

            WpfUtil.DoEvents();
            await Dispatcher.BeginInvoke((Action)(() =>
            {
                Logger.Info(string.Format("hasTableAnswer={0}", hasTableAnswer));
                // TabletBox is shown only when some answer on this page was built as a tablet
                // field. The earlier UpdateFocus sets IsTabletInitialized after loading a tablet
                // field's ink, so this Clear runs only when that did not happen.
                TabletBox.DominantHandType = DominantHandType;

                // タブレットを使う入力方式
                if (hasTableAnswer)
                {
                    TabletBox.Visibility = Visibility.Visible;
                    TabletBox.Enabled = true;

                    if (!TabletBox.IsTabletInitialized)
                    {
                        TabletBox.Clear();
                        TabletBox.IsTabletInitialized = true;
                    }
                }
                else
                {
                    TabletBox.Visibility = Visibility.Hidden;
                    TabletBox.Enabled = false;
                    TabletBox.ClearKeyboard();
                }
            }), DispatcherPriority.Background);


            WpfUtil.DoEvents();
            if (hasNeedAdjustmentCommonStackWidth)
            {
                await Dispatcher.BeginInvoke((Action)(() =>
                {
                    Logger.Info("Adjustment CommonStatementWidth");
                    // The common statement column is sized to the built panel's width plus 10,
                    // with 150 as a floor: a panel 120 wide gives 130, raised to 150, while a
                    // 300-wide panel gives 310. Children[0] is the panel added earlier, the only
                    // case in which the flag is set.
                    var width = ((StackPanel) CommonStack.Children[0]).ActualWidth + 10;
                    var minWidth = 150;
                    if (width < minWidth )
                    {
                        width = minWidth;
                    }
                    RightColumn.Width = new GridLength(width);
                }));
                WpfUtil.DoEvents();
            }

            await Dispatcher.BeginInvoke((Action)(() =>
            {
                // Completed is raised with this control as the source, using the tunnel strategy
                // it was registered with, once the page is built and sized.
                Logger.Info("Raise CompletedEvent");
                var routedEventArgs = new RoutedEventArgs(CompletedEvent, this);
                RaiseEvent(routedEventArgs);
            }));
            WpfUtil.DoEvents();
            
            // UpdateFocus runs again after the width change and the Completed handlers, so focus,
            // highlight and scroll position reflect the final layout.
            UpdateFocus();
            WpfUtil.DoEvents();

            // IsBusy is cleared only here, at the end of the async chain that Render started.
            IsBusy = false; // ビジー解除

            stopwatch.Stop();
            Logger.Info(string.Format("Rendering Finish, Elapsed= {0} ms", stopwatch.ElapsedMilliseconds));
        }

        /// <summary>
        /// むきだし解答欄
        /// </summary>
        private StackPanel CreateAnswersBox(MainStatement mainStatement, int statementIndex)
        {
            // hasTableAnswer is reset once per render in _Render, so after _Render it reflects
            // the answers of every statement on the page.
            var answersPanel = new StackPanel();
            // Horizontal, so the answers of one statement sit side by side. Each answer gets its
            // own panel whose orientation follows the answer's Direction.
            answersPanel.Orientation = Orientation.Horizontal;

            foreach (var answer in mainStatement.Answers)
            {
                // Null entries are skipped and add nothing to the parallel lists.
                if (answer == null)
                {
                    continue;
                }

                // 解答欄
                var answerPanel = new StackPanel();
                answersPanel.Children.Add(answerPanel);

                if (answer.Direction == AnswerDirectionType.Vertical)
                {
                    answerPanel.Orientation = Orientation.Vertical;
                }
                else if (answer.Direction == AnswerDirectionType.Horizontal)
                {
                    answerPanel.Orientation = Orientation.Horizontal;
                }
                else{
                    // Any Direction other than Vertical or Horizontal throws, which stops the
                    // whole render.
                    throw new NotImplementedException();
                }

                // Only Input answers are handled; any other type throws CbtException.
                if (answer.Type == AnswerType.Input)
                {
                    var inputAnswer = (InputAnswer) answer;

                    // チェックボックス
                    var check = new CheckBox {
                        HorizontalAlignment = HorizontalAlignment.Center,
                        IsTabStop = false,
                        Focusable = false,
                        BorderThickness = new Thickness(1),
                        BorderBrush = Brushes.Black
                    };
                    answerPanel.Children.Add(check);

                    // The check box binds two-way to Marked on the statement's
                    // MainStatementUserResponse, so all answers of one statement share a single
                    // mark.
                    var checkChangedBinding = new System.Windows.Data.Binding("Marked");
                    checkChangedBinding.Mode = System.Windows.Data.BindingMode.TwoWay;
                    check.SetBinding(CheckBox.IsCheckedProperty, checkChangedBinding);

                    check.DataContext = mainStatement.MainStatementUserResponse;

                    // もんだい番号
                    var indexLabel = new Label();
                    indexLabel.Content = statementIndex.ToString();
                    indexLabel.HorizontalContentAlignment = HorizontalAlignment.Center;
                    indexLabel.VerticalAlignment = VerticalAlignment.Center;
                    indexLabel.FontFamily = new FontFamily("MS Mincho");
                    indexLabel.FontSize = 20;
                    indexLabel.HorizontalAlignment = HorizontalAlignment.Center;
                    indexLabel.Width = 50;
                    indexLabel.Height = 30;
                    indexLabel.Margin = new Thickness(0, 0, 0, 10);
                    answerPanel.Children.Add(indexLabel);

                    // 解答欄に紐づくラベルのリストに追加
                    _answerLabelList.Add(indexLabel);
                    // _answerLabelList and _answers gain an entry for every input answer, and each
                    // Ime branch below adds exactly one field to _verticalTextBoxList, keeping the
                    // three lists aligned. The Tag links this label to the statement label that
                    // _Render added to _labelList before calling this method.
                    _answers.Add(inputAnswer);
                    indexLabel.Tag = _labelList[statementIndex - 1];

                    // Ime "t" builds a tablet field: an Image inside a focusable, styled Button
                    // whose content is filled only through TabletBox's Confirm.
                    if (inputAnswer.Ime == "t")
                    {
                        this.hasTableAnswer = true; // タブレット使用状態

                        // タブレット入力欄
                        var stopwatch = new Stopwatch();
                        stopwatch.Start();
                        var btn = new Button();
                        btn.BorderBrush = Brushes.Black;
                        btn.BorderThickness = new Thickness(1);
                        btn.Padding = new Thickness(0);
                        btn.Margin = new Thickness(0);
                        btn.Background = Brushes.White;

                        // キーボードフォーカス時の枠線太線追加のためFocusable = Trueの指定を明示的に
                        btn.Focusable = true; 

                        // FindResource throws when no HanreiButton resource can be found from this
                        // control upward or in the application resources.
                        btn.Style = (Style)FindResource("HanreiButton");
                        var box = new Image();
                        box.Width = 98.63013698630137;
                        box.Height = 200;
                        btn.Content = box;

                        answerPanel.Children.Add(btn);
                        // A saved response is redrawn. The Base64 PNG that Confirm stored is
                        // decoded, and its first frame is drawn at its own size into a 360 by 730
                        // RenderTargetBitmap at 96 DPI, the bitmap type UpdateFocus casts to when
                        // loading the pad.
                        if (((InputUserResponse) inputAnswer.Response).Value != null)
                        {
                            // 送信後（中断が入ると画面がそのままなので、フィードバック）
                            var ms = new MemoryStream(
                                Convert.FromBase64String(((InputUserResponse) inputAnswer.Response).Value));
                            var pngFrames =
                                new PngBitmapDecoder(ms, BitmapCreateOptions.None, BitmapCacheOption.None).Frames;
                            var item = pngFrames.First();
                            var bmp = new RenderTargetBitmap(360, 730, 96, 96, PixelFormats.Default);
                            var visual = new DrawingVisual();
                            var dc = visual.RenderOpen();
                            dc.DrawImage(item, new Rect(new Size(item.Width, item.Height)));
                            dc.Close();
                            bmp.Render(visual);
                            box.Source = bmp;
                        }

                        // The Image, not the Button, is the list entry; UpdateFocus focuses its
                        // parent Button because the Image is not focusable.
                        _verticalTextBoxList.Add(box);

                        stopwatch.Stop();
                        Logger.Info(string.Format("Render Tablet Finish={0} ms", stopwatch.ElapsedMilliseconds));
                    }
                    else if (inputAnswer.Ime == "s")
                    {
                        // 入力欄
                        var answerTextBox = new TextBox();
                        // This field accepts at most 2 characters and carries
                        // NumberTextBoxBehavior. Its Text binds two-way to the response's Value
                        // and updates it on every change.
                        this._verticalTextBoxList.Add(answerTextBox);
                        answerTextBox.FontSize = 20;
                        answerTextBox.MaxLength = 2;
                        answerTextBox.Background = Brushes.Transparent;
                        answerTextBox.Height = 50;
                        answerTextBox.Width = 50;
                        answerTextBox.BorderBrush = new SolidColorBrush(Colors.Black);
                        answerTextBox.BorderThickness =
                            new Thickness(1);
                        answerTextBox.HorizontalAlignment = HorizontalAlignment.Center;
                        answerTextBox.HorizontalContentAlignment = HorizontalAlignment.Center;
                        answerTextBox.VerticalContentAlignment = VerticalAlignment.Center;
                        answerTextBox.Padding = new Thickness(10, 0, 10, 0);

                        InputMethod.SetPreferredImeSentenceMode(answerTextBox, ImeSentenceModeValues.None);

                        var textChangedBinding = new System.Windows.Data.Binding("Value");
                        textChangedBinding.Mode = System.Windows.Data.BindingMode.TwoWay;
                        textChangedBinding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                        answerTextBox.SetBinding(TextBox.TextProperty, textChangedBinding);

                        answerTextBox.DataContext = answer.Response;

                        // 入力制限以外のふるまいをふるまいを設定
                        answerPanel.Children.Add(answerTextBox);
                        Interaction.GetBehaviors(answerTextBox).Add(new NumberTextBoxBehavior());
                    }
                    else
                    {
                        // Any other Ime value gets a VerticalTextBox3, with MaxLength taken from
                        // Input when present; a MaxLength of 1 narrows the box from 200 to 50.
                        var answerTextBox = new VerticalTextBox3();
                        this._verticalTextBoxList.Add(answerTextBox);
                        answerTextBox.FontSize = 20;
                        answerTextBox.Background = Brushes.Transparent;
                        answerTextBox.Height = 50;
                        answerTextBox.Width = 200;
                        answerTextBox.BorderBrush = new SolidColorBrush(Colors.Black);
                        answerTextBox.BorderThickness = new Thickness(1);
                        answerTextBox.HorizontalAlignment = HorizontalAlignment.Center;
                        answerTextBox.VerticalContentAlignment = VerticalAlignment.Center;
                        answerTextBox.Padding = new Thickness(5, 0, 5, 0);

                        if (inputAnswer.Input != null)
                        {
                            answerTextBox.MaxLength = inputAnswer.Input.MaxLength;
                            if (inputAnswer.Input.MaxLength == 1)
                            {
                                answerTextBox.Width = 50;
                                answerTextBox.Padding = new Thickness(10, 0, 10, 0);
                            }
                        }
                        InputMethod.SetPreferredImeSentenceMode(answerTextBox, ImeSentenceModeValues.None);

                        var textChangedBinding = new System.Windows.Data.Binding("Value");
                        textChangedBinding.Mode = System.Windows.Data.BindingMode.TwoWay;
                        textChangedBinding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                        answerTextBox.SetBinding(TextBox.TextProperty, textChangedBinding);

                        answerTextBox.DataContext = answer.Response;

                        // 入力欄
                        answerPanel.Children.Add(answerTextBox);

                        // "h" and "k" also turn the IME on in a full-width conversion mode and
                        // attach their own behavior plus InputKanaBehavior. Other values keep only
                        // the sentence mode set above.
                        if (inputAnswer.Ime == "h")
                        {
                            // ひらがな入力
                            answerTextBox.SetValue(InputMethod.PreferredImeStateProperty, InputMethodState.On);
                            answerTextBox.SetValue(InputMethod.PreferredImeConversionModeProperty, ImeConversionModeValues.Native|ImeConversionModeValues.FullShape);

                            var behaviors = Interaction.GetBehaviors(answerTextBox);
                            behaviors.Add(new HiraganaTextBoxBehavior());
                            behaviors.Add(new InputKanaBehavior());
                        }
                        else if (inputAnswer.Ime == "k")
                        {
                            // カタカナ入力
                            answerTextBox.SetValue(InputMethod.PreferredImeStateProperty, InputMethodState.On);
                            answerTextBox.SetValue(InputMethod.PreferredImeConversionModeProperty, ImeConversionModeValues.Katakana|ImeConversionModeValues.FullShape);

                            var behaviors = Interaction.GetBehaviors(answerTextBox);
                            behaviors.Add(new KatakanaTextBoxBehavior());
                            behaviors.Add(new InputKanaBehavior());
                        }
                    }
                }
                else
                {
                    throw new CbtException(CbtExceptionType.InvalidAnswerType, "存在しないAnswerTypeを指定しています。");
                }
            }
            return answersPanel;
        }

        // 問題文の作成
        private StackPanel CreateOptionBox(List<Statement> statements, bool isCommon = false)
        {
            var statementPanel = new StackPanel();
            statementPanel.Orientation = Orientation.Horizontal;
            statementPanel.HorizontalAlignment = HorizontalAlignment.Right;
            statementPanel.VerticalAlignment = VerticalAlignment.Top;

            // Sorting by Order and reversing puts the highest Order at the left of the horizontal
            // panel. Orders 1, 2, 3 become children 3, 2, 1, so Order 1 ends up rightmost.
            foreach (var s in statements.OrderBy(x => x.Order).Reverse())
            {
                if (s.Type == StatementType.Text)
                {
                    // テキスト
                    if (!String.IsNullOrWhiteSpace(s.Value))
                    {
                        // Reached only for text that is not blank or whitespace, so such
                        // statements add no block.
                        var textBlock = new VerticalTextBlock();
                        textBlock.Text = s.Value;
                        if (isCommon)
                        {
                            textBlock.CharacterMax = 26;
                        }
                        textBlock.EmSize = 16;
                        textBlock.Foreground = new SolidColorBrush(Colors.Black);
                        textBlock.BorderThickness = new Thickness(0);
                        textBlock.Focusable = false;
                        textBlock.Cursor = Cursors.Arrow; // 文章にマウスが重なった時にI型カーソルから矢印へ
                        textBlock.VerticalAlignment = VerticalAlignment.Top;
                        statementPanel.Children.Add(textBlock);
                    }
                }
                else if (s.Type == StatementType.Image)
                {
                    // 通常の画像
                    var img = CreateImage(s.Value);
                    statementPanel.Children.Add(img);

                    // 拡大表示
                    if (s.Expand != null)
                    {
                        // 拡大
                        var zoomImage = CreateImage(s.Expand);
                        // With an Expand image, both images sit in the panel but only one is
                        // visible. The "-" and "+" buttons swap which image shows and keep exactly
                        // one of themselves enabled, starting with the original image and "+"
                        // enabled.
                        zoomImage.Visibility = Visibility.Collapsed;
                        statementPanel.Children.Add(zoomImage);

                        // 拡大 - 表示切替
                        var rightPanel = new StackPanel();
                        rightPanel.Orientation = Orientation.Horizontal;

                        // 拡大前（元に戻す）
                        var originalButton = new Button();
                        originalButton.Content = "-";
                        originalButton.Width = 50;
                        originalButton.IsEnabled = false;

                        // 拡大
                        var zoomButton = new Button();
                        zoomButton.Content = "+";
                        zoomButton.Width = 50;

                        // 拡大前
                        originalButton.Click += (sender, e) =>
                        {
                            img.Visibility = Visibility.Visible;
                            zoomImage.Visibility = Visibility.Collapsed;

                            originalButton.IsEnabled = false;
                            zoomButton.IsEnabled = true;
                        };

                        // 拡大
                        zoomButton.Click += (sender, e) =>
                        {
                            img.Visibility = Visibility.Collapsed;
                            zoomImage.Visibility = Visibility.Visible;

                            originalButton.IsEnabled = true;
                            zoomButton.IsEnabled = false;
                        };

                        rightPanel.Children.Add(originalButton);
                        rightPanel.Children.Add(zoomButton);

                        statementPanel.Children.Add(rightPanel);
                    }
                }
                else
                {
                    // Statement types other than Text and Image throw, which stops the render.
                    throw new NotImplementedException();
                }
            }
            return statementPanel;
        }

        private Image CreateImage(object value)
        {
            byte[] b;
            // A string value is treated as Base64 and decoded; any other value must be a byte
            // array, or the cast throws InvalidCastException.
            if (value is string)
            {
                b = Convert.FromBase64String((string) value);
            }
            else
            {
                b = (byte[]) value;
            }
            var image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = new MemoryStream(b);
            image.EndInit();
            // Freezing makes the bitmap read-only, which WPF requires before a Freezable can be
            // used from threads other than the one that created it.
            if (image.CanFreeze)
            {
                image.Freeze();
            }
            // Width and Height are set to the bitmap's pixel size, so with Stretch.Fill the image
            // is drawn at that size in device-independent units whatever DPI the file declares.
            return new Image{
                Source = image,
                Stretch = Stretch.Fill,
                Width = image.PixelWidth,
                Height = image.PixelHeight,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 0, 0, 5)
            };
        }
    }
}
