/*
 * Calibration dialog that turns button presses into requests on the main window: it writes a phase
 * number to Appenv.main.PHASE or sets Appenv.main.ISCANCEL. The code that acts on those values is
 * in MainWindow. The dialog makes the main window its owner, and closing it clears the owner's
 * frmCalibrationDlg reference.
 */
using WelraRex;
using System;
using System.Windows;
using System.Windows.Threading;

namespace WelraRex
{
    /// <summary>
    /// CalibrationDialogBox.xaml에 대한 상호 작용 논리
    /// </summary>

    public partial class CalibrationDialogBox : Window
    {
        public CalibrationDialogBox()
        {
            InitializeComponent();
            // Window_Closed casts this Owner to MainWindow to clear frmCalibrationDlg, so it
            // relies on Appenv.main having been set here.
            this.Owner = Appenv.main;
        }

        //초기 시작
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        //닫기
        private void Window_Closed(object sender, EventArgs e)
        {
            //객체 초기화
            (this.Owner as MainWindow).frmCalibrationDlg = null;            
        }
        
        //Good
        private void btn_good_Click(object sender, RoutedEventArgs e)
        {
            // All three buttons are disabled before PHASE 4 is set, so no further Good, Update or
            // Cancel press can follow while completion is underway.
            btn_good.IsEnabled   = false;
            btn_update.IsEnabled = false;
            btn_cancel.IsEnabled = false;
            lbl_msg1.Content     = "Setting is completing.";
            lbl_msg2.Content     = string.Empty;
            lbl_msg3.Content     = string.Empty;
            Appenv.main.PHASE    = 4;
        }
        //Update 
        private void btn_update_Click(object sender, RoutedEventArgs e)
        {
            // This is the same lockout as Good, but it requests PHASE 3 with an updating message.
            btn_good.IsEnabled   = false;
            btn_update.IsEnabled = false;
            btn_cancel.IsEnabled = false;
            lbl_msg1.Content     = "Setting is updating.";
            lbl_msg2.Content     = string.Empty;
            lbl_msg3.Content     = string.Empty;
            Appenv.main.PHASE    = 3;
        }
        //Cancel!
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Only the flag is raised; the dialog stays open and its buttons stay enabled.
            Appenv.main.ISCANCEL = true;
        }
        private void btn_cal_Click(object sender, RoutedEventArgs e)
        {
            // Requests PHASE 5 without disabling any button or changing the messages.
            Appenv.main.PHASE = 5;
        }
    }    
}
