/*
 * Thin wrappers that send the app's own requests through the shared RemoteCbtClient: a version
 * check, two ways of downloading an update into a caller's stream, and a log upload. The log
 * upload reads the whole log file into memory first, hashes it, and then posts the same bytes as a
 * multipart file.
 */
using DalnoDex.Core.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace DalnoDex.Core.Clients
{
    public class Apps : ApiBase
    {
        public Apps(RemoteCbtClient client) : base(client)
        {
        }

        public Task<CheckVersionResponse> CheckVersionAsync(object parameters)
        {
            return Client.PostAsync<CheckVersionResponse>("/app/check_version", parameters);
        }

        /// <summary>
        /// Downloads from an absolute URL, such as one taken from a version check response, rather
        /// than from a path under BaseUrl. The client disposes the given stream when the copy ends.
        /// </summary>
        public Task UpdateAppAsync(FileStream stream, string url, Action<long, long> callback = null)
        {
            return Client.GetFileFullUrlAsync(url, stream, callback);
        }

        /// <summary>
        /// Posts the parameters to /app/update under BaseUrl and writes the body into the stream,
        /// which the client disposes. It returns the file name from the response's
        /// Content-Disposition header.
        /// </summary>
        public Task<string> UpdateAsync (FileStream stream, object parameters, Action<long, long> callback = null)
        {
            return Client.GetFileAsync("/app/update", parameters, stream, callback);
        }

        public async Task<LogUploadResponse> LogUploadAsync(string logPath, Models.User user)
        {
            byte[] content;
            // FileShare.ReadWrite lets the log be read while another writer still holds it open.
            using (var fs = File.Open(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                content = new byte[fs.Length];
                fs.Read(content, 0, content.Length);
            }

            var dictionary = new Dictionary<string, string>();
            dictionary["user_id"] = user.UserId;
            dictionary["session_id"] = user.SessionId;
            // The "file" entry is required: PostFileAsync uses it as both the form field name and
            // the file name of the uploaded part.
            dictionary["file"] = Path.GetFileName(logPath);
            // The SHA-1 digest is taken over exactly the bytes sent, so the server can compare the
            // upload against it.
            dictionary["hash"] = HashUtil.Sha1Digest(content);
            using (var stream = new MemoryStream(content))
            {
                return await Client.PostFileAsync<LogUploadResponse>("/app/log_upload", dictionary, stream);
            }
        }
    }
}
