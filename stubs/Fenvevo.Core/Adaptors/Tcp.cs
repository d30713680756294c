// Stand-in for the outside library Fenvevo.Core (TCP adaptor), which no package registry serves.
using System;
using System.Net.Sockets;
using System.Text;
using Fenvevo.Core.Adaptors.Interfaces;

namespace Fenvevo.Core.Adaptors.Tcp
{
    public class TcpParams
    {
        public TcpParams(string address)
        {
            Address = address;
            Port = 9100;
            Timeout = 5000;
        }

        public string Address { get; set; }

        /// <summary>The printer's raw port unless set.</summary>
        public int Port { get; set; }

        /// <summary>Connect and send timeout in milliseconds.</summary>
        public int Timeout { get; set; }
    }

    public class TcpData
    {
        /// <summary>0 when the data was sent, another value otherwise.</summary>
        public int ErrorStatus { get; set; }
    }

    internal sealed class TcpAdaptor : ITcpAdaptor
    {
        private TcpClient client;

        public int Connect(TcpParams parameters)
        {
            client = new TcpClient();
            try
            {
                if (!client.ConnectAsync(parameters.Address, parameters.Port).Wait(parameters.Timeout))
                {
                    Disconnect();
                    return 1;
                }
                client.SendTimeout = parameters.Timeout;
                return 0;
            }
            catch (Exception)
            {
                Disconnect();
                return 1;
            }
        }

        public TcpData Write(string data)
        {
            var result = new TcpData();
            try
            {
                byte[] bytes = Encoding.ASCII.GetBytes(data);
                client.GetStream().Write(bytes, 0, bytes.Length);
                client.GetStream().Flush();
            }
            catch (Exception)
            {
                result.ErrorStatus = 1;
            }
            return result;
        }

        public void Disconnect()
        {
            client?.Close();
            client = null;
        }
    }
}
