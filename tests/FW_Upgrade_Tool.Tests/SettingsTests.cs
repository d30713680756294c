/*
 * Checks that UserSettings saves to and reads from an XML file, including defaults for missing
 * elements and a missing file. It also checks that a password encrypted with the shared secret key
 * decrypts back.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using FW_Upgrade_Tool.Classes;
using FW_Upgrade_Tool.Resources;
using Xunit;

namespace FW_Upgrade_Tool.Tests
{
    /// <summary>Jobs 2 and 3: the settings file and the saved passwords.</summary>
    public class SettingsTests
    {
        /// <summary>
        /// A new name on each call keeps the tests from reading each other's files.
        /// </summary>
        private static string TempFile() => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

        [Fact]
        public void SavedSettingsReadBackUnchanged()
        {
            string file = TempFile();
            // Most values differ from the defaults the next test expects, e.g. 8443 not 443 and
            // AES-256 not AES-128, so a read that fell back on defaults would show.
            var settings = new UserSettings
            {
                SV001 = "de", SV002 = "v3", SV003 = "private", SV004 = "operator", SV005 = false,
                SV006 = "a", SV007 = "SHA-512", SV008 = false, SV009 = "b", SV010 = "AES-256", SV011 = 8443,
            };
            settings.SaveToFile(file);

            // ReadFromFile returns the settings it read; here it is called on a fresh instance.
            UserSettings read = new UserSettings().ReadFromFile(file);

            Assert.Equal(("de", "v3", "private", "operator", (bool?)false, "a", "SHA-512", (bool?)false, "b", "AES-256", (int?)8443),
                         (read.SV001, read.SV002, read.SV003, read.SV004, read.SV005, read.SV006, read.SV007, read.SV008, read.SV009, read.SV010, read.SV011));
        }

        [Fact]
        public void AFileThatLacksElementsIsReadWithDefaultsAndRewrittenComplete()
        {
            string file = TempFile();
            // Only SV001 is present, and the other ten elements are absent.
            File.WriteAllText(file, "<?xml version=\"1.0\"?><UserSettings><SV001>de</SV001></UserSettings>");

            UserSettings read = new UserSettings().ReadFromFile(file);

            Assert.Equal(("de", "v1v2c", "public", (int?)443, "SHA-224", "AES-128"), (read.SV001, read.SV002, read.SV003, read.SV011, read.SV007, read.SV010));
            // Reading rewrites the file with all eleven SV elements.
            Assert.Equal(11, XDocument.Load(file).Root.Elements().Count());
        }

        [Fact]
        public void AMissingFileThrows()
        {
            // The name is new, so no such file exists.
            Assert.Throws<FileNotFoundException>(() => new UserSettings().ReadFromFile(TempFile()));
        }

        [Fact]
        public void APasswordEncryptedWithTheSecretKeyDecryptsBack()
        {
            string encrypted = FirmwareInstallation.AesEncryptString(VariableResources.SECRET_KEY, "pass phrase 1");

            // Encryption must change the text, and decrypting with the same key must restore it.
            Assert.NotEqual("pass phrase 1", encrypted);
            Assert.Equal("pass phrase 1", FirmwareInstallation.AesDecryptString(VariableResources.SECRET_KEY, encrypted));
        }
    }
}
