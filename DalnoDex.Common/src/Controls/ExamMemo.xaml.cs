/*
 * Shows a modal memo dialog whose text area is bound to an IExaminationLogic supplied through the
 * Logic dependency property. Setting Logic passes it to the text area, applies its memo display
 * settings and restores any saved memo text. The header row is built in code after
 * InitializeComponent. It holds a transparency toggle for the body, radio buttons that switch the
 * system input method between romaji and kana, and a close button that calls the base dialog's
 * OnClose.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DalnoDex.Common.Utils;
using DalnoDex.Core.Domains.Logic;

namespace DalnoDex.Common.Controls;

/// <summary>
///     ExamMemo.xaml の相互作用ロジック
/// </summary>
public partial class ExamMemo : ModalDialogBase
{
    /// <summary>
    ///     Logic プロパティの依存関係プロパティ
    /// </summary>
    public static readonly DependencyProperty LogicProperty =
        DependencyProperty.Register(
            nameof(Logic),
            typeof(IExaminationLogic),
            typeof(ExamMemo),
            new PropertyMetadata(null, OnLogicChanged));

    /// <summary>
    ///     Logic プロパティ
    /// </summary>
    public IExaminationLogic Logic
    {
        get => (IExaminationLogic)GetValue(LogicProperty);
        set => SetValue(LogicProperty, value);
    }

    /// <summary>
    ///     Logic プロパティの変更時のコールバック
    /// </summary>
    /// <param name="d"></param>
    /// <param name="e"></param>
    private static void OnLogicChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        if (d is ExamMemo instance)
        {
            // NewValue is null when Logic is cleared; the text area then gets a null Logic, and
            // SettingInfo falls back to its default.
            var logic = e.NewValue as IExaminationLogic;
            // The text area stores what is typed (and reloads the highlights) through its own Logic.
            instance.MemoArea.Logic = logic;
            instance.MemoArea.SettingInfo =
                logic?.Setting?.Display?.TextMemoSetting ?? default;

            // Saved text is copied in only when non-empty, so a null or empty memo leaves whatever
            // the text box already holds.
            if (logic != null && !string.IsNullOrEmpty(logic.ExamMemoData))
                instance.MemoArea.GetTextBox.Text = logic.ExamMemoData;
        }
    }

    /// <summary>
    ///     コンストラクタ
    /// </summary>
    public ExamMemo()
    {
        // InitializeComponent must run first because it creates MemoArea, HeaderBorder and Body,
        // which the next two calls and the handlers use.
        InitializeComponent();
        ConfigureMemoArea();
        HeaderBorder.Child = CreateHeaderContent();
    }

    /// <summary>
    ///     メモエリアの設定
    /// </summary>
    private void ConfigureMemoArea()
    {
        MemoArea.IsStretchMode = true;
        MemoArea.SetTextLimit = 10000;
    }

    /// <summary>
    ///     ヘッダーのコンテンツ作成
    /// </summary>
    /// <returns>生成されたヘッダーグリッド</returns>
    private Grid CreateHeaderContent()
    {
        // Both panels sit in the grid's single cell; their left and right alignment places them at
        // opposite ends of one row.
        var grid = new Grid();

        // 左側の半透明チェックボックス
        var leftPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center
        };

        leftPanel.Children.Add(CreateTransparencyCheckBox());
        grid.Children.Add(leftPanel);

        // 右側のパネル（入力方式と×ボタン）
        var rightPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center
        };

        AddInputMethodRadioButtons(rightPanel);
        AddCloseHeaderButton(rightPanel);
        grid.Children.Add(rightPanel);

        return grid;
    }

    /// <summary>
    ///     半透明チェックボックスの作成
    /// </summary>
    /// <returns>生成されたチェックボックス</returns>
    private CheckBox CreateTransparencyCheckBox()
    {
        var checkBox = new CheckBox
        {
            Content = "半透明",
            Style = (Style)FindResource("ExamMemoCheckBoxStyle"),
            Foreground = Brushes.White,
            VerticalAlignment = VerticalAlignment.Center
        };

        // Checking the box sets Body's opacity to 0.7 and unchecking sets it back to 1; the header
        // itself is not faded.
        checkBox.Click += (s, e) =>
        {
            var tag = e.Source as CheckBox;

            if (tag != null && tag.IsChecked == true)
                Body.Opacity = 0.7;
            else
                Body.Opacity = 1;
        };

        return checkBox;
    }

    /// <summary>
    ///     入力方式ラジオボタンの追加
    /// </summary>
    /// <param name="panel">追加先のパネル</param>
    private void AddInputMethodRadioButtons(StackPanel panel)
    {
        // ローマ字ラジオボタン
        var romaRadio = new RadioButton
        {
            Content = "ローマ字",
            Style = (Style)FindResource("ExamMemoRadioStyle"),
            FontSize = 10,
            GroupName = "KeyboardStyle",
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 10, 0)
        };

        // The shared GroupName makes the two buttons mutually exclusive, and Checked fires only on
        // selection, so each handler switches the input method only when its own button becomes
        // selected.
        romaRadio.Checked += (s, e) =>
        {
            var radio = e.Source as RadioButton;

            if (radio != null && radio.IsChecked == true) InputUtil.SetInputMethodRoma();
        };

        panel.Children.Add(romaRadio);

        // かなラジオボタン
        var kanaRadio = new RadioButton
        {
            Content = "かな",
            Style = (Style)FindResource("ExamMemoRadioStyle"),
            FontSize = 10,
            GroupName = "KeyboardStyle",
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 10, 0)
        };

        kanaRadio.Checked += (s, e) =>
        {
            var radio = e.Source as RadioButton;

            if (radio != null && radio.IsChecked == true) InputUtil.SetInputMethodKana();
        };

        panel.Children.Add(kanaRadio);

        // 現在の入力方式に応じて初期状態を設定
        if (InputUtil.GetInputMethod() == InputMethodType.Roma)
            romaRadio.IsChecked = true;
        else
            kanaRadio.IsChecked = true;
    }

    /// <summary>
    ///     ヘッダーの×ボタン追加
    /// </summary>
    /// <param name="panel">追加先のパネル</param>
    private void AddCloseHeaderButton(StackPanel panel)
    {
        // The button is stored in CloseHeaderButton rather than a local, so the dialog keeps a
        // reference to it after the header is built.
        CloseHeaderButton = new Button
        {
            Name = "CloseHeaderButton",
            Content = "×",
            Width = 25,
            Height = 25,
            VerticalAlignment = VerticalAlignment.Center,
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Foreground = Brushes.White,
            FontSize = 16,
            FontWeight = FontWeights.Bold,
            Cursor = System.Windows.Input.Cursors.Hand
        };

        CloseHeaderButton.Click += (s, e) => { OnClose(); };

        panel.Children.Add(CloseHeaderButton);
    }
}
