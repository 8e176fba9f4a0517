/*
 * Registers this client at baseUrl + "/client/registration", sending the MAC address, the IP
 * address, the machine's host name and a sound_information field, and reports whether the server
 * accepted it.
 */
using System;
using DalnoDex.Core.Utils;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace DalnoDex.Core.Services.Administration
{
    public class RegistrationService
    {
        private string baseUrl;
        private string macAddress;
        private string ip;

        public RegistrationService(string baseUrl, string macAddress, string ip)
        {
            this.baseUrl = baseUrl;
            this.macAddress = macAddress;
            this.ip = ip;
        }

        public bool Registration()
        {
            using (var webClient = new ExtWebClient())
            {
                webClient.PostParam = new System.Collections.Specialized.NameValueCollection();
                webClient.PostParam["mac_address"] = macAddress;
                webClient.PostParam["ip_address"] = ip;
                webClient.PostParam["host_name"] = System.Environment.MachineName;
                webClient.PostParam["sound_information"] = macAddress;
                var response = webClient.DownloadString(baseUrl + "/client/registration");
                try
                {
                    // Success means the JSON object's "status" is exactly 1. A body that is not a
                    // JSON object, or a status that can't be cast to int, throws, and the raw
                    // response is logged before the rethrow. Network errors from the request above
                    // bypass this log.
                    return (int)JObject.Parse(response)["status"] == 1;
                }
                catch (Exception)
                {
                    Logger.Error("RegistrationServiceResponse=" + response);
                    throw;
                }
            }
        }

        public Task<bool> RegistrationAsync()
        {
            return Task.Run(() => Registration());
        }
    }
}
