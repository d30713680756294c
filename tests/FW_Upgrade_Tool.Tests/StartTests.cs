/*
 * Checks start-up resources. The shipped languages must be de and en, each naming a licence RTF
 * embedded in the tool, and the embedded log4net must load and be found by its full name.
 */
using System.Linq;
using System.Reflection;
using FW_Upgrade_Tool.Classes;
using FW_Upgrade_Tool.Cultures;
using Xunit;

namespace FW_Upgrade_Tool.Tests
{
    /// <summary>Jobs 1, 2 and 11: the languages beside the program, their licences, embedded assemblies.</summary>
    public class StartTests
    {
        [Fact]
        public void EveryInstalledLanguageNamesAnEmbeddedLicence()
        {
            Assembly tool = typeof(CultureResources).Assembly;

            Assert.Equal(new[] { "de", "en" }, CultureResources.SupportedCultures.Select(c => c.Name).OrderBy(n => n));
            foreach (var culture in CultureResources.SupportedCultures)
            {
                // Setting the culture makes MSG_S1001_P3 come from that language, and its value
                // forms the licence resource name.
                Cultures.Resources.Culture = culture;
                Assert.Contains($"FW_Upgrade_Tool.Resources.License_{Cultures.Resources.MSG_S1001_P3}.rtf", tool.GetManifestResourceNames());
            }
            // Resets the shared culture so later tests do not run in the last language of the
            // loop.
            Cultures.Resources.Culture = null;
        }

        [Fact]
        public void TheEmbeddedLog4netLoadsAndResolvesByName()
        {
            EmbeddedAssembly.Load("FW_Upgrade_Tool.log4net.dll", "log4net.dll");

            // Get finds the loaded assembly by the full name of the log4net these tests reference.
            Assembly loaded = EmbeddedAssembly.Get(typeof(log4net.LogManager).Assembly.FullName);

            Assert.Equal("log4net", loaded.GetName().Name);
        }
    }
}
