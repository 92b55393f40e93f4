using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Timers;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Threading;
using Calrevel.Vallara.Net.Discovery;
using Calrevel.Vallara.Common;
using System.Threading.Tasks;
using Calrevel.Vallara.Net.Messages;
using Calrevel.Vallara.Net;

namespace ControllerAssignmentWizard
{
    /// <summary>
    /// Lists discovered nodes in two bound collections: current controllers, and nodes that accept
    /// the controller role but do not hold it. Both collections are changed only on the dispatcher
    /// captured at construction.
    /// </summary>
    public class ControllerViewModel : INotifyPropertyChanged
    {

        #region Private variables

        private ObservableCollection<DiscoveryIdentity> availableNodes;
        private Lazy<VallaraNetworkDiscoveryServer> vallaraNetworkDiscoveryServer;
        private ObservableCollection<DiscoveryIdentity> controllers;
        private List<Byte[]> blinkingNodes;
        private DiscoveryIdentity selectedNode;

        private readonly Dispatcher dispatcher;
        private System.Timers.Timer waitTimer;
        private ManualResetEvent changesHaveChanged;
        private bool hasChanged;

        #endregion

        #region Public Parameters

        /// <summary>
        /// Constructor 
        /// </summary>
        public ControllerViewModel()
        {
            // This must be constructed on the UI thread, because every discovery update is
            // marshalled back through this dispatcher.
            this.dispatcher = Dispatcher.CurrentDispatcher;
            // The server is created on first access to Value; that access is thread-safe, so the
            // background start and a UI call never create two servers.
            this.vallaraNetworkDiscoveryServer = new Lazy<VallaraNetworkDiscoveryServer>(true);
            this.AvailableNodes = new ObservableCollection<DiscoveryIdentity>();
            this.Controllers = new ObservableCollection<DiscoveryIdentity>();
            // The selection starts as an empty identity, not null.
            this.selectedNode = new Calrevel.Vallara.Net.Discovery.DiscoveryIdentity();
            this.blinkingNodes = new List<Byte[]>();
        }

        #region Public Properties

        /// <summary>
        /// propertyname: Controllers
        /// 
        /// Description:
        /// Get,Set Controllers and assign value.
        /// </summary>
        public ObservableCollection<DiscoveryIdentity> Controllers
        {
            get { return controllers; }
            set
            {
                if (controllers != value)
                    {
                        controllers = value;
                    }
            }
        }

        /// <summary>
        /// Propertyname: SelectedNode
        /// 
        /// Description:
        /// Get,Set SelectedNode
        /// </summary>
        public DiscoveryIdentity SelectedNode
        {
            get
            {
                return selectedNode;
            }
            set
            {
                if (selectedNode != value)
                {
                    selectedNode = value;
                    OnPropertyChanged("SelectedNode");
                    
                }
            }
        }

