/*
 * Counts whole seconds of an examination on top of a timer that checks for clock drift. It raises
 * Tick every second and leaves limit checks to subclasses, which override OnTick and call
 * DoPageExpire or DoTotalExpire. Start subscribes to the timer, Next clears the page count, and
 * Pause, ReStart and Reset stop or restart the timer.
 */
using DalnoDex.Core.Utils;
using System;

namespace DalnoDex.Core.Domains.Timer
{
    public class ExaminatoinTimerBase : IExaminationTimer
    {
        private const int Milliseconds = 1000;
        /// <summary>
        /// Both counters are in seconds, since each tick follows one 1000 ms interval;
        /// TotalElapsedTime is never cleared here.
        /// </summary>
        protected int TotalElapsedTime;
        protected int PageElapsedTime;
        private RealTimeCheckTimer _timer = new RealTimeCheckTimer();
        public event EventHandler Tick;
        public event EventHandler PageExpire;
        public event EventHandler TotalExpire;

        public virtual int DisplayRemainTime
        {
            get { return 0; }
        }
        public virtual void Start(int timeLimit)
        {
            _timer.Interval = Milliseconds;
            _timer.Elapsed += OnTick;
            _timer.Start();
            Logger.Info("Timer=Start");
        }

        public void Stop()
        {
            Logger.Info("Timer=Stop");
            _timer?.Elapsed -= OnTick;
            _timer?.Stop();
            // Once Stop has run the timer is null, so Pause and Reset then do nothing.
            _timer = null;
        }

        public virtual void Next(int nextTimeLimit)
        {
            PageElapsedTime = 0;
        }

        protected virtual void OnTick(object sender, EventArgs e)
        {
            TotalElapsedTime++;
            PageElapsedTime++;
            Tick?.Invoke(this, EventArgs.Empty);
        }

        protected void DoTotalExpire()
        {
            TotalExpire?.Invoke(this, EventArgs.Empty);
        }

        protected void DoPageExpire()
        {
            PageExpire?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Pause()
        {
            Logger.Info("Timer=Pause");
            _timer?.Stop();
        }

        public virtual void ReStart()
        {
            Logger.Info("Timer=ReStart");
            _timer.Start();
        }

        /// <summary>
        /// Restarting moves the next tick to one full second after this call.
        /// </summary>
        protected void Reset()
        {
            Logger.Info("Timer=Reset");
            _timer?.Stop();
            _timer?.Start();
        }
    }
}
