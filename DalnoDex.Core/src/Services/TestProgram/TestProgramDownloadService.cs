/*
 * Downloads test-program files from one endpoint, choosing the operation by a type field in the
 * post parameters: path returns the file list, and file returns one named file. A downloaded file
 * is written under LocalDir only after the target path is checked to stay inside it. Non-empty
 * files are then passed to ResponseParser.ValidateHash with the common key. Uri, LocalDir and
 * CommonKey come from DownloadService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Repositories;
using DalnoDex.Core.Services.Administration;
using DalnoDex.Core.Utils;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Collections.Specialized;

namespace DalnoDex.Core.Services.TestProgram
{
    public class TestProgramDownloadService : DownloadService
    {
        public TestProgramDownloadService(string baseUrl, string localDir, string endpoint = null, string commonKey = null)
            : base(baseUrl, localDir, null, endpoint, commonKey)
        {
        }

        public override List<string> GetDirs()
        {
            try
            {
                using (var cl = new ExtWebClient())
                {
                    cl.PostParam = new NameValueCollection();
                    cl.PostParam["type"] = "path";
                    // The response must be a JSON array of names; anything else fails to parse and
                    // becomes CantFetchPath.
                    return JArray.Parse(cl.DownloadString(Uri)).Select(x => (string) x).ToList();
                }
            }
            catch (Exception ex)
            {
                throw new CbtException(CbtExceptionType.CantFetchPath, ex);
            }
        }

        public override void DownloadFile(string path)
        {
            try
            {
                using (var cl = new ExtWebClient())
                {
                    var destination = Path.Combine(LocalDir, path);
                    // Rejects names such as "../x" or a rooted path, which Path.Combine and
                    // GetFullPath would place outside LocalDir; the InvalidOperationException is
                    // wrapped as CantDownloadFile like every other failure here.
                    if (!IsUnderDirectory(LocalDir, destination))
                    {
                        throw new InvalidOperationException("Invalid file path: " + path);
                    }
                    cl.PostParam = new NameValueCollection();
                    cl.PostParam["type"] = "file";
                    cl.PostParam["filename"] = path;
                    cl.DownloadFile(Uri, destination);

                    // 空であればここでリターン
                    var repo = new FileExaminationRepository(destination, null);
                    // An empty file is kept on disk but skips both the log line and the hash
                    // check.
                    if (repo.Load().Length == 0)
                    {
                        return;
                    }
                    
                    Utils.Logger.Info("Downloaded=" + destination);
                    
                    ResponseParser.ValidateHash(repo, CommonKey);
                }
            }
            catch (Exception ex)
            {
                throw new CbtException(CbtExceptionType.CantDownloadFile, ex);
            }
        }

        private static bool IsUnderDirectory(string baseDir, string target)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            // The trailing separator stops a sibling with a shared prefix from matching: with root
            // C:\data\, the path C:\data2\f falls outside and is rejected.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            var full = Path.GetFullPath(target);
            // The comparison ignores case, so a differently cased path under the same root still
            // passes.
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Unlike the other downloads, this method wraps nothing: network errors reach the caller
        /// as thrown, and the body is decoded as UTF-8.
        /// </summary>
        public override string DownloadString(string path)
        {
            using (var cl = new ExtWebClient())
            {
                cl.PostParam = new NameValueCollection();
                cl.PostParam["type"] = "file";
                cl.PostParam["filename"] = path;
                cl.Encoding = Encoding.UTF8;
                return cl.DownloadString(Uri);
            }
        }
    }
}
