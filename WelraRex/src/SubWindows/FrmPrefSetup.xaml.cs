/*
 * Lets an operator view and change inspection, stage, device and system preferences over six
 * pages, working against the static settings held in InspecCommon, StageCommon and Appenv.
 * Window_Loaded copies those settings into the bound string properties and the named controls. The
 * left and right buttons move between pages and wrap around. Save hands off to SaveConfig, which
 * validates and stores only the page currently shown. It writes each value both to the XML
 * configuration and back into the matching static field, except on the device page, which updates
 * the user's database row. Other buttons reconnect the stage, apply a reference home position or
 * pick a report folder, and Ctrl+H opens a hidden preferences form for low user ids.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolvoDor.Insp;
using WindowsAPICodePack.Dialogs;

namespace WelraRex.SubWindows
{
    public partial class FrmPrefSetup : Window, INotifyPropertyChanged
    {
        #region Binding Members

        /// <summary>
        /// Numeric inputs are held as text so the bound text boxes can hold partial or empty input.
        /// They are parsed only when SaveConfig or setRefHomePosition runs.
        /// </summary>
        private string _OutsideDiameter = string.Empty;
        private string _DelayPerPort1 = string.Empty;
        private string _DelayPerFocus1 = string.Empty;
        private string _DelayPerPort2 = string.Empty;
        private string _DelayPerFocus2 = string.Empty;
        private string _SampleMeasurement = string.Empty;

        /// <summary>
        /// Reference home coordinates in text form. Both SaveConfig page 1 and setRefHomePosition
        /// parse them as double.
        /// </summary>
        private string _RefHomePositionX = string.Empty;
        private string _RefHomePositionY = string.Empty;
        private string _StepPerFringe = string.Empty;

        /// <summary>
        /// The suffix 1 and suffix 2 fields form two parallel groups. SaveConfig validates and
        /// stores the first group on page 3 and the second on page 4.
        /// </summary>
        private string _IntensityThresholdH1 = string.Empty;
        private string _IntensityThresholdL1 = string.Empty;
        private string _BoundryDetect1 = string.Empty;
        private string _BoundryThreshold1 = string.Empty;
        private string _IntensityThresholdH2 = string.Empty;
        private string _IntensityThresholdL2 = string.Empty;
        private string _BoundryDetect2 = string.Empty;
        private string _BoundryThreshold2 = string.Empty;

        /// <summary>
        /// Index of the page being shown, 0 to 5. btn_common_Click wraps it, and SaveConfig uses it
        /// to choose which group of settings to store.
        /// </summary>
        private int _page = 0;

        private string _MaxExposure = string.Empty;
        private string _MaxExposureDef = string.Empty;

        /// <summary>
        /// Copy of the main window's INTERFEROMETER flag. It is set on load and again after a page
        /// 5 save, so bindings on this form follow the main window.
        /// </summary>
        private bool _interferomteter = false;
        #endregion Binding Members

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Notifies bindings that a property changed, and does nothing when no handler is attached.
        /// </summary>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string OutsideDiameter
        {
            get
            {
                return this._OutsideDiameter;
            }

            set
            {
                // Every string setter trims before storing, so " 12 " is held and shown as "12". A
                // null value would throw on Trim, so callers must always pass a string.
                _OutsideDiameter = value.Trim();
                RaisePropertyChanged("OutsideDiameter");
            }
        }
        public string DelayPerPort1
        {
            get
            {
                return this._DelayPerPort1;
            }

            set
            {
                _DelayPerPort1 = value.Trim();
                RaisePropertyChanged("DelayPerPort1");
            }
        }
        public string DelayPerFocus1
        {
            get
            {
                return this._DelayPerFocus1;
            }

            set
            {
                _DelayPerFocus1 = value.Trim();
                RaisePropertyChanged("DelayPerFocus1");
            }
        }
        public string DelayPerPort2
        {
            get
            {
                return this._DelayPerPort2;
            }

            set
            {
                _DelayPerPort2 = value.Trim();
                RaisePropertyChanged("DelayPerPort2");
            }
        }
        public string DelayPerFocus2
        {
            get
            {
                return this._DelayPerFocus2;
            }
            set
            {
                _DelayPerFocus2 = value.Trim();
                RaisePropertyChanged("DelayPerFocus2");
            }
        }
        public string SampleMeasurement
        {
            get
            {
                return this._SampleMeasurement;
            }

            set
            {
                _SampleMeasurement = value.Trim();
                RaisePropertyChanged("SampleMeasurement");
            }
        }
        public string RefHomePositionX
        {
            get
            {
                return this._RefHomePositionX;
            }

            set
            {
                _RefHomePositionX = value.Trim();
                RaisePropertyChanged("RefHomePositionX");
            }
        }
        public string RefHomePositionY
        {
            get
            {
                return this._RefHomePositionY;
            }

            set
            {
                _RefHomePositionY = value.Trim();
                RaisePropertyChanged("RefHomePositionY");
            }
        }
        public string StepPerFringe
        {
            get
            {
                return this._StepPerFringe;
            }

            set
            {
                _StepPerFringe = value.Trim();
                RaisePropertyChanged("StepPerFringe");
            }
        }
        public string IntensityThresholdH1
        {
            get
            {
                return this._IntensityThresholdH1;
            }

            set
            {
                _IntensityThresholdH1 = value.Trim();
                RaisePropertyChanged("IntensityThresholdH1");
            }
        }
        public string IntensityThresholdL1
        {
            get
            {
                return this._IntensityThresholdL1;
            }

            set
            {
                _IntensityThresholdL1 = value.Trim();
                RaisePropertyChanged("IntensityThresholdL1");
            }
        }
        public string BoundryDetect1
        {
            get
            {
                return this._BoundryDetect1;
            }

            set
            {
                _BoundryDetect1 = value.Trim();
                RaisePropertyChanged("BoundryDetect1");
            }
        }
        public string BoundryThreshold1
        {
            get
            {
                return this._BoundryThreshold1;
            }

            set
            {
                _BoundryThreshold1 = value.Trim();
                RaisePropertyChanged("BoundryThreshold1");
            }
        }
        public string IntensityThresholdH2
        {
            get
            {
                return this._IntensityThresholdH2;
            }

            set
            {
                _IntensityThresholdH2 = value.Trim();
                RaisePropertyChanged("IntensityThresholdH2");
            }
        }
        public string IntensityThresholdL2
        {
            get
            {
                return this._IntensityThresholdL2;
            }

            set
            {
                _IntensityThresholdL2 = value.Trim();
                RaisePropertyChanged("IntensityThresholdL2");
            }
        }
        public string BoundryDetect2
        {
            get
            {
                return this._BoundryDetect2;
            }

            set
            {
                _BoundryDetect2 = value.Trim();
                RaisePropertyChanged("BoundryDetect2");
            }
        }
        public string BoundryThreshold2
        {
            get
            {
                return this._BoundryThreshold2;
            }

            set
            {
                _BoundryThreshold2 = value.Trim();
                RaisePropertyChanged("BoundryThreshold2");
            }
        }

        public int PAGE
        {
            get { return _page; }
            // Not range-checked here. btn_common_Click keeps it within 0..5 by wrapping.
            set { _page = value; RaisePropertyChanged("PAGE"); }
        }

        public string MaxExposure
        {
            get { return _MaxExposure; }
            set
            {
                _MaxExposure = value.Trim();
                RaisePropertyChanged("MaxExposure");
            }
        }
        public string MaxExposureDef
        {
            get { return _MaxExposureDef; }
            set
            {
                _MaxExposureDef = value.Trim();
                RaisePropertyChanged("MaxExposureDef");
            }
        }

        public bool INTERFEROMETER
        {
            get { return _interferomteter; }
            set
            {
                _interferomteter = value; RaisePropertyChanged("INTERFEROMETER");
            }
        }

        /// <summary>
        /// Hidden preferences form. It is created on the first accepted Ctrl+H and the same
        /// instance is shown on later presses.
        /// </summary>
        public FrmPrefHidden? frmPrefHidden = null;

        public FrmPrefSetup()
        {
            InitializeComponent();

            // Owned by the main window, whose frmPrefSetup field is cleared again in
            // Window_Closed.
            this.Owner = Appenv.main;
            // Setting the data context to itself lets the XAML bind directly to the string
            // properties above, and RaisePropertyChanged refreshes those bindings.
            this.DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The sliders start at the static values that SaveConfig page 0 reads back. On save it
            // casts each slider value to int, dropping any fraction, so 3.7 becomes 3.
            sli_sensi.Value = InspecCommon._athre_val2;
            sli_scrat.Value = InspecCommon._line_detector;
            sli_pits.Value = InspecCommon._pits_val;

            chbx_asave.IsChecked = InspecCommon._auto_save;
            // Fail-save is enabled only while auto-save is on, the same rule chbx_common_Click
            // keeps when auto-save is toggled.
            chbx_fsave.IsEnabled = InspecCommon._auto_save;
            chbx_fsave.IsChecked = InspecCommon._fail_save;
            chbx_rsave.IsChecked = InspecCommon._raw_save;
            chbx_acen.IsChecked = InspecCommon._auto_center;
            chbx_mdetec.IsChecked = InspecCommon._micro_detection;
            SampleMeasurement = string.Format("{0}", InspecCommon._interf_sample_ratio);
            lbl_company.Content = Appenv._company_name;
            lbl_user.Content = Appenv._user_name;

            DATA.FillComboBox_Device(cbx_device);
            // The combo index is the list index plus one, because SaveConfig page 2 treats index 0
            // as no device. If findListIndex returns -1, the selection lands on that entry.
            int _index = SolvoDor.Data.DataList.findListIndex("DEV", Appenv._device_id);
            cbx_device.SelectedIndex = _index + 1;

            // Rebuilds the port list and tries to reselect the stored port.
            refreshPortCombo(StageCommon._port);
            chbx_hoff.IsChecked = InspecCommon._af_high_offset;
            chbx_moff.IsChecked = InspecCommon._af_holder_mount_offset;
            chbx_whp.IsChecked = InspecCommon._with_holder_protection;
            // Home coordinates are shown with two decimals, so 12.3456 appears as 12.35.
            RefHomePositionX = string.Format("{0:F2}", StageCommon._reference_home_x);
            RefHomePositionY = string.Format("{0:F2}", StageCommon._reference_home_y);
            IntensityThresholdH1 = string.Format("{0}", InspecCommon._af_intensity_thre_h1);
            IntensityThresholdL1 = string.Format("{0}", InspecCommon._af_intensity_thre_l1);
            BoundryDetect1 = string.Format("{0}", InspecCommon._af_boundry_detect1);
            BoundryThreshold1 = string.Format("{0}", InspecCommon._af_boundry_thre1);
            DelayPerPort1 = string.Format("{0}", InspecCommon._delay_port1);
            DelayPerFocus1 = string.Format("{0}", InspecCommon._delay_focus1);
            StepPerFringe = string.Format("{0}", InspecCommon._interf_step_per_fringe);

            IntensityThresholdH2 = string.Format("{0}", InspecCommon._af_intensity_thre_h2);
            IntensityThresholdL2 = string.Format("{0}", InspecCommon._af_intensity_thre_l2);
            BoundryDetect2 = string.Format("{0}", InspecCommon._af_boundry_detect2);
            BoundryThreshold2 = string.Format("{0}", InspecCommon._af_boundry_thre2);
            chbx_skip.IsChecked = InspecCommon._skip_at_fail;
            DelayPerPort2 = string.Format("{0}", InspecCommon._delay_port2);
            DelayPerFocus2 = string.Format("{0}", InspecCommon._delay_focus2);

            MaxExposure = string.Format("{0}", InspecCommon._max_exposure);
            MaxExposureDef = string.Format("{0}", InspecCommon._max_exposure_def);

            chbx_autonum.IsChecked = Appenv._auto_number;
            chbx_showres.IsChecked = Appenv._show_image_results;
            // The interferometer state comes from the main window rather than a static setting. It
            // feeds both the check box and this form's own flag.
            chbx_interfe.IsChecked = Appenv.main.INTERFEROMETER;
            INTERFEROMETER = Appenv.main.INTERFEROMETER;
            lbl_folder.Text = InspecCommon._report_folder;
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            // Clears the main window's reference to this form once it has closed.
            Appenv.main.frmPrefSetup = null;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyStates.Down is the low bit, so each masked value is 1 while the key is held and 0
            // otherwise. Only the left Ctrl key is checked.
            int nCtrl = (int)(Keyboard.GetKeyStates(Key.LeftCtrl) & KeyStates.Down);
            int nH = (int)(Keyboard.GetKeyStates(Key.H) & KeyStates.Down);

            // The hidden form opens only when Ctrl and H are both held and Appenv._user_id is
            // below 3.
            if (nCtrl > 0 && nH > 0 && Appenv._user_id < 3)
            {
                if (frmPrefHidden == null)
                {
                    // The hidden form receives this form as its argument.
                    frmPrefHidden = new FrmPrefHidden(this);
                }
                frmPrefHidden.Show();
            }
        }

        private void btn_common_Click(object sender, RoutedEventArgs e)
        {
            // Button names carry a four-character prefix that is stripped to get the action, so a
            // button named btn_save yields "save". Names that match no case do nothing.
            string _name = ((Button)sender).Name.Substring(4);
            switch (_name)
            {
                case "left":
                    // Pages wrap: left from page 0 goes to page 5 and right from page 5 goes to
                    // page 0, matching the six cases SaveConfig handles.
                    if (PAGE > 0) PAGE--; else PAGE = 5;
                    break;
                case "right":
                    if (PAGE < 5) PAGE++; else PAGE = 0;
                    break;
                case "save":
                    // Saves only the page currently shown. Edits on other pages stay in this form
                    // until Save is pressed while that page is visible.
                    SaveConfig();
                    break;
                case "exit":
                    this.Close();
                    break;
                case "conn":
                    // Restarts the stage module. It stops the module, blocks the UI thread for
                    // half a second, then initialises the module again.
                    Appenv.main.stageCon.StopModule(true);
                    System.Threading.Thread.Sleep(500);
                    Appenv.main.stageCon.InitControl(true);
                    break;
                case "rhpset":
                    // Applies the typed home position to the stage straight away, after
                    // confirmation, without writing it to the XML configuration.
                    setRefHomePosition();
                    break;
                case "folder":
                    // The chosen folder is only displayed here. It reaches the configuration and
                    // InspecCommon._report_folder when page 5 is saved.
                    CommonOpenFileDialog dialog = new("Result Image");
                    dialog.IsFolderPicker = true;
                    // Cancelling the dialog leaves the current folder text as it was.
                    if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                    {
                        lbl_folder.Text = dialog.FileName;
                    }
                    break;
            }
        }
        private void chbx_common_Click(object sender, RoutedEventArgs e)
        {
            // Strips the five-character prefix, so chbx_asave yields "asave". Check boxes with
            // other names fall through without effect.
            string _name = (sender as CheckBox)!.Name.Substring(5);
            switch (_name)
            {
                case "asave":
                    // Turning auto-save off also clears and disables fail-save, so fail-save
                    // cannot be saved as on while auto-save is off.
                    if (chbx_asave.IsChecked == true)
                    {
                        chbx_fsave.IsEnabled = true;
                    }
                    else
                    {
                        chbx_fsave.IsChecked = false;
                        chbx_fsave.IsEnabled = false;
                    }
                    break;
                case "moff":
                    // Mount offset and holder protection exclude each other: checking one clears
                    // the other, while both may be left unchecked.
                    if (chbx_moff.IsChecked == true) chbx_whp.IsChecked = false;
                    break;
                case "whp":
                    if (chbx_whp.IsChecked == true) chbx_moff.IsChecked = false;
                    break;
            }
        }

        /// <summary>
        /// Each page first runs its checks and returns at the first bad value, showing an error box
        /// and focusing that text box, before anything is written. After that it writes each
        /// setting to the XML file through WriteConfig(section, key, value) and assigns the parsed
        /// value to the matching static field. Check box settings are stored as Y or N.
        /// </summary>
        private void SaveConfig()
        {
            // A new XMLControl is made for each save and released at the end of the method.
            XMLControl? xml_control = new();

            int _farea_valb, _fartv_valb, _boumingap, _boumtv_valb;
            int _delayport, _delayfocus, _stepperfringe;
            int _sample_ratio;
            double _rhpx = 0.0;
            double _rhpy = 0.0;
            int _mtype, _mdef;

            // PAGE selects the single group of settings to store. A value outside 0..5 matches no
            // case, so nothing is written before the final message.
            switch (PAGE)
            {
                case 0:
                    // The sample ratio must be an integer from 0 to 100 inclusive. "100" passes,
                    // while "101", "-1" or an empty box fail.
                    if (SampleMeasurement.Length == 0 || !int.TryParse(SampleMeasurement, out _sample_ratio) || _sample_ratio < 0 || _sample_ratio > 100)
                    {
                        MessageBox.Show("Input a sample measurement ratio.", "Sample Measurement", MessageBoxButton.OK, MessageBoxImage.Error);
                        tbx_smpmeas.Focus();
                        return;
                    }

                    InspecCommon._athre_val2 = (int)sli_sensi.Value;
                    // Only the second threshold comes from the slider. The At entry keeps
                    // _athre_val1 as it is and is written as "first,second", for example 40,25.
                    xml_control.WriteConfig("Scope", "At", string.Format("{0},{1}", InspecCommon._athre_val1, InspecCommon._athre_val2));
                    InspecCommon._line_detector = (int)sli_scrat.Value;
                    xml_control.WriteConfig("Scope", "Ld", string.Format("{0}", InspecCommon._line_detector));
                    InspecCommon._pits_val = (int)sli_pits.Value;
                    xml_control.WriteConfig("Scope", "Pits", string.Format("{0}", InspecCommon._pits_val));

                    xml_control.WriteConfig("Inspection", "AutoSave", chbx_asave.IsChecked == true ? "Y" : "N");
                    InspecCommon._auto_save = chbx_asave.IsChecked == true ? true : false;
                    xml_control.WriteConfig("Inspection", "FailSave", chbx_fsave.IsChecked == true ? "Y" : "N");
                    InspecCommon._fail_save = chbx_fsave.IsChecked == true ? true : false;
                    xml_control.WriteConfig("Inspection", "RawSave", chbx_rsave.IsChecked == true ? "Y" : "N");
                    InspecCommon._raw_save = chbx_rsave.IsChecked == true ? true : false;
                    xml_control.WriteConfig("Inspection", "AutoCenter", chbx_acen.IsChecked == true ? "Y" : "N");
                    InspecCommon._auto_center = chbx_acen.IsChecked == true ? true : false;
                    xml_control.WriteConfig("Inspection", "MicroDetection", chbx_mdetec.IsChecked == true ? "Y" : "N");
                    InspecCommon._micro_detection = chbx_mdetec.IsChecked == true ? true : false;

                    // The ratio goes to the file as the trimmed text typed and into memory as the
                    // parsed integer, so "050" is written as 050 and held as 50.
                    xml_control.WriteConfig("System", "Rsv10", SampleMeasurement);
                    InspecCommon._interf_sample_ratio = _sample_ratio;

                    // Passes the new auto-save and fail-save flags to the main window as 1 or 0,
                    // after both static fields have been updated.
                    Appenv.main.DetailControl("ASAVE", InspecCommon._auto_save == true ? 1 : 0, InspecCommon._fail_save == true ? 1 : 0); // _auto_save and _fail_save
                    break;
                case 1:
                    // Index 0 is the SELECT entry that refreshPortCombo always puts first, so an
                    // actual port must be chosen.
                    if (cbx_port.SelectedIndex == 0)
                    {
                        MessageBox.Show("Please select control port.", "FAIS Control Port", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    // Both home coordinates only need to parse as double. No range is enforced.
                    if (RefHomePositionX.Length == 0 || !double.TryParse(RefHomePositionX, out _rhpx))
                    {
                        MessageBox.Show("Reference home position X error.", "Reference Home Position (X)", MessageBoxButton.OK, MessageBoxImage.Error);
                        tbx_rhpx.Focus();
                        return;
                    }
                    if (RefHomePositionY.Length == 0 || !double.TryParse(RefHomePositionY, out _rhpy))
                    {
                        MessageBox.Show("Reference home position Y error.", "Reference Home Position (Y)", MessageBoxButton.OK, MessageBoxImage.Error);
                        tbx_rhpy.Focus();
                        return;
                    }
                    xml_control.WriteConfig("AutoStage", "Port", cbx_port.Text);
                    StageCommon._port = cbx_port.Text;
                    xml_control.WriteConfig("AutoStage", "Hoff", chbx_hoff.IsChecked == true ? "Y" : "N");
                    InspecCommon._af_high_offset = chbx_hoff.IsChecked == true ? true : false;
                    xml_control.WriteConfig("AutoStage", "Moff", chbx_moff.IsChecked == true ? "Y" : "N");
                    InspecCommon._af_holder_mount_offset = chbx_moff.IsChecked == true ? true : false;
                    xml_control.WriteConfig("AutoStage", "Whp", chbx_whp.IsChecked == true ? "Y" : "N");
                    InspecCommon._with_holder_protection = chbx_whp.IsChecked == true ? true : false;
                    // The file gets both coordinates rounded to two decimals and a fixed 0.0 for
                    // z. For example, 12.3456 and 7 become 12.35,7.00,0.0, while StageCommon keeps
                    // the unrounded 12.3456.
                    xml_control.WriteConfig("AutoStage", "Home", string.Format("{0:F2},{1:F2},0.0", _rhpx, _rhpy));
                    StageCommon._reference_home_x = _rhpx;
                    StageCommon._reference_home_y = _rhpy;
                    StageCommon._reference_home_z = 0.0;
                    break;
                case 2:
                    // Index 0 means no device. Any later entry updates DEVICE_ID for the current
                    // user's row through a parameterised statement.
                    if (cbx_device.SelectedIndex > 0)
                    {
                        MySqlConnector.MySqlCommand cmd = new MySqlConnector.MySqlCommand();
                        cmd.Parameters.Clear();
                        cmd.CommandText = "UPDATE TB_USER SET DEVICE_ID = @DEVICE_ID WHERE ID = @ID;";
                        cmd.Parameters.AddWithValue("DEVICE_ID", ((SolvoDor.Data.UserComboObject)cbx_device.SelectedItem).getUserValue1ByInt);
                        cmd.Parameters.AddWithValue("ID", Appenv._user_id);

                        // The in-memory device id and name change only when ExecuteNonQueryTRAN
                        // returns true.
                        if (DBConnection.ExecuteNonQueryTRAN(cmd))
                        {
                            Appenv._device_id = ((SolvoDor.Data.UserComboObject)cbx_device.SelectedItem).getUserValue1ByInt;
                            Appenv._device_name = ((SolvoDor.Data.UserComboObject)cbx_device.SelectedItem).getUserDisplayName;
                        }
                        else
                        {
                            MessageBox.Show("Save error.");
                        }
                    }
                    else
                    {
                        MessageBox.Show("No device selected.", "SELECT DEVICE", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    break;
                case 3:
                    // This page needs seven integers that are zero or more. The first one that is
                    // missing or fails to parse stops the save before any value is written.
                    if (IntensityThresholdH1.Length == 0 || !int.TryParse(IntensityThresholdH1, out _farea_valb) || _farea_valb < 0)
                    {
                        MessageBox.Show("Require upper threshold value.", "Intensity threshold (H)", MessageBoxButton.OK, MessageBoxImage.Error);
                        tbx_intthreh1.Focus();
                        return;
                    }
                    if (IntensityThresholdL1.Length == 0 || !int.TryParse(IntensityThresholdL1, out _fartv_valb) || _fartv_valb < 0)
                    {
                        MessageBox.Show("Require lower threshold value.", "Intensity threshold (L)", MessageBoxButton.OK, MessageBoxImage.Error);
                        tbx_intthrel1.Focus();
                        return;
                    }
                    if (BoundryDetect1.Length == 0 || !int.TryParse(BoundryDetect1, out _boumingap) || _boumingap < 0)
                    {
                        MessageBox.Show("Require minimum detection value.", "Boundry detect (minimum)", MessageBoxButton.OK, MessageBoxImage.Error);
                        tbx_boundet1.Focus();
                        return;
                    }
                    if (BoundryThreshold1.Length == 0 || !int.TryParse(BoundryThreshold1, out _boumtv_valb) || _boumtv_valb < 0)
                    {
                        MessageBox.Show("Require detection threshold value.", "Boundry threshold", MessageBoxButton.OK, MessageBoxImage.Error);
                        tbx_bounthre1.Focus();
                        return;
                    }
                    if (DelayPerPort1.Length == 0 || !int.TryParse(DelayPerPort1, out _delayport) || _delayport < 0)
                    {
                        MessageBox.Show("Set port latency.", "Port Latency", MessageBoxButton.OK, MessageBoxImage.Error);
                        tbx_delayport1.Focus();
                        return;
                    }
                    if (DelayPerFocus1.Length == 0 || !int.TryParse(DelayPerFocus1, out _delayfocus) || _delayfocus < 0)
                    {
                        MessageBox.Show("Set focusing time.", "Focusing Time", MessageBoxButton.OK, MessageBoxImage.Error);
                        tbx_delayfocus1.Focus();
                        return;
                    }

                    if (StepPerFringe.Length == 0 || !int.TryParse(StepPerFringe, out _stepperfringe) || _stepperfringe < 0)
                    {
                        MessageBox.Show("Set step per fringe.", "Step Per Fringe", MessageBoxButton.OK, MessageBoxImage.Error);
                        tbx_stepfringe.Focus();
                        return;
                    }

                    // The file receives the text as typed while InspecCommon receives the parsed
                    // value, so "007" is written as 007 and held as 7.
                    xml_control.WriteConfig("Scope", "IntH1", string.Format("{0}", IntensityThresholdH1));
                    InspecCommon._af_intensity_thre_h1 = _farea_valb;
                    xml_control.WriteConfig("Scope", "IntL1", string.Format("{0}", IntensityThresholdL1));
                    InspecCommon._af_intensity_thre_l1 = _fartv_valb;
                    xml_control.WriteConfig("Scope", "BorDt1", string.Format("{0}", BoundryDetect1));
                    InspecCommon._af_boundry_detect1 = _boumingap;
                    xml_control.WriteConfig("Scope", "BorTh1", string.Format("{0}", BoundryThreshold1));
                    InspecCommon._af_boundry_thre1 = _boumtv_valb;

                    // Called only after the four focus values above are assigned, so anything it
                    // reads from InspecCommon already has the new values.
                    Appenv.main.SetFocusRange();

                    xml_control.WriteConfig("Inspection", "DelayPort1", string.Format("{0}", DelayPerPort1));
                    InspecCommon._delay_port1 = _delayport;
                    xml_control.WriteConfig("Inspection", "DelayFocus1", string.Format("{0}", DelayPerFocus1));
                    InspecCommon._delay_focus1 = _delayfocus;

                    xml_control.WriteConfig("Inspection", "StepFringe", string.Format("{0}", StepPerFringe));
                    InspecCommon._interf_step_per_fringe = _stepperfringe;
                    break;
                case 4:
                    // Applies the same checks as page 3 to the second group, without the
                    // step-per-fringe value.
                    if (IntensityThresholdH2.Length == 0 || !int.TryParse(IntensityThresholdH2, out _farea_valb) || _farea_valb < 0)
                    {
                        MessageBox.Show("Require upper threshold value.", "Intensity threshold (H)", MessageBoxButton.OK, MessageBoxImage.Error);
                        tbx_intthreh2.Focus();
                        return;
                    }
                    if (IntensityThresholdL2.Length == 0 || !int.TryParse(IntensityThresholdL2, out _fartv_valb) || _fartv_valb < 0)
                    {
                        MessageBox.Show("Require lower threshold value.", "Intensity threshold (L)", MessageBoxButton.OK, MessageBoxImage.Error);
                        tbx_intthrel2.Focus();
                        return;
                    }
                    if (BoundryDetect2.Length == 0 || !int.TryParse(BoundryDetect2, out _boumingap) || _boumingap < 0)
                    {
                        MessageBox.Show("Require minimum detection value.", "Boundry detect (minimum)", MessageBoxButton.OK, MessageBoxImage.Error);
                        tbx_boundet2.Focus();
                        return;
                    }
                    if (BoundryThreshold2.Length == 0 || !int.TryParse(BoundryThreshold2, out _boumtv_valb) || _boumtv_valb < 0)
                    {
                        MessageBox.Show("Require detection threshold value.", "Boundry threshold", MessageBoxButton.OK, MessageBoxImage.Error);
                        tbx_bounthre2.Focus();
                        return;
                    }
                    if (DelayPerPort2.Length == 0 || !int.TryParse(DelayPerPort2, out _delayport) || _delayport < 0)
                    {
                        MessageBox.Show("Set port latency.", "Port Latency", MessageBoxButton.OK, MessageBoxImage.Error);
                        tbx_delayport2.Focus();
                        return;
                    }
                    if (DelayPerFocus2.Length == 0 || !int.TryParse(DelayPerFocus2, out _delayfocus) || _delayfocus < 0)
                    {
                        MessageBox.Show("Set focusing time.", "Focusing Time", MessageBoxButton.OK, MessageBoxImage.Error);
                        tbx_delayfocus2.Focus();
                        return;
                    }

                    xml_control.WriteConfig("Scope", "IntH2", string.Format("{0}", IntensityThresholdH2));
                    InspecCommon._af_intensity_thre_h2 = _farea_valb;
                    xml_control.WriteConfig("Scope", "IntL2", string.Format("{0}", IntensityThresholdL2));
                    InspecCommon._af_intensity_thre_l2 = _fartv_valb;
                    xml_control.WriteConfig("Scope", "BorDt2", string.Format("{0}", BoundryDetect2));
                    InspecCommon._af_boundry_detect2 = _boumingap;
                    xml_control.WriteConfig("Scope", "BorTh2", string.Format("{0}", BoundryThreshold2));
                    InspecCommon._af_boundry_thre2 = _boumtv_valb;

                    // As on page 3, this runs only after the second group's values are stored.
                    Appenv.main.SetFocusRange();

                    // Skip-at-fail belongs to this page, so it is stored only when page 4 is
                    // saved.
                    xml_control.WriteConfig("Inspection", "SkipAtFail", chbx_skip.IsChecked == true ? "Y" : "N");
                    InspecCommon._skip_at_fail = chbx_skip.IsChecked == true ? true : false;

                    xml_control.WriteConfig("Inspection", "DelayPort2", string.Format("{0}", DelayPerPort2));
                    InspecCommon._delay_port2 = _delayport;
                    xml_control.WriteConfig("Inspection", "DelayFocus2", string.Format("{0}", DelayPerFocus2));
                    InspecCommon._delay_focus2 = _delayfocus;
                    break;
                case 5:
                    // Both exposure limits must be integers of zero or more. They are written
                    // under the Rsv7 and Rsv8 keys as typed.
                    if (MaxExposure.Length == 0 || !int.TryParse(MaxExposure, out _mtype) || _mtype < 0)
                    {
                        MessageBox.Show("Set Max Exposure time.", "Max Exposure Time (Metal Type)", MessageBoxButton.OK, MessageBoxImage.Error);
                        tbx_maxexp.Focus();
                        return;
                    }
                    if (MaxExposureDef.Length == 0 || !int.TryParse(MaxExposureDef, out _mdef) || _mdef < 0)
                    {
                        MessageBox.Show("Set Max Exposure time.", "Max Exposure Time (Default)", MessageBoxButton.OK, MessageBoxImage.Error);
                        tbx_maxexpd.Focus();
                        return;
                    }

                    xml_control.WriteConfig("System", "Rsv3", chbx_autonum.IsChecked == true ? "Y" : "N");
                    Appenv._auto_number = chbx_autonum.IsChecked == true ? true : false;
                    xml_control.WriteConfig("System", "Rsv4", chbx_showres.IsChecked == true ? "Y" : "N");
                    Appenv._show_image_results = chbx_showres.IsChecked == true ? true : false;

                    xml_control.WriteConfig("System", "Rsv5", chbx_interfe.IsChecked == true ? "Y" : "N");
                    // Updates the main window's flag first, then copies it into this form's
                    // property so both stay in step.
                    Appenv.main.INTERFEROMETER = chbx_interfe.IsChecked == true ? true : false;
                    INTERFEROMETER = Appenv.main.INTERFEROMETER;

                    // Saves whatever lbl_folder shows, trimmed, whether it came from the folder
                    // dialog or from the value loaded at startup.
                    xml_control.WriteConfig("System", "ReportFolder", lbl_folder.Text.Trim());
                    InspecCommon._report_folder = lbl_folder.Text.Trim();

                    xml_control.WriteConfig("System", "Rsv7", MaxExposure);
                    InspecCommon._max_exposure = _mtype;
                    xml_control.WriteConfig("System", "Rsv8", MaxExposureDef);
                    InspecCommon._max_exposure_def = _mdef;
                    break;
            }
            xml_control = null;
            // Shown once the selected page has been handled.
            MessageBox.Show("Saved.");
        }

        #region SubMthod
        private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed text is rejected by marking the event handled whenever
            // Common.AreAllValidNumericChars returns false for it. The text boxes that use this
            // handler therefore only receive characters that method accepts.
            e.Handled = !Common.AreAllValidNumericChars(e.Text);
            base.OnPreviewTextInput(e);
        }
        private void cbx_port_DropDownOpened(object sender, System.EventArgs e)
        {
            // Rebuilds the list each time it opens and keeps the current choice if that port is
            // still found.
            refreshPortCombo(cbx_port.Text);
        }
        private void refreshPortCombo(string _pre_sel)
        {
            cbx_port.Items.Clear();
            // The SELECT placeholder always sits at index 0, which SaveConfig page 1 refuses to
            // save.
            cbx_port.Items.Add("SELECT");
            // At most one serial port is listed: the one FindSerialName reports for the given
            // identifiers, or none.
            string? _name = Common.FindSerialName("484D", "3001");
            if (_name != null) cbx_port.Items.Add(_name);
            // A previous selection is restored only when a port was found. If the text matches no
            // item, SelectedIndex becomes -1 and falls back to SELECT. For example, a stored port
            // that is no longer present leaves SELECT chosen, and page 1 will not save until a
            // port is picked.
            if (cbx_port.Items.Count > 1 && _pre_sel.Length > 0)
            {
                cbx_port.Text = _pre_sel;
                if (cbx_port.SelectedIndex == -1) cbx_port.SelectedIndex = 0;
            }
            else
            {
                cbx_port.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Uses the same parsing checks as SaveConfig page 1. Only when the operator confirms with
        /// OK does it overwrite the static home coordinates, with z forced to 0.0, and tell the
        /// stage to set its home position. Cancel leaves everything unchanged.
        /// </summary>
        private void setRefHomePosition()
        {
            double _rhpx, _rhpy;
            if (RefHomePositionX.Length == 0 || !double.TryParse(RefHomePositionX, out _rhpx))
            {
                MessageBox.Show("Reference home position X error.", "Reference Home Position (X)", MessageBoxButton.OK, MessageBoxImage.Error);
                tbx_rhpx.Focus();
                return;
            }
            if (RefHomePositionY.Length == 0 || !double.TryParse(RefHomePositionY, out _rhpy))
            {
                MessageBox.Show("Reference home position Y error.", "Reference Home Position (Y)", MessageBoxButton.OK, MessageBoxImage.Error);
                tbx_rhpy.Focus();
                return;
            }
            if (MessageBoxResult.OK == MessageBox.Show("Set reference home position. Continue?", "Reference Home Position", MessageBoxButton.OKCancel, MessageBoxImage.Warning))
            {
                StageCommon._reference_home_x = _rhpx;
                StageCommon._reference_home_y = _rhpy;
                StageCommon._reference_home_z = 0.0;
                // The static coordinates are assigned before this call, so SetHomePosition runs
                // only after the new values are in place.
                Appenv.main.stageCon.SetHomePosition(true);
            }
        }
        #endregion
    }
}
