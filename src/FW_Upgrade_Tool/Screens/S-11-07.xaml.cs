/*
 * Modal yes/no dialog that the device selection screen opens to ask whether to search for printers
 * again. Its size and flow direction are copied from the main window, and the choice is returned
 * through DialogResult.
 */
using System.Windows;
using System.Windows.Controls;

namespace FW_Upgrade_Tool.Screens
{
    /// <summary>
    /// S_11_07.xaml 的互動邏輯
    /// </summary>
    public partial class S_11_07 : Window
    {
        public S_11_07()
        {
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            this.Width = ((UserControl)mainWindow.Content).ActualWidth;
            this.Height = mainWindow.ActualHeight;
            this.FlowDirection = mainWindow.FlowDirection;
            InitializeComponent();
        }

        private void YesBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void NoBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Shrinks the copied height by one resize-frame border height for each of the top and
            // bottom edges, once the window has loaded.
            this.Height -= 2 * System.Windows.SystemParameters.ResizeFrameHorizontalBorderHeight;
        }
    }
}
