/*
 * Contract for firmware upgrades: upgrade one or many targets from a source or a prepared
 * Firmware, optionally forcing IPv4, and build a Firmware from a source, optionally with version
 * strings. Finish and progress are reported through events whose delegate types belong to
 * FirmwareController. It also covers setup from an installation and SOAP parameters, device type
 * detection and an asynchronous upgrade request.
 */
using FW_Upgrade_Tool.Classes;

using Fenvevo.Core.Adaptors.Soap;

using System.Threading.Tasks;


namespace Fenvevo.Device.Controllers.FirmwareController
{
    public interface IFirmwareController
    {
        void Upgrade(UpgradeSource source, UpgradeTarget target);

        void Upgrade(UpgradeSource source, UpgradeTarget[] targets);

        void Upgrade(Firmware firmware, UpgradeTarget[] targets);
        void Upgrade(Firmware firmware, UpgradeTarget[] targets, bool forceIPv4);

        Firmware GetFirmware(UpgradeSource source);

        event FirmwareController.FinishEventHandler FinishReport;

        event FirmwareController.ProgressEventHandler ProgressReport;

        Firmware GetFirmware(UpgradeSource source,
                                    string ElatecBixFirmwareVersion,
                                    string ElatecBixApplicationVersion);
        void CreateSourceAndTarget(FirmwareInstallation firmwareInstallation,
                                           SoapParams soapParams);
        void DetermineDeviceType();
        Task<UpgradeResult> SendUpgradeRequest();
    }
}
