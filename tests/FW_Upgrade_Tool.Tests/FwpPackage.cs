/*
 * Builds a .fwp file on disk for the tests and returns the new path. It zips the named text
 * entries, pads the zip to whole AES blocks and derives a key from alias and version. It then
 * encrypts the zip and writes the magic, the length prefix, the header and the ciphertext.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace FW_Upgrade_Tool.Tests
{
    /// <summary>
    /// Writes a .fwp package in the tool's format: a 16-byte file header (magic "4657504B", header
    /// checksum, big-endian header length), a header (128-byte alias, 32-byte version, 4-byte
    /// development code), then a zip encrypted with AES-CBC under the key from alias and version.
    /// </summary>
    internal static class FwpPackage
    {
        public static string Write(string directory, string magic, string alias, string version, string developmentCode, params (string Name, string Text)[] files)
        {
            byte[] zip;
            using (var buffer = new MemoryStream())
            {
                // leaveOpen is true so buffer outlives the archive, whose disposal writes the
                // zip's central directory; ToArray must therefore come after this block.
                using (var archive = new ZipArchive(buffer, ZipArchiveMode.Create, true))
                {
                    foreach (var (name, text) in files)
                    {
                        using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                        {
                            writer.Write(text);
                        }
                    }
                }
                zip = buffer.ToArray();
            }
            // PaddingMode.None needs a whole number of 16-byte blocks, so the zip is zero-filled
            // up to one, e.g. 1000 bytes become 1008.
            Array.Resize(ref zip, (zip.Length + 15) / 16 * 16);

            var header = new byte[128 + 32 + 4];
            // Unused header bytes stay zero. A value longer than its field spills into the next
            // one, and CopyTo throws once it passes the end of the array.
            Encoding.ASCII.GetBytes(alias).CopyTo(header, 0);
            Encoding.ASCII.GetBytes(version).CopyTo(header, 128);
            Encoding.ASCII.GetBytes(developmentCode).CopyTo(header, 160);

            byte[] prefix = SHA256.HashData(Encoding.ASCII.GetBytes("KEY_PREFIX_PLACEHOLDER_" + alias));
            byte[] suffix = SHA256.HashData(Encoding.ASCII.GetBytes(version + "_KEY_SUFFIX_PLACEHOLDER"));
            // The first 8 bytes of each SHA-256 hash give 16 hex characters each, and their 32
            // ASCII bytes make an AES-256 key.
            string key = Convert.ToHexString(prefix, 0, 8) + Convert.ToHexString(suffix, 0, 8);
            using var aes = Aes.Create();
            aes.Key = Encoding.ASCII.GetBytes(key);
            // Zero IV and no padding; the zip already fills whole blocks.
            byte[] encrypted = aes.EncryptCbc(zip, new byte[16], PaddingMode.None);

            string path = Path.Combine(directory, Guid.NewGuid() + ".fwp");
            using (var file = File.Create(path))
            {
                file.Write(Encoding.ASCII.GetBytes(magic));
                // Six zero bytes, then the header length in two big-endian bytes: 164 is written
                // as 0x00, 0xA4. With an 8-character magic this makes the 16-byte file header.
                file.Write(new byte[] { 0, 0, 0, 0, 0, 0, (byte)(header.Length >> 8), (byte)header.Length });
                file.Write(header);
                file.Write(encrypted);
            }
            return path;
        }
    }
}
