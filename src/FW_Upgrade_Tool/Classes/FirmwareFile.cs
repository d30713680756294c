using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using System.Text;
using System.Security.Cryptography;

namespace FW_Upgrade_Tool.Classes
{
    /// <summary>
    /// Reads an encrypted .fw package in the constructor and exposes its decrypted entries, the
    /// versions from its DL_ files and the compatibility-skip flag. A package that cannot be read
    /// leaves the lists empty instead of throwing.
    /// </summary>
    public class FirmwareFile
    {
        public class PackageFirmware
        {
            public string Name { get; set; }
            public string Type { get; set; }
            public string Version { get; set; }
        }

        // So that we don't pass this to every method. These are low level properties.
        private const string MagicNumber = "4657504B"; // ascii: FWPK
        private const string ConstantPrefix = "KEY_PREFIX_PLACEHOLDER_"; // for the common key calculation.
        private const string ConstantSuffix = "_KEY_SUFFIX_PLACEHOLDER"; // for the common key calculation.

        private const string SkipCompatibleCheckFileName = "CC_SKIP.ON";

        public string FilePath { get; private set; }
        public List<KeyValuePair<string, byte[]>> DecryptedFiles { get; private set; }
        public List<KeyValuePair<string, string>> FwVersionsFromFile { get; private set; }
        public List<PackageFirmware> PackageFwList { get; private set; }
        public string DevelopmentCode { get; private set; }
        public string ParentMasterFileName => $"DL_NWDL.{DevelopmentCode}";
        public bool SkipCompatibleCheck { get; private set; }

        public FirmwareFile(string filepath)
        {
            this.FilePath = filepath;
            this.FwVersionsFromFile = new List<KeyValuePair<string, string>>();
            this.DecryptedFiles = new List<KeyValuePair<string, byte[]>>();
            this.PackageFwList = new List<PackageFirmware>();
            // Stays "XXX" when decryption fails before the header is parsed, or when the header is
            // too short to hold the 4-byte developer code.
            DevelopmentCode = "XXX";
            SkipCompatibleCheck = false;

            // This decrypts the whole .fw file and fills the properties.
            GetDecryptedFwFiles(this.FilePath);
        }

 
        /// <summary>
        /// Only trailing 0x00 bytes are removed, so embedded nulls and other trailing characters
        /// stay. Example: {0x41,0x42,0x00,0x00} gives "AB". An all-null array gives an empty
        /// string, and arrays shorter than 2 bytes give null.
        /// </summary>
        public static string TrimNullBytes(byte[] bytes)
        {
            if (bytes.Length > 1)
            {
                // Find the last non-null byte:
                int i = bytes.Length - 1;

                while (i >= 0 && bytes[i].Equals(0x00))
                {
                    i--;
                }

                byte[] final = new byte[i + 1];
                Array.Copy(bytes, final, i + 1);

                return Encoding.Default.GetString(final);
            }

            return null;
        }

