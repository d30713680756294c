/*
 * Modal dialog with a single Retry button, sized and oriented to match the main window's current
 * screen. Retry closes it with DialogResult true.
 */
using System.Windows;
using System.Windows.Controls;

namespace FW_Upgrade_Tool.Screens
{
    /// <summary>
    /// Interaction logic for S_11_08.xaml
    /// </summary>
    public partial class S_11_08 : Window
    {
        public S_11_08()
        {
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            Width = ((UserControl)mainWindow.Content).ActualWidth;
            Height = mainWindow.ActualHeight;
            FlowDirection = mainWindow.FlowDirection;
            InitializeComponent();
        }

        private void RetryBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Takes two resize-frame border heights off the height once loaded, so the dialog fits
            // the main window.
            Height -= 2 * SystemParameters.ResizeFrameHorizontalBorderHeight;
        }
    }
}
