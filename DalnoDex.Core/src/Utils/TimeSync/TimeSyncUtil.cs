/*
 * Measures how far the client clock drifts against a server time source. InitializeAsync must run
 * first: it stores the getter and records the baseline set. Every later GetTimeSet replaces
 * PreviousTimeSet, and the drift is that set minus the baseline, compared against Tolerance. Check
 * logs the current drift and swallows any failure. The registry check reads the Windows Time
 * service's Type setting.
 */
using System;
using System.Threading.Tasks;
using DalnoDex.Core.Domains.Checkers.Time;
using Microsoft.Win32;

namespace DalnoDex.Core.Utils.TimeSync
{
    
    public static class TimeSyncUtil
    {

        public static TimeSet FirstTimeSet;
        public static TimeSet PreviousTimeSet;
        public static ITimeGetter TimeGetter;

        /// <summary>
        /// Drift whose absolute size is at or below this counts as in tolerance.
        /// </summary>
        public static TimeSpan Tolerance = TimeSpan.FromMinutes(3);

        public static string TimeSyncRegistryKey = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\W32Time\\Parameters";

        public static string TimeSyncRegistryValue = "Type";

        public static async Task Check()
        {
            try
            {
                
            // Before InitializeAsync the getter and baseline are null, so the failure lands in the
            // empty catch and nothing is logged.
            var timeDiff = await CalculateElapsedTimeDiff();
            Logger.Info("TimeSyncUtil.Check(): TimeDiff=" + timeDiff.TotalSeconds + "s, RTT=" + PreviousTimeSet.Rtt.TotalMilliseconds + "ms, InTolerance=" + PreviousElapsedTimeDiffInTolerance);
            }
            catch
            {
                
            }

        }

        public static async Task<TimeSet> InitializeAsync(ITimeGetter timeGetter)
        {
            TimeGetter = timeGetter;
            FirstTimeSet = await GetTimeSet();
            return FirstTimeSet;
        }

        public static async Task<TimeSpan> CalculateElapsedTimeDiff()
        {
            var timeSet = await GetTimeSet();
            var diff = timeSet - FirstTimeSet;
            return diff;
        }

        public static async Task<TimeSet> GetTimeSet()
        {
            // Local time is read before the request. Adding half the round trip below estimates
            // when the server read its clock: a 200 ms RTT moves ClientTime forward by 100 ms.
            var clientTime = DateTime.Now;
            DateTime serverTime = await TimeGetter.GetTimeAsync();
            Logger.Info("serverTime: " + serverTime.ToString());
            var rtt = DateTime.Now - clientTime;

            var set = new TimeSet
            {
                ClientTime = clientTime + new TimeSpan(rtt.Ticks/2),
                ServerTime = serverTime,
                Rtt = rtt
            };
            // Every fetch, including the baseline, becomes the latest set that
            // PreviousElapsedTimeDiff reads.
            PreviousTimeSet = set;
            return set;
        }

        public static bool IsTimeSyncedByRegistry()
        {
            string w = (string) Registry.GetValue(TimeSyncRegistryKey, TimeSyncRegistryValue, null);
            // A missing key or value yields null, which also counts as synced. Only the exact text
            // NoSync reports false.
            return w != "NoSync";
        }

        public static bool HasPreviousTimeSet => PreviousTimeSet != null;

        public static TimeSpan PreviousElapsedTimeDiff
        {
            get
            {
                if (FirstTimeSet == null || PreviousTimeSet == null)
                {
                    // Zero drift before both sets exist, so the tolerance check passes then.
                    return default(TimeSpan);
                }

                var diff = PreviousTimeSet - FirstTimeSet;
                return diff;
            }
        }

        public static bool PreviousElapsedTimeDiffInTolerance => PreviousElapsedTimeDiff.Duration() <= Tolerance;
    }
}
