using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FW_Upgrade_Tool.Cultures;
using FW_Upgrade_Tool.Classes;

namespace FW_Upgrade_Tool.Screens
{
    /// <summary>
    /// S_11_06.xaml 的互動邏輯
    /// </summary>
    public partial class S_11_06 : UserControl
    {
        /// <summary>
        /// Set once in the constructor; the retry and no-devices dialogs use it as their owner and
        /// swap its Content to change screens.
        /// </summary>
        private MainWindow ParentWindow { get; set; }

        private FirmwareInstallation CurrentInstance { get; set; }

        public Dictionary<string, NetworkPrinter> PrinterList { get; private set; }

        public S_11_06()
        {
            InitializeComponent();
            ParentWindow = System.Windows.Application.Current.MainWindow as MainWindow;
            // Shared wizard state is read from Application.Current.Properties, so an earlier
            // screen must have stored a FirmwareInstallation under "CurrentInstance" before this
            // control is built.
            CurrentInstance = System.Windows.Application.Current.Properties["CurrentInstance"] as FirmwareInstallation;
            PrinterList = CurrentInstance.SearchResults;
            // The grid binds to a snapshot list of the values, so later changes to SearchResults
            // do not show until the screen is rebuilt.
            NetworkPrintersDatagrid.ItemsSource = PrinterList.Values.ToList();
            // Next stays disabled until a row is selected, so S_12_01 never opens with an unset
            // TargetPrinter.
            NextBtn.IsEnabled = false;
        }

        // NextBtn click event handler, moves to next screen
        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            (System.Windows.Application.Current.MainWindow as MainWindow).Content = new S_12_01();
        }

        // RetryBtn click event handler, retries network device search
        private void RetryBtn_Click(object sender, RoutedEventArgs e)
        {
            ShowRetryScreen();
        }

        // Displays retry network device search screen
        private void ShowRetryScreen()
        {
            S_11_07 retryScrn = new S_11_07()
            {
                Owner = ParentWindow
            };
            bool? isRetry = retryScrn.ShowDialog();
            if (isRetry == true)
            {
                // Going back reuses the stored search screen instance rather than creating a new
                // one.
                ParentWindow.Content = CurrentInstance.NetworkSearchScreen;
            }

        }

        // Checks if selected index is -1 (ie, nothing selected)
        // if not, pass selected entry into variable, enable next button
        private void NetworkPrintersDatagrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when the selection is cleared; in that case Next keeps its
            // current state and TargetPrinter keeps its previous value.
            if (NetworkPrintersDatagrid.SelectedIndex >= 0)
            {
                NextBtn.IsEnabled = true;
                CurrentInstance.TargetPrinter = NetworkPrintersDatagrid.SelectedItem as NetworkPrinter;
            }
        }

        // Handles screen loaded event
        // Shows the no network devices found window when the search found nothing
        private void NetworkDeviceSelectionScreen_Loaded(object sender, RoutedEventArgs e)
        {
            // An empty result offers a retry at once, because with no rows Next can never be
            // enabled.
            if (PrinterList.Count==0)
            {
                S_11_08 noNetworkDevicesFoundScrn = new S_11_08()
                {
                    Owner = ParentWindow
                };
                bool? isRetry = noNetworkDevicesFoundScrn.ShowDialog();
                if (isRetry == true)
                {
                    ParentWindow.Content = CurrentInstance.NetworkSearchScreen;
                }
            }
        }
    }
}
