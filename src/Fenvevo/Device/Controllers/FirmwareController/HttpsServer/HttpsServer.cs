/*
 * Serves firmware images to one device over a single TCP port that takes both HTTPS and plain
 * HTTP. Run accepts a client and at once re-arms the accept for the next one. It then peeks at the
 * first bytes through NetworkCacheStream to decide whether to wrap the connection in an SslStream,
 * and answers only the client whose address matches the current upgrade target. ProcessIncRequest
 * and ReadLine parse the request, and GetContent looks up the file. ProcessOutResponse or
 * ProcessErrorResponse builds the whole response in memory before it is copied to the client.
 * GetBestServerAddress separately picks the local address that faces a given destination.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using Fenvevo.Core.Security.Protection;
using Fenvevo.Device.Controllers.FirmwareController.Upgraders;
using log4net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Security.Authentication;
using System.Runtime.InteropServices;

namespace Fenvevo.Device.Controllers.FirmwareController.HttpsServer
{
    class HttpsServer
    {
        private const int maxPortsCount = 100;
        private readonly HttpsServerBindingParams parameters;
        /// <summary>
        /// Set by Shutdown and checked at the start of Run; once true, Run returns before finishing
        /// the accept and no longer re-arms it.
        /// </summary>
        public bool shutdown = false;

        private static readonly ILog log = LogManager.GetLogger("fenvevo.log." + typeof(HttpsServer).ToString());

        /// <summary>
        /// Becomes true after a file response has been composed for the target client;
        /// HttpsServerAgent reports it as its own IsDownloaded.
        /// </summary>
        public bool IsDownloaded = false;
        /// <summary>
        /// Read on every request, so a change of target in TelbeliaFirmwareUpgrader applies to the
        /// next client without restarting the server.
        /// </summary>
        public static UpgradeTarget currentTarget => TelbeliaFirmwareUpgrader.currentTarget;


        /// <summary>
        /// Pairs of file name and content searched by GetContent; names are matched exactly and
        /// case-sensitively, and the first match wins when a name repeats.
        /// </summary>
        private List<KeyValuePair<string, byte[]>> _localDecryptedFiles = null;
        public List<KeyValuePair<string, byte[]>> localDecryptedFiles
        {
            get { return _localDecryptedFiles; }
            set { _localDecryptedFiles = value; }
        }



        /// <summary>
        /// Chunk size for each socket read in ReadLine and in the request body loop.
        /// </summary>
        private const int BufferSize = 4096;
        /// <summary>
        /// A TLS record header is 5 bytes; a handshake record starts with content type 22, and the
        /// byte right after the header is the handshake message type, 1 for ClientHello.
        /// IsTlsClientHello compares against these.
        /// </summary>
        private const int TlsHeaderSize = 5;
        private const int TlsHandshakeType = 22;
        private const int TlsClientHelloType = 1;

        private const string NewLine = "\r\n";

        /// <summary>
        /// Ends a header block; ProcessErrorResponse also appends it to every error message body.
        /// </summary>
        private const string HeaderEndKeyword = NewLine + NewLine;
        private const string ContentLengthKeyword = NewLine + "Content-Length:";

        /// <summary>
        /// Presented by SslStream.AuthenticateAsServer on each HTTPS connection; it is set only
        /// through the constructor.
        /// </summary>
        public System.Security.Cryptography.X509Certificates.X509Certificate _cert = null;
        public System.Security.Cryptography.X509Certificates.X509Certificate Certificate
        {
            get { return _cert; }
        }
        /// <summary>
        /// Path prefix, after a leading slash, that every requested URL must start with; when
        /// empty, any URL starting with '/' passes the check in Run.
        /// </summary>
        private string _rootUrl = "";

        [DllImport("iphlpapi.dll", SetLastError = true)]
        static extern int GetBestInterface(uint DestAddr, out int BestIfIndex);

        [DllImport("iphlpapi.dll", SetLastError = true)]
        static extern int GetBestInterfaceEx(IntPtr pDestAddr, out int BestIfIndex);

        /// <summary>
        /// Laid out as the IPv6 socket address handed to GetBestInterfaceEx: a 64-bit leading field
        /// set to the family value, then the 16 address bytes and the scope id.
        /// </summary>
        public struct SOCKADDRIPV6
        {
            public Int64 sa_family;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] sa_data;

            public UInt32 sa_scope_id;
        }


        /// <summary>
        /// Throws ArgumentNullException for null parameters; rootUrl, cert and decryptedFiles are
        /// stored as given, and Run relies on them when serving.
        /// </summary>
        public HttpsServer(HttpsServerBindingParams parameters, string rootUrl, System.Security.Cryptography.X509Certificates.X509Certificate cert, List<KeyValuePair<string, byte[]>> decryptedFiles)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            this.parameters = parameters;

            _rootUrl = rootUrl;
            _cert = cert;
            this.localDecryptedFiles = decryptedFiles;

        }

        public void Shutdown()
        {
            shutdown = true;
        }

        /// <summary>
        /// Reports only whether the static listener shared through HttpsServerAgent exists, not
        /// whether this instance is serving.
        /// </summary>
        public Boolean Ping()
        {
            if (HttpsServerAgent._listener != null) return true;
            return false;
        }

        public String GetServerUrl()
        {
            return HttpsServerAgent._listener.LocalEndpoint.ToString();
        }

        public void Init(IPAddress target)
        {
        }

        /// <summary>
        /// Finds the local address of the interface the operating system would use to reach
        /// destination. Returns null for a null destination, when no adapter matches, or when any
        /// step throws.
        /// </summary>
        public static IPAddress GetBestServerAddress(IPAddress destination)
        {
            int interfaceIndex;
            int result;
            IPAddress ipResult;
            try
            {
                if (destination == null) return null;

                interfaceIndex = 0;
                result = -1;
                switch (destination.AddressFamily)
                {
                    case AddressFamily.InterNetwork:
                        // BitConverter reads the four address bytes in machine order, so the uint
                        // holds them in memory exactly as they appear on the wire, which is the
                        // form GetBestInterface takes.
                        result = GetBestInterface(BitConverter.ToUInt32(destination.GetAddressBytes(), 0), out interfaceIndex);
                        break;
                    case AddressFamily.InterNetworkV6:
                        SOCKADDRIPV6 sock6;
                        sock6 = new SOCKADDRIPV6();
                        sock6.sa_family = 23; /*AF_INET6=23*/
                        sock6.sa_data = destination.GetAddressBytes();
                        sock6.sa_scope_id = (uint)destination.ScopeId;
                        // The struct is copied into unmanaged memory because GetBestInterfaceEx
                        // takes a pointer; the block is freed right after the call.
                        IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SOCKADDRIPV6)));
                        Marshal.StructureToPtr(sock6, ptr, true);
                        result = GetBestInterfaceEx(ptr, out interfaceIndex);
                        Marshal.FreeHGlobal(ptr);
                        
                        // for ipv6
                        if(result != 0)
                        {
                            // When the native lookup fails, fall back to the first unicast address
                            // on an adapter that is not loopback or tunnel, supports IPv6 and has
                            // IPv6 properties, and whose scope id equals the destination's. For
                            // example, a link-local destination with scope 3 picks an address
                            // reporting scope 3.
                            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
                            foreach (NetworkInterface adapter in adapters)
                            {
                                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback ||
                                    adapter.NetworkInterfaceType == NetworkInterfaceType.Tunnel ||
                                    !adapter.Supports(NetworkInterfaceComponent.IPv6))
                                        {
                                            continue;
                                }
                                IPInterfaceProperties adapterProperties = adapter.GetIPProperties();
                                if (adapterProperties.GetIPv6Properties() == null)
                                {
                                    continue;
                                }
                                UnicastIPAddressInformationCollection unicastAddresses = adapterProperties.UnicastAddresses;
                                foreach (var addr in unicastAddresses)
                                {
                                    try
                                    {
                                        // ScopeId throws for IPv4 addresses, so the empty catch
                                        // lets the loop move on to the next address.
                                        if (addr.Address.ScopeId.Equals(destination.ScopeId))
                                        {
                                            return addr.Address;
                                        }
                                    }
                                    catch (Exception) { }
                                }
                            }

                        }
                        break;
                }
                // On success, interfaceIndex names the chosen adapter; the adapter whose IPv4 or
                // IPv6 index matches supplies its first unicast address of the destination's
                // family.
                if (result == 0)
                {
                    NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
                    foreach (NetworkInterface adapter in adapters)
                    {
                        if (adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback || adapter.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                        {
                            continue;
                        }
                        IPInterfaceProperties adapterProperties = adapter.GetIPProperties();
                        if (destination.AddressFamily == AddressFamily.InterNetwork)
                        {
                            IPv4InterfaceProperties p = adapterProperties.GetIPv4Properties();
                            if (p != null)
                            {
                                if (p.Index.Equals(interfaceIndex))
                                {
                                    UnicastIPAddressInformationCollection unicastAddresses = adapterProperties.UnicastAddresses;
                                    foreach (var addr in unicastAddresses)
                                    {
                                        if (addr.Address.AddressFamily == AddressFamily.InterNetwork) { return addr.Address; }
                                    }
                                }
                            }
                        }
                        else
                        {
                            IPv6InterfaceProperties p = adapterProperties.GetIPv6Properties();
                            if (p != null)
                            {
                                if (p.Index.Equals(interfaceIndex))
                                {
                                    UnicastIPAddressInformationCollection unicastAddresses = adapterProperties.UnicastAddresses;
                                    foreach (var addr in unicastAddresses)
                                    {
                                        if (addr.Address.AddressFamily == AddressFamily.InterNetworkV6) { return addr.Address; }
                                    }
                                }
                            }

                        }
                    }
                }
                // Reached when no adapter matched, including every case where the native call
                // failed for IPv4.
                ipResult = null;
            }
            catch (Exception)
            {
                ipResult = null;
            }
            return ipResult;
        }


        /// <summary>
        /// Logs the name of each listed firmware file and returns true unless the listing throws.
        /// </summary>
        private Boolean BindSocket(EndPoint bindPoint)
        {
            Boolean result = false;
            try
            {
                FileInfo[] files = GetAvailableFirmwares();
                if (files != null)
                    foreach (FileInfo f in files)
                        Log(f.Name);
                result = true;
            }
            catch (Exception) { }
            return result;
        }

        // обработка прихода из очереди 
        public void Run(IAsyncResult ar)
        {
            // Invoked as the BeginAcceptTcpClient callback; the listener arrives as the async
            // state so Run can finish this accept and start the next one.
            TcpListener tcpListener = (TcpListener)ar.AsyncState;
            // Stopping the server ends its pending accept, which brings no client.
            if (tcpListener == null || shutdown) return;

            using (TcpClient client = tcpListener.EndAcceptTcpClient(ar)) //могут возникать Exceptions
            {
                // забыть этого клиента и обслуживать остальных
                tcpListener.BeginAcceptTcpClient(this.Run, tcpListener);
                // our client socket we work with it
                Stream stream = new NetworkCacheStream(client.GetStream());
                // Everything below reads through the caching wrapper, so the bytes
                // IsTlsClientHello peeks at are still there for SslStream or the HTTP parser after
                // it rewinds.
                try
                {
                    // если подключение защищенное ( https )
                    if (IsTlsClientHello(stream))
                    {
                        Log($"(HTTPS)Client connected from {client.Client.RemoteEndPoint} to {client.Client.LocalEndPoint}");
                        // The SslStream wraps the caching stream, so the handshake starts from the
                        // rewound ClientHello; no client certificate is required and revocation is
                        // not checked.
                        stream = new SslStream(stream);
                        ((SslStream)stream).AuthenticateAsServer(Certificate, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12 | SslProtocols.Tls13, false);
                    }
                    else
                    {
                        // если подключение не защищенное ( http )
                        Log($"(HTTP)Client connected from {client.Client.RemoteEndPoint} to {client.Client.LocalEndPoint}");
                    }
                    #region Проверки на подключенного клиента ( клиент защищенный запрос не должен получить )

                    // Only the client whose remote address string equals the target's Address gets
                    // its request read. An IPv4-mapped IPv6 remote address is first turned into
                    // plain IPv4, so a target stored in dotted form still matches.
                    string targetAddress = currentTarget.Address;
                    IPEndPoint rep = client.Client.RemoteEndPoint as IPEndPoint;
                    bool isTargetClient = rep != null && targetAddress.Equals((rep.Address.IsIPv4MappedToIPv6 ? rep.Address.MapToIPv4() : rep.Address).ToString());

                    // A request that cannot be parsed throws here, outside the inner try, so it
                    // gets no HTTP answer and only a warning in the log; other clients are not
                    // read at all.
                    HttpRequestMessage Request = isTargetClient ? ProcessIncRequest(stream) : null;
                    
                    // Despite its name, this buffer holds whichever response is built, success or
                    // error, and the finally below sends it.
                    using (MemoryStream errorStream = new MemoryStream())
                    {
                        try
                        {
                            if (!isTargetClient)
                            {
                                // Client is not in the white list, 
                                throw new UnauthorizedAccessException();
                            }

                            // If client's request is not a GET request, throw NotImplementedException
                            if (Request.Method != HttpMethod.Get)
                            {
                                throw new NotImplementedException();
                            }

                            // For example, with rootUrl "fw" a request for "/fw/image.bin" passes
                            // and requestedFilename becomes "/image.bin", since the prefix is cut
                            // without removing a separator. A request for "/other" throws
                            // InvalidOperationException and gets 400.
                            string rootPath = "/" + _rootUrl;
                            string fname = Request.RequestUri.OriginalString;
                            if (fname == null || !fname.StartsWith(rootPath))
                            {
                                throw new InvalidOperationException();
                            }

                            using (HttpResponseMessage Response = new HttpResponseMessage(HttpStatusCode.OK))
                            {
                                using (MemoryStream fileStream = new MemoryStream())
                                {
                                    // the requested filename to return
                                    string requestedFilename = fname.Substring(rootPath.Length);

                                    Log("Requested file: " + LogProtector.Protect(requestedFilename));
                                    // GetContent throws NotSupportedException for an unknown name,
                                    // which the catches below turn into 404.
                                    GetContent(requestedFilename, fileStream);
                                    // Rewound so StreamContent sends the file from its first byte.
                                    fileStream.Position = 0;

                                    Response.Content = new StreamContent(fileStream);
                                    Response.Content.Headers.Add("Content-Transfer-Encoding", "base64");
                                Response.Content.Headers.Add("Content-Type", "application/octet-stream");
                                
                                // The length is that of the copied data, so an empty entry yields
                                // Content-Length 0.
                                Response.Content.Headers.Add("Content-Length", fileStream.Length.ToString());
                                    Response.Content.Headers.Add("Content-Disposition", $"attachment; filename=\"{requestedFilename}\"");
                                    Response.Headers.Add("Connection", "close");
                                    Response.Headers.Add("Accept-Ranges", "bytes");

                                    // Writes the status line, headers and body into the in-memory
                                    // buffer; nothing reaches the client until the finally below.
                                    ProcessOutResponse(errorStream, Response);

                                }
                            }

                            // Set before the buffered response is copied to the client, so it can
                            // be true even if that copy then fails.
                            IsDownloaded = true;

                        }
                        catch (NotImplementedException)
                        {
                            // 501
                            ProcessErrorResponse(errorStream, HttpStatusCode.NotImplemented);
                        }
                        catch (UnauthorizedAccessException)
                        {
                            // 403
                            ProcessErrorResponse(errorStream, HttpStatusCode.Forbidden);
                        }
                        catch (InvalidOperationException)
                        {
                            // 400
                            ProcessErrorResponse(errorStream, HttpStatusCode.BadRequest, $"'{Request.RequestUri?.OriginalString}' is a bad request");
                        }
                        catch (NotSupportedException)
                        {
                            // 404
                            ProcessErrorResponse(errorStream, HttpStatusCode.NotFound, $"'{Request.RequestUri?.OriginalString}' is not found");
                        }
                        catch (Exception e)
                        {
                            // 500
                            ProcessErrorResponse(errorStream, HttpStatusCode.InternalServerError, $"Internal Server Error at '{Request.RequestUri?.OriginalString}': {e.Message}");
                        }
                        finally
                        {
                            // Runs for success and error alike and sends whatever the buffer
                            // holds, from its start.
                            errorStream.Position = 0;
                            errorStream.CopyTo(stream);
                        }
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    // Failures outside the inner handler, such as a failed TLS handshake, a
                    // malformed request or a lost connection while sending, are only logged.
                    log.Warn(ex.Message);
                }
                finally
                {
                    // Closing the outer stream closes the SslStream together with the caching
                    // stream beneath it; the TcpClient is disposed by the enclosing using.
                    stream.Close();
                }
                // закрыть сокет , закрыть потоки,  вернуться и дождаться нового обращения
            }
        }


        /// <summary>
        /// Copies the bytes for filename into stream. The current target's parent master file name
        /// maps to the upgrader's static parentMasterFileBytes, and any other name is searched in
        /// localDecryptedFiles. A missing name or a null byte array throws NotSupportedException.
        /// </summary>
        void GetContent(string filename, Stream stream)
        {
            byte[] data = null;
            if (filename.Equals(currentTarget.FirmwareSourceFile.ParentMasterFileName))
            {
                data = TelbeliaFirmwareUpgrader.parentMasterFileBytes;
            }
            else
            {
                foreach (KeyValuePair<string,byte[]> file in localDecryptedFiles)
                {
                    if (filename.Equals(file.Key))
                    {
                        data = file.Value;
                        break;
                    }          
                }
            }
            if (data == null)
            {
                throw new NotSupportedException();
            }
            using (MemoryStream dataStream = new MemoryStream(data))
            {
                dataStream.CopyTo(stream);
            }
        }

        /// <summary>
        /// Compares HTTP method names ignoring case under the current culture, so "get" matches
        /// HttpMethod.Get.
        /// </summary>
        static bool CanAccept(HttpMethod expected, string requested)
        {
            return string.Equals(expected.Method, requested, StringComparison.CurrentCultureIgnoreCase);
        }

        private String ReadRequest(Socket s, out String header, out String content)
        {

            header = null;
            content = null;

            return null;

        }
        private void Log(string message)
        {
            log.Info(message);
        }

        private FileInfo[] GetAvailableFirmwares()
        {
            return null;
        }

        /// <summary>
        /// Writes message plus CRLF as ASCII, turning other characters into '?'. The writer leaves
        /// stream open, so several calls can add to the same response.
        /// </summary>
        private static void WriteLine(Stream stream, string message)
        {
            using (StreamWriter stwriter = new StreamWriter(stream, Encoding.ASCII, (message + NewLine).Length, true))
            {
                stwriter.Write(message + NewLine);
                stwriter.Flush();
            }
        }
        /// <summary>
        /// Parses an HTTP request from stream. The start line must split into method, URL and HTTP
        /// version, or FormatException is thrown. Header lines follow until the empty line, and any
        /// that do not fit name:value are skipped. If a Content-Length header was stored, reading
        /// continues until at least that many body bytes have arrived.
        /// </summary>
        private static HttpRequestMessage ProcessIncRequest(Stream stream)
        {
            HttpRequestMessage result = null;
            string remained = string.Empty;
            string line = ReadLine(stream, ref remained);
            // For example, "GET /fw/a.bin HTTP/1.1" gives method GET, URL /fw/a.bin and version
            // text 1.1.
            Match match = Regex.Match(line, "^(?<method>.+?) (?<url>.+?) HTTP/(?<version>.+?)$");
            if (!match.Success)
            {
                throw new FormatException("Failed to parse start line: " + line);
            }
            result = new HttpRequestMessage(new HttpMethod(match.Groups["method"].Value), match.Groups["url"].Value);
            // The Version constructor throws for text it cannot parse, such as "1" or "x", since
            // it needs at least major and minor parts.
            result.Version = new Version(match.Groups["version"].Value);
            do
            {
                line = ReadLine(stream, ref remained);
                try
                {
                    // The terminating empty line also fails this pattern and is skipped by the
                    // catch, after which the loop condition ends the header block.
                    match = Regex.Match(line, "^(?<name>.+?):(?<value>.+?)$");
                    if (!match.Success)
                    {
                        throw new FormatException("Failed to parse line: " + line);
                    }
                    result.Headers.Add(match.Groups["name"].Value, match.Groups["value"].Value);
                }
                catch (FormatException)
                {
                }
            } while (!string.IsNullOrEmpty(line));
            IEnumerable<string> contentLengthValues = null;
            if (result.Headers.TryGetValues("Content-Length", out contentLengthValues))
            {
                // Only the first value is used; int.Parse throws on a non-numeric value.
                int contentLength = int.Parse(contentLengthValues.ElementAt(0));
                int readCount = 0;
                MemoryStream contentStream = new MemoryStream();
                // Each read may return up to BufferSize bytes, so the body can receive more than
                // contentLength; a stream that ends first throws EndOfStreamException.
                while (readCount < contentLength)
                {
                    byte[] readBuffer = new byte[BufferSize];
                    int realRead = stream.Read(readBuffer, 0, readBuffer.Length);
                    if (realRead <= 0)
                    {
                        throw new EndOfStreamException();
                    }
                    contentStream.Write(readBuffer, 0, realRead);
                    readCount += realRead;
                }
                result.Content = new StreamContent(contentStream);
            }
            return result;
        }

        /// <summary>
        /// Reads the first five bytes as a TLS record header and, when they start a handshake
        /// record, one more byte for the handshake type. A plain HTTP request starts with a letter
        /// such as 'G' (71), so it is reported false. The stream is rewound to 0 in every case,
        /// which needs a seekable stream such as NetworkCacheStream.
        /// </summary>
        private static bool IsTlsClientHello(Stream stream)
        {
            bool result = false;
            byte[] prefix = new byte[TlsHeaderSize];
            stream.Read(prefix, 0, prefix.Length);
            if (prefix[0] == TlsHandshakeType)
            {
                byte[] tlsHelloType = new byte[1];
                stream.Read(tlsHelloType, 0, tlsHelloType.Length);
                if (tlsHelloType[0] == TlsClientHelloType)
                {
                    result = true;
                }
            }
            stream.Position = 0L;
            return result;
        }

        /// <summary>
        /// Returns the text before the next CRLF and keeps the text after it in remained for the
        /// next call, reading more ASCII data only while no CRLF is buffered. For example, with
        /// remained empty, one read of a request line, CRLF, "Host: a" and CRLF returns the request
        /// line and leaves "Host: a" with its CRLF. Throws EndOfStreamException if the stream ends
        /// before a CRLF.
        /// </summary>
        private static string ReadLine(Stream stream, ref string remained)
        {
            string requestBuffer = remained;
            byte[] appendBuffer = new byte[BufferSize];
            int lineEnd = requestBuffer.IndexOf(NewLine);
            while (lineEnd < 0)
            {
                int appendRead = stream.Read(appendBuffer, 0, appendBuffer.Length);
                if (appendRead <= 0)
                {
                    throw new EndOfStreamException();
                }
                string appendContent = Encoding.ASCII.GetString(appendBuffer, 0, appendRead);
                requestBuffer += appendContent;
                lineEnd = requestBuffer.IndexOf(NewLine);
            }
            remained = requestBuffer.Substring(lineEnd + NewLine.Length);
            return requestBuffer.Substring(0, lineEnd);
        }

        // форматирование раскодированной версии файла для передачи
        private static void ProcessOutResponse(Stream stream, HttpResponseMessage response)
        {
            // The reason phrase is the enum name, so 404 is written as "HTTP/1.1 404 NotFound" and
            // 200 as "HTTP/1.1 200 OK".
            string statusLine = $"HTTP/{response.Version} {(int)response.StatusCode} {response.StatusCode}";
            WriteLine(stream, statusLine);
            foreach (var header in response.Headers)
            {
                // Several values of one header are joined by "; " and the trailing separator is
                // cut, so values a and b give "a; b".
                string mergedValue = string.Empty;
                foreach (var value in header.Value)
                {
                    mergedValue += value + "; ";
                }
                if (!string.IsNullOrEmpty(mergedValue))
                {
                    mergedValue = mergedValue.Substring(0, mergedValue.Length - 2);
                }
                var headerValue = $"{header.Key}: {mergedValue}";
                WriteLine(stream, headerValue);
            }
            // Content headers such as Content-Type and Content-Length belong to Content, not to
            // Headers, so they are written in a second pass.
            if (response.Content != null)
            {
                foreach (var header in response.Content.Headers)
                {
                    string mergedValue = string.Empty;
                    foreach (var value in header.Value)
                    {
                        mergedValue += value + "; ";
                    }
                    if (!string.IsNullOrEmpty(mergedValue))
                    {
                        mergedValue = mergedValue.Substring(0, mergedValue.Length - 2);
                    }
                    var headerValue = $"{header.Key}: {mergedValue}";
                    WriteLine(stream, headerValue);
                }
            }
            // The empty line ends the header block before the body is copied.
            WriteLine(stream, string.Empty);
            if (response.Content != null)
            {
                // Waits on the copy task, so the body is fully written when this method returns.
                response.Content.CopyToAsync(stream).Wait();
            }
        }

        /// <summary>
        /// Builds a response with the given status and writes it through ProcessOutResponse. With a
        /// message, the body is that text plus two CRLFs sent as text/html; without one, there is
        /// no body and no Content-Length.
        /// </summary>
        private static void ProcessErrorResponse(Stream stream, HttpStatusCode status, string message = null)
        {
            using (MemoryStream messageStream = new MemoryStream())
            {
                using (HttpResponseMessage response = new HttpResponseMessage(status))
                {
                    if (message != null)
                    {
                        // The writer leaves messageStream open so it can be rewound and handed to
                        // StreamContent.
                        using (StreamWriter stwrite = new StreamWriter(messageStream, Encoding.ASCII, (message + HeaderEndKeyword).Length, true))
                        {
                            stwrite.Write(message + HeaderEndKeyword);
                        }
                        messageStream.Position = 0;
                        response.Content = new StreamContent(messageStream);
                        response.Content.Headers.Add("Content-Type", "text/html");
                        // Character count equals byte count because ASCII writes one byte per
                        // character; for example, a 10-character message gives Content-Length 14.
                        response.Content.Headers.Add("Content-Length", (message + HeaderEndKeyword).Length.ToString());
                    }
                    ProcessOutResponse(stream, response);
                }
            }
        }

    }

}
