/*
 * Keeps the base address given at construction in a private field.
 */
namespace Fenvevo.Device.Controllers.FirmwareController.HttpsServer
{
    public class BaseParamsHTTPS
    {
        string baseAddress;

        public BaseParamsHTTPS(string baseAddress)
        {
            this.baseAddress = baseAddress;
        }
    }

}
