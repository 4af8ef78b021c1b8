/*
 * About window that shows the executing assembly's version. A hidden combination of clicks on two
 * images calls the main window's OpenControlBase. Closing the window clears the main window's
 * reference to it.
 */
using WelraRex;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace WelraRex
{
    /// <summary>
    /// FrmAbout.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class FrmAbout : Window
    {
        /// <summary>
        /// Click counters for the two images. They are never reset, so once either counter passes
        /// its target the combination can no longer match in this window.
        /// </summary>
        int _c1 = 0;
        int _c2 = 0;

        public FrmAbout()
        {
            InitializeComponent();
            
            this.Owner = Appenv.main;            
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lbl_version.Content = string.Format("AIM Version {0}", Assembly.GetExecutingAssembly().GetName().Version.ToString());
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Appenv.main.frmAbout = null;
        }

        private void btn_common_Click(object sender, RoutedEventArgs e)
        {
            // Drops the first four characters of the button name, so btn_close becomes close.
            string name = ((Button)sender).Name.Substring(4);

            if (name == "close")
            {
                this.Close();
            }
        }

        private void image_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _c1++;
            // This check runs on each click of either image, so it fires on whichever click
            // completes three image clicks and two image1 clicks, in any order.
            if (( _c1 == 3 && _c2 == 2))
            {
                Appenv.main.OpenControlBase();
            }            
        }

        private void image1_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _c2++;
            if (( _c1 == 3 && _c2 == 2))
            {
                Appenv.main.OpenControlBase();
            }
        }
    }
}
