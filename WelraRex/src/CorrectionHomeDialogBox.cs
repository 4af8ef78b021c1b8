/*
 * Dialog that shows the stage's stored home position next to a corrected candidate and passes the
 * user's choice to the main window through its shared fields. PRE_HP and CORR_HP raise
 * PropertyChanged, so their bound labels refresh. On load, PRE_HP is filled from StageCommon's
 * home coordinates and CORR_HP reads READY until a CorrectionString overload replaces it. Update
 * sets the main window's PHASE to 2 and Default sets it to 3, and both disable all three buttons.
 * Cancel sets ISCANCEL.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace WelraRex
{
    /// <summary>
    /// CorrectionHomeDialogBox.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CorrectionHomeDialogBox : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged(string? propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private string _pre_hp = string.Empty;
        public string PRE_HP
        {
            get
            {
                return _pre_hp;
            }
            set
            {
                _pre_hp = value;
                OnPropertyChanged("PRE_HP");
            }
        }

        private string _corr_hp = string.Empty;
        public string CORR_HP 
        {
            get
            {
                return _corr_hp;
            }
            set
            {
                _corr_hp = value;
                OnPropertyChanged("CORR_HP");
            }
        }
        public CorrectionHomeDialogBox()
        {
            InitializeComponent();
            Owner = Appenv.main;
            DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PRE_HP = string.Format("X[{0:F2}], Y[{1:F2}]", StageCommon._home_x, StageCommon._home_y);
            CORR_HP = "READY";
        }

        /// <summary>
        /// Clearing the main window's reference marks this dialog as gone. The cast assumes the
        /// owner is a MainWindow.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            (Owner as MainWindow)!.frmCorrectionHomeDlg = null;
        }

        /// <summary>
        /// The corrected value is the stored home minus the given offset: home X 10.00 with _x 0.25
        /// shows X[9.75].
        /// </summary>
        public void CorrectionString(double _x, double _y)
        {
            CORR_HP = string.Format("X[{0:F2}], Y[{1:F2}]",
                StageCommon._home_x - _x,
                StageCommon._home_y - _y
            );            
        }
        /// <summary>
        /// Uses the same subtraction, with a Z term appended in the same bracketed format.
        /// </summary>
        public void CorrectionString(double _x, double _y, double _z)
        {
            CORR_HP = string.Format("X[{0:F2}], Y[{1:F2}] Z[{2:F2}]",
                StageCommon._home_x - _x,
                StageCommon._home_y - _y,
                StageCommon._home_z - _z
            );    
        }
        private void btn_default_Click(object sender, RoutedEventArgs e)
        {
            // All three buttons are disabled, so PHASE is set only once and cannot be followed by
            // a cancel.
            btn_default.IsEnabled= false;
            btn_update.IsEnabled = false;
            btn_cancel.IsEnabled= false;
            
            lbl_msg1.Content = "Change to default.";
            lbl_msg2.Content = string.Empty;

            // Shows the reference home coordinates as the value being applied, in place of a
            // corrected one.
            CORR_HP = string.Format("X:{0:F2}, Y:{1:F2}",
                StageCommon._reference_home_x,
                StageCommon._reference_home_y
            );
            Appenv.main.PHASE = 3;
        }

        private void btn_update_Click(object sender, RoutedEventArgs e)
        {
            btn_default.IsEnabled = false;
            btn_update.IsEnabled = false;
            btn_cancel.IsEnabled = false;

            lbl_msg1.Content = "Changed home position.";
            lbl_msg2.Content = string.Empty;

            Appenv.main.PHASE = 2;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            Appenv.main.ISCANCEL = true;
        }
    }
}
