using System.Diagnostics;
using System.Linq;
using System.Timers;
using DalnoDex.Core.Utils;

namespace DalnoDex.Common.Utils
{
    /// <summary>
    /// Multi-process watch: while it runs, it checks every second for other processes of this
    /// program and logs each one it finds once.
    /// </summary>
    public class AppManager
    {
        public static AppManager Current { get; } = new AppManager();

        private readonly Timer _timer = new Timer(1000);
        private readonly System.Collections.Generic.HashSet<int> _reported = new();

        private AppManager()
        {
            // System.Timers.Timer raises Elapsed on thread-pool threads, so Watch does not run on
            // the UI thread.
            _timer.Elapsed += (_, _) => Watch();
        }

        public void StartWatcher()
        {
            Logger.Info("StartWatcher");
            _timer.Start();
        }

        public void StopWatcher()
        {
            _timer.Stop();
            Logger.Info("StopWatcher");
        }

        private void Watch()
        {
            using var self = Process.GetCurrentProcess();
            // Processes are matched by name only, so any process with the same name counts.
            var others = Process.GetProcessesByName(self.ProcessName).Where(p => p.Id != self.Id);
            foreach (var other in others)
            {
                // Add returns false for an Id already seen, so each process is logged once. Ids
                // are never removed.
                if (_reported.Add(other.Id))
                {
                    Logger.Error($"Another process of this program is running, Id={other.Id}");
                }
                // Every Process returned is disposed after it is checked.
                other.Dispose();
            }
        }
    }
}
