/*
 * Talks to the server's /client/discovery and /client/assign endpoints and turns the returned text
 * into a local MAC address. Discovery and Assign are blocking ExtWebClient calls, and the Async
 * variants run them on the thread pool. GetMacAddressByIp treats the response body as an IPv4
 * address and looks for an adapter that is up and owns it.
 */
using System;
using System.Threading.Tasks;
using DalnoDex.Core.Utils;
using System.Collections.Specialized;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;

namespace DalnoDex.Core.Services.Administration
{
    public class SetupService
    {
        private readonly string _baseUrl;

        public SetupService(string baseUrl)
        {
            this._baseUrl = baseUrl;
        }

        public string Discovery(string macAddress = null)
        {
            using (ExtWebClient client = new ExtWebClient())
            {
                // mac_address is put into PostParam only when a value is given; otherwise the
                // collection stays empty.
                client.PostParam = new NameValueCollection();
                if (macAddress != null)
                {
                    client.PostParam["mac_address"] = macAddress;
                }

                string url = this._baseUrl + "/client/discovery";
                Logger.Info("DiscoveryService.Discovery url=" + url);
                string content = client.DownloadString(url);
                Logger.Info("Response=" + content);

                return content;
            }
        }

        public Task<string> DiscoveryAsync(string macAddress = null)
        {
            return Task.Run<string>(() => Discovery(macAddress));
        }

        public string Assign(string macAddress = null)
        {
            using (ExtWebClient client = new ExtWebClient())
            {
                client.PostParam = new NameValueCollection();
                if (macAddress != null)
                {
                    client.PostParam["mac_address"] = macAddress;
                }
                
                string url = this._baseUrl + "/client/assign";
                Logger.Info("DiscoveryService.Assign url=" + url);
                return client.DownloadString(url);
            }
        }
        public Task<string> AssignAsync(string macAddress = null)
        {
            return Task.Run<string>(() => Assign(macAddress));
        }

        public string DiscoverMacAddress()
        {
            // Returns null when no up adapter owns the address the server returned.
            return GetMacAddressByIp(this.Discovery());
        }

        public async Task<Tuple<string, string>> DiscoverMacAddressAndIpAddressAsync()
        {
            var content = await this.DiscoveryAsync();

            // Item1 is the MAC address, which may be null; Item2 is the raw discovery response.
            return new Tuple<string, string>(GetMacAddressByIp(content), content);
        }

        public Task<string> AssignAndGetMacAddressAsync()
        {
            // Because the lambda is async, Task.Run unwraps the inner Task<string>, so callers
            // await the MAC address itself rather than a nested task.
            return Task.Run<string>(async () => GetMacAddressByIp(await AssignAsync()));
        }
                
        /// <summary>
        /// Matching is an exact string comparison with IPAddress.ToString(), so a response carrying
        /// surrounding whitespace or a line break finds no adapter. Adapters are scanned in the
        /// order GetAllNetworkInterfaces returns them, and the first match wins. The result is the
        /// physical address as hex digits without separators.
        /// </summary>
        private static string GetMacAddressByIp(string ip)
        {
            var adapters = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in adapters)
            {
                if (adapter.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (UnicastIPAddressInformation address in adapter.GetIPProperties().UnicastAddresses)
                    {
                        if (address.Address.AddressFamily.Equals(AddressFamily.InterNetwork)
                            && address.Address.ToString() == ip)
                        {
                            return adapter.GetPhysicalAddress().ToString();
                        }
                    }
                }
            }
            return null;
        }
    }

}
