/*
 * Passes when at least one audio input device exists, and reports the first device's product name.
 * Done, Result and ResultMessage are set only by Check().
 */
using NAudio.Wave;
using DalnoDex.Core.Utils;

namespace DalnoDex.Core.Domains.Checkers
{
    public class WaveInChecker : IChecker
    {
        public bool Done { get; private set; }

        public bool Result { get; private set; }

        public bool Failure => !Result;

        public string CheckName { get; private set; }

        public string Requirement { get; private set; }

        public string ResultMessage { get; private set; }

        public WaveInChecker()
        {
            CheckName = "Microphone Device";
            Requirement = "Any Device";
        }

        public void Check()
        {
            // Only device 0 is examined. With no devices the message is "None" and the check
            // fails.
            if(WaveInEvent.DeviceCount > 0)
            {
                Result = true;
                ResultMessage = WaveInEvent.GetCapabilities(0).ProductName;
            }
            else
            {
                ResultMessage = "None";
                Result = false;
            }

            Done = true;

            // The message is logged after Done is set, so both the pass and fail paths are
            // recorded.
            Logger.Info("WaveIn=" + ResultMessage);
        }
    }
}
