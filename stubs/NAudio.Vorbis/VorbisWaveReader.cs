// Stand-in for the NAudio.Vorbis package (not served here): reads Ogg Vorbis through NVorbis and hands it on to
// NAudio as 32-bit IEEE-float PCM.
using System;
using System.IO;
using NAudio.Wave;
using NVorbis;

namespace NAudio.Vorbis
{
    public class VorbisWaveReader : WaveStream, ISampleProvider
    {
        private readonly VorbisReader _reader;
        private readonly WaveFormat _waveFormat;
        private float[] _sampleBuffer = Array.Empty<float>();

        public VorbisWaveReader(Stream sourceStream)
        {
            _reader = new VorbisReader(sourceStream, true);
            _waveFormat = WaveFormat.CreateIeeeFloatWaveFormat(_reader.SampleRate, _reader.Channels);
        }

        public override WaveFormat WaveFormat => _waveFormat;

        /// <summary>
        /// Decoded length in bytes.
        /// </summary>
        public override long Length => _reader.TotalSamples * _waveFormat.BlockAlign;

        /// <summary>
        /// Position in bytes of decoded audio; set on a whole sample frame.
        /// </summary>
        public override long Position
        {
            get => _reader.SamplePosition * _waveFormat.BlockAlign;
            set => _reader.SamplePosition = value / _waveFormat.BlockAlign;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int samples = count / sizeof(float);
            // Whole frames only, so the channels stay interleaved.
            samples -= samples % _waveFormat.Channels;
            if (_sampleBuffer.Length < samples) _sampleBuffer = new float[samples];

            int read = Read(_sampleBuffer, 0, samples);
            Buffer.BlockCopy(_sampleBuffer, 0, buffer, offset, read * sizeof(float));
            return read * sizeof(float);
        }

        public int Read(float[] buffer, int offset, int count)
        {
            return _reader.ReadSamples(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _reader.Dispose();
            base.Dispose(disposing);
        }
    }
}
