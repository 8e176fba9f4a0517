using DalnoDex.Core.Utils;

namespace DalnoDex.FrontEnd.Zenledor.Services
{
    /// <summary>
    /// Holds, for the whole process, the server address and the MAC address under which this
    /// client is known to the server. Run sets them once the server address has been chosen.
    /// </summary>
    public static class GlobalDiscoveryService
    {
        public static string BaseUrl { get; private set; }

        public static string MacAddress { get; private set; }

        public static void Setup(string baseUrl, string macAddress)
        {
            BaseUrl = baseUrl;
            MacAddress = macAddress;
            Logger.Info($"Discovery BaseUrl={baseUrl}, MacAddress={macAddress}", nameof(GlobalDiscoveryService));
        }
    }
}
