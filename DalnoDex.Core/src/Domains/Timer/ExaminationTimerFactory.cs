/*
 * Maps a TimerMode to a concrete IExaminationTimer: total, page-limited, disabled or rest. Create
 * tests the four supported modes one by one and throws NotImplementedException for any other
 * value, so a new mode needs its own branch here.
 */
using System;

namespace DalnoDex.Core.Domains.Timer
{
    public class ExaminationTimerFactory
    {
        /// <summary>
        /// Each call constructs a new timer; nothing is cached or shared between calls.
        /// </summary>
        public static IExaminationTimer Create(TimerMode mode)
        {
            if (mode == TimerMode.MODE_1_TOTAL)
            {
                return new TotalExaminationTimer();
            }
            if (mode == TimerMode.MODE_2_PAGE_LIMITED)
            {
                return new PageLimitedExaminationTimer();
            }
            if (mode == TimerMode.MODE_3_NONE)
            {
                return new DisabledExaminationTimer();
            }
            if (mode == TimerMode.MODE_9_REST)
            {
                return new RestExaminationTimer();
            }
            throw new NotImplementedException();
        }
    }
}
