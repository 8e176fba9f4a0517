/*
 * Shows a confirmation panel whose content comes from the entry in Setting.Text.dialog keyed by
 * Mode. A change to either property rebuilds the panel from that entry: title, message, which
 * buttons show, button width, icon, button labels and the curtain colour. It is hidden while no
 * entry matches. OK and Cancel clicks are forwarded to an ExamViewModel when that is the
 * DataContext, and do nothing otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DalnoDex.Common.ViewModels;
using DalnoDex.Core.Models.Setting;

namespace DalnoDex.Common.Controls
{
    /// <summary>
    /// ConfirmDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class ConfirmDialog : UserControl
    {
        public ConfirmDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The default is null, so OnChanged first runs only when a value is assigned; until then
        /// the control keeps its initial visibility.
        /// </summary>
        public static readonly DependencyProperty SettingProperty =
            DependencyProperty.Register(nameof(Setting), typeof(Setting), typeof(ConfirmDialog),
                new PropertyMetadata(default, OnChanged));

        public Setting Setting
        {
            get => (Setting)GetValue(SettingProperty);
            set => SetValue(SettingProperty, value);
        }
        /// <summary>
        /// Mode is the key looked up in Setting.Text.dialog; changing it alone is enough to switch
        /// the panel to another entry.
        /// </summary>
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register(nameof(Mode), typeof(string), typeof(ConfirmDialog),
                new PropertyMetadata(default, OnChanged));

        public string Mode
        {
            get => (string)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }

        /// <summary>
        /// The same handler serves both properties, so the dialog refreshes whenever either Setting
        /// or Mode changes.
        /// </summary>
        static private void OnChanged(DependencyObject s, DependencyPropertyChangedEventArgs ev)
        {
            (s as ConfirmDialog).OnChanged();
        }

        private void OnChanged()
        {
            // A missing setting, mode, or entry for this mode hides the dialog instead of showing
            // stale text.
            if (Setting == null|| Mode == null || Setting.Text.dialog.GetValueOrDefault(Mode) == null)
            {
                Visibility = Visibility.Collapsed;
                return;
            }
            Visibility = Visibility.Visible;

            // The check above has already found a non-null entry for Mode, so this indexer finds
            // the key.
            var dialog = Setting.Text.dialog[Mode];

            Title.Content = dialog.title;
            Message.Text = dialog.message;
            // Button のトグルをしてやる
            var flags = dialog.flags.Split(',');
            // The flags are compared as exact strings after splitting on commas. For example,
            // "1,2" shows both buttons, while "12" shows neither.
            if (flags.Contains("1") || flags.Contains("4")) OkButton.Visibility = Visibility.Visible;
            else OkButton.Visibility = Visibility.Collapsed;
            if (flags.Contains("2") || flags.Contains("8")) CancelButton.Visibility = Visibility.Visible;
            else CancelButton.Visibility = Visibility.Collapsed;

            // width を OK, Cancel ボタンの広さを設定する
            if (double.TryParse(dialog.button_width, out var width) && width >= 0)
            {
                // The width is applied only when button_width parses as a number of at least 0.
                // Otherwise the buttons keep whatever width an earlier refresh gave them.
                OkButton.Width = width;
                CancelButton.Width = width;
            }
            // アイコンを設定する
            InfoIcon.Visibility = Visibility.Collapsed;
            // Both icons are reset first so at most one shows; any icon value other than "info" or
            // "alert" shows none.
            WarningIcon.Visibility = Visibility.Collapsed;
            if (dialog.icon == "info")  InfoIcon.Visibility = Visibility.Visible;
            else if (dialog.icon == "alert") WarningIcon.Visibility = Visibility.Visible;


            // 設定されていれば、ボタンのラベル上書き
            if (dialog.ok_label != null) OkButton.Content = dialog.ok_label;   // 標準は OK
            // yes_label is applied after ok_label, so yes_label wins when both are set; no_label
            // likewise overrides cancel_label. A label left null keeps the previous Content.
            if (dialog.yes_label != null) OkButton.Content = dialog.yes_label; // 標準は 肯定（行く)
            if (dialog.cancel_label != null) CancelButton.Content = dialog.cancel_label; // 標準は キャンセル
            if (dialog.no_label != null) CancelButton.Content = dialog.no_label;  // 標準は 否定（やめる）
            // カーテン設定
            if (dialog.opacity == 1)
            {
                // Only an opacity of exactly 1 selects DarkGray. Any other value gets the fixed
                // colour below, and the opacity number itself is never used as an alpha.
                Curtain.Background = Brushes.DarkGray;
            }
            else
            {
                var o = ColorConverter.ConvertFromString("#90000000");
                if (o != null)
                {
                    Curtain.Background = new SolidColorBrush((Color)o);
                }
            }
        }

        /// <summary>
        /// The buttons answer the exam's open dialog; the logic then clears Dialog, which hides
        /// this control through the Mode binding.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as ExamViewModel)?.OkDialog();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as ExamViewModel)?.CancelDialog();
        }
    }
}
