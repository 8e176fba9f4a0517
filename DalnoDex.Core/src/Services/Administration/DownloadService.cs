/*
 * Client for one download endpoint, baseUrl plus an endpoint that defaults to
 * "/client/cat_download". Each request sends a type field ("path", "file" or "menu") with the MAC
 * address, and "file" requests also send the file name. GetDirs lists remote directories,
 * DownloadFile and DownloadMenu save responses under LocalDir, and DownloadString returns a file's
 * text without saving it. The async variants either wrap the synchronous methods in Task.Run or
 * use the client's task-based call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Repositories;
using DalnoDex.Core.Utils;
using Newtonsoft.Json.Linq;

namespace DalnoDex.Core.Services.Administration
{
    public class DownloadService
    {
        private readonly string _baseUrl;
        protected internal readonly string LocalDir;
        protected internal readonly string _macAddress;
        internal readonly string CommonKey;
        private readonly string _endpoint;

        public DownloadService(string baseUrl, string localDir, string macAddress, string endpoint = null, string commonKey = null)
        {
            _baseUrl = baseUrl;
            LocalDir = localDir;
            _macAddress = macAddress;
            CommonKey = commonKey;
            _endpoint = endpoint ?? "/client/cat_download";
        }

        protected string Uri
        {
            get
            {
                return _baseUrl + _endpoint;
            }
        }

        /// <summary>
        /// Keeps downloads inside LocalDir: the combined path is resolved to a full path, which
        /// must start with the full LocalDir plus a trailing separator, compared
        /// case-insensitively. The separator stops a sibling such as "data2" from passing for
        /// "data". A rooted path, or "..\x" under LocalDir "C:\data", resolves outside "C:\data\"
        /// and throws. An empty LocalDir means the current directory.
        /// </summary>
        private string CombineLocalPath(string path)
        {
            string localPath = Path.Combine(LocalDir, path);
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(LocalDir) ? "." : LocalDir);
            string prefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(localPath).StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Path is outside the local directory: " + path);
            }
            return localPath;
        }

        public virtual List<string> GetDirs()
        {
            try
            {
                using (var webClient = new ExtWebClient())
                {
                    webClient.PostParam = new System.Collections.Specialized.NameValueCollection();
                    webClient.PostParam["type"] = "path";
                    webClient.PostParam["mac_address"] = _macAddress;
                    string result = webClient.DownloadString(Uri);
                    Logger.Info("type=path response=" + result);
                    // The response must be a JSON array of strings; any network, parse or cast
                    // failure becomes CbtException CantFetchPath.
                    return JArray.Parse(result).Select(x => (string)x).ToList();
                }
            }
            catch (Exception e)
            {
                throw new CbtException(CbtExceptionType.CantFetchPath, e);
            }
        }

        public Task<List<string>> GetDirsAsync()
        {
            return Task.Run(() => GetDirs());
        }

        public virtual void DownloadFile(string path)
        {
            try
            {
                using (var webClient = new ExtWebClient())
                {
                    // This runs before any request, so a path outside LocalDir throws IOException,
                    // which the catch below wraps as CantDownloadFile.
                    string localPath = CombineLocalPath(path);
                    webClient.PostParam = new System.Collections.Specialized.NameValueCollection();
                    webClient.PostParam["type"] = "file";
                    webClient.PostParam["filename"] = path;
                    webClient.PostParam["mac_address"] = _macAddress;

                    webClient.DownloadFile(Uri, localPath);
                    var fileExaminationRepository = new FileExaminationRepository(localPath);
                    // The saved file is read back; when it is empty the method returns without
                    // logging and leaves the empty file in place.
                    if (fileExaminationRepository.Load().Length == 0)
                    {
                        return;
                    }
                    Logger.Info($"Downloaded={localPath}");
                }
            }
            catch (Exception e)
            {
                throw new CbtException(CbtExceptionType.CantDownloadFile, e);
            }
        }

        /// <summary>
        /// Same flow as DownloadFile, but it requests type "menu" with no filename, so path only
        /// chooses where the response is stored.
        /// </summary>
        public virtual void DownloadMenu(string path)
        {
            try
            {
                using (var webClient = new ExtWebClient())
                {
                    string localPath = CombineLocalPath(path);
                    webClient.PostParam = new System.Collections.Specialized.NameValueCollection();
                    webClient.PostParam["type"] = "menu";
                    webClient.PostParam["mac_address"] = _macAddress;

                    webClient.DownloadFile(Uri, localPath);
                    var fileExaminationRepository = new FileExaminationRepository(localPath);
                    if (fileExaminationRepository.Load().Length == 0)
                    {
                        return;
                    }
                    Logger.Info($"Downloaded={localPath}");
                }
            }
            catch (Exception e)
            {
                throw new CbtException(CbtExceptionType.CantDownloadFile, e);
            }
        }

        /// <summary>
        /// Unlike the file methods, this neither writes to disk nor wraps failures in CbtException;
        /// the response is decoded as UTF-8.
        /// </summary>
        public virtual string DownloadString(string path)
        {
            using (var webClient = new ExtWebClient())
            {
                webClient.PostParam = new System.Collections.Specialized.NameValueCollection();
                webClient.PostParam["type"] = "file";
                webClient.PostParam["filename"] = path;
                webClient.PostParam["mac_address"] = _macAddress;
                webClient.Encoding = Encoding.UTF8;

                return webClient.DownloadString(Uri);
            }
        }

        public virtual Task<string> DownloadStringAsync(string path)
        {
            using (var webClient = new ExtWebClient())
            {
                webClient.PostParam = new System.Collections.Specialized.NameValueCollection();
                webClient.PostParam["type"] = "file";
                webClient.PostParam["filename"] = path;
                webClient.PostParam["mac_address"] = _macAddress;
                webClient.Encoding = Encoding.UTF8;

                return webClient.DownloadStringTaskAsync(Uri);
            }
        }

        /// <summary>
        /// Runs the blocking DownloadFile on the thread pool, so failures arrive as a faulted task
        /// carrying the CbtException.
        /// </summary>
        public virtual Task DownloadFileAsync(string path)
        {
            return Task.Run(() => DownloadFile(path));
        }

        public Task DownloadFileDataIndexAsync(string dir)
        {
            // The joined path serves both as the remote filename and, through CombineLocalPath, as
            // the local target under LocalDir; for example, dir "exam01" targets
            // LocalDir/exam01/data-index.
            string path = dir + "/data-index";
            return DownloadFileAsync(path);
        }

        public Task DownloadFileDataSettingAsync(string dir)
        {
            string path = dir + "/data-setting";
            return DownloadFileAsync(path);
        }
    }
}
