/*
 * Shows and edits the settings of up to two cameras and a master brightness, working directly on
 * the shared InspecCommon.cam1, InspecCommon.cam2 and InspecCommon._mst_brightness values. On
 * load, the combo boxes are filled from DataList, the starting page is chosen from which camera
 * handles are open, and FillCameraValues copies the shared values into the controls. Buttons,
 * check boxes and radio buttons each share one click handler, which picks the action from the
 * control's name after its prefix. Single-setting buttons send a value through
 * Appenv.main.cameraSetting or its background worker. Only save writes Scope config keys here,
 * after checking every box. PAGE is the bindable index of the selected camera and is also handed
 * to ShowCameraSetting.
 */
using SolvoDor.Data;
using SolvoDor.Insp;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelraRex.SubWindows
{
    /// <summary>
    /// CameraSetting.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CameraSetting : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for PAGE: 0 selects camera 1 and 1 selects camera 2. The set button reads
        /// this field directly instead of the property.
        /// </summary>
        int _page;

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Called by the PAGE setter, where CallerMemberName fills in "PAGE" so bound XAML
        /// refreshes. Nothing happens when no one is subscribed.
        /// </summary>
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Any value is accepted, but only 0 and 1 are ever assigned in this class.
        /// </summary>
        public int PAGE
        {
            get => _page;
            set
            {
                _page = value;
                RaisePropertyChanged();
            }
        }

        public CameraSetting()
        {
            InitializeComponent();

            // The window itself is the DataContext, so XAML bindings such as PAGE resolve against
            // its own properties.
            this.Owner = Appenv.main;
            this.DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Both lists are cleared before refilling, so loading again does not duplicate
            // entries. FillCameraValues depends on these item counts to bound the selected index.
            cbx_res1.Items.Clear();
            foreach (UserComboObject item in DataList.resolution1List) cbx_res1.Items.Add(item);
            cbx_res2.Items.Clear();
            foreach (UserComboObject item in DataList.resolution2List) cbx_res2.Items.Add(item);

            // A handle above 0 counts as an open camera throughout this class, so camera 2 can
            // only be selected while it is open.
            rbtn_cam2.IsEnabled = InspecCommon.cam2._handle > 0;
            // Page 1 is chosen only when camera 1 is closed and camera 2 is open. For example,
            // handles 0 and 5 give 1, while 5 and 5, or 0 and 0, give 0.
            PAGE = (InspecCommon.cam1._handle == 0 && InspecCommon.cam2._handle > 0) ? 1 : 0;
            rbtn_cam1.IsChecked = PAGE == 0;
            rbtn_cam2.IsChecked = PAGE == 1;

            // Must run after the combo boxes are filled, because the resolution index is checked
            // against their item counts.
            FillCameraValues();
        }

        // The cameras' current values (the ones saved under Scope/Res, Aep, Mir, Ep, Gm, Ct, Led) into the boxes and labels.
        private void FillCameraValues()
        {
            tbx_camera.Text = string.Format("Camera #1 [{0}]  Camera #2 [{1}]", InspecCommon.cam1._handle > 0 ? "ON" : "OFF", InspecCommon.cam2._handle > 0 ? "ON" : "OFF");

            // An index past the end of the list, for example 4 with three items, selects nothing
            // (-1) instead of setting an out-of-range index.
            cbx_res1.SelectedIndex = InspecCommon.cam1._resolution_idx < cbx_res1.Items.Count ? InspecCommon.cam1._resolution_idx : -1;
            chbx_aexp1.IsChecked = InspecCommon.cam1._auto_exposure;
            // _camera_mirror is a bit mask: 0x1 drives chbx_hori1 and 0x2 drives chbx_vert1. For
            // example, 3 checks both boxes and 2 checks only the vertical one.
            chbx_hori1.IsChecked = (InspecCommon.cam1._camera_mirror & 0x1) == 0x1;
            chbx_vert1.IsChecked = (InspecCommon.cam1._camera_mirror & 0x2) == 0x2;
            // F0 shows whole units, so 1234.6 displays as 1235. The box is disabled while auto
            // exposure is on, since save and the exposure button ignore it then.
            tbx_expo1.Text = string.Format("{0:F0}", InspecCommon.cam1._exposure);
            tbx_expo1.IsEnabled = !InspecCommon.cam1._auto_exposure;
            tbx_gamma1.Text = string.Format("{0:F0}", InspecCommon.cam1._gamma);
            tbx_contra1.Text = string.Format("{0}", InspecCommon.cam1._contrast);
            tbx_led1.Text = string.Format("{0}", InspecCommon.cam1._led_brightness);
            lbl_tick1.Content = "㎲";
            // The bracketed labels echo the stored values and change only when this method runs
            // again, so they keep showing the last applied value while the boxes are edited.
            lbl_expo1.Content = string.Format("({0:F0})", InspecCommon.cam1._exposure);
            lbl_gamma1.Content = string.Format("({0:F0})", InspecCommon.cam1._gamma);
            lbl_contra1.Content = string.Format("({0})", InspecCommon.cam1._contrast);

            // Camera 2 is filled the same way even when it is closed, so its boxes still show the
            // stored values.
            cbx_res2.SelectedIndex = InspecCommon.cam2._resolution_idx < cbx_res2.Items.Count ? InspecCommon.cam2._resolution_idx : -1;
            chbx_aexp2.IsChecked = InspecCommon.cam2._auto_exposure;
            chbx_hori2.IsChecked = (InspecCommon.cam2._camera_mirror & 0x1) == 0x1;
            chbx_vert2.IsChecked = (InspecCommon.cam2._camera_mirror & 0x2) == 0x2;
            tbx_expo2.Text = string.Format("{0:F0}", InspecCommon.cam2._exposure);
            tbx_expo2.IsEnabled = !InspecCommon.cam2._auto_exposure;
            tbx_gamma2.Text = string.Format("{0:F0}", InspecCommon.cam2._gamma);
            tbx_contra2.Text = string.Format("{0}", InspecCommon.cam2._contrast);
            tbx_led2.Text = string.Format("{0}", InspecCommon.cam2._led_brightness);
            lbl_tick2.Content = "㎲";
            lbl_expo2.Content = string.Format("({0:F0})", InspecCommon.cam2._exposure);
            lbl_gamma2.Content = string.Format("({0:F0})", InspecCommon.cam2._gamma);
            lbl_contra2.Content = string.Format("({0})", InspecCommon.cam2._contrast);

            tbx_led.Text = string.Format("{0}", InspecCommon._mst_brightness);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Clears the main window's reference to this window once it has closed.
            Appenv.main.frmCameraSetting = null;
        }

        /// <summary>
        /// Validates and stores camera 1, then camera 2 when it applies, then the master
        /// brightness. A bad field shows an error, focuses that box and returns. Each stage writes
        /// before the next one is checked. So a bad camera 2 or master field returns after the
        /// earlier stages' shared values and config keys are already written.
        /// </summary>
        private void SaveConfig()
        {
            XMLControl config = new XMLControl();

            // fltTemp, iTemp, iTemp2 and iTemp3 hold exposure, gamma, contrast and LED brightness
            // for camera 1. They are reused for camera 2, and iTemp3 again for the master
            // brightness.
            double fltTemp = 0;
            int iTemp = 0;

            int iTemp2 = 0;
            int iTemp3 = 0;

            // 1st camera

            InspecCommon.cam1._auto_exposure = chbx_aexp1.IsChecked.GetValueOrDefault() == true;
            // Exposure text is required only when auto exposure is off. With it on, the box is
            // neither parsed nor stored.
            if (InspecCommon.cam1._auto_exposure == false && (tbx_expo1.Text.Trim().Length == 0 || double.TryParse(tbx_expo1.Text.Trim(), out fltTemp) == false))
            {
                System.Windows.MessageBox.Show("Incorrect exposure value.", "Camera #1 Exposure", MessageBoxButton.OK, MessageBoxImage.Error);
                tbx_expo1.Focus();
                return;
            }
            if (tbx_gamma1.Text.Trim().Length == 0 || int.TryParse(tbx_gamma1.Text.Trim(), out iTemp) == false)
            {
                System.Windows.MessageBox.Show("Incorrect gamma value.", "Camera #1 Gamma", MessageBoxButton.OK, MessageBoxImage.Error);
                tbx_gamma1.Focus();
                return;
            }
            if (tbx_contra1.Text.Trim().Length == 0 || int.TryParse(tbx_contra1.Text.Trim(), out iTemp2) == false)
            {
                System.Windows.MessageBox.Show("Incorrect contrast value.", "Camera #1 Contrast", MessageBoxButton.OK, MessageBoxImage.Error);
                tbx_contra1.Focus();
                return;
            }
            if (tbx_led1.Text.Trim().Length == 0 || int.TryParse(tbx_led1.Text.Trim(), out iTemp3) == false)
            {
                System.Windows.MessageBox.Show("Incorrect brightness value.", "Brightness #1", MessageBoxButton.OK, MessageBoxImage.Error);
                tbx_led1.Focus();
                return;
            }

            // With no resolution selected, the stored index and the Res1 key keep their previous
            // values.
            if (cbx_res1.SelectedIndex > -1)
            {
                InspecCommon.cam1._resolution_idx = cbx_res1.SelectedIndex;
                config.WriteConfig("Scope", "Res1", $"{InspecCommon.cam1._resolution_idx}");
            }
            config.WriteConfig("Scope", "Aep1", InspecCommon.cam1._auto_exposure == true ? "Y" : "N");
            // Rebuilds the mirror mask from the two boxes. For example, both checked gives 0x1 +
            // 0x2 = 3.
            InspecCommon.cam1._camera_mirror = (chbx_hori1.IsChecked.GetValueOrDefault() == true ? 0x1 : 0) + (chbx_vert1.IsChecked.GetValueOrDefault() == true ? 0x2 : 0);
            config.WriteConfig("Scope", "Mir1", $"{InspecCommon.cam1._camera_mirror}");
            // Only the upper end is clamped: 150 is stored as 100, while any parsed value of 100
            // or less passes unchanged.
            InspecCommon.cam1._led_brightness = iTemp3 > 100 ? 100 : iTemp3;
            config.WriteConfig("Scope", "Led1", $"{InspecCommon.cam1._led_brightness}");
            // The config receives the exposure truncated to an int (1234.9 writes 1234), while the
            // shared value keeps the full double.
            if (InspecCommon.cam1._auto_exposure == false) { config.WriteConfig("Scope", "Ep1", string.Format("{0:D}", (int)fltTemp)); InspecCommon.cam1._exposure = fltTemp; }
            config.WriteConfig("Scope", "Gm1", string.Format("{0:D}", iTemp)); InspecCommon.cam1._gamma = iTemp;
            config.WriteConfig("Scope", "Ct1", string.Format("{0:D}", iTemp2)); InspecCommon.cam1._contrast = iTemp2;

            // Camera 2 is handled when more than one camera is counted, or when the count is 1 but
            // camera 2's handle is open. Otherwise its boxes are neither checked nor saved.
            if (Appenv.main.CAM_CNT > 1 || (Appenv.main.CAM_CNT == 1 && InspecCommon.cam2._handle > 0))
            {
                // 2nd camera
                
                InspecCommon.cam2._auto_exposure = chbx_aexp2.IsChecked.GetValueOrDefault() == true;
                if (InspecCommon.cam2._auto_exposure == false && (tbx_expo2.Text.Trim().Length == 0 || double.TryParse(tbx_expo2.Text.Trim(), out fltTemp) == false))
                {
                    System.Windows.MessageBox.Show("Incorrect exposure value.", "Camera #2 Exposure", MessageBoxButton.OK, MessageBoxImage.Error);
                    tbx_expo2.Focus();
                    return;
                }
                if (tbx_gamma2.Text.Trim().Length == 0 || int.TryParse(tbx_gamma2.Text.Trim(), out iTemp) == false)
                {
                    System.Windows.MessageBox.Show("Incorrect gamma value.", "Camera #2 Gamma", MessageBoxButton.OK, MessageBoxImage.Error);
                    tbx_gamma2.Focus();
                    return;
                }
                if (tbx_contra2.Text.Trim().Length == 0 || int.TryParse(tbx_contra2.Text.Trim(), out iTemp2) == false)
                {
                    System.Windows.MessageBox.Show("Incorrect contrast value.", "Camera #2 Contrast", MessageBoxButton.OK, MessageBoxImage.Error);
                    tbx_contra2.Focus();
                    return;
                }
                if (tbx_led2.Text.Trim().Length == 0 || int.TryParse(tbx_led2.Text.Trim(), out iTemp3) == false)
                {
                    System.Windows.MessageBox.Show("Incorrect brightness value.", "Brightness #2", MessageBoxButton.OK, MessageBoxImage.Error);
                    tbx_led2.Focus();
                    return;
                }

                if (cbx_res2.SelectedIndex > -1)
                {
                    InspecCommon.cam2._resolution_idx = cbx_res2.SelectedIndex;
                    config.WriteConfig("Scope", "Res2", $"{InspecCommon.cam2._resolution_idx}");
                }
                config.WriteConfig("Scope", "Aep2", InspecCommon.cam2._auto_exposure == true ? "Y" : "N");
                InspecCommon.cam2._camera_mirror = (chbx_hori2.IsChecked.GetValueOrDefault() == true ? 0x1 : 0) + (chbx_vert2.IsChecked.GetValueOrDefault() == true ? 0x2 : 0);
                config.WriteConfig("Scope", "Mir2", $"{InspecCommon.cam2._camera_mirror}");
                InspecCommon.cam2._led_brightness = iTemp3 > 100 ? 100 : iTemp3;
                config.WriteConfig("Scope", "Led2", $"{InspecCommon.cam2._led_brightness}");
                if (InspecCommon.cam2._auto_exposure == false) { config.WriteConfig("Scope", "Ep2", string.Format("{0:D}", (int)fltTemp)); InspecCommon.cam2._exposure = fltTemp; }
                config.WriteConfig("Scope", "Gm2", string.Format("{0:D}", iTemp)); InspecCommon.cam2._gamma = iTemp;
                config.WriteConfig("Scope", "Ct2", string.Format("{0:D}", iTemp2)); InspecCommon.cam2._contrast = iTemp2;
            }

            // The master brightness is checked last, so it is validated whether or not camera 2
            // was handled.
            if (tbx_led.Text.Trim().Length == 0 || int.TryParse(tbx_led.Text.Trim(), out iTemp3) == false)
            {
                System.Windows.MessageBox.Show("Incorrect brightness value.", "Brightness #M", MessageBoxButton.OK, MessageBoxImage.Error);
                tbx_led.Focus();
                return;
            }

            // Clamped above 100 in the same way as the per-camera LED values.
            InspecCommon._mst_brightness = iTemp3 > 100 ? 100 : iTemp3;
            config.WriteConfig("Scope", "Led", $"{InspecCommon._mst_brightness}");

            config = null;

            System.Windows.MessageBox.Show("Saved.");
        }

        private void btn_common_Click(object sender, RoutedEventArgs e)
        {
            // The action is the button name after its first four characters; for example, a button
            // named btn_gamma2 gives "gamma2". A name shorter than four characters throws.
            string nm = (sender as Button).Name.Substring(4);
            switch (nm)
            {
                case "set":
                    // Passes the current page to the main window and then rereads the shared
                    // values, so any change made there appears here.
                    Appenv.main.ShowCameraSetting(_page);
                    FillCameraValues();
                    break;
                case "res1":
                    // Resolution is sent only when CAM_TYPE is 0 or 1, camera 1 is open and the
                    // selected index lies within resolution1List. Otherwise the click does
                    // nothing.
                    if ((Appenv.main.CAM_TYPE >= 0 && Appenv.main.CAM_TYPE <= 1) && (InspecCommon.cam1._handle > 0) && (cbx_res1.SelectedIndex > -1) && (DataList.resolution1List.Count > cbx_res1.SelectedIndex))
                        Appenv.main.cameraSetting(0, "RESOL", (uint)cbx_res1.SelectedIndex);
                    break;
                case "res2":
                    if ((Appenv.main.CAM_TYPE >= 0 && Appenv.main.CAM_TYPE <= 1) && (InspecCommon.cam2._handle > 0) && (cbx_res2.SelectedIndex > -1) && (DataList.resolution2List.Count > cbx_res2.SelectedIndex))
                        Appenv.main.cameraSetting(1, "RESOL", (uint)cbx_res2.SelectedIndex);
                    break;
                case "expo1":
                    // Manual exposure is sent only while the auto exposure box is unchecked and
                    // the camera is open. An unparsable box shows an error instead.
                    if (chbx_aexp1.IsChecked == false && InspecCommon.cam1._handle > 0)
                    {
                        if (tbx_expo1.Text.Trim().Length > 0 && double.TryParse(tbx_expo1.Text.Trim(), out double iTemp))
                        {
                            Appenv.main.cameraSetting(0, "EXPO", iTemp);
                        }
                        else
                            System.Windows.MessageBox.Show("Incorrect exposure value.", "Camera #1 Exposure", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    break;
                case "expo2":
                    if (chbx_aexp2.IsChecked == false && InspecCommon.cam2._handle > 0)
                    {
                        if (tbx_expo2.Text.Trim().Length > 0 && double.TryParse(tbx_expo2.Text.Trim(), out double iTemp))
                        {
                            Appenv.main.cameraSetting(1, "EXPO", iTemp);
                        }
                        else
                            System.Windows.MessageBox.Show("Incorrect exposure value.", "Camera #2 Exposure", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    break;
                case "gamma1":
                    // Unlike exposure, gamma and contrast go to any open camera regardless of the
                    // auto exposure box.
                    if (InspecCommon.cam1._handle > 0)
                    {
                        if (tbx_gamma1.Text.Trim().Length > 0 && int.TryParse(tbx_gamma1.Text.Trim(), out int iTemp))
                        {
                            Appenv.main.cameraSetting(0, "GAMM", iTemp);
                        }
                        else
                            System.Windows.MessageBox.Show("Incorrect gamma value.", "Camera #1 Gamma", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    break;
                case "gamma2":
                    if (InspecCommon.cam2._handle > 0)
                    {
                        if (tbx_gamma2.Text.Trim().Length > 0 && int.TryParse(tbx_gamma2.Text.Trim(), out int iTemp))
                        {
                            Appenv.main.cameraSetting(1, "GAMM", iTemp);
                        }
                        else
                            System.Windows.MessageBox.Show("Incorrect gamma value.", "Camera #2 Gamma", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    break;
                case "contra1":
                    if (InspecCommon.cam1._handle > 0)
                    {
                        if (tbx_contra1.Text.Trim().Length > 0 && int.TryParse(tbx_contra1.Text.Trim(), out int iTemp))
                        {
                            Appenv.main.cameraSetting(0, "CONT", iTemp);
                        }
                        else
                            System.Windows.MessageBox.Show("Incorrect contrast value.", "Camera #1 Contrast", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    break;
                case "contra2":
                    if (InspecCommon.cam2._handle > 0)
                    {
                        if (tbx_contra2.Text.Trim().Length > 0 && int.TryParse(tbx_contra2.Text.Trim(), out int iTemp))
                        {
                            Appenv.main.cameraSetting(1, "CONT", iTemp);
                        }
                        else
                            System.Windows.MessageBox.Show("Incorrect contrast value.", "Camera #2 Contrast", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    break;
                case "led1":
                    // The LED buttons do not check camera handles and post two reports to the main
                    // window's background worker. led1 posts 0 under code 66, then its value,
                    // capped at 100, under 65.
                    if (tbx_led1.Text.Trim().Length > 0 && int.TryParse(tbx_led1.Text.Trim(), out int iTemp1))
                    {
                        Appenv.main.bgw.ReportProgress(66, 0);
                        Appenv.main.bgw.ReportProgress(65, iTemp1 > 100 ? 100 : iTemp1);
                    }
                    else
                        System.Windows.MessageBox.Show("Incorrect brightness value.", "Brightness #1", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case "led2":
                    if (tbx_led2.Text.Trim().Length > 0 && int.TryParse(tbx_led2.Text.Trim(), out int iTemp2))
                    {
                        // led2 mirrors led1 with the two codes swapped: 0 under 65, then its
                        // capped value under 66.
                        Appenv.main.bgw.ReportProgress(65, 0);
                        Appenv.main.bgw.ReportProgress(66, iTemp2 > 100 ? 100 : iTemp2);
                    }
                    else
                        System.Windows.MessageBox.Show("Incorrect brightness value.", "Brightness #2", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case "led":
                    // The master brightness is scaled from 0–100 to 0–0xff and truncated. For
                    // example, 50 gives 127.5, which is sent as 127, and anything above 100 sends
                    // 0xff.
                    if (tbx_led.Text.Trim().Length > 0 && int.TryParse(tbx_led.Text.Trim(), out int iTemp3))
                        Appenv.main.bgw.ReportProgress(64, iTemp3 > 100 ? 0x00ff : (int)((iTemp3) / 100.0 * 0x00ff));
                    else
                        System.Windows.MessageBox.Show("Incorrect brightness value.", "Brightness #M", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case "save":
                    // Saving is skipped when no camera is counted. After SaveConfig, the main
                    // window is asked to reapply the settings, and the boxes are refilled from the
                    // shared values.
                    if (Appenv.main.CAM_CNT > 0)
                    {
                        SaveConfig();

                        Appenv.main.do3CameraSetting();
                        FillCameraValues();
                    }
                    break;
                case "exit":
                    Close();
                    break;
            }
        }

        private void chbx_common_Click(object sender, RoutedEventArgs e)
        {
            // The check box name after its first five characters selects the case. A name ending
            // in 1 maps to camera 0 and any other ending to camera 1.
            string nm = (sender as CheckBox).Name.Substring(5);
            int cam = nm.EndsWith("1") ? 0 : 1;
            CameraItem item = cam == 0 ? InspecCommon.cam1 : InspecCommon.cam2;
            // On a closed camera the click returns here, so the box changes on screen but nothing
            // is sent.
            if (item._handle == 0) return;

            switch (nm)
            {
                case "aexp1":
                case "aexp2":
                    // Auto exposure is sent as 1 or 0, and the matching exposure box is disabled
                    // while it is on, matching FillCameraValues.
                    bool aexp = (sender as CheckBox).IsChecked == true;
                    Appenv.main.cameraSetting(cam, "AEXP", aexp ? 1 : 0);
                    (cam == 0 ? tbx_expo1 : tbx_expo2).IsEnabled = !aexp;
                    break;
                case "hori1":
                case "vert1":
                    // Either mirror box resends the whole mask built from both boxes; for example,
                    // only the vertical box checked sends 2.
                    Appenv.main.cameraSetting(0, "MIRR", (chbx_hori1.IsChecked == true ? 0x1 : 0) + (chbx_vert1.IsChecked == true ? 0x2 : 0));
                    break;
                case "hori2":
                case "vert2":
                    Appenv.main.cameraSetting(1, "MIRR", (chbx_hori2.IsChecked == true ? 0x1 : 0) + (chbx_vert2.IsChecked == true ? 0x2 : 0));
                    break;
            }
        }

        private void rbtn_common_Click(object sender, RoutedEventArgs e)
        {
            // The radio button name after its first five characters picks the page. Setting PAGE
            // notifies the bound XAML, and any other name leaves the page unchanged.
            string nm = (sender as RadioButton).Name.Substring(5);
            switch (nm)
            {
                case "cam1":
                    PAGE = 0;
                    break;
                case "cam2":
                    PAGE = 1;
                    break;
            }
        }

        private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // When the typed text fails Common.AreAllValidNumericChars, Handled is set and that
            // keystroke's text is dropped. Pasted text does not pass through this event, so the
            // handlers above still parse with TryParse.
            e.Handled = !Common.AreAllValidNumericChars(e.Text);
            base.OnPreviewTextInput(e);
        }
    }
}
