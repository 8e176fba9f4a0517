/*
 * Plays the video whose path comes from a VideoViewModel and keeps a millisecond timeline slider
 * in step with playback. A timer made when media opens copies the position into the slider every
 * 0.1 s. The slider's change handler seeks only when slider and position differ by a second or
 * more, so timer updates never seek. Pressing the slider pauses playback and releasing it resumes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DalnoDex.Common.ViewModels;
using DalnoDex.Core.Utils;

namespace DalnoDex.FrontEnd.Zenledor.Views
{
    /// <summary>
    /// NewVideoView.xaml の相互作用ロジック
    /// </summary>
    public partial class NewVideoView : UserControl
    {
        private DispatcherTimer _timer;

        public NewVideoView()
        {
            InitializeComponent();
            this.Loaded += (sender, args) =>
            {
                // DataContext must be a VideoViewModel by load time, and new Uri throws on a
                // VideoPath it cannot parse; _timer stays null until media first opens.
                var info = (VideoViewModel)DataContext;
                MediaElement.Source = new Uri(info.VideoPath);
                MediaElement.Play();
                _timer?.Start();
            };
            this.Unloaded += (sender, args) =>
            {
                _timer?.Stop();
            };
        }

        private void PlayButton_OnClick(object sender, RoutedEventArgs e)
        {
            MediaElement.Play();
        }

        private void StopButton_OnClick(object sender, RoutedEventArgs e)
        {
            MediaElement.Pause();
        }

        private void TimelineSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider holds milliseconds, cast to int. Example: position 12.3 s with a
            // timer-set slider of 12,300 gives delta 0, so no seek; a drag to 45,000 gives delta
            // -32.7 s, so Position jumps to 45 s.
            var sliderTs = new TimeSpan(0, 0, 0, 0, (int)TimelineSlider.Value);
            var currentTs = MediaElement.Position;

            var delta = currentTs.Subtract(sliderTs);
            if (Math.Abs(delta.TotalSeconds) < 1)
                return;

            MediaElement.Position = sliderTs;
        }

        private void VolumeSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }

        private void MediaElement_OnMediaOpened(object sender, RoutedEventArgs e)
        {
            try
            {
                // NaturalDuration.TimeSpan throws when the media has no known duration; the empty
                // catch then leaves the slider maximum unset and creates no new timer.
                TimelineSlider.Maximum = MediaElement.NaturalDuration.TimeSpan.TotalMilliseconds;

                // A new timer is created each time media opens; the previous one is stopped first,
                // and the timer stops while the view is unloaded.
                _timer?.Stop();
                var timer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(0.1)
                };
                timer.Tick += (sender2, args) =>
                {
                    TimelineSlider.Value = MediaElement.Position.TotalMilliseconds;
                };
                _timer = timer;
                timer.Start();
            }
            catch
            {
            }
        }

        private void MediaElement_OnMediaEnded(object sender, RoutedEventArgs e)
        {
        }

        private void TimelineSlider_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MediaElement.Pause();
            Logger.Info("Seek Pause");
        }

        private void TimelineSlider_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MediaElement.Play();
            Logger.Info("Seek Play");
        }
    }
}
