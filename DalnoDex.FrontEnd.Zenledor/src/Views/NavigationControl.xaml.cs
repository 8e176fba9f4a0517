/*
 * Wraps a view's own XAML content inside a NavigationView step bar and, once loaded, marks the
 * step that matches the DataContext type. The steps run in the order consent, video, setting,
 * examination. Steps before the current one are painted solid primary with white borders. The
 * current step gets a left-to-right gradient sweep and brushes that fade from white to primary, or
 * from secondary to white. Examination is the fallback for any other DataContext, including null,
 * and only that step shows the logout button and ID panel. On the consent step every animation
 * starts one second later and the progress panel fades in.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DalnoDex.Common.ViewModels;
using DalnoDex.FrontEnd.Zenledor.ViewModels;

namespace DalnoDex.FrontEnd.Zenledor.Views
{
    public class NavigationControl : UserControl
    {
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);

            // The original content must be captured here, before Content is replaced with the
            // navigation view; otherwise it would be lost.
            var contentPresenter = new ContentPresenter { Content = Content };

            NavigationView navigationView;
            navigationView = new NavigationView();
            navigationView.Grid.Children.Add(contentPresenter);
            Color primaryColor = (Color)ColorConverter.ConvertFromString("#0b53ab");
            Color secondryColor = (Color)ColorConverter.ConvertFromString("#738ba9");
            var primaryBrush = new SolidColorBrush(primaryColor);
            // From here the navigation view is the control's visible root, and the original
            // content sits inside its Grid.
            Content = navigationView;


            // Styling waits for Loaded because it depends on DataContext; Loaded can fire more
            // than once, and each time builds fresh brushes and animations.
            Loaded += (sender, args) =>
            {
                var bg = new LinearGradientBrush();
                bg.StartPoint = new Point(0, 0);
                bg.EndPoint = new Point(1, 0);
                bg.GradientStops.Add(new GradientStop(primaryColor, 0D));
                // at1 and at2 both start at offset 0, so the bar begins white; animating both
                // toward 1 sweeps primary across from the left, with at2 leading and at1 trailing
                // by 0.1s. At t=0.5s, cubic ease-in-out puts at2 at 0.5 and at1 at 4×0.4³≈0.256,
                // so the bar is solid primary up to 0.256, blended up to 0.5 and white beyond
                // that.
                var at1 = new GradientStop(primaryColor, 0.0);
                var at2 = new GradientStop(Colors.White, 0.0);
                bg.GradientStops.Add(at1);
                bg.GradientStops.Add(at2);
                bg.GradientStops.Add(new GradientStop(Colors.White, 1D));
                var animationLinearBg = new System.Windows.Media.Animation.DoubleAnimation(1, TimeSpan.FromSeconds(1))
                {
                    EasingFunction = new System.Windows.Media.Animation.CubicEase()
                    { EasingMode = System.Windows.Media.Animation.EasingMode.EaseInOut },
                    BeginTime = TimeSpan.FromSeconds(0.1),
                };
                // On the consent step this makes at1 start at 1.1s; at2 starts at 1.0s.
                if (DataContext is ConsentViewModel)
                {
                    animationLinearBg.BeginTime += TimeSpan.FromSeconds(1.0);
                }
                at1.BeginAnimation(GradientStop.OffsetProperty, animationLinearBg);

                var animationLinearAt = new System.Windows.Media.Animation.DoubleAnimation(1, TimeSpan.FromSeconds(1))
                {
                    EasingFunction = new System.Windows.Media.Animation.CubicEase()
                    { EasingMode = System.Windows.Media.Animation.EasingMode.EaseInOut },
                };
                if (DataContext is ConsentViewModel)
                {
                    animationLinearAt.BeginTime += TimeSpan.FromSeconds(1.0);
                }
                at2.BeginAnimation(GradientStop.OffsetProperty, animationLinearAt);

                // Starts white and turns primary over 1–2s (2–3s on consent), as the gradient
                // sweep ends. One brush instance is shared by every property it is assigned to, so
                // all of them change together.
                var activeBrushColor = new SolidColorBrush(Colors.White);
                var activeAnimationV = new System.Windows.Media.Animation.ColorAnimation(primaryColor, TimeSpan.FromSeconds(1))
                {
                    BeginTime = TimeSpan.FromSeconds(1.0)
                };
                if (DataContext is ConsentViewModel)
                {
                    activeAnimationV.BeginTime += TimeSpan.FromSeconds(1.0);
                }
                activeBrushColor.BeginAnimation(SolidColorBrush.ColorProperty, activeAnimationV);

                // The same timing as the active brush, but it fades from the secondary colour to
                // white; it drives both borders and the icon.
                var notActiveBrushColor = new SolidColorBrush(secondryColor);
                var notActiveAnimationV = new System.Windows.Media.Animation.ColorAnimation(Colors.White, TimeSpan.FromSeconds(1))
                {
                    BeginTime = TimeSpan.FromSeconds(1.0)
                };
                if (DataContext is ConsentViewModel)
                {
                    notActiveAnimationV.BeginTime += TimeSpan.FromSeconds(1.0);
                }
                notActiveBrushColor.BeginAnimation(SolidColorBrush.ColorProperty, notActiveAnimationV);
                // Hidden by default; only the examination branch below shows them again.
                navigationView.LogoutButton.Visibility = Visibility.Collapsed;
                navigationView.IdPanel.Visibility = Visibility.Collapsed;


                if (DataContext is ConsentViewModel)
                {
                    var progressOpacity = new System.Windows.Media.Animation.DoubleAnimation(1, TimeSpan.FromSeconds(0.75))
                    { BeginTime = TimeSpan.FromSeconds(0.25) };
                    // The opacity animation has no From value, so it starts from this base value
                    // of 0 and fades to 1 between 0.25s and 1s.
                    navigationView.ProgressPanel.Opacity = 0;
                    navigationView.ProgressPanel.BeginAnimation(OpacityProperty, progressOpacity);
                    navigationView.Rectangle1.Background = bg;
                    navigationView.Rectangle1.BorderBrush = notActiveBrushColor;
                    navigationView.Consent.Background = activeBrushColor;
                    navigationView.Consent.BorderBrush = notActiveBrushColor;
                    navigationView.Icon1.Foreground = notActiveBrushColor;
                }
                else
                {
                    // Consent is already behind the user on every later step, so it is drawn solid
                    // with white borders.
                    navigationView.Rectangle1.Background = primaryBrush;
                    navigationView.Rectangle1.BorderBrush = Brushes.White;
                    navigationView.Consent.Background = primaryBrush;
                    navigationView.Consent.BorderBrush = Brushes.White;
                    navigationView.Icon1.Foreground = Brushes.White;

                    if (DataContext is VideoViewModel)
                    {
                        navigationView.Rectangle2.Background = bg;
                        navigationView.Rectangle2.BorderBrush = notActiveBrushColor;
                        navigationView.Video.Background = activeBrushColor;
                        navigationView.Video.BorderBrush = notActiveBrushColor;
                        navigationView.Icon2.Foreground = notActiveBrushColor;
                    }
                    else
                    {
                        navigationView.Video.Background = primaryBrush;
                        navigationView.Video.BorderBrush = Brushes.White;
                        navigationView.Rectangle2.Background = primaryBrush;
                        navigationView.Rectangle2.BorderBrush = Brushes.White;
                        navigationView.Icon2.Foreground = Brushes.White;

                        if (DataContext is UserSettingViewModel)
                        {
                            navigationView.Rectangle3.Background = bg;
                            navigationView.Rectangle3.BorderBrush = notActiveBrushColor;
                            navigationView.Setting.Background = activeBrushColor;
                            navigationView.Setting.BorderBrush = notActiveBrushColor;
                            navigationView.Icon3.Foreground = notActiveBrushColor;
                        }
                        else
                        {
                            navigationView.Setting.Background = primaryBrush;
                            navigationView.Setting.BorderBrush = Brushes.White;
                            navigationView.Rectangle3.Background = primaryBrush;
                            navigationView.Rectangle3.BorderBrush = Brushes.White;
                            navigationView.Icon3.Foreground = Brushes.White;


                            // Reached for any DataContext other than the three above, so
                            // examination is the current step here.
                            navigationView.Rectangle4.Background = bg;
                            navigationView.Rectangle4.BorderBrush = notActiveBrushColor;
                            navigationView.Examination.Background = activeBrushColor;
                            navigationView.Examination.BorderBrush = notActiveBrushColor;
                            navigationView.Icon4.Foreground = notActiveBrushColor;
                            navigationView.LogoutButton.Visibility = Visibility.Visible;
                            navigationView.IdPanel.Visibility = Visibility.Visible;
                        }
                    }
                }
            };
        }

    }
}
