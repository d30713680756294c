/*
 * Serves firmware files through a minimal HTTP/1.1 responder on a raw TCP socket. Init picks the
 * local address and port and binds. Run then polls the listener until the shutdown flag is set,
 * handing each accepted socket to a thread-pool worker in Process. Process reads the request with
 * ReadRequest, which takes the file name from the GET line, and ProcessRequest builds the whole
 * response in memory: a list of .bin files when no name is given, the file bytes when it lies in
 * the repository folder, or a 404 or 500 page. GetBestServerAddress asks the Windows IP helper
 * which interface routes to a target and returns one of its addresses.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;

using log4net;

namespace Fenvevo.Device.Controllers.FirmwareController.HttpServer
{
    class HttpServer
    {
        /// <summary>
        /// Number of successive ports tried per address in Init: with Port 800, binds are attempted
        /// on 800 through 899.
        /// </summary>
        private const int maxPortsCount = 100;
        private readonly HttpServerBindingParams parameters;
        /// <summary>
        /// Created by Init and null until then; Ping, GetServerUrl and the close at the end of Run
        /// all allow for null.
        /// </summary>
        private Socket listener;
        /// <summary>
        /// Set by Shutdown and by a failed Init. Run checks it once per poll, so stopping takes up
        /// to one ListenerTimeout.
        /// </summary>
        private bool shutdown;
        private static readonly ILog log = LogManager.GetLogger("fenvevo.log." + typeof(HttpServer).ToString());
        

        /// <summary>
        /// Pack = 1 keeps the native layout byte-exact when marshalled for GetBestInterfaceEx;
        /// sa_data must hold exactly 16 address bytes, and the scope id follows them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SOCKADDRIPV6
        {
            public Int64 sa_family;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] sa_data;
            public UInt32 sa_scope_id;
        };
        /// <summary>
        /// Fills BestIfIndex with the index of the interface the routing table uses to reach an
        /// IPv4 destination; returns 0 on success.
        /// </summary>
        [DllImport("iphlpapi.dll", SetLastError = true)]
        private static extern int GetBestInterface(uint DestAddr, out int BestIfIndex);
        /// <summary>
        /// Variant taking a pointer to a native socket address, used here for IPv6; also returns 0
        /// on success.
        /// </summary>
        [DllImport("iphlpapi.dll", SetLastError = true)]
        private static extern int GetBestInterfaceEx(IntPtr pDestAddr, out int BestIfIndex);

        public HttpServer(HttpServerBindingParams parameters)
        {
            if(parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            this.parameters = parameters;
        }

        public void Shutdown()
        {
            shutdown = true;
        }

        /// <summary>
        /// Reports whether the listener is bound; Init binds and listens in one step.
        /// </summary>
        public bool Ping()
        {
            if (listener == null)
            { 
                return false;
            }

            return listener.IsBound;
        }

        public string GetServerUrl()
        {
            if (listener == null)
            {
                return null;
            }
            string ip = ((IPEndPoint)listener.LocalEndPoint).Address.ToString();
            // An IPv6 link-local address prints with its scope, for example fe80::1%12. Everything
            // from the last % is dropped, so with port 800 the result is fe80::1:800.
            if(ip.Contains("%"))
            {
                ip = ip.Substring(0, ip.LastIndexOf("%"));
            }
            ip = ip + ":" + ((IPEndPoint)listener.LocalEndPoint).Port.ToString();
            return ip;
        }

        public string GetRepositoryPath()
        {
            // Falls back to a firmwares folder under the machine-wide application data folder when
            // no path is configured. Listing and serving both go through here, so they always use
            // the same folder.
            return parameters.RepositoryPath != null ? parameters.RepositoryPath : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GARVEZO\\firmwares");
        }

        public void Init(IPAddress target)
        {
            try
            {
                // The socket's address family is fixed here. It comes from the target, is IPv4
                // when there is no target, or comes from a configured literal address. That
                // literal must parse as an IP address, or the outer catch shuts the server down.
                AddressFamily family = target != null ? target.AddressFamily : AddressFamily.InterNetwork;

                if (!parameters.Address.Equals("localhost"))
                {
                    family = IPAddress.Parse(parameters.Address).AddressFamily;
                }
                listener = new Socket(family, SocketType.Stream, ProtocolType.Tcp);
                // localhost means choose an outward-facing local address automatically, not bind
                // to loopback.
                if (parameters.Address.Equals("localhost"))
                {
                    IPAddress addr = null;
                    // A null target throws here and the outer catch marks the server shut down. A
                    // loopback target skips the route lookup and falls through to the host's own
                    // addresses.
                    if (!target.Equals(IPAddress.Loopback))
                    {
                        try
                        {
                            Log("Requesting best server address for " + target);
                            addr = GetBestServerAddress(target);
                            Log("Best server address for " + target + " is " + addr);
                        }
                        catch (Exception)
                        {
                            // A failed lookup is treated like no answer, so the DNS fallback below
                            // still runs.
                            addr = null;
                        }
                    }
                    if (addr != null)
                    {
                        // If the routed address is itself loopback, nothing is bound, and the
                        // IsBound check below shuts the server down.
                        if (!addr.ToString().Equals("::1") && !addr.ToString().Equals("127.0.0.1"))
                        {
                            int port = parameters.Port;
                            int num = 0;
                            // num runs from 0 to 99, so the address gets maxPortsCount tries on
                            // successive ports until one binds.
                            while (num++ < maxPortsCount)
                            {
                                IPEndPoint bindPoint = new IPEndPoint(addr, port++);

                                if (BindSocket(bindPoint))
                                {
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Fallback: the host's own DNS addresses in the order returned, skipping
                        // loopback. Addresses of a different family from the socket fail to bind
                        // and are passed over.
                        IPAddress[] availableAddresses = Dns.GetHostAddresses(Dns.GetHostName());

                        if (availableAddresses != null)
                        {
                            foreach (IPAddress ipaddr in availableAddresses)
                            {
                                if (ipaddr != null && !ipaddr.ToString().Equals("::1") && !ipaddr.ToString().Equals("127.0.0.1"))
                                {
                                    bool bound = false;
                                    int port = parameters.Port;
                                    int num = 0;

                                    while (num++ < maxPortsCount)
                                    {
                                        IPEndPoint bindPoint = new IPEndPoint(ipaddr, port++);

                                        bound = BindSocket(bindPoint);

                                        if (bound)
                                        {
                                            break;
                                        }
                                    }

                                    // Stops at the first address that bound, so later addresses
                                    // are not tried.
                                    if (bound)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Covers every localhost path that ends unbound: no usable address, only
                    // loopback, or all 100 ports taken on each address.
                    if (!listener.IsBound)
                    {
                        Log("Cannot bound to any available IP Address of local machine.");
                        shutdown = true;
                    }
                }
                else
                {
                    IPEndPoint bindPoint = new IPEndPoint(IPAddress.Parse(parameters.Address), parameters.Port);
                    // A failed bind shuts the server down, as in the "localhost" branch.
                    shutdown = !BindSocket(bindPoint);
                    
                }
            }
            catch (Exception exc)
            {
                Log("Failed. Configuration is unspecified of wrong. " + exc.Message);
                shutdown = true;
            }
        }

        /// <summary>
        /// Returns null for a null destination, for families other than IPv4 and IPv6, when no
        /// interface matches, and on any exception.
        /// </summary>
        public static IPAddress GetBestServerAddress(IPAddress destination)
        {
            int ifindex;
            int retval;

            IPAddress retAddress = null;

            try
            {
                if (destination == null)
                {
                    return null;
                }
                ifindex = 0;
                retval = -1;

                switch (destination.AddressFamily)
                {
                    case AddressFamily.InterNetwork:
                        // BitConverter reads the four address bytes as one integer without
                        // reordering them.
                        retval = GetBestInterface(BitConverter.ToUInt32(destination.GetAddressBytes(), 0), out ifindex);
                        break;

                    case AddressFamily.InterNetworkV6:
                        SOCKADDRIPV6 sock6;
                        sock6 = new SOCKADDRIPV6();

                        sock6.sa_family = 23; /*AF_INET6*/
                        sock6.sa_data = destination.GetAddressBytes();
                        sock6.sa_scope_id = (uint)destination.ScopeId;

                        // The struct is copied to unmanaged memory because the API takes a
                        // pointer, and that block is freed right after the call.
                        IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SOCKADDRIPV6)));
                        Marshal.StructureToPtr(sock6, ptr, true);

                        retval = GetBestInterfaceEx(ptr, out ifindex);

                        Marshal.FreeHGlobal(ptr);

                        // If the route lookup fails, this returns the first address on a
                        // non-loopback, non-tunnel IPv6 interface whose scope id equals the
                        // destination's. For a global destination with scope 0, that is the first
                        // such address with scope 0.
                        if (retval != 0)
                        {
                            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                            foreach (NetworkInterface networkInterface in networkInterfaces)
                            {
                                if (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                                    networkInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                                    networkInterface.Supports(NetworkInterfaceComponent.IPv6))
                                {
                                    IPInterfaceProperties properties = networkInterface.GetIPProperties();
                                    if (properties.GetIPv6Properties() != null)
                                    {
                                        foreach (UnicastIPAddressInformation ip in properties.UnicastAddresses)
                                        {
                                            // IPAddress.ScopeId throws for the IPv4 entries listed
                                            // in UnicastAddresses; this catch passes over them.
                                            try
                                            {
                                                if (ip.Address.ScopeId.Equals(destination.ScopeId))
                                                {
                                                    retAddress = ip.Address;
                                                    return retAddress;
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;

                    default:
                        break;
                }
                // After a successful lookup, the non-loopback, non-tunnel interface whose index
                // equals ifindex supplies its first unicast address of the destination's family.
                if (retval == 0)
                {
                    NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                    foreach (NetworkInterface networkInterface in networkInterfaces)
                    {
                        if (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                            networkInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                        {
                            IPInterfaceProperties properties = networkInterface.GetIPProperties();

                            if (destination.AddressFamily == AddressFamily.InterNetwork)
                            {
                                IPv4InterfaceProperties ipv4interface = properties.GetIPv4Properties();
                            
                                if (ipv4interface != null && ipv4interface.Index.Equals(ifindex))
                                {
                                    foreach (UnicastIPAddressInformation ip in properties.UnicastAddresses)
                                    {
                                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                                        {
                                            retAddress = ip.Address;
                                            return retAddress;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                IPv6InterfaceProperties ipv6interface = properties.GetIPv6Properties();

                                if (ipv6interface != null && ipv6interface.Index.Equals(ifindex))
                                {
                                    foreach (UnicastIPAddressInformation ip in properties.UnicastAddresses)
                                    {
                                        if (ip.Address.AddressFamily == AddressFamily.InterNetworkV6)
                                        {
                                            retAddress = ip.Address;
                                            return retAddress;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                retAddress = null;
            }

            return retAddress;
        }

        /// <summary>
        /// Binds, then listens with MaxLengthOfQueue as the backlog. An exception from either step
        /// gives false, which lets Init move on to the next port or address.
        /// </summary>
        private bool BindSocket(EndPoint bindPoint)
        {
            bool bound = false;
			try
			{
				listener.Bind(bindPoint);
				listener.Listen(parameters.MaxLengthOfQueue);
				bound = true;
			}
			catch (Exception)
			{
			}
            return bound;
        }

        public void Run()
        {
            while (!shutdown)
            {
                // Poll takes microseconds, so the default ListenerTimeout of 1000000 waits up to
                // one second before shutdown is checked again.
                if (listener.Poll(parameters.ListenerTimeout, SelectMode.SelectRead) == true)
                {
                    Socket clientSock = listener.Accept();
                    // Each client is handled on a pool thread, so several downloads can run at
                    // once while this loop returns to polling.
                    ThreadPool.QueueUserWorkItem(Process, clientSock);
                }
            }
            // Frees the port; listener is null only when Init failed before creating it.
            listener?.Close();
        }

        private void Process(object socket)
        {
            Socket s = (Socket)socket;
            try
            {
                string header;
                string msgIn;
                // msgIn receives the whole request text, headers included; ProcessRequest uses it
                // only in its error log.
                string firmware = ReadRequest(s, out header, out msgIn);

                if(firmware.Equals(string.Empty))
                {
                    Log("Requested firmware file name is empty.");
                }
                else
                {
                    Log("Requested firmware: " + firmware);
                }

                Thread.Sleep(100);
                
                byte[] msgOut = ProcessRequest(firmware, msgIn);

                Log("Response " + msgOut.Length + " bytes.");

                Thread.Sleep(100);
                // The entire response, header and file, is sent from one buffer in a single Send
                // call.
                s.Send(msgOut);
                Thread.Sleep(100);

                Log("Response was sent successfully.");
            }
            catch (Exception e)
            {
                Log(string.Format("Error while communicating with " + s.RemoteEndPoint + " " + e.Message + e.StackTrace));
            }
            finally
            {
                Thread.Sleep(100);
                // The client socket is closed whether or not the response was sent.
                s.Close();
                Thread.Sleep(100);
                Log("");
            }
        }

        private byte[] ProcessRequest(string firmware, string msgIn)
        {
            byte[] result;
            // Built before the try so the catch can log what was requested.
            string requestInfo = string.Format("Request {0} bytes: '{1}'", msgIn.Length, msgIn);
            try
            {
                // An empty name, as from GET / HTTP/1.1, returns an HTML list of the .bin files
                // instead of a file.
                if (firmware.Equals(string.Empty))
                {
                    string message = "Requested firmware file name is empty. <br>Please specify firmware file name, for example: http://host/firmware_file.bin<br><br>";
                    FileInfo[] firmwares = GetAvailableFirmwares();
                    // null means the repository folder does not exist; an existing empty folder
                    // gives Available 0 firmware(s).
                    if (firmwares != null)
                    {
                        message = message + "Available " + firmwares.Length +" firmware(s):<br>";
                        foreach (FileInfo f in firmwares)
                        {
                            message += f.Name + "<br>";
                        }
                    }
                    else
                    {
                        message += "No firmwares available.";
                    }

                    // Content-Length counts the message and the two CRLFs sent after it.
                    result = System.Text.Encoding.ASCII.GetBytes(string.Format("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: {0}\r\n\r\n{1}\r\n\r\n",
                        message.Length + 4, message));
                }
                else
                {
                    // Both paths are resolved to full form. A name containing .. that leads
                    // outside the repository folder fails the prefix test and gets the 404 reply;
                    // the comparison ignores case.
                    string repositoryFolder = Path.GetFullPath(GetRepositoryPath() + "\\");
                    FileInfo fi = new FileInfo(GetRepositoryPath() + "\\" + firmware);
                    if (fi.FullName.StartsWith(repositoryFolder, StringComparison.OrdinalIgnoreCase) && fi.Exists)
                    {
                        using FileStream fs = fi.OpenRead();
                        
                        // The whole file is held in memory and then copied into result. For a
                        // 1048576-byte file the header says Content-Length: 1048576, and result is
                        // that many bytes plus the header length.
                        byte[] fileContent = new byte[fs.Length];
                        fs.Read(fileContent, 0, fileContent.Length);

                        byte[] responseHeader = System.Text.Encoding.ASCII.GetBytes(string.Format("HTTP/1.1 200 OK\r\nContent-Transfer-Encoding: base64\r\nConnection: close\r\nAccept-Ranges: bytes\r\nContent-Type: application/octet-stream\r\nContent-Length: {0}\r\n\r\n",
                            fileContent.Length));

                        result = new byte[responseHeader.Length + fileContent.Length];
                        responseHeader.CopyTo(result, 0);

                        Log(string.Format("Requested file length is {0}.", fileContent.Length));

                        fileContent.CopyTo(result, responseHeader.Length);
                        
                    }
                    else
                    {
                        string message = string.Format("Firmware update file '{0}' not found.", firmware);
                        Log(message);
                        result = System.Text.Encoding.ASCII.GetBytes(string.Format("HTTP/1.1 404 ERROR\r\nContent-Type: text/html\r\nContent-Length: {0}\r\n\r\n{1}\r\n\r\n",
                        message.Length + 4, message));
                    }
                }
            }
            catch (Exception e)
            {
                Log(string.Format("Error while processing request " + requestInfo + ". " + e.Message));
                // A 500 reply carries no Content-Length; its body is the exception message.
                result = System.Text.Encoding.ASCII.GetBytes(string.Format("HTTP/1.1 500 ERROR\r\nContent-Type: text/html\r\n\r\n{0}\r\n\r\n",
                        e.Message));
            }

            return result;
        }

        /// <summary>
        /// Returns the file name from the request line and passes back the header and the whole raw
        /// message through the out parameters.
        /// </summary>
        private string ReadRequest(Socket s, out string header, out string content)
        {
            byte[] buffer = new byte[4096];

            string message;
            string ContentLengthHeader = "\r\nContent-Length:";

            // Bytes are decoded as ASCII, so any non-ASCII byte becomes '?'. The file name is
            // taken as sent, without URL decoding.
            int read = s.Receive(buffer);
            message = System.Text.Encoding.ASCII.GetString(buffer, 0, read);
            Log("Message is [" + message + "]");

            int headerEnd = message.IndexOf("\r\n\r\n");
            int count = 0;

            // Reads more until the blank line that ends the headers appears. After the tenth extra
            // read (count 0 to 9), a terminator is appended so parsing can continue with what has
            // arrived.
            while (headerEnd < 0)
            {
                Log("Header end not found. Reading one more time...");

                int readAgain = s.Receive(buffer);

                message = message + System.Text.Encoding.ASCII.GetString(buffer, 0, readAgain);
                headerEnd = message.IndexOf("\r\n\r\n");
                Log("Message is [" + message + "]");
                if (count++ > 8)
                {
                    message = message + "\r\n\r\n";
                    headerEnd = message.IndexOf("\r\n\r\n");
                    break;
                }
            }

            header = message.Substring(0, headerEnd);
            // read then counts the body bytes received together with the headers.
            read = message.Length - (headerEnd + 4);
            
            
            int contentLengthIndex = message.IndexOf(ContentLengthHeader); //get content length value
            int start = contentLengthIndex + ContentLengthHeader.Length;

            if (contentLengthIndex != -1)
            {
                // The slice runs from after the colon up to and including the CR, for example '
                // 12\r'. int.Parse allows surrounding white space and yields 12.
                int contentLength = int.Parse(message.Substring(start, message.IndexOf("\r\n", start) - start + 1));
                
                bool receivedEmpty = false;

                // Keeps reading until the declared body length has arrived or a receive returns 0,
                // which means the peer closed the connection.
                while (contentLength > read && !receivedEmpty)
                {
                    int received = s.Receive(buffer);

                    if (received == 0)
                    {
                        receivedEmpty = true;
                    }
                    
                    read = read + received;
                    message = message + System.Text.Encoding.ASCII.GetString(buffer, 0, received);
                }
            }
            
            content = message;


            // With GET at the start, the name begins after 'GET /' and ends one character before
            // HTTP. For 'GET /fw.bin HTTP/1.1', getIdx is 0 and httpIdx is 12, giving Substring(5,
            // 6) = fw.bin. 'GET / HTTP/1.1' gives an empty name.
            int getIdx = message.IndexOf("GET");
            int httpIdx = message.IndexOf("HTTP");

            return message.Substring(getIdx + 5, message.Length - (message.Length - httpIdx + 6));
        }
        private void Log(string message)
        {
        
            log.Info(message);
        }

        /// <summary>
        /// Lists only *.bin files in the top level of the repository folder; returns null when that
        /// folder is missing.
        /// </summary>
        private FileInfo[] GetAvailableFirmwares()
        {
            FileInfo[] fis = null;

            DirectoryInfo di = new DirectoryInfo(GetRepositoryPath());
            if (di.Exists)
            {
                fis = di.GetFiles("*.bin");
            }

            return fis;
        }
    }
}
