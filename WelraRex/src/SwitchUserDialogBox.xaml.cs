/*
 * A dialog that passes the trimmed ID and password to the owning main window's TryChangeUser.
 * Success closes the dialog; failure shows a message and leaves it open. Enter in the ID box moves
 * focus to the password box only when an ID was typed, and Enter in the password box submits.
 * Closing clears the main window's reference to the dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolvoDor;

namespace WelraRex
{
    /// <summary>
    /// SwitchUserDialogBox.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SwitchUserDialogBox : Window
    {
        public SwitchUserDialogBox()
        {
            InitializeComponent();
            this.Owner = Appenv.main;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.tbx_id.Focus();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            ((this.Owner as MainWindow)).frmSwitchUserDlg = null;
        }

        private void btn_switch_Click(object sender, RoutedEventArgs e)
        {
            // The password is trimmed too, so leading or trailing spaces are not passed on.
            if ((this.Owner as MainWindow).TryChangeUser(this.tbx_id.Text.Trim(), this.tbx_pw.Password.Trim()))
            {
                this.Close();
            }
            else
            {
                MessageBox.Show("Cannot switch user.");
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void tbx_id_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (this.tbx_id.Text.Trim().Length > 0)
                {
                    this.tbx_pw.Focus();
                }
            }
        }

        private void tbx_pw_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Same submit as the Switch button, and it does not require a non-empty ID.
                if ((this.Owner as MainWindow).TryChangeUser(this.tbx_id.Text.Trim(), this.tbx_pw.Password.Trim()))
                {
                    this.Close();
                }
                else
                {
                    MessageBox.Show("Cannot switch user.");
                }
            }
        }
    }
}
