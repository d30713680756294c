// Stand-in for the outside library ICSharpCode.Core, which no package registry serves.
using System.IO;

namespace ICSharpCode.Core
{
    public class CoreStartup
    {
        public CoreStartup(string applicationName)
        {
            ApplicationName = applicationName;
        }

        public string ApplicationName { get; }
        public string ConfigDirectory { get; set; }
        public string DataDirectory { get; set; }

        /// <summary>Creates the configuration and data folders.</summary>
        public void StartCoreServices()
        {
            Directory.CreateDirectory(ConfigDirectory);
            Directory.CreateDirectory(DataDirectory);
        }
    }
}
