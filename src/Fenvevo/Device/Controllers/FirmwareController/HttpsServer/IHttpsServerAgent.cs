/*
 * Contract for an HTTPS server agent. It can start on a port with a root URL and in-memory files
 * given as string-keyed byte arrays, or for a target address, and it reports access and download
 * state.
 */
using System.Net;
using System.Collections.Generic;


namespace Fenvevo.Device.Controllers.FirmwareController.HttpsServer
{
    public interface IHttpsServerAgent
    {
        bool IsDownloaded { get; }

        void StartServer(int port,
                        string RootUrl,
                        List<KeyValuePair<string, byte[]>> decryptedFiles);

        void StartServer(IPAddress target);

        void StartServer(HttpsServerBindingParams parameters, IPAddress target);

        void StopServer();

        bool PingServer();

        string GetServerUrl();

        string GetServerIPAdress();

        bool CanAccess(HttpsServerBindingParams parameters);
    }
}
