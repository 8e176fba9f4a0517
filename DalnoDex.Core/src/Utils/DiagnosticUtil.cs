using System;
using System.Reflection;

namespace DalnoDex.Core.Utils
{
    /// <summary>
    /// Writes the start-up environment to the log.
    /// </summary>
    public static class DiagnosticUtil
    {
        /// <summary>
        /// Logs the app name and version, OS, runtime, machine and working directory, then memory
        /// and disk figures.
        /// </summary>
        public static void Print()
        {
            Logger.Info("== Environment ===================================================================================");
            Logger.Info($"App={Assembly.GetEntryAssembly()?.GetName().Name} {Assembly.GetEntryAssembly()?.GetName().Version}");
            Logger.Info($"OS={Environment.OSVersion}, 64bitOS={Environment.Is64BitOperatingSystem}, 64bitProcess={Environment.Is64BitProcess}");
            Logger.Info($"Runtime={Environment.Version}, MachineName={Environment.MachineName}, ProcessorCount={Environment.ProcessorCount}");
            Logger.Info($"CurrentDirectory={Environment.CurrentDirectory}");
            // The ManagementUtil figures can throw. Only the message is logged, so start-up goes
            // on and the environment lines above are already written.
            try
            {
                ManagementUtil.PrintProcessMemoryUsed();
                ManagementUtil.PrintMemoryStatus();
                ManagementUtil.PrintDiskStatus();
            }
            catch (Exception e)
            {
                Logger.Error($"PrintDiagnostic failed: {e.Message}");
            }
        }
    }
}
