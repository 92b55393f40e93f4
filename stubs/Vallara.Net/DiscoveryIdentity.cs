// Stand-in for Calrevel.Vallara.Net: what discovery knows of one Vallara node.
using System.Linq;
using System.Net;
using Calrevel.Vallara.Common;

namespace Calrevel.Vallara.Net.Discovery
{
    /// <summary>
    /// One node. Two identities are the same node when their MAC addresses match.
    /// </summary>
    public class DiscoveryIdentity
    {
        public string HostName { get; set; }

        public string SerialNumber { get; set; }

        public byte[] MacAddress { get; set; }

        public IPAddress Address { get; set; }

        public IPAddress IPv4Address { get; set; }

        public IPAddress Subnet { get; set; }

        public IPAddress DefaultGateway { get; set; }

        public IPAddress PrimaryDNS { get; set; }

        public RoleType ActiveRoles { get; set; }

        public RoleType AcceptedRoles { get; set; }

        /// <summary>
        /// Whether the node blinks to show where it is.
        /// </summary>
        public bool IsBlinking { get; set; }

        public DiscoveryIdentity()
        {
            MacAddress = new byte[6];
        }

        public override bool Equals(object obj)
        {
            var other = obj as DiscoveryIdentity;
            return other != null && MacAddress.SequenceEqual(other.MacAddress);
        }

        public override int GetHashCode()
        {
            return MacAddress.Aggregate(17, (hash, b) => hash * 31 + b);
        }
    }
}
