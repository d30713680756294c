/*
 * Hands out a new HttpsServerAgent on every call and logs each request; the static constructor
 * logs once, when the factory is first used.
 */
using log4net;

namespace Fenvevo.Device.Controllers.FirmwareController.HttpsServer
{
    public class HttpsServerAgentFactory
    {
        private static readonly ILog log = LogManager.GetLogger("FUPD." + typeof(HttpsServer).ToString());

        static HttpsServerAgentFactory()
        {
            log.Info("Init Agent factory.");
        }

        public static IHttpsServerAgent GetHttpsServerAgent()
        {

            log.Info("Try  to get server agent.");
            return new HttpsServerAgent();
        }
    }
}
