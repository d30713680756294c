// Stand-in for the outside library Fenvevo.Core (adaptor interfaces), which no package registry serves.
using Fenvevo.Core.Adaptors.Snmp;
using Fenvevo.Core.Adaptors.Tcp;

namespace Fenvevo.Core.Adaptors.Interfaces
{
    public interface ISnmpAdaptor
    {
        SnmpData SendGet(SnmpTarget target, string oid);

        SnmpData SendGetNext(SnmpTarget target, string oid);
    }

    public interface ITcpAdaptor
    {
        /// <summary>Returns 0 when connected, another value otherwise.</summary>
        int Connect(TcpParams parameters);

        TcpData Write(string data);

        void Disconnect();
    }
}
