/*
 * Login dialog whose user name and password fields the caller reads after it closes. Login sets
 * DialogResult true and Cancel sets it false.
 */
using System.Windows;
using System.Windows.Controls;

namespace FW_Upgrade_Tool.Screens
{
    /// <summary>
    /// S_12_03.xaml 的互動邏輯
    /// </summary>
    public partial class S_12_03 : Window
    {
        public S_12_03()
        {
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            // Width is taken from the main window's current content. Construction throws if that
            // content is null or is not a UserControl.
            this.Width = ((UserControl)mainWindow.Content).ActualWidth;
            this.Height = mainWindow.ActualHeight;
            this.FlowDirection = mainWindow.FlowDirection;
            InitializeComponent();
        }

        // LoginBtn click event handler
        private void LoginBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        // CancelBtn click event handler
        private void CnclBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Height -= 2 * System.Windows.SystemParameters.ResizeFrameHorizontalBorderHeight;
        }
    }
}
