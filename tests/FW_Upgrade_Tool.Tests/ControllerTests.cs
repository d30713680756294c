using System;
using System.IO;
using Fenvevo.Device.Controllers.FirmwareController;
using Fenvevo.Device.Controllers.FirmwareController.Upgraders;
using Xunit;

namespace FW_Upgrade_Tool.Tests
{
    /// <summary>Jobs 9 and 10: the controller's firmware sources and the upgrader it picks.</summary>
    public class ControllerTests
    {
        [Fact]
        public void CreateGivesAnUpgraderOnlyForAWsdlOrPrescribeFirmware()
        {
            Assert.IsType<TelbeliaFirmwareUpgrader>(FirmwareUpgrader.Create(new Firmware { Type = Firmware.FIRMWARE_TYPE_WSDL }, "model", false));
            Assert.IsType<TelbeliaFirmwareUpgrader>(FirmwareUpgrader.Create(new Firmware { Type = Firmware.FIRMWARE_TYPE_PRESCRIBE }, "model", true));
            Assert.Null(FirmwareUpgrader.Create(null, "model", false));
            Assert.Null(FirmwareUpgrader.Create(new Firmware(), "model", false));
            Assert.Null(FirmwareUpgrader.Create(new Firmware { Type = "Other" }, "model", false));
        }

        [Fact]
        public void GetFirmwareReadsABixFileAsCardReaderFirmwareAndAnyOtherPathAsBare()
        {
            IFirmwareController controller = FirmwareController.GetController();
            string bix = Path.Combine(Path.GetTempPath(), "reader.bix");

            Firmware cardReader = controller.GetFirmware(new UpgradeSource(bix));
            Firmware bare = controller.GetFirmware(new UpgradeSource(Path.Combine(Path.GetTempPath(), "package.fwp")));

            Assert.Equal((FirmwareType.CardReader, bix), (cardReader.Category, cardReader.FirmwareFileInfo.FullName));
            Assert.Equal((null, null, FirmwareStatus.FileDoesNotExist), (bare.Category, bare.FirmwareFileInfo, bare.Status));
        }

        [Theory]
        [InlineData("http://127.0.0.1/package.fwp")]
        [InlineData("https://127.0.0.1/package.fwp")]
        public void GetFirmwareRefusesARemoteSource(string location)
        {
            Assert.Throws<NotSupportedException>(() => FirmwareController.GetController().GetFirmware(new UpgradeSource(location, "user", "password")));
        }
    }
}
