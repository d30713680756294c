/*
 * Shows the details of the printer picked on the device selection screen and the firmware that
 * will be installed on it, then drives the install through a chain of modal dialogs. Shared state
 * lives in the FirmwareInstallation object stored in Application.Current.Properties. The previous
 * screen must already have set its TargetPrinter. Install leads to ShowLoginScreen, which
 * authenticates, runs S_13_01 and, depending on the result and its error message, shuts the
 * application down or offers a retry. Cancel asks for confirmation and puts the stored device
 * selection screen back into the main window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using FW_Upgrade_Tool.Cultures;
using FW_Upgrade_Tool.Classes;

namespace FW_Upgrade_Tool.Screens
{
    /// <summary>
    /// S_12_01.xaml 的互動邏輯
    /// </summary>
    public partial class S_12_01 : UserControl
    {
        private MainWindow ParentWindow { get; set; }

        private FirmwareInstallation CurrentInstance { get; set; }
        
        public S_12_01()
        {
            InitializeComponent();
            ParentWindow = System.Windows.Application.Current.MainWindow as MainWindow;
            // This is the object the previous screen wrote TargetPrinter into. If the entry is
            // missing, the cast yields null and both helpers below throw.
            CurrentInstance = System.Windows.Application.Current.Properties["CurrentInstance"] as FirmwareInstallation;

            // Both helpers read CurrentInstance.TargetPrinter, so they must run after
            // CurrentInstance is assigned.
            AddPrinterInformation();
            CheckFwToInstall();

        }

        // Display printer information in data grid
        private void AddPrinterInformation()
        {
            // Builds five name/value rows: the names come from localized resources and the values
            // from TargetPrinter, with IP turned into text by ToString.
            List<FirmwareInstallation.PrinterInformation> printerInfo = new List<FirmwareInstallation.PrinterInformation>()
            {
                new FirmwareInstallation.PrinterInformation()
                {PropertyName = Cultures.Resources.MSG_S1201_P2_1, PropertyValue = CurrentInstance.TargetPrinter.ProductName},
                new FirmwareInstallation.PrinterInformation()
                {PropertyName = Cultures.Resources.MSG_S1201_P2_2, PropertyValue = CurrentInstance.TargetPrinter.SerialNumber},
                new FirmwareInstallation.PrinterInformation()
                {PropertyName = Cultures.Resources.MSG_S1201_P2_3, PropertyValue = CurrentInstance.TargetPrinter.Hostname},
                new FirmwareInstallation.PrinterInformation()
                {PropertyName = Cultures.Resources.MSG_S1201_P2_4, PropertyValue = CurrentInstance.TargetPrinter.IP.ToString()},
                new FirmwareInstallation.PrinterInformation()
                {PropertyName = Cultures.Resources.MSG_S1201_P2_5, PropertyValue = CurrentInstance.TargetPrinter.Location}
            };
            PrinterInfoDatagrid.ItemsSource = printerInfo;
        }

        // Checks if there is valid firmware to install on the printer
        // If no compatadible firmware, user is alerted and cannot proceed
        private void CheckFwToInstall()
        {
            // An empty FwToInstall list hides the warning panel, shows the error text and disables
            // Install, which leaves Cancel as the only way forward.
            if (CurrentInstance.TargetPrinter.FwToInstall.Count==0)
            {
                FwVerErrorMsg.Visibility = Visibility.Visible;
                WarningPnl.Visibility = Visibility.Collapsed;
                InstallBtn.IsEnabled = false;
            }
            else
            {
                FirmwareInfoDatagrid.ItemsSource = CurrentInstance.TargetPrinter.FwToInstall;
                FwVerErrorMsg.Visibility = Visibility.Collapsed;
                WarningPnl.Visibility = Visibility.Visible;
                InstallBtn.IsEnabled = true;
            }
        }

        // InstallBtn click event handler
        // Moves to login screen
        private void InstallBtn_Click(object sender, RoutedEventArgs e)
        {
            ShowLoginScreen();
        }

        // CancelBtn click event handler
        // Returns user back to network device selection screen
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            S_12_02 cancelConfirmationScrn = new S_12_02()
            {
                Owner = ParentWindow
            };
            bool? isCancel = cancelConfirmationScrn.ShowDialog();
            if (isCancel == true)
            {
                // Choosing No leaves this screen in place; Yes shows whatever
                // CurrentInstance.DeviceSelectionScreen holds.
                ParentWindow.Content = CurrentInstance.DeviceSelectionScreen;
            }
        }

        // Display login screen, authenticate login and opens installation progress screen
        private void ShowLoginScreen()
        {
            S_12_03 loginScrn = new S_12_03()
            {
                Owner = ParentWindow
            };
            // Only true (Login) continues. Cancel or closing the dialog ends the method with
            // nothing else shown.
            bool? dialogResult = loginScrn.ShowDialog();
            if (dialogResult == true)
            {
                // The user name and password are read from the closed dialog's controls, which are
                // still reachable after ShowDialog returns.
                bool isAuthenticated = FirmwareInstallation.PrinterAuthentication(loginScrn.S1203_P1.Text, loginScrn.S1203_P2.Password, CurrentInstance);

                if (isAuthenticated)
                {
                    S_13_01 installationScrn = new S_13_01(CurrentInstance)
                    {
                        Owner = ParentWindow
                    };
                    dialogResult = installationScrn.ShowDialog();
                    if (dialogResult == true)
                    {
                        // A successful install closes the whole application.
                        System.Windows.Application.Current.Shutdown();
                    }
                    else
                    {
                        // S_13_01 sets exactly this text when the upgrade request fails
                        // authentication. That case is routed to the same retry dialog as a failed
                        // login, not to the exception screen.
                        if (installationScrn.ErrorMessage.Equals(Cultures.Resources.MSG_S1204_2))
                        {
                            S_12_04 retryScrn = new S_12_04()
                            {
                                Owner = ParentWindow
                            };
                            dialogResult = retryScrn.ShowDialog();
                            if (dialogResult == true)
                            {
                                // This call is recursive: each retry nests another ShowLoginScreen
                                // call until the user succeeds or declines.
                                ShowLoginScreen();
                            }
                        }
                        else
                        {
                            // Any other failure text is shown in S_13_03. Confirming it shuts the
                            // application down; otherwise the user stays on this screen.
                            S_13_03 firmwareExceptionScreen = new S_13_03(installationScrn.ErrorMessage)
                            {
                                Owner = ParentWindow
                            };
                            dialogResult = firmwareExceptionScreen.ShowDialog();
                            if (dialogResult == true)
                            {
                                System.Windows.Application.Current.Shutdown();
                            }
                        }
                    }
                }
                else
                {
                    S_12_04 retryScrn = new S_12_04()
                    {
                        Owner = ParentWindow
                    };
                    dialogResult = retryScrn.ShowDialog();
                    if (dialogResult == true)
                    {
                        ShowLoginScreen();
                    }
                }
            }
        }

    }
}
