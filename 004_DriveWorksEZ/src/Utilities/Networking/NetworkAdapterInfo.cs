using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace DriveWorksEZ.Utilities.Networking
{
    /// <summary>
    /// A network adapter of this computer that is up and has an IPv4 address.
    /// </summary>
    public class NetworkAdapterInfo
    {
        public string Id { get; private set; }

        public string Name { get; private set; }

        public string Address { get; private set; }

        /// <summary>
        /// The adapters that are up, each with its first IPv4 address.
        /// </summary>
        public static List<NetworkAdapterInfo> GetAdapters()
        {
            var adapters = new List<NetworkAdapterInfo>();
            foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces().Where(a => a.OperationalStatus == OperationalStatus.Up))
            {
                var address = adapter.GetIPProperties().UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
                if (address != null)
                {
                    adapters.Add(new NetworkAdapterInfo { Id = adapter.Id, Name = adapter.Name, Address = address.Address.ToString() });
                }
            }
            return adapters;
        }

        /// <summary>
        /// The IPv4 address of the adapter with the ID, or null when no such adapter is up.
        /// </summary>
        public static string GetAdapterAddress(string adapterId)
        {
            return GetAdapters().FirstOrDefault(a => a.Id == adapterId)?.Address;
        }
    }
}
