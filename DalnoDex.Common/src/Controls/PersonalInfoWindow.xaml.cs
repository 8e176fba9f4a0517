/*
 * A confirmation dialog that shows two names with their readings and an optional birthday. It
 * reports OK as true and Cancel as false through DialogResult. Setting BirthDayText to null or
 * empty hides the birthday block. SetMessage then chooses its wording from that block's
 * visibility, so set BirthDayText before calling SetMessage.
 */
using System.Text;
using System.Windows;

namespace DalnoDex.Common.Controls
{
	/// <summary>
	/// 個人情報照会ウインドウ
	/// </summary>
	public partial class PersonalInfoWindow : Window
	{
		public PersonalInfoWindow()
		{
			InitializeComponent();

			this.OkButton.Click += (object sender, RoutedEventArgs args) =>
			{
				// When the window was opened with ShowDialog, this is the value ShowDialog returns
				// to the caller.
				this.DialogResult = true;
				this.Close();
			};

			this.CancelButton.Click += (object sender, RoutedEventArgs args) =>
			{
				this.DialogResult = false;
				this.Close();
			};
		}

		/// <summary>
		/// 氏名が表示されるラベルの中身
		/// </summary>
		public string FirstNameText
		{
			get
			{
				// The cast assumes Content holds a string or null; any other Content object throws
				// InvalidCastException.
				return (string)this.FirstNameLabel.Content;
			}
			set
			{
				this.FirstNameLabel.Content = value;
			}
		}

		/// <summary>
		/// 氏名のルビが表示されるラベルの中身
		/// </summary>
		public string FirstNameRubyText
		{
			get
			{
				return (string)this.FirstNameRubyLabel.Content;
			}
			set
			{
				this.FirstNameRubyLabel.Content = value;
			}
		}

		/// <summary>
		/// 組織名が表示されるラベルの中身
		/// </summary>
		public string FamilyNameText
		{
			get
			{
				return (string)this.FamilyNameLabel.Content;
			}
			set
			{
				this.FamilyNameLabel.Content = value;
			}
		}

		/// <summary>
		/// 組織名のルビが表示されるラベルの中身
		/// </summary>
		public string FamilyNameRubyText
		{
			get
			{
				return (string)this.FamilyNameRubyLabel.Content;
			}
			set
			{
				this.FamilyNameRubyLabel.Content = value;
			}
		}

		/// <summary>
		/// 警告メッセージが表示されるブロックの中身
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
		/// 生年月日が表示されるブロックの中身
		/// </summary>
		public string BirthDayText
		{
			get
			{
				return (string)this.BirthdayLabel.Content;
			}
			set
			{
				// Null or empty hides the whole block and stores "", so the getter returns "" in
				// that case, not null.
				if (string.IsNullOrEmpty(value))
				{
					this.BrithdayBlock.Visibility = Visibility.Collapsed;
					this.BirthdayLabel.Content = "";
				}
				else
				{
					this.BrithdayBlock.Visibility = Visibility.Visible;
					this.BirthdayLabel.Content = value;
				}
			}
		}

		/// <summary>
		/// The branch follows the block's visibility, not the label text, so it reflects the last
		/// BirthDayText assignment.
		/// </summary>
		public void SetMessage()
		{
			// 名字と生年月日のどちらかわからない状態では、安全側に倒す
			// 氏名と生年月日のどちらかがわからない状態も安全側に倒す
			var sb = new StringBuilder();
			if (this.BrithdayBlock.Visibility == Visibility.Visible)
			{
				// 氏名、生年月日の情報のため、この情報は受検生本人限定情報であることを表す
				sb.Append("表示された氏名、生年月日に相違がないかご確認ください");
				sb.Append("\n\n");
				sb.Append("相違なければ[OK]ボタンをクリックしてください。");
				sb.Append("\n");
				sb.Append("ご本人以外の情報が表示されている場合は、試験監督員にお声がけください。");
				sb.Append("\n");
				sb.Append("試験監督員の指示に従い[キャンセル]をクリックしてください。");
			}
			else
			{
				// 組織名、氏名の情報のため、 組織によっては他人との共通利用の情報があるかもしれないので、その旨表示しておく
				sb.Append("表示された氏名とご自身の氏名に相違ないかご確認ください。");
				sb.Append("\n\n");
				sb.Append("相違なければ[OK]ボタンをクリックしてください。");
				sb.Append("\n");
				sb.Append("ご本人以外の氏名が表示されている場合は、試験監督員にお声がけください。");
				sb.Append("\n");
				sb.Append("試験監督員の指示に従い[キャンセル]をクリックしてください。");
			}
			// This replaces any text set earlier through MessageText.
			this.Message.Text = sb.ToString();
		}
	}
}
