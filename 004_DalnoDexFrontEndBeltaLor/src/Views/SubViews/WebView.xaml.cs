using System;
using System.Windows;
using System.Windows.Controls;
using DalnoDex.Common.ViewModels;

namespace DalnoDex.FrontEnd.BeltaLor.Views.SubViews
{
    /// <summary>
    /// Landing screen (WebViewModel): shows the page at Url, with the view model's MenuHost as the
    /// object the page's script calls (window.external).
    /// </summary>
    public partial class WebView : UserControl
    {
        public WebView()
        {
            InitializeComponent();
        }

        private void WebView_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is WebViewModel viewModel)
            {
                try
                {
                    Browser.ObjectForScripting = viewModel.MenuHost;
                    Browser.Navigate(viewModel.Url);
                }
                catch (Exception)
                {
                    // A page that cannot be opened is reported through the view model's ErrorEvent.
                    viewModel.Error();
                }
            }
        }
    }
}
