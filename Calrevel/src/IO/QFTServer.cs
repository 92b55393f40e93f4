/*
 * Serves a line-based TCP file protocol rooted at one folder and reports changes in a watched
 * subfolder. Startup opens a listener whose accept callback re-arms itself and hands each
 * connection to its own background thread. That thread loops reading '\r'-terminated commands made
 * of a CREx code plus an optional path, answers each in binary, and stores uploads through a
 * temporary file before replacing the target. A FileSystemWatcher on the watched folder forwards
 * create, change, delete and rename events to FileChanged subscribers, skipping temporary upload
 * files. The running flag and the client counter are shared with Shutdown, which stops accepting,
 * detaches the watcher and waits briefly for client threads to finish.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Calrevel.Diagnostics;

namespace Calrevel.IO
{
    public class QFTServer
    {
        /// <summary>
        /// Chunk size in bytes for both sending and receiving file data. Because it is static, a
        /// change applies to every server instance and to every transfer that starts afterwards.
        /// </summary>
        public static int BufferLength = 8192;

        private const int defaultPort = 7280; // default port
        /// <summary>
        /// Extension appended to an upload's target name to form its temporary file. The watcher
        /// handlers filter out ".qft" names, so partial uploads raise no FileChanged events.
        /// </summary>
        private const string tempExt = "qft";
        private const string defaultWatcherPath = "Spyder\\images";

        /// <summary>
        /// Idle limit while waiting for command bytes. The timer restarts on every received byte,
        /// so a client is not cut off while bytes keep arriving.
        /// </summary>
        private const int disconnectClientAfterInactivitySeconds = 60;

        private FileSystemWatcher fileSystemWatcher;
        private System.Net.Sockets.TcpListener listener;
        protected Thread processThread;
        protected IPAddress addrin;
        protected int portin;
        protected string rootPath;
        /// <summary>
        /// Cleared by Shutdown. The client loops, the accept callback and its re-arm all check it,
        /// so clearing it stops new work without interrupting a command already in progress.
        /// </summary>
        private bool running;
        /// <summary>
        /// Number of live client threads, guarded by clientCountLock. Each thread adds itself on
        /// entry and removes itself in its finally, and Shutdown polls this count.
        /// </summary>
        private int clientCount = 0;
        private object clientCountLock = new object();
        /// <summary>
        /// Full path of the watched folder, built in the constructor by combining rootPath with the
        /// given watcher path.
        /// </summary>
        protected string watcherPath;

        public string WatcherPath
        {
            get { return watcherPath; }
        }

        /// <summary>
        /// Subscribers are held in a private field so Startup and Shutdown can clear and restore
        /// the whole list at once.
        /// </summary>
        private event FileChangedHandler fileChanged;

        public event FileChangedHandler FileChanged
        {
            add { fileChanged += value; }
            remove { fileChanged -= value; }
        }

        /// <summary>
        /// Subscribers run synchronously on the calling thread, so an exception from one propagates
        /// back to the watcher handler that raised the event.
        /// </summary>
        protected void OnFileChanged(FileChangedArgs args)
        {
            // Read once, so a Shutdown on another thread cannot clear it between check and call.
            var handler = fileChanged;
            if (handler != null)
                handler(this, args);
        }

        /// <summary>
        /// When WatcherPath is rooted, Path.Combine returns it unchanged, so the watched folder may
        /// lie outside rootPath.
        /// </summary>
        public QFTServer(string RootPath, IPAddress RetrievalAddress, int RetrievalPort, string WatcherPath)
        {
            rootPath = RootPath;
            addrin = RetrievalAddress;
            portin = RetrievalPort;
            watcherPath = System.IO.Path.Combine(rootPath, WatcherPath);
        }

        /// <summary>
        /// Listens on every local interface at the default port.
        /// </summary>
        public QFTServer(string RootPath)
            : this(RootPath, IPAddress.Any, defaultPort, System.IO.Path.Combine(RootPath, defaultWatcherPath))
        {

        }

        /// <summary>
        /// Uses the first three characters of the system folder path as the root. For example, a
        /// system folder of C:\Windows\system32 gives C:\, the drive root.
        /// </summary>
        public QFTServer()
            : this(System.Environment.GetFolderPath(System.Environment.SpecialFolder.System).Substring(0, 3))
        {
        }

        /// <summary>
        /// Calls Shutdown first so that a repeated Startup disposes the previous listener and
        /// watcher instead of leaving them open.
        /// </summary>
        public void Startup()
        {
            // Shutdown clears the subscribers; those added before this start are kept.
            var subscribers = fileChanged;
            Shutdown();
            fileChanged = subscribers;
            // Must be set before the first accept is posted, because onClientConnect returns
            // without accepting while this is false.
            running = true;

            try
            {
                listener = new System.Net.Sockets.TcpListener(addrin, portin);

                listener.Start();
                // Only one accept is pending at a time; onClientConnect posts the next one after
                // handling each connection.
                listener.BeginAcceptTcpClient(new AsyncCallback(onClientConnect), null);
            }
            catch (Exception ex)
            {
                TraceQueue.Trace("Failed to start local QFT listener: " + ex.Message, TracingLevel.Warning, this);

                // Shutdown here also clears the subscribers and running, and the watcher is never
                // created, so a failed start leaves the server fully stopped.
                Shutdown();
                return;
            }

            // Setup the file change notifications
            try
            {
                // The watcher is created only if the folder already exists. If it does not, or if
                // creation throws, the server still runs but raises no change events.
                if ((watcherPath != null) && Directory.Exists(watcherPath))
                {
                    fileSystemWatcher = new System.IO.FileSystemWatcher(watcherPath);
                    fileSystemWatcher.Renamed += new RenamedEventHandler(fileSystemWatcher_Renamed);
                    fileSystemWatcher.Created += new FileSystemEventHandler(fileSystemWatcher_Created);
                    fileSystemWatcher.Changed += new FileSystemEventHandler(fileSystemWatcher_Changed);
                    fileSystemWatcher.Deleted += new FileSystemEventHandler(fileSystemWatcher_Deleted);
                    // Only the folder itself is watched. The filter covers name changes, size,
                    // last write time and creation time.
                    fileSystemWatcher.IncludeSubdirectories = false;
                    fileSystemWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime;
                    fileSystemWatcher.EnableRaisingEvents = true;
                }
            }
            catch (Exception ex)
            {
                TraceQueue.Trace("Exception starting QFT File Watcher: " + ex.Message, TracingLevel.Warning, this);
            }
        }

        /// <summary>
        /// Can be called when nothing is running, because each resource is checked for null first.
        /// It drops all subscribers, so a later Startup starts with none unless they are added
        /// again.
        /// </summary>
        public void Shutdown()
        {
            fileChanged = null; //never run again.
            // Client loops see this at their next check and leave. A thread inside a blocking read
            // or a file transfer leaves only once that step returns.
            running = false;
            if (listener != null)
            {
                // Stopping the listener completes the pending accept. onClientConnect then sees
                // running false or a null listener and does not re-arm.
                listener.Stop();
                listener = null;
            }
            if (fileSystemWatcher != null)
            {
                fileSystemWatcher.EnableRaisingEvents = false;
                // Delegates compare equal when their target and method match, so these new
                // instances detach the handlers added in Startup.
                fileSystemWatcher.Renamed -= new RenamedEventHandler(fileSystemWatcher_Renamed);
                fileSystemWatcher.Created -= new FileSystemEventHandler(fileSystemWatcher_Created);
                fileSystemWatcher.Changed -= new FileSystemEventHandler(fileSystemWatcher_Changed);
                fileSystemWatcher.Deleted -= new FileSystemEventHandler(fileSystemWatcher_Deleted);
                fileSystemWatcher.Dispose();
                fileSystemWatcher = null;
            }

            // Waits at most 10 seconds, polling every 100 ms, for client threads to count
            // themselves out. After the deadline it returns even if some threads are still
            // running.
            DateTime exit = DateTime.Now.AddSeconds(10);
            while (DateTime.Now < exit)
            {
                lock (clientCountLock)
                {
                    if (clientCount == 0)
                        break;
                }
                // Sleeps outside the lock, which each client thread takes to count itself out.
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Called when the pending accept completes, including when Stop ends it.
        /// </summary>
        private void onClientConnect(System.IAsyncResult ar)
        {
            // Returns without re-arming, so once the server is stopped no further accept is
            // posted.
            if (!running || (listener == null))
                return;
            try
            {
                TcpClient client = listener.EndAcceptTcpClient(ar);
                if (client != null)
                {
                    System.Net.Sockets.Socket localSocket = client.Client;
                    if (localSocket != null)
                    {
                        // A connection without an IP endpoint gets no processing thread.
                        IPEndPoint remoteIp = localSocket.RemoteEndPoint as IPEndPoint;
                        if ((remoteIp != null) && (remoteIp.Address != null))
                        {
                            string threadName = remoteIp.Address.ToString(); // Client name.

                            Thread tempThread = new Thread(new ParameterizedThreadStart(processRetrievalRequest));
                            // Background threads do not keep the process alive after its
                            // foreground threads end.
                            tempThread.IsBackground = true;
                            tempThread.Name = "QFT Client Processor: " + threadName;
                            // The TcpClient is handed to the new thread, which owns it and closes
                            // it when it finishes.
                            tempThread.Start(client);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TraceQueue.Trace("Exception processing QFT connection request: " + ex.Message, TracingLevel.Warning, this);
            }
            finally
            {
                // Re-arms in finally so that one failed connection does not stop the listener from
                // accepting the next.
                if (running)
                {
                    try
                    {
                        listener.BeginAcceptTcpClient(new System.AsyncCallback(onClientConnect), null);
                    }
                    catch (InvalidOperationException)
                    {
                        // Socket closed; do nothing.
                    }
                    catch (Exception ex)
                    {
                        TraceQueue.Trace("Exception starting listener for QFT Client: " + ex.Message, TracingLevel.Warning, this);
                    }
                }
            }
        }

        /// <summary>
        /// Serves one connection until the client sends CREF, idles too long, sends something
        /// invalid, disconnects, or the server stops. Each pass reads one command, resolves its
        /// path against rootPath, runs it and traces the result. The finally always disposes the
        /// stream, closes the client and decrements the count.
        /// </summary>
        private void processRetrievalRequest(object State)
        {
            // Counted before anything else so that Shutdown waits for this thread; the matching
            // decrement is in the finally.
            lock (clientCountLock)
                clientCount++;
            TcpClient client = (TcpClient)State;
            NetworkStream clientStream = client.GetStream();

            try
            {
                DateTime lastCommandTime = DateTime.Now; // Pull commands come in threes...client should be disconnected after a few idle seconds.
                // Once set by CREG, this persists for the rest of the connection, and every later
                // upload is treated as gzip data.
                bool enableCompression = false;
                while (running)
                {
                    // First four bytes are command types...others maybe added later.
                    bool commandTerminated = false;
                    // Number of bytes captured since the last '?'. The command code occupies bytes
                    // 0 to 3 and the path follows.
                    int commandPlace = 0;
                    string fileToSend = string.Empty;
                    string fileName = string.Empty;
                    // A fresh zeroed buffer for each command, so unused bytes read as zero and
                    // nothing carries over from the previous command.
                    byte[] command = new byte[2048];

                    // Read a command from the client.
                    while (running)
                    {
                        // Returning here goes through finally, which disposes the stream and
                        // closes the client.
                        if ((clientStream == null) || (!clientStream.CanRead))
                            return;
                        // Reads only when bytes are waiting, so the idle check below can run
                        // between bytes instead of blocking in ReadByte.
                        if (clientStream.DataAvailable)
                        {
                            lastCommandTime = DateTime.Now;
                            int rr = clientStream.ReadByte();
                            if (rr == -1)
                            {
                                TraceQueue.Trace("QFT client disconnected.", TracingLevel.Information, this);
                                return;
                            }

                            // A '\r' ends the command wherever it appears, even before any '?' has
                            // been seen.
                            if (rr == '\r')  // Looks for carrage return
                                break;
                            // At most 2047 bytes fit. Once the buffer is full, any further byte
                            // other than '\r', even a '?', disconnects the client.
                            if (commandPlace < (command.Length - 1))
                            {
                                // Bytes before the first '?' are discarded, and each '?' restarts
                                // capture at position 0. For example, with ???CRE6\subdir followed
                                // by '\r', the third '?' resets capture, then "CRE6\subdir" is
                                // stored and commandPlace ends at 11.
                                if (rr == '?')  // It seems commands bunched in three sometimes create errors: "???CRE6\subdir"  
                                {
                                    commandTerminated = true;
                                    commandPlace = 0;
                                    continue;
                                }
                                else if (commandTerminated)
                                    command[commandPlace++] = (byte)rr;
                            }
                            else
                            {
                                TraceQueue.Trace("command buffer overflow.  Disconnecting...", TracingLevel.Warning, this);
                                return;
                            }
                        }
                        else
                        {
                            // Checked only while no bytes are waiting. A client that stays silent
                            // for disconnectClientAfterInactivitySeconds after its last byte is
                            // dropped.
                            if (DateTime.Now.Subtract(lastCommandTime).TotalSeconds >= disconnectClientAfterInactivitySeconds)
                            {
                                string message = string.Format("Disconnecting client after {0} seconds of inactivity.", disconnectClientAfterInactivitySeconds);
                                TraceQueue.Trace(message, TracingLevel.Information, this);
                                return;
                            }
                            // A short pause keeps the poll from spinning.
                            Thread.Sleep(20);
                        }
                    }

                    // Convert to a real string.
                    string CREcommand = System.Text.Encoding.ASCII.GetString(command, 0, 4);
                    // The code is the first four captured bytes; if fewer were captured, the rest
                    // are zero bytes. A command never started by '?' therefore yields four zeros
                    // and fails the CRE test below.
                    CREcommand = CREcommand.ToUpper();
                    // Any code that does not start with CRE ends the whole connection, not just
                    // this command.
                    if (!CREcommand.StartsWith("CRE")) // All commands here process with CRE
                    {
                        TraceQueue.Trace("Invalid command received: " + CREcommand, TracingLevel.Warning, this);
                        return;
                    }

                    // Extract the filename, convert to a real string
                    int length = commandPlace - 4;
                    // Reached only when exactly "CRE" was captured, in any letter case
                    // (commandPlace 3, so length is -1). That command is skipped and the next one
                    // is read.
                    if (length < 0)
                    {
                        Thread.Sleep(100);
                        continue;
                    }
                    // The path is every captured byte after the code. For "CRE6\subdir",
                    // commandPlace 11 gives length 7 and the path "\subdir".
                    fileToSend = System.Text.Encoding.ASCII.GetString(command, 4, length);
                    //clear any buffered data, save the size and file data that follow a storage command
                    while (CREcommand != "CRE1" && CREcommand != "CREI" && clientStream.DataAvailable)
                    {
                        // Commands other than CRE1 and CREI discard any bytes already buffered.
                        // The two storage commands keep them, because their size and file data
                        // follow on the stream.
                        clientStream.ReadByte();
                    }
                    // Forward slashes from the client become backslashes before the path is
                    // checked and combined.
                    fileToSend = fileToSend.Replace("/", "\\");
                    // Commands sent without a path, such as CRE5 or CREG, leave fileName as an
                    // empty string.
                    if (!string.IsNullOrEmpty(fileToSend))
                    {
                        // Only characters listed by Path.GetInvalidPathChars are rejected, and a
                        // rejected path ends the connection.
                        if (isValidPath(fileToSend))
                            fileName = System.IO.Path.Combine(rootPath, fileToSend);
                        else
                        {
                            TraceQueue.Trace("Invalid characters in path: " + fileToSend, TracingLevel.Warning, this);
                            return;
                        }
                        // CREE carries a time suffix after the name; its path is checked once the suffix is removed.
                        if ((CREcommand != "CREE") && !isInsideRoot(fileName))
                        {
                            // A resolved path that escapes rootPath, for instance through ..
                            // segments, ends the connection.
                            TraceQueue.Trace("Path outside root folder: " + fileToSend, TracingLevel.Warning, this);
                            return;
                        }
                    }

                    // Process commands
                    switch (CREcommand)
                    {
                        case ("CRE0"): // Ask the size of a file
                            {
                                // A missing file reports size 0. The size is sent as 8 bytes,
                                // least significant first: 258 goes out as 02 01 00 00 00 00 00
                                // 00.
                                long size = System.IO.File.Exists(fileName) ? new System.IO.FileInfo(fileName).Length : 0;
                                byte[] fileSize = new byte[8];
                                for (int i = 0; i < 8; i++)
                                    fileSize[i] = (byte)(size >> (i * 8));
                                clientStream.Write(fileSize, 0, fileSize.Length);
                                break;
                            }
                        case ("CRE1"): // Storing
                            {
                                TraceQueue.Trace(string.Format("Processing storage request from {0} requesting {1}", RemoteIPFromSocket(client), fileName), TracingLevel.Information, this);
                                // The size arrives as eight ASCII decimal characters, e.g.
                                // "00001024" for 1024. Text that Int64.Parse rejects throws, and
                                // the outer catch then ends the connection.
                                byte[] fileSizeText = new byte[8];
                                for (int i = 0; i < 8; i++)
                                {
                                    fileSizeText[i] = (byte)clientStream.ReadByte();
                                }
                                long fileSize = Int64.Parse(System.Text.Encoding.ASCII.GetString(fileSizeText, 0, System.Runtime.InteropServices.Marshal.SizeOf(typeof(long))));
                                // The file data follows the size directly on the stream; the drain
                                // step above left it unread for this command.
                                receiveFile(clientStream, fileName, fileSize, enableCompression);
                                break;
                            }
                        case ("CRE2"): // Recieving data
                            {
                                TraceQueue.Trace(string.Format("Processing retrieve request from {0}", RemoteIPFromSocket(client)), TracingLevel.Information, this);
                                // Sends raw bytes only, with no length prefix or trailer, so the
                                // client learns the size from CRE0. A missing file sends nothing
                                // at all.
                                sendFile(clientStream, fileName);
                                break;
                            }
                        case ("CRE3"): // Delete file
                            {
                                // Replies 1 only if a file existed and was deleted; a missing file
                                // replies 0.
                                bool deleted = false;

                                try
                                {
                                    if (System.IO.File.Exists((fileName)))
                                    {
                                        System.IO.File.Delete(fileName);
                                        deleted = true;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    TraceQueue.Trace("Error deleting file: " + ex.Message, TracingLevel.Warning, this);
                                    deleted = false;
                                }
                                clientStream.WriteByte((byte)(deleted ? 1 : 0));
                                break;
                            }
                        case ("CRE4"): // does the file exist?
                            {
                                clientStream.WriteByte((byte)(System.IO.File.Exists(fileName) ? 1 : 0));
                                break;
                            }
                        case ("CRE5"): // Get current time [double OADate];
                            {
                                DateTime now = DateTime.Now;
                                double time = now.ToOADate();
                                // BitConverter writes the 8-byte OLE Automation date in the
                                // machine's byte order.
                                byte[] timeB = BitConverter.GetBytes(time);
                                clientStream.Write(timeB, 0, timeB.Length);
                                break;
                            }
                        case ("CRE6"): // Directory list [int32 length]
                            {
                                System.Text.StringBuilder strList = new System.Text.StringBuilder(); // file seperation slash = \
                                if (System.IO.Directory.Exists(fileName))
                                {
                                    // Lists only the names of immediate subdirectories, joined by
                                    // '\' with no trailing separator. A missing directory gives an
                                    // empty list.
                                    string[] dirs = System.IO.Directory.GetDirectories(fileName);
                                    for (int i = 0; i < dirs.Length; i++)
                                    {
                                        strList.Append(new System.IO.DirectoryInfo(dirs[i]).Name);
                                        if (i < (dirs.Length - 1))
                                            strList.Append('\\');
                                    }
                                }
                                // The reply is an 8-byte header plus one byte per character. Bytes
                                // 0 to 3 hold the length, least significant first, and bytes 4 to
                                // 7 stay zero. For example, names a and bc give "a\bc", header 04
                                // 00 00 00 00 00 00 00, then four data bytes.
                                byte[] bList = new byte[8 + strList.Length];
                                for (int i = 0; i < 4; i++) // Length
                                    bList[i] = (byte)(strList.Length >> (i << 3));
                                for (int i = 0; i < strList.Length; i++) // The Data
                                    bList[i + 8] = (byte)strList[i];
                                clientStream.Write(bList, 0, bList.Length);
                                break;
                            }
                        case ("CRE7"): // File list [int32 length]
                            {
                                System.Text.StringBuilder strList = new System.Text.StringBuilder(); // file seperation slash = \
                                if (System.IO.Directory.Exists(fileName))
                                {
                                    // Uses the same framing as CRE6, but carries the names of the
                                    // files in the directory.
                                    string[] files = System.IO.Directory.GetFiles(fileName);
                                    for (int i = 0; i < files.Length; i++)
                                    {
                                        strList.Append(new System.IO.FileInfo(files[i]).Name);
                                        if (i < (files.Length - 1))
                                            strList.Append('\\');
                                    }
                                }
                                byte[] bList = new byte[8 + strList.Length];
                                for (int i = 0; i < 4; i++) // Length
                                    bList[i] = (byte)(strList.Length >> (i << 3));
                                for (int i = 0; i < strList.Length; i++) // The Data
                                    bList[i + 8] = (byte)strList[i];
                                clientStream.Write(bList, 0, bList.Length);
                                break;
                            }
                        case ("CRE8"): // File create time [64-bit filetimeutc]
                            {
                                // The creation time is converted to a UTC FILETIME and sent as 8
                                // bytes in the machine's byte order.
                                DateTime t = System.IO.File.GetCreationTime(fileName);
                                long lt = t.ToFileTimeUtc();
                                byte[] btt = BitConverter.GetBytes(lt);
                                clientStream.Write(btt, 0, btt.Length);
                                break;
                            }
                        case ("CRE9"): // File write time [64-bit filetimeutc] 
                            {
                                // Same as CRE8, but for the last write time.
                                DateTime t = System.IO.File.GetLastWriteTime(fileName);
                                long lt = t.ToFileTimeUtc();
                                byte[] btt = BitConverter.GetBytes(lt);
                                clientStream.Write(btt, 0, btt.Length);
                                break;
                            }
                        case ("CREA"): // this is placeholder command sent by the server to see if the connection has died.  Don't need it, but script does.
                            {
                                clientStream.WriteByte(1);
                                break;
                            }
                        case ("CREB"): // Does director exist?
                            {
                                clientStream.WriteByte((byte)(System.IO.Directory.Exists(fileName) ? 1 : 0));
                                break;
                            }
                        case ("CREC"): // Create directory?
                            {
                                // Replies 1 when the directory already existed or was created, and
                                // 0 only if creation throws.
                                bool created = false;

                                try
                                {
                                    if (!System.IO.Directory.Exists(fileName))
                                    {
                                        System.IO.Directory.CreateDirectory(fileName);
                                    }
                                    created = true;
                                }
                                catch (Exception ex)
                                {
                                    TraceQueue.Trace("Error creating directory: " + ex.Message, TracingLevel.Warning, this);
                                    created = false;
                                }
                                clientStream.WriteByte((byte)(created ? 1 : 0));
                                break;
                            }
                        case ("CRED"): // Delete directory?
                            {
                                bool deleted = false;
                                // Deletes the contents recursively. A directory that does not
                                // exist still counts as success.
                                bool recursive = true;

                                try
                                {
                                    if (System.IO.Directory.Exists(fileName))
                                    {
                                        System.IO.Directory.Delete(fileName, recursive);
                                    }
                                    deleted = true;
                                }
                                catch (Exception ex)
                                {
                                    TraceQueue.Trace("Error deleting directory: " + ex.Message, TracingLevel.Warning, this);
                                    deleted = false;
                                }
                                clientStream.WriteByte((byte)(deleted ? 1 : 0));
                                break;
                            }
                        case ("CREE"): // Change write time on file?
                            {
                                bool success = false;

                                try
                                {
                                    // The time follows the last ':' in the combined name, so
                                    // "...\a.txt:132000000000000000" splits into the path and a
                                    // decimal FILETIME. The root check skipped for CREE is applied
                                    // here to the path part alone.
                                    int split = fileName.LastIndexOf(':');
                                    if (split > 0)
                                    {
                                        string justFileName = fileName.Substring(0, split);
                                        if (isInsideRoot(justFileName) && System.IO.File.Exists(justFileName))
                                        {
                                            string time = fileName.Substring(split + 1, fileName.Length - (split + 1)).Replace("\r", string.Empty); ;
                                            // Parsed as a decimal UTC FILETIME. A non-numeric
                                            // suffix throws, and the catch replies 0.
                                            long t = long.Parse(time);
                                            DateTime dt = DateTime.FromFileTimeUtc(t);

                                            System.IO.File.SetLastWriteTime(justFileName, dt);
                                            success = true;
                                        }
                                        else
                                        {
                                            success = false;
                                        }
                                    }
                                    else
                                    {
                                        success = false;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    TraceQueue.Trace("Exception in CREE: " + ex.Message, TracingLevel.Warning, this);
                                    success = false;
                                }
                                clientStream.WriteByte((byte)(success ? 1 : 0));
                                break;
                            }
                        case ("CREF"): // Server Disconnect
                            {
                                // Acknowledges with 1 and then leaves the loop; the finally closes
                                // the connection.
                                clientStream.WriteByte(1);
                                return;
                            }
                        case ("CREG"): // Compress files
                            {
                                // Applies to every later CRE1 and CREI on this connection; no
                                // command here turns it back off.
                                enableCompression = true;
                                clientStream.WriteByte(1);
                                break;
                            }
                        case ("CREI"): // Storing, size sent as big-endian 64-bit integer
                            {
                                TraceQueue.Trace(string.Format("Processing storage request from {0} requesting {1}", RemoteIPFromSocket(client), fileName), TracingLevel.Information, this);
                                // The 8 size bytes are big-endian, so 00 00 00 00 00 00 04 00
                                // gives 1024.
                                long fileSize = 0;
                                for (int i = 0; i < 8; i++)
                                {
                                    byte sizeByte = (byte)clientStream.ReadByte();
                                    fileSize |= (long)sizeByte << ((7 - i) * 8);
                                }
                                receiveFile(clientStream, fileName, fileSize, enableCompression);
                                break;
                            }
                        // Unrecognised CRE codes get no reply, and the loop reads the next
                        // command.
                        default:
                            break;
                    }

                    // CREA probes are left out of this trace.
                    if (CREcommand != "CREA")
                    {
                        TraceQueue.Trace(string.Format("{0}:  File \"{1}\" command {2} processed.", RemoteIPFromSocket(client), fileToSend, CREcommand), TracingLevel.Information, this);
                    }
                } // while(running)
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                int errorCode = ex.ErrorCode;
                // Code 10054 is traced as a normal client disconnect, and other socket errors as
                // warnings. After a catch that does not return, the finally still runs and the
                // closing trace below is written.
                if (errorCode == 10054)
                {
                    TraceQueue.Trace(string.Format("{0} : QFT Client Disconnected", RemoteIPFromSocket(client)), TracingLevel.Information, this);
                    return;
                }
                else
                {
                    int error = ex.ErrorCode;
                    TraceQueue.Trace("Socket exception in QFT Server: " + error.ToString(), TracingLevel.Warning, this);
                    Thread.Sleep(100);
                }
            }
            catch (System.IO.IOException) // Just don't want to handle it.  Don't need to.
            {
                TraceQueue.Trace("IO Exception occurred communicating with client.  Connection closed.", TracingLevel.Warning, this);
                return;
            }
            catch (System.Threading.ThreadAbortException)
            {
                return;
            }
            catch (Exception ex)
            {
                TraceQueue.Trace(string.Format("Exception processing {0}:  {1}", RemoteIPFromSocket(client), ex.Message), TracingLevel.Warning, this);
                Thread.Sleep(100);
            }
            finally
            {
                // Runs on every exit, including the returns inside the loop, so the client count
                // is always brought back down.
                if (clientStream != null)
                    clientStream.Dispose();
                if (client != null)
                    client.Close();
                lock (clientCountLock)
                    clientCount--;
            }
            // Reached only after a catch that does not return, or when running turns false; the
            // returns inside the loop skip it.
            TraceQueue.Trace(string.Format("{0}: QFT client disconnected.", RemoteIPFromSocket(client)), TracingLevel.Information, this);
        }

        /// <summary>
        /// Streams the file in chunks of at most BufferLength bytes. For example, 20000 bytes with
        /// an 8192-byte buffer go as 8192, 8192 and 3616, after which sendSize becomes 0 and the
        /// loop stops. A zero-length file runs the loop once and writes nothing.
        /// </summary>
        private bool sendFile(System.IO.Stream stream, string FileToSend)
        {
            FileStream fs = null;
            byte[] writer = new byte[BufferLength];
            if (!File.Exists(FileToSend))
            {
                TraceQueue.Trace("Failed to send non-existant file: " + FileToSend, TracingLevel.Warning, this);
                return false;
            }

            try
            {
                // FileShare.Read lets other readers open the file during the send but keeps
                // writers out.
                fs = new System.IO.FileStream(FileToSend, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.Read);

                long fileSize = fs.Length;
                int sendSize = fileSize > BufferLength ? BufferLength : (int)fileSize;
                do
                {
                    fs.Read(writer, 0, sendSize);
                    stream.Write(writer, 0, sendSize);
                    fileSize -= sendSize;
                    if (fileSize < sendSize)
                    {
                        sendSize = (int)fileSize;
                    }
                } while (sendSize > 0);
            }
            catch (Exception ex)
            {
                TraceQueue.Trace("Exception in sendfile: " + ex.Message, TracingLevel.Warning, this);
                return false;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs = null;
                }
            }
            TraceQueue.Trace(string.Format("{0}:  File \"{1}\" sent.", RemoteIPFromSocket(null), FileToSend), TracingLevel.Success, this);
            return true;

        }

        /// <summary>
        /// Receives exactly fileSize bytes into a temporary file beside the target. It then either
        /// gunzips that file into the target or copies it over the target, and answers "done" only
        /// when a non-empty target results. Any failure is traced without a reply, and the finally
        /// always tries to remove the temporary file.
        /// </summary>
        private void receiveFile(Stream networkStream, string fileName, long fileSize, bool enableCompression)
        {
            string temporaryFileName = fileName + "." + tempExt;
            byte[] readBuffer = new byte[BufferLength];

            try
            {
                if (System.IO.File.Exists(temporaryFileName))
                    System.IO.File.Delete(temporaryFileName);
                // Ensure the directory exists
                string directory = System.IO.Path.GetDirectoryName(fileName);
                // Missing parent folders of the target are created, so an upload can introduce a
                // new subfolder path.
                if (!System.IO.Directory.Exists(directory))
                    System.IO.Directory.CreateDirectory(directory);

                // FileShare.None keeps other processes from opening the temporary file while it is
                // being written.
                using (FileStream fileStream = new System.IO.FileStream(temporaryFileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
                {
                    int sizeRead = 0;
                    while (fileSize > 0 && networkStream.CanRead)
                    {
                        // Never asks for more than the bytes still owed, so data belonging to a
                        // following command is not consumed. For example, 10000 bytes are read as
                        // up to 8192, then up to the remaining 1808.
                        if (fileSize < readBuffer.Length)
                            sizeRead = networkStream.Read(readBuffer, 0, (int)fileSize);
                        else
                            sizeRead = networkStream.Read(readBuffer, 0, readBuffer.Length);
                        if (sizeRead > 0)
                        {
                            fileStream.Write(readBuffer, 0, sizeRead);
                            fileSize -= sizeRead;
                        }
                        else
                            break; // the client closed the connection
                    }
                } // fileStream.Close() executed

                // A short upload leaves the existing file alone; the finally removes the temporary.
                if (fileSize > 0)
                {
                    TraceQueue.Trace("Failed to receive entire file: " + fileSize.ToString() + " bytes failed to receive.", TracingLevel.Warning, this);
                    return;
                }

                // The received bytes are treated as a single gzip stream and decompressed into the
                // target, which File.Create creates or truncates. The uploaded size counts
                // compressed bytes.
                if (enableCompression)
                {
                    using (FileStream compressedFile = System.IO.File.Open(temporaryFileName, FileMode.Open, FileAccess.Read))
                    {
                        using (GZipStream decompressor = new GZipStream(compressedFile, CompressionMode.Decompress, true))
                        {
                            using (FileStream outputFile = System.IO.File.Create(fileName))
                            {
                                decompressor.CopyTo(outputFile);
                            }
                        }
                    }
                }
                else
                {
                    // Overwrites any existing target.
                    System.IO.File.Copy(temporaryFileName, fileName, true);
                    System.IO.File.Delete(temporaryFileName);
                }

                FileInfo fi = new System.IO.FileInfo(fileName);
                // An empty result counts as failure: the target, which may have just overwritten
                // an existing file, is removed and no reply is sent. This also happens when the
                // client uploads zero bytes.
                if (fi.Length <= 0)
                {
                    TraceQueue.Trace(string.Format("{0}: File \"{1}\" failed to create", RemoteIPFromSocket(null), fileName), TracingLevel.Warning, this);
                    System.IO.File.Delete(fileName); // Remove incorrect files
                    return;
                }
                System.IO.File.SetAttributes(fileName, FileAttributes.Normal);
                TraceQueue.Trace(string.Format("{0}:  File \"{1}\" created.", RemoteIPFromSocket(null), fileName), TracingLevel.Information, this);
                // The four ASCII bytes "done" are the success reply, written through the reused
                // read buffer.
                readBuffer[0] = (byte)'d';
                readBuffer[1] = (byte)'o';
                readBuffer[2] = (byte)'n';
                readBuffer[3] = (byte)'e';
                networkStream.Write(readBuffer, 0, 4);
            }
            catch (Exception ex)
            {
                TraceQueue.Trace(string.Format("{0}:  {1}.", RemoteIPFromSocket(null), ex.Message), TracingLevel.Warning, this);
            }
            finally
            {
                // Cleanup failures are only traced, so they never replace the outcome above.
                try
                {
                    if (System.IO.File.Exists(temporaryFileName))
                        System.IO.File.Delete(temporaryFileName);
                }
                catch
                {
                    TraceQueue.Trace("Failed to delete temporary QFT File: " + temporaryFileName, TracingLevel.Warning, this);
                }
            }
        }

        public string RemoteIPFromSocket(TcpClient remoteSocket)
        {
            const string backup = "0.0.0.0";
            try
            {
                return ((IPEndPoint)remoteSocket.Client.RemoteEndPoint).Address.ToString();
            }
            catch
            {
                return backup;
            }
        }

        /// <summary>
        /// Both sides are made absolute with GetFullPath, which also resolves .. segments, and are
        /// compared case-insensitively. With root C:\data, C:\data\x.txt passes, while
        /// C:\database\x fails because the root carries its trailing separator. C:\data itself
        /// passes through the second test, and C:\data\..\win resolves to C:\win and fails. Any
        /// exception gives false.
        /// </summary>
        private bool isInsideRoot(string path)
        {
            try
            {
                // An empty rootPath falls back to the current directory.
                string root = string.IsNullOrEmpty(rootPath) ? Directory.GetCurrentDirectory() : Path.GetFullPath(rootPath);
                root = root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(path);
                string fullWithSeparator = full.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(fullWithSeparator, root, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// An empty path passes; otherwise any character from Path.GetInvalidPathChars fails it.
        /// ':' is not among those characters, which lets the CREE time suffix through.
        /// </summary>
        private bool isValidPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return true;
            char[] badCharacters = Path.GetInvalidPathChars();
            foreach (char badChar in badCharacters)
            {
                if (path.IndexOf(badChar) >= 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Names are compared case-sensitively against thumbs.db and .qft, so Thumbs.db or X.QFT
        /// are still reported. A rename away from a .qft name, compared ignoring case, is reported
        /// as a creation of the new name, without its old path.
        /// </summary>
        private void fileSystemWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            if (string.Compare(e.Name, "thumbs.db") == 0)
                return;
            if (string.Compare(Path.GetExtension(e.Name), ".qft") == 0)
                return;
            if (string.Compare(Path.GetExtension(e.OldName), ".qft", true) == 0)
                this.OnFileChanged(new FileChangedArgs(FileSystemChangeType.Created, e.FullPath));
            else
                this.OnFileChanged(new FileChangedArgs(FileSystemChangeType.Renamed, e.FullPath, e.OldFullPath));
        }

        /// <summary>
        /// Watcher handlers run on the watcher's own threads, so FileChanged subscribers are called
        /// there and not on the thread that called Startup.
        /// </summary>
        private void fileSystemWatcher_Created(object sender, FileSystemEventArgs e)
        {
            if (string.Compare(e.Name, "thumbs.db") == 0)
                return;
            if (string.Compare(Path.GetExtension(e.Name), ".qft") == 0)
                return;
            this.OnFileChanged(new FileChangedArgs(FileSystemChangeType.Created, e.FullPath));
        }

        /// <summary>
        /// Maps the reported change kind: Deleted becomes a Deleted notification and everything
        /// else becomes a Changed one, carrying the full path.
        /// </summary>
        private void fileSystemWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            if (string.Compare(e.Name, "thumbs.db") == 0)
                return;
            if (string.Compare(Path.GetExtension(e.Name), ".qft") == 0)
                return;
            if (e.ChangeType == WatcherChangeTypes.Deleted)
                this.OnFileChanged(new FileChangedArgs(FileSystemChangeType.Deleted, e.FullPath));
            else
                this.OnFileChanged(new FileChangedArgs(FileSystemChangeType.Changed, e.FullPath));
        }

        /// <summary>
        /// Applies the same filters as the other handlers; the deleted file's full path is the only
        /// data passed on.
        /// </summary>
        private void fileSystemWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            if (string.Compare(e.Name, "thumbs.db") == 0)
                return;
            if (string.Compare(Path.GetExtension(e.Name), ".qft") == 0)
                return;
            this.OnFileChanged(new FileChangedArgs(FileSystemChangeType.Deleted, e.FullPath));
        }
    }
}
