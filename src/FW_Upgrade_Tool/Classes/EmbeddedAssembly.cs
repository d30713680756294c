/*
 * Loads assemblies stored as embedded resources of the running assembly and caches them by full
 * name so Get can return them later. Load first tries to load the resource bytes in memory. If
 * that throws, it writes the bytes to a file in the temp folder and loads that file instead,
 * reusing an existing file whose SHA-1 hash matches. Get returns an assembly only after Load has
 * added it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace FW_Upgrade_Tool.Classes
{
    public class EmbeddedAssembly
    {
        /// <summary>
        /// Shared cache keyed by Assembly.FullName; it is created by the first Load, so Get treats
        /// null as empty.
        /// </summary>
        static Dictionary<string, Assembly> dic = null;

        public static void Load(string embeddedResource, string fileName)
        {
            if (dic == null)
                dic = new Dictionary<string, Assembly>();

            byte[] assemblyBytes = null;
            Assembly asm = null;
            Assembly curAsm = Assembly.GetExecutingAssembly();

            using (Stream stm = curAsm.GetManifestResourceStream(embeddedResource))
            {
                if (stm == null)
                    throw new Exception(embeddedResource + " is not found in Embedded Resources.");

                assemblyBytes = new byte[(int)stm.Length];
                stm.Read(assemblyBytes, 0, (int)stm.Length);
                try
                {
                    // On success the temp-file path below is skipped; any exception here is
                    // swallowed and control falls through to it.
                    asm = Assembly.Load(assemblyBytes);
                    dic.Add(asm.FullName, asm);
                    return;
                }
                catch
                {
                }
            }

            bool fileOk = false;
            string tempFile = "";

            using (SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider())
            {
                // Hash rendered as uppercase hex with the dashes removed, e.g. bytes 0A 1B become
                // "0A1B".
                string fileHash = BitConverter.ToString(sha1.ComputeHash(assemblyBytes)).Replace("-", string.Empty);

                tempFile = Path.GetTempPath() + fileName;
                if (File.Exists(tempFile))
                {
                    byte[] tempFileBytes = File.ReadAllBytes(tempFile);
                    string tempFileHash = BitConverter.ToString(sha1.ComputeHash(tempFileBytes)).Replace("-", string.Empty);

                    // Equal hashes mean the existing temp file already holds these bytes, so it is
                    // loaded without rewriting.
                    if (fileHash == tempFileHash)
                    {
                        fileOk = true;
                    }
                    else
                    {
                        fileOk = false;
                    }
                }
                else
                {
                    fileOk = false;
                }
            }

            if (!fileOk)
            {
                File.WriteAllBytes(tempFile, assemblyBytes);
            }

            asm = Assembly.LoadFile(tempFile);
            dic.Add(asm.FullName, asm);
        }

        public static Assembly Get(string assemblyFullName)
        {
            // Returns null both before any Load and for a name that was never loaded.
            if (dic == null || dic.Count == 0)
                return null;

            if (dic.ContainsKey(assemblyFullName))
                return dic[assemblyFullName];

            return null;
        }
    }
}
