// Stand-in for Calrevel.Vallara.Net's discovery server, which finds and commands the Vallara
// nodes on the network. The nodes are devices that are not here: this one reads them from the
// file that the VALLARA_NODES environment variable names, and applies each message to the node
// it holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Calrevel.Vallara.Common;
using Calrevel.Vallara.Net.Messages;

namespace Calrevel.Vallara.Net.Discovery
{
    /// <summary>
    /// The node file has one node a line, fields separated by ';': host name; serial number; MAC
    /// (00-11-22-33-44-55); IPv4 address; subnet mask; gateway; DNS server; active roles; accepted
    /// roles (RoleType names, such as Controller or None). Blank lines and lines starting with '#'
    /// are skipped.
    /// </summary>
    public class VallaraNetworkDiscoveryServer
    {
        private readonly object sync = new object();
        private List<DiscoveryIdentity> nodes = new List<DiscoveryIdentity>();

        public event EventHandler VallaraNodeListUpdated;

        /// <summary>
        /// Discovers the nodes and raises the first list update.
        /// </summary>
        public void Startup()
        {
            var found = new List<DiscoveryIdentity>();
            string path = Environment.GetEnvironmentVariable("VALLARA_NODES");
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
                {
                    var f = line.Split(';').Select(s => s.Trim()).ToArray();
                    found.Add(new DiscoveryIdentity
                    {
                        HostName = f[0],
                        SerialNumber = f[1],
                        MacAddress = PhysicalAddress.Parse(f[2].ToUpperInvariant()).GetAddressBytes(),
                        Address = IPAddress.Parse(f[3]),
                        IPv4Address = IPAddress.Parse(f[3]),
                        Subnet = IPAddress.Parse(f[4]),
                        DefaultGateway = IPAddress.Parse(f[5]),
                        PrimaryDNS = IPAddress.Parse(f[6]),
                        ActiveRoles = (RoleType)Enum.Parse(typeof(RoleType), f[7]),
                        AcceptedRoles = (RoleType)Enum.Parse(typeof(RoleType), f[8]),
                    });
                }
            }
            lock (sync)
                nodes = found;
            OnVallaraNodeListUpdated();
        }

        public void Shutdown()
        {
            lock (sync)
                nodes = new List<DiscoveryIdentity>();
        }

        /// <summary>
        /// The nodes themselves, so a change made by a message shows on the identities handed out.
        /// </summary>
        public IEnumerable<DiscoveryIdentity> GetVallaraNodes()
        {
            lock (sync)
                return nodes.ToList();
        }

        public Task<bool> SendControllerStartupMessageAsync(DiscoveryIdentity node, bool start)
        {
            return SendAsync(node, n => n.ActiveRoles = start ? n.ActiveRoles | RoleType.Controller : n.ActiveRoles & ~RoleType.Controller);
        }

        public Task<bool> SendSetBlinkModeMessageAsync(DiscoveryIdentity node, bool blink)
        {
            return SendAsync(node, n => n.IsBlinking = blink);
        }

        public Task<bool> SendSetNodeSettingsMessageAsync(DiscoveryIdentity node, string hostName, RoleType acceptedRoles)
        {
            return SendAsync(node, n =>
            {
                n.HostName = hostName;
                n.AcceptedRoles = acceptedRoles;
            });
        }

        public Task<bool> SendSetIPAddressMessageAsync(DiscoveryIdentity node, NetworkAddressConfiguration configuration)
        {
            return SendAsync(node, n =>
            {
                n.Address = n.IPv4Address = configuration.Addresses[0].Address;
                n.Subnet = configuration.Addresses[0].SubnetMask;
                n.DefaultGateway = configuration.Gateways.FirstOrDefault();
                n.PrimaryDNS = configuration.DnsServers.FirstOrDefault();
            });
        }

        /// <summary>
        /// Applies the message to the known node with the same MAC and raises a list update;
        /// answers false for a node it does not know.
        /// </summary>
        private Task<bool> SendAsync(DiscoveryIdentity node, Action<DiscoveryIdentity> apply)
        {
            return Task.Run(() =>
            {
                DiscoveryIdentity known;
                lock (sync)
                {
                    known = nodes.FirstOrDefault(n => n.Equals(node));
                    if (known != null)
                        apply(known);
                }
                if (known == null)
                    return false;
                OnVallaraNodeListUpdated();
                return true;
            });
        }

        private void OnVallaraNodeListUpdated()
        {
            var handler = VallaraNodeListUpdated;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
