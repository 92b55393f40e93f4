// Stand-in for Calrevel.Vallara.Net: the network settings sent to a node.
using System.Collections.Generic;
using System.Net;

namespace Calrevel.Vallara.Net.Messages
{
    /// <summary>
    /// Holds the addresses, DNS servers, gateways and DHCP flag sent to a node.
    /// </summary>
    public class NetworkAddressConfiguration
    {
        public List<IPAddressConfiguration> Addresses { get; private set; }

        public List<IPAddress> DnsServers { get; private set; }

        public List<IPAddress> Gateways { get; private set; }

        public bool UseDhcp { get; set; }

        public NetworkAddressConfiguration()
        {
            Addresses = new List<IPAddressConfiguration>();
            DnsServers = new List<IPAddress>();
            Gateways = new List<IPAddress>();
        }
    }

    public class IPAddressConfiguration
    {
        public IPAddress Address { get; set; }

        public IPAddress SubnetMask { get; set; }
    }
}
