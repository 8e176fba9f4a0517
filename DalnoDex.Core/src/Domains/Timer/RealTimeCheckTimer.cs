/*
 * Raises Elapsed once per Interval milliseconds by checking the wall clock every 100 ms, instead
 * of relying on the system timer's own period.
 */
using DalnoDex.Core.Utils;
using System;
using System.Timers;
using Timer = System.Timers.Timer;

namespace DalnoDex.Core.Domains.Timer
{
    public class RealTimeCheckTimer
    {
        private DateTime _beforeDateTime;
        private DateTime _nextTriggerDateTime;
        private readonly System.Timers.Timer _timer;
        /// <summary>
        /// Zero until set, in which case every poll fires; the setter refuses zero or negative
        /// values.
        /// </summary>
        private double _interval;
        public double Interval
        {
            get { return _interval; }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentException("Intervalは0より大きい値を設定してください");
                }
                _interval = value;
            }
        }

        public event EventHandler Elapsed;

        public RealTimeCheckTimer()
        {
            _timer = new System.Timers.Timer();
        }

        public void Start()
        {
            _beforeDateTime = DateTime.Now;
            _nextTriggerDateTime = DateTime.Now.AddMilliseconds(Interval);
            _timer.Interval = 100;
            _timer.Elapsed += OnTick;
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Elapsed -= OnTick;
            _timer.Stop();
        }

        private void OnTick(object sender, EventArgs e)
        {
            var diff = DateTime.Now - _beforeDateTime;
            // 経過時間が0以下の場合や、1秒より大きい場合は想定外なのでリセットする
            if (diff.TotalMilliseconds <= 0 || diff.TotalMilliseconds > 1000)
            {
                Logger.Info($"時間ズレ検知:{diff.TotalMilliseconds}ms");
                // Resetting the trigger to now makes it fire at once below and restarts the
                // schedule from this point, for example after a gap of several seconds between
                // polls.
                _nextTriggerDateTime = DateTime.Now;
            }


            _beforeDateTime = DateTime.Now;
            if (DateTime.Now >= _nextTriggerDateTime)
            {
                // Advancing from the old trigger rather than from now stops ticks from drifting:
                // with Interval 1000, a poll at 1050 ms fires and schedules the next one at 2000
                // ms, not 2050.
                _nextTriggerDateTime = _nextTriggerDateTime.AddMilliseconds(Interval);
                OnElapsed();
            }
        }

        private void OnElapsed()
        {
            Elapsed?.Invoke(this, EventArgs.Empty);
        }
    }
}
