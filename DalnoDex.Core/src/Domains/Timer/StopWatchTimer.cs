using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace DalnoDex.Core.Domains.Timer
{
    /// <summary>
    /// Runs a busy loop on a pool thread and raises Elapsed each time Interval milliseconds have
    /// passed.
    /// </summary>
    public class StopWatchTimer
    {
        private bool _running;
        private Task _task;
        private CancellationTokenSource _cancellationTokenSource;
        private Stopwatch _stopwatch;

        public double Interval { get; set; }

        public event EventHandler Elapsed;

        public StopWatchTimer()
        {
            _stopwatch = new Stopwatch();
            _running = false;
        }

        public void Start()
        {
            if (_task != null)
            {
                if (_task.Status == TaskStatus.Running || _task.Status == TaskStatus.WaitingToRun)
                {
                    // The loop checks this token, so a task that is already running ends too.
                    _cancellationTokenSource.Cancel();
                }
            }
            _running = true;
            _cancellationTokenSource = new CancellationTokenSource();
            // The token stops a task that has not started yet and ends the loop of one that has.
            var token = _cancellationTokenSource.Token;
            _task = Task.Run(() => OnTick(token), token);

        }

        public void Stop()
        {
            _running = false;
        }

        private void OnTick(CancellationToken token)
        {
            _stopwatch.Restart();
            // Stop clears this flag, and a later Start cancels the token; either ends the loop.
            while (_running && !token.IsCancellationRequested)
            {
                if (_stopwatch.ElapsedMilliseconds >= Interval)
                {
                    OnElapsed();
                    // Restarting after the handler returns puts the handler's own run time between
                    // ticks.
                    _stopwatch.Restart();
                }
            }
        }

        private void OnElapsed()
        {
            Elapsed?.Invoke(this, EventArgs.Empty);
        }


    }
}
