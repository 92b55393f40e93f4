/*
 * Error dialog that shows one of two fixed messages selected by ErrorMessageType, revealing the
 * download hyperlink only for the missing-framework case. Clicking the link opens its target
 * through the shell. The window is closed through a command handler and can be dragged with the
 * left mouse button.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Windows.Navigation;

namespace ControllerAssignmentWizardBootStrapper
{
    /// <summary>
    /// Interaction logic for ErrorMessage.xaml
    /// </summary>
    public partial class ErrorMessage : Window
    {
        public ErrorMessage(ErrorMessageType messageType)
        {
            InitializeComponent();

            // Any other value leaves the text and link as they are defined in XAML.
            switch (messageType)
            {
                case ErrorMessageType.DotNet45:
                    Message.Text = "Please install .NET Framework 4.5. You may";
                    DotNet45Url.Visibility = Visibility.Visible;
                    break;

                case ErrorMessageType.EmbededResource:
                    Message.Text = "An error occured during lunching of the wizard. Please contact support.";
                    DotNet45Url.Visibility = Visibility.Hidden;
                    break;
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Passing the URI as the file name makes the shell open it in the default handler.
            // Setting Handled stops the window from also trying to navigate itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void CloseCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove returns once the button is released; a maximized window is then restored to
            // normal size.
            DragMove();
            if (this.WindowState == WindowState.Maximized)
                this.WindowState = WindowState.Normal;
        }
    }
}
