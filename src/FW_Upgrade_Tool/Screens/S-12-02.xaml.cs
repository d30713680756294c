/*
 * Modal confirmation dialog opened by Cancel on the printer information screen. Yes sets
 * DialogResult true, and the caller then returns to device selection; No sets it false. Size and
 * flow direction come from the main window before InitializeComponent, and the height is trimmed
 * once the window has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using FW_Upgrade_Tool.Classes;

namespace FW_Upgrade_Tool.Screens
{
    /// <summary>
    /// S_12_02.xaml 的互動邏輯
    /// </summary>
    public partial class S_12_02 : Window
    {
        public S_12_02()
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
            this.Height -= 2 * System.Windows.SystemParameters.ResizeFrameHorizontalBorderHeight;
        }
    }
}
