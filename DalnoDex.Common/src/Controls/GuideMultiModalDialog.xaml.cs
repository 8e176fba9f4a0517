/*
 * Modal form of the multi-guide dialog, with the same Context and Logic handling and
 * GuideMultiDialogPresenter rendering, but closing is routed through ModalDialogBase's OnClose.
 * Populating from a context also sets the inherited Title and ThemeColor and the header
 * background. Scroll positions are saved through GuideViewStateCoordinator when the context is
 * cleared and restored after each rebuild.
 */
using DalnoDex.Common.Models;
using DalnoDex.Core.Domains.Logic;
using System.Windows;
using System.Windows.Media;

namespace DalnoDex.Common.Controls
{
	/// <summary>
	/// GuideMultiModalDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class GuideMultiModalDialog : ModalDialogBase
	{
		#region DependencyProperties

		public static readonly DependencyProperty ContextProperty
			= DependencyProperty.Register(
				nameof(Context),
				typeof(GuideMultiContext),
				typeof(GuideMultiModalDialog),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnContextChanged));

		public GuideMultiContext Context
		{
			get => (GuideMultiContext)GetValue(ContextProperty);
			set => SetValue(ContextProperty, value);
		}

		private static void OnContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = (GuideMultiModalDialog)d;

			if (e.NewValue is GuideMultiContext context)
			{
				control.Visibility = Visibility.Visible;
				control.UpdateFromContext(context);
			}
			else
			{
				GuideViewStateCoordinator.SaveMultiScrollPosition(
					e.OldValue as GuideMultiContext,
					control.TabsScrollViewer,
					control.ContentScrollViewer);
				control.Visibility = Visibility.Collapsed;
				control._presenter.ClearMemoContext();
			}
		}

		public static readonly DependencyProperty LogicProperty
			= DependencyProperty.Register(
				nameof(Logic),
				typeof(IExaminationLogic),
				typeof(GuideMultiModalDialog),
				new PropertyMetadata(null, OnLogicChanged));

		public IExaminationLogic Logic
		{
			get => (IExaminationLogic)GetValue(LogicProperty);
			set => SetValue(LogicProperty, value);
		}

		private static void OnLogicChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = (GuideMultiModalDialog)d;
			// Skips the rebuild when Logic arrives before _presenter is assigned or while no
			// context is shown.
			if (control._presenter != null && control.Context != null)
			{
				control.UpdateFromContext(control.Context);
			}
		}

		#endregion

		private readonly GuideMultiDialogPresenter _presenter;

		public GuideMultiModalDialog()
		{
			InitializeComponent();

			_presenter = new GuideMultiDialogPresenter(Tabs, GuideControl, ZoomControl, ContentScrollViewer);
		}

		protected override void OnClose()
		{
			// Offsets are saved first; clearing Context then triggers OnContextChanged's collapse
			// path and writes null back through the two-way binding.
			GuideViewStateCoordinator.SaveMultiScrollPosition(Context, TabsScrollViewer, ContentScrollViewer);
			Context = null;
		}

		private void UpdateFromContext(GuideMultiContext context)
		{
			if (context?.GuideSetting?.MultiList == null)
			{
				return;
			}

			// HeaderTitle wins when it has visible text; a whitespace-only HeaderTitle falls back
			// to Title.
			Title = string.IsNullOrWhiteSpace(context.HeaderTitle) ? context.Title : context.HeaderTitle;
			// Only SolidColorBrush values are applied, as ThemeColor takes their Color; any other
			// brush type leaves the header and theme colour as they were.
			if (context.FrameBrush is SolidColorBrush frameBrush)
			{
				ThemeColor = frameBrush.Color;
				if (HeaderBorder != null)
				{
					HeaderBorder.Background = frameBrush;
				}
			}

			if (context.ButtonBrush is SolidColorBrush buttonBrush)
			{
				CloseButton.Background = buttonBrush;
				CloseButton.BorderBrush = buttonBrush;
			}

			if (context.TabBrush is SolidColorBrush cb)
			{
				UpdateThemeColorBrush(cb);
			}

			// Presenter content is rebuilt before the scroll restore so the offsets apply to the
			// new content; FindResource throws if the style is missing.
			var toggleStyle = (Style)FindResource("ToggleButtonStyle3");
			_presenter.UpdateContext(context, Logic, toggleStyle);
			GuideViewStateCoordinator.RestoreMultiScrollPosition(
				context,
				TabsScrollViewer,
				ContentScrollViewer,
				Dispatcher);
		}

		private void UpdateThemeColorBrush(SolidColorBrush brush)
		{
			if (Resources.Contains("ThemeColorBrush"))
			{
				Resources["ThemeColorBrush"] = brush;
			}
		}
	}
}
