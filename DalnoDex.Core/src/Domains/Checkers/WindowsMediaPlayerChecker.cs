/*
 * Detects Windows Media Player by reading its installation folder from the local machine registry
 * and checking that wmplayer.exe exists there. It reports the file's major version, or Not Found.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using DalnoDex.Core.Utils;

namespace DalnoDex.Core.Domains.Checkers
{
    public class WindowsMediaPlayerChecker : IChecker
    {
        public WindowsMediaPlayerChecker()
        {
            CheckName = "Windows Media Player";
            Requirement = "-";
        }

        public void Check()
        {
            // The key is opened read-only. A missing key, a missing value or a missing executable
            // all fall through to the Not Found result below.
            RegistryKey clsKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\MediaPlayer", false);
            if (clsKey != null)
            {
                string keyVal = (string)clsKey.GetValue("Installation DirectoryLFN");
                if (keyVal != null)
                {
                    string path = keyVal + "\\wmplayer.exe";
                    if (File.Exists(path))
                    {
                        FileVersionInfo v = FileVersionInfo.GetVersionInfo(path);
                        Result = true;
                        // Only the major part is reported, so a file version of 12.0.x shows as
                        // 12. The full version and the path go to the log.
                        ResultMessage = $"{v.FileMajorPart}";
                        Done = true;
                        Logger.Info("WMP=" + v.FileVersion);
                        Logger.Info("WMP.path=" + path);
                        return;
                    }
                }
            }

            Result = false;
            ResultMessage = "Not Found";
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
