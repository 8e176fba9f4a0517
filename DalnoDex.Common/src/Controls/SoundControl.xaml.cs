/*
 * Plays a question's scripted audio sequence inside a WPF user control. For each main statement
 * that has an audio-control script, it parses the script into listen, video, prepare, wait and
 * record commands and runs them one after another on background tasks. The Source and Setting
 * dependency properties drive the control: changing either one cancels and stops whatever is
 * running, and a new chain starts when both are set. Worker code blocks in 100 ms polling loops,
 * while visibility changes and DispatcherTimers go through the Dispatcher, and progress and level
 * updates reach the UI through Progress<T> reporters. Playback and the recording beep share one
 * WaveOutEvent guarded by a lock, and each chain ends with the Completed or Error routed event.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using DalnoDex.Common.Services;
using DalnoDex.Common.Utils;
using DalnoDex.Common.ViewModels;
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Utils;
using NAudio;
using NAudio.Vorbis;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using DalnoDex.Core.Domains.Checkers;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Models.UserResponse;

namespace DalnoDex.Common.Controls
{
    /// <summary>
    /// SoundControl.xaml の相互作用ロジック
    /// </summary>
    public partial class SoundControl : UserControl
    {
        /// <summary>
        /// Raised through the Dispatcher once the statement chain has finished with its token still
        /// uncancelled; the args carry this control as their source.
        /// </summary>
        public static RoutedEvent CompletedEvent = EventManager.RegisterRoutedEvent("Completed",
            RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(SoundControl));

        /// <summary>
        /// Recording device for the running S command. DoRecording creates it on the UI thread, and
        /// it is disposed and set to null when that recording ends, fails or is cancelled.
        /// </summary>
        private WaveInEvent _waveIn;
        /// <summary>
        /// One output device, created in the constructor and reused for every listening clip and
        /// every beep; code that re-initialises it locks on it.
        /// </summary>
        private WaveOutEvent _waveOut;
        /// <summary>
        /// Volume wrapper around whatever is playing now, either a decoded clip or the beep, kept
        /// so that a Volume change can reach the live sound.
        /// </summary>
        private SampleChannel _sampleChannel;
        /// <summary>
        /// Replaced by each PlayQuestion call; OnChanged and the Unloaded handler cancel it to stop
        /// the running chain.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Reports a recording level from 0 to 1; the handler set in the constructor turns it into
        /// meter steps.
        /// </summary>
        private readonly IProgress<float> _levelProgress;
        /// <summary>
        /// Reports a pair: element 0 becomes the progress bar's Maximum and element 1 its Value.
        /// </summary>
        private readonly IProgress<float[]> _progressProgress;
        /// <summary>
        /// Timer of whichever P, W or S step is running; that step's worker loop keeps waiting
        /// while the timer is enabled.
        /// </summary>
        private DispatcherTimer _tickTimer;
        /// <summary>
        /// Tick period, in milliseconds, of the preparation and recording timers.
        /// </summary>
        private static int IntervalMilliseconds = 25;

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(Question), typeof(SoundControl),
                new PropertyMetadata(null, OnSourceChanged));

        public static readonly DependencyProperty SettingProperty =
            DependencyProperty.Register("Setting", typeof(Setting), typeof(SoundControl),
                new PropertyMetadata(null, OnSettingChanged));

        /// <summary>
        /// Volume on a 0 to 100 scale with a default of 50; it is divided by 100 wherever it is
        /// applied.
        /// </summary>
        public static readonly DependencyProperty VolumeProperty =
            DependencyProperty.Register("Volume", typeof(int), typeof(SoundControl),
                new PropertyMetadata(50, OnVolumeChanged));

        /// <summary>
        /// Last meter value shown, from 0 to 20, exposed for binding.
        /// </summary>
        public static readonly DependencyProperty RecordingLevelProperty =
            DependencyProperty.Register("RecordingLevel", typeof(double), typeof(SoundControl),
                new PropertyMetadata((double)0));

        /// <summary>
        /// Highest raw level (0 to 1) and highest meter value (0 to 20) seen since the last
        /// recording began; both are copied to the user response when a recording completes.
        /// </summary>
        private double _sampledRecodingLevelMax = 0;
        private double _roundedRecodingLevelMax = 0;
        public event RoutedEventHandler Completed
        {
            add { this.AddHandler(CompletedEvent, value); }
            remove { this.RemoveHandler(CompletedEvent, value); }
        }

        public static RoutedEvent ErrorEvent = EventManager.RegisterRoutedEvent("Error",
            RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(SoundControl));


        public event RoutedEventHandler Error
        {
            add { this.AddHandler(ErrorEvent, value); }
            remove { this.RemoveHandler(ErrorEvent, value); }
        }

        public Question Source
        {
            set => SetValue(SourceProperty, value);
            get => (Question) GetValue(SourceProperty);
        }

        public Setting Setting
        {
            set => SetValue(SettingProperty, value);
            get => (Setting) GetValue(SettingProperty);
        }

        public int Volume
        {
            set => SetValue(VolumeProperty, value);
            get => (int) GetValue(VolumeProperty);
        }

        public double RecordingLevel
        {
            set => SetValue(RecordingLevelProperty, value);
            get => (double) GetValue(RecordingLevelProperty);
        }

        public SoundControl()
        {
            InitializeComponent();
            Volume = 50;

            // Progress<T> posts each report to the synchronization context captured here, so these
            // handlers update controls on the UI thread even though reports come from worker and
            // capture threads.
            _levelProgress = new Progress<float>(e =>
            {
                Level.Maximum = 20;
                // Maps the 0 to 1 level onto 20 meter steps; a report of 0.667 gives
                // Math.Round(13.34) = 13.
                var value = Math.Round(e * 20);
                Level.Value = value;
                RecordingLevel = value;
                _sampledRecodingLevelMax = Math.Max(_sampledRecodingLevelMax, e);
                _roundedRecodingLevelMax = Math.Max(_roundedRecodingLevelMax, value);
            });
            _progressProgress = new Progress<float[]>(e =>
            {
                // Timed steps report milliseconds, so {30000, 12000} shows a bar 40 percent full.
                Progress.Maximum = e[0];
                Progress.Value = e[1];
            });
            _waveOut = new WaveOutEvent();
            // On unload every activity is halted: the chain is cancelled, output and input are
            // stopped only if a device is still present, the step timer is stopped and any video
            // is cleared.
            Unloaded += (sender, e) =>
            {
                if (_cancellationTokenSource != null)
                {
                    _cancellationTokenSource.Cancel();
                }

                if (_waveOut != null && HasSoundDevice())
                {
                    _waveOut.Stop();
                }

                if (_waveIn != null && HasRecordingDevice())
                {
                    _waveIn.StopRecording();
                }

                if (_tickTimer != null)
                {
                    _tickTimer.Stop();
                }

                VideoService.Current.Clear();
            };
        }

        private static void OnVolumeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var soundControl = (SoundControl) d;
            soundControl.SetVolume();
        }

        /// <summary>
        /// Applies Volume to the live sample channel and to the video service; 50 becomes 0.5. A
        /// clip or beep started later reads Volume itself.
        /// </summary>
        private void SetVolume()
        {
            if (_sampleChannel != null)
            {
                _sampleChannel.Volume = (float) Volume / 100;
            }

            VideoService.Current.Volume = (double) Volume / 100;
        }

        /// <summary>
        /// Both property callbacks lead into OnChanged, so a change to either one restarts
        /// playback.
        /// </summary>
        private static void OnSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sd = (SoundControl) d;
            Logger.Info("OnSettingChanged=" + sd.Source);
            OnChanged(d);
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sd = (SoundControl) d;
            Logger.Info("OnSourceChanged=" + sd.Source);
            OnChanged(d);
        }


        /// <summary>
        /// Collapses the control and halts the previous chain (token, output, input, timer and
        /// video) before anything new starts. A new chain starts only when both Source and Setting
        /// are set, because the P and S steps read their message text from Setting.
        /// </summary>
        private static void OnChanged(DependencyObject d)
        {
            var sd = (SoundControl) d;
            sd.Visibility = Visibility.Collapsed;

            if (sd._cancellationTokenSource != null)
            {
                sd._cancellationTokenSource.Cancel(true);
            }

            if (sd._waveOut != null && sd.HasSoundDevice())
            {
                sd._waveOut.Stop();
            }

            if (sd._waveIn != null && sd.HasRecordingDevice())
            {
                sd._waveIn.StopRecording();
            }

            if (sd._tickTimer != null)
            {
                sd._tickTimer.Stop();
            }

            VideoService.Current.Clear();

            if (sd.Source == null || sd.Setting == null)
            {
                return;
            }

            var src = sd.Source;
            if (src != null)
                sd.PlayQuestion(src);
        }

        /// <summary>
        /// Builds and starts the task chain for a question and returns at once; the chain runs on
        /// thread-pool threads.
        /// </summary>
        private void PlayQuestion(Question question)
        {
            if (question == null)
            {
                throw new NullReferenceException();
            }

            _cancellationTokenSource = new CancellationTokenSource();
            // Taken now, so a later step of this chain keeps this question's token after a Source
            // or Setting change has replaced the field.
            var token = _cancellationTokenSource.Token;

            // 試験音声を含まない問題はスルー
            if (!question.MainStatements.Select(m => !string.IsNullOrEmpty(m.AudioControl)).Any(x => x))
            {
                // No task is started on this path, so neither Completed nor Error is raised and
                // the control stays collapsed from OnChanged.
                return;
            }

            // An empty WhenAll is an already completed task and seeds the Aggregate. Each
            // statement with a non-null script adds two links: one runs its commands, and one
            // that, on a fault, cancels the current token source, logs and raises Error on the UI
            // thread. For statements A and B the chain is seed, run A, check A, run B, check B.
            var task = Task.WhenAll();

            // 音声再生のタスクを作成
            task = question.MainStatements.Where(mainStatement => mainStatement.AudioControl != null)
                .Aggregate(task, (current, mainStatement) => current
                    .ContinueWith(_ =>
                    {
                        // The fault step before this always runs to completion, so each statement
                        // follows the last. After a fault the token is cancelled and the later
                        // statements return at once.
                        OperateMainStatement(mainStatement, token);
                    }, TaskContinuationOptions.OnlyOnRanToCompletion)
                    .ContinueWith(x =>
                    {
                        if (!x.IsFaulted)
                        {
                            return;
                        }

                        _cancellationTokenSource.Cancel();
                        Logger.Error($"以下のエラーによってSoundControlのタスクが終了しました。");
                        Logger.Exception(x.Exception);

                        // The args carry the task's exception as their source, so handlers can
                        // read it.
                        var voiceControlErrorEventArgs = new RoutedEventArgs(ErrorEvent, x.Exception);
                        Dispatcher.BeginInvoke((Action) (() => RaiseEvent(voiceControlErrorEventArgs)));
                    })
                );
            // This continuation is tied to the token, so it is cancelled rather than run when a
            // fault, a Source or Setting change, or unloading has cancelled the token first;
            // Completed follows a chain that reached its end uncancelled.
            task.ContinueWith(
                x =>
                {
                    Logger.Info("PlayQuestion=Completed");
                    var voiceControlCompletedEventArgs = new RoutedEventArgs(CompletedEvent, this);
                    Dispatcher.BeginInvoke((Action) (() => RaiseEvent(voiceControlCompletedEventArgs)));
                }, _cancellationTokenSource.Token);
        }

        /// <summary>
        /// Runs one statement's audio-control script. The regex keeps only the tokens L and V, and
        /// P, W or S followed by digits, and skips every other character; "P10LW5S30" gives prepare
        /// 10 s, listen, wait 5 s, record 30 s. L and V consume SoundData entries in order through
        /// one shared index.
        /// </summary>
        private void OperateMainStatement(MainStatement mainStatement, CancellationToken token)
        {
            var soundData = mainStatement.SoundData;
            var soundDataIndex = 0;
            var matches = Regex.Matches(mainStatement.AudioControl,
                @"L|V|P[0-9]+|W[0-9]+|S[0-9]+");

            Logger.Info($"StatementId={mainStatement.StatementId}");
            Logger.Info($"AudioControl={mainStatement.AudioControl}");
            if (soundData != null) Logger.Info("SoundData.Count=" + soundData.Count);

            // Cancellation in any step ends the statement quietly: the exception is logged below
            // and the method returns normally, so the chain's fault link sees no fault.
            try
            {
                foreach (Match match in matches)
                {
                    // Checked before each command, so a cancelled chain starts no new step.
                    token.ThrowIfCancellationRequested();

                    var m = match.Value;
                    // The first character is the command and the rest is its number of seconds; L
                    // and V have no digits and keep a duration of 0.
                    var command = m.Substring(0, 1);
                    var commnadNumber = m.Substring(1);
                    var duration = 0;
                    if (!string.IsNullOrEmpty(commnadNumber))
                    {
                        duration = int.Parse(commnadNumber);
                    }

                    Logger.Info("command=" + command);
                    Logger.Info("duration=" + duration);

                    if (command == "P")
                    {
                        DoPreparation(duration, _progressProgress, token);
                    }

                    if (command == "L")
                    {
                        Logger.Info("SoundDataIndex=" + soundDataIndex);
                        // An L command without sound data is reported as a playback-device error,
                        // which faults the task and leads to Error.
                        if (soundData == null)
                        {
                            throw new CbtException(CbtExceptionType.NotRecognizeSoundPlayDeviceOnPlaying,
                                "SoundDataがnullです。");
                        }

                        var sound = soundData[soundDataIndex];
                        DoListening(sound, mainStatement.StatementId, token);
                        soundDataIndex++;
                    }

                    if (command == "W")
                    {
                        DoWait(duration, token);
                    }

                    if (command == "S")
                    {
                        // NAudio device errors during recording are turned into the
                        // recording-device CbtException.
                        try
                        {
                            DoRecording(duration, mainStatement, _levelProgress, _progressProgress,
                                token);
                        }
                        catch (MmException)
                        {
                            throw new CbtException(CbtExceptionType.NotRecognizeSoundRecordingDeviceOnPlaying, "録音中エラー");
                        }
                    }

                    if (command == "V")
                    {
                        var sound = soundData[soundDataIndex];
                        DoPlayVideo(sound, token);
                        soundDataIndex++;
                    }
                }
            }
            catch (OperationCanceledException e)
            {
                Logger.Info(e.Message);
                Logger.Info(e.StackTrace);
            }
        }

        /// <summary>
        /// Plays one base64-encoded Ogg Vorbis clip and blocks until the output device reports
        /// Stopped.
        /// </summary>
        private void DoListening(string sound, string statementId, CancellationToken token)
        {
            // サウンド出力デバイスが存在しないならエラー
            if (!HasSoundDevice())
            {
                throw new CbtException(CbtExceptionType.NotRecognizeSoundPlayDeviceOnPlaying);
            }


            // While listening the panel shows nothing; Hidden keeps the control's layout space.
            Dispatcher.Invoke(() =>
            {
                Visibility = Visibility.Hidden;
                Level.Visibility = Visibility.Hidden;
                MessageLabel.Visibility = Visibility.Collapsed;
                TimeLabel.Visibility = Visibility.Collapsed;
            });
            // The whole clip is decoded from base64 into memory before playback starts.
            var reader = new VorbisWaveReader(new MemoryStream(Convert.FromBase64String(sound)));

            _sampleChannel = new SampleChannel(reader);

            // Volume is a dependency property, so it is read on the UI thread.
            Dispatcher.Invoke(() => { _sampleChannel.Volume = (float) Volume / 100; });

            // Locking the shared output device keeps a clip and a beep from re-initialising it at
            // the same time.
            lock (_waveOut)
            {
                // 再生部分
                try
                {
                    if (_waveOut.PlaybackState == PlaybackState.Playing)
                    {
                        _waveOut.Stop();
                    }

                    // The channel's float samples are converted to 16-bit for the device.
                    _waveOut.Init(_sampleChannel, true);
                    _waveOut.Play();
                }
                catch (MmException)
                {
                    // A device error here raises Error with this control as source and returns
                    // without throwing, so the statement goes on to its next command.
                    var voiceControlErrorEventArgs = new RoutedEventArgs(ErrorEvent, this);
                    Dispatcher.BeginInvoke((Action) (() => RaiseEvent(voiceControlErrorEventArgs)));
                    return;
                }
            }


            Logger.Info("Listening Start");
            var elapsedTime = 0;
            // Polls every 100 ms and logs once per whole second of elapsed time, that is every
            // tenth pass.
            do
            {
                Thread.Sleep(100);
                elapsedTime += 100;
                if (elapsedTime % 1000 == 0)
                {
                    Logger.Info(
                        $"Listening elapsedTime={elapsedTime / 1000} ,statementId={statementId}");
                }

                token.ThrowIfCancellationRequested();
            } while (_waveOut != null && _waveOut.PlaybackState != PlaybackState.Stopped);

            // A device lost during playback is turned into an error after the clip has stopped.
            if (!HasSoundDevice())
            {
                throw new CbtException(CbtExceptionType.NotRecognizeSoundPlayDeviceOnPlaying);
            }

            Logger.Info("Listening End");
        }

        /// <summary>
        /// Hands the decoded bytes to the video service and polls every 100 ms until its MediaEnded
        /// event sets the local flag, then clears the video.
        /// </summary>
        private void DoPlayVideo(string video, CancellationToken token)
        {
            VideoService.Current.PlayReservation(Convert.FromBase64String(video));

            var finished = false;
            void EventHandler(object sender, RoutedEventArgs args) => finished = true;

            VideoService.Current.MediaEnded += EventHandler;
            while (!finished)
            {
                Thread.Sleep(100);
                token.ThrowIfCancellationRequested();
            }

            VideoService.Current.Clear();
        }

        /// <summary>
        /// Counts down a preparation time of duration seconds, showing the message, the remaining
        /// time and a yellow bar that drains from full to empty; the worker blocks until the timer
        /// stops itself.
        /// </summary>
        private void DoPreparation(int duration,
            IProgress<float[]> progressProgress, CancellationToken token)
        {
            Dispatcher.Invoke(() =>
            {
                Visibility = Visibility.Visible;
                Level.Visibility = Visibility.Hidden;
                MessageLabel.Visibility = Visibility.Visible;
                MessageLabel.SetResourceReference(ForegroundProperty,
                    "ForegroundColorBrush");
                MessageLabel.Text = Setting.Text.label.preparation_message;
                TimeLabel.Visibility = Visibility.Visible;

                TimeLabel.SetResourceReference(ForegroundProperty,
                    "ForegroundColorBrush");

                Progress.Foreground = new SolidColorBrush(
                    (Color) ColorConverter.ConvertFromString("#f5ec8d"));


                // 経過時間を検出して、ProgressBarに表示する
                var sw = Stopwatch.StartNew();
                // Elapsed time comes from the stopwatch rather than from the tick count, so late
                // ticks do not stretch the countdown; i only throttles logging.
                var i = 0;
                _tickTimer = new DispatcherTimer();
                _tickTimer.Interval = TimeSpan.FromMilliseconds(IntervalMilliseconds);
                _tickTimer.Tick += (sender, e) =>
                {
                    var t = sw.ElapsedMilliseconds;
                    // With duration 30 at t = 12400 ms, the bar gets {30000, 17600} and the label
                    // gets 30 - 12 = 18, shown as 00:18.
                    progressProgress.Report(new float[]
                    {
                        duration * 1000,
                        duration * 1000 - t
                    });

                    SetProgressTime(duration - (int) (t / 1000));

                    // One log line every 40 ticks of 25 ms, about once per second.
                    if (i % 40 == 0)
                    {
                        Logger.Info("Preparation elapsedMilliseconds=" + t);
                    }

                    i++;
                    if (t >= duration * 1000)
                    {
                        _tickTimer.Stop();
                        sw.Stop();
                    }
                };
                _tickTimer.Start();
            });

            progressProgress.Report(new float[] {duration, 0});

            Logger.Info("Preparation Start");
            // Timer ticks run on the UI thread while this worker waits; the loop exits when the
            // tick handler stops the timer, or on cancellation.
            do
            {
                Thread.Sleep(100);
                token.ThrowIfCancellationRequested();
            } while (_tickTimer != null && _tickTimer.IsEnabled);

            Logger.Info("Preparation End");
        }

        /// <summary>
        /// Waits duration seconds with the panel hidden, using a one-second timer. Even W0 waits
        /// one tick, because 1 &gt;= 0 is first checked after the first second.
        /// </summary>
        private void DoWait(int duration, CancellationToken token)
        {
            // 経過時間と進行度の初期化
            Dispatcher.Invoke(() =>
            {
                Visibility = Visibility.Hidden;
                Level.Visibility = Visibility.Hidden;
                MessageLabel.Visibility = Visibility.Collapsed;
                TimeLabel.Visibility = Visibility.Collapsed;

                var elapsedTime = 0;
                _tickTimer = new DispatcherTimer();
                _tickTimer.Interval = new TimeSpan(0, 0, 1);
                _tickTimer.Tick += (sender, e) =>
                {
                    elapsedTime++;

                    Logger.Info("Wait elapsedTime=" + elapsedTime);

                    if (elapsedTime >= duration)
                    {
                        _tickTimer.Stop();
                    }
                };
                _tickTimer.Start();
            });

            Logger.Info("Wait Start");
            do
            {
                Thread.Sleep(100);
                token.ThrowIfCancellationRequested();
            } while (_tickTimer != null && _tickTimer.IsEnabled);

            Logger.Info("Wait End");
        }

        /// <summary>
        /// Plays a 200 ms beep, then records the microphone into a WAV file for duration seconds
        /// while the meter and a red countdown bar update. On success the file path is indexed in
        /// the view model and the peak levels are stored on the statement's first user response.
        /// </summary>
        private void DoRecording(int duration, MainStatement mainStatement,
            IProgress<float> levelProgress, IProgress<float[]> progressProgress,
            CancellationToken token)
        {
            // 録音可能デバイスが存在しないなら、エラー
            if (!HasRecordingDeviceVerbose())
            {
                throw new CbtException(CbtExceptionType.NotRecognizeSoundRecordingDeviceOnPlaying, "録音前エラー");
            }

            Dispatcher.Invoke(() =>
            {
                Visibility = Visibility.Visible;
                MessageLabel.Visibility = Visibility.Visible;
                MessageLabel.Foreground = new SolidColorBrush(Colors.Red);
                MessageLabel.Text = Setting.Text.label.record_message;
                TimeLabel.Visibility = Visibility.Visible;
                TimeLabel.Foreground = new SolidColorBrush(Colors.Red);
                Progress.Foreground = new SolidColorBrush(
                    (Color) ColorConverter.ConvertFromString("#f48d84"));
            });

            // The bar starts full: {duration*1000, duration*1000}.
            progressProgress.Report(new float[] {duration * 1000, duration * 1000});

            // リセットする
            _sampledRecodingLevelMax = 0;
            _roundedRecodingLevelMax = 0;

            // ビープ音
            // 単一の正弦波を生成する
            var amPacket = new SineWaveProvider();

            // サンプリング・レートとチャンネル数を設定する
            amPacket.SetWaveFormat(16000, 1);

            amPacket.Frequency = 880; // 周波数を880Hz
            amPacket.Amplitude = 0.25f; // 振幅は 0.25

            // The beep's channel becomes the live channel, so a Volume change during the beep
            // reaches it.
            _sampleChannel = new SampleChannel(amPacket);

            ExamViewModel examViewModel = null;
            Dispatcher.Invoke(() =>
            {
                // DataContext and Volume are read on the UI thread; the view model supplies the
                // file path now and receives the index later.
                examViewModel = (ExamViewModel) DataContext;
                _sampleChannel.Volume = (float) Volume / 100;
            });

// ビープ再生
            lock (_waveOut)
            {
                // The lock is held for the whole beep, so a clip cannot take the device during
                // those 200 ms.
                _waveOut.Init(_sampleChannel, true);
                _waveOut.Play();

                Logger.Info("Beep Start");
                Thread.Sleep(200);

                Logger.Info("Beep Start");
                _waveOut.Stop();
            }

            token.ThrowIfCancellationRequested();


            // The view model supplies the path where the WAV file is created below.
            var soundPath = examViewModel.GetUserSoundPath(mainStatement.StatementId);

            // Guards the writer between NAudio's capture callback, which writes each buffer, and
            // this worker, which disposes the writer.
            var waveFileLock = new object();
            WaveFileWriter waveFile = null;

            Dispatcher.Invoke(() =>
            {
                _waveIn = new WaveInEvent();
                Logger.Info("WaveInProductName=" +
                            WaveInEvent.GetCapabilities(_waveIn.DeviceNumber).ProductName);

                // 44.1 kHz mono 16-bit PCM; the two-byte sample loop below depends on this format.
                _waveIn.WaveFormat = new WaveFormat(44100, 1);
                waveFile = new WaveFileWriter(soundPath, _waveIn.WaveFormat);
                _waveIn.DataAvailable += (sender, e) =>
                {
                    float max = 0;
                    // Each sample is two little-endian bytes, and only the positive peak is kept,
                    // so a buffer whose loudest sample is 3277 gives about 0.1.
                    for (var index = 0; index < e.BytesRecorded; index += 2)
                    {
                        var sample = (short) ((e.Buffer[index + 1] << 8) |
                                              e.Buffer[index]);
                        var sample32 = sample / 32768f;
                        max = Math.Max(max, sample32);
                    }

                    // Floored at 0.001 so the logarithm stays finite, then mapped by
                    // (log10(max*100)+1)/3: 0.001 gives 0, 0.1 gives 2/3 and a full-scale peak
                    // gives about 1.
                    max = Math.Max(0.001f, max);

                    // 大雑把にデシベルに変換
                    max = (float) (Math.Log10(max * 100) + 1) / (float) 3;

                    levelProgress.Report(max);
                    lock (waveFileLock)
                    {
                        if (waveFile != null)
                        {
                            waveFile.Write(e.Buffer, 0, e.BytesRecorded);
                            waveFile.Flush();
                        }
                    }
                };

                // Buffers of 100 ms give about ten level reports and file writes per second.
                _waveIn.BufferMilliseconds = 100;

                _waveIn.StartRecording();
                SetProgressTime(duration);
                // Time here is counted in nominal 25 ms steps per tick rather than measured, so
                // the recording lasts duration*1000/25 ticks, which is 400 for S10.
                var elapsedTime = 0;
                _tickTimer = new DispatcherTimer();
                _tickTimer.Interval = TimeSpan.FromMilliseconds(IntervalMilliseconds);
                _tickTimer.Tick += (sender, e) =>
                {
                    elapsedTime += IntervalMilliseconds;
                    // Logs every 40 ticks, at each whole second.
                    if (elapsedTime % 1000 == 0)
                    {
                        Logger.Info("Recoarding elapsedTime=" + (elapsedTime / 1000));
                    }

                    progressProgress.Report(new float[]
                    {
                        duration * 1000,
                        duration * 1000 - elapsedTime
                    });
                    SetProgressTime(duration - (elapsedTime / 1000));
                    if (elapsedTime >= duration * 1000)
                    {
                        _tickTimer.Stop();
                    }
                };
                _tickTimer.Start();
            });

            Logger.Info("Recording Start");

            // Each 100 ms pass first checks the device count. If the microphone has gone, the
            // input, timer and file are released and a recording-device error faults the chain. On
            // cancellation the input and file are released before the cancellation exception
            // leaves.
            do
            {
                if (!HasRecordingDevice())
                {
                    _waveIn?.Dispose();
                    _tickTimer.Stop();
                    _waveIn = null;
                    lock (waveFileLock)
                    {
                        waveFile?.Dispose();
                    }

                    throw new CbtException(CbtExceptionType.NotRecognizeSoundRecordingDeviceOnPlaying, "録音中エラー");
                }

                Thread.Sleep(100);
                if (token.IsCancellationRequested)
                {
                    _waveIn?.Dispose();
                    _waveIn = null;
                    lock (waveFileLock)
                    {
                        waveFile?.Dispose();
                    }
                }

                token.ThrowIfCancellationRequested();
            } while (_tickTimer.IsEnabled);

            // Normal end: the input is stopped and the device and writer are released, so the file
            // is closed before its path is indexed.
            _waveIn.StopRecording();
            _waveIn.Dispose();
            _waveIn = null;
            lock (waveFileLock)
            {
                waveFile?.Dispose();
            }

            Dispatcher.Invoke(() =>
            {
                // Resets the meter to 0 through the level reporter.
                levelProgress.Report(0);
                examViewModel.AddIndexUserSoundPath(soundPath);
            });

            // The first response is cast to SoundUserResponse to receive the peak levels.
            var userResponse = mainStatement.MainStatementUserResponse.UserResponses.FirstOrDefault();
            if (userResponse != null)
            {
                var summary = (SoundUserResponse)userResponse;
                summary.RoundedMaxRecordingLevel = _roundedRecodingLevelMax;
                summary.SampledMaxRecordingLevel = _sampledRecodingLevelMax;
            }

            Logger.Info("RoundedMaxRecordingLevel=" + _roundedRecodingLevelMax);
            Logger.Info("SampledMaxRecordingLevel=" + _sampledRecodingLevelMax);

            Logger.Info("Recording End");
        }

        /// <summary>
        /// Runs the output checker once; its result decides whether playback may start and whether
        /// stops are attempted.
        /// </summary>
        private bool HasSoundDevice()
        {
            var checker = new WaveOutChecker();
            checker.Check();
            return checker.Result;
        }

        /// <summary>
        /// Fuller input check, run once before a recording starts.
        /// </summary>
        private bool HasRecordingDeviceVerbose()
        {
            var checker = new WaveInChecker();
            checker.Check();
            return checker.Result;
        }

        /// <summary>
        /// Quick check by device count, used in the recording poll loop and on the stop paths.
        /// </summary>
        private bool HasRecordingDevice()
        {
            return WaveInEvent.DeviceCount > 0;
        }

        /// <summary>
        /// Formats seconds as mm:ss with two-digit padding: 125 gives s = 5 and m = 2, shown as
        /// 02:05. From 100 minutes up, the minute part has three digits.
        /// </summary>
        public void SetProgressTime(int time)
        {
            var s = time % 60;
            var m = (time - s) / 60;

            var ss = s < 10 ? "0" : "";
            ss += s;
            var mm = m < 10 ? "0" : "";
            mm += m;

            TimeLabel.Text = $"{mm}:{ss}";
        }
    }
}
