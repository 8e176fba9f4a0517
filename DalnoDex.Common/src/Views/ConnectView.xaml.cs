/*
 * WPF user control that loads its XAML, then queues a step to focus the IP text box and select its
 * text.
 */
using System.Windows.Controls;

namespace DalnoDex.Common.Views;

/// <summary>
/// ConnectView.xaml の相互作用ロジック
/// </summary>
public partial class ConnectView : UserControl
{
    public ConnectView()
    {
        InitializeComponent();

        // ビュー表示後にIP入力欄へフォーカスを設定
        Dispatcher.BeginInvoke(() =>
        {
            IpAddressTextBox.Focus();
            // Selecting all lets typing overwrite any existing text.
            IpAddressTextBox.SelectAll();
        });
    }
}
