/*
 * Shows a multi-guide dialog while Context holds a GuideMultiContext and collapses it when Context
 * becomes null. A GuideMultiDialogPresenter built over the tab, guide, zoom and content elements
 * does the rendering, while this control applies the context's brushes and hands scroll positions
 * to GuideViewStateCoordinator: saved when the context is cleared, restored after each rebuild.
 */
using DalnoDex.Common.Models;
using DalnoDex.Core.Domains.Logic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DalnoDex.Common.Controls
{
	/// <summary>
	/// GuideMultiDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class GuideMultiDialog : UserControl
	{
		#region DependencyProperties

		public static readonly DependencyProperty ContextProperty
			= DependencyProperty.Register(
				nameof(Context),
				typeof(GuideMultiContext),
				typeof(GuideMultiDialog),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnContextChanged));

		public GuideMultiContext Context
		{
			get => (GuideMultiContext)GetValue(ContextProperty);
			set => SetValue(ContextProperty, value);
		}

		private static void OnContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = (GuideMultiDialog)d;

			if (e.NewValue is GuideMultiContext context)
			{
				control.Visibility = Visibility.Visible;
				control.UpdateFromContext(context);
			}
			else
			{
				// e.OldValue is the context being closed, so its scroll offsets are saved before
				// the control collapses and the presenter drops its memo context.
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
				typeof(GuideMultiDialog),
				new PropertyMetadata(null, OnLogicChanged));

		public IExaminationLogic Logic
		{
			get => (IExaminationLogic)GetValue(LogicProperty);
			set => SetValue(LogicProperty, value);
		}

		private static void OnLogicChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = (GuideMultiDialog)d;
			// Skips the rebuild when Logic arrives before _presenter is assigned or while no
			// context is shown.
			if (control._presenter != null && control.Context != null)
			{
				control.UpdateFromContext(control.Context);
			}
		}

		#endregion

		private readonly GuideMultiDialogPresenter _presenter;

		public GuideMultiDialog()
		{
			InitializeComponent();

			CloseButton.Click += (object sender, RoutedEventArgs args) =>
			{
				GuideViewStateCoordinator.SaveMultiScrollPosition(Context, TabsScrollViewer, ContentScrollViewer);
				// Clearing Context runs OnContextChanged's collapse path and, through the two-way
				// default binding, writes null back to the bound source.
				Context = null;
			};

			_presenter = new GuideMultiDialogPresenter(Tabs, GuideControl, ZoomControl, ContentScrollViewer);
		}

		private void UpdateFromContext(GuideMultiContext context)
		{
			if (context?.GuideSetting?.MultiList == null)
			{
				return;
			}

			Border.BorderBrush = context.FrameBrush;
			CloseButton.BorderBrush = context.ButtonBrush;
			CloseButton.Background = context.ButtonBrush;

			if (context.TabBrush is SolidColorBrush cb)
			{
				UpdateThemeColorBrush(cb);
			}

			// FindResource throws if the style key cannot be resolved; the presenter fills the
			// content before the scroll positions are restored.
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
			// Only replaces an entry already present in this control's own Resources; otherwise
			// the brush is ignored.
			if (Resources.Contains("ThemeColorBrush"))
			{
				Resources["ThemeColorBrush"] = brush;
			}
		}
	}
}
