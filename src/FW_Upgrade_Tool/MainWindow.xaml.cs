/*
 * Builds the application's first window. The constructor creates the shared FirmwareInstallation,
 * stores it in application properties under "CurrentInstance", restores the saved UI language and
 * applies it, then starts the core services and log4net. The window shows a license text and a
 * layout direction that follow the current culture. Picking a language in the combo box switches
 * the culture, writes it to the settings file and reloads both. Agreeing swaps the window content
 * for the shared instance's device selection screen, and disagreeing shuts the application down.
 */
namespace FW_Upgrade_Tool
{
    using FW_Upgrade_Tool.Classes;
    using FW_Upgrade_Tool.Cultures;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;

    using ICSharpCode.Core;

    using log4net;
    using log4net.Config;

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds the same object that is stored under "CurrentInstance" in application properties,
        /// which the screens read to share one installation state.
        /// </summary>
        private FirmwareInstallation ApplicationInstance { get; set; }
        /// <summary>
        /// Field initializers run before the constructor, so "SettingsFilepath" must already be in
        /// application properties when the window is created; a missing key or a non-string value
        /// leaves this null.
        /// </summary>
        private readonly string UserSettingsFilePath = Application.Current.Properties["SettingsFilepath"] as string;

        public MainWindow()
        {
            // Properties.Add throws if "CurrentInstance" is already present, so only one
            // MainWindow can be constructed per application.
            Application.Current.Properties.Add("CurrentInstance", new FirmwareInstallation());
            ApplicationInstance = Application.Current.Properties["CurrentInstance"] as FirmwareInstallation;

            // Settings must be loaded before the culture switch, because SV001 carries the saved
            // culture name (for example "de-DE") passed to CultureInfo.
            LoadUserSettings();

            CultureResources.ChangeCulture(new CultureInfo(ApplicationInstance.CurrentSettings.SV001));

            // The culture is switched before the controls are built from XAML.
            InitializeComponent();

            // The handler is attached before SelectedItem is set; if the change raises it, it
            // finds the culture unchanged, skips saving and only refreshes the license and flow
            // direction.
            cbLanguages.SelectionChanged += Languages_SelectionChanged;
            cbLanguages.SelectedItem = Cultures.Resources.Culture;

            UpdateEulaRichTextBox();
            UpdateFlowDirection();

            //Core Initialization
            CoreStartup coreStartup = new CoreStartup("fwup");
            // These folders hang off the working directory, while the log config below is looked
            // up next to the executable, so the two can differ when the tool is started from
            // another folder.
            coreStartup.ConfigDirectory = Path.Combine(Environment.CurrentDirectory, "config");
            coreStartup.DataDirectory = Path.Combine(Environment.CurrentDirectory, "data");
            coreStartup.StartCoreServices();

            //for log output
            var outputFile = new FileInfo(Assembly.GetExecutingAssembly().Location);
            outputFile = new FileInfo(Path.Combine(outputFile.DirectoryName, @"conf", "log4net.config"));
            // Uses conf\log4net.config beside the executable when present; otherwise
            // BasicConfigurator sets up log4net's default console output.
            if (outputFile.Exists)
            {
                log4net.Config.XmlConfigurator.Configure(outputFile);
            }
            else
            {
                BasicConfigurator.Configure();
            }
        }


        // Load user settings (language)
        private void LoadUserSettings()
        {
            try
            {
                // ReadFromFile returns a settings object that replaces the current one; any
                // exception, such as a missing or unreadable file, falls to the catch.
                ApplicationInstance.CurrentSettings = ApplicationInstance.CurrentSettings.ReadFromFile(UserSettingsFilePath);
            }
            catch (Exception)
            {
                // On failure the language defaults to the culture the operating system was
                // installed with, and the settings file is written so the next start can read it.
                ApplicationInstance.CurrentSettings.SV001 = System.Globalization.CultureInfo.InstalledUICulture.Name;
                ApplicationInstance.CurrentSettings.SaveToFile(UserSettingsFilePath);
            }
        }

        private void Languages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CultureInfo currentlySelected = cbLanguages.SelectedItem as CultureInfo;
            // Saves only on a real change, so reselecting the active culture writes nothing.
            if ((Cultures.Resources.Culture != null) && (!Cultures.Resources.Culture.Equals(currentlySelected)))
            {
                CultureResources.ChangeCulture(currentlySelected);
                ApplicationInstance.CurrentSettings.SV001 = Cultures.Resources.Culture.Name;
                ApplicationInstance.CurrentSettings.SaveToFile(UserSettingsFilePath);
            }

            // The license and layout are refreshed even when the culture did not change.
            UpdateEulaRichTextBox();
            UpdateFlowDirection();
        }

        private void UpdateFlowDirection()
        {
           // The language decides, so a culture name with a region suffix flows the same way.
           var rtlLanguages = new List<string> { "ar", "he" };
            if (rtlLanguages.Contains(Cultures.Resources.Culture.TwoLetterISOLanguageName))
            {
                this.FlowDirection = FlowDirection.RightToLeft;
                // The window mirrors for Arabic and Hebrew, but the license document is kept left
                // to right.
                S1001_P3.Document.FlowDirection = FlowDirection.LeftToRight;
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
            }
        }


        // Load EULA in correct language
        private void UpdateEulaRichTextBox()
        {
            var resName = Cultures.Resources.MSG_S1001_P3;
            // MSG_S1001_P3 supplies the file suffix in the current culture, so a value of "DE"
            // loads "FW_Upgrade_Tool.Resources.License_DE.rtf"; an empty value falls back to "EN".
            var filenameExtension = string.IsNullOrEmpty(resName) ? "EN" : resName;
            var resourceName = $"FW_Upgrade_Tool.Resources.License_{filenameExtension}.rtf";
            using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                // Selecting everything first makes the load replace the whole document instead of
                // inserting at the caret.
                S1001_P3.SelectAll();
                S1001_P3.Selection.Load(resourceStream, System.Windows.DataFormats.Rtf);
            }
        }


        private void Disagree_Button_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void Agree_Button_Click(object sender, RoutedEventArgs e)
        {
            int port = 0;
            while (true)
            {
                ++port;
                try
                {
                    TcpListener tcpListener = new TcpListener(IPAddress.Any, port);
                    tcpListener.Start();
                    tcpListener.Server.Dispose();
                    tcpListener.Stop();
                }
                catch (Exception)
                {
                    continue;
                }
                
                break;
            }
            
            // Moves on by replacing the whole window content with the screen held by the shared
            // installation.
            Content = ApplicationInstance.DeviceSelectionScreen;
        }
    }
}
