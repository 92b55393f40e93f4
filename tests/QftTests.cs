/*
 * Runs a QFTServer rooted in a temporary folder with a "watch" subfolder on a free loopback port,
 * and drives it through QFTClient or raw sockets. xUnit builds a new instance per test, so each
 * test gets its own root, local folder, port and server, and Dispose shuts the server down and
 * deletes both folders. FakeServer stands in for the server where a test needs replies the real
 * one never sends, such as a short download or silence. Tests cover transfers with and without
 * compression, broken transfers, keep-alive failure, remote folders, folder sync, paths outside
 * the root and change notifications.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Calrevel.IO;
using Xunit;

namespace Calrevel.Tests
{
    public class QftTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "qft-root-" + Guid.NewGuid());
        readonly string local = Path.Combine(Path.GetTempPath(), "qft-local-" + Guid.NewGuid());
        readonly int port;
        readonly QFTServer server;

        public QftTests()
        {
            // The server is given "watch" as its watched subfolder, so that folder is created
            // before Startup.
            Directory.CreateDirectory(Path.Combine(root, "watch"));
            Directory.CreateDirectory(local);
            // Probes for an unused port the same way NetworkTests does.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new QFTServer(root, IPAddress.Loopback, port, "watch");
            server.Startup();
        }

        public void Dispose()
        {
            server.Shutdown();
            Directory.Delete(root, true);
            Directory.Delete(local, true);
        }

        QFTClient Connect(bool compression)
        {
            var client = new QFTClient();
            Assert.True(client.Startup(IPAddress.Loopback, port, compression));
            // The client reports whether compression was actually agreed, and the helper fails the
            // test if this differs from the request.
            Assert.Equal(compression, client.FileCompressionEnabled);
            return client;
        }

        /// <summary>
        /// A server for one connection that answers each command (without its '?' and '\r') as
        /// answer says, and hangs up after answering the command that starts with closeAfter.
        /// </summary>
        static int FakeServer(Func<string, byte[]> answer, string closeAfter)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Accepts one connection on a background thread, so the test can talk to it and the
            // thread never keeps the process alive.
            new Thread(() =>
            {
                using (var connection = listener.AcceptTcpClient())
                using (var stream = connection.GetStream())
                {
                    var command = new StringBuilder();
                    // Bytes accumulate until a carriage return ends a command; a closed
                    // connection, where ReadByte returns -1, also ends the loop.
                    for (int b = stream.ReadByte(); b != -1; b = stream.ReadByte())
                    {
                        if (b != '\r')
                        {
                            command.Append((char)b);
                            continue;
                        }
                        // Leading question marks are stripped, so answer sees "CRE2..." for
                        // "?CRE2...".
                        string text = command.ToString().TrimStart('?');
                        var reply = answer(text);
                        stream.Write(reply, 0, reply.Length);
                        // This is checked after replying, so the matching command still gets its
                        // answer before the hang-up.
                        if (text.StartsWith(closeAfter))
                            break;
                        command.Clear();
                    }
                }
                listener.Stop();
            }) { IsBackground = true }.Start();
            // Read after Start, so the returned port is the one the system assigned.
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        [Fact]
        public void FilesTravelBothWaysWithAndWithoutCompression()
        {
            // 20000 bytes of a repeating pattern, the same for both passes, so each round trip can
            // be compared byte for byte.
            var data = Enumerable.Range(0, 20000).Select(i => (byte)(i * 7 % 251)).ToArray();
            string source = Path.Combine(local, "source.bin");
            File.WriteAllBytes(source, data);
            foreach (bool compression in new[] { false, true })
            {
                var client = Connect(compression);
                try
                {
                    // bool.ToString gives "False" and "True", so the two passes use the folders
                    // dirFalse and dirTrue, neither of which exists beforehand.
                    string remote = "dir" + compression + "\\copy.bin";
                    Assert.True(client.SendFile(source, remote));
                    Assert.Equal(data, File.ReadAllBytes(Path.Combine(root, "dir" + compression, "copy.bin")));
                    Assert.True(client.FileExists(remote));
                    Assert.Equal(data.Length, client.GetFileSize(remote));
                    string back = Path.Combine(local, "back" + compression + ".bin");
                    long[] lastProgress = null;
                    // The progress callback keeps only its last call, which must report the whole
                    // file as done.
                    Assert.True(client.ReceiveFile(remote, back, (done, total, message) => lastProgress = new[] { done, total }));
                    Assert.Equal(new long[] { data.Length, data.Length }, lastProgress);
                    Assert.Equal(data, File.ReadAllBytes(back));
                }
                finally { client.Shutdown(); }
            }
        }

        [Fact]
        public void BrokenTransfersAreReportedAndKeepTheOldFile()
        {
            var logs = NLogCapture.Start();
            File.WriteAllText(Path.Combine(root, "partial.bin"), "old");
            using (var uploader = new TcpClient())
            {
                uploader.Connect(IPAddress.Loopback, port);
                // Sends a raw upload command that declares 100 bytes in its length field but
                // carries only 10 bytes of data, then closes the socket.
                var upload = Encoding.ASCII.GetBytes("?CRE1partial.bin\r00000100" + new string('x', 10));
                uploader.GetStream().Write(upload, 0, upload.Length);
            }
            var until = DateTime.Now.AddSeconds(5);
            // The server logs from its own thread, so the test polls a snapshot for up to five
            // seconds.
            while (!logs.ToList().Any(l => l.Contains("Failed to receive entire file")) && DateTime.Now < until)
                Thread.Sleep(20);
            // 100 declared minus 10 received gives the 90 bytes in the message, and the earlier
            // content of partial.bin must survive.
            Assert.Contains(logs.ToList(), l => l.Contains("Failed to receive entire file: 90 bytes"));
            Assert.Equal("old", File.ReadAllText(Path.Combine(root, "partial.bin")));

            // The server reports 100 bytes but hangs up after 10.
            int fakePort = FakeServer(command => command.StartsWith("CRE0") ? BitConverter.GetBytes(100L)
                : command.StartsWith("CRE2") ? new byte[10] : new byte[] { 1 }, "CRE2");
            // Commands starting CRE0 get the eight bytes of the long 100, CRE2 gets 10 zero bytes
            // before the connection closes, and anything else gets a single byte 1.
            var client = new QFTClient();
            Assert.True(client.Startup(IPAddress.Loopback, fakePort, false));
            // This local variable shadows the field, hence this.local.
            string local = Path.Combine(this.local, "short.bin");
            try { Assert.False(client.ReceiveFile("short.bin", local)); }
            finally { client.Shutdown(); }
            // A failed download must leave no partial file behind.
            Assert.False(File.Exists(local));
        }

        [Fact]
        public void AFailedKeepAlivePingClosesTheConnection()
        {
            var client = new QFTClient();
            // The fake server answers every command with no bytes and closes after the first
            // command starting with CREA. The client must then drop the connection by itself
            // within five seconds.
            Assert.True(client.Startup(IPAddress.Loopback, FakeServer(command => new byte[0], "CREA"), false));
            var until = DateTime.Now.AddSeconds(5);
            while (client.Connected && DateTime.Now < until)
                Thread.Sleep(20);
            Assert.False(client.Connected);
            client.Shutdown();
        }

        [Fact]
        public void RemoteFoldersAndTimesAreManaged()
        {
            var client = Connect(false);
            try
            {
                // Creating the nested path also creates the intermediate folder "a", which the
                // File.WriteAllText calls below rely on.
                Assert.True(client.CreateDirectory("a\\b"));
                Assert.True(client.DirectoryExists("a\\b"));
                Assert.False(client.DirectoryExists("a\\c"));
                File.WriteAllText(Path.Combine(root, "a", "one.txt"), "1");
                File.WriteAllText(Path.Combine(root, "a", "two.txt"), "2");
                // Listing order is not fixed, so the names are sorted; GetFiles returns bare
                // names, not full paths.
                Assert.Equal(new[] { "one.txt", "two.txt" }, client.GetFiles("a").OrderBy(f => f));
                Assert.Equal(new[] { "b" }, client.GetDirectories("a"));

                // The time is given as local time, and both the remote query and the file on disk
                // must return it unchanged.
                var time = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Local);
                Assert.True(client.SetModifiedTime("a\\one.txt", time));
                Assert.Equal(time, client.GetModifiedTime("a\\one.txt"));
                Assert.Equal(time, File.GetLastWriteTime(Path.Combine(root, "a", "one.txt")));
                // Setting the time of a missing file returns false rather than creating the file.
                Assert.False(client.SetModifiedTime("a\\missing.txt", time));

                Assert.True(client.DeleteFile("a\\two.txt"));
                Assert.False(client.FileExists("a\\two.txt"));
                // Deleting an already deleted file returns false.
                Assert.False(client.DeleteFile("a\\two.txt"));
                // "a" still holds "b" and one.txt, so DeleteDirectory must remove a folder that
                // has content.
                Assert.True(client.DeleteDirectory("a"));
                Assert.False(Directory.Exists(Path.Combine(root, "a")));
            }
            finally { client.Shutdown(); }
        }

        [Fact]
        public void SyncFolderReplicatesBothWays()
        {
            var client = Connect(true);
            try
            {
                Directory.CreateDirectory(Path.Combine(local, "up", "sub"));
                File.WriteAllText(Path.Combine(local, "up", "top.txt"), "top");
                File.WriteAllText(Path.Combine(local, "up", "sub", "deep.txt"), "deep");
                // The server-side "mirror" folder does not exist yet; the sync creates it along
                // with the nested "sub".
                Assert.True(client.SyncFolder(Path.Combine(local, "up"), "mirror", ReplicationDirection.ClientToServer));
                Assert.Equal("top", File.ReadAllText(Path.Combine(root, "mirror", "top.txt")));
                Assert.Equal("deep", File.ReadAllText(Path.Combine(root, "mirror", "sub", "deep.txt")));

                string down = Path.Combine(local, "down");
                // The local "down" folder is created by the sync itself, and the last check shows
                // modified times are carried over as well.
                Assert.True(client.SyncFolder(down, "mirror", ReplicationDirection.ServerToClient));
                Assert.Equal("top", File.ReadAllText(Path.Combine(down, "top.txt")));
                Assert.Equal("deep", File.ReadAllText(Path.Combine(down, "sub", "deep.txt")));
                Assert.Equal(File.GetLastWriteTime(Path.Combine(root, "mirror", "top.txt")), File.GetLastWriteTime(Path.Combine(down, "top.txt")));
            }
            finally { client.Shutdown(); }
        }

        [Fact]
        public void PathsOutsideTheRootAreRefused()
        {
            // The file sits next to the root folder, so "..\\" plus its name points one level
            // outside the root.
            string outside = Path.Combine(Path.GetDirectoryName(root), Path.GetFileName(root) + "-outside.txt");
            File.WriteAllText(outside, "secret");
            var client = Connect(false);
            try
            {
                Assert.False(client.FileExists("..\\" + Path.GetFileName(outside)));
                // After the refusal the session must be unusable: either the client has
                // disconnected or a ping fails.
                Assert.False(client.Connected && client.Ping());
            }
            finally
            {
                client.Shutdown();
                File.Delete(outside);
            }
        }

        [Fact]
        public void FileChangedFiresForAFileCreatedInTheWatcherPathButNotForUploadTemporaries()
        {
            var changes = new BlockingCollection<FileChangedArgs>();
            server.FileChanged += (sender, args) => changes.Add(args);
            // A restart keeps the subscribers.
            server.Startup();
            // The upload goes into the watched folder, so its events are queued before those for
            // new.png, which is created directly on disk afterwards.
            string upload = Path.Combine(local, "up.png");
            File.WriteAllText(upload, "upload");
            var client = Connect(false);
            try { Assert.True(client.SendFile(upload, "watch\\up.png")); }
            finally { client.Shutdown(); }
            string file = Path.Combine(root, "watch", "new.png");
            File.WriteAllText(file, "image");
            // The upload's events come first. Mono's watcher may report the write before the creation.
            var earlier = new List<FileChangedArgs>();
            FileChangedArgs change;
            // Collects events until the creation of new.png appears. On a timeout TryTake leaves
            // change null, which the next assertion catches.
            while (changes.TryTake(out change, 5000) && (change.Type != FileSystemChangeType.Created || change.FileName != file))
                earlier.Add(change);
            Assert.NotNull(change);
            Assert.Contains(earlier, c => c.FileName == Path.Combine(root, "watch", "up.png"));
            // No reported event may name a file ending in ".qft".
            Assert.DoesNotContain(earlier, c => c.FileName.EndsWith(".qft"));
        }
    }
}
