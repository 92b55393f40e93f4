/*
 * Round-trips values through the byte-array read and write extensions and checks the word layout
 * and change tracking of packets. It also exercises the FileSystemMonitor quiet-period reporting
 * on a real temp folder, and checks that the temp cleanup removes only .tmp files. Every read and
 * write call advances one index passed by ref. The reads must therefore follow the writes in the
 * same order, starting again from zero.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Threading;
using Calrevel.IO;
using Calrevel.IO.Packets;
using Xunit;

namespace Calrevel.Tests
{
    public class CoreIOTests
    {
        [Fact]
        public void ValuesRoundTripThroughTheByteArrayExtensions()
        {
            var buffer = new byte[512];
            int index = 0;
            var guid = Guid.NewGuid();
            // Each write moves index past the bytes it wrote, so the next value starts where the
            // last one ended.
            buffer.WriteGuid(ref index, guid);
            buffer.WriteDouble(ref index, -1.5e300);
            buffer.WriteFloat(ref index, 3.25f);
            buffer.WriteInt(ref index, -123456);
            buffer.WritePoint(ref index, new System.Windows.Point(1.5, -2.5));
            buffer.WritePoint(ref index, new System.Drawing.Point(7, -8));
            buffer.WriteRect(ref index, new System.Windows.Rect(1, 2, 3, 4));
            buffer.WriteRectangle(ref index, new System.Drawing.Rectangle(5, 6, 7, 8));
            buffer.WriteUshort(ref index, 0xBEEF);
            buffer.WriteString(ref index, "héllo");
            // Null and empty strings are stored differently, so they read back as null and ""
            // respectively. A null byte array likewise reads back as null.
            buffer.WriteString(ref index, null);
            buffer.WriteString(ref index, "");
            buffer.WriteBytes(ref index, new byte[] { 9, 8, 7 });
            buffer.WriteBytes(ref index, null);
            buffer.WriteIPAddress(ref index, null);
            buffer.WriteIPAddress(ref index, IPAddress.Parse("192.0.2.7"));
            buffer.WriteIPAddress(ref index, IPAddress.Parse("2001:db8::1"));
            // The total length is kept so the final read can be checked to consume exactly the
            // bytes that were written.
            int written = index;

            index = 0;
            Assert.Equal(guid, buffer.ReadGuid(ref index));
            Assert.Equal(-1.5e300, buffer.ReadDouble(ref index));
            Assert.Equal(3.25f, buffer.ReadFloat(ref index));
            Assert.Equal(-123456, buffer.ReadInt(ref index));
            Assert.Equal(new System.Windows.Point(1.5, -2.5), buffer.ReadPoint(ref index));
            // The drawing point is read with ReadPoint2, because ReadPoint returns the windows
            // point.
            Assert.Equal(new System.Drawing.Point(7, -8), buffer.ReadPoint2(ref index));
            Assert.Equal(new System.Windows.Rect(1, 2, 3, 4), buffer.ReadRect(ref index));
            Assert.Equal(new System.Drawing.Rectangle(5, 6, 7, 8), buffer.ReadRectangle(ref index));
            Assert.Equal(0xBEEF, buffer.ReadUShort(ref index));
            Assert.Equal("héllo", buffer.ReadString(ref index));
            Assert.Null(buffer.ReadString(ref index));
            Assert.Equal("", buffer.ReadString(ref index));
            Assert.Equal(new byte[] { 9, 8, 7 }, buffer.ReadBytes(ref index));
            Assert.Null(buffer.ReadBytes(ref index));
            // These index checks fix the address layout. A null address takes one byte, and an
            // IPv4 address takes one byte plus its four address bytes, so after both the index is
            // before + 6.
            int before = index;
            Assert.Null(buffer.ReadIPAddress(ref index));
            Assert.Equal(before + 1, index);
            Assert.Equal(IPAddress.Parse("192.0.2.7"), buffer.ReadIPAddress(ref index));
            Assert.Equal(before + 6, index);
            Assert.Equal(IPAddress.Parse("2001:db8::1"), buffer.ReadIPAddress(ref index));
            Assert.Equal(written, index);

            index = 0;
            // Writing 0x01020304 leaves bytes 4, 3, 2, 1, which shows that ints are stored low
            // byte first.
            buffer.WriteInt(ref index, 0x01020304);
            Assert.Equal(new byte[] { 4, 3, 2, 1 }, new[] { buffer[0], buffer[1], buffer[2], buffer[3] });
        }

        [Fact]
        public void PacketsHoldLittleEndianWordsAfterTheHeader()
        {
            // Word 1 lands at raw offsets 10 and 11, low byte first. Data word n therefore sits at
            // 8 + 2n; word 2, for example, starts at 12.
            var ident = new IdentPacket { FrameID = 3, PortID = 4 };
            ident[1] = 0x1234;
            Assert.Equal(0x34, ident.Raw[10]);
            Assert.Equal(0x12, ident.Raw[11]);
            Assert.Equal(PacketType.Ident, ident.Type);
            Assert.Equal(ModuleType.Unknown, ident.ModType);
            // ModType reads Unknown when the packet does not set it.
            Assert.Equal("Type = Unknown, Frame = 3, Port = 4", ident.ToString());

            var monitored = new ChangeMonitoringPacket(PacketType.Ident);
            // Writing the value a word already holds (0 on a new packet) leaves DataChanged false.
            // A different value sets it.
            monitored[2] = 0;
            Assert.False(monitored.DataChanged);
            monitored[2] = 0xABCD;
            Assert.True(monitored.DataChanged);
            Assert.Equal(0xABCD, monitored[2]);
            Assert.Equal(0xCD, monitored.Raw[12]);
            // After the flag is cleared by hand, writing the same value again keeps it clear, so
            // only real changes mark the packet.
            monitored.DataChanged = false;
            monitored[2] = 0xABCD;
            Assert.False(monitored.DataChanged);
        }

        [Fact]
        public void FileSystemMonitorReportsABurstOnceAfterItQuietensDown()
        {
            // A unique folder name keeps runs apart, and the finally block deletes the folder with
            // its contents.
            string folder = Path.Combine(Path.GetTempPath(), "fsm-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "burst.txt");
            File.WriteAllText(file, "start");
            var monitor = new FileSystemMonitor();
            var changes = new BlockingCollection<FileSystemMonitorChangeEventArgs>();
            monitor.FileSystemChanged += (sender, e) => changes.Add(e);
            try
            {
                monitor.Startup(folder, false);
                for (int i = 0; i < 5; i++)
                    File.AppendAllText(file, "line " + i);
                // The file without an extension raises no event of its own, so the only event
                // expected is the single change to burst.txt.
                File.WriteAllText(Path.Combine(folder, "noextension"), "x");

                FileSystemMonitorChangeEventArgs change;
                // Five quick appends come out as one Changed event. The 500 ms wait that follows
                // confirms that no second event arrives.
                Assert.True(changes.TryTake(out change, 5000));
                Assert.Equal(file, change.FullPath);
                Assert.Equal(FileSystemChangeType.Changed, change.ChangeType);
                Assert.False(changes.TryTake(out change, 500));

                // A change followed by a deletion within the quiet period reports the deletion.
                File.AppendAllText(file, "changed");
                File.Delete(file);
                Assert.True(changes.TryTake(out change, 5000));
                Assert.Equal(FileSystemChangeType.Deleted, change.ChangeType);

                // Shutdown 30 ms after a write drops the pending change, so nothing is reported
                // afterwards.
                File.WriteAllText(file, "more");
                Thread.Sleep(30);
                monitor.Shutdown();
                Assert.False(changes.TryTake(out change, 500));
            }
            finally
            {
                // Shutdown runs here even after the earlier call, so the watcher also stops when
                // an assertion fails.
                monitor.Shutdown();
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Mono reads TMPDIR once per process, so the temp path cannot be pointed elsewhere here:
        /// the test uses files of its own in the real one.
        /// </summary>
        [Fact]
        public void ClearWindowsTempFilesRemovesTmpFiles()
        {
            string name = "calrevel-" + Guid.NewGuid();
            string[] files = { Path.Combine(Path.GetTempPath(), name + ".tmp"), Path.Combine(Path.GetTempPath(), name + ".txt") };
            foreach (var file in files)
                File.WriteAllText(file, "x");
            try
            {
                // Only the .tmp file is removed. The .txt file with the same name survives, and
                // the finally block deletes it.
                DiskHelper.ClearWindowsTempFiles();
                Assert.False(File.Exists(files[0]));
                Assert.True(File.Exists(files[1]));
            }
            finally
            {
                File.Delete(files[1]);
            }
        }
    }
}
