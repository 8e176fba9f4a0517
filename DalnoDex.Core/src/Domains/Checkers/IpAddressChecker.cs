/*
 * Finds an IPv4 address for this machine and records it as a check result. The address is also
 * kept in a public field for callers.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;
using DalnoDex.Core.Utils;

namespace DalnoDex.Core.Domains.Checkers
{
    public class IpAddressChecker : IChecker
    {
        public string IpAddress;

        public IpAddressChecker()
        {
            CheckName = "IP Address";
        }

        public void Check()
        {
            IpAddress = GetIpAddress();

            // When no address is found, Result is false and ResultMessage is left unchanged.
            if (IpAddress != null)
            {
                Result = true;
                ResultMessage = IpAddress;
            }
            else
            {
                Result = false;
            }

            Done = true;
            Logger.Info("IpAddress=" + IpAddress);
        }

        private string GetIpAddress()
        {
            // Returns the first IPv4 unicast address of the first adapter that is up, in the order
            // the system lists adapters. Adapter type is not filtered, and IPv6 addresses are
            // passed over.
            foreach (var item in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (item.OperationalStatus == OperationalStatus.Up)
                {
                    var properties = item.GetIPProperties();
                    foreach (var address in properties.UnicastAddresses)
                    {
                        if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            return address.Address.ToString();
                        }
                    }
                }
            }
            // Null signals that no up adapter has an IPv4 address.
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
