/*
 * Counts down one time limit for the whole examination and raises TotalExpire when it is used up.
 */
using System;

namespace DalnoDex.Core.Domains.Timer
{
    public class TotalExaminationTimer : ExaminatoinTimerBase
    {
        protected int _totalTimeLimit = 0;

        public override int DisplayRemainTime
        {
            get
            {
                var remainTime = _totalTimeLimit - TotalElapsedTime;
                if(remainTime < 0)
                {
                    // Clamped at zero, so a 60-second limit after 61 ticks shows 0, not -1.
                    remainTime = 0;
                }
                return remainTime; 
            }
        }

        public override void Start(int timeLimit)
        {
            _totalTimeLimit = timeLimit;
            base.Start(timeLimit);
        }

        protected override void OnTick(object sender, EventArgs e)
        {
            base.OnTick(sender, e);
            // Uses <=, so TotalExpire is raised on the tick that reaches the limit and on every
            // tick after it.
            if (_totalTimeLimit - TotalElapsedTime <= 0)
            {
                DoTotalExpire();
            }
        }
    }
}
