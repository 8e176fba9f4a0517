using System;
using System.Windows;
using DalnoDex.Common.ViewModels;
using Logger = DalnoDex.Core.Utils.Logger;

namespace DalnoDex.FrontEnd.DalreVel.Views
{
    /// <summary>
    /// ランディングページを表示する。ページのスクリプトは MenuHost (window.external) を呼ぶ
    /// </summary>
    public partial class WebView
    {
        public WebView()
        {
            InitializeComponent();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(e.NewValue is WebViewModel viewModel))
            {
                return;
            }
            try
            {
                Browser.ObjectForScripting = viewModel.MenuHost;
                Browser.Navigate(new Uri(viewModel.Url));
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                viewModel.Error();
            }
        }
    }
}
