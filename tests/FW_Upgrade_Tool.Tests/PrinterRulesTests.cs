/*
 * Tests static rules in FirmwareInstallation and NetworkPrinter that need no printer. They split a
 * version string into its parts, decide whether the device's version is newer and find versions a
 * printer did not report. They also check and convert IPv4 addresses and choose which modules a
 * printer still needs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using FW_Upgrade_Tool.Classes;
using Xunit;
using static FW_Upgrade_Tool.Classes.FirmwareInstallation;

namespace FW_Upgrade_Tool.Tests
{
    /// <summary>Jobs 5, 6 and 7: the rules under checking a printer and confirming the install.</summary>
    public class PrinterRulesTests
    {
        /// <summary>
        /// By these cases the first character of the type decides the split. Digit 8 and letter B
        /// keep all four characters, and 9 keeps three and leaves one as customer type. H keeps two
        /// and drops the rest, and S keeps two and leaves two.
        /// </summary>
        [Theory]
        [InlineData("2V0_8012.C01.002", "8012", "")]
        [InlineData("2V0_B0XY.R01.002", "B0XY", "")]
        [InlineData("2V0_90XY.C01.002", "90X", "Y")]
        [InlineData("2V0_H1XY.C01.002", "H1", "")]
        [InlineData("2V0_S0IS.C01.002", "S0", "IS")]
        public void ParseSplitsTheTypeByItsFirstCharacter(string version, string type, string customerType)
        {
            FirmwareVersionDetails details = FirmwareVersionDetails.Parse(version);

            // DevCode is the part before the underscore, and ReleaseType is the single character
            // at index 9, e.g. C in 2V0_S0IS.C01.002.
            Assert.Equal(("2V0", type, customerType, version.Substring(9, 1)), (details.DevCode, details.Type, details.CustomerType, details.ReleaseType));
        }

        /// <summary>
        /// The second argument is the device's version. It counts as newer when its development
        /// number is higher, or equal with a serial at least as high, so C02.005 against C02.005
        /// gives true. An unreadable device version gives false.
        /// </summary>
        [Theory]
        [InlineData("2V0_S0IS.C01.009", "2V0_S0IS.C02.001", true)]
        [InlineData("2V0_S0IS.C02.001", "2V0_S0IS.C01.009", false)]
        [InlineData("2V0_S0IS.C02.005", "2V0_S0IS.C02.005", true)]
        [InlineData("2V0_S0IS.C02.006", "2V0_S0IS.C02.005", false)]
        [InlineData("2V0_S0IS.C02.006", "unreadable", false)]
        public void IsDeviceFirmwareNewerComparesDevelopmentVersionThenSerial(string fromFile, string fromDevice, bool newer)
        {
            Assert.Equal(newer, IsDeviceFirmwareNewer(fromFile, fromDevice));
        }

        [Fact]
        public void CheckFwVersionsListsTheVersionsThePrinterDoesNotReport()
        {
            var installed = new List<FirmwareInformation>
            {
                new FirmwareInformation { NewVersion = "2V0_S0IS.C02.006" },
                new FirmwareInformation { NewVersion = "2V0_H1XY.C01.003" },
            };

            // The printer reports H1XY.C01.002, not the C01.003 just installed, so only that
            // version comes back; S0IS matches exactly.
            Assert.Equal(new[] { "2V0_H1XY.C01.003" }, CheckFwVersions(installed, new List<string> { "2V0_S0IS.C02.006", "2V0_H1XY.C01.002" }));
        }

        [Fact]
        public void AddressesAreCheckedResolvedAndCounted()
        {
            // The unspecified and broadcast addresses are rejected, and so is a host name.
            Assert.False(IsValidIpAddress("0.0.0.0"));
            Assert.False(IsValidIpAddress("255.255.255.255"));
            Assert.False(IsValidIpAddress("printer"));
            Assert.True(IsValidIpAddress("127.0.0.1"));
            // GetIpAddressFromString resolves a host name, which IsValidIpAddress refuses.
            Assert.Equal(IPAddress.Loopback, GetIpAddressFromString("localhost"));
            Assert.Equal(0x7F000102u, IPAddressToUInt32(IPAddress.Parse("127.0.1.2")));
            Assert.Equal(IPAddress.Parse("127.0.1.3"), UInt32ToIPAddress(0x7F000103u));
        }

        [Fact]
        public void APrinterKeepsTheNewerModulesOrAllWhenTheCheckIsSkipped()
        {
            var modules = new List<FirmwareInformation>
            {
                new FirmwareInformation { Name = "DL_S0.2V0", InstalledVersion = "2V0_S0IS.C02.005", NewVersion = "2V0_S0IS.C02.006" },
                new FirmwareInformation { Name = "DL_H1.2V0", InstalledVersion = "2V0_H1XY.C01.003", NewVersion = "2V0_H1XY.C01.003" },
            };

            var printer = new NetworkPrinter(IPAddress.Loopback, modules);
            var skipping = new NetworkPrinter(IPAddress.Loopback, modules, true);

            // H1's new version equals its installed one, so only S0 is kept; with true as the
            // third constructor argument both stay.
            Assert.Equal(new[] { "DL_S0.2V0" }, printer.FwToInstall.Select(f => f.Name));
            Assert.Equal(new[] { "DL_S0.2V0", "DL_H1.2V0" }, skipping.FwToInstall.Select(f => f.Name));
            // Nothing here fills in the product name, so it stays null.
            Assert.Null(printer.ProductName);
        }
    }
}
