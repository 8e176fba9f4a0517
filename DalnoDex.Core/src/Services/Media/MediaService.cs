/*
 * Talks to the media endpoints under the base URL, and every request carries the MAC address.
 * CheckVersion fetches and deserializes the media list, and CheckAndDownload fetches one item's
 * contents into a local file. Each call opens and disposes its own ExtWebClient, so the service
 * keeps no connection state between calls.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using DalnoDex.Core.Models.Media;
using DalnoDex.Core.Models.TestProgram;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;
using Newtonsoft.Json.Linq;

namespace DalnoDex.Core.Services.Media
{
    public class MediaService
    {
        private readonly string _baseUrl;
        private readonly string _macAddress;

        public MediaService(string baseUrl, string macAddress)
        {
            _baseUrl = baseUrl;
            _macAddress = macAddress;
        }

        public MediaResponse CheckVersion()
        {
            using (var client = new ExtWebClient())
            {
                client.PostParam = new NameValueCollection
                {
                    {"mac_address", _macAddress}
                };
                var response = client.DownloadString(_baseUrl + "/media/check_version");
                // DEBUG: メディア情報
                Logger.Info("media response=" + response);
                return CoreJsonConverter.DeserializeObject<MediaResponse>(response);
            }
        }

        public async Task CheckAndDownload(MediaItem item, string path, DownloadProgressChangedEventHandler handler)
        {
            // ファイルが既に存在し、ハッシュが一致したらダウンロードをスキップする
            if (FileUtil.Exists(path))
            {
                var hash = HashUtil.Sha1Digest(FileUtil.ReadAllBytes(path));
                if (item.Hash == hash)
                {
                    return;
                }
            }

            using (var client = new ExtWebClient())
            {
                client.PostParam = new NameValueCollection
                {
                    {"mac_address", _macAddress},
                    {"name", item.Name},
                    {"code", item.Code}
                };
                // The handler stays attached only for this client's lifetime, since the client is
                // disposed at the end of the block.
                if (handler != null)
                {
                    client.DownloadProgressChanged += handler;
                }
                var response = await client.DownloadStringTaskAsync(_baseUrl + "/media/download");

                // The reply is JSON whose contents field holds the file as Base64. Missing parent
                // folders are created first, and then the decoded bytes overwrite the file.
                var json = JObject.Parse(response);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                FileUtil.WriteAllBytes(path, Convert.FromBase64String((string)json["contents"]));
            }
        }
    }
}
