/*
 * Modal dialog that shows the given error message and offers an Exit button, which closes it with
 * DialogResult true. It copies its size and flow direction from the main window's current screen.
 */
using System.Windows;
using System.Windows.Controls;

namespace FW_Upgrade_Tool.Screens
{
    /// <summary>
    /// Interaction logic for S_13_03.xaml
    /// </summary>
    public partial class S_13_03 : Window
    {
        public S_13_03(string ErrorMessage)
        {
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            Width = ((UserControl)mainWindow.Content).ActualWidth;
            Height = mainWindow.ActualHeight;
            FlowDirection = mainWindow.FlowDirection;
            InitializeComponent();
            // The text is set after InitializeComponent, which creates S1303_P1.
            S1303_P1.Text = ErrorMessage;
        }

        private void ExitBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Height -= 2 * SystemParameters.ResizeFrameHorizontalBorderHeight;
        }
    }
}
