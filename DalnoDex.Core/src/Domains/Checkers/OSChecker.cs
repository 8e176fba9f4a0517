/*
 * Checks whether the running OS meets a minimum Windows version. The constructor turns an OsType
 * into a required major.minor.build triple and a readable label. Check() asks the detector for the
 * actual version numbers, compares them with the requirement in order, and stores a label for what
 * was found. Done, Result and ResultMessage are set only by Check().
 */
using DalnoDex.Core.Utils;

namespace DalnoDex.Core.Domains.Checkers
{
    public class OsChecker : IChecker
    {
        public bool Done { get; private set; }

        public bool Result { get; private set; }

        public bool Failure => !Result;

        public string CheckName { get; private set; }

        public string Requirement { get; private set; }

        public string ResultMessage { get; private set; }

        /// <summary>
        /// The required version that Check() compares against. For an OsType the switch does not
        /// list, all three stay 0, so Requirement reads "Unknown" and any detected major version
        /// above 0 passes.
        /// </summary>
        private readonly int _major;
        private readonly int _minor;
        private readonly int _build;
        private readonly IOsVersionDetector _detector;

        /// <summary>
        /// Uses the legacy detector by default; pass a detector to the other constructor to replace
        /// it, for example in tests.
        /// </summary>
        public OsChecker(OsType osType) : this(osType, new LegacyOsVersionDetector())
        {
        }

        public OsChecker(OsType osType, IOsVersionDetector detector)
        {
            switch (osType)
            {
                case OsType.WindowsVista:
                    _major = 6;
                    _minor = 0;
                    _build = 0;
                    break;
                case OsType.Windows7:
                    _major = 6;
                    _minor = 1;
                    _build = 0;
                    break;
                case OsType.Windows8:
                    _major = 6;
                    _minor = 2;
                    _build = 0;
                    break;
                case OsType.Windows10:
                    _major = 10;
                    _minor = 0;
                    _build = 0;
                    break;
                case OsType.Windows11:
                    _major = 10;
                    _minor = 0;
                    // Windows 11 shares major 10 and minor 0 with Windows 10 and differs only in
                    // the minimum build.
                    _build = 22000;
                    break;
            }

            CheckName = "OS";
            Requirement = GetOSVersion(_major, _minor, _build);
            _detector = detector;
        }

        public void Check()
        {
            // The detector must return at least major and minor. A missing third element is
            // treated as build 0.
            int[] versionNumbers = _detector.Detect();
            int os_major = versionNumbers[0];
            int os_minor = versionNumbers[1];
            int os_build = versionNumbers.Length > 2 ? versionNumbers[2] : 0;
            // Compares major, then minor, then build, and build counts only when the first two are
            // equal. For example, requiring 10.0.22000 and detecting 10.0.19045 fails on build,
            // while detecting 6.3 against 6.1 passes on minor alone.
            if (os_major > _major)
            {
                Result = true;
            }
            else if (os_major == _major && os_minor > _minor)
            {
                Result = true;
            }
            else if (os_major == _major && os_minor == _minor && os_build >= _build)
            {
                Result = true;
            }
            else
            {
                Result = false;
            }

            // ResultMessage describes the detected version, not whether it passed. 10.0.19045
            // gives "Windows\n10 or later".
            ResultMessage = GetOSVersion(os_major, os_minor, os_build);
            Done = true;
            Logger.Info("OS=" + ResultMessage);
        }

        /// <summary>
        /// Maps a version to a display label. The newline in most labels splits them over two
        /// lines. Pairs the switch does not list, including any major 10 minor above 0, give
        /// "Unknown". Build matters only for 10.0, where 22000 or higher reads as Windows 11.
        /// </summary>
        private string GetOSVersion(int major, int minor, int build)
        {
            switch (major)
            {
                case 5:
                    switch (minor)
                    {
                        case 0:
                            return "Windows 2000";
                        case 1:
                            return "Windows XP";
                        case 2:
                            return "Windows XP 64-Bit Edition or Windows Server 2003";
                    }
                    break;
                case 6:
                    switch (minor)
                    {
                        case 0:
                            return "Windows\nVista or later";
                        case 1:
                            return "Windows\n7 or later";
                        case 2:
                            return "Windows\n8 or later";
                        case 3:
                            return "Windows\n8.1 or later";
                    }
                    break;
                case 10:
                    switch (minor)
                    {
                        case 0:
                            if (build >= 22000)
                            {
                                return "Windows\n11 or later";
                            }
                            return "Windows\n10 or later";
                    }
                    break;
            }

            return "Unknown";
        }
    }
}
