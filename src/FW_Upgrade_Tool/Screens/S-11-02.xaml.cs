/*
 * Edits the SNMP version, community string, v3 fields and HTTPS port held in the shared
 * FirmwareInstallation's CurrentSettings. The constructor copies the stored values into the
 * controls and attaches change handlers, and every later edit goes through UpdatePage. UpdatePage
 * enables fields by their dependencies, decides through IsSettingsChanged whether Apply is
 * allowed, and clamps the port. Apply writes back only the selected version's fields, encrypting
 * passwords, saves to the path in Application.Current.Properties["SettingsFilepath"] and returns
 * to the device selection screen. Discard asks for confirmation through S_11_03 only when
 * IsSettingsChanged reports a difference.
 */
using FW_Upgrade_Tool.Classes;
using FW_Upgrade_Tool.Resources;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FW_Upgrade_Tool.Screens
{
    /// <summary>
    /// Interaction logic for S_11_02.xaml
    /// </summary>
    public partial class S_11_02 : UserControl
    {
        /// <summary>
        /// Main window whose Content is swapped to move between screens.
        /// </summary>
        private MainWindow ParentWindow { get; set; }
        /// <summary>
        /// Shared instance from Application.Current.Properties. Its CurrentSettings is both the
        /// baseline for change detection and the object that SaveUserSettings overwrites.
        /// </summary>
        private FirmwareInstallation CurrentInstance { get; set; }

        public S_11_02()
        {
            InitializeComponent();
            ParentWindow = Application.Current.MainWindow as MainWindow;
            CurrentInstance = Application.Current.Properties["CurrentInstance"] as FirmwareInstallation;
            // InitializeValues needs CurrentInstance to be set first, because it reads
            // CurrentSettings.
            InitializeValues(CurrentInstance.CurrentSettings);
            // Overrides the value that the final UpdatePage inside InitializeValues assigned, so
            // Apply starts disabled until a handler runs after an edit.
            ApplyBtn.IsEnabled = false;
        }

        /// <summary>
        /// Each control gets its value before its handler is attached, so loading fires no
        /// per-field updates. A single UpdatePage call at the end settles the whole form.
        /// </summary>
        private void InitializeValues(UserSettings currentSettings)
        {
            //Selected SNMPv1/v2c
            if (currentSettings.SV002.Equals("v1v2c"))
            {
                v1v2c.IsChecked = true;
            }
            else
            {
                // Any stored version other than "v1v2c" selects v3.
                v3.IsChecked = true;
            }
            v1v2c.Checked += CallUpdatePage;
            v3.Checked += CallUpdatePage;
            //Community String
            S1102_P2.Text = currentSettings.SV003;
            // A TextBox raises SelectionChanged as the caret moves while typing, so each keystroke
            // reaches UpdatePage.
            S1102_P2.SelectionChanged += CallUpdatePage;
            //Username or Context Name
            S1102_P3.Text = currentSettings.SV004;
            S1102_P3.SelectionChanged += CallUpdatePage;
            //Authentication Enabled
            S1102_P4.IsChecked = currentSettings.SV005.Value;
            S1102_P4.Checked += CallUpdatePage;
            S1102_P4.Unchecked += CallUpdatePage;
            //Authentication Password
            if (!string.IsNullOrEmpty(currentSettings.SV006))
            {
                // Passwords are stored encrypted and decrypted only for display. An empty or null
                // stored value leaves the box blank.
                S1102_P5.Password = FirmwareInstallation.AesDecryptString(VariableResources.SECRET_KEY, currentSettings.SV006);
            }
            S1102_P5.PasswordChanged += CallUpdatePage;
            //Authentication Protocol
            S1102_P6.SelectedValue = currentSettings.SV007;
            S1102_P6.SelectionChanged += ComboBoxChanged;
            //Encryption Enabled
            S1102_P7.IsChecked = currentSettings.SV008.Value;
            S1102_P7.Checked += CallUpdatePage;
            S1102_P7.Unchecked += CallUpdatePage;
            //Encryption Password
            if (!string.IsNullOrEmpty(currentSettings.SV009))
            {
                S1102_P8.Password = FirmwareInstallation.AesDecryptString(VariableResources.SECRET_KEY, currentSettings.SV009);
            }
            S1102_P8.PasswordChanged += CallUpdatePage;
            //Encryption Protocol
            S1102_P9.SelectedValue = currentSettings.SV010;
            S1102_P9.SelectionChanged += ComboBoxChanged;
            //HTTPS Port
            S1102_P10.Text = currentSettings.SV011.ToString();
            S1102_P10.SelectionChanged += CallUpdatePage;
            // Sets the initial enabled states and normalizes the port before the user interacts.
            UpdatePage();
        }
        /// <summary>
        /// Compares with ordinal string equality against the stored settings, decrypting the stored
        /// passwords for comparison. Example: stored version "v3" with v1v2c now checked returns
        /// true even if the community text is unchanged, because the SV002 check fails.
        /// </summary>
        private bool IsSettingsChanged()
        {
            UserSettings currentSettings = CurrentInstance.CurrentSettings;
            // With v1/v2c selected only the version and community string are compared; with v3
            // only the v3 fields are. The HTTPS port is compared either way, so changing it alone
            // enables Apply.
            return (v1v2c.IsChecked.Value ? !(currentSettings.SV002.Equals("v1v2c") && S1102_P2.Text.Equals(currentSettings.SV003)) : !(currentSettings.SV002.Equals("v3") && S1102_P3.Text.Equals(currentSettings.SV004) && S1102_P4.IsChecked.Value.Equals(currentSettings.SV005.Value) && S1102_P5.Password.Equals(FirmwareInstallation.AesDecryptString(VariableResources.SECRET_KEY, currentSettings.SV006)) && S1102_P6.SelectedValue.ToString().Equals(currentSettings.SV007) && S1102_P7.IsChecked.Value.Equals(currentSettings.SV008.Value) && S1102_P8.Password.Equals(FirmwareInstallation.AesDecryptString(VariableResources.SECRET_KEY, currentSettings.SV009)) && S1102_P9.SelectedValue.ToString().Equals(currentSettings.SV010))) || !S1102_P10.Text.Equals(currentSettings.SV011.ToString());
        }
        /// <summary>
        /// Fields of the version that is not selected are left as stored, so switching back later
        /// restores them. The passwords are re-encrypted on every save.
        /// </summary>
        private void SaveUserSettings()
        {
            if (v1v2c.IsChecked.Value)
            {
                CurrentInstance.CurrentSettings.SV002 = "v1v2c";
                CurrentInstance.CurrentSettings.SV003 = S1102_P2.Text;
            }
            else
            {
                CurrentInstance.CurrentSettings.SV002 = "v3";
                CurrentInstance.CurrentSettings.SV004 = S1102_P3.Text;
                CurrentInstance.CurrentSettings.SV005 = S1102_P4.IsChecked.Value;
                CurrentInstance.CurrentSettings.SV006 = FirmwareInstallation.AesEncryptString(VariableResources.SECRET_KEY, S1102_P5.Password);
                CurrentInstance.CurrentSettings.SV007 = S1102_P6.SelectedValue.ToString();
                CurrentInstance.CurrentSettings.SV008 = S1102_P7.IsChecked.Value;
                CurrentInstance.CurrentSettings.SV009 = FirmwareInstallation.AesEncryptString(VariableResources.SECRET_KEY, S1102_P8.Password);
                CurrentInstance.CurrentSettings.SV010 = S1102_P9.SelectedValue.ToString();
            }
            // A port that does not parse leaves the stored value unchanged.
            if (int.TryParse(S1102_P10.Text, out int httpsPort))
            {
                CurrentInstance.CurrentSettings.SV011 = httpsPort;
            }
            // The settings are written to disk before leaving the screen, so the file matches
            // CurrentSettings after Apply.
            CurrentInstance.CurrentSettings.SaveToFile(Application.Current.Properties["SettingsFilepath"] as string);
            ParentWindow.Content = CurrentInstance.DeviceSelectionScreen;
        }

        private void ComboBoxChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdatePage();
        }
        private void CallUpdatePage(object sender, RoutedEventArgs e)
        {
            UpdatePage();
        }
        /// <summary>
        /// Enabling follows a chain: v3 enables P3 and P4, authentication (P4) enables P5 to P7,
        /// and encryption (P7) enables P8 and P9. Example: with v3 checked and P4 cleared, P7 to P9
        /// are disabled even if P7 itself is checked.
        /// </summary>
        private void UpdatePage()
        {
            S1102_P2.IsEnabled = v1v2c.IsChecked.Value;
            S1102_P3.IsEnabled = v3.IsChecked.Value;
            S1102_P4.IsEnabled = v3.IsChecked.Value;
            S1102_P5.IsEnabled = v3.IsChecked.Value && S1102_P4.IsChecked.Value;
            S1102_P6.IsEnabled = v3.IsChecked.Value && S1102_P4.IsChecked.Value;
            S1102_P7.IsEnabled = v3.IsChecked.Value && S1102_P4.IsChecked.Value;
            S1102_P8.IsEnabled = v3.IsChecked.Value && S1102_P4.IsChecked.Value && S1102_P7.IsChecked.Value;
            S1102_P9.IsEnabled = v3.IsChecked.Value && S1102_P4.IsChecked.Value && S1102_P7.IsChecked.Value;
            // Runs before the port is clamped below, so the comparison sees the text as typed.
            ApplyBtn.IsEnabled = IsSettingsChanged();
            // Clamps the port to 1..65535, and anything that does not parse becomes "1".
            // Example: "0" becomes "1" and "70000" becomes "65535". Rewriting Text raises
            // SelectionChanged again, which calls UpdatePage once more; the second pass finds the
            // value already in range.
            if (int.TryParse(S1102_P10.Text, out int result))
            {
                if (result < 1)
                {
                    S1102_P10.Text = "1";
                }
                else if (result > 65535)
                {
                    S1102_P10.Text = "65535";
                }
                else
                {
                    // Rewrites in-range values too, normalizing them. For example "080" becomes
                    // "80".
                    S1102_P10.Text = result.ToString();
                }
            }
            else
            {
                // An empty box also lands here. For example, clearing the port field makes it "1".
                S1102_P10.Text = "1";
            }
        }

        /// <summary>
        /// Setting IsChecked raises Checked, and so UpdatePage, only when the button was not
        /// already checked.
        /// </summary>
        private void V1V2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            v1v2c.IsChecked = true;
        }
        private void V3_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            v3.IsChecked = true;
        }
        /// <summary>
        /// CurrentSettings is changed only by Apply, so leaving here drops the edits without
        /// touching the stored values. If the dialog does not return true, the screen stays with
        /// the edits intact.
        /// </summary>
        private void DiscardBtn_Click(object sender, RoutedEventArgs e)
        {
            if (IsSettingsChanged())
            {
                // Owner ties the modal dialog to the main window.
                S_11_03 s_11_03 = new S_11_03
                {
                    Owner = ParentWindow
                };
                if (s_11_03.ShowDialog() == true)
                {
                    ParentWindow.Content = CurrentInstance.DeviceSelectionScreen;
                }
            }
            else
            {
                ParentWindow.Content = CurrentInstance.DeviceSelectionScreen;
            }
        }
        private void ApplyBtn_Click(object sender, RoutedEventArgs e)
        {
            SaveUserSettings();
        }
        /// <summary>
        /// Blocks any typed text that is not an integer. For example "7" passes, while "a" and "-"
        /// are rejected.
        /// </summary>
        private void S1102_P10_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !int.TryParse(e.Text, out _);
        }
    }
}
