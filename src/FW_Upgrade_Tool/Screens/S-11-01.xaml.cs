/*
 * Drives the screen where the user picks an encrypted .fwp firmware file and chooses a printer
 * either by typing a hostname or address or by network search. A picked file is decrypted at once
 * and stored on the shared FirmwareInstallation only when decryption yields files.
 * UpdateNextBtnState is called from every selection and text change to keep Next and the error
 * hints consistent. Next either checks the typed host on a worker thread and moves to S_12_01 or
 * shows S_11_09, or, in search mode, shows the shared network search screen.
 */
namespace FW_Upgrade_Tool.Screens
{
    using System;
    using System.Windows;
    using FW_Upgrade_Tool.Classes;
    using FW_Upgrade_Tool.Cultures;
    using Microsoft.Win32;

    using Screens;

    /// <summary>
    /// Interaction logic for S-11-01.xaml
    /// </summary>
    public partial class S_11_01
    {
        private MainWindow ParentWindow { get; set; }

        public S_11_01()
        {
            InitializeComponent();
            ParentWindow = Application.Current.MainWindow as MainWindow;
            // Next stays disabled until a firmware file has been accepted.
            NextBtn.IsEnabled = false;
            PrinterSelection_Manual.IsChecked = true;
        }

        private void SettingsBtn_Click(object sender, RoutedEventArgs e)
        {
            ParentWindow.Content = new S_11_02();
        }

        private void SelectEncryptedFile(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog()
                                            {
                                                Multiselect = false,
                                                Title =
                                                    Cultures.Resources.MSG_S1104_1,
                                                Filter = $"{Cultures.Resources.MSG_S1104_P2_1} (*.fwp)|*.fwp",
                                                InitialDirectory =
                                                    Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                                            };
            if (fileDialog.ShowDialog() == true)
            {
                FirmwareInstallation CurrentInstance =
                    Application.Current.Properties["CurrentInstance"] as FirmwareInstallation;
                // The previous file is cleared first, so a failed choice never leaves an older
                // file selected.
                CurrentInstance.FirmwareSourceFile = null;
                FirmwareFile firmwareFile = new FirmwareFile(fileDialog.FileName);

                // A file counts as valid only if decryption produced at least one file; a null or
                // empty list rejects it.
                if ((firmwareFile.DecryptedFiles != null) && (firmwareFile.DecryptedFiles.Count > 0))
                {
                    S1101_P1.Text = fileDialog.FileName;
                    CurrentInstance.FirmwareSourceFile = firmwareFile;
                }
                else
                {
                    // Clearing the path shows the invalid-file message and disables Next.
                    S1101_P1.Text = "";
                    ERR_MSG_S1101_4.Visibility = Visibility.Visible;
                    NextBtn.IsEnabled = false;
                }
            }
        }

        private async void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            FirmwareInstallation CurrentInstance = Application.Current.Properties["CurrentInstance"] as FirmwareInstallation;

            if (PrinterSelection_Manual.IsChecked.Value)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                NextBtn.IsEnabled = false;
                // The text is copied here because WPF controls cannot be read from the worker
                // thread that runs the check.
                string hostname = S1101_P3.Text;

                // The wait cursor and the disabled button stop repeated clicks while the host
                // check runs off the UI thread.
                await System.Threading.Tasks.Task.Run(
                    () => { CurrentInstance.CheckSpecificIpAddressOrHostname(hostname); });

                System.Windows.Input.Mouse.OverrideCursor = null;
                NextBtn.IsEnabled = true;
                // A null TargetPrinter after the check means no printer was found at the typed
                // host, so a modal dialog owned by the main window is shown and the screen stays
                // put.
                if (CurrentInstance.TargetPrinter == null)
                {
                    S_11_09 err_window = new S_11_09()
                                             {
                                                 Owner = ParentWindow
                                             };
                    err_window.ShowDialog();
                }
                else
                {
                    ParentWindow.Content = new S_12_01();
                }
            }
            else
            {
                // Search mode skips the host check and shows the network search screen kept on the
                // shared instance.
                ParentWindow.Content = CurrentInstance.NetworkSearchScreen;
            }
        }

        private void PrinterSelection_Manual_Checked(object sender, RoutedEventArgs e)
        {
            S1101_P3.IsEnabled = true;
            UpdateNextBtnState();
        }

        private void PrinterSelection_Search_Checked(object sender, RoutedEventArgs e)
        {
            S1101_P3.IsEnabled = false;
            UpdateNextBtnState();
        }

        private void UpdateNextBtnState()
        {
            // Without a firmware path the missing-file message shows and Next is off whatever mode
            // is chosen.
            if (string.IsNullOrEmpty(S1101_P1.Text))
            {
                ERR_MSG_S1101_4.Visibility = Visibility.Visible;
                NextBtn.IsEnabled = false;
            }
            else
            {
                ERR_MSG_S1101_4.Visibility = Visibility.Hidden;
                // With a file chosen, Next is on in search mode, or in manual mode only when a
                // host is typed; for example manual mode with an empty host box gives false.
                NextBtn.IsEnabled = !(PrinterSelection_Manual.IsChecked == true) || !string.IsNullOrEmpty(S1101_P3.Text);
            }
        }

        private void S1101_P1_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            UpdateNextBtnState();
        }

        private void S1101_P3_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The hint asking for a host is shown while the host box is empty.
            ERR_MSG_S1101_8.Visibility = string.IsNullOrEmpty(S1101_P3.Text) ? Visibility.Visible : Visibility.Hidden;
            UpdateNextBtnState();
        }

        private void PrinterSelection_Manual_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Does the same as the Checked handler, but also checks the radio button itself.
            PrinterSelection_Manual.IsChecked = true;
            S1101_P3.IsEnabled = true;
            UpdateNextBtnState();
        }

        private void PrinterSelection_Search_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            PrinterSelection_Search.IsChecked = true;
            S1101_P3.IsEnabled = false;
            UpdateNextBtnState();
        }
    }
}
