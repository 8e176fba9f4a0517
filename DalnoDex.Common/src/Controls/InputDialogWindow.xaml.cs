/*
 * A prompt for a hidden entry. OK or the Return key closes the window, and the caller then reads
 * InputText. Cancel shuts down the whole application instead of returning. Title, message and
 * input are properties that pass straight through to the named controls.
 */
using System.Windows;
using System.Windows.Input;

namespace DalnoDex.Common.Controls
{
	/// <summary>
	/// パスワードなどを入力させるウインドウ
	/// </summary>
	public partial class InputDialogWindow : Window
	{
		public InputDialogWindow()
		{
			InitializeComponent();

			// No DialogResult is set, so the caller learns the outcome only by reading InputText
			// after the window closes.
			this.OkButton.Click += (object sender, RoutedEventArgs args) =>
			{
				this.Close();
			};

			this.CancelButton.Click += (object sender, RoutedEventArgs args) =>
			{
				// ログイン画面なので、アプリケーションを終了する
				Application.Current.Shutdown();
			};

			this.TextBox.KeyDown += (object sender, KeyEventArgs args) =>
			{
				// これらキーを押したらOKボタンクリックと同じ効果にする
				if (args.Key == Key.Return || args.Key == Key.Return)
				{
					// Marking the key as handled keeps Return from reaching other handlers once
					// the window starts closing.
					args.Handled = true;
					this.Close();
				}
			};
		}

		/// <summary>
		/// 画面の上に表示されているタイトル
		/// </summary>
		public string TitleText
		{
			get
			{
				return (string)this.TitleLabel.Content;
			}
			set
			{
				this.TitleLabel.Content = value;
			}
		}

		/// <summary>
		/// メッセージ
		/// </summary>
		public string MessageText
		{
			get
			{
				return this.Message.Text;
			}
			set
			{
				this.Message.Text = value;
			}
		}

		/// <summary>
		/// 入力欄に入力された文字列
		/// </summary>
		public string InputText
		{
			get
			{
				// The Password property is read, so the value never comes from a Text property.
				return this.TextBox.Password;
			}
			set
			{
				this.TextBox.Password = value;
			}
		}

		public bool FocusTextBox()
		{
			return this.TextBox.Focus();
		}
	}
}
