using System;
using System.Windows;
using System.Windows.Controls;
using DalnoDex.Common.ViewModels;
using DalnoDex.Core.Utils;

namespace DalnoDex.Common.Views
{
    /// <summary>
    /// Web page for a WebViewModel: it opens the view model's Url, and the page calls the
    /// view model's MenuHost through window.external.
    /// </summary>
    public partial class WebView : UserControl
    {
        public WebView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is not WebViewModel viewModel)
                return;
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
