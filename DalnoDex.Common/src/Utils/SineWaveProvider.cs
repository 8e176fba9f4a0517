using NAudio.Wave;
using System;

namespace DalnoDex.Common.Utils
{
    public class SineWaveProvider : WaveProvider32
    {
        private int sample;

        public SineWaveProvider()
        {
            // The default tone is 880 Hz at quarter amplitude.
            Frequency = 880;
            Amplitude = 0.25f; // let's not hurt our ears            
        }

        public float Frequency { get; set; }
        public float Amplitude { get; set; }

        public override int Read(float[] buffer, int offset, int count)
        {
            var sampleRate = WaveFormat.SampleRate;
            for (int n = 0; n < count; n++)
            {
                // The phase is computed from the sample counter, so it does not drift within one
                // second.
                buffer[n + offset] = (float)(Amplitude * Math.Sin((2 * Math.PI * sample * Frequency) / sampleRate));
                sample++;
                // The counter wraps once per second. For example, at 44100 Hz it resets after
                // 44099. This is click-free only when Frequency is a whole number of Hz.
                if (sample >= sampleRate) sample = 0;
            }
            return count;
        }
    }
}
