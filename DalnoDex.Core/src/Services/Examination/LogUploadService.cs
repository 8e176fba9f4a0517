/*
 * Uploads one log file to the server's /app/log_upload endpoint as a multipart form. The form
 * carries the user's id and session id, this machine's MAC address, and a SHA-1 hash of the
 * uploaded bytes. Construct the service with the base URL and MAC address, then call
 * UploadLogAsync for each file. One static HttpClient serves every instance.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using DalnoDex.Core.Models;
using DalnoDex.Core.Utils;

namespace DalnoDex.Core.Services.Examination
{
    public class LogUploadService
    {
        /// <summary>
        /// Every instance shares this client, so repeated uploads reuse connections; a request that
        /// runs past 30 seconds throws, and the catch below turns that into false.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(30)
        };

        private readonly string _baseUrl;
        private readonly string _macAddress;

        public LogUploadService(string baseUrl, string macAddress)
        {
            _baseUrl = baseUrl;
            _macAddress = macAddress;
        }

        /// <summary>
        /// Returns true only on a success status code. A missing file, an error status or any
        /// thrown exception, including one from a null user, yields false after a log entry.
        /// </summary>
        public async Task<bool> UploadLogAsync(string logPath, User user)
        {
            try
            {
                if (!File.Exists(logPath))
                {
                    Logger.Info($"LogUpload file not found: {logPath}");
                    return false;
                }

                using (var content = new MultipartFormDataContent())
                {
                    byte[] logBytes;
                    // FileShare.ReadWrite lets the read go ahead while another writer still holds
                    // the log file open.
                    using (var fileStream = File.Open(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        logBytes = new byte[fileStream.Length];
                        await fileStream.ReadAsync(logBytes, 0, logBytes.Length);
                    }
                    Logger.Info($"LogUpload file size={logBytes.Length}");

                    content.Add(new StringContent(user.UserId), "user_id");
                    content.Add(new StringContent(user.SessionId), "session_id");
                    content.Add(new StringContent(_macAddress), "mac_address");

                    var fileName = Path.GetFileName(logPath);
                    content.Add(new StringContent(fileName), "file");
                    // The hash is taken over the same byte array that is sent below, so it matches
                    // the payload even if the file changes after this read.
                    content.Add(new StringContent(HashUtil.Sha1Digest(logBytes)), "hash");

                    var byteContent = new ByteArrayContent(logBytes);
                    byteContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
                    content.Add(byteContent, "file", fileName);

                    var url = _baseUrl + "/app/log_upload";
                    var response = await _httpClient.PostAsync(url, content);

                    if (response.IsSuccessStatusCode)
                    {
                        Logger.Debug("LogUpload response=" + await response.Content.ReadAsStringAsync());
                        return true;
                    }

                    Logger.Debug("LogUpload error response=" + await response.Content.ReadAsStringAsync());
                    Logger.Debug($"LogUpload status={response.StatusCode}");
                    return false;
                }
            }
            catch (Exception e)
            {
                Logger.Debug("LogUpload exception=" + e.Message);
                return false;
            }
        }
    }
}
