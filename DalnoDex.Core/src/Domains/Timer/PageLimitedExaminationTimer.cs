/*
 * Counts down a time limit for each page and raises PageExpire when that page's time runs out.
 */
using System;

namespace DalnoDex.Core.Domains.Timer
{
    internal class PageLimitedExaminationTimer : ExaminatoinTimerBase
    {
        private int _pageTimeLimit;
        public override int DisplayRemainTime
        {
            get { return _pageTimeLimit - PageElapsedTime; }
        }

        public override void Start(int timeLimit)
        {
            _pageTimeLimit = timeLimit;
            base.Start(timeLimit);
        }

        public override void Next(int nextTimeLimit)
        {
            // Reset comes first, so the first tick of the new page is a full second away.
            Reset();
            _pageTimeLimit = nextTimeLimit;
            base.Next(nextTimeLimit);
        }

        protected override void OnTick(object sender, EventArgs e)
        {
            base.OnTick(sender, e);
            // Fires once per page, for example on the 30th tick of a 30-second page; after that
            // the remaining time goes negative.
            if (_pageTimeLimit - PageElapsedTime == 0)
            {
                DoPageExpire();
            }
        }
    }
}
