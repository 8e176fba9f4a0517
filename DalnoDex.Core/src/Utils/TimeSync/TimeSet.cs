/*
 * Pairs one client clock reading with a server reading and the round trip needed to fetch it.
 */
using System;

namespace DalnoDex.Core.Utils.TimeSync
{
    [Serializable]
    public class TimeSet
    {
        public DateTime ClientTime;
        public DateTime ServerTime;

        public TimeSpan Rtt;

        public TimeSpan ClientServerDifferenceDuration => (ServerTime - ClientTime).Duration();

        public static TimeSpan operator -(TimeSet d1, TimeSet d2)
        {
            var v1 = d1.ClientTime - d2.ClientTime;
            var v2 = d1.ServerTime - d2.ServerTime;

            // Client elapsed minus server elapsed: if the client moved 65 s while the server moved
            // 60 s, the result is +5 s.
            return v1 - v2; 
        }
    }
}
