/*
 * Capture dialog that asks for a file name and has the main window save a capture under it. The
 * name box is prefilled from the System/FileName config entry. Pressing the Capture button or
 * Enter runs the capture, stores the name back to that entry and closes the dialog. Closing clears
 * the owner's frmCaptureDlg reference.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace WelraRex
{
    /// <summary>
    /// CaptureDialogBox.xaml에 대한 상호 작용 논리
    /// </summary>


    public partial class CaptureDialogBox : Window
    {
        public CaptureDialogBox()
        {
            InitializeComponent();
            this.Owner = Appenv.main;
        }

        //초기 시작
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            XMLControl xmlconfig = new XMLControl();
            // Shows the name saved by the last capture, and focus goes to the box so the user can
            // type at once.
            tbx_name.Text = xmlconfig.ReadConfig("System", "FileName");
            tbx_name.Focus();
            xmlconfig = null;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            //객체 초기화
            (this.Owner as MainWindow).frmCaptureDlg = null;
        }

        private void StartCapture()
        {
            // The trimmed text passes through Common.MakeValidFileName, and that cleaned value,
            // not the raw text, is saved to the config after MakeCaptureImage runs.
            string name = Common.MakeValidFileName(tbx_name.Text.Trim());
            (this.Owner as MainWindow).MakeCaptureImage(name);
            XMLControl xmlconfig = new XMLControl();
            xmlconfig.WriteConfig("System", "FileName", name);
        }


        //명령 실행
        private void btn_capture_Click(object sender, RoutedEventArgs e)
        {
            StartCapture();
            this.Close();
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void tbx_name_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter behaves like the Capture button: it captures, saves the name and closes the
            // dialog.
            if (e.Key == Key.Enter)
            {
                StartCapture();
                this.Close();
            }
        }
    }
}
