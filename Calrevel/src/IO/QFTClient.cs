namespace Calrevel.IO
{
	#region Namespace Inclusions
	
	using System;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;
	using System.IO;
	using System.Threading;
	using System.IO.Compression;
    using Calrevel.Diagnostics;

	#endregion

    /// <summary>
    /// Client for transferring files to and from a QFTServer instance.
    /// </summary>
    public class QFTClient
    {
        #region Constants

        /// <summary>
        /// Not used in the retry paths below.
        /// </summary>
        private const int RetryDelay = 50;

        /// <summary>Default RECIEVE TIMEOUT in millseconds</summary>
        public const int RECEIVE_TIMEOUT = 5000;

        /// <summary>Default Server Port</summary>
        public const int SERVER_PORT = 7280;

        /// <summary>Number of milliseconds between each client socket validation</summary>
        private const int pingInterval = 30000;

        #endregion

        #region QFT Client Class Variables

        protected TcpClient client;
        protected NetworkStream stream;
        private AutoResetEvent pingResetEvent = new AutoResetEvent(true);
        private Thread pingThread;
        private bool pingRunning;
        private DateTime lastSocketUse = DateTime.MinValue;

        /// <summary>Class level locking object.</summary>
        public object SyncRoot = new object();
        
        protected IPAddress serverIP;
        /// <summary>
        /// Defaults to the server's buffer length. Changing it affects chunk and buffer sizes for
        /// every transfer.
        /// </summary>
        protected int blockSize = QFTServer.BufferLength;

        protected bool fileCompressionEnabled;
       
        #endregion

        #region Constructor and Initializers

        /// <summary>Default Constructor.</summary>
        public QFTClient()
        {
        }

        /// <summary>
        /// This function is a public wrapper to strip out the drive designation of a fully qualified file path.
        /// e.g. Takes d:\qft\index.txt and converts to qft\index.txt for transfer to a remote server
        /// </summary>
        /// <param name="absoluteFile">Takes a fully qualified file path and converts to a relative value.</param>
        /// <remarks>This function is required to support file replication and Intelligent Streaming.</remarks>
        /// <returns>Relative file path.</returns>
        public string ConvertAbsolutePathToRelative(string absoluteFile)
        {
            return ConvertToRelativePath(absoluteFile);
        }

        /// <summary>
        /// This function is a public static wrapper to strip out the drive designation of a fully qualified file path.
        /// e.g. Takes d:\qft\index.txt and converts to qft\index.txt for transfer to a remote server
        /// </summary>
        /// <param name="absoluteFile">Takes a fully qualified file path and converts to a relative value.</param>
        /// <remarks>This function is required to support file replication and Intelligent Streaming.</remarks>
        /// <returns>Relative file path.</returns>
        public static string ConvertToRelativePath(string absoluteFile)
        {
            // Only paths like "d:\x" count as absolute. Anything else, including null, paths of 3
            // characters or less, and UNC paths, gives an empty string. For example,
            // d:\qft\index.txt becomes qft\index.txt.
            if (absoluteFile != null && absoluteFile.Length > 3 && absoluteFile.Substring(1, 2).ToLower() == @":\")
                //remove the drive reference from the fully qualified path.
                return absoluteFile.Substring(3, absoluteFile.Length - 3);
            else
                return string.Empty;
        }
        #endregion

        #region Property Exposure

        /// <summary>
        /// IP address of server.
        /// </summary>
        public IPAddress ServerIP
        {
            set { serverIP = value; }
            get { return serverIP; }
        }

        /// <summary>
        /// Size of Packet to insert inbetween a fragmented file
        /// </summary>
        public int StreamBlockSize
        {
            get { return blockSize; }
            set { blockSize = value; }
        }

        /// <summary>
        /// Value indicating whether or not file compression is enabled
        /// </summary>
        public bool FileCompressionEnabled
        {
            get { return fileCompressionEnabled; }
        }

        /// <summary>
        /// Property indicating whether or not the client is currently connected.
        /// </summary>
        public bool Connected 
        {
            get 
            {
                // Only checks the local stream flags and sends nothing, so a peer that dropped
                // silently still reads as connected until an I/O call fails.
                if (client == null || stream == null)
                    return false;
                else
                    return stream.CanRead && stream.CanWrite;
            }
        }

        #endregion

        #region Client Start and  Stop (Shutdown)

        /// <summary>
        /// Method of which to connect to a QFTServer instance.
        /// </summary>
        /// <remarks>Assumes port 7280 as default QFT port.</remarks>
        /// <param name="ServerIP">IP address of server machine.</param>
        /// <returns>True if connection successfull.</returns>
        public bool Startup(IPAddress ServerIP)
        {
            return Startup(ServerIP, SERVER_PORT);
        }

        /// <summary>
        /// Method of which to connect to a QFTServer instance.
        /// </summary>
        /// <param name="ServerIP">IP address of server machine.</param>
        /// <param name="Port">Insecure communication port to server.</param>
        /// <returns>True if connection successfull.</returns>
        public bool Startup(IPAddress ServerIP, int Port)
        {
            return Startup(ServerIP, Port, true);
        }

        /// <summary>
        /// Method of which to connect to a QFTServer instance.
        /// </summary>
        /// <param name="ServerIP">IP address of server machine.</param>
        /// <param name="Port">Insecure communication port to server.</param>
        /// <param name="enableCompression">Enables a client to request that file transfer compression is to be enabled for all transactions on this Socket.</param>
        /// <returns>True if connection successfull.</returns>
        public bool Startup(IPAddress ServerIP, int Port, bool enableCompression)
        {
            //ensure the client has been properly shutdown for a clean startup.
            Shutdown();

            lock (SyncRoot)
            {
                serverIP = ServerIP;

                try
                {
                    // Runs inside the lock so no other thread can reuse the old stream between
                    // teardown and reconnect. No disconnect is sent if the link is already gone.
                    shutdown(true);
                    // The TcpClient constructor resolves the host and connects in one step. A
                    // refused or unreachable server throws and ends up in the catch below.
                    client = new TcpClient(ServerIP.ToString(), Port);
                    // Every read on this socket times out after this long. ReceiveBytes may change
                    // the value for each call.
                    client.ReceiveTimeout = RECEIVE_TIMEOUT;
                    stream = client.GetStream();

                    // The flag must be set before the thread starts, or pingWorker would see false
                    // and exit at once.
                    pingRunning = true;
                    pingThread = new Thread(new ThreadStart(pingWorker));
                    // Background and below normal priority, so the keep-alive never keeps the
                    // process alive or competes with transfers.
                    pingThread.IsBackground = true;
                    pingThread.Priority = ThreadPriority.BelowNormal;
                    pingThread.Name = "QFT Client Ping Thread";
                    pingThread.Start();

                    // If the server refuses compression, the whole startup runs again with
                    // compression off, so a true result can still mean an uncompressed session.
                    // Any exception in that second attempt is handled by its own catch.
                    return (!enableCompression || EnableCompressionForCurrentSession()) || Startup(ServerIP, Port, false);
                }
                catch (Exception ex)
                {
                    TraceQueue.Trace("Failed to startup QFT Client socket: " + ex.Message, TracingLevel.Warning, this);
                    // Clears any half-built client, stream or ping thread without trying to talk
                    // to a server that may not be there.
                    shutdown(false);
                    return false;
                }
            }
        }

        /// <summary>
        /// Method of which to shutdown an existing QFT Client session.
        /// </summary>
        public void Shutdown()
        {
            shutdown(true);
        }

        /// <summary>
        /// Tears down the session in this order: optional disconnect request, stop the ping thread,
        /// close the stream, close the client. The disconnect goes first because it needs the
        /// stream still open.
        /// </summary>
        protected void shutdown(bool sendDisconnectToServer)
        {
            lock (SyncRoot)
            {
                try
                {
                    // Connected only checks the stream flags, so a dead peer can still pass here.
                    // requestServerDisconnect then fails quietly and shutdown carries on.
                    if (sendDisconnectToServer && Connected)
                        requestServerDisconnect();

                    if (pingThread != null)
                    {
                        // Clearing the flag and then signalling the event wakes the worker early.
                        // It sees the flag and returns without pinging.
                        pingRunning = false;
                        pingResetEvent.Set();

                        // The worker gets one second to finish a ping in progress before the
                        // thread is aborted. When the ping thread itself shuts down after a failed
                        // ping, it neither waits for nor aborts itself, and ends once this returns.
                        if (pingThread != Thread.CurrentThread && !pingThread.Join(1000))
                            pingThread.Abort();

                        pingThread = null;
                    }

                    if (stream != null)
                    {
                        stream.Close();
                        stream = null;
                    }

                    if (client != null)
                    {
                        client.Close();
                        client = null;
                    }

                    // Resets the idle marker and the compression state so a later Startup begins
                    // from a known state.
                    lastSocketUse = DateTime.MinValue;
                    fileCompressionEnabled = false;
                }
                catch
                {
                    TraceQueue.Trace("Error shutting down QFTClient instance.", TracingLevel.Warning, this);
                }
            }
        }

        /// <summary>
        /// Keep-alive loop. The event starts signalled, so the first ping runs right after startup;
        /// after that it runs every pingInterval ms (30 s) or as soon as shutdown signals it.
        /// </summary>
        private void pingWorker()
        {
            while (pingRunning)
            {
                pingResetEvent.WaitOne(pingInterval, false);

                //don't do anything if we are shutting down now.
                if (!pingRunning)
                    return;

                try
                {
                    // A failed ping tears the session down without a disconnect request and ends
                    // this thread. Later calls must then recover through ReceiveBytes or Startup.
                    if (!Ping())
                    {
                        TraceQueue.Trace("Ping to server failed(1).  Shutting down QFT connection.", TracingLevel.Information);
                        shutdown(false);
                        break;
                    }
                }
                catch (Exception ex)
                {
                    TraceQueue.Trace("Ping to server failed(2).  Shutting down QFT connection. " + ex.Message, TracingLevel.Warning);
                    shutdown(false);
                    break;
                }
            }
        }
        #endregion

        #region QFT Client Utility/Helper Functions

        /// <summary>
        /// This is an internal/protected function similar to a darker version of ReceiveBytes.  
        /// This function will be there to handle lengthy file transfers that are continuous, and it will perform an 
        /// inline connection check to ensure the file transfer retains integrity...otherwise, it fails and notifies the 
        /// caller to handle the error condition.
        /// <para>Returns quantity of bytes received from the remote session.</para>
        /// </summary>
        protected int ReceiveBytes(string SendCommand, ref byte[] ReceiveBuffer, bool autoAttemptRecoverConnection, int receiveTimeout = RECEIVE_TIMEOUT)
        {
            // Commands go out as ASCII, so characters outside ASCII in paths are replaced before
            // sending.
            return ReceiveBytes(Encoding.ASCII.GetBytes(SendCommand), ref ReceiveBuffer, autoAttemptRecoverConnection, receiveTimeout);
        }

        /// <summary>
        /// This is an internal/protected function similar to a darker version of ReceiveBytes.  
        /// This function will be there to handle lengthy file transfers that are continuous, and it will perform an 
        /// inline connection check to ensure the file transfer retains integrity...otherwise, it fails and notifies the 
        /// caller to handle the error condition.
        /// <para>Returns quantity of bytes received from the remote session.</para>
        /// </summary>
        protected int ReceiveBytes(byte[] SendCommand, ref byte[] ReceiveBuffer, bool autoAttemptRecoverConnection, int receiveTimeout = RECEIVE_TIMEOUT)
        {
            // Core request/response exchange, done under SyncRoot so one command and its reply are
            // never interleaved with another thread's. A null or empty SendCommand only reads, and
            // a null or empty buffer only writes. Returns the number of bytes read, 0 for
            // write-only or an immediate timeout, and -1 when the link is down or broke.
            int validate, totalReceived = 0;
            byte[] dump;

            lock (SyncRoot)
            {
                //attempt to recover a dead connection.
                if (autoAttemptRecoverConnection)
                {
                    // Recovery pings first, and only reconnects when the ping fails. The reconnect
                    // uses the default port whatever port the session was opened on.
                    if (!Ping() && !Startup(ServerIP))
                    {
                        shutdown(false);
                        return -1;
                    }
                }

                if (!Connected)
                {
                    TraceQueue.Trace("QFT call failed because socket is not currently connected.", TracingLevel.Warning, this);
                    return -1;
                }

                try
                {
                    // Leftover bytes from an earlier reply that timed out are discarded before a
                    // new command. Otherwise they would be read as this command's answer.
                    if (SendCommand != null && SendCommand.Length > 0)
                    {
                        //make sure we don't have any residual data left in the buffer;
                        while (stream.DataAvailable)
                        {
                            dump = new byte[1024];
                            stream.Read(dump, 0, dump.Length);
                        }
                        
                        //make sure we write the whole buffer if Intelligent Streaming is involved...there are many intermediaries that can slice the traffic for us a proxies and routers.
                        stream.Write(SendCommand, 0, SendCommand.Length);
                    }

                    // Reads until the buffer is full or the stream ends. A 4-byte buffer, for
                    // example, may arrive as 1+3 bytes across two reads.
                    if (ReceiveBuffer != null && ReceiveBuffer.Length > 0)
                    {
                        try
                        {
                            // The timeout applies to each read, not to the whole loop. Large
                            // transfers can therefore take longer than receiveTimeout in total.
                            client.ReceiveTimeout = receiveTimeout;

                            do
                            {
                                validate = stream.Read(ReceiveBuffer, totalReceived, ReceiveBuffer.Length - totalReceived);
                                totalReceived += validate;
                            } while (validate > 0 && totalReceived < ReceiveBuffer.Length);
                        }
                        catch (Exception timeoutEx)
                        {
                            // A timeout is not treated as a link failure. The partial count is
                            // returned and the session stays open; callers must check the count.
                            TraceQueue.Trace("Timeout in ReceiveBytes (QFT): " + timeoutEx.Message, TracingLevel.Information, this);
                        }
                    }
                    // Records the last successful exchange. Shutdown resets it to MinValue.
                    lastSocketUse = DateTime.Now;
                    return totalReceived;
                }
                catch (Exception ex)
                {
                    // Any other I/O error closes the session, so the next call with recovery
                    // enabled reconnects.
                    TraceQueue.Trace("Exception in ReceiveBytes: " + ex.Message, TracingLevel.Warning);
                    shutdown(false);
                    return -1;
                }
            }
        }
        #endregion

        #region QFT Client Commands

        /// <summary>
        /// Invokes the server-side functionality to enable file compression for all subsequent file transfers in the current server session.
        /// </summary>
        /// <returns>True if compression can be enabled for the current session.</returns>
        public bool EnableCompressionForCurrentSession()
        {
            // The server answers with one byte, where 1 means compression is on for every later
            // transfer on this socket.
            byte[] receiveBuffer = new byte[1];

            try
            {
                ReceiveBytes("?CREG\r", ref receiveBuffer, false, RECEIVE_TIMEOUT);

                // A timed-out reply leaves the buffer at 0, which is read as a refusal.
                if (receiveBuffer[0] == 1)
                {
                    fileCompressionEnabled = true;
                    TraceQueue.Trace("Compression for current session has been enabled", TracingLevel.Information);
                    return true;
                }
                else
                {
                    fileCompressionEnabled = false;
                    TraceQueue.Trace("Unable to enable file compression for current session", TracingLevel.Warning, this);
                    return false;
                }
            }
            catch (Exception ex)
            {
                fileCompressionEnabled = false;
                TraceQueue.Trace("QFTClient encountered an error in compression request: " + ex.Message, TracingLevel.Warning, this);
                return false;
            }
        }

        /// <summary>
        /// Determines if a persistent connection is currently alive.
        /// </summary>
        /// <returns>True if QFT link is still alive and well.</returns>
        public bool Ping()
        {
            // A link counts as alive only if the server answers this probe with the byte 1. No
            // recovery is tried here, so the ping thread and ReceiveBytes can call it without
            // recursing.
            byte[] receiveBuffer = new byte[1];

            try
            {
                ReceiveBytes("?CREA\r", ref receiveBuffer, false, RECEIVE_TIMEOUT

                    );

                if (receiveBuffer[0] == 1)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                TraceQueue.Trace("QFTClient encountered an error in ping request: " + ex.Message, TracingLevel.Warning, this);
                return false;
            }
        }

        /// <summary>
        /// Gets the time span of the current date between the machine running a QFTClient instance and the QFTServer instance.
        /// </summary>
        /// <remarks>You can use TimeSpan to VERIFY synchronization...it will not repair out of sync conditions.</remarks>
        /// <returns>TimeSpan of time difference.</returns>
        public TimeSpan GetRemoteTimeOffset()
        {
            // The reply is an 8-byte double holding an OLE Automation date.
            byte[] receiveBuffer = new byte[8];

            try
            {
                if (ReceiveBytes("?CRE5\r", ref receiveBuffer, true, RECEIVE_TIMEOUT) <= 0)
                    return TimeSpan.MinValue;

                // The converted time goes to UTC and then back to local time before it is compared
                // with the local clock.
                DateTime remoteTime = DateTime.FromOADate(BitConverter.ToDouble(receiveBuffer, 0)).ToUniversalTime();
                remoteTime = remoteTime.ToLocalTime();
                // A positive result means the local clock is ahead of the server.
                // TimeSpan.MinValue signals failure.
                TimeSpan remoteTimeSpan = DateTime.Now.Subtract(remoteTime);

                return remoteTimeSpan;
            }
            catch (Exception ex)
            {
                TraceQueue.Trace("QFTClient encountered an error getting remote time offset: " + ex.Message, TracingLevel.Warning, this);
                return TimeSpan.MinValue;
            }
        }
        
        /// <summary>
        /// Retrieves the creation time of a remote file as a datetime.
        /// </summary>
        /// <param name="RemoteFile">Remote path and filename.</param>
        /// <returns>Creation datetime, or DateTime.Min if failed.</returns>
        public DateTime GetCreationTime(string RemoteFile)
        {
            // The path follows the command code directly and a carriage return ends it, so a path
            // must not contain '\r'.
            string SendCommand = string.Format("?CRE8{0}\r", RemoteFile);
            byte[] receiveBuffer = new byte[8];

            try
            {
                if (ReceiveBytes(SendCommand, ref receiveBuffer, true, RECEIVE_TIMEOUT) <= 0)
                    return DateTime.MinValue;

                // The reply is an 8-byte Windows FILETIME: 100-ns ticks since 1601-01-01 UTC, in
                // the machine's byte order as read by BitConverter.
                long timeShort = BitConverter.ToInt64(receiveBuffer, 0);
                DateTime creationTime = DateTime.FromFileTimeUtc(timeShort);
                creationTime = creationTime.ToLocalTime();

                return creationTime;
            }
            catch (Exception ex)
            {
                TraceQueue.Trace("QFTClient encountered an error getting file creation time: " + ex.Message, TracingLevel.Warning, this);
                return DateTime.MinValue;
            }
        }

        public bool SetModifiedTime(string remoteFile, DateTime newTime)
        {
            // The new time is sent as a decimal FILETIME string after a colon. The server
            // separates it from the path at a colon, and the command ends at '\r'.
            string command = string.Format("?CREE{0}:{1}\r", remoteFile, newTime.ToFileTimeUtc().ToString());
            byte[] receiveBuffer = new byte[1];

            try
            {
                if (ReceiveBytes(command, ref receiveBuffer, true, RECEIVE_TIMEOUT) <= 0)
                    return false;

                // The byte 1 means the server applied the time. Any other value, or no reply,
                // gives false.
                return receiveBuffer[0] == 1;
            }
            catch (Exception ex)
            {
                TraceQueue.Trace("QFTClient encountered an error SettingModifiedTime: " + ex.Message, TracingLevel.Warning, this);
                return false;
            }
        }

        /// <summary>
        /// Retrieves the last written to datetime of a remote file.
        /// </summary>
        /// <param name="RemoteFile">Remote path and filename.</param>
        /// <returns>ModifiedTime datetime, or DateTime.Min if failed.</returns>
        public DateTime GetModifiedTime(string RemoteFile)
        {
            // Same 8-byte FILETIME reply as GetCreationTime. A failure gives DateTime.MinValue,
            // which is earlier than any real time.
            string SendCommand = string.Format("?CRE9{0}\r", RemoteFile);
            byte[] receiveBuffer = new byte[8];

            try
            {
                if (ReceiveBytes(SendCommand, ref receiveBuffer, true, RECEIVE_TIMEOUT) <= 0)
                    return DateTime.MinValue;

                long timeShort = BitConverter.ToInt64(receiveBuffer, 0);
                DateTime modifiedTime = DateTime.FromFileTimeUtc(timeShort);
                modifiedTime = modifiedTime.ToLocalTime();

                return modifiedTime;
            }
            catch (Exception ex)
            {
                TraceQueue.Trace("QFTClient encountered an error getting file modified time: " + ex.Message, TracingLevel.Warning, this);
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Retrieves a list of all files within the specified directory.
        /// </summary>
        /// <param name="Directory">Directory to search for all files.</param>
        /// <returns>String array of file names found.</returns>
        public string[] GetFiles(string Directory)
        {
            // Listing reply: an 8-byte header whose low 4 bytes hold the payload length, followed
            // by the names separated by '\'.
            string SendCommand = string.Format("?CRE7{0}\r", Directory);
            int DataLength = 0;
            // Chunks are read at most blockSize bytes at a time.
            byte[] receiveBuffer = new byte[blockSize];

            // Header and names are read under one lock, or the ping thread's drain can take the names.
            lock (SyncRoot)
            try
            {
                //get header
                StringBuilder builtString;
		        int received;
                byte[] lengthHeader = new byte[8];

                // Returns null when the header could not be read at all, and an empty array on a
                // server error or an exception.
                if (ReceiveBytes(SendCommand, ref lengthHeader, true, RECEIVE_TIMEOUT) <= 0)
                    return null;

                // The length is read little-endian from the first 4 bytes. For example, 10 27 00
                // 00 gives 0x2710 = 10000 bytes. The upper 4 header bytes are ignored.
                for (int i = 0; i < 4; i++)
                    DataLength |= lengthHeader[i] << (i * 8);

                //check for error
                if (DataLength <= 0)
                    return new string[0];

                builtString = new StringBuilder(DataLength);

                do
                {
                    // The last chunk is shrunk to exactly what remains, so the read cannot take
                    // bytes belonging to a later reply.
                    if (DataLength < receiveBuffer.Length)
                        receiveBuffer = new byte[DataLength];

                    // Read only, with no command and no recovery. A reconnect here would lose the
                    // rest of this reply.
                    received = ReceiveBytes(string.Empty, ref receiveBuffer, false, RECEIVE_TIMEOUT);

                    // Each byte maps straight to a char, so names are treated as single-byte text.
                    for (int i = 0; i < received; i++)
                        builtString.Append((char)receiveBuffer[i]);

                    DataLength -= received;
                } while (received > 0 && DataLength > 0);
                // An empty segment appears if the payload ends with '\'.
                return builtString.ToString().Split('\\');
            }
            catch (Exception ex)
            {
                TraceQueue.Trace("QFTClient encountered an error getting remote file list: " + ex.Message, TracingLevel.Warning, this);
                return new string[0];
            }
        }

        public string[] GetDirectories(string Directory)
        {
            // Same framing as GetFiles: a 4-byte little-endian length in an 8-byte header, then
            // names separated by '\'.
            string SendCommand = string.Format("?CRE6{0}\r", Directory);
            int DataLength = 0;
            byte[] receiveBuffer = new byte[blockSize];

            // Header and names are read under one lock, or the ping thread's drain can take the names.
            lock (SyncRoot)
            try
            {
                //get header
		        StringBuilder builtString;
		        int received;
                byte[] lengthHeader = new byte[8];

                if (ReceiveBytes(SendCommand, ref lengthHeader, true, RECEIVE_TIMEOUT) <= 0)
                    return null;

                // Little-endian length from the first 4 header bytes. For example, 05 01 00 00
                // gives 261.
                for (int i = 0; i < 4; i ++)
                    DataLength |= lengthHeader[i] << (i * 8);

                //check for error
                if (DataLength <= 0)
                    return new string[0];

                builtString = new StringBuilder(DataLength);

                do
                {
                    // The buffer is shrunk for the last chunk so the read stops at the end of the
                    // payload.
                    if (DataLength < receiveBuffer.Length)
                        receiveBuffer = new byte[DataLength];

                    received = ReceiveBytes(string.Empty, ref receiveBuffer, false, RECEIVE_TIMEOUT);

			        for(int i = 0; i < received; i ++)
				        builtString.Append((char)receiveBuffer[i]);

			        DataLength -= received;
		        }
                while(received > 0 && DataLength > 0);

                // SyncFolder combines these entries with the local and remote folders.
                return builtString.ToString().Split('\\');
            }
            catch (Exception ex)
            {
                TraceQueue.Trace("QFTClient encountered an error getting remote directory list: " + ex.Message, TracingLevel.Warning, this);
                return new string[0];
            }
        }

        /// <summary>
        /// Deletes a specified file from remote endpoint.
        /// </summary>
        /// <param name="RemoteFile">Remote path and filename.</param>
        /// <returns>True if file deleted.</returns>
        public bool DeleteFile(string RemoteFile)
        {
            // Reply byte 1 means the server deleted the file.
            string SendCommand = string.Format("?CRE3{0}\r", RemoteFile);
            byte[] receiveBuffer = new byte[1];

            try
            {
                if (ReceiveBytes(SendCommand, ref receiveBuffer, true, RECEIVE_TIMEOUT) <= 0)
                    return false;

                return receiveBuffer[0] == 1;
            }
            catch (Exception ex)
            {
                TraceQueue.Trace("QFTClient encountered an error deleting file: " + ex.Message, TracingLevel.Warning, this);
                return false;
            }
        }

        /// <summary>
        /// Physically deletes a directory from the source instance, INCLUDING all child directories and files.
        /// </summary>
        /// <param name="remoteDirectory">Remote directory to delete.</param>
        /// <returns>True if directory successfully deleted.</returns>
        public bool DeleteDirectory(string remoteDirectory)
        {
            // The server removes the directory together with everything beneath it, and replies 1
            // on success.
            string SendCommand = string.Format("?CRED{0}\r", remoteDirectory);
            byte[] receiveBuffer = new byte[1];

            try
            {
                if (ReceiveBytes(SendCommand, ref receiveBuffer, true, RECEIVE_TIMEOUT) <= 0)
                    return false;

                return receiveBuffer[0] == 1;
            }
            catch (Exception ex)
            {
                TraceQueue.Trace("QFTClient encountered an error deleting directory: " + ex.Message, TracingLevel.Warning, this);
                return false;
            }
        }

        /// <summary>
        /// Creates a directory on a remote server.
        /// </summary>
        /// <param name="remoteDirectory">Directory to create.</param>
        /// <returns>True if creation was successful.</returns>
        public bool CreateDirectory(string remoteDirectory)
        {
            // Reply byte 1 means the directory was created.
            string command = string.Format("?CREC{0}\r", remoteDirectory);
            byte[] receiveBuffer = new byte[1];

            try
            {
                if (ReceiveBytes(command, ref receiveBuffer, true, RECEIVE_TIMEOUT) <= 0)
                    return false;

                return receiveBuffer[0] == 1;
            }
            catch (Exception ex)
            {
                TraceQueue.Trace("QFTClient encountered an error creating directory: " + ex.Message, TracingLevel.Warning, this);
                return false;
            }
        }

        /// <summary>
        /// Sends a file to a remote server.
        /// </summary>
        /// <param name="Source">Source stream of file to send.</param>
        /// <param name="RemoteFile">Remote path/filename to save file on.</param>
        /// <returns>True if succesfully sent.</returns>
        public bool SendFile(FileStream Source, string RemoteFile, FileProgressDelegate progress)
        {
            // Checks are done before any temp file is made, so a failure here leaves nothing to
            // clean up.
            if (Source == null || !Source.CanRead)
            {
                TraceQueue.Trace("Cannot process QFT Command SendFile, becuase supplied stream was null or not readable.", TracingLevel.Warning, this);
                return false;
            }

            // Only the current state is checked here. Reconnection happens later, when the header
            // is sent with recovery on.
            if (!Connected)
            {
                TraceQueue.Trace("Cannot process QFT Command SendFile, because socket is not currently connected.", TracingLevel.Warning, this);
                return false;
            }

            Stream sourceStream = Source;
            bool cleanupSource = false;
            string tempFileName = string.Empty;

            try
            {
                // We must first get the size of the file ourselves and tell the destination how large our file is going to be so they can begin reserve space and recieving the file.
                if (fileCompressionEnabled)
                {
                    // With compression on, the file is first gzipped into a temp file. The size
                    // announced to the server is the compressed size, not the original.
                    tempFileName = Path.GetTempFileName();
                    sourceStream = File.Create(tempFileName);
                    cleanupSource = true;

                    // leaveOpen is true so that closing the GZipStream flushes the gzip trailer
                    // but keeps the temp stream open for sending.
                    GZipStream zipStream = new GZipStream(sourceStream, CompressionMode.Compress, true);

                    Source.CopyTo(zipStream);

                    // Must close before reading Length. Until then the trailer is not written and
                    // the size would be too small.
                    zipStream.Close();
                }

                long fileSize = sourceStream.Length;
                byte[] sendHeader;

                // Sizes of up to 8 decimal digits (at most 99,999,999 bytes) travel as zero-padded
                // ASCII. For example, 1234 is sent as "00001234".
                if (fileSize.ToString().Length <= 8)
                {
                    string fileSizeString = fileSize.ToString().PadLeft(8, '0');

                    //send 0 padded length...reserve space on server side to recieve file.
                    sendHeader = Encoding.ASCII.GetBytes(string.Format("?CRE1{0}\r{1}", RemoteFile, fileSizeString));                
                }
                else
                {
                    // Larger sizes use command I. The 8 '0' placeholders are overwritten with the
                    // size as 8 big-endian bytes. For example, 100,000,000 = 0x05F5E100 becomes 00
                    // 00 00 00 05 F5 E1 00.
                    sendHeader = Encoding.ASCII.GetBytes(string.Format("?CREI{0}\r00000000", RemoteFile));
                    for (int i = 0; i < 8; i++)
                    {
                        // The cast keeps the low 8 bits of each shift, so i = 0 writes the least
                        // significant byte into the last position.
                        var currentByte = (byte) (fileSize >> (i*8));
                        var bytePosition = sendHeader.Length - i - 1;
                        sendHeader[bytePosition] = currentByte;
                    }
                }

                // Fragmented File Handling (used when buffer gets squashed by routers, proxies and intermediary devices.
                byte[] received = new byte[0];
                // Full-size chunks reuse this buffer. The final chunk gets its own exact-size
                // array so no stale bytes are sent.
                byte[] sendChunk = new byte[blockSize];
                byte[] validateReceived = new byte[4];
                long totalBytes = sourceStream.Length;
                // Bytes to send in the next chunk, never more than blockSize. A file of zero
                // length gives 0, so only the header is sent.
                int translated = (fileSize > blockSize) ? blockSize : (int)fileSize;
                bool sendOnce = false;

                lock (SyncRoot)
                {
                    // First Send the SendFile command and the file length header to actually begin the process.. remember the 1st packet is ALWAYS an ASCII encoded command packet.
                    var sourceFileName = Path.GetFileName(Source.Name);
                    // Rewinds the stream because the compression copy left it at the end. fileSize
                    // then counts down the bytes still to send.
                    sourceStream.Seek(0, SeekOrigin.Begin);
                    fileSize = sourceStream.Length;
                
                    do
                    {
                        if (!sendOnce)
                        {
                            // The first pass only writes the header with recovery on: the receive
                            // buffer is empty, so nothing is read back.
                            ReceiveBytes(sendHeader, ref received, true);
                            sendOnce = true;
                        }
                        else
                        {
                            if (fileSize > blockSize)
                            {
                                // Middle chunks are write-only. Their return value is only checked
                                // for -1, a broken link.
                                sourceStream.Read(sendChunk, 0, translated);

                                if (ReceiveBytes(sendChunk, ref received, false, RECEIVE_TIMEOUT) == -1)
                                {
                                    TraceQueue.Trace("Send failed to remote server", TracingLevel.Warning, this);
                                    return false;
                                }
                            }
                            else
                            {
                                // The last chunk waits up to 60 times the normal timeout (300 s),
                                // because the confirmation may come only after the server has
                                // processed the file.
                                var timeout = RECEIVE_TIMEOUT * 60;

                                // send in 1 chunk.
                                sendChunk = new byte[translated];
                                sourceStream.Read(sendChunk, 0, translated);
                                // The last chunk is the only one that reads a reply: 4
                                // confirmation bytes checked after the loop.
                                ReceiveBytes(sendChunk, ref validateReceived, false, timeout);
                            }                                
                        
                            // For example, with blockSize 4096 and 10000 bytes, chunks of 4096 and
                            // 4096 are followed by a final 1808. After it, translated drops to 0
                            // and the loop ends.
                            fileSize -= translated;

                            if (fileSize < translated)
                                translated = (int) fileSize;

                            // Progress reports bytes sent so far and the total, both in compressed
                            // bytes when compression is on.
                            if (progress != null)
                                progress((totalBytes - fileSize), totalBytes, string.Intern(@"Sending ") + sourceFileName);
                        }
                    } while (translated > 0);

                    // Read status byte ensuring the file transfer is complete!
                    if (validateReceived[0] == 0x64 && validateReceived[1] == 0x6F && validateReceived[2] == 0x6E && validateReceived[3] == 0x65)
                        return true;
                    
                    TraceQueue.Trace("Failed to get confirmation of file transfer from remote server.", TracingLevel.Warning, this);
                    return false;
                }
            }
            catch (Exception ex)
            {
                TraceQueue.Trace("QFTClient encountered an error sending file: " + ex.Message, TracingLevel.Warning, this);
                return false;
            }
            finally
            {
                // cleanup the temp file for the compressed file.
                if (cleanupSource)
                    sourceStream.Dispose();

                // The temp file is deleted on every path, including early returns and exceptions.
                if (!string.IsNullOrEmpty(tempFileName) && File.Exists(tempFileName))
                    File.Delete(tempFileName);
            }
        }

        public bool SendFile(string LocalFile, string RemoteFile, bool setModifiedTime)
        {
            return SendFile(LocalFile, RemoteFile, setModifiedTime, null);
        }

        public bool SendFile(string LocalFile, string RemoteFile, bool setModifiedTime, FileProgressDelegate progress)
        {
            // The remote timestamp is set only after a successful send, so a failed upload never
            // looks current to a later sync.
            return SendFile(LocalFile, RemoteFile, progress) && (!setModifiedTime || SetModifiedTime(RemoteFile, File.GetLastWriteTime(LocalFile)));
        }

        /// <summary>
        /// Sends a file to a remote server.
        /// </summary>
        /// <param name="LocalFile">Fully qualified path/filename of source file to send.</param>
        /// <param name="RemoteFile">Remote path/filename to save file on.</param>
        /// <returns>True if succesfully sent.</returns>
        public bool SendFile(string LocalFile, string RemoteFile)
        {
            return SendFile(LocalFile, RemoteFile, (FileProgressDelegate)null);
        }

        public bool SendFile(string LocalFile, string RemoteFile, FileProgressDelegate progress)
        {
            try
            {
                // FileShare.Read lets other readers open the file during the upload but blocks
                // writers.
                using (FileStream Source = new FileStream(LocalFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    return SendFile(Source, RemoteFile,  progress);
            }
            catch (Exception ex)
            {
                TraceQueue.Trace("QFTClient encountered an error sending file: " + ex.Message, TracingLevel.Warning, this);
                return false;
            }
        }

        /// <summary>
        /// Determines if a file exists on the remote server.
        /// </summary>
        /// <param name="RemoteFile">Remote path and filename.</param>
        /// <returns>True if file exists; False if does not exist, or network socket dead.</returns>
        public bool FileExists(string RemoteFile)
        {
            string SendCommand = string.Format("?CRE4{0}\r", RemoteFile);
            byte[] receiveBuffer = new byte[1];

            try
            {
                if (ReceiveBytes(SendCommand, ref receiveBuffer, true, RECEIVE_TIMEOUT) <= 0)
                    return false;

                return receiveBuffer[0] == 1;
            }
            catch (Exception ex)
            {
                TraceQueue.Trace("QFTClient encountered an error checking for file existance: " + ex.Message, TracingLevel.Warning, this);
                return false;
            }
        }

        /// <summary>
        /// Requests the server machine to gracefully close down it's connection to this client instance.
        /// </summary>
        /// <returns>True if successfull</returns>
        protected bool requestServerDisconnect()
        {
            string SendCommand = "?CREF\r";
            byte[] receiveBuffer = new byte[1];

            try
            {
                if (ReceiveBytes(SendCommand, ref receiveBuffer, false, RECEIVE_TIMEOUT) <= 0)
                    return false;

                return receiveBuffer[0] == 1;
            }
            catch (Exception ex)
            {
                TraceQueue.Trace("QFTClient encountered an error requesting a remote server disconnect: " + ex.Message, TracingLevel.Warning, this);
                return false;
            }
        }

        /// <summary>
        /// Checks for the existance of a directory.
        /// </summary>
        public bool DirectoryExists(string remoteDirectory)
        {
            string command = string.Format("?CREB{0}\r", remoteDirectory);
            byte[] receiveBuffer = new byte[1];

            try
            {
                if (ReceiveBytes(command, ref receiveBuffer, true, RECEIVE_TIMEOUT) <= 0)
                    return false;

                return receiveBuffer[0] == 1;
            }
            catch (Exception ex)
            {
                TraceQueue.Trace("QFTClient encountered an error checking for directory existance: " + ex.Message, TracingLevel.Warning, this);
                return false;
            }
        }

        /// <summary>
        /// Retrieves a file from the remote server.
        /// </summary>
        /// <param name="RemoteFile">Remote path/filename where file resides.</param>
        /// <param name="Destination">Destination file stream to write incoming data to.</param>
        public bool ReceiveFile (string RemoteFile, FileStream Destination, FileProgressDelegate progress)
        {
            // Command 2 asks for the raw file bytes, with no length header before them.
            string SendCommand = "?CRE2" + RemoteFile + "\r";
            var receiveBuffer = new byte[blockSize];
            int totalBytes = 0; 

            if (!Connected)
            {
                TraceQueue.Trace("Cannot process QFT Command ReceiveFile, because socket is not currently connected.", TracingLevel.Warning, this);
                return false;
            }

            if (Destination == null || !Destination.CanWrite)
            {
                TraceQueue.Trace("Cannot process QFT Command ReceiveFile, because source supplied is either null or not readable.", TracingLevel.Warning, this);
                return false;
            }

            // Each check is its own round trip before the transfer starts, and each may reconnect.
            if (!FileExists(RemoteFile))
            {
                TraceQueue.Trace("Cannot process QFT Command ReceiveFile, because remote file does not exist.", TracingLevel.Warning, this);
                return false;
            }

            // GetFileSize returns 0 both for an empty file and for an error, so an empty remote
            // file can never be received.
            var total = GetFileSize(RemoteFile);

            if (total == 0)
            {
                TraceQueue.Trace("Cannot process QFT Command ReceiveFile, because remote file size was reported to be 0.", TracingLevel.Warning, this);
                return false;
            }

            var totalRequired = total;
            bool sendOnce;

            lock (SyncRoot)
            {
                try
                {
                    var sourceFileName = Path.GetFileName(Destination.Name);

                    Destination.Seek(0, SeekOrigin.Begin);

                    do
                    {
                        // The command goes only on the first pass, with recovery. Later passes
                        // just keep reading the same byte stream.
                        sendOnce = totalBytes == 0;

                        if (totalRequired > receiveBuffer.Length)
                        {
                            //fill up buffer
                            totalBytes = ReceiveBytes((sendOnce) ? SendCommand : string.Empty, ref receiveBuffer, sendOnce, RECEIVE_TIMEOUT);
                            // A timed-out read returns a short count. Only that many bytes are
                            // written and counted.
                            Destination.Write(receiveBuffer, 0, totalBytes);
                            totalRequired -= totalBytes;
                        }
                        else if (totalRequired <= receiveBuffer.Length)
                        {
                            //ensure that the buffer is big enough to only receive what is left, otherwise we will garble the protocol
                            receiveBuffer = new byte[totalRequired];
                            // totalBytes is still 0 here when the whole file fits in one buffer,
                            // so the command is sent in this branch. In that case no recovery is
                            // attempted.
                            totalBytes = ReceiveBytes((totalBytes == 0) ? SendCommand : string.Empty, ref receiveBuffer, false, RECEIVE_TIMEOUT);
                            Destination.Write(receiveBuffer, 0, totalBytes);
                            totalRequired -= totalBytes;
                        }

                        if (progress != null)
                            progress((total - totalRequired), total, string.Intern(@"Getting ") + sourceFileName);

                    } while (totalBytes > 0 && totalRequired > 0);

                    // A read that timed out or a link that closed before total bytes arrived gives
                    // false.
                    return totalRequired == 0;
                }
                catch (Exception ex)
                {
                    TraceQueue.Trace("QFTClient encountered an error receiving file: " + ex.Message, TracingLevel.Warning, this);
                    Destination.Flush();
                    return false;
                }
            }
        }

        public bool ReceiveFile(string RemoteFile, string LocalFile, bool setModifiedTime)
        {
            return ReceiveFile(RemoteFile, LocalFile, setModifiedTime, null);
        }

        /// <summary>
        /// Retrieves a file from the remote server.
        /// </summary>
        /// <param name="RemoteFile">Remote path/filename where file resides.</param>
        /// <param name="LocalFile">Path/filename to write file locally.</param>
        /// <returns>True if file successfully received.</returns>
        public bool ReceiveFile(string RemoteFile, string LocalFile, bool SetModifiedTime, FileProgressDelegate progress)
        {
            if (ReceiveFile(RemoteFile, LocalFile, progress))
		    {
			    if (SetModifiedTime)
			    {
				    try
				    {
					    // The local write time is copied from the server's modified time. If that
					    // lookup fails, MinValue is passed and the setter throws, so the call
					    // returns false.
					    System.IO.File.SetLastWriteTime(LocalFile, GetModifiedTime(RemoteFile));
					    return true;
				    }
				    catch(Exception ex)
				    {
                        TraceQueue.Trace("Exception setting local modified time: " + ex.Message, TracingLevel.Information, this);
					    return false;
				    }
			    }
			    else
				    return true;
		    }
		    else
			    return false;
        }

        /// <summary>
        /// Retrieves a file from the remote server.
        /// </summary>
        /// <param name="RemoteFile">Remote path/filename where file resides.</param>
        /// <param name="LocalFile">Path/filename to write file locally.</param>
        /// <returns>True if file successfully received.</returns>
        public bool ReceiveFile(string RemoteFile, string LocalFile)
        {
            return ReceiveFile(RemoteFile, LocalFile, (FileProgressDelegate)null);
        }

        public bool ReceiveFile(string RemoteFile, string LocalFile, FileProgressDelegate progress)
        {
            try
            {
                // Creates the local folder tree first. A path without a directory part throws and
                // returns false.
                Directory.CreateDirectory(Path.GetDirectoryName(LocalFile));

                // Any existing file is removed first, so a failed download leaves no file rather
                // than old contents.
                if (File.Exists(LocalFile))
                    File.Delete(LocalFile);

                // Despite its name, error holds true on success.
                bool error;
                using (FileStream Destination = new FileStream(LocalFile, FileMode.Create, FileAccess.Write, FileShare.None))
                    error = ReceiveFile(RemoteFile, Destination, progress);
                
                // A failed transfer deletes the partial file. The stream is already closed by the
                // using block, so the delete can succeed.
                if (!error && File.Exists(LocalFile))
                    File.Delete(LocalFile);

                return error;
            }
            catch (Exception ex)
            {
                TraceQueue.Trace("QFTClient encountered an error receiving file: " + ex.Message, TracingLevel.Warning, this);
                return false;
            }
        }

        /// <summary>
        /// Retrieves the size of a file on the remote server, if a file of the specified remote path and filename exist.
        /// </summary>
        /// <param name="RemoteFile">Remote path and filename</param>
        /// <returns>Size of file in bytes, or 0 if an the file does not exist or another error occured.</returns>
        public long GetFileSize(string RemoteFile)
        {
            // Locks SyncRoot itself because ReceiveFile calls this method outside its own lock.
            lock (SyncRoot)
            {
                string SendCommand = string.Format("?CRE0{0}\r", RemoteFile);
                // The reply is 8 bytes holding the size little-endian. For example, 00 10 00 00 00
                // 00 00 00 gives 4096.
                byte[] receiveBuffer = new byte[8];

                try
                {
                    if (ReceiveBytes(SendCommand, ref receiveBuffer, true, RECEIVE_TIMEOUT) <= 0)
                        return 0;

                    long total = 0;
                    for (int i = 0; i < 8; i++)
                        total |= ((long)receiveBuffer[i]) << (i * 8);

                    return total;
                }
                catch (Exception ex)
                {
                    TraceQueue.Trace("QFTClient encountered an error checking for file existance: " + ex.Message, TracingLevel.Warning, this);
                    return 0;
                }
            }
        }

        #endregion

        #region Exposed File Replication Functions

        /// <summary>
        /// Replicate data and directory locations securely to one or more remote terminals.
        /// </summary>
        /// <param name="localFolder">Source folder on local machine (fully qualified).</param>
        /// <param name="remoteFolder">Remote machine directory relative path.</param>
        /// <param name="direction">Direction in which data is replicated.</param>
        /// <returns>True if sucessfull.</returns>
        public bool SyncFolder(string localFolder, string remoteFolder, ReplicationDirection direction)
        {
            return SyncFolder(localFolder, remoteFolder, direction, null);
        }

        /// <summary>
        /// Replicate data and directory locations securely to one or more remote terminals.
        /// </summary>
        /// <param name="localFolder">Source folder on local machine (fully qualified).</param>
        /// <param name="remoteFolder">Remote machine directory relative path.</param>
        /// <param name="direction">Direction in which data is replicated.</param>
        /// <returns>True if sucessfull.</returns>
        public bool SyncFolder(string localFolder, string remoteFolder, ReplicationDirection direction, FileProgressDelegate progress)
        {
            // The local root is created up front so both directions can list it.
            if (!Directory.Exists(localFolder))
                Directory.CreateDirectory(localFolder);

            // Both sides are listed before any transfer, so files created during this pass are not
            // seen until the next call.
            string[] remoteDirectories = GetDirectories(remoteFolder);
            string[] localDirectories = Directory.GetDirectories(localFolder);
            string[] remoteFiles = GetFiles(remoteFolder);
            string[] localFiles = Directory.GetFiles(localFolder);

            GetRemoteTimeOffset();


            // Upload: subfolders are handled first by recursion, then this folder's files.
            if (direction == ReplicationDirection.ClientToServer || direction == ReplicationDirection.Both)
	        {
                // recursivly send client directories first
                if (localDirectories != null && localDirectories.Length > 0)
                {
                    foreach (var dir in localDirectories)
                    {
                        // The remote subfolder is the local path with the local root removed,
                        // added to remoteFolder. For example, C:\a\b under C:\a with remote "x"
                        // gives "x\b".
                        var remoteDir = remoteFolder + dir.Replace(localFolder, string.Empty);

                        if (!DirectoryExists(remoteDir))
                            CreateDirectory(remoteDir);

                        // A failing subfolder stops the whole sync at once. A failing file only
                        // logs and continues.
                        if (!SyncFolder(dir, remoteDir, direction, progress))
                            return false;
                    }
                }

                if (localFiles != null && localFiles.Length > 0)
                {
                    foreach(string s in localFiles)
                    {
					    // This check is case-sensitive, so "Thumbs.db" is not skipped.
					    if(s.IndexOf("thumbs.db") < 0)
					    {
						    bool upload = false;
						    string remote = remoteFolder + "\\" + Path.GetFileName(s);

						    if (!FileExists(remote))
						    {
							    TraceQueue.Trace("Upload Info: " + Path.GetFileName(s) + " did not exist on remote server.", TracingLevel.Information, this);
							    upload = true;
						    }
						    else
						    {
							    DateTime remoteTime = GetModifiedTime(remote);
							    DateTime localTime = new System.IO.FileInfo(s).LastWriteTime;

							    // A file is uploaded only when the remote copy is older. If the
							    // time lookup fails it returns MinValue, which also triggers an
							    // upload.
							    if (remoteTime < localTime)
							    {
								    TraceQueue.Trace("Upload Info: " + Path.GetFileName(s) + " time offet is " + localTime.Subtract(remoteTime).ToString(), TracingLevel.Information, this);
								    upload = true;
							    }
						    }

						    // With setModifiedTime true, the remote time is set to the local one
						    // after the upload, so the same file is skipped on the next pass.
						    if (upload && !SendFile(s, remote, true, progress))
						    {
                                TraceQueue.Trace("Sync failed on " + s + ".  Continuing...", TracingLevel.Warning, this);
						    }
					    }
				    }

                }
	        }
	
	        // Download: runs after the upload when direction is Both, so files just sent already
	        // match by time.
	        if (direction == ReplicationDirection.ServerToClient || direction == ReplicationDirection.Both)
	        {
                // recursivly get remote directories first
                if (remoteDirectories != null && remoteDirectories.Length > 0)
                {
                    foreach (string s in remoteDirectories)
                    {
                        // Remote names are combined with the local folder. A rooted name or one
                        // containing ".." could point elsewhere, which the next check rejects.
                        var fullPath = Path.Combine(localFolder, s);

                        if (!IsWithinFolder(localFolder, fullPath))
                        {
                            TraceQueue.Trace("Skipping remote directory " + s + " because it resolves outside of " + localFolder + ".", TracingLevel.Warning, this);
                            continue;
                        }

                        if (!Directory.Exists(fullPath))
                            Directory.CreateDirectory(fullPath);

                        // The server lists bare folder names, so the name is added to remoteFolder
                        // as it is.
                        var newRemote = Path.Combine(remoteFolder,s);

                        if (!SyncFolder(fullPath, newRemote, direction, progress))
                            return false;
                    }
                }

                if (remoteFiles != null && remoteFiles.Length > 0)
                {
                    foreach (string s in remoteFiles)
                    {
					    if(s.IndexOf("thumbs.db") < 0)
					    {
						    bool download = false;
						    // Only the file name part is kept, so any path parts in the remote
						    // entry are dropped on both sides.
						    string local = localFolder + "\\" + Path.GetFileName(s);
						    string remote = remoteFolder + "\\" + Path.GetFileName(s);

						    // Entries that resolve outside localFolder are skipped and never
						    // written.
						    if (!IsWithinFolder(localFolder, local))
						    {
							    TraceQueue.Trace("Skipping remote file " + s + " because it resolves outside of " + localFolder + ".", TracingLevel.Warning, this);
							    continue;
						    }

						    if (!File.Exists(local))
						    {
							    TraceQueue.Trace("Download Info: " + Path.GetFileName(local) + " did not exist on local machine.", TracingLevel.Information, this);
							    download = true;
						    }
						    else
						    {
							    DateTime remoteTime = GetModifiedTime(remote);
							    DateTime localTime = new System.IO.FileInfo(local).LastWriteTime;

							    // Download only when the server copy is newer. A failed remote
							    // time lookup gives MinValue, so the file is then not downloaded.
							    if (remoteTime > localTime)
							    {
								    TraceQueue.Trace("Download Info: " + Path.GetFileName(local) + " time offet is " + localTime.Subtract(remoteTime).ToString(), TracingLevel.Information, this);
								    download = true;
							    }
						    }

						    // With SetModifiedTime true, the local time is set to the server's
						    // after the download, so the next comparison is equal.
						    if (download && !ReceiveFile(remote, local, true, progress))
						    {
                                TraceQueue.Trace("Failed to receive file " + local + ".  Continuing...", TracingLevel.Warning, this);
						    }
					    }
				    }
	            }
	        }
	
	        // Returns true even when single files failed. Those are only traced.
	        return true;
        }

        /// <summary>
        /// True only for paths strictly inside baseFolder. The separator added to the root stops
        /// "C:\data2" from matching "C:\data", and the root itself does not match.
        /// </summary>
        private static bool IsWithinFolder(string baseFolder, string path)
        {
            // The root is normalised with GetFullPath, any trailing separators are trimmed, and
            // exactly one is added, so "C:\a\" and "C:\a" compare the same.
            string root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            // Matching ignores case, as Windows paths do.
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Enumerators

        /// <summary>
        /// Specifies the direction of data to be synced bewteen 2 machines.
        /// </summary>
        public enum Direction { 
            /// <summary>
            /// Transfers data to the remote server from the local machine.
            /// </summary>
            ClientToServer,

            /// <summary>
            /// Transfers data to the local machine from the remote server.
            /// </summary>
            ServerToClient
        }
        #endregion
    }
}
