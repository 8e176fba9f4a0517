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
            if (WaveOut.DeviceCount > 0)
            {
                Result = WaveOut.GetCapabilities(0).SupportsWaveFormat(SupportedWaveFormat.WAVE_FORMAT_44S16);
                ResultMessage = WaveOut.GetCapabilities(0).ProductName;
            }
            else
            {
                ResultMessage = "None";
                Result = false;
            }

            Done = true;
            Logger.Info("WaveOut.DeviceCount=" + WaveOut.DeviceCount);
            Logger.Info("WaveOut.SupportsWaveFormat=" + Result);
            Logger.Info("WaveOut.ProductName=" + ResultMessage);
        }
    }
}
