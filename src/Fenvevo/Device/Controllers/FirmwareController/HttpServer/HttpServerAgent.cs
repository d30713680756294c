/*
 * Shares one HttpServer among callers by counting start and stop calls. The first StartServer
 * builds the server from default or given binding parameters, calls Init for the target and runs
 * its loop on a new thread. The remaining methods forward to that server and return false, null or
 * an empty string while none exists.
 */
using Fenvevo.Device.Controllers.FirmwareController.Upgraders;

using log4net;
using System;
using System.Net;
using System.Threading;
using static System.Net.Mime.MediaTypeNames;

namespace Fenvevo.Device.Controllers.FirmwareController.HttpServer
{
    class HttpServerAgent : IHttpServerAgent
    {
        private HttpServer server;
        /// <summary>
        /// Every StartServer adds one, even when a server is already running. When StopServer
        /// brings the count to zero, it sets the server's shutdown flag and drops the server.
        /// </summary>
        private int startCounter;
        
        public void StartServer(IPAddress target)
        {
            startCounter++;
            if (server == null)
            {
                HttpServerBindingParams p = new HttpServerBindingParams();
                server = new HttpServer(p);
                server.Init(target);
                Thread serverThread = new Thread(server.Run);
                serverThread.Start();
            }
        }

        public void StartServer(HttpServerBindingParams parameters, IPAddress target)
        {
            startCounter++;
            if (server == null)
            {
                server = new HttpServer(parameters);
                server.Init(target);
                Thread serverThread = new Thread(server.Run);
                serverThread.Start();
            }
        }

        public void StopServer()
        {
            if (startCounter > 0)
            {
                startCounter--;
            }
            if (startCounter == 0)
            {
                if (server != null)
                {
                    server.Shutdown();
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

            return server.GetServerUrl();
        }

        public string GetServerRepositoryPath()
        {
            if (server == null)
            {
                return null;
            }

            return server.GetRepositoryPath();
        }

        public string GetServerFilePath(string file)
        {
            string baseString = GetServerRepositoryPath();

            // Example: with repository C:\fw and file C:\fw\a\b.bin, the remainder \a\b.bin is cut
            // at its last backslash to \a and returned as /a. A file directly in the repository
            // gives an empty string.
            if (baseString != null && file.StartsWith(baseString.TrimEnd('\\') + "\\"))
            {
                string directoryPath = file.Substring(baseString.Length);
                directoryPath = directoryPath.Substring(0, directoryPath.LastIndexOf("\\"));
                return directoryPath.Replace("\\", "/");
            }
            return string.Empty;
        }

        public IPAddress GetServerIPAdress(IPAddress target)
        {
            // Static lookup, usable before any server is started.
            return HttpServer.GetBestServerAddress(target);
        }
    }
}
