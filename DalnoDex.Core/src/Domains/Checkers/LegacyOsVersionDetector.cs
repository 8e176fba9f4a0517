/*
 * Reports the operating system's major, minor and build numbers as Environment.OSVersion gives
 * them, in the same three-element order as the other detectors.
 */
using System;

namespace DalnoDex.Core.Domains.Checkers
{
    public class LegacyOsVersionDetector : IOsVersionDetector
    {
        public int[] Detect()
        {
            var major = Environment.OSVersion.Version.Major;
            var minor = Environment.OSVersion.Version.Minor;
            var build = Environment.OSVersion.Version.Build;
            return new [] { major, minor, build };
        }
    }
}
