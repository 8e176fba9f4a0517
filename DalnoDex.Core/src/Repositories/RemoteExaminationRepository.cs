/*
 * Fetches examination text through DownloadService.DownloadString, which sends type "file" with
 * the path as filename; Name is the last segment of that path, e.g. "exam01" for "sets/exam01".
 */
using DalnoDex.Core.Services.Administration;
using System.IO;
using System.Threading.Tasks;

namespace DalnoDex.Core.Repositories
{
    public class RemoteExaminationRepository : IExaminationRepository
    {
        private readonly string _getDataPartedPath;
        private readonly DownloadService _downloadService;

        public RemoteExaminationRepository(string getDataPartedPath, DownloadService downloadService)
        {
            _getDataPartedPath = getDataPartedPath;
            Name = Path.GetFileName(_getDataPartedPath);
            _downloadService = downloadService;
        }

        public string Load()
        {
            // Errors are not wrapped here, unlike in DownloadService.DownloadFile.
            return _downloadService.DownloadString(_getDataPartedPath);
        }

        public Task<string> LoadAsync()
        {
            return _downloadService.DownloadStringAsync(_getDataPartedPath);
        }

        public string Name { get; set; }
    }
}
