/*
 * Shows a modal error dialog with a title and a message. It takes its width from the main window's
 * current content and its height and flow direction from the main window itself, then shrinks its
 * height once it is loaded. OK sets a true dialog result and closes it.
 */
namespace FW_Upgrade_Tool.Screens
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ErrorMessage.xaml
    /// </summary>
    public partial class ErrorMessage : Window
    {
        public ErrorMessage(string title, string msg)
        {
            MainWindow parentWindow = Application.Current.MainWindow as MainWindow;
            // The main window's content must be a UserControl at this point, or this cast throws.
            Width = ((UserControl)parentWindow.Content).ActualWidth;
            Height = parentWindow.ActualHeight;
            FlowDirection = parentWindow.FlowDirection;
            InitializeComponent();
            ErrorTitle.Text = title;
            ErrorMsg.Text = msg;
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Two horizontal resize-frame borders are taken off the copied height once the window
            // is loaded.
            Height -= 2 * SystemParameters.ResizeFrameHorizontalBorderHeight;
        }
    }
}
