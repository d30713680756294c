/*
 * Holds the settings HttpServer reads at Init and while running: listen address, first port,
 * listen backlog, poll timeout and repository folder. Defaults are port 800, a backlog of 10, a
 * one-second poll and no repository path, which makes HttpServer fall back to its default folder.
 * The base address given to a constructor goes only to BaseParams.
 */
namespace Fenvevo.Device.Controllers.FirmwareController.HttpServer
{
    public class HttpServerBindingParams : BaseParams
    {
        private string repositoryPath = null;
        private int port = 800;
        private int maxLengthOfQueue = 10;
        /// <summary>
        /// Every constructor leaves this at localhost, which makes HttpServer choose a local
        /// address itself; any other value must be an IP literal.
        /// </summary>
        public string Address = "localhost";
        /// <summary>
        /// In microseconds, as Socket.Poll takes it, so 1000000 is one second per poll in Run.
        /// </summary>
        private int listenerTimeout = 1000000;

        public HttpServerBindingParams() : base("localhost")
        {
        }

        public HttpServerBindingParams(string baseAddress) : base(baseAddress)
        {
            this.Address = "localhost";
        }

        public HttpServerBindingParams(string baseAddress, int port) : base(baseAddress)
        {
            this.port = port;
        }

        public HttpServerBindingParams(string baseAddress, int port, string repositoryPath) : base(baseAddress)
        {
            this.port = port;
            this.repositoryPath = repositoryPath;
        }

        public HttpServerBindingParams(string address, int port, int maxLengthOfQueue, int listenerTimeout, string repositoryPath) : base(address)
        {
            this.port = port;
            this.maxLengthOfQueue = maxLengthOfQueue;
            this.listenerTimeout = listenerTimeout;
            this.repositoryPath = repositoryPath;
        }

        public string RepositoryPath
        {
            get
            {
                return repositoryPath;
            }
            set
            {
                repositoryPath = value;
            }
        }
        public int Port
        {
            get
            {
                return port;
            }
            set
            {
                port = value;
            }
        }
        public int MaxLengthOfQueue
        {
            get
            {
                return maxLengthOfQueue;
            }
            set
            {
                maxLengthOfQueue = value;
            }
        }
        public int ListenerTimeout
        {
            get
            {
                return listenerTimeout;
            }
            set
            {
                listenerTimeout = value;
            }
        }
    }
}
