/*
 * Builds encrypted packages with FwpPackage, opens them with FirmwareFile and checks what it
 * reports. That covers the decrypted entries in archive order, the firmware list read from each
 * entry's VER_ lines, the development code, the master file name and whether the compatibility
 * check is skipped. A package whose magic differs only in its last character is expected to give
 * nothing at all.
 */
using System.IO;
using System.Linq;
using FW_Upgrade_Tool.Classes;
using Xunit;

namespace FW_Upgrade_Tool.Tests
{
    /// <summary>Job 4: a package is decrypted and its firmware list read.</summary>
    public class FirmwareFileTests
    {
        /// <summary>
        /// Three entries: two carry a VER_ line naming a type and a version, and CC_SKIP.ON is
        /// empty, so its presence alone must set SkipCompatibleCheck.
        /// </summary>
        private static string WritePackage(string magic) => FwpPackage.Write(Path.GetTempPath(), magic, "ALIAS_TEST", "1.00", "ABC",
            ("DL_PKG_CTRL.ABC", "VER\t1.0\nVER_S0\tABC_S0IS.C01.004\n"),
            ("DL_H1.ABC", "VER\t1.0\nVER_H1\tABC_H1XX.C02.010\n"),
            ("CC_SKIP.ON", ""));

        [Fact]
        public void DecryptsThePackageAndReadsItsFirmwareList()
        {
            var package = new FirmwareFile(WritePackage("4657504B"));

            Assert.Equal(new[] { "DL_PKG_CTRL.ABC", "DL_H1.ABC", "CC_SKIP.ON" }, package.DecryptedFiles.Select(f => f.Key));
            // The type is the text after VER_, e.g. S0 from VER_S0. CC_SKIP.ON has no such line
            // and adds no firmware.
            Assert.Equal(new[] { ("DL_PKG_CTRL.ABC", "S0", "ABC_S0IS.C01.004"), ("DL_H1.ABC", "H1", "ABC_H1XX.C02.010") },
                         package.PackageFwList.Select(f => (f.Name, f.Type, f.Version)));
            Assert.Equal("ABC", package.DevelopmentCode);
            // No entry of this name is in the package; only its ending matches the development
            // code ABC.
            Assert.Equal("DL_NWDL.ABC", package.ParentMasterFileName);
            Assert.True(package.SkipCompatibleCheck);
        }

        [Fact]
        public void AnEntryWithABlankVersionLineIsSkippedAndTheEntriesAfterItAreRead()
        {
            var package = new FirmwareFile(FwpPackage.Write(Path.GetTempPath(), "4657504B", "ALIAS_TEST", "1.00", "ABC",
                ("DL_A.ABC", "\nVER\t1.0\n"),
                ("DL_B.ABC", "VER\t1.0\n \n"),
                ("DL_H1.ABC", "VER\t1.0\nVER_H1\tABC_H1XX.C02.010\n"),
                ("CC_SKIP.ON", "")));

            Assert.Equal(new[] { "DL_A.ABC", "DL_B.ABC", "DL_H1.ABC", "CC_SKIP.ON" }, package.DecryptedFiles.Select(f => f.Key));
            // DL_A starts with an empty line and DL_B has a whitespace-only line, so neither adds
            // a version, yet DL_H1 after them still does.
            Assert.Equal(new[] { "ABC_H1XX.C02.010" }, package.PackageFwList.Select(f => f.Version));
            Assert.True(package.SkipCompatibleCheck);
        }

        [Fact]
        public void AFileWithAnotherMagicNumberGivesNoFiles()
        {
            var package = new FirmwareFile(WritePackage("4657504C"));

            // Nothing is decrypted, so the list stays empty and CC_SKIP.ON, though it is written
            // into the archive, is never seen.
            Assert.Empty(package.DecryptedFiles);
            Assert.Empty(package.PackageFwList);
            Assert.False(package.SkipCompatibleCheck);
        }
    }
}
