/*
 * Main window code-behind that forwards preview key presses to the view model, keeps the
 * ScrollViewer at its end when a bound text block updates, and ties TsfUtil's Start and Stop to
 * the window's lifetime.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DalnoDex.Common.Utils;
using DalnoDex.Common.ViewModels;

namespace DalnoDex.FrontEnd.Zenledor.Views
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void TextBlock_OnTargetUpdated(object sender, DataTransferEventArgs e)
        {
            // Runs on each binding update of the text block, so the newest text stays in view.
            ScrollViewer.ScrollToEnd();
        }

        /// <summary>
        /// Hands the key to the view model's PreviewKeyDownCommand, which pages the vertical exam.
        /// </summary>
        private void Window_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            ((MainWindowViewModel)DataContext).PreviewKeyDownCommand.Execute(e);
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Started once per window and stopped on Closed, so Start and Stop stay paired.
            TsfUtil.Instance.Start();

            Closed += (sender, args) =>
            {
                TsfUtil.Instance.Stop();
            };
        }
    }
}
