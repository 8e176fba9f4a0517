/*
 * Checks that an audio output device exists and that the first one supports the WAVE_FORMAT_44S16
 * format. It reports the device's product name and logs the count, the format result and the name.
 * The device count and capabilities are queried through NAudio's WinMM interop.
 */
using System;
using System.Runtime.InteropServices;
using NAudio;
using NAudio.Wave;
using DalnoDex.Core.Utils;

namespace DalnoDex.Core.Domains.Checkers
{
    public class WaveOutChecker : IChecker
    {
        public bool Done { get; private set; }

        public bool Result { get; private set; }

        public bool Failure => !Result;

        public string CheckName { get; private set; }

        public string Requirement { get; private set; }

        public string ResultMessage { get; private set; }

        public WaveOutChecker()
        {
            CheckName = "Sound Device";
            Requirement = "Any Device";
        }

        public void Check()
        {
            if (DeviceCount > 0)
            {
                // Result depends only on device 0's format support. Having a device whose format
                // is unsupported still fails, but ResultMessage then holds its name rather than
                // "None".
                Result = GetCapabilities(0).SupportsWaveFormat(SupportedWaveFormat.WAVE_FORMAT_44S16);
                ResultMessage = GetCapabilities(0).ProductName;
            }
            else
            {
                ResultMessage = "None";
                Result = false;
            }

            Done = true;
            // DeviceCount is queried again here, so the logged count is read after the check, not
            // stored from it.
            Logger.Info("WaveOut.DeviceCount=" + DeviceCount);
            Logger.Info("WaveOut.SupportsWaveFormat=" + Result);
            Logger.Info("WaveOut.ProductName=" + ResultMessage);
        }

        // The WaveOut device statics of NAudio's WinForms package, through the winmm calls of NAudio.WinMM.
        private static int DeviceCount => WaveInterop.waveOutGetNumDevs();

        /// <summary>
        /// Fills the capabilities structure for the given device number. MmException.Try throws if
        /// waveOutGetDevCaps returns an error code, naming that call.
        /// </summary>
        private static WaveOutCapabilities GetCapabilities(int deviceNumber)
        {
            var caps = new WaveOutCapabilities();
            MmException.Try(WaveInterop.waveOutGetDevCaps((IntPtr)deviceNumber, out caps, Marshal.SizeOf(caps)), "waveOutGetDevCaps");
            return caps;
        }
    }
}
