/*
 * Contract for sending one TCP request to a device and waiting for it to reboot.
 */
using Fenvevo.Core.Adaptors;
using Fenvevo.Core.Adaptors.Tcp;


namespace Fenvevo.Device.Controllers.FirmwareController.DeviceCommunicator
{
    public interface IDeviceCommunicator 
    {
        
        TcpData TcpWriteData(TcpParams parameters, string data);

        void WaitReboot(string address);

    }
}
