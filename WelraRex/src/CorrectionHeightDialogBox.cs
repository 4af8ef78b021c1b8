/*
 * Dialog whose buttons report to the main window through its shared fields instead of doing work
 * themselves. Update disables both buttons, shows a status message and sets the main window's
 * PHASE to 1. Cancel sets the main window's ISCANCEL flag. Closing the dialog clears the main
 * window's reference to it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace WelraRex
{
    /// <summary>
    /// CorrectionHeightDialogBox.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CorrectionHeightDialogBox : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged(string? propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public CorrectionHeightDialogBox()
        {
            InitializeComponent();
            Owner = Appenv.main;
            // Setting the data context to the window itself lets the XAML bind directly to the
            // window's own members.
            DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Window_Closed(object sender, EventArgs e)
        {
            (Owner as MainWindow)!.frmCorrectionHeightDlg = null;
        }

        private void btn_update_Click(object sender, RoutedEventArgs e)
        {
            // Disabling both buttons stops a second click from setting PHASE again, and stops a
            // cancel from following the update.
            btn_update.IsEnabled = false;
            btn_cancel.IsEnabled = false;

            lbl_msg1.Content = "Changed height position.";
            lbl_msg2.Content = string.Empty;

            Appenv.main.PHASE = 1;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            Appenv.main.ISCANCEL = true;
        }
    }
}
