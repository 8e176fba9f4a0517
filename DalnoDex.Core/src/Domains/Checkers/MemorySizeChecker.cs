/*
 * Reads total visible memory from WMI's Win32_OperatingSystem and logs it with the free physical
 * memory. The check passes when the total exceeds a byte threshold, and both figures are shown in
 * binary megabytes.
 */
using System;
using System.Management;
using DalnoDex.Core.Utils;

namespace DalnoDex.Core.Domains.Checkers
{
    public class MemorySizeChecker : IChecker
    {
        private readonly long _size;

        private readonly double _warningSize;

        public MemorySizeChecker(long size, double warningSize = 0.0)
        {
            _size = size;
            _warningSize = warningSize;
            CheckName = "Memory Size";
            // These are binary megabytes, so 4294967296 bytes shows as 4096 MB.
            Requirement = $"{_size / 1024 / 1024} MB";
        }

        public void Check()
        {
            ulong memory = 0;
            using (var mc = new ManagementClass("Win32_OperatingSystem"))
            {
                using (var moc = mc.GetInstances())
                {
                    foreach (var mo in moc)
                    {
                        using (mo)
                        {
                            // WMI reports these sizes in kilobytes. If there are several
                            // instances, the last one read wins.
                            memory = (ulong)mo["TotalVisibleMemorySize"];
                            Logger.Info("TotalVisibleMemorySize=" + memory);

                            ulong freeMemory = (ulong)mo["FreePhysicalMemory"];
                            Logger.Info("FreePhysicalMemory=" + freeMemory);
                        }
                    }
                }
            }
            // Kilobytes times 1024 gives bytes. If WMI returns no instance, memory stays 0 and the
            // check fails. Example: 8388608 KB is shown as 8192 MB.
            Result = memory * 1024 > (ulong)_size;
            ResultMessage = $"{memory / 1024} MB";
            Done = true;
        }

        public bool Done { get; private set; }

        public bool Result { get; private set; }

        public bool Failure { get { return !Result; } }

        public string CheckName { get; private set; }

        public string Requirement { get; private set; }

        public string ResultMessage { get; private set; }
    }
}
