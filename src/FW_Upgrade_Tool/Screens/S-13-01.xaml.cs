/*
 * Modal progress window that runs the firmware upgrade on CurrentInstance.TargetPrinter as soon as
 * it loads and reports the outcome through DialogResult and ErrorMessage. Window_Loaded prepares
 * the controller, sends the upgrade request, waits for the install status, polls the printer's
 * firmware versions over SNMP and compares them with FwToInstall. Along the way it steps the
 * progress bar through 0, 25, 50, 75 and 100. Reaching 100 makes ProgressBar_ValueChanged show the
 * exit button, which closes with true. Every failure goes through ExitWithErrorMessage, which
 * closes with false and leaves a localized message for the caller.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using FW_Upgrade_Tool.Classes;
using System.Threading.Tasks;
using FW_Upgrade_Tool.Cultures;
using Fenvevo.Device.Controllers.FirmwareController;
using FW_Upgrade_Tool.Resources;

namespace FW_Upgrade_Tool.Screens
{
    /// <summary>
    /// Interaction logic for S_13_01.xaml
    /// </summary>
    public partial class S_13_01 : Window
    {
        private FirmwareInstallation CurrentInstance { get; set; }
        /// <summary>
        /// Stays empty on success. The caller compares it with MSG_S1204_2 to choose between the
        /// retry dialog and the exception dialog.
        /// </summary>
        public string ErrorMessage { get; private set; }
        /// <summary>
        /// Set only when the SNMP versions disagree with FwToInstall; otherwise it stays null.
        /// </summary>
        public List<string> MismatchedFwVersions { get; private set; }
        public S_13_01(FirmwareInstallation firmwareInstallation)
        {
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            this.Width = ((UserControl)mainWindow.Content).ActualWidth;
            this.Height = mainWindow.ActualHeight;
            this.FlowDirection = mainWindow.FlowDirection;
            InitializeComponent();
            CurrentInstance = firmwareInstallation;
            ErrorMessage = "";
        }

        // Visibility of exit button and changing text
        private void ProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only exactly 100 changes the UI; the earlier values 25, 50 and 75 pass through
            // without effect.
            double expectedProgressBarVal = InstallProgressBar.Value;
            if (expectedProgressBarVal == 100)
            {
                ExitInsBtn.Visibility = Visibility.Visible;
                ExitInsBtn.IsEnabled = true;
                InsLabelText.Text = Cultures.Resources.MSG_S1302_1;
                InstallText.Text = Cultures.Resources.MSG_S1302_2;
            }
        }

        // Handles main window loaded event
        // Executes firmware update
        // Checks and displays results of firmware upgrade
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Height -= 2 * System.Windows.SystemParameters.ResizeFrameHorizontalBorderHeight;
            InstallProgressBar.Value = 0;
            IFirmwareController firmwareController = FirmwareController.GetController();
            firmwareController.CreateSourceAndTarget(CurrentInstance, CurrentInstance.soapParams);
            InstallProgressBar.Value = 25;
            firmwareController.DetermineDeviceType();
            InstallProgressBar.Value = 50;
            // Read before the request is sent and passed later to GetFwInstallationStatus as its
            // reference value.
            long prevSysupTime = FirmwareInstallation.GetCurrentSysupTime(CurrentInstance.TargetPrinter.IP);
            // Awaiting gives the UI thread back while the request runs, so the window stays
            // responsive.
            UpgradeResult result = await firmwareController.SendUpgradeRequest();
            // The later checks only run when the request succeeded.
            if (result.Result == UpgradeResult.UPGRADE_SUCCESS)
            {
                InstallProgressBar.Value = 75;
            }
            else if (result.Message.Equals("30Mins Timeout"))
            {
                ExitWithErrorMessage(Cultures.Resources.MSG_S1303_P1_1);
            }
            else if (result.FailureReason == UpgradeResult.FailureReasonType.ServerAccessDenied)
            {
                // Local firmware server is not reachable by printer
                ExitWithErrorMessage(Cultures.Resources.MSG_S1303_P1_4);
            }
            else if (result.FailureReason == UpgradeResult.FailureReasonType.BuildServerFailed)
            {
                // Cannot access build server to check for firmware updates
                ExitWithErrorMessage(string.Format(Cultures.Resources.MSG_S1303_P1_5, CurrentInstance.CurrentSettings.SV011));
            }
            else if (result.FailureReason == UpgradeResult.FailureReasonType.AuthenticationFailed)
            {
                // SOAP Authentication failed
                ExitWithErrorMessage(Cultures.Resources.MSG_S1204_2);
            }
            else
            {
                // Failed outright!
                ExitWithErrorMessage(Cultures.Resources.MSG_S1303_P1_3);
            }

            // Each failure branch above has already closed the window through
            // ExitWithErrorMessage, so the steps below must not run.
            if (result.Result != UpgradeResult.UPGRADE_SUCCESS)
            {
                return;
            }

            // A false status stops the server agent and reports MSG_S1303_P1_1 without polling
            // SNMP.
            if (await FirmwareInstallation.GetFwInstallationStatus(CurrentInstance.TargetPrinter.IP, prevSysupTime))
            {
                bool snmpOk = false;
                List<string> results = null;
                // Polls every 500 ms until the SNMP walk returns any version, for at most 30
                // minutes; a printer that never answers ends with the timeout message below.
                DateTime deadline = DateTime.UtcNow.AddMinutes(30);
                do
                {
                    await Task.Delay(500);
                    results = FirmwareInstallation.SnmpWalk(CurrentInstance.TargetPrinter.IP, VariableResources.SNMP_OID_FW_VERSIONS);
                    // Any non-empty list ends the loop; an empty one counts as no answer yet.
                    if (results.Count != 0)
                    {
                        snmpOk = true;
                    }
                } while (!snmpOk && DateTime.UtcNow < deadline);
                // Read before StopServer; every path inside this branch stops the agent.
                bool isDownloaded = result.serveragent.IsDownloaded;
                result.serveragent.StopServer();
                // If the printer never downloaded the firmware, MSG_S1303_P1_3 is reported even
                // when SNMP answered.
                if (isDownloaded)
                {
                    if (snmpOk)
                    {
                        // A non-empty result is kept in MismatchedFwVersions and reported as
                        // MSG_S1303_P1_2.
                        List<string> discrepancies = FirmwareInstallation.CheckFwVersions(CurrentInstance.TargetPrinter.FwToInstall, results);
                        if (discrepancies.Count > 0)
                        {
                            MismatchedFwVersions = discrepancies;
                            ExitWithErrorMessage(Cultures.Resources.MSG_S1303_P1_2);
                        }
                        else
                        {
                            // Setting 100 fires ProgressBar_ValueChanged, which shows the exit
                            // button. The window stays open until the user clicks it.
                            InstallProgressBar.Value = 100;
                        }
                    }
                    else
                    {
                        ExitWithErrorMessage(Cultures.Resources.MSG_S1303_P1_1);
                    }
                }
                else
                {
                    ExitWithErrorMessage(Cultures.Resources.MSG_S1303_P1_3);
                }
            }
            else
            {
                result.serveragent.StopServer();
                ExitWithErrorMessage(Cultures.Resources.MSG_S1303_P1_1);
            }
        }

        // ExitInsBtn click event handler
        // Closes window and returns to parent window
        private void ExitInsBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Stores the message before closing, so the caller can read it once ShowDialog returns
        /// false.
        /// </summary>
        private void ExitWithErrorMessage(string errorEncountered)
        {
            this.ErrorMessage = errorEncountered;
            this.DialogResult = false;
            this.Close();
        }
    }
}
