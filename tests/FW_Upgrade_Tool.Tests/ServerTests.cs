/*
 * Exercises the local firmware servers over real loopback sockets. It checks NetworkCacheStream
 * reads after a peer closes or resets. It also has the HTTP server agent serve one file and then
 * release the file and its port, and starts an HttpServer on a port already bound. Ports come from
 * binding port 0, and each step that could hang races a five-second delay.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Fenvevo.Device.Controllers.FirmwareController.HttpServer;
using Fenvevo.Device.Controllers.FirmwareController.HttpsServer;
using Xunit;

namespace FW_Upgrade_Tool.Tests
{
    /// <summary>
    /// Job 9: the local servers that the printer downloads its firmware from, on 127.0.0.1. A
    /// garbage collection would close the handles that these tests look for, so they run alone.
    /// </summary>
    [CollectionDefinition(nameof(ServerTests), DisableParallelization = true)]
    [Collection(nameof(ServerTests))]
    public class ServerTests
    {
        /// <summary>
        /// Binds port 0 so the system picks a free port, reads it, then releases it for the server
        /// to bind.
        /// </summary>
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public async Task TheCachedStreamEndsWhenThePeerClosesAndFailsWhenItResets()
        {
            // One listener accepts both connections, so the two cases share a port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;

            using (var peer = new TcpClient("127.0.0.1", port))
            using (TcpClient accepted = listener.AcceptTcpClient())
            {
                var stream = new NetworkCacheStream(accepted.GetStream());
                // The peer sends three bytes and closes normally, so the stream must return them
                // and then end rather than wait for more.
                peer.GetStream().Write(Encoding.ASCII.GetBytes("GET"));
                peer.Close();

                // The read runs on another task, so a blocked read fails the assertion after five
                // seconds instead of hanging the test.
                var read = Task.Run(() => new StreamReader(stream).ReadToEnd());
                Assert.True(await Task.WhenAny(read, Task.Delay(5000)) == read, "Read blocked after the peer closed");
                Assert.Equal("GET", await read);
            }

            using (var peer = new TcpClient("127.0.0.1", port))
            using (TcpClient accepted = listener.AcceptTcpClient())
            {
                var stream = new NetworkCacheStream(accepted.GetStream());
                // Closing the socket itself with no linger time resets the connection.
                peer.Client.LingerState = new LingerOption(true, 0);
                peer.Client.Close();

                // After a reset the read must end in an IOException; a read that returned 0 would
                // fail ThrowsAsync.
                var read = Task.Run(() => stream.Read(new byte[16], 0, 16));
                Assert.True(await Task.WhenAny(read, Task.Delay(5000)) == read, "Read blocked after the peer reset");
                await Assert.ThrowsAsync<IOException>(() => read);
            }
            listener.Stop();
        }

        [Fact]
        public void TheHttpServerSendsAFileThenReleasesTheFileAndItsPort()
        {
            // A fresh directory is the repository, so the served file is unique to this run.
            string repository = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(repository);
            // The server joins the repository and the name with a backslash.
            string file = repository + "\\fw.bin";
            File.WriteAllText(file, "firmware");
            int port = FreePort();
            IHttpServerAgent agent = HttpServerAgentFactory.GetHttpServerAgent();
            agent.StartServer(new HttpServerBindingParams("127.0.0.1", port, 10, 100000, repository) { Address = "127.0.0.1" }, IPAddress.Loopback);

            string response;
            using (var client = new TcpClient("127.0.0.1", port))
            {
                client.GetStream().Write(Encoding.ASCII.GetBytes("GET /fw.bin HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n"));
                // ReadToEnd returns only when the server closes the connection, so this is the
                // whole response.
                response = new StreamReader(client.GetStream()).ReadToEnd();
            }
            agent.StopServer();

            // The body is exactly the 8 bytes of "firmware", after a Content-Length header giving
            // that count.
            Assert.EndsWith("Content-Length: 8\r\n\r\nfirmware", response);
            // Nothing holds the file open any more: Linux lists the process's open files in /proc.
            Assert.DoesNotContain(file, Directory.GetFiles("/proc/self/fd").Select(fd => new FileInfo(fd).LinkTarget));
            // Run closes the listening socket once it sees the shutdown, so the port binds again.
            var again = new TcpListener(IPAddress.Loopback, port);
            // The listening socket may close after StopServer returns, so binding is retried up to
            // 50 times, 100 ms apart. On the 51st failure the filter is false and the
            // SocketException fails the test.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    again.Start();
                    break;
                }
                catch (SocketException) when (attempt < 50)
                {
                    Thread.Sleep(100);
                }
            }
            again.Stop();
        }

        [Fact]
        public async Task AnHttpServerWhosePortIsTakenEndsItsRunAtOnce()
        {
            // taken keeps the port bound, so the server's own bind must fail.
            var taken = new TcpListener(IPAddress.Loopback, 0);
            taken.Start();
            var server = new HttpServer(new HttpServerBindingParams("127.0.0.1", ((IPEndPoint)taken.LocalEndpoint).Port) { Address = "127.0.0.1" });

            // Init comes before Run; the test expects Run to notice the unbound socket and return.
            server.Init(IPAddress.Loopback);

            var run = Task.Run(server.Run);
            // Run must finish within five seconds rather than loop on an unbound socket; awaiting
            // it then rethrows any exception it ended with.
            Assert.True(await Task.WhenAny(run, Task.Delay(5000)) == run, "Run went on with an unbound socket");
            await run;
            // The port is freed only after Run has ended, so it stays taken for the whole check.
            taken.Stop();
        }
    }
}