        private byte[] DecryptFwFile(string filepath)
        {
            try
            {
                using (FileStream fwfile = new FileStream(filepath, FileMode.Open, FileAccess.Read))
                {
                    // Read FW PACKAGE HEADER
                    byte[] fileHeader = new byte[16];

                    // The 16-byte file header holds 8 magic bytes and two 4-byte fields. The field
                    // at bytes 12..15 is taken as the length of the header that follows.
                    if (fwfile.Read(fileHeader, 0, fileHeader.Length) != fileHeader.Length)
                    {
                        return null;
                    }

                    // Get the length of header in encrypted file ...
                    byte[] buffer = new byte[4];
                    Array.Copy(fileHeader, 12, buffer, 0, buffer.Length);

                    if (BitConverter.IsLittleEndian)
                    {
                        // this is for BinaryPrimitives.ReadUInt32BigEndian(buffer) ...
                        buffer = buffer.Reverse().ToArray();
                    }

                    // Big-endian example: bytes 00 00 00 A4 give 164. Values of 2^31 and above
                    // turn negative here, the array allocation then throws, and the catch returns
                    // null.
                    int headerLength = (int)BitConverter.ToUInt32(buffer, 0);

                    // ... and read that header.
                    byte[] header = new byte[headerLength];

                    // GetCommonKey needs at least 160 bytes here (128 alias + 32 version) and 164
                    // to also read the developer code.
                    if (fwfile.Read(header, 0, header.Length) != header.Length)
                    {
                        return null;
                    }

                    string key = GetCommonKey(fileHeader, header);

                    if (string.IsNullOrEmpty(key))
                    {
                        return null;
                    }

                    // handing over the secure key to get plain bytes from decrypted ZIP ...
                    using (Aes aes = Aes.Create())
                    {
                        // CBC = Cipher Block Chaining. When feasible, ECB should not be used.
                        aes.Padding = PaddingMode.None;
                        aes.Mode = CipherMode.CBC;

                        // The key is the 32-character hex text, not the 16 raw bytes, so AES gets
                        // a 32-byte (AES-256) key.
                        aes.Key = Encoding.Default.GetBytes(key);
                        aes.IV = new byte[16];  // all zero, weak IV.

                        ICryptoTransform dec = aes.CreateDecryptor(aes.Key, aes.IV);    // just a little encapsulation.
                        using (MemoryStream msEnc = new MemoryStream())
                        {
                            using (CryptoStream msDec = new CryptoStream(msEnc, dec, CryptoStreamMode.Write))
                            {
                                // Read the whole fw file. CryptoStreams manage this requirements their own.
                                byte[] bytesRead = new byte[4096];
                                int count;
                                while ((count = fwfile.Read(bytesRead, 0, bytesRead.Length)) > 0)
                                {
                                    msDec.Write(bytesRead, 0, count);
                                }
                            }

                            // Read only after the CryptoStream is disposed, because disposal
                            // writes the final block. ToArray still works on a MemoryStream that
                            // has been disposed along with it.
                            byte[] decbytes = msEnc.ToArray();

                            // Finally check whether this is a valid .zip result by looking at the magic number first.
                            if (decbytes[0] == 0x50 && decbytes[1] == 0x4B && decbytes[2] == 0x03 && decbytes[3] == 0x04)
                            {
                                return decbytes;
                            }
                        }
                    }
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private string GetCommonKey(byte[] fileHeader, byte[] header)
        {
            int position = 0;

            // Magic number check first ...
            byte[] magicNumberBuffer = new byte[8];

            if (fileHeader.Length >= position + magicNumberBuffer.Length)
            {
                Array.Copy(fileHeader, position, magicNumberBuffer, 0, magicNumberBuffer.Length);
                position += magicNumberBuffer.Length;

                // The 8 bytes must equal the ASCII characters of the MagicNumber text itself, not
                // the 4 bytes it spells in hex.
                if (!magicNumberBuffer.SequenceEqual(Encoding.Default.GetBytes(MagicNumber)))
                {
                    return null;
                }
            }
            else
            {
                return null;
            }

            // Header CHECK SUM -- not used
            byte[] checksumBuffer = new byte[4];

            if (fileHeader.Length >= position + checksumBuffer.Length)
            {
                Array.Copy(fileHeader, position, checksumBuffer, 0, checksumBuffer.Length);
                position += checksumBuffer.Length;
            }
            else
            {
                return null;
            }

            // File CHECK SUM -- not used
            byte[] compCsmBuffer = new byte[4];

            if (fileHeader.Length >= position + compCsmBuffer.Length)
            {
                Array.Copy(fileHeader, position, compCsmBuffer, 0, compCsmBuffer.Length);
                position += compCsmBuffer.Length;
            }
            else
            {
                return null;
            }

            // for calculating the common key.
            // File Alias (fixed 128byte)
            position = 0;

            byte[] fileAliasBuffer = new byte[128];

            if (header.Length >= position + fileAliasBuffer.Length)
            {
                Array.Copy(header, position, fileAliasBuffer, 0, fileAliasBuffer.Length);
                position += fileAliasBuffer.Length;
            }
            else
            {
                return null;
            }

            // Character string + Line feed
            string fileAlias = TrimNullBytes(fileAliasBuffer);

            // Version (fixed 32byte)
            byte[] versionBuffer = new byte[32];

            if (header.Length >= position + versionBuffer.Length)
            {
                Array.Copy(header, position, versionBuffer, 0, versionBuffer.Length);
                position += versionBuffer.Length;
            }
            else
            {
                return null;
            }

            string fwVersion = TrimNullBytes(versionBuffer);

            // Developer Code (fixed 4byte)
            byte[] devVersionBuffer = new byte[4];

            if (header.Length >= position + devVersionBuffer.Length)
            {
                Array.Copy(header, position, devVersionBuffer, 0, devVersionBuffer.Length);
                position += devVersionBuffer.Length;

                // 半角3文字・ヌル文字 (0x20,0x20,0x20,0x00)
                DevelopmentCode = TrimNullBytes(devVersionBuffer);
            }

            // The key depends on the alias and version from the header. Changing either constant
            // or the string encoding changes every key.
            string constantprefix = ConstantPrefix + fileAlias;
            string constantsuffix = fwVersion + ConstantSuffix;

            // Using the two constants for calculating a secure key ...
            byte[] byteprefix = new byte[32];
            byte[] bytesuffix = new byte[32];

            using (SHA256 mySHA256 = SHA256.Create())
            {
                byteprefix = mySHA256.ComputeHash(Encoding.Default.GetBytes(constantprefix));
                bytesuffix = mySHA256.ComputeHash(Encoding.Default.GetBytes(constantsuffix));
            }

            // 8 bytes of SHA-256(prefix + alias) followed by 8 bytes of SHA-256(version + suffix).
            // This gives 16 bytes, or 32 uppercase hex characters once the dashes are removed.
            byte[] finalkey = new byte[16];

            // Get the first 8 bytes...
            Array.Copy(byteprefix, 0, finalkey, 0, 8);
            // plus the first 8 bytes of the suffix.
            Array.Copy(bytesuffix, 0, finalkey, 8, 8);

            // return the common key as a hexadecimal string.
            return BitConverter.ToString(finalkey).Replace("-", "");
        }

        private void GetDecryptedFwFiles(string filepath)
        {
            byte[] decbytes = DecryptFwFile(filepath);

            if (decbytes != null)
            {
                using (MemoryStream ms = new MemoryStream(decbytes))
                {
                    try
                    {
                        // .fw files contain an encrypted .zip file. The decrypted archive is read
                        // like this:
                        using (ZipArchive archive = new ZipArchive(ms))
                        {
                            foreach (ZipArchiveEntry entry in archive.Entries)
                            {
                                using (MemoryStream binaryContent = new MemoryStream())
                                {
                                    using (Stream entryStream = entry.Open())
                                    {
                                        entryStream.CopyTo(binaryContent);
                                    }

                                    // entry.Name has no folder path, so entries with the same name
                                    // in different folders are all added under that name.
                                    DecryptedFiles.Add(new KeyValuePair<string, byte[]>(entry.Name, binaryContent.ToArray()));
                                }

                                // Files named DL_<type>.<devCode> carry the firmware versions in their VER lines.
                                Match match = Regex.Match(entry.Name, @"^DL_(?<type>.+?)\.(?<devCode>.+?)$");

                                if (match.Success)
                                {
                                    // Opens the entry a second time. This works because the
                                    // archive is opened read-only.
                                    using (StreamReader sr = new StreamReader(entry.Open()))
                                    {
                                        string line;
                                        int lineCount = 0;
                                        // Only the first two lines are read, so each matching
                                        // entry adds at most one version. The third line always
                                        // breaks.
                                        while ((line = sr.ReadLine()) != null)
                                        {
                                            IEnumerable<string> words = Regex.Split(line, @"\s+").Where(s => s != string.Empty);

                                            if (lineCount == 0)
                                            {
                                                // all the VER lines are sequenced and starting a line with "VER".
                                                if ("VER".Equals(words.ElementAtOrDefault(0)))
                                                {
                                                    // pointer moves down in this particular file ...
                                                }
                                                else
                                                {
                                                    break;
                                                }
                                            }
                                            else if (lineCount == 1)
                                            {
                                                // The first VER line is followed by a VER_<type> line with the version.
                                                if (words.ElementAtOrDefault(0)?.StartsWith("VER_") != true)
                                                {
                                                    break;
                                                }

                                                string type = match.Groups["type"].Value;

                                                // PKG_CTRL is a special catch-all case:
                                                // So instead of having PKG_CTRL as the type we take the type from the VER_ line.
                                                if (type.Equals("PKG_CTRL"))
                                                {
                                                    // Example: "VER_FOO 1.2" gives type "FOO". A bare
                                                    // "VER_" gives an empty type and is dropped below.
                                                    type = words.ElementAtOrDefault(0).Substring(4); // remove 'VER_'. 
                                                }

                                                string version = words.ElementAtOrDefault(1);

                                                if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(version))
                                                {
                                                    break;
                                                }

                                                FwVersionsFromFile.Add(new KeyValuePair<string, string>(type, version));

                                                PackageFwList.Add(new PackageFirmware()
                                                {
                                                    Name = entry.Name,
                                                    Type = type,
                                                    Version = version,
                                                });
                                            }
                                            else
                                            {
                                                break;
                                            }

                                            lineCount++;
                                        }
                                    }
                                }

                                // This is an exact, case-sensitive name match. The entry's content
                                // is not looked at.
                                if (entry.Name.Equals(SkipCompatibleCheckFileName))
                                {
                                    SkipCompatibleCheck = true;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // A package that fails part way counts as one that does not decrypt, so
                        // the caller shows its error instead of using part of it.
                        DecryptedFiles.Clear();
                    }
                }
            }

            decbytes = null;
        }
    }
}
