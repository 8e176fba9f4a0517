/*
 * Builds one exam page out of a `Question`. A change to `Logic`, `Source` or `IsDebug` calls
 * `Render`, which clears the context, common and main stacks and fills them again. Statements
 * become read-only rich text, images with an optional zoom toggle, or videos wired to the shared
 * `VideoService`. Answers become radio buttons, check boxes, a combo box or text boxes, each bound
 * two-way to its response object. The control is disabled while the page is built and enabled
 * again by a dispatcher callback that raises `Completed`. `_detachVideo` carries the video
 * unsubscriptions from one render to the next.
 */
using DalnoDex.Common.Behaviors;
using DalnoDex.Common.Converters;
using DalnoDex.Common.Services;
using DalnoDex.Common.Utils;
using DalnoDex.Core.Domains.Logic;
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.Index;
using DalnoDex.Core.Utils;
using FontAwesome.WPF;
using Microsoft.Xaml.Behaviors;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace DalnoDex.Common.Controls;

/// <summary>
/// PageControl.xaml の相互作用ロジック
/// </summary>
public partial class PageControl : UserControl
{
    #region Definitions

    /// <summary>
    /// Signature of `ClickImageEvent`. The argument is the normal-size image of a statement; the
    /// enlarged copy made for the zoom toggle has no click handler and is never passed.
    /// </summary>
    public delegate void ClickImageMethodDelegate(Image image);

    /// <summary>
    /// Raised with the clicked statement image, so the host can show it enlarged.
    /// </summary>
    public event ClickImageMethodDelegate ClickImageEvent;

    /// <summary>
    /// Tunneling routed event raised from the dispatcher callback queued in `Render`, so it fires
    /// after the rebuild code has returned. It fires even when `Source` is null and the page is
    /// left empty, but not when `Logic` is null, because `Render` returns before queuing the
    /// callback.
    /// </summary>
    public static RoutedEvent CompletedEvent = EventManager.RegisterRoutedEvent("Completed", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(PageControl));

    public event RoutedEventHandler Completed
    {
        add { AddHandler(CompletedEvent, value); }
        remove { RemoveHandler(CompletedEvent, value); }
    }

    /// <summary>
    /// Tunneling routed event raised only when a radio button of a `Check` answer becomes checked;
    /// check boxes, combo boxes and text inputs change their responses without raising it.
    /// </summary>
    public static RoutedEvent AnswerEvent = EventManager.RegisterRoutedEvent("Answer", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(PageControl));

    public event RoutedEventHandler Answer
    {
        add { AddHandler(AnswerEvent, value); }
        remove { RemoveHandler(AnswerEvent, value); }
    }

    /// <summary>
    /// Defaults to false; any change rebuilds the page so the IRT debug header is added or removed
    /// from every main statement.
    /// </summary>
    public static readonly DependencyProperty IsDebugProperty = DependencyProperty.Register(
        "IsDebug", typeof(bool), typeof(PageControl), new PropertyMetadata(false, OnIsDebugChanged));

    public bool IsDebug
    {
        get { return (bool)GetValue(IsDebugProperty); }
        set { SetValue(IsDebugProperty, value); }
    }

