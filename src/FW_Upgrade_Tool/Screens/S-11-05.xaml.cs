/*
 * Searches for devices either across the local network or over a typed start/end IP range, on a
 * worker thread. The CancellationTokenSource field doubles as the "search running" flag: it guards
 * against a second search, and it lets Cancel stop a search in progress. Otherwise Cancel leaves
 * the screen. A search that completes moves to S_11_06, and a cancelled one returns to the device
 * selection screen.
 */
using FW_Upgrade_Tool.Classes;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FW_Upgrade_Tool.Screens
{
    /// <summary>
    /// Interaction logic for S_11_05.xaml
    /// </summary>
    public partial class S_11_05 : UserControl
    {
        private MainWindow ParentWindow { get; set; }
        /// <summary>
        /// Null means no search is running. Non-null means a search is in progress and can be
        /// cancelled.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource;
        public S_11_05()
        {
            ParentWindow = Application.Current.MainWindow as MainWindow;
            InitializeComponent();
            SearchAll.IsChecked = true;
            S1105_P2.IsEnabled = false;
            S1105_P3.IsEnabled = false;
        }

        private async void SearchBtn_Click(object sender, RoutedEventArgs e)
        {
            if (CancellationTokenSource != null)
            {
                // Ignores clicks while a search is already running.
                return;
            }
            FirmwareInstallation CurrentInstance = Application.Current.Properties["CurrentInstance"] as FirmwareInstallation;
            SearchBtn.IsEnabled = false;
            // Shows a wait cursor across the whole application until the finally block clears it.
            Mouse.OverrideCursor = Cursors.Wait;
            // Initialize CancellationTokenSource
            CancellationTokenSource = new CancellationTokenSource();
            CancellationToken token = CancellationTokenSource.Token;

            try
            {
                if (SearchAll.IsChecked.Value)
                {
                    // The token is passed both to Task.Run and to the search, so cancellation
                    // before the task starts also ends the await.
                    await Task.Run(() => CurrentInstance.SearchLocalNetwork(token), token);
                }
                else
                {
                    // Parsed on the UI thread before the worker starts. ValidateIpRange is what
                    // keeps the button enabled only for valid text.
                    IPAddress startAddress = IPAddress.Parse(S1105_P2.Text);
                    IPAddress endAddress = IPAddress.Parse(S1105_P3.Text);
                    await Task.Run(() => CurrentInstance.SearchIpRange(startAddress, endAddress, token), token);
                }
                ParentWindow.Content = new S_11_06();
            }
            catch (OperationCanceledException)
            {
                ParentWindow.Content = CurrentInstance.DeviceSelectionScreen;
            }
            finally
            {
                // Clearing the field re-arms SearchBtn_Click and returns CancelBtn_Click to
                // navigation.
                CancellationTokenSource.Dispose();
                CancellationTokenSource = null;
                Mouse.OverrideCursor = null;
                SearchBtn.IsEnabled = true;
            }
        }
        private void SearchAll_Checked(object sender, RoutedEventArgs e)
        {
            S1105_P2.IsEnabled = false;
            S1105_P3.IsEnabled = false;
            SearchBtn.IsEnabled = true;
        }
        private void SearchRange_Checked(object sender, RoutedEventArgs e)
        {
            S1105_P2.IsEnabled = true;
            S1105_P3.IsEnabled = true;
            // Validates at once, so empty or bad range boxes immediately show errors and disable
            // Search.
            ValidateIpRange(sender, e);
        }

        /// <summary>
        /// Takes event-handler arguments so it can also serve as an event handler. Search is
        /// enabled only when both addresses are valid.
        /// </summary>
        private void ValidateIpRange(object sender, RoutedEventArgs e)
        {
            bool isValidStartingIP = FirmwareInstallation.IsValidIpAddress(S1105_P2.Text);
            bool isValidEndingIP = FirmwareInstallation.IsValidIpAddress(S1105_P3.Text);
            ErrorStartingIP.Visibility = isValidStartingIP ? Visibility.Hidden : Visibility.Visible;
            ErrorEndingIP.Visibility = isValidEndingIP ? Visibility.Hidden : Visibility.Visible;
            SearchBtn.IsEnabled = (isValidStartingIP && isValidEndingIP);
        }
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            if (CancellationTokenSource != null)
            {
                // Only signals the token. The navigation back happens in SearchBtn_Click when the
                // cancellation surfaces as an exception.
                CancellationTokenSource.Cancel();
            }
            else
            {
                FirmwareInstallation CurrentInstance = Application.Current.Properties["CurrentInstance"] as FirmwareInstallation;
                ParentWindow.Content = CurrentInstance.DeviceSelectionScreen;
            }
        }

        private void SearchAll_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SearchAll.IsChecked = true;
        }
        private void SearchRange_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SearchRange.IsChecked = true;
        }
    }
}