        /// <summary>
        /// Propertyname: AvailableNodes
        /// 
        /// Description:
        /// Get,Set AvailableNodes
        /// </summary>
        public ObservableCollection<DiscoveryIdentity> AvailableNodes
        {
            get { return availableNodes; }
            set
            {
                if (availableNodes != value)
                {
                    availableNodes = value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Setting up datasource and network server
        /// </summary>
        private void StartDiscovery()
        {
            try
            {
                // Reading Value creates a server if none exists yet, so a server is shut down and
                // then replaced whether or not discovery ran before.
                vallaraNetworkDiscoveryServer.Value.Shutdown();
                    vallaraNetworkDiscoveryServer = new Lazy<VallaraNetworkDiscoveryServer>(true);

                    //initialize observable collections
                    controllers.Clear();
                    availableNodes.Clear();

                    // The server is created and started off the calling thread.
                    Task.Factory.StartNew(() =>
                    {
                        // The Lazy was just replaced, so this is false and the handler is attached
                        // once per server instance.
                        if (!vallaraNetworkDiscoveryServer.IsValueCreated)
                        {
                            vallaraNetworkDiscoveryServer.Value.VallaraNodeListUpdated += (s, ea) =>
                            {
                                // The snapshot is taken on the event's thread, but the bound
                                // collections are only touched inside the dispatcher call.
                                var ubinodes = vallaraNetworkDiscoveryServer.Value.GetVallaraNodes().ToList();
                                if (ubinodes != null)
                                {
                                        // Normal is the default priority; this overload is the one Mono's WindowsBase implements.
                                        dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                        {
                                            //remove controllers that are not there anymore.
                                            foreach (var di in controllers.ToList().Except(ubinodes.Where(n => n.ActiveRoles.HasFlag(RoleType.Controller))))
                                            {
                                                controllers.Remove(di);
                                            }
                                            //remove available nodes that are not there anymore.
                                            foreach (var di in availableNodes.ToList().Except(ubinodes.Where(n => !n.ActiveRoles.HasFlag(RoleType.Controller))))
                                            {
                                                availableNodes.Remove(di);
                                            }

                                            // Nodes that neither hold nor accept the controller
                                            // role appear in neither list.
                                            foreach (var node in ubinodes)
                                            {
                                                //add controller to Controller Collection
                                                if (node.ActiveRoles.HasFlag(RoleType.Controller))
                                                {
                                                    // Repeated updates report the same nodes, so adding
                                                    // only unseen ones keeps each list free of
                                                    // duplicates.
                                                    if (!controllers.Any(c => c.Equals(node)))
                                                    {
                                                        controllers.Add(node);
                                                    }
                                                }
                                                //Add node to Unassigned Nodes collection
                                                else if (node.AcceptedRoles.HasFlag(RoleType.Controller) && !node.ActiveRoles.HasFlag(RoleType.Controller))
                                                {
                                                    if (!availableNodes.Any(a => a.Equals(node)))
                                                    {
                                                        availableNodes.Add(node);
                                                    }
                                                }
                                            }
                                        }));
                                    
                                }
                            };
                            // Started after the handler is attached, so the first list update is
                            // not lost.
                            vallaraNetworkDiscoveryServer.Value.Startup();
                        }
                    });
            }
            catch (Exception)
            {
            }
        }


        #region Public Methods

        /// <summary>
        /// Method: AssignController
        /// 
        /// Description:
        /// method to assign controller 
        /// Allows wizard to assign selected node as Controller
        /// 
        /// Return: true/false
        /// </summary>
        public async Task<Boolean> AssignController(DiscoveryIdentity node)
        {
            return await vallaraNetworkDiscoveryServer.Value.SendControllerStartupMessageAsync(node, true);
        }

        /// <summary>
        /// Method: UnAssignController
        /// 
        /// Description:
        /// method to unassign controller 
        /// Allows wizard to unassign selected node
        /// Return: true/false
        /// </summary>
        public async Task<Boolean> UnAssignController(DiscoveryIdentity node)
        {
            return await vallaraNetworkDiscoveryServer.Value.SendControllerStartupMessageAsync(node, false);
        }

        /// <summary>
        /// Method: StartListening
        /// 
        /// Description:
        /// Start the server to listen to clients
        /// Check and show updated vallara nodes list in wizard control list.
        /// </summary>
        public void StartListening()
        {
            this.StartDiscovery();
        }

        /// <summary>
        /// Method: sendBlinkMessage
        /// 
        /// Description:
        /// method to send blink message to node selected
        /// Return: true/false
        /// </summary>
        public async Task<Boolean> sendBlinkMessage(DiscoveryIdentity node, Boolean blinkStatus)
        {
            // MAC arrays are compared by content, since distinct byte[] instances never compare
            // equal by reference.
            byte[] nodeMac = node.MacAddress;
            if (blinkingNodes.Any(x => x.SequenceEqual(nodeMac)))
            {
                if (blinkStatus)
                {
                    // The node is already tracked as blinking, so nothing is sent. Turning
                    // blinking off is always sent, even for untracked nodes.
                    return true;
                }
                else
                {
                    blinkingNodes.RemoveAll(x => x.SequenceEqual(nodeMac));
                }
            }
            else
            {
                if (blinkStatus)
                {
                    blinkingNodes.Add(node.MacAddress);
                }
            }

            return await vallaraNetworkDiscoveryServer.Value.SendSetBlinkModeMessageAsync(node, blinkStatus);
        }

        /// <summary>
        /// Method: changeIPAddress
        /// 
        /// Description:
        /// method to change IP Address of node
        /// Return: true/false
        /// </summary>
        public async Task<Boolean> changeIPAddress(string ipAddress, string subnet, string gateway, string dns)
        {
            NetworkAddressConfiguration ipProperties = new NetworkAddressConfiguration();
            // IPAddress.Parse throws on a malformed or null string before any message is sent. The
            // target is the selected node, not a parameter.
            ipProperties.Addresses.Add(new IPAddressConfiguration() { Address = System.Net.IPAddress.Parse(ipAddress), SubnetMask = System.Net.IPAddress.Parse(subnet) });
            ipProperties.DnsServers.Add(System.Net.IPAddress.Parse(dns));
            ipProperties.Gateways.Add(System.Net.IPAddress.Parse(gateway));
            // The address is applied as a static configuration.
            ipProperties.UseDhcp = false;
            return await vallaraNetworkDiscoveryServer.Value.SendSetIPAddressMessageAsync(selectedNode, ipProperties);
        }

        /// <summary>
        /// Method:changeNodeName
        /// 
        /// Description:
        /// method to change node name
        /// Return: true/false
        /// </summary>
        public async Task<Boolean> changeNodeName(string newName)
        {
            // The accepted roles are passed back unchanged, so only the name changes.
            return await vallaraNetworkDiscoveryServer.Value.SendSetNodeSettingsMessageAsync(selectedNode, newName, selectedNode.AcceptedRoles);
        }

        /// <summary>
        /// Method: ClearBlinkingNodes
        /// 
        /// Description:
        /// method to clear the nodes which are in blink mode
        /// </summary>
        public void ClearBlinkingNodes()
        {
            if (blinkingNodes.Count > 0)
            {
                // A tracked MAC missing from both lists gets no message, but is still dropped from
                // tracking by the Clear below.
                List<DiscoveryIdentity> vallaraNodes = controllers.ToList().Union(availableNodes.ToList()).ToList();
                foreach (var nodeMac in blinkingNodes.ToList())
                {
                    var vallaraNode = vallaraNodes.Where(n => n.MacAddress.SequenceEqual(nodeMac)).FirstOrDefault();
                    if (vallaraNode != null)
                    {
                        // Fire-and-forget: the send results are not awaited. The call is made on
                        // this thread, so its change to blinkingNodes is done before the Clear below.
                        _ = sendBlinkMessage(vallaraNode, false);
                    }
                }
                blinkingNodes.Clear();
            }
        }

        /// <summary>
        /// Method: LoadWebManager
        /// 
        /// Description:
        /// method to launch web manager on selected node
        /// </summary>
        public void LoadWebManager()
        {
            // Opens the node's IPv4 address over plain http in the shell's default handler.
            string webManagerUri = "http://" + selectedNode.IPv4Address;
            System.Diagnostics.Process.Start(webManagerUri);
        }
        

        #region Wait For Changes

        /// <summary>
        /// Method: WaitForChanges
        /// 
        /// Description:
        /// method to wait until changes are applied and polls to check if changes have taken or not
        /// </summary>
        public bool WaitForChanges(string nodeName, string ipAddress)
        {
            // The timer and event are recreated per call, so only one wait may be in progress at a
            // time.
            hasChanged = false;
            changesHaveChanged = new ManualResetEvent(false);
            CheckForChanges(nodeName, ipAddress);
            // Blocks the calling thread until a timer tick sees the requested values, or for at most
            // 30 s, after which false is returned. Set is only called after hasChanged is made true.
            changesHaveChanged.WaitOne(30000);
            waitTimer.Stop();
            waitTimer.Dispose();
            changesHaveChanged.Dispose();
            if (hasChanged)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Method: CheckForChanges
        /// 
        /// Description:
        /// method to check changes on the node
        /// </summary>
        private void CheckForChanges(string nodeName, string ipAddress)
        {
            // System.Timers.Timer raises Elapsed on the thread pool, so ticks keep running while
            // WaitOne blocks. It repeats every 500 ms until stopped: a change that shows after 3 s
            // takes about 6 ticks.
            waitTimer = new System.Timers.Timer(500);
            waitTimer.Elapsed += new ElapsedEventHandler((sender, e)=> {
               timer_Elapsed(sender, e, nodeName, ipAddress);
            });

            waitTimer.Start();
        }

        /// <summary>
        /// Method: timer_Elapsed
        /// 
        /// Description:
        /// method to check whether the selected node shows the requested name and IP address
        /// </summary>
        private void timer_Elapsed(object sender, ElapsedEventArgs e, string nodeName, string ipAddress)
        {
            IPAddress x;
            // With both a name and a parseable address given, both must match. The branches below
            // handle a name only or an address only.
            if (!string.IsNullOrWhiteSpace(nodeName) && !string.IsNullOrWhiteSpace(ipAddress) && IPAddress.TryParse(ipAddress, out x))
            {
                // string.Equals is an ordinal, case-sensitive comparison.
                if (selectedNode.HostName.Equals(nodeName) && selectedNode.IPv4Address.Equals(x))
                {
                    hasChanged = true;
                    changesHaveChanged.Set();
                    return;
                }
            }
            else if (!string.IsNullOrWhiteSpace(nodeName) && string.IsNullOrWhiteSpace(ipAddress))
            {
                if (selectedNode.HostName.Equals(nodeName))
                {
                    hasChanged = true;
                    changesHaveChanged.Set();
                    return;
                }
            }
            else if (!string.IsNullOrWhiteSpace(ipAddress) && string.IsNullOrWhiteSpace(nodeName))
            {
                // IPAddress.Equals compares the address value, not the text it was parsed from.
                if (IPAddress.TryParse(ipAddress, out x) && selectedNode.IPv4Address.Equals(x))
                {
                    hasChanged = true;
                    changesHaveChanged.Set();
                    return;
                }
            }
        }
        #endregion

        #endregion

        #region Fire PropertyChanged Event

        /// <summary>   
        /// PropertyChanged method
        /// 
        /// Fire event on Propertychange event and send sender object data
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Method: OnPropertyChanged
        /// 
        /// Description:
        /// method to fire event on Propertychange event and argument send of sender object
        /// </summary>
        private void OnPropertyChanged(string info)
        {
            // PropertyChanged is null while nothing is subscribed.
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        #endregion
    }
        #endregion
}
