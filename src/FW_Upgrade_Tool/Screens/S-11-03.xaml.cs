/*
 * Modal Yes/No confirmation sized to the main window's current content. Yes closes with
 * DialogResult true and No with false, and S_11_02 leaves the screen only on true.
 */
using System.Windows;
using System.Windows.Controls;

namespace FW_Upgrade_Tool.Screens
{
    /// <summary>
    /// Interaction logic for S_11_03.xaml
    /// </summary>
    public partial class S_11_03 : Window
    {
        public S_11_03()
        {
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            // Casts the main window's Content to UserControl, so it throws if the current screen
            // is anything else.
            Width = ((UserControl)mainWindow.Content).ActualWidth;
            Height = mainWindow.ActualHeight;
            FlowDirection = mainWindow.FlowDirection;
            InitializeComponent();
        }

        private void YesBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
        private void NoBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Takes two resize-frame border heights off the height after load.
            Height -= 2 * SystemParameters.ResizeFrameHorizontalBorderHeight;
        }
    }
}
