/*
 * Logs memory and disk figures for diagnostics: process memory comes from the current Process,
 * while system memory and disk data come from WMI classes queried through System.Management. Each
 * WMI object is disposed after its properties are logged through a helper that prefixes the class
 * name and key.
 */
using System.Diagnostics;
using System.Management;

namespace DalnoDex.Core.Utils
{
    public static class ManagementUtil
    {
        /// <summary>
        /// Holds the last reading taken by PrintProcessMemoryUsed; it starts at 0, so the first
        /// call's difference equals the whole value.
        /// </summary>
        private static long _previousProcessMemoryUsed = 0;

        public static void PrintProcessMemoryUsed()
        {
            var value = GetProcessMemoryUsed();
            // Integer division truncates toward zero: a 1.5 MB rise reports +1 MB, and a 0.5 MB
            // drop gives 0, shown as +0 MB.
            var diff = (value - _previousProcessMemoryUsed) / 1024 / 1024;
            var diffText = diff >= 0 ? $"+{diff} MB" : $"{diff} MB";
            Logger.Info($"ProcessPrivateMemoryUsed={value / 1024 / 1024} MB, {diffText}");
            _previousProcessMemoryUsed = value;
        }

        public static long GetProcessMemoryUsed()
        {
            var proc = Process.GetCurrentProcess();
            // Returns the working set, the physical memory currently mapped to the process, not
            // the private byte count below.
            return proc.WorkingSet64;
        }

        public static long GetProcessPrivateMemoryUsed()
        {
            var proc = Process.GetCurrentProcess();
            return proc.PrivateMemorySize64;
        }

        public static void PrintMemoryStatus()
        {
            Logger.Info("PrintMemoryStatus()");
            using (var mc = new ManagementClass("Win32_OperatingSystem"))
            using (var moc = mc.GetInstances())
            {
                foreach (var mo in moc)
                {
                    using (ManagementBaseObject mbo = mo)
                    {
                        PrintValue(mbo, "TotalVisibleMemorySize");
                        PrintValue(mbo, "TotalVirtualMemorySize");
                        PrintValue(mbo, "FreePhysicalMemory");
                        PrintValue(mbo, "FreeVirtualMemory");
                    }
                }
            }
        }

        public static void PrintDiskStatus()
        {
            Logger.Info("PrintDiskStatus()");
            using (var mc = new ManagementClass("Win32_LogicalDisk"))
            using (var moc = mc.GetInstances())
            {
                foreach (var mo in moc)
                {
                    using (ManagementBaseObject mbo = mo)
                    {
                        PrintValue(mbo, "Name");
                        PrintValue(mbo, "Size");
                        PrintValue(mbo, "FreeSpace");
                        PrintValue(mbo, "VolumeName");
                        PrintValue(mbo, "DriveType");
                        // Stops after the first instance, so only the first logical disk WMI
                        // enumerates is logged.
                        break;
                    }
                }
            }
        }

        private static void PrintValue(ManagementBaseObject o, string key)
        {
            // Reads the property by name through the indexer, and a null value prints as empty in
            // the interpolated text.
            Logger.Info($"Log:{o.ClassPath.ClassName}:{key}={o[key]}");
        }
    }
}
