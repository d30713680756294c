/*
 * Builds device communicators; each call returns a new DeviceCommunicator, which holds no state of
 * its own.
 */
using Fenvevo.Device.Controllers.FirmwareController.DeviceCommunicator;

namespace Fenvevo.Device.Controllers.FirmwareController.DeviceCommunicator
{
    public class DeviceCommunicatorFactory
    {
        /// <summary>
        /// Returns device accessor
        /// </summary>
        public static IDeviceCommunicator GetDeviceAccessor()
        {
            return new DeviceCommunicator();
        }
    }
}
