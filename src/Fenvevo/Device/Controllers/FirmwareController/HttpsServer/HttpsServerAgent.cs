/*
 * Starts and stops the firmware HttpsServer behind the IHttpsServerAgent interface. StartServer
 * makes a fresh self-signed certificate. When no static listener exists yet, it also creates a
 * TcpListener on all IPv4 addresses and the HttpsServer it feeds, then starts the accept chain
 * that HttpsServer.Run keeps going. Starts and stops are counted, so the listener is torn down
 * only when the count returns to zero. The listener, port and root URL are static and shared by
 * all agent instances, while the server is held per agent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Fenvevo.Device.Controllers.FirmwareController.Upgraders;
using log4net;

namespace Fenvevo.Device.Controllers.FirmwareController.HttpsServer
{
    class HttpsServerAgent : IHttpsServerAgent
    {
        private HttpsServer server = null;
        /// <summary>
        /// Incremented by every StartServer call, even one that finds the listener already running;
        /// two starts and one stop leave it at 1 with the server still up.
        /// </summary>
        private int startCounter = 0;

        public static TcpListener _listener = null; 

        public static int _port;
        public static string _rootUrl = "";

        public static string PrefixUrl
        {
            get { return string.Format("https://+:{0}/nwdl/{1}", _port, _rootUrl); }
        }

        /// <summary>
        /// Returns true when this agent holds no server, otherwise the server's own flag.
        /// </summary>
        public bool IsDownloaded
        {
            get
            {
                if (server == null)
                {
                    return true;
                }
                return server.IsDownloaded;
            }
        }

        /// <summary>
        /// The certificate is built before the listener check, so every call creates one.
        /// </summary>
        public void StartServer(int port, string RootUrl, List<KeyValuePair<string, byte[]>> decryptedFiles)
        {
            startCounter++;
            //start server

            // https
            X509Certificate2 cert = null;

            string hostname = Dns.GetHostName(); //Get the local machine name

            // The subject alternative names cover both loopback addresses, localhost and the
            // machine name.
            var subjectAlternativeNameBuilder = new SubjectAlternativeNameBuilder();
            subjectAlternativeNameBuilder.AddIpAddress(IPAddress.Loopback);
            subjectAlternativeNameBuilder.AddIpAddress(IPAddress.IPv6Loopback);
            subjectAlternativeNameBuilder.AddDnsName("localhost");
            subjectAlternativeNameBuilder.AddDnsName(Environment.MachineName);

            var distinguishedName = new X500DistinguishedName($"CN={hostname}");

            using (var rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest(distinguishedName, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

                request.CertificateExtensions.Add(
                    new X509KeyUsageExtension(X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DigitalSignature, false));

                // OID 1.3.6.1.5.5.7.3.1 is the TLS server authentication purpose.
                request.CertificateExtensions.Add(
                   new X509EnhancedKeyUsageExtension(
                       new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));

                request.CertificateExtensions.Add(subjectAlternativeNameBuilder.Build());

                // Valid from a day in the past to a year ahead, so a client clock that runs
                // slightly behind still accepts it.
                var certificate = request.CreateSelfSigned(
                    notBefore: DateTimeOffset.Now.AddDays(-1),
                    notAfter: DateTimeOffset.Now.AddYears(1));

                certificate.FriendlyName = hostname;

                // Exporting to PFX with an empty password and importing again gives an
                // X509Certificate2 whose private key sits in a persisted, exportable key set that
                // SslStream can use.
                cert = new X509Certificate2(
                    certificate.Export(X509ContentType.Pfx, string.Empty), string.Empty, (X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable)
                    );
            }

            // Only the first start creates the listener and server; later starts keep the existing
            // root URL, port and files.
            if (_listener == null)
            {
                // оборачиваем параметры биндинга в класс
                HttpsServerBindingParams parameters = new HttpsServerBindingParams("", port);
                _port = parameters.Port;
                _rootUrl = RootUrl;


                // тут СЛМШАТЬ 
                _listener = new TcpListener(IPAddress.Any, parameters.Port);            
                server =  new HttpsServer(parameters, RootUrl, cert, decryptedFiles);

                _listener.Start();
                // Starts the accept chain; HttpsServer.Run re-arms it for every accepted client.
                _listener.BeginAcceptTcpClient(server.Run, _listener);
            }

        }

        public void StartServer(IPAddress target)
        {
            throw new NotImplementedException();
        }

        public void StartServer(HttpsServerBindingParams parameters, IPAddress target)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Decrements the count, never below zero, and at zero shuts the server down and stops the
        /// shared listener; the pending accept's callback then sees the shutdown flag.
        /// </summary>
        public void StopServer()
        {
            if (startCounter > 0)
            {
                startCounter--;
            }
            if (startCounter == 0)
            {
                // If another agent instance created the static listener, this one has no server
                // and leaves the listener running.
                if (server != null)
                {
                    server.Shutdown();
                    // The listener goes with the server that it feeds, so the next StartServer
                    // creates both again on a free port.
                    _listener.Stop();
                    _listener = null;
                }
                server = null;
            }
        }

        public bool PingServer()
        {
            if (server == null)
            {
                return false;
            }
            return server.Ping();
        }

        public string GetServerUrl()
        {
            if (server == null)
            {
                return null;
            }
            return PrefixUrl;
        }

        public string GetServerIPAdress()
        {
            foreach (var ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                // исключить ИПв6
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Sends a plain HTTP GET to the address and port with a five-second timeout and reports
        /// true only on 403 Forbidden, which HttpsServer returns to any client that is not the
        /// upgrade target. A timeout, a refused connection or any other status gives false.
        /// </summary>
        public bool CanAccess(HttpsServerBindingParams parameters)
        {
            using (var client = new HttpClient() { Timeout = TimeSpan.FromSeconds(5) })
            {
                try
                {
                    return client.GetAsync($"http://{parameters.Address}:{parameters.Port}/")
                .GetAwaiter()
                .GetResult()
                .StatusCode == HttpStatusCode.Forbidden;
                }
                catch (Exception)
                {
                }
            }
            return false;
        }


        public HttpsServerAgent()
        {
        }
    }
}
