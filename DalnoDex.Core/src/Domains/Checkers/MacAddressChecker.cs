/*
 * Picks a MAC address for this machine from the running network adapters and records it as a check
 * result, logging every adapter name and the one selected.
 */
using System.Net.NetworkInformation;
using System.Linq;
using DalnoDex.Core.Utils;

namespace DalnoDex.Core.Domains.Checkers
{
    public class MacAddressChecker : IChecker
    {
        public string MacAddress;

        public MacAddressChecker()
        {
            CheckName = "MacAddress";
        }

        public void Check()
        {
            MacAddress = GetMacAddress();

            if (MacAddress != null)
            {
                Result = true;
                ResultMessage = MacAddress;
            }
            else
            {
                Result = false;
            }

            Done = true;

            Logger.Info("MacAddress=" + MacAddress);
        }

        /// <summary>
        /// Adapters are sorted by name in descending order, so the pick depends on names rather
        /// than on the order the system lists them.
        /// </summary>
        private string GetMacAddress()
        {
            //すべてのネットワークカードで稼働しているものを対象とする
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces().OrderByDescending(x => x.Name).ToArray();
            Logger.Info("Sorted NetworkInterfaces");
            foreach (var oAdapter in adapters)
            {
                Logger.Info(oAdapter.Name);
            }
            foreach (NetworkInterface adapter in adapters)
            {
                if (adapter.OperationalStatus == OperationalStatus.Up)
                {
                    string macAddress = adapter.GetPhysicalAddress().ToString();
                    // ToString gives the address as hex digits without separators, so a six-byte
                    // MAC is 12 characters long. Empty addresses and longer ones are skipped.
                    if (string.Equals(macAddress, "", System.StringComparison.Ordinal) == false
                        && macAddress.Length <= 12)
                    {
                        Logger.Info("Selected Interface: " + adapter.Name);
                        return macAddress;
                    }
                }
            }
            // Null makes Check report failure with ResultMessage left unchanged.
            return null;
        }

        public bool Done { get; private set; }

        public bool Result { get; private set; }

        public bool Failure { get { return !Result; } }

        public string CheckName { get; private set; }

        public string Requirement { get; private set; }

        public string ResultMessage { get; private set; }
    }
}
