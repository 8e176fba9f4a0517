using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using DalnoDex.Core.Utils;

namespace DalnoDex.Common.Utils
{
    /// <summary>
    /// Starts and stops the OS calculator (ButtonCalculatorType.Os). While it is started, Elapsed
    /// reports every second, on the UI thread, whether it is still running.
    /// </summary>
    public class OsCalculatorManager
    {
        public static OsCalculatorManager Current { get; } = new OsCalculatorManager();

        // calc.exe hands over to the store calculator on newer Windows, so all three names count.
        private static readonly string[] ProcessNames = { "CalculatorApp", "Calculator", "calc" };

        private readonly DispatcherTimer _timer;

        public event Action<object, bool> Elapsed;

        private OsCalculatorManager()
        {
            // Bound to the application's dispatcher, so Application.Current must exist when
            // Current is first read, and ticks run on the UI thread.
            _timer = new DispatcherTimer(DispatcherPriority.Normal, System.Windows.Application.Current.Dispatcher)
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            _timer.Tick += (_, _) =>
            {
                var alive = IsAlive();
                Elapsed?.Invoke(this, alive);
                // Reports false once, then the timer stops itself until the next start.
                if (!alive)
                    _timer.Stop();
            };
        }

        public void ToggleOsCalculator()
        {
            // A running calculator is stopped rather than started a second time.
            if (IsAlive())
            {
                Stop();
                return;
            }

            Logger.Info("OsCalculator=Start");
            Process.Start(new ProcessStartInfo("calc.exe") { UseShellExecute = true });
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
            // Kills every process under any of the names, including ones not started here; a
            // failed kill is logged and the loop goes on.
            foreach (var process in ProcessNames.SelectMany(Process.GetProcessesByName))
            {
                try
                {
                    process.Kill();
                    Logger.Info("OsCalculator=Stop");
                }
                catch (Exception e)
                {
                    Logger.Exception(e);
                }
                finally
                {
                    process.Dispose();
                }
            }
            Elapsed?.Invoke(this, false);
        }

        private static bool IsAlive()
        {
            var processes = ProcessNames.SelectMany(Process.GetProcessesByName).ToList();
            // Only the count is needed, so each Process handle is released at once.
            processes.ForEach(p => p.Dispose());
            return processes.Count > 0;
        }
    }
}
