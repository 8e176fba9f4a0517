/*
 * Checks free space on drive C against a byte threshold, shows a modal warning when space is below
 * a second threshold, and records a pass flag plus a readable megabyte figure.
 */
using System.IO;
using System.Windows;
using DalnoDex.Core.Services.Application;
using DalnoDex.Core.Utils;

namespace DalnoDex.Core.Domains.Checkers
{
    public class DiskSizeChecker : IChecker
    {
        private readonly int _size;

        private readonly double _warningSize;

        public DiskSizeChecker(int size, double warningSize = 0.0)
        {
            _size = size;
            _warningSize = warningSize;
            CheckName = "Disk Size";
            // These are decimal megabytes with integer division, so 500000000 bytes shows as 500
            // MB.
            Requirement = $"{_size / 1000 / 1000} MB";
        }

        public void Check()
        {
            DriveInfo drive = new DriveInfo("C");
            Result = drive.TotalFreeSpace > _size;
            // With the default warningSize of 0 no warning appears, since free space is never
            // negative. The dialog blocks until it is closed, so Done is set only after that.
            if (drive.TotalFreeSpace < this._warningSize)
            {
                MessageBox.Show((string)ResourceService.Current.Resources.DiskSizeChecker_Warning, "Warning",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            ResultMessage = $"{drive.TotalFreeSpace / 1000 / 1000} MB";
            Done = true;
            Logger.Info("DiskSize=" + ResultMessage);
        }

        public bool Done { get; private set; }

        public bool Result { get; private set; }

        public bool Failure { get { return !Result; } }

        public string CheckName { get; private set; }

        public string Requirement { get; private set; }

        public string ResultMessage { get; private set; }
    }
}
