namespace DalnoDex.Core.Services.Administration
{
    /// <summary>
    /// The discovery service (SetupService) of the server this client talks to, with this machine's
    /// MAC address, set once at start-up for the whole application.
    /// </summary>
    public static class GlobalDiscoveryService
    {
        public static SetupService Service { get; private set; }
        public static string MacAddress { get; private set; }

        public static void Setup(string baseUrl, string macAddress)
        {
            Service = new SetupService(baseUrl);
            MacAddress = macAddress;
        }
    }
}
