/*
 * Wraps a WPF MediaElement in a player control. Dependency properties (source, loop settings,
 * play-button mode, seekability, volume controls) shape how it plays, and the control tracks its
 * own Stopped/Paused/Playing State, mirrored into IsPlaying. Play, Pause, Stop and Close change
 * that state under _lockObject. A 100 ms DispatcherTimer polls MediaElement.Position and animates
 * TimelineSlider toward it; when Seekable, slider clicks and thumb drags push the slider value
 * back into the media position. When media ends, _Ended counts the loop, decides whether to
 * rewind, pause or stop, and recomputes Playable; unloading the control calls Close, which ends
 * everything and raises Closed.
 */
namespace DalnoDex.Common.Controls
{
    using DalnoDex.Core.Models.Examination.Statements;
    using DalnoDex.Core.Utils;
    using Reactive.Bindings;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;

    /// <summary>
    ///     MediaPlayer.xaml の相互作用ロジック
    /// </summary>
    public partial class MediaPlayer
    {
        #region DependencyProperty

        #region Source

        /// <summary>
        /// Source is forwarded straight to MediaElement by the change callback; the null default
        /// means no media is loaded until it is set.
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register(
                nameof(Source), typeof(Uri), typeof(MediaPlayer),
                new PropertyMetadata(null, PropertyChangedCallback));

        public Uri Source
        {
            get => (Uri)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MediaPlayer self = (MediaPlayer)d;

            self.MediaElement.Source = (Uri)e.NewValue;
        }

        #endregion Source

        #region IsPlaying

        /// <summary>
        /// IsPlaying is written by Play, Pause and _Stop after their MediaElement call, and every
        /// change recomputes Playable through the callback.
        /// </summary>
        public static readonly DependencyProperty IsPlayingProperty =
            DependencyProperty.Register(
                nameof(IsPlaying), typeof(bool), typeof(MediaPlayer),
                new PropertyMetadata(false, IsPlayingPropertyChangedCallback));

        public bool IsPlaying
        {
            get => (bool)GetValue(IsPlayingProperty);
            set => SetValue(IsPlayingProperty, value);
        }

        private static void IsPlayingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MediaPlayer self = (MediaPlayer)d;

            self.UpdatePlayable();
        }

        #endregion IsPlaying

        #region Playbtn

        /// <summary>
        /// Playbtn picks autoplay and end-of-media behaviour: Disable autoplays after MediaOpened
        /// and pauses or rewinds at the end, while any other value waits for the buttons and stops
        /// at the end.
        /// </summary>
        public static readonly DependencyProperty PlaybtnProperty =
            DependencyProperty.Register(
                nameof(Playbtn), typeof(MediaPlaybtnType), typeof(MediaPlayer),
                new PropertyMetadata(MediaPlaybtnType.Enable, PlaybtnPropertyChangedCallback));

        public MediaPlaybtnType Playbtn
        {
            get => (MediaPlaybtnType)GetValue(PlaybtnProperty);
            set => SetValue(PlaybtnProperty, value);
        }

        #region PlaybtnPropertyChangedCallback

        private static void PlaybtnPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion PlaybtnPropertyChangedCallback

        #endregion Playbtn

        #region Wait

        /// <summary>
        /// Seconds to wait before autoplay after MediaOpened; used only when Playbtn is Disable,
        /// and 0 or less means no delay.
        /// </summary>
        public static readonly DependencyProperty WaitProperty =
            DependencyProperty.Register(
                nameof(Wait), typeof(double), typeof(MediaPlayer),
                new PropertyMetadata(0.0));

        public double Wait
        {
            get => (double)GetValue(WaitProperty);
            set => SetValue(WaitProperty, value);
        }

        #endregion Wait

        #region Loop

        /// <summary>
        /// With Enable, LoopCount 0 loops without limit and LoopCount N allows N plays in total;
        /// Disable ends after one play.
        /// </summary>
        public static readonly DependencyProperty LoopProperty =
            DependencyProperty.Register(
                nameof(Loop), typeof(MediaLoopType), typeof(MediaPlayer),
                new PropertyMetadata(MediaLoopType.Disable));

        public MediaLoopType Loop
        {
            get => (MediaLoopType)GetValue(LoopProperty);
            set => SetValue(LoopProperty, value);
        }

        #endregion Loop

        #region LoopCount

