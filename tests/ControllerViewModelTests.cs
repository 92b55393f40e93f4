/*
 * Drives ControllerViewModel against a node list file that the VALLARA_NODES environment variable
 * points to. xUnit builds a new instance for each test, so every test gets a fresh temporary file
 * and a fresh view model that is already listening. Dispose clears the variable and deletes the
 * file. The view model changes its lists on this thread's dispatcher, so the tests call Pump until
 * the expected state appears.
 */
using System;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Calrevel.Vallara.Common;
using ControllerAssignmentWizard;
using Xunit;

namespace Calrevel.Tests
{
    public class ControllerViewModelTests : IDisposable
    {
        readonly string nodeFile = Path.GetTempFileName();
        readonly ControllerViewModel viewModel;

        public ControllerViewModelTests()
        {
            // After a header line come three nodes. ctrl-1 is active as a Controller and goes to
            // Controllers. node-2 accepts Controller but is not active and goes to AvailableNodes.
            // node-3 accepts no role and appears in neither list, which is why both counts are 1.
            File.WriteAllLines(nodeFile, new[]
            {
                "# host; serial; MAC; IPv4; subnet; gateway; DNS; active roles; accepted roles",
                "ctrl-1;SN001;00-11-22-33-44-01;192.0.2.11;255.255.255.0;192.0.2.1;192.0.2.2;Controller;Controller",
                "node-2;SN002;00-11-22-33-44-02;192.0.2.12;255.255.255.0;192.0.2.1;192.0.2.2;None;Controller",
                "node-3;SN003;00-11-22-33-44-03;192.0.2.13;255.255.255.0;192.0.2.1;192.0.2.2;None;None",
            });
            // The variable is set before the view model is built and starts listening.
            Environment.SetEnvironmentVariable("VALLARA_NODES", nodeFile);
            viewModel = new ControllerViewModel();
            viewModel.StartListening();
            Pump(() => viewModel.Controllers.Count == 1 && viewModel.AvailableNodes.Count == 1);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("VALLARA_NODES", null);
            File.Delete(nodeFile);
        }

        /// <summary>Runs the dispatcher of this thread, where the view model changes its lists, until done holds.</summary>
        static void Pump(Func<bool> done)
        {
            // Pump waits for up to 5 s. Each pass posts a Background-priority item that ends the
            // frame, so PushFrame first runs the dispatcher work of higher priority that is
            // already queued. The final assert fails the test on timeout.
            var until = DateTime.Now.AddSeconds(5);
            while (!done() && DateTime.Now < until)
            {
                var frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                Thread.Sleep(20);
            }
            Assert.True(done());
        }

        [Fact]
        public void DiscoverySplitsControllersFromAssignableNodes()
        {
            Assert.Equal("ctrl-1", viewModel.Controllers.Single().HostName);
            Assert.Equal("node-2", viewModel.AvailableNodes.Single().HostName);
        }

        [Fact]
        public void WindowListsAreBoundToTheDiscoveredNodes()
        {
            // WPF windows cannot be shown under Mono: the compiled window is read for the three list sources.
            var resources = new ResourceReader(typeof(ControllerViewModel).Assembly.GetManifestResourceStream("ControllerWizard.g.resources"));
            // The compiled window resource is read as raw bytes.
            resources.GetResourceData("src/wizardwindow.baml", out _, out byte[] baml);
            // Every occurrence of the two names is collected in document order: one AvailableNodes
            // followed by two Controllers.
            var sources = Regex.Matches(Encoding.UTF8.GetString(baml), "AvailableNodes|Controllers").Cast<Match>().Select(m => m.Value);
            Assert.Equal(new[] { "AvailableNodes", "Controllers", "Controllers" }, sources);
        }

        [Fact]
        public void AssignMovesANodeIntoControllersAndUnassignMovesItBack()
        {
            var node = viewModel.AvailableNodes.Single();
            // Result blocks until the assignment task ends. The move between lists is then seen
            // through Pump, and the node gains the Controller flag in ActiveRoles.
            Assert.True(viewModel.AssignController(node).Result);
            Pump(() => viewModel.Controllers.Contains(node) && viewModel.AvailableNodes.Count == 0);
            Assert.True(node.ActiveRoles.HasFlag(RoleType.Controller));

            Assert.True(viewModel.UnAssignController(node).Result);
            Pump(() => viewModel.AvailableNodes.Contains(node) && viewModel.Controllers.Count == 1);
        }

        [Fact]
        public void BlinkOnIsSentOnceAndOffAlwaysAndClearingTurnsAllOff()
        {
            var controller = viewModel.Controllers.Single();
            var node = viewModel.AvailableNodes.Single();
            Assert.True(viewModel.sendBlinkMessage(controller, true).Result);
            Assert.True(controller.IsBlinking);
            controller.IsBlinking = false;
            // A second on-request for the same node still returns true but does not set IsBlinking
            // again, which shows that the on message goes out only once per node.
            Assert.True(viewModel.sendBlinkMessage(controller, true).Result);
            Assert.False(controller.IsBlinking);

            node.IsBlinking = true;
            // An off-request clears the flag even on a node that was only flagged by hand.
            Assert.True(viewModel.sendBlinkMessage(node, false).Result);
            Assert.False(node.IsBlinking);

            Assert.True(viewModel.sendBlinkMessage(node, true).Result);
            controller.IsBlinking = true;
            // Clearing turns off every blinking node, including one flagged by hand, and forgets
            // earlier on-requests, so the next on-request for node sets IsBlinking again.
            viewModel.ClearBlinkingNodes();
            Pump(() => !controller.IsBlinking && !node.IsBlinking);
            Assert.True(viewModel.sendBlinkMessage(node, true).Result);
            Assert.True(node.IsBlinking);
        }

        [Fact]
        public void RenamingWaitsUntilTheNodeShowsTheNewName()
        {
            var controller = viewModel.Controllers.Single();
            // changeNodeName and changeIPAddress act on SelectedNode.
            viewModel.SelectedNode = controller;
            Assert.True(viewModel.changeNodeName("renamed").Result);
            Assert.True(viewModel.WaitForChanges("renamed", null));
            // The rename leaves the node's AcceptedRoles as Controller.
            Assert.Equal(RoleType.Controller, controller.AcceptedRoles);

            Assert.True(viewModel.changeIPAddress("192.0.2.50", "255.255.0.0", "192.0.2.1", "192.0.2.3").Result);
            Assert.True(viewModel.WaitForChanges("renamed", "192.0.2.50"));
            Assert.Equal("255.255.0.0", controller.Subnet.ToString());

            // A malformed address faults the task with a FormatException, and the address stays at
            // the previous value.
            var error = Assert.Throws<AggregateException>(() => viewModel.changeIPAddress("192.0.2.x", "255.255.0.0", "192.0.2.1", "192.0.2.3").Wait());
            Assert.IsType<FormatException>(error.InnerException);
            Assert.Equal("192.0.2.50", controller.IPv4Address.ToString());

            // A change the node never shows ends the wait with false.
            var wait = Task.Run(() => viewModel.WaitForChanges("renamed", "192.0.2.x"));
            Assert.True(wait.Wait(40000));
            Assert.False(wait.Result);
        }
    }
}
