using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace FW_Upgrade_Tool.Cultures
{
    /// <summary>
    /// Keeps the list of interface languages installed beside the program and switches the language
    /// used by the bound UI.
    /// </summary>
    public class CultureResources
    {
        private static bool foundInstalledResources;
        private static List<CultureInfo> _supportedCultures = new List<CultureInfo>();
        public static List<CultureInfo> SupportedCultures { get { return _supportedCultures; } }

        static CultureResources()
        {
            // The static constructor runs once per AppDomain, so this flag only guards against a
            // second scan inside the same constructor run.
            if (!foundInstalledResources)
            {
                foreach (string dir in Directory.GetDirectories(AppDomain.CurrentDomain.BaseDirectory))
                {
                    try
                    {
                        var di = new DirectoryInfo(dir);
                        // Throws ArgumentException for a folder name that is not a culture name;
                        // the catch below skips such folders.
                        var ci = CultureInfo.GetCultureInfo(di.Name);
                        // A folder counts only if it holds the satellite assembly named after this
                        // executable, e.g. "de\FW-Upgrade-Tool.resources.dll".
                        if (di.GetFiles(Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location) + ".resources.dll").Length > 0)
                            _supportedCultures.Add(ci);
                    }
                    catch (ArgumentException) { } // if the dir is not a culture dir.
                }

                foundInstalledResources = true;
            }
        }

        public Resources GetResourceInstance()
        {
            return new Resources();
        }


        /// <summary>
        /// This is used for dynamically changing the resource language at runtime.
        /// </summary>
        public static ObjectDataProvider ResourceProvider
        {
            get
            {
                // Needs Application.Current and an ObjectDataProvider keyed "Resources" in
                // application resources; otherwise this stays null and Refresh below throws.
                if (_provider == null)
                    _provider = Application.Current.FindResource("Resources") as ObjectDataProvider;
                return _provider;
            }
        }

        private static ObjectDataProvider _provider;

        /// <summary>
        /// This method sets the static resource manager's culture and updates the resource provider (to which the bound UI is registered).
        /// The first call will need some time (lazy initialization), but after that it is just as fast as any other direct resource access.
        /// You can also set the Resources.Culture property directly from your code.
        /// If you need views showing other languages in parallel, you have to use resource managers from the .Net framework directly.
        /// </summary>
        /// <param name="culture">The new culture.</param>
        public static void ChangeCulture(CultureInfo culture)
        {
            // Contains compares by culture equality, so "de-DE" does not match an installed "de".
            if (_supportedCultures.Contains(culture))
            {
                Resources.Culture = culture;
            }
            else
            {
                bool match = false;
                foreach (CultureInfo supportedCulture in _supportedCultures)
                {
                    // Prefix match maps a specific culture onto an installed one, e.g. "de-AT"
                    // starts with "de". The first match in scan order wins.
                    if (culture.Name.StartsWith(supportedCulture.Name))
                    {
                        match = true;
                        culture = supportedCulture;
                        break;
                    }
                }

                if (match == true)
                {
                    Resources.Culture = culture;
                }
                else
                {
                    // With no installed match the UI falls back to the neutral resources under
                    // "en".
                    Resources.Culture = new CultureInfo("en");
                }
            }

            // Refresh re-creates the provider's object so bindings re-read strings under the new
            // culture.
            ResourceProvider.Refresh();
        }
    }
}
