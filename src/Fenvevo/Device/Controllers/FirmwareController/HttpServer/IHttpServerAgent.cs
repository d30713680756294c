/*
 * Contract for starting, stopping and querying a shared firmware HTTP server, and for finding the
 * local address that routes to a target.
 */
using System.Net;

namespace Fenvevo.Device.Controllers.FirmwareController.HttpServer
{
    public interface IHttpServerAgent
    {
        void StartServer(IPAddress target);

        void StartServer(HttpServerBindingParams parameters, IPAddress target);

        void StopServer();

        bool PingServer();

        string GetServerUrl();

        string GetServerRepositoryPath();

        string GetServerFilePath(string file);

        IPAddress GetServerIPAdress(IPAddress target);
    }
}
