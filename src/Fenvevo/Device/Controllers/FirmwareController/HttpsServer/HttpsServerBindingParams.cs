/*
 * Carries the settings for binding the firmware HTTPS server: port, repository path, accept queue
 * length, listener timeout and a public Address. Each constructor passes its address argument to
 * the base class, but none copies it into Address, which stays "localhost" unless assigned
 * directly. HttpsServerAgent builds one with an empty address and the port, and CanAccess reads
 * Address and Port.
 */
using System;


namespace Fenvevo.Device.Controllers.FirmwareController.HttpsServer
{
    public class HttpsServerBindingParams : BaseParamsHTTPS
    {

        private int port;
        private string repositoryPath;

        /// <summary>
        /// Defaults kept by every constructor except the five-argument one, which overwrites both.
        /// </summary>
        private int maxLengthOfQueue = 10;
        private int listenerTimeout = 1000000;

        /// <summary>
        /// Separate from the address passed to the base class, so a caller that needs a different
        /// host must set this field itself.
        /// </summary>
        public String Address = "localhost";

        public HttpsServerBindingParams() : base("localhost") { }
        public HttpsServerBindingParams(string baseAddress) : base(baseAddress)
        {
            Address = "localhost";
        }
        public HttpsServerBindingParams(string baseAddress, int port)
        : base(baseAddress)
        {
            this.port = port;
        }
        public HttpsServerBindingParams(string baseAddress, int port, string repositoryPath)
        : base(baseAddress)
        {
            this.port = port;
            this.repositoryPath = repositoryPath;
        }
        public HttpsServerBindingParams(
            string address,
            int port,
            int maxLengthOfQueue,
            int listenerTimeout,
            string repositoryPath)
            : base(address)
        {
            this.port = port;
            this.maxLengthOfQueue = maxLengthOfQueue;
            this.listenerTimeout = listenerTimeout;
            this.repositoryPath = repositoryPath;

        }
        #region Accessors



        public string RepositoryPath
        {
            get { return repositoryPath; }
            set { repositoryPath = value; }
        }
        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        public int MaxLengthOfQueue
        {
            get { return maxLengthOfQueue; }
            set { maxLengthOfQueue = value; }
        }
        public int ListenerTimeout
        {
            get { return listenerTimeout; }
            set { listenerTimeout = value; }
        }
        #endregion
    }

}
