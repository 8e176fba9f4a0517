/*
 * Reports download and upload events to baseUrl + "/client/notification", sending the event type
 * and the MAC address given at construction. Both public methods go through NotifyAsync, which
 * sends the two fields as a URL-encoded form through the shared HttpClientService instance; Notify
 * builds the same fields on an ExtWebClient instead.
 */
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Http;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace DalnoDex.Core.Services.Administration
{
    public class ClientNotificationService
    {
        private readonly string _baseUrl;
        private readonly string _macAddress;

        public ClientNotificationService(string baseUrl, string macAddress)
        {
            _baseUrl = baseUrl;
            _macAddress = macAddress;
        }

        /// <summary>
        /// サーバーへダウンロードを通知
        /// </summary>
        public Task NotifyDownloadAsync()
        {
            return NotifyAsync("download");
        }

        /// <summary>
        /// サーバーへアップロードを通知
        /// </summary>
        public Task NotifyUploadAsync()
        {
            return NotifyAsync("upload");
        }

        private void Notify(string type)
        {
            using (var webClient = new ExtWebClient())
            {
                webClient.PostParam = new System.Collections.Specialized.NameValueCollection();
                webClient.PostParam["type"] = type;
                webClient.PostParam["mac_address"] = _macAddress;

                webClient.DownloadString(_baseUrl + "/client/notification");
            }
        }

        private async Task NotifyAsync(string type)
        {
            string url = _baseUrl + "/client/notification";
            var values = new Dictionary<string, string>
                {
                    { "type", type },
                    { "mac_address", _macAddress },
                };
            var content = new FormUrlEncodedContent(values);
            HttpResponseMessage message = await HttpClientService.Instance.PostAsync(url, content);
            // The body is read and logged at Debug before the status check, so an error response
            // still reaches the log; EnsureSuccessStatusCode then throws for any non-success
            // status, which faults the returned task.
            var response = await message.Content.ReadAsStringAsync();
            Logger.Debug("ClientNotificationRespose=" + response);
            message.EnsureSuccessStatusCode();
        }
    }
}
