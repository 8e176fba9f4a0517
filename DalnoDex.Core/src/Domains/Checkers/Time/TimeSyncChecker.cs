using System;
using System.Net.Http;
using System.Threading.Tasks;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.TimeSync;

namespace DalnoDex.Core.Domains.Checkers.Time
{
    /// <summary>
    /// Checks in three steps that the clock is fit for use. First the registry must show time sync
    /// enabled. Then the offset from the server time must be within a tolerance. Finally, after
    /// waiting one interval, the drift measured across that wait must be within a second tolerance.
    /// The first step that fails sets a message and stops. Result becomes true only when all three
    /// pass.
    /// </summary>
    public class TimeSyncChecker : IChecker
    {
        /// <summary>
        /// Set once the registry step passes, so callers can tell a sync-disabled failure from a
        /// later one.
        /// </summary>
        public bool ValidRegistry { get; set; }

        private readonly ITimeGetter _timeGetter;
        private readonly TimeSpan _interval;
        private readonly TimeSpan _syncTolerance;
        private readonly TimeSpan _intervalTolerance;

        public TimeSyncChecker(ITimeGetter timeGetter, TimeSpan interval, TimeSpan syncTolerance, TimeSpan intervalTolerance)
        {
            CheckName = "Time";
            Requirement = "Valid";
            _timeGetter = timeGetter;
            _interval = interval;
            _syncTolerance = syncTolerance;
            _intervalTolerance = intervalTolerance;
        }

        public async Task CheckAsync()
        {
            try
            {
                if (!TimeSyncUtil.IsTimeSyncedByRegistry())
                {
                    ResultMessage = "Disable NTP";
                    Done = true;
                    return;
                }

                ValidRegistry = true;
                // InitializeAsync takes its reading from the given time getter, and
                // CalculateElapsedTimeDiff below measures against it, so this call must come
                // first.
                var result1 = await TimeSyncUtil.InitializeAsync(_timeGetter);
                if (result1.ClientServerDifferenceDuration > _syncTolerance)
                {
                    ResultMessage = "Require TimeSync";
                    Done = true;
                    return;
                }

                // The wait gives the clock time to drift, for example a 60-second interval, before
                // the elapsed-time difference is measured.
                await Task.Delay(_interval);

                var result2 = await TimeSyncUtil.CalculateElapsedTimeDiff();
                // Duration() uses the absolute value, so the clock running fast or slow past the
                // tolerance both fail.
                if (result2.Duration() > _intervalTolerance)
                {
                    ResultMessage = "Warning too big gain/lose";
                    Done = true;
                    return;
                }

                Result = true;
                ResultMessage = "-";
            }
            catch (HttpRequestException e)
            {
                Result = false;
                ResultMessage = "-";
                Logger.Exception(e);
            }

            Done = true;
        }

        /// <summary>
        /// Only the asynchronous check is supported, because it awaits the network and a delay.
        /// </summary>
        public void Check()
        {
            throw new NotSupportedException("Use CheckAsync.");
        }

        public bool Done { get; private set; }

        public bool Result { get; private set; }

        public bool Failure => !Result;

        public string CheckName { get; }

        public string Requirement { get; }

        public string ResultMessage { get; private set; }
    }
}