    private static void OnIsDebugChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((PageControl)d).Render();
    }

    /// <summary>
    /// While this is null, `Render` returns at once and the stacks keep whatever they last showed.
    /// </summary>
    public static readonly DependencyProperty LogicProperty = DependencyProperty.Register(
        "Logic", typeof(IExaminationLogic), typeof(PageControl), new PropertyMetadata(null, OnLogicChanged));

    public IExaminationLogic Logic
    {
        get { return (IExaminationLogic)GetValue(LogicProperty); }
        set { SetValue(LogicProperty, value); }
    }

    private static void OnLogicChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((PageControl)d).Render();
    }

    /// <summary>
    /// Setting null collapses the layout to the right column alone with empty stacks; setting a
    /// question rebuilds the whole page from it.
    /// </summary>
    public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
        "Source", typeof(Question), typeof(PageControl), new PropertyMetadata(null, OnSourceChanged));

    public Question Source
    {
        get { return (Question)GetValue(SourceProperty); }
        set { SetValue(SourceProperty, value); }
    }

    private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((PageControl)d).Render();
    }

    /// <summary>
    /// Has no change callback, so setting it never triggers a rebuild.
    /// </summary>
    public static readonly DependencyProperty RecordingLevelProperty = DependencyProperty.Register(
        "RecordingLevel", typeof(double), typeof(PageControl), new PropertyMetadata(0.0));

    public double RecordingLevel
    {
        get { return (double)GetValue(RecordingLevelProperty); }
        set { SetValue(RecordingLevelProperty, value); }
    }
    #endregion

    #region Ctor
    /// <summary>
    /// The handler logs every enable and disable, which includes the pair of switches made by each
    /// `Render`.
    /// </summary>
    public PageControl()
    {
        InitializeComponent();
        IsEnabledChanged += (sender, args) =>
        {
            Logger.Info("PageControl.IsEnabled=" + IsEnabled);
        };
    }

    #endregion

    #region Render
    /// <summary>
    /// Removes the current page's video handlers from the shared VideoService.
    /// </summary>
    private Action _detachVideo;

    /// <summary>
    /// Rebuilds the whole page. Old video handlers are detached and the stacks cleared first. The
    /// control is disabled, and re-enabling is queued on the dispatcher so it runs after this
    /// method has returned. Then the grid rows and columns are set from the question's layout
    /// flags, and one panel per main statement is filled. Also reached from the three property
    /// callbacks, so setting `Logic` and `Source` one after the other builds the page twice.
    /// </summary>
    private void Render()
    {
        if (Logic == null)
        {
            return;
        }

        var stopWatch = Stopwatch.StartNew();

        // Must run before the stacks are cleared: otherwise the old progress bars would still be
        // updated by `VideoService` events after they leave the page.
        _detachVideo?.Invoke();
        _detachVideo = null;
        contextStack.Children.Clear();
        commonStack.Children.Clear();
        mainStack.Children.Clear();

        // Disabling here also disables every input created below, since each input binds its
        // `IsEnabled` to this control.
        IsEnabled = false;
        // Queued rather than run now, so the stopwatch also covers the time until the dispatcher
        // reaches this callback. `Completed` is raised only after the control is enabled again.
        Dispatcher.BeginInvoke(() =>
        {
            stopWatch.Stop();
            IsEnabled = true;
            Logger.Info("LoadedTime=" + stopWatch.ElapsedMilliseconds);

            // 1問読み込み終わったタイミングで独自イベント発火
            var eventArgs = new RoutedEventArgs(CompletedEvent, this);
            this.RaiseEvent(eventArgs);
        });

        // Each rebuild starts all three panes scrolled to the top, whatever the previous
        // question's scroll position was.
        contextScrollViewer.ScrollToHome();
        commonScrollViewer.ScrollToHome();
        mainScrollViewer.ScrollToHome();

        // Right Panel
        var question = Source;
        // With no question, everything but the right column gets zero size. The early return still
        // leaves the queued callback pending, so the control is enabled again and `Completed`
        // fires.
        if (question == null)
        {
            TopRow.Height = new GridLength(0);
            SplitterRow.Height = new GridLength(0);
            SplitterColumn.Width = new GridLength(0);
            LeftColumn.Width = new GridLength(0);
            RightColumn.Width = new GridLength(150, GridUnitType.Star);
            mainCommonSplitter.IsEnabled = false;
            Logger.Info("Question=null");
            return;
        }

        // Left Top Panel
        if (question.UseContext == UseContextType.None)
        {
            // `UseContext` values other than `None` and `Top` leave both row heights as the
            // previous render set them.
            TopRow.Height = new GridLength(0);
            SplitterRow.Height = new GridLength(0);
        }
        else if (question.UseContext == UseContextType.Top)
        {
            TopRow.Height = new GridLength(80);
            SplitterRow.Height = GridLength.Auto;
        }

        // Context statements are drawn at font size 16; the other statement boxes keep the
        // inherited size.
        if (question.ContextStatements != null)
        {
            contextStack.Children.Add(CreateOptionBox(question.ContextStatements, 16));
        }

        // Left Main Panel
        if (question.UseCommon == UseCommonType.NotUseCommon)
        {
            // The common pane is put in column 0, and that column gets zero width, so the common
            // statements are built but take no space.
            Grid.SetColumn(commonScrollViewer, 0);
            Grid.SetColumn(MainPanel, 2);
            SplitterColumn.Width = new GridLength(0);
            LeftColumn.Width = new GridLength(0);
            RightColumn.Width = new GridLength(150, GridUnitType.Star);
            mainCommonSplitter.IsEnabled = false;
        }
        else if (question.UseCommon == UseCommonType.Left)
        {
            // Common pane on the left at 60 of 100 star units, main pane on the right at 40. The
            // `Right` case mirrors this with the columns swapped. The splitter is disabled in
            // every branch.
            Grid.SetColumn(commonScrollViewer, 0);
            Grid.SetColumn(MainPanel, 2);
            SplitterColumn.Width = GridLength.Auto;
            LeftColumn.Width = new GridLength(60, GridUnitType.Star);
            RightColumn.Width = new GridLength(40, GridUnitType.Star);
            mainCommonSplitter.IsEnabled = false;
        }
        else if (question.UseCommon == UseCommonType.Right)
        {
            Grid.SetColumn(commonScrollViewer, 2);
            Grid.SetColumn(MainPanel, 0);
            SplitterColumn.Width = GridLength.Auto;
            LeftColumn.Width = new GridLength(40, GridUnitType.Star);
            RightColumn.Width = new GridLength(60, GridUnitType.Star);
            mainCommonSplitter.IsEnabled = false;
        }

        // A plain substring test: any main statement whose `AudioControl` string contains "S"
        // shows the recording level row for the whole page.
        var any = question.MainStatements.Any(mainStatement => mainStatement.AudioControl.Contains("S"));
        RecordingLevelRowDefinition.Height = (any ? GridLength.Auto : new GridLength(0));

        if (question.CommonStatements != null)
        {
            commonStack.Children.Add(CreateOptionBox(question.CommonStatements));
        }

        // One vertical panel per main statement, with a 20-unit gap below. It holds, in order: the
        // optional debug header, the statements, the header, the sub-statements and the answers.
        foreach (var mainStatement in question.MainStatements)
        {
            var mainStackPanel = new StackPanel();
            mainStackPanel.Orientation = Orientation.Vertical;
            mainStackPanel.Margin = new Thickness(0, 0, 0, 20);

            // Debug mode heads each statement with its IRT item data (group, item, a, b, theta).
            if (IsDebug)
            {
                mainStackPanel.Children.Add(CreateGroupStatementHeader(mainStatement));
            }

            mainStackPanel.Children.Add(CreateOptionBox(mainStatement.Statements));

            // Built for every statement, but added only when the question is not an explanation,
            // so explanation pages show no statement header.
            var statementHeader = CreateStatementHeader(mainStatement);
            statementHeader.Margin = new Thickness(0, 10, 0, 0);

            if (!question.IsExplanation)
            {
                mainStackPanel.Children.Add(statementHeader);
            }

            // Only a non-null list with at least one entry adds a sub-statement box; the margin is
            // zeroed on the box itself.
            if (mainStatement.SubStatements is { Count: > 0 })
            {
                var subStatementsBox = CreateOptionBox(mainStatement.SubStatements);
                subStatementsBox.Margin = new Thickness(0);
                mainStackPanel.Children.Add(subStatementsBox);
            }

            if (mainStatement.Answers != null)
            {
                mainStackPanel.Children.Add(
                    CreateAnswersBox(this, mainStatement)
                );
            }

            mainStack.Children.Add(mainStackPanel);
        }

        // Logs time spent building up to here, while the "LoadedTime" entry logged in the
        // dispatcher callback measures until that callback runs.
        Logger.Info("LoadTime=" + stopWatch.ElapsedMilliseconds);
    }

    /// <summary>
    /// Static, so the page instance is passed in as the binding source for `Foreground` and
    /// `IsEnabled` and as the target of `Answer`. Each non-null answer gets its own inner panel,
    /// oriented by `Direction`. A `Direction` other than `Vertical` or `Horizontal` throws
    /// `NotSupportedException` before anything is added to that panel.
    /// </summary>
    private static StackPanel CreateAnswersBox(PageControl instance, MainStatement mainStatement)
    {
        var stackPanel = new StackPanel();

        stackPanel.Margin = new Thickness(10, 0, 0, 0);
        foreach (var answer in mainStatement.Answers)
        {
            // Null entries in `Answers` are skipped without adding a panel.
            if (answer == null)
            {
                continue;
            }

            var panel = new StackPanel();
            stackPanel.Children.Add(panel);
            if (answer.Direction == AnswerDirectionType.Vertical)
            {
                panel.Orientation = Orientation.Vertical;
            }
            else if (answer.Direction == AnswerDirectionType.Horizontal)
            {
                panel.Orientation = Orientation.Horizontal;
            }
            else
            {
                throw new NotSupportedException();
            }

            if (answer.Type == AnswerType.Check)
            {
                var choiceAnswer = answer as ChoicesAnswer;
                // Every radio button in every `Check` answer of one main statement shares this
                // group name. Choosing one clears the others in that statement, while other main
                // statements stay independent.
                var groupName = mainStatement.StatementId!;

                // `Choices` is read after an `as` cast with the null-forgiving operator, so an
                // answer typed `Check` must be a `ChoicesAnswer`.
                foreach (var choice in choiceAnswer!.Choices)
                {
                    // RichTextBox RadioButton.Contentに直接入れても
                    // 改行やImageが機能しないので作成後に挿入する
                    var rbContent = new RichTextBox();
                    // Choice text is HTML turned into a FlowDocument and shown in a read-only,
                    // unfocusable rich text box, so that clicks fall through to the radio button.
                    var xaml = XamlUtil.ConvertFromHTML(choice.Value, asFlowDocument: true);
                    rbContent.Document = (FlowDocument)XamlReader.Parse(xaml);
                    rbContent.IsReadOnly = true;
                    rbContent.IsTabStop = false;
                    rbContent.BorderThickness = new Thickness(0);
                    rbContent.IsDocumentEnabled = false;
                    rbContent.Focusable = false;
                    rbContent.Cursor = Cursors.Arrow;
                    rbContent.HorizontalAlignment = HorizontalAlignment.Left;
                    rbContent.Background = new SolidColorBrush(); // .NETの仕様により、固定にしておかないと値がチラつく
                    rbContent.FontFamily = FontUtil.Legacy();
                    // Binding `Foreground` to the page makes choice text follow the page's text
                    // color instead of the rich text box's own.
                    var foregroundBinding = new Binding("Foreground")
                    {
                        Source = instance
                    };
                    rbContent.SetBinding(Control.ForegroundProperty, foregroundBinding);

                    var rb = new RadioButton();
                    rb.Content = rbContent;
                    var isEnabledBinding = new Binding("IsEnabled")
                    {
                        Source = instance
                    };
                    rb.SetBinding(IsEnabledProperty, isEnabledBinding);
                    rb.Margin = new Thickness(2);
                    rb.GroupName = groupName;
                    // The handler is attached before `DataContext` is set. So a response whose
                    // `Checked` is already true also raises `Answer` while the page is being
                    // built, as well as on a user click.
                    rb.Checked += (sender, e) =>
                    {
                        var eventArgs = new RoutedEventArgs(AnswerEvent, instance);
                        instance.RaiseEvent(eventArgs);
                    };

                    panel.Children.Add(rb);

                    // Two-way binding to `Checked` on the choice's response object, which
                    // `DataContext` supplies below. A click writes back into that response.
                    var checkedBinding = new Binding("Checked");
                    checkedBinding.Mode = BindingMode.TwoWay;
                    rb.SetBinding(ToggleButton.IsCheckedProperty, checkedBinding);
                    rb.DataContext = choice.Response;
                }
            }
            else if (answer.Type == AnswerType.MultiCheck)
            {
                // Check boxes show `choice.Value` as plain wrapped text, not converted HTML. They
                // raise no event, so responses change silently through the two-way `Checked`
                // binding.
                var choiceAnswer = answer as ChoicesAnswer;
                var checkBoxes = new List<CheckBox>();
                foreach (var choice in choiceAnswer!.Choices)
                {
                    var textBlock = new TextBlock();
                    textBlock.Text = choice.Value;
                    textBlock.TextWrapping = TextWrapping.WrapWithOverflow;
                    textBlock.FontFamily = FontUtil.Legacy();

                    var cb = new CheckBox();
                    cb.Content = textBlock;
                    cb.Margin = new Thickness(2);
                    panel.Children.Add(cb);
                    checkBoxes.Add(cb);

                    var isEnabledBinding = new Binding("IsEnabled")
                    {
                        Source = instance
                    };
                    cb.SetBinding(IsEnabledProperty, isEnabledBinding);

                    var checkedBinding = new Binding("Checked");
                    checkedBinding.Mode = BindingMode.TwoWay;
                    cb.SetBinding(ToggleButton.IsCheckedProperty, checkedBinding);
                    cb.DataContext = choice.Response;
                }
            }
            else if (answer.Type == AnswerType.ComboBox)
            {
                // Each item's `IsSelected` is bound two-way to its response's `Checked`, so
                // selecting an item sets `Checked` on its response, and a response already checked
                // preselects its item.
                var choiceAnswer = answer as ChoicesAnswer;
                var grid = new Grid();
                var comboBox = new ComboBoxAutoWidth();
                
                comboBox.HorizontalAlignment = HorizontalAlignment.Left;
                comboBox.Width = 150;
                
                foreach (var choice in choiceAnswer!.Choices)
                {
                    var item = new ComboBoxItem();
                    item.Content = choice.Value;
                    comboBox.Items.Add(item);
                    
                    var checkedBinding = new Binding("Checked");
                    checkedBinding.Mode = BindingMode.TwoWay;
                    item.SetBinding(ListBoxItem.IsSelectedProperty, checkedBinding);
                    item.DataContext = choice.Response;
                }

                grid.Children.Add(comboBox);

                // Placeholder text drawn over the combo box in the same grid cell. Hit testing is
                // off so clicks reach the combo box underneath. Its visibility follows the combo
                // box's `SelectedItem` through `NullToVisibilityConverter`.
                var placeholderText = new TextBlock();
                placeholderText.Text = Common.Properties.Resources.ComboBoxSelect;
                placeholderText.IsHitTestVisible = false;
                placeholderText.Margin = new Thickness(10,5,0,0);
                placeholderText.FontFamily = FontUtil.Legacy();
                grid.Children.Add(placeholderText);

                var placeholderBinding = new Binding("SelectedItem");
                placeholderBinding.Source = comboBox;
                placeholderBinding.Converter = new NullToVisibilityConverter();
                placeholderText.SetBinding(TextBlock.VisibilityProperty, placeholderBinding);

                panel.Children.Add(grid);
                
                var isEnabledBinding = new Binding("IsEnabled")
                {
                    Source = instance
                };
                comboBox.SetBinding(IsEnabledProperty, isEnabledBinding);
            }
            else if (answer.Type == AnswerType.Text)
            {
                // Hard cast: an answer typed `Text` that is not an `InputAnswer` throws
                // `InvalidCastException`. For this type `Input.Size` is the box width.
                var inputAnswer = (InputAnswer)answer;

                var textBox = new TextBox();
                textBox.Width = inputAnswer.Input.Size;
                textBox.MaxLength = inputAnswer.Input.MaxLength;
                textBox.HorizontalAlignment = HorizontalAlignment.Left;
                textBox.Margin = new Thickness(0);
                textBox.FontFamily = FontUtil.Legacy();

                // IMEの上書き禁止
                textBox.SetValue(InputMethod.IsInputMethodSuspendedProperty, true);
                // Only the exact lower-case value "s" adds the behavior; any other `Ime` value
                // leaves input unrestricted.
                if (inputAnswer.Ime == "s")
                {
                    // アルファベット以外入力不可
                    Interaction.GetBehaviors(textBox).Add(new NumberTextBoxBehavior());
                }

                panel.Children.Add(textBox);

                // `PropertyChanged` writes every keystroke straight into `Response.Value` instead
                // of waiting for focus loss.
                var binding = new Binding("Value");
                binding.Mode = BindingMode.TwoWay;
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                textBox.SetBinding(TextBox.TextProperty, binding);
                textBox.DataContext = answer.Response;

                var isEnabledBinding = new Binding("IsEnabled")
                {
                    Source = instance
                };
                textBox.SetBinding(IsEnabledProperty, isEnabledBinding);
            }
            else if (answer.Type == AnswerType.Area)
            {
                // For a text area `Input.Size` is the height, not the width. The width is fixed
                // only when `Input.Width` is positive; zero or less stretches the box across the
                // panel.
                var inputAnswer = (InputAnswer)answer;

                // テキストエリア
                var textBox = new TextBox();
                textBox.Height = inputAnswer.Input.Size;
                textBox.MaxLength = inputAnswer.Input.MaxLength;
                if (inputAnswer.Input.Width > 0)
                {
                    textBox.HorizontalAlignment = HorizontalAlignment.Left;
                    textBox.Width = inputAnswer.Input.Width;
                }
                else
                {
                    textBox.HorizontalAlignment = HorizontalAlignment.Stretch;
                }
                    
                textBox.Margin = new Thickness(0);
                textBox.AcceptsReturn = true;
                textBox.TextWrapping = TextWrapping.Wrap;
                textBox.VerticalContentAlignment = VerticalAlignment.Top;
                textBox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                // IMEの入力中文字列表示不可
                textBox.SetValue(InputMethod.IsInputMethodSuspendedProperty, true);
                textBox.FontFamily = FontUtil.Legacy();
                panel.Children.Add(textBox);

                var isEnabledBinding = new Binding("IsEnabled")
                {
                    Source = instance
                };
                textBox.SetBinding(IsEnabledProperty, isEnabledBinding);

                // ワードカウント表示
                var countUpLabel = new Label();
                // Captured by the `TextChanged` handler below and recomputed on each change; the
                // label shows 0 until the first change.
                var word_count = 0;
                countUpLabel.Content = "Word count: " + word_count;
                panel.Children.Add(countUpLabel);

                // テキストエリアを編集するボタン群
                var areaBtnStackPanel = new StackPanel();
                areaBtnStackPanel.Orientation = Orientation.Horizontal;
                panel.Children.Add(areaBtnStackPanel);

                // 切り取りボタン
                var cutButton = new Button {
                    Height = 25,
                    Width = 60,
                    Padding = new Thickness(0),
                    Content = "Cut",
                    FontSize = 16
                };
                areaBtnStackPanel.Children.Add(cutButton);
                // The Cut, Copy and Paste buttons call the text box's own clipboard commands on
                // this area.
                cutButton.Click += (sender, e) =>
                {
                    textBox.Cut();
                };
                // コピーボタン
                var copyButton = new Button {
                    Height = 25,
                    Width = 60,
                    Padding = new Thickness(0),
                    Content = "Copy",
                    FontSize = 16
                };
                areaBtnStackPanel.Children.Add(copyButton);
                copyButton.Click += (sender, e) =>
                {
                    textBox.Copy();
                };
                // 貼り付けボタン
                var pasteButton = new Button {
                                                Height = 25,
                                                Width = 60,
                                                Padding = new Thickness(0),
                                                Content = "Paste",
                                                FontSize = 16
                };
                pasteButton.Click += (sender, e) =>
                {
                    textBox.Paste();
                };
                areaBtnStackPanel.Children.Add(pasteButton);

                // テキストエリアへバインド
                var binding = new Binding("Value");
                binding.Mode = BindingMode.TwoWay;
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                textBox.SetBinding(TextBox.TextProperty, binding);
                // The `TextChanged` handler is attached only after this assignment.
                textBox.DataContext = answer.Response;

                // ワードカウントのチェックイベントハンドラ
                textBox.TextChanged += (sender, e) =>
                {
                    // 改行を半角スペース置換
                    string replaced = System.Text.RegularExpressions.Regex.Replace(textBox.Text, @"[\r\n]", " ");
                    // 連続する半角スペースを１つに置換
                    replaced = System.Text.RegularExpressions.Regex.Replace(replaced, @"\s+", " ");
                    // 最初が半角スペースの時削除
                    replaced = System.Text.RegularExpressions.Regex.Replace(replaced, @"^\s+", "");
                    // 行末が半角スペースの時削除
                    replaced = System.Text.RegularExpressions.Regex.Replace(replaced, @"\s+$", "");
                    // 単語数を計算する
                    if (replaced.Length > 0) {
                        // 半角スペース以外の文字を削除
                        replaced = System.Text.RegularExpressions.Regex.Replace(replaced, @"\S", "");
                        // 区切りのスペース数に+1して単語数とする
                        word_count = replaced.Length + 1;
                    }
                    else {
                        // 0を代入
                        word_count = 0;
                    }
                    // Word count example: the text "  a b", a line break, then "c  " becomes "  a
                    // b  c  " once the break is a space. Collapsing whitespace runs gives " a b c
                    // ", and trimming gives "a b c". Deleting every non-space character leaves two
                    // spaces, so the count is 2 + 1 = 3. Text of only whitespace trims to empty
                    // and counts 0.
                    countUpLabel.Content = "Word count: " + word_count;
                };
            }
            else if (answer.Type == AnswerType.AdaptiveCheck)
            {
            }
            else
            {
                // Any `AnswerType` not handled above aborts the whole render with a
                // `CbtException`. `AdaptiveCheck` is handled: it adds only its empty, oriented
                // panel.
                throw new CbtException(CbtExceptionType.InvalidAnswerType, "存在しないAnswerTypeを指定しています。");
            }
        }

        return stackPanel;
    }

    /// <summary>
    /// Builds a vertical box from statements sorted by `Order`; `OrderBy` is stable, so equal
    /// orders keep their list order. A `fontSize` of 0 or less keeps the inherited size. A
    /// statement type other than `Text`, `Image` or `Video` throws `NotSupportedException`.
    /// </summary>
    private StackPanel CreateOptionBox(List<Statement> statements, int fontSize = 0)
    {
        var statementsBox = new StackPanel();
        statementsBox.Orientation = Orientation.Vertical;
        foreach (var statement in statements.OrderBy(x => x.Order))
        {
            if (statement.Type == StatementType.Text)
            {
                // Text statements that are null, empty or whitespace add nothing to the box.
                if (string.IsNullOrWhiteSpace(statement.Value))
                {
                    continue;
                }

                var xaml = XamlUtil.ConvertFromHTML(statement.Value, asFlowDocument: true);
                var rtb = new RichTextBox();
                rtb.Document = (FlowDocument)XamlReader.Parse(xaml);
                rtb.IsReadOnly = true;
                rtb.IsTabStop = false;
                rtb.BorderThickness = new Thickness(0);
                rtb.IsDocumentEnabled = false;
                rtb.Focusable = false;
                rtb.Cursor = Cursors.Arrow;
                rtb.Margin = new Thickness(-5, 0, 0, 5);
                rtb.HorizontalAlignment = HorizontalAlignment.Left;
                rtb.Background = new SolidColorBrush(); // .NETの仕様により、固定にしておかないと値がチラつく
                rtb.FontFamily = FontUtil.Legacy();

                var foregroundBinding = new Binding("Foreground")
                {
                    Source = this
                };
                // Follows the page's `Foreground`, as the answer choices do.
                rtb.SetBinding(Control.ForegroundProperty, foregroundBinding);
                
                if (fontSize > 0)
                {
                    rtb.FontSize = fontSize;
                }

                statementsBox.Children.Add(rtb);
            }
            else if (statement.Type == StatementType.Image)
            {
                // Clicking the normal-size image raises `ClickImageEvent` with that image.
                var img = CreateImage(statement.Value);
                img.MouseLeftButtonUp += (sender, e) => ClickImageEvent?.Invoke(img);
                statementsBox.Children.Add(img);

                // With an `Expand` value, a second image is created collapsed under the first,
                // followed by a right-aligned pair of buttons. The minus button starts disabled
                // because the normal image is showing at first.
                if (statement.Expand != null)
                {
                    // 拡大用の画像
                    var zoomImage = CreateImage(statement.Expand);
                    zoomImage.Visibility = Visibility.Collapsed;
                    statementsBox.Children.Add(zoomImage);

                    var panel = new StackPanel();
                    panel.HorizontalAlignment = HorizontalAlignment.Right;
                    panel.Orientation = Orientation.Horizontal;

                    // 押すと元画像に戻るボタン
                    var originalButton = new Button();
                    var originalIcon = new FontAwesome.WPF.FontAwesome()
                    {
                        Margin = new Thickness(5),
                        Icon = FontAwesomeIcon.Minus,
                        Foreground = Brushes.Black,
                        FontSize = 18,
                    };
                    originalButton.Content = originalIcon;
                    originalButton.Width = 50;
                    originalButton.IsEnabled = false;

                    var zoomButton = new Button();
                    var zoomIcon = new FontAwesome.WPF.FontAwesome()
                    {
                        Margin = new Thickness(5),
                        Icon = FontAwesomeIcon.Plus,
                        FontSize = 18
                    };
                    zoomButton.Content = zoomIcon;
                    zoomButton.Width = 50;

                    // Clickアクション：押すと元に戻るボタンを押下不可にして拡大ボタンを押下可にする
                    originalButton.Click += (sender, e) =>
                    {
                        img.Visibility = Visibility.Visible;
                        zoomImage.Visibility = Visibility.Collapsed;
                        originalButton.IsEnabled = false;
                        zoomButton.IsEnabled = true;
                        zoomIcon.Foreground = Brushes.White;
                        originalIcon.Foreground = Brushes.Black;
                    };
                    // Clickアクション：押すと拡大ボタンを押下不可に元に戻るボタンを押下可にする
                    zoomButton.Click += (sender, e) =>
                    {
                        img.Visibility = Visibility.Collapsed;
                        zoomImage.Visibility = Visibility.Visible;
                        originalButton.IsEnabled = true;
                        zoomButton.IsEnabled = false;
                        originalIcon.Foreground = Brushes.White;
                        zoomIcon.Foreground = Brushes.Black;
                    };

                    panel.Children.Add(originalButton);
                    panel.Children.Add(zoomButton);

                    statementsBox.Children.Add(panel);
                }
            }
            else if (statement.Type == StatementType.Video)
            {
                // Fixed 400 by 300 video area with a 400-unit bar below it. The red fill grows
                // inside the grey track.
                var videoElement = new MediaElement();
                videoElement.Width = 400;
                videoElement.Height = 300;
                statementsBox.Children.Add(videoElement);

                var progressBar = new Border();
                progressBar.Width = 400;
                progressBar.Height = 5;
                progressBar.SetResourceReference(Border.BackgroundProperty, "GrayColorBrush");
                statementsBox.Children.Add(progressBar);

                var bar = new Rectangle();
                bar.Height = 5;
                bar.Fill = Brushes.Red;
                bar.HorizontalAlignment = HorizontalAlignment.Left;
                progressBar.Child = bar;

                // The fill width is `position` times 400, so a `position` of 0.25 gives a 100-unit
                // bar; `position` is a fraction of the whole video.
                VideoService.ElapsedMethodDelegate action = (position) =>
                {
                    bar.Width = position * 400;
                };
                VideoService.Current.Elapsed += action;
                // Declared as null first so the lambda can refer to itself and remove its own
                // subscription when the video ends.
                RoutedEventHandler mediaEnded = null;
                // When the video ends, both handlers detach and the bar is filled to the full 400
                // units.
                mediaEnded = (sender, args) =>
                {
                    VideoService.Current.Elapsed -= action;
                    VideoService.Current.MediaEnded -= mediaEnded;
                    bar.Width = 400;
                };
                VideoService.Current.MediaEnded += mediaEnded;
                // A rebuild drops the bar, so both handlers are detached then too.
                _detachVideo += () =>
                {
                    VideoService.Current.Elapsed -= action;
                    VideoService.Current.MediaEnded -= mediaEnded;
                };

                // Handing this element to the shared service is what links the `Elapsed` and
                // `MediaEnded` handlers above to it.
                VideoService.Current.MediaElement = videoElement;
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        return statementsBox;
    }

    /// <summary>
    /// Takes either a base64 string, which is decoded, or a value that must convert to `byte[]` at
    /// run time. Anything else fails there through `dynamic` binding. The decoded bitmap is frozen
    /// when it can be, so it cannot change after this point.
    /// </summary>
    private Image CreateImage(dynamic value)
    {
        byte[] bytes;
        if (value is string)
        {
            bytes = Convert.FromBase64String(Convert.ToString(value));
        }
        else
        {
            // CSVロード時はImageデータは既に変換されているのでそのまま使用
            bytes = value;
        }

        BitmapImage bitmapImage;

        bitmapImage = new BitmapImage();
        bitmapImage.BeginInit();
        bitmapImage.StreamSource = new MemoryStream(bytes);
        bitmapImage.EndInit();

        if (bitmapImage.CanFreeze)
        {
            bitmapImage.Freeze();
        }

        // Width and height are the bitmap's pixel counts and `Stretch.Fill` fills that box. An 800
        // by 600 pixel image is laid out at 800 by 600 units, whatever DPI the file records.
        return new Image
        {
            Source = bitmapImage,
            Stretch = Stretch.Fill,
            Width = bitmapImage.PixelWidth,
            Height = bitmapImage.PixelHeight,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0,0,0,0)
        };
    }

    /// <summary>
    /// Fills the header template from the logic's settings by replacing every "&lt;Q&gt;" with the
    /// statement's overall index. A template "Question &lt;Q&gt;" with index 3 gives "Question 3".
    /// The result is converted from HTML and shown bold. Requires `Logic` to be non-null.
    /// </summary>
    private RichTextBox CreateStatementHeader(MainStatement mainStatement)
    {
        var xaml = XamlUtil.ConvertFromHTML(Logic!.Setting.Text.statement.StatementHeader.Single.Replace("<Q>", mainStatement.TotalMainStatementIndex.ToString()), asFlowDocument: true);
        var rtb = new RichTextBox
        {
            Document = (FlowDocument)XamlReader.Parse(xaml),
            IsReadOnly = true,
            IsTabStop = false,
            BorderThickness = new Thickness(0),
            IsDocumentEnabled = false,
            Focusable = false,
            Cursor = Cursors.Arrow,
            Margin = new Thickness(-5, 0, 0, 5),
            HorizontalAlignment = HorizontalAlignment.Left,
            Background = new SolidColorBrush(), // .NETの仕様により、固定にしておかないと値がチラつく
            FontWeight = System.Windows.FontWeights.Bold,
            FontFamily = FontUtil.Legacy()
        };

        var foregroundBinding = new Binding("Foreground")
        {
            Source = this
        };
        rtb.SetBinding(Control.ForegroundProperty, foregroundBinding);

        return rtb;
    }

    /// <summary>
    /// Shows IRT item data for debug mode. When `Logic` is not an `IIrtLogic`, the defaults stay:
    /// empty group id, a = 1, b = -1, no theta. Then the text reads "ItemGroupId:, ItemId: X, a:1,
    /// b:-1, Theta:, unscore:0", where X is the statement id and unscore is the default flag as an
    /// integer. Numbers are formatted with the current culture.
    /// </summary>
    private RichTextBox CreateGroupStatementHeader(MainStatement mainStatement)
    {
        double? theta = null;
        string groupStatementId = "";
        double parameterA = 1;
        double parameterB = -1;
        UnscoreFlagType unscoreFlag = default;
        if (Logic is IIrtLogic cat)
        {
            theta = cat.Theta;
            groupStatementId = cat.GetGroupStatementIdByStatementId(mainStatement.StatementId);
            var itemIndex = cat.GetItemIndexByStatementId(mainStatement.StatementId);
            // When no item index is found for the statement, a, b and unscore keep their defaults,
            // while the group id and theta still come from the logic.
            if (itemIndex != null)
            {
                parameterA = itemIndex.ParameterA;
                parameterB = itemIndex.ParameterB;
                unscoreFlag = itemIndex.UnscoreFlag;
            }
        }

        var xaml = XamlUtil.ConvertFromHTML(
            $"ItemGroupId:{groupStatementId}, ItemId: {mainStatement.StatementId}, a:{parameterA}, b:{parameterB}, Theta:{theta}, unscore:{(int)unscoreFlag}",
            asFlowDocument: true);

        return new RichTextBox
        {
            Document = (FlowDocument)XamlReader.Parse(xaml),
            IsReadOnly = true,
            IsTabStop = false,
            BorderThickness = new Thickness(0),
            IsDocumentEnabled = false,
            Focusable = false,
            Cursor = Cursors.Arrow,
            Margin = new Thickness(-5, 0, 0, 5),
            HorizontalAlignment = HorizontalAlignment.Left,
            Background = new SolidColorBrush(), // .NETの仕様により、固定にしておかないと値がチラつく
            FontWeight = System.Windows.FontWeights.Bold,
            FontFamily = FontUtil.Legacy()
        };
    }
    #endregion
}
