/*
 * Downloads a named file or the client's menu by posting form fields with the MAC address to the
 * inherited Uri. The response body is streamed into a file under LocalDir. Both methods throw on a
 * non-success HTTP status before any local file is created, and File.Create replaces an existing
 * file of the same name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using DalnoDex.Core.Utils;
using System.Net.Http;
using DalnoDex.Core.Utils.Http;

namespace DalnoDex.Core.Services.Administration
{
    public class NewDownloadService : DownloadService
    {
        public NewDownloadService(string baseUrl, string localDir, string macAddress, string endpoint = null, string commonKey = null)
            : base(baseUrl, localDir, macAddress, endpoint, commonKey)
        {
        }

        /// <summary>
        /// The same path string is sent as the server's filename and used as the local relative
        /// path. The request goes through the shared HttpClientService instance rather than a new
        /// client.
        /// </summary>
        public override async Task DownloadFileAsync(string path)
        {
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
              {"type", "file"},
              {"mac_address", _macAddress},
              {"filename", path},
            });
            var response = await HttpClientService.Instance.PostAsync(Uri, content);

            response.EnsureSuccessStatusCode();

            var filePath = Path.Combine(LocalDir, path);
            using (var fileStream = File.Create(filePath))
            using (var httpStream = await response.Content.ReadAsStreamAsync())
            {
                await httpStream.CopyToAsync(fileStream);
                await fileStream.FlushAsync();
            }
        }

        public async Task DownloadMenuAsync(string path)
        {
            HttpClient client = new HttpClient();
            FormUrlEncodedContent content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                {"type", "menu"},
                {"mac_address", _macAddress},
            });
            var responseMessage = await client.PostAsync(Uri, content);

            responseMessage.EnsureSuccessStatusCode();

            // The body is read once as a string for the log and then again as a stream. Both reads
            // see the same bytes because PostAsync buffers the whole response by default.
            Logger.Info("Menu=" + await responseMessage.Content.ReadAsStringAsync());

            var filePath = Path.Combine(LocalDir, path);
            using (var fileStream = File.Create(filePath, 1024, FileOptions.Asynchronous))
            using (var httpStream = await responseMessage.Content.ReadAsStreamAsync())
            {
                await httpStream.CopyToAsync(fileStream);
                await fileStream.FlushAsync();
            }
        }
    }
}
