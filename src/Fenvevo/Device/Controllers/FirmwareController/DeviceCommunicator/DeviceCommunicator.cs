/*
 * Talks to a remote device over TCP and watches it restart. TcpWriteData gets a TCP adaptor from
 * the adaptor factory, connects, writes one request, disconnects and returns the adaptor's result.
 * When the connect fails it returns a TcpData with ErrorStatus 1 instead. WaitReboot blocks the
 * caller while a background task pings the address, first until the device stops answering and
 * then until it answers again.
 */
using System.Threading;

using Fenvevo.Core.Adaptors;
using Fenvevo.Core.Adaptors.Tcp;
using System.Threading.Tasks;
using System.Net.NetworkInformation;

using log4net;
using Fenvevo.Core.Security.Protection;

namespace Fenvevo.Device.Controllers.FirmwareController.DeviceCommunicator
{
    public class DeviceCommunicator : IDeviceCommunicator
    {
        private static readonly ILog Log = LogManager.GetLogger("fenvevo.log");

        #region Variables
        private const int PingRetryThreshold = 5;
        /// <summary>
        /// Per-ping timeout in milliseconds passed to Ping.Send, so a failed ping can take up to
        /// one second.
        /// </summary>
        private const int PingTimeout = 1000;
        #endregion
        #region Constructors
        /// <summary>
        /// Returns DataAccessor instance
        /// </summary>
        public static IDeviceCommunicator GetDataAccessor()
        {
            // Each call builds a new instance; the class holds only constants and a static logger,
            // so instances are interchangeable.
            return new DeviceCommunicator();
        }
        #endregion
        #region TCP actions
        /// <summary>
        /// Executes specified TCP request and returns the response as TcpData object.
        /// If the connection fails, return a TcpData object with the ErrorStatus = 1.
        /// </summary>
        /// <param name="parameters">Specifies connection parameters</param>
        /// <param name="data">Specifies text of request</param>
        /// <returns>TcpData object with result</returns>
        public TcpData TcpWriteData(TcpParams parameters, string data)
        {
            Log.Info("DeviceCommunicator.TcpWriteData(): Started");
            TcpData tcp;
            var tcpAdaptor = AdaptorFactory.Instance.GetTcpAdaptor();

            // A return of 0 from Connect is the only success case, and the adaptor is disconnected
            // only on that path.
            if(tcpAdaptor.Connect(parameters) == 0)
            {
                tcp = tcpAdaptor.Write(data);
                tcpAdaptor.Disconnect();
                Log.Info("DeviceCommunicator.TcpWriteData(): Finished");
                // The request text reaches the log only through LogProtector.Protect, and only
                // after a successful connect.
                Log.Info((LogProtector.Protect(data)));
            }
            else
            {
                // A fresh TcpData with ErrorStatus 1 lets callers tell a failed connect apart from
                // a result the adaptor produced.
                tcp = new TcpData();
                tcp.ErrorStatus = 1;
                Log.Info("DeviceCommunicator.TcpWriteData(): Failed");
            }

            return tcp;
        }

        #endregion

        public void WaitReboot(string address)
        {
            Log.Info("DeviceComunicator.WaitReboot(): Started");
            // Both loops check the token, so the wait ends after 30 minutes with the
            // TaskCanceledException that the callers catch.
            using (var source = new CancellationTokenSource(1800000)) // 30 minutes
            {
                Task.Run(() =>
                {
                    // Phase one waits for the device to go down and phase two for it to come back;
                    // this flag carries the state from one loop to the next.
                    bool formerly_alive = true;

                    using (var ping = new Ping())
                    {
                        int ping_fail_counter = 0;

                        while (formerly_alive)
                        {
                            source.Token.ThrowIfCancellationRequested();
                            // Ping.Send throws on an unresolvable address; that surfaces from the
                            // wait unwrapped.
                            PingReply r = ping.Send(address, PingTimeout);
                            if (r == null || r.Status != IPStatus.Success)
                            {
                                ping_fail_counter++;

                                // Failures add up in total, not in a row, because a successful
                                // reply does not reset the counter. With a threshold of 5, the
                                // sixth failure overall ends phase one.
                                if (ping_fail_counter > PingRetryThreshold)
                                {
                                    formerly_alive = false;
                                }
                            }
                            else
                            {
                                // Paces the pings while the device still answers.
                                Thread.Sleep(500);
                            }
                        }

                        while (!formerly_alive)//start pinging
                        {
                            source.Token.ThrowIfCancellationRequested();
                            PingReply r = ping.Send(address, PingTimeout);
                            // The first successful reply ends the wait, with no settling period
                            // afterwards.
                            if (r != null && r.Status == IPStatus.Success)
                            {
                                formerly_alive = true;
                            }
                            else
                            {
                                Thread.Sleep(500);
                            }
                        }
                    }
                }, source.Token).GetAwaiter().GetResult();
            }

            Log.Info("DeviceComunicator.WaitReboot(): Finished");
        }
    }
}
