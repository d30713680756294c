// Stand-in for the outside library Fenvevo.Core (adaptor factory), which no package registry serves.
using Fenvevo.Core.Adaptors.Interfaces;
using Fenvevo.Core.Adaptors.Snmp;
using Fenvevo.Core.Adaptors.Tcp;

namespace Fenvevo.Core.Adaptors
{
    public sealed class AdaptorFactory
    {
        public static AdaptorFactory Instance { get; } = new AdaptorFactory();

        private AdaptorFactory()
        {
        }

        public ISnmpAdaptor GetSnmpAdaptor()
        {
            return new NetSnmpAdaptor();
        }

        public ITcpAdaptor GetTcpAdaptor()
        {
            return new TcpAdaptor();
        }
    }
}
