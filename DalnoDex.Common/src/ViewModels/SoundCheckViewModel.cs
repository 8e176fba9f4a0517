using System;
using DalnoDex.Common.Utils;
using DalnoDex.Core.Utils;
using Livet;
using NAudio.Wave;
using Reactive.Bindings;

namespace DalnoDex.Common.ViewModels
{
    /// <summary>
    /// Speaker and microphone check: plays a test tone, shows the microphone level, and raises
    /// CheckedEvent when the examinee confirms.
    /// </summary>
    public class SoundCheckViewModel : ViewModel
    {
        public delegate void CheckedMethodDelegate();
        public event CheckedMethodDelegate CheckedEvent;

        private WaveOutEvent _waveOut;
        private WaveInEvent _waveIn;

        public ReactiveProperty<bool> IsPlaying { get; } = new ReactiveProperty<bool>(false);

        public ReactiveProperty<bool> IsRecording { get; } = new ReactiveProperty<bool>(false);

        /// <summary>
        /// Peak level of the microphone, 0 to 100.
        /// </summary>
        public ReactiveProperty<int> InputLevel { get; } = new ReactiveProperty<int>(0);

        public ReactiveProperty<string> Message { get; } = new ReactiveProperty<string>();

        public ReactiveCommand PlayCommand { get; } = new ReactiveCommand();

        public ReactiveCommand RecordCommand { get; } = new ReactiveCommand();

        public ReactiveCommand CheckedCommand { get; } = new ReactiveCommand();

        public SoundCheckViewModel()
        {
            PlayCommand.Subscribe(_ => TogglePlay());
            RecordCommand.Subscribe(_ => ToggleRecord());
            CheckedCommand.Subscribe(_ =>
            {
                // Both devices are stopped and disposed before CheckedEvent runs.
                StopAll();
                CheckedEvent?.Invoke();
            });
        }

        public void Initialize()
        {
        }

        private void TogglePlay()
        {
            // A non-null _waveOut is what marks playback as running, so the command toggles.
            if (_waveOut != null)
            {
                StopPlay();
                return;
            }

            try
            {
                var provider = new SineWaveProvider();
                // Sample rate 44100, one channel.
                provider.SetWaveFormat(44100, 1);
                _waveOut = new WaveOutEvent();
                _waveOut.Init(provider);
                _waveOut.Play();
                IsPlaying.Value = true;
            }
            catch (Exception e)
            {
                Logger.Exception(e);
                // Clears a half-built device so the next click starts again instead of stopping.
                StopPlay();
                Message.Value = e.Message;
            }
        }

        private void StopPlay()
        {
            _waveOut?.Stop();
            _waveOut?.Dispose();
            _waveOut = null;
            IsPlaying.Value = false;
        }

        private void ToggleRecord()
        {
            if (_waveIn != null)
            {
                StopRecord();
                return;
            }

            try
            {
                // 16-bit mono, so each sample is two bytes, which PeakLevel reads as one Int16.
                _waveIn = new WaveInEvent { WaveFormat = new WaveFormat(16000, 16, 1) };
                _waveIn.DataAvailable += (_, e) => InputLevel.Value = PeakLevel(e.Buffer, e.BytesRecorded);
                _waveIn.StartRecording();
                IsRecording.Value = true;
            }
            catch (Exception e)
            {
                Logger.Exception(e);
                StopRecord();
                Message.Value = e.Message;
            }
        }

        private void StopRecord()
        {
            _waveIn?.StopRecording();
            _waveIn?.Dispose();
            _waveIn = null;
            IsRecording.Value = false;
            // Resets the meter, since no further buffers will update it.
            InputLevel.Value = 0;
        }

        private void StopAll()
        {
            StopPlay();
            StopRecord();
        }

        /// <summary>
        /// Largest absolute 16-bit sample in the buffer, as a percentage of full scale.
        /// </summary>
        private static int PeakLevel(byte[] buffer, int bytes)
        {
            var peak = 0;
            // i + 1 < bytes skips a trailing odd byte instead of reading past BytesRecorded.
            for (var i = 0; i + 1 < bytes; i += 2)
            {
                peak = Math.Max(peak, Math.Abs((int)BitConverter.ToInt16(buffer, i)));
            }
            // Example: a peak of 16384 gives 16384 * 100 / 32767 = 50. Abs of short.MinValue as
            // int is 32768, which still gives 100.
            return Math.Min(100, peak * 100 / short.MaxValue);
        }
    }
}
