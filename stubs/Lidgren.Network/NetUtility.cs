// A small stand-in for Lidgren.Network, written for this game from its callers. It has only the
// members the game uses and runs over plain UDP.
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Lidgren.Network
{
    public static class NetUtility
    {
        /// <summary>
        /// This machine's first IPv4 address outside loopback, with its mask, found from the
        /// network interfaces without sending anything. Falls back to loopback.
        /// </summary>
        public static IPAddress GetMyAddress(out IPAddress mask)
        {
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.OperationalStatus != OperationalStatus.Up ||
                    adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                {
                    continue;
                }

                foreach (UnicastIPAddressInformation address in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        mask = address.IPv4Mask;
                        return address.Address;
                    }
                }
            }

            mask = IPAddress.Parse("255.0.0.0");
            return IPAddress.Loopback;
        }
    }
}
