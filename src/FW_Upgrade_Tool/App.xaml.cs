namespace FW_Upgrade_Tool
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using FW_Upgrade_Tool.Classes;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Loads the embedded assemblies and sets "SettingsFilepath" before StartupUri builds
        /// MainWindow, which reads it in a field initialiser.
        /// </summary>
        public App()
        {
            EmbeddedAssembly.Load("FW_Upgrade_Tool.log4net.dll", "log4net.dll");
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            string settingsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FW-Upgrade-Tool");
            Directory.CreateDirectory(settingsFolder);
            Properties["SettingsFilepath"] = Path.Combine(settingsFolder, "UserSettings.xml");
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            return EmbeddedAssembly.Get(args.Name);
        }
    }
}
