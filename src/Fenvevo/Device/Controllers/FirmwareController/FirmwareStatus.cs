/*
 * Result codes for firmware file checks: success, missing file, stream error, invalid file.
 */
namespace Fenvevo.Device.Controllers.FirmwareController
{
    public enum FirmwareStatus
    {
        Ok = 0,
        FileDoesNotExist = 1,
        InputStreamError = 2,
        InvalidFile = 3
    }
}
