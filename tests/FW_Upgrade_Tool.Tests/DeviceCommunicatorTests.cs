using System.IO;
using System.Net;
using System.Net.Sockets;
using Fenvevo.Core.Adaptors.Tcp;
using Fenvevo.Device.Controllers.FirmwareController.DeviceCommunicator;
using Xunit;

namespace FW_Upgrade_Tool.Tests
{
    /// <summary>Job 9: the install command sent on the printer's raw TCP port.</summary>
    public class DeviceCommunicatorTests
    {
        private const string Command = "!R! KCFG \"UPDT\", \"network\",\"mix\",\"127.0.0.1:443\",\"nwdl/\",\"DL_NWDL.ABC\";EXIT;";

        [Fact]
        public void TcpWriteDataDeliversTheCommand()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var parameters = new TcpParams("127.0.0.1") { Port = ((IPEndPoint)listener.LocalEndpoint).Port, Timeout = 15000 };
            var received = System.Threading.Tasks.Task.Run(() =>
            {
                using var client = listener.AcceptTcpClient();
                return new StreamReader(client.GetStream()).ReadToEnd();
            });

            TcpData result = DeviceCommunicatorFactory.GetDeviceAccessor().TcpWriteData(parameters, Command);

            Assert.Equal(0, result.ErrorStatus);
            Assert.Equal(Command, received.Result);
            listener.Stop();
        }

        [Fact]
        public void TcpWriteDataToAClosedPortGivesErrorStatusOne()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            TcpData result = DeviceCommunicatorFactory.GetDeviceAccessor().TcpWriteData(new TcpParams("127.0.0.1") { Port = port }, Command);

            Assert.Equal(1, result.ErrorStatus);
        }
    }
}
