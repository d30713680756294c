using Fenvevo.Core.Services.Soap.FeatureExtention.FirmwareUpgrade;

namespace Fenvevo.Device.Controllers.FirmwareController.Upgraders
{
    /// <summary>
    /// Structure with update information used in Firmware controller internally
    /// </summary>
    public struct DownloadStatusResult
    {
        public RESULT_CODE_TYPE Result;
        public STATUS_TYPE Status;
    }

    /// <summary>
    /// Result of one firmware update, tagged with an Id.
    /// </summary>
    public struct FirmwareUpdateResult
    {

        public int Id;

        public RESULT_CODE_TYPE Result;

    }
}