        /// <summary>
        /// 0 means unlimited when Loop is Enable, yet counts as a limit of one play in
        /// UpdatePlayable when Loop is Disable.
        /// </summary>
        public static readonly DependencyProperty LoopCountProperty =
            DependencyProperty.Register(
                nameof(LoopCount), typeof(int), typeof(MediaPlayer),
                new PropertyMetadata(0, LoopCountPropertyChangedCallback));


        public int LoopCount
        {
            get => (int)GetValue(LoopCountProperty);
            set => SetValue(LoopCountProperty, value);
        }

        #region LoopCountPropertyChangedCallback

        private static void LoopCountPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion LoopCountPropertyChangedCallback

        #endregion LoopCount

        #region MediaType

        public static readonly DependencyProperty MediaTypeProperty =
            DependencyProperty.Register(
                nameof(MediaType), typeof(MediaType), typeof(MediaPlayer),
                new PropertyMetadata(MediaType.Movie, MediaTypePropertyChangedCallback));

        public MediaType MediaType
        {
            get => (MediaType)GetValue(MediaTypeProperty);
            set => SetValue(MediaTypeProperty, value);
        }

        private static void MediaTypePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MediaPlayer self = (MediaPlayer)d;

            // Scrubbing (drawing frames while seeking) is turned on only for Movie.
            self.MediaElement.ScrubbingEnabled = ((MediaType)e.NewValue == MediaType.Movie);
        }

        #endregion MediaType

        #region Playable

        /// <summary>
        /// Read-only from outside; recomputed by UpdatePlayable when IsPlaying or CurrentLoopCount
        /// changes and forced to false by _Ended once the allowed plays are used up.
        /// </summary>
        public static readonly DependencyProperty PlayableProperty =
            DependencyProperty.Register(
                nameof(Playable), typeof(bool), typeof(MediaPlayer),
                new PropertyMetadata(true));

        public bool Playable
        {
            get => (bool)GetValue(PlayableProperty);
            private set => SetValue(PlayableProperty, value);
        }

        /// <summary>
        /// For non-seekable media, replay is refused while playing and capped by the loop count;
        /// for seekable media Playable is left as it is and only the play/pause icon is swapped.
        /// </summary>
        private void UpdatePlayable()
        {
            if (!Seekable)
            {
                // 再生中は再生不可
                if (IsPlaying)
                {
                    Playable = false;
                    return;
                }

                // 無限ループの場合は、再生可
                if (LoopCount == 0 && Loop == MediaLoopType.Enable)
                {
                    Playable = true;
                    return;
                }

                // ループ回数以上は再生不可
                if (CurrentLoopCount >= ((LoopCount == 0) ? 1 : LoopCount))
                {
                    Playable = false;
                    return;
                }
                Playable = true;
                return;
            }

            PlayIcon.Icon = IsPlaying ? FontAwesome.WPF.FontAwesomeIcon.Pause : FontAwesome.WPF.FontAwesomeIcon.Play;
        }

        #endregion Playable

        #region VolumeCtrl

        public static DependencyProperty VolumeCtrlProperty =
            DependencyProperty.Register(
                nameof(VolumeCtrl), typeof(VolumeCtrlType), typeof(MediaPlayer),
                new PropertyMetadata(VolumeCtrlType.Enable,
                    VolumeCtrlPropertyChangedCallback));

        public VolumeCtrlType VolumeCtrl
        {
            get => (VolumeCtrlType)GetValue(VolumeCtrlProperty);
            set => SetValue(VolumeCtrlProperty, value);
        }

        private static void VolumeCtrlPropertyChangedCallback(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            MediaPlayer self = (MediaPlayer)d;
            self.UpdateVolumeCtrl();
        }

        /// <summary>
        /// Runs only from the change callback, so until VolumeCtrl changes the layout is whatever
        /// the XAML sets.
        /// </summary>
        private void UpdateVolumeCtrl()
        {
            if (VolumeCtrl == VolumeCtrlType.Disable)
            {
                VolumeIcon.Visibility = Visibility.Collapsed;
                VolumeSlider.Visibility = Visibility.Collapsed;
                // Zero-width columns let the rest of the grid take the freed space.
                VolumeIconColumn.Width = new GridLength(0);
                VolumeSliderColumn.Width = new GridLength(0);
                VolumeSliderColumn.MinWidth = 0;
            }
            else
            {
                VolumeIcon.Visibility = Visibility.Visible;
                VolumeSlider.Visibility = Visibility.Visible;
                VolumeIconColumn.Width = new GridLength(0, GridUnitType.Auto);
                VolumeSliderColumn.Width = new GridLength(1, GridUnitType.Star);
                // MinWidth keeps the volume slider usable when the grid is narrow.
                VolumeSliderColumn.MinWidth = 120;
            }
        }

        #endregion VolumeCtrl

        #region Seekable

        /// <summary>
        /// Also decides, at TimelineSlider.Loaded, whether the seek handlers are attached; changing
        /// it later does not attach or detach them.
        /// </summary>
        public static DependencyProperty SeekableProperty =
            DependencyProperty.Register(
                nameof(Seekable), typeof(bool), typeof(MediaPlayer),
                new PropertyMetadata(false, SeekablePropertyChangedCallback));

        public bool Seekable
        {
            get => (bool)GetValue(SeekableProperty);
            set => SetValue(SeekableProperty, value);
        }

        private static void SeekablePropertyChangedCallback(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            MediaPlayer self = (MediaPlayer)d;
            self.UpdateSeekable();
        }

        /// <summary>
        /// Enabling here does not turn on IsMoveToPointEnabled; Play does that, so dragging stays
        /// ignored until playback starts.
        /// </summary>
        private void UpdateSeekable()
        {
            if (Seekable)
            {
                TimelineSlider.IsEnabled = true;
            }
            else
            {
                TimelineSlider.IsEnabled = false;
                TimelineSlider.IsMoveToPointEnabled = false;
            }
        }

        #endregion

        #endregion DependencyProperty

        /// <summary>
        /// Raised once, from the first Close, with null event args.
        /// </summary>
        public event EventHandler<EventArgs> Closed;

        /// <summary>
        /// The control's own record of playback, updated right after each MediaElement call; Play
        /// branches on it.
        /// </summary>
        protected MediaPlayerState State { get; set; } = MediaPlayerState.Stopped;

        /// <summary>
        /// Incremented only in _Ended and never reset here; every assignment recomputes Playable.
        /// </summary>
        protected int CurrentLoopCount
        {
            get => _currentLoopCount;
            set
            {
                _currentLoopCount = value;

                UpdatePlayable();
            }
        }

        /// <summary>
        /// Seeking through this property refreshes the play-time text at once instead of waiting
        /// for a timer tick.
        /// </summary>
        private TimeSpan MediaElementPosition
        {
            get => MediaElement.Position;
            set
            {
                MediaElement.Position = value;

                UpdatePlayTime();
            }
        }

        /// <summary>
        /// Static, so one ReactiveProperty is shared by every MediaPlayer; each new instance takes
        /// its starting volume from it (0.5 by default).
        /// </summary>
        public static ReactiveProperty<double> VolumeProperty { get; set; }
            = new ReactiveProperty<double>(0.5);

        /// <summary>
        /// Guards _closed and State transitions in Play, Pause, Stop, Close and _Ended.
        /// </summary>
        private readonly object _lockObject = new object();

        /// <summary>
        /// Once true, Play, Pause and Stop do nothing and Close returns early; nothing sets it
        /// back.
        /// </summary>
        private bool _closed = false;

        private bool _playingOnSliderMoving;


        /// <summary>
        /// True when the next click-driven value change should seek; cleared when handled and set
        /// again on mouse-up, so one press seeks once.
        /// </summary>
        private bool isSliderClick = true; // TimelineSlider Thumb Drag イベント

        /// <summary>
        /// Serializes the three thumb-drag handlers.
        /// </summary>
        private object _lock = new object(); // Thumb Drag lock object

        private int _currentLoopCount = 0;

        private DateTime _update = DateTime.MinValue;

        private readonly DispatcherTimer _timer = new DispatcherTimer();

        /// <summary>
        /// In milliseconds; also the duration of the catch-up animation, so the thumb glides from
        /// one tick to the next.
        /// </summary>
        private const int TimerInterval = 100;

        public MediaPlayer()
        {
            InitializeComponent();

            // Makes the XAML bindings resolve against this control's own properties.
            DataContext = this;

            // 画面遷移時設定
            Unloaded += (sender, args) =>
            {
                // Because _closed stays true afterwards, an unloaded player cannot play again even
                // if it is loaded once more.
                Close();
            };

            // Measures the time from construction to MediaOpened for the log.
            Stopwatch sw = new Stopwatch();
            sw.Start();

            MediaElement.Volume = VolumeProperty.Value;

            MediaElement.MediaOpened += (sender, args) =>
            {
                sw.Stop();
                Logger.Info($"MediaElement MediaOpened: {sw.ElapsedMilliseconds}ms");

                TimeSpan ts = MediaElement.NaturalDuration.TimeSpan;
                if (ts != TimeSpan.Zero)
                {
                    // Only the Minutes and Seconds components are shown: 65.5 s gives "01:05", and
                    // any hours are not displayed.
                    DurationTextBlock.Text = $"{ts.Minutes:D2}:{ts.Seconds:D2}";
                }
            };

            _timer.Interval = TimeSpan.FromMilliseconds(TimerInterval);
            _timer.Tick += (sender, args) =>
            {
                var pos = MediaElement.Position.TotalMilliseconds;

                // Clamping keeps the animation target within the slider's range.
                if (pos > TimelineSlider.Maximum) pos = TimelineSlider.Maximum;

                // No change means no new animation, so a paused player leaves the thumb alone.
                if (pos == TimelineSlider.Value) return;

                // After BeginAnimation has run on Slider.ValueProperty, the held animated value
                // overrides plain assignments, so every slider move in this class goes through a
                // new animation. A forward move glides over one interval; a backward jump, after a
                // rewind or seek, is applied with zero duration.
                if(TimelineSlider.Value < pos)
                {
                    var da = new DoubleAnimation(TimelineSlider.Value, pos, TimeSpan.FromMilliseconds(TimerInterval));
                    TimelineSlider.BeginAnimation(Slider.ValueProperty, da);
                }
                else
                {
                    var da = new DoubleAnimation(TimelineSlider.Value, pos, TimeSpan.FromMilliseconds(0));
                    TimelineSlider.BeginAnimation(Slider.ValueProperty, da);
                }

                // The time text advances only while Playing; seeks refresh it through
                // MediaElementPosition.
                if (State == MediaPlayerState.Playing)
                {
                    UpdatePlayTime();
                }
            };
            _timer.Start();


            // PART_Thumb can be found only after the template is applied, which is why the
            // handlers are attached here and only if Seekable is already true.
            TimelineSlider.Loaded += (s, ev) =>
            {
                if (Seekable)
                {
                    TimelineSlider.PreviewMouseLeftButtonUp += TimelineSlider_OnPreviewMouseLeftButtonUp;
                    TimelineSlider.ValueChanged += TimelineSlider_OnValueChanged;

                    if (TimelineSlider.Template.FindName("PART_Thumb", TimelineSlider) is Thumb thumb)
                    {
                        thumb.DragStarted += Thumb_DragStarted;
                        thumb.DragCompleted += Thumb_DragCompleted;
                        thumb.DragDelta += Thumb_DragDelta;
                    }
                }
            };
        }

        private void UpdatePlayTime()
        {
            // Formats the position as minutes and seconds, e.g. 83.4 s shows "01:23".
            PlayTimeTextBlock.Text = $"{MediaElementPosition:mm\\:ss}";
        }

        private void PlayButton_OnClick(object sender, RoutedEventArgs e)
        {
            Play();
        }

        private void PauseButton_OnClick(object sender, RoutedEventArgs e)
        {
            Pause();
        }

        private void MediaElement_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Skipped in the designer so no media calls run there.
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            // Play followed by Stop leaves the element stopped at zero with State Stopped and
            // IsPlaying false.
            Play();
            Stop();

            // The slider stays disabled until Play re-enables it for seekable media.
            TimelineSlider.IsEnabled = false;
            TimelineSlider.IsMoveToPointEnabled = false;
        }

        private async void MediaElement_OnMediaOpened(object sender, RoutedEventArgs e)
        {
            // Slider values are milliseconds, matching what the timer and UpdateMediaPosition
            // write.
            TimelineSlider.Maximum = MediaElement.NaturalDuration.TimeSpan.TotalMilliseconds;

            if (MediaType == MediaType.Movie)
            {
                Width = MediaElement.NaturalVideoWidth;
            }

            if (Playbtn != MediaPlaybtnType.Disable)
            {
                // 停止ボタンが有効な時は自動再生しない
                return;
            }

            if (Wait > 0)
            {
                // async void: Play runs on the UI thread after the delay, and if the control was
                // closed meanwhile, Play returns on _closed.
                await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(Wait));
            }

            Play();
        }

        private void MediaElement_OnMediaEnded(object sender, RoutedEventArgs e)
        {
            _Ended();
        }

        private void _Ended()
        {
            // Incremented first so every check below includes the play that just ended.
            ++CurrentLoopCount;

            // 再生可能回数以上ならスライダ移動抑止
            if ((Loop == MediaLoopType.Disable) || ((Loop == MediaLoopType.Enable) && (LoopCount != 0) && (LoopCount <= CurrentLoopCount)))
            {
                TimelineSlider.IsEnabled = false;
                TimelineSlider.IsMoveToPointEnabled = false;

                Playable = false;
            }

            lock (_lockObject)
            {
                if (_closed) return;

                // Rewinding happens only in autoplay mode with looping and while plays remain; it
                // returns without Pause or Stop, so State stays Playing.
                if ((Playbtn == MediaPlaybtnType.Disable) && (Loop == MediaLoopType.Enable))
                {
                    // 無限ループで再生と停止可能で、mediaElementを任意の終了扱いにしていたら、自動巻き戻し

                    // 再生可能回数をチェック
                    if ((LoopCount == 0) || (CurrentLoopCount < LoopCount))
                    {
                        MediaElementPosition = TimeSpan.Zero;

                        var da = new DoubleAnimation(TimelineSlider.Value, 0, TimeSpan.FromMilliseconds(0));
                        TimelineSlider.BeginAnimation(Slider.ValueProperty, da);
                        return;
                    }
                }
            }

            // When not rewinding, autoplay mode pauses and keeps its position, while button mode
            // stops and goes back to zero.
            if (Playbtn == MediaPlaybtnType.Disable)
            {
                // 一時停止対応（停止ボタンが有効時）
                Pause();
            }
            else
            {
                // 停止対応
                Stop();
            }
        }

        private void TimelineSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // 任意の位置クリックで移動
            if (isSliderClick && TimelineSlider.IsMouseOver && Mouse.LeftButton == MouseButtonState.Pressed && Mouse.Captured == null)
            {
                isSliderClick = false;

                UpdateMediaPosition();

                // Stopped becomes Paused so that a later Play resumes from the clicked point
                // instead of taking the Stopped branch, which rewinds to zero.
                if (State == MediaPlayerState.Stopped)
                {
                    State = MediaPlayerState.Paused;
                }

                if (IsPlaying)
                {
                    MediaElement.Play();
                }
            }
        }

        private void TimelineSlider_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isSliderClick = true;
        }

        private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            // IsMoveToPointEnabled is set only by Play and cleared by MediaElement_OnLoaded,
            // UpdateSeekable and _Ended, so drags are ignored before the first Play and after the
            // plays run out.
            if (!TimelineSlider.IsMoveToPointEnabled) return;

            lock (_lock)
            {
                // Muted and paused while dragging so that scrubbing is silent; DragCompleted
                // unmutes it and resumes if IsPlaying.
                MediaElement.IsMuted = true;

                if (State == MediaPlayerState.Stopped)
                {
                    // Play then Pause turns a stopped element into a paused one, so later seeks
                    // and a resume start from the dragged position.
                    MediaElement.Play();
                    State = MediaPlayerState.Paused;
                }

                MediaElement.Pause();
            }
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (!TimelineSlider.IsMoveToPointEnabled) return;

            lock (_lock)
            {
                UpdateMediaPosition();
            }
        }

        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (!TimelineSlider.IsMoveToPointEnabled) return;

            lock (_lock)
            {
                // Resets the timestamp before the final seek.
                _update = DateTime.MinValue;

                UpdateMediaPosition();

                MediaElement.IsMuted = false;

                if (IsPlaying)
                {
                    MediaElement.Play();
                }
            }
        }

        /// <summary>
        /// Leaves the element paused at the slider's position; callers resume with
        /// MediaElement.Play when IsPlaying.
        /// </summary>
        private void UpdateMediaPosition()
        {
            // 再生中は mediaElementPosition が設定された段階で再生されるため、再生後に位置を変更する
            switch (State)
            {
                case MediaPlayerState.Playing:
                    // While Playing, a position already past the slider's Maximum is left alone.
                    if (MediaElementPosition.TotalMilliseconds > TimelineSlider.Maximum)
                    {
                        return;
                    }
                    break;
            }

            // A new BeginAnimation replaces the one running on the slider, which stops any
            // catch-up animation from pulling the thumb during the seek.
            var da = new DoubleAnimation(TimelineSlider.Value, MediaElement.Position.TotalMilliseconds, TimeSpan.FromMilliseconds(0))
            {
                BeginTime = null
            };
            TimelineSlider.BeginAnimation(Slider.ValueProperty, da);
            // Example: a slider value of 12500 seeks the media to 12.5 s.
            MediaElementPosition = TimeSpan.FromMilliseconds(TimelineSlider.Value);
            MediaElement.Play();
            MediaElement.Pause();
        }

        private void VolumeSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only this instance's MediaElement changes; the shared static VolumeProperty is not
            // written.
            MediaElement.Volume = VolumeSlider.Value;
        }

        private void Play()
        {
            // The slider is enabled before the lock, even after Close.
            if (Seekable)
            {
                TimelineSlider.IsEnabled = true;
                TimelineSlider.IsMoveToPointEnabled = true;
            }

            lock (_lockObject)
            {
                if (_closed) return;

                switch (State)
                {
                    // For seekable media a second Play acts as Pause, so one button toggles.
                    case MediaPlayerState.Playing:
                        if (Seekable)
                        {
                            Pause();
                            return;
                        }
                        break;

                    case MediaPlayerState.Paused:
                        MediaElement.Play();
                        State = MediaPlayerState.Playing;
                        break;

                    case MediaPlayerState.Stopped:
                        // Starting from Stopped always plays from zero; Paused resumes where it
                        // was.
                        MediaElementPosition = TimeSpan.Zero;
                        MediaElement.Play();
                        State = MediaPlayerState.Playing;
                        break;

                    default:
                        // enum MediaState に定義しているものは、他ですべて網羅する
                        throw new ArgumentOutOfRangeException();
                }

                // mediaElement.Play() 後に状態更新しないと
                // MediaElement.MediaEnded が登録されていると
                // 即終了したという扱いで MediaElement.MediaEnded が送りつけられてくる
                IsPlaying = true;
            }
        }

        private void Pause()
        {
            // Keeps the position and sets State to Paused, so the next Play resumes rather than
            // rewinds.
            lock (_lockObject)
            {
                if (_closed) return;

                MediaElement.Pause();
                State = MediaPlayerState.Paused;
                // mediaElement.Pause() 後に状態を変更しないと
                // CurrentState() で判定が Stop になる
                IsPlaying = false;
            }
        }

        private void Stop()
        {
            // _Stop does the work; taking the lock here is what makes it safe to call.
            lock (_lockObject)
            {
                if (_closed) return;
                _Stop();
            }
        }

        private void Close()
        {
            lock (_lockObject)
            {
                // Repeated calls return here, so the timer stop, MediaElement.Close and the Closed
                // event happen only once.
                if (_closed) return;
                // Set before _Stop so that any Play or Pause waiting on the lock sees the control
                // as closed.
                _closed = true;
                _Stop();
            }

            _timer.Stop();

            MediaElement.Close();

            Closed?.Invoke(this, null);
        }

        /// <summary>
        /// The caller must hold _lockObject. It rewinds both the media and the slider to zero and
        /// resets the time text to "00:00".
        /// </summary>
        private void _Stop()
        {
            MediaElementPosition = TimeSpan.Zero;
            MediaElement.Stop();
            State = MediaPlayerState.Stopped;
            // mediaElement.Stop() 後に状態変更しないと後続処理で
            // 状態確認が Stop にならない
            IsPlaying = false;

            var da = new DoubleAnimation(TimelineSlider.Value, 0, TimeSpan.FromMilliseconds(0));
            TimelineSlider.BeginAnimation(Slider.ValueProperty, da);

            UpdatePlayTime();
        }

        /// <summary>
        /// Logs the error, then stops at the start.
        /// </summary>
        private void MediaElement_OnMediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            Logger.Failed("MediaElement_OnMediaFailed");
            Logger.Exception(e.ErrorException);
            MediaElementPosition = TimeSpan.Zero;
            // Does nothing if the control is already closed.
            Stop();
        }

    }
}
