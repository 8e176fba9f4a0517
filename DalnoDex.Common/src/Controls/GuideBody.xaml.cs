/*
 * Renders a GuideSetting as a vertical stack of rich-text paragraphs, base64 images with an
 * optional enlarged variant, and video players wired to VideoService.Current. Changing Guide or
 * either image-scaling flag rebuilds the whole body through UpdateGuide, while ShowTitle only
 * refreshes the title. UpdateGuide detaches the previous build's video handlers, clears
 * BodyStackPanel and adds one panel made by CreateOptionBox. A shared ScaleTransform holds the
 * inverse of WpfUtil.ViewBoxScale and is updated while the control is loaded.
 */
using DalnoDex.Common.Services;
using DalnoDex.Common.Utils;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.Setting;
using FontAwesome.WPF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DalnoDex.Common.Controls
{
	/// <summary>
	/// Interaction logic for GuideBody.xaml
	/// </summary>
	public partial class GuideBody : UserControl
	{

		public static readonly DependencyProperty GuideProperty
			= DependencyProperty.Register(nameof(Guide), typeof(GuideSetting), typeof(GuideBody),
				new PropertyMetadata(null, OnChanged));

		public GuideSetting Guide
		{
			get { return (GuideSetting)GetValue(GuideProperty); }
			set { SetValue(GuideProperty, value); }
		}

		/// <summary>
		/// Shared callback for Guide and both image-scaling flags: any change recreates every
		/// child, since each image picks its transform only when it is created.
		/// </summary>
		private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			GuideBody guide = (GuideBody)d;
			guide.UpdateGuide();
		}

		public static readonly DependencyProperty IsDisableImageScalingProperty
			= DependencyProperty.Register(nameof(IsDisableImageScaling), typeof(bool), typeof(GuideBody),
				new PropertyMetadata(false, OnChanged));

		public bool IsDisableImageScaling
		{
			get => (bool)GetValue(IsDisableImageScalingProperty);
			set => SetValue(IsDisableImageScalingProperty, value);
		}

		public static readonly DependencyProperty IsDisableStatementImageScalingProperty
			= DependencyProperty.Register(nameof(IsDisableStatementImageScaling), typeof(bool), typeof(GuideBody),
				new PropertyMetadata(false, OnChanged));

		public bool IsDisableStatementImageScaling
		{
			get => (bool)GetValue(IsDisableStatementImageScalingProperty);
			set => SetValue(IsDisableStatementImageScalingProperty, value);
		}

		public static readonly DependencyProperty ShowTitleProperty
			= DependencyProperty.Register(nameof(ShowTitle), typeof(bool), typeof(GuideBody),
				new PropertyMetadata(false, OnShowTitleChanged));

		public bool ShowTitle
		{
			get => (bool)GetValue(ShowTitleProperty);
			set => SetValue(ShowTitleProperty, value);
		}

		private static void OnShowTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			GuideBody guide = (GuideBody)d;
			guide.UpdateTitle();
		}

		/// <summary>
		/// Images reuse this one instance, so later UpdateScale calls resize them without a
		/// rebuild.
		/// </summary>
		public ScaleTransform ScaleTransform { get; } = new ScaleTransform();

		private IDisposable _subscribe;

		/// <summary>
		/// Removes the current body's video handlers from the shared VideoService.
		/// </summary>
		private Action _detachVideo;

		public GuideBody()
		{
			InitializeComponent();
			this.UpdateScale();
			this.Loaded += (object sender, RoutedEventArgs args) =>
			{
				// The guard keeps a single subscription if Loaded fires again without an Unloaded
				// in between; the UpdateScale after it picks up scale changes made while unloaded.
				if (this._subscribe is null)
				{
					this._subscribe = WpfUtil.ViewBoxScale.Subscribe((_) => this.UpdateScale());
				}
				this.UpdateScale();
			};
			this.Unloaded += (object sender, RoutedEventArgs args) =>
			{
				// Disposing and nulling lets the next Loaded subscribe anew.
				this._subscribe?.Dispose();
				this._subscribe = null;
			};
		}

		public void UpdateGuide()
		{
			// Old handlers are removed before the children are cleared, otherwise VideoService
			// would keep updating progress bars that are no longer shown.
			this._detachVideo?.Invoke();
			this._detachVideo = null;
			this.BodyStackPanel.Children.Clear();
			this.UpdateTitle();

			if (this.Guide is not null && this.Guide.Items is not null)
			{
				var statements = this.Guide.Items.ToList();
				var panel = this.CreateOptionBox(statements);
				this.BodyStackPanel.Children.Add(panel);
			}
		}

		private void UpdateTitle()
		{
			if (this.TitleTextBlock is null)
			{
				return;
			}

			this.TitleTextBlock.Visibility = Visibility.Visible;

			if (this.ShowTitle && !string.IsNullOrWhiteSpace(this.Guide?.Title))
			{
				this.TitleTextBlock.Text = this.Guide.Title;
				return;
			}

			this.TitleTextBlock.Text = string.Empty;
		}

		private void UpdateScale()
		{
			double scale = WpfUtil.ViewBoxScale.Value;
			// A scale under 0.01 in magnitude is ignored, keeping the previous factor instead of
			// dividing into infinity or extreme values; a scale of 2 gives ScaleX and ScaleY of
			// 0.5.
			if (Math.Abs(scale) < 0.01)
			{
				return;
			}
			this.ScaleTransform.ScaleX = 1 / scale;
			this.ScaleTransform.ScaleY = 1 / scale;
		}

		/// <summary>
		/// Adds one child group per statement in ascending Order; a fontSize of 0 or less leaves
		/// rich-text boxes at their inherited size.
		/// </summary>
		private StackPanel CreateOptionBox(List<Statement> statements, int fontSize = 0)
		{
			StackPanel panel = new StackPanel();
			panel.Orientation = Orientation.Vertical;

			foreach (var statement in statements.OrderBy(x => x.Order))
			{
				if (statement.Type == StatementType.Text)
				{
					// Blank text statements add nothing.
					if (!string.IsNullOrWhiteSpace(statement.Value))
					{
						RichTextBox rtb = CreateRichTextBox(statement.Value, true);
						rtb.Margin = new Thickness(-5, 0, 0, 5);
						if (fontSize > 0)
						{
							rtb.FontSize = fontSize;
						}
						panel.Children.Add(rtb);
					}
				}
				else if (statement.Type == StatementType.Image)
				{
					Image img = CreateImage(statement.Value);
					panel.Children.Add(img);

					// With an Expand image both images are added and only one is visible; the
					// minus button shows the original, the plus button the enlarged one.
					if (statement.Expand is not null)
					{
						Image zoomImage = CreateImage(statement.Expand);
						zoomImage.Visibility = Visibility.Collapsed;
						panel.Children.Add(zoomImage);

						StackPanel buttonPanel = new StackPanel()
						{
							HorizontalAlignment = HorizontalAlignment.Right,
							Orientation = Orientation.Horizontal
						};

						Button originalButton = new Button();
						var originalIcon = new FontAwesome.WPF.FontAwesome()
						{
							Margin = new Thickness(5),
							Icon = FontAwesomeIcon.Minus,
							Foreground = Brushes.Black,
							FontSize = 18
						};
						originalButton.Content = originalIcon;
						originalButton.Width = 50;
						// The original is shown first, so its button starts disabled; each click
						// disables the button for the visible image and paints the other button's
						// icon white.
						originalButton.IsEnabled = false;


						Button zoomButton = new Button();
						var zoomIcon = new FontAwesome.WPF.FontAwesome()
						{
							Margin = new Thickness(5),
							Icon = FontAwesomeIcon.Plus,
							FontSize = 18
						};
						zoomButton.Content = zoomIcon;
						zoomButton.Width = 50;

						originalButton.Click += (object sender, RoutedEventArgs e) =>
						{
							img.Visibility = Visibility.Visible;
							zoomImage.Visibility = Visibility.Collapsed;
							originalButton.IsEnabled = false;
							zoomButton.IsEnabled = true;
							zoomIcon.Foreground = Brushes.White;
							originalIcon.Foreground = Brushes.Black;
						};

						zoomButton.Click += (object sender, RoutedEventArgs e) =>
						{
							img.Visibility = Visibility.Collapsed;
							zoomImage.Visibility = Visibility.Visible;
							originalButton.IsEnabled = true;
							zoomButton.IsEnabled = false;
							originalIcon.Foreground = Brushes.White;
							zoomIcon.Foreground = Brushes.Black;
						};

						buttonPanel.Children.Add(originalButton);
						buttonPanel.Children.Add(zoomButton);

						panel.Children.Add(buttonPanel);
					}
				}
				else if (statement.Type == StatementType.Video)
				{
					// Each video statement hands its MediaElement to VideoService.Current, so with
					// several videos only the last one stays assigned.
					MediaElement m = new MediaElement()
					{
						Width = 400,
						Height = 300,
					};
					panel.Children.Add(m);

					Border progressWrapper = new Border()
					{
						Width = 400,
						Height = 5,
					};
					progressWrapper.SetResourceReference(Border.BackgroundProperty, "GrayColorBrush");
					panel.Children.Add(progressWrapper);

					var bar = new Rectangle()
					{
						Height = 5,
						Fill = Brushes.Red,
						HorizontalAlignment = HorizontalAlignment.Left
					};
					progressWrapper.Child = bar;

					// Bar width is position times the 400-pixel track, so a position of 0.25 draws
					// a 100-pixel bar.
					var action = new VideoService.ElapsedMethodDelegate(position =>
					{
						bar.Width = position * 400;
					});
					VideoService.Current.Elapsed += action;

					RoutedEventHandler ended = null;
					// Declared as null first so the lambda can unsubscribe itself; on end both
					// handlers are removed and the bar is filled to full width.
					ended = (object sender, RoutedEventArgs args) =>
					{
						VideoService.Current.Elapsed -= action;
						VideoService.Current.MediaEnded -= ended;
						bar.Width = 400;
					};
					VideoService.Current.MediaEnded += ended;
					// A rebuild drops the bar, so both handlers are detached then too.
					this._detachVideo += () =>
					{
						VideoService.Current.Elapsed -= action;
						VideoService.Current.MediaEnded -= ended;
					};

					VideoService.Current.MediaElement = m;
				}
				else
				{
					// Any other statement type throws, leaving the body empty because UpdateGuide
					// cleared it before building.
					throw new NotImplementedException();
				}
			}

			return panel;
		}

		private Image CreateImage(string value)
		{
			// Value must be base64 image data; a malformed string makes Convert.FromBase64String
			// throw FormatException.
			var bi = Convert.FromBase64String(value).ToBitmapImage();

			// The image is sized to its pixel dimensions; with either scaling flag set it gets the
			// shared inverse transform, otherwise an identity ScaleTransform, so at a view-box
			// scale of 2 a flagged 200-pixel image lays out at 100.
			return new Image()
			{
				Source = bi,
				Stretch = Stretch.Uniform,
				Width = bi.PixelWidth,
				Height = bi.PixelHeight,
				HorizontalAlignment = HorizontalAlignment.Left,
				Margin = new Thickness(0, 0, 0, 0),
				LayoutTransform = (this.IsDisableImageScaling || IsDisableStatementImageScaling)
					? this.ScaleTransform : new ScaleTransform()
			};
		}

		private RichTextBox CreateRichTextBox(string value, bool hasForegroundBinding = false)
		{
			// The HTML is converted to XAML text and parsed; the result must have a FlowDocument
			// root or the cast throws.
			var document = (FlowDocument)XamlReader.Parse(XamlUtil.ConvertFromHTML(value, true));

			var textBox = new RichTextBox()
			{
				Document = document,
				IsReadOnly = true,
				IsTabStop = false,
				BorderThickness = new Thickness(0),
				IsDocumentEnabled = false,
				Focusable = false,
				Cursor = Cursors.Arrow,
				Background = new SolidColorBrush(),
				FontFamily = FontUtil.Regular()
			};

			if (hasForegroundBinding)
			{
				// Binding to this control's Foreground lets the text colour follow the host
				// control.
				var b = new Binding(nameof(Foreground))
				{
					Source = this
				};

				textBox.SetBinding(TextBox.ForegroundProperty, b);
			}

			var width = new Binding(nameof(textBox.ActualWidth))
			{
				Source = textBox
			};

			// PageWidth tracks the box's ActualWidth so paragraphs wrap at the visible width.
			document.SetBinding(FlowDocument.PageWidthProperty, width);

			return textBox;
		}
	}
}
