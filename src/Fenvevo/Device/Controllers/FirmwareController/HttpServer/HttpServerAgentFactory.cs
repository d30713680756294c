/*
 * Hands out a new HttpServerAgent on each call, so each caller's agent keeps its own start count
 * and server; the static constructor logs once, on first use.
 */
using log4net;

namespace Fenvevo.Device.Controllers.FirmwareController.HttpServer
{
    public class HttpServerAgentFactory
    {
        private static readonly ILog log = LogManager.GetLogger("FUPD." + typeof(HttpServer).ToString());

        static HttpServerAgentFactory()
        {
            log.Info("Init Agent factory.");
        }

        public static IHttpServerAgent GetHttpServerAgent()
        {
            log.Info("Try  to get server agent.");
            return new HttpServerAgent();
        }
    }
}
