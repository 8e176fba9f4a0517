/*
 * Reads the operating system version string from WMI and returns it as integers, padded to at
 * least three parts.
 */
using System.Linq;
using System.Management;

namespace DalnoDex.Core.Domains.Checkers
{
    public class WmiOsVersionDetector : IOsVersionDetector
    {
        public int[] Detect()
        {
            var mc = new ManagementClass("Win32_OperatingSystem");
            var moc = mc.GetInstances();
            foreach (var manageObject in moc)
            {
                // "10.0.10586" みたいな感じの値が "Version" に入ってる
                var version = ((string)manageObject["Version"]).Split('.').Select(int.Parse).ToArray();
                // Example: "10.0.10586" gives [10, 0, 10586] and "6.1" gives [6, 1, 0]. More than
                // three parts are returned unchanged, and a non-numeric part makes int.Parse
                // throw.
                if (version.Length >= 3)
                {
                    return version;
                }

                if (version.Length == 2)
                {
                    return new [] { version[0], version[1], 0 };
                }

                return new int[] { version[0], 0, 0 };
            }

            // Null when WMI returns no instance.
            return null;
        }
    }
}
