// Stand-in for the outside library ICSharpCode.Core, which no package registry serves.
using System.IO;

namespace ICSharpCode.Core
{
    public class CoreStartup
    {
        /// <summary>applicationName is not used by this stand-in.</summary>
        public CoreStartup(string applicationName)
        {
        }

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
