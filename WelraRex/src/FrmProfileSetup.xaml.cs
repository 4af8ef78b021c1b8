/*
 * Manages inspection profiles in one window: browsing, creating, editing, deleting, importing from
 * a .prf JSON file and exporting to one. A profile holds fiber and coating settings, core and
 * cladding diameters, one to six zones with optional defect and scratch limits, and, when the main
 * window reports an interferometer, region and angle values plus a grid of numbered interferometer
 * rows. The window is its own DataContext, and SMODE ("", NEW or EDT) drives ButtonControl, which
 * locks or unlocks the inputs and fills defaults. Choosing a profile sets _profileSelect and
 * _pre_idx; FillProfileData and FillInterProfile then copy that DataList.profileList entry into
 * the bound properties, the zone slides and intfList. Saving runs CheckProfile, calls
 * insert_profile or update_profile, then calls insert_profile_sub once per zone and
 * insert_profile_intf once per grid row, and finally refreshes the cached list and reloads the
 * profile combo.
 */
using WelraRex.Controls;
using SolvoDor.Data;
using MaterialDesignThemes.Wpf.Transitions;
using Microsoft.Win32;
using MySqlConnector;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelraRex {
    /// <summary>
    /// FrmProfileSetup.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class FrmProfileSetup : Window, INotifyPropertyChanged {
        /// <summary>
        /// Text fields behind the bound profile inputs; their property setters trim whitespace
        /// before storing.
        /// </summary>
        private string _ProfileName = string.Empty;
        private string _CoreDiameter = string.Empty;
        private string _CladdingDiameter = string.Empty;
        private string _Description = string.Empty;
        private string _User = string.Empty;
        private string _UserDate = string.Empty;

        /// <summary>
        /// Zero-based index of the zone tab last clicked, set through PAGE by rbtn_zone_Click.
        /// </summary>
        private int _page = 0;
        /// <summary>
        /// Toggled between 0 and 1 by the chgview button; deleting a profile is only allowed while
        /// it is 0.
        /// </summary>
        private int _page_intf = 0;

        /// <summary>
        /// Interferometer region and angle inputs kept as raw strings; CheckProfile parses the
        /// region values as non-negative integers.
        /// </summary>
        private string _FitRegion = string.Empty;
        private string _ExtRegion = string.Empty;
        private string _AvgRegion = string.Empty;
        private string _ApcAngle = string.Empty;

        /// <summary>
        /// Index in cbx_profile of the last selected item, or -1 before any selection;
        /// ReloadProfileData reuses it to restore the selection.
        /// </summary>
        private int _profileSelect = -1;
        /// <summary>
        /// Index into DataList.profileList of the selected profile, found by id; every read of
        /// stored profile data in edit, delete, export, cancel and update goes through it.
        /// </summary>
        private int _pre_idx = -1;

        /// <summary>
        /// While false in NEW mode, RefreshZoneInfo builds default zones instead of copying the
        /// selected profile's zones; save and cancel set it true so the reselection after them
        /// shows stored data.
        /// </summary>
        private bool _show = false;

        // 이벤트 생성
        public event PropertyChangedEventHandler PropertyChanged = null;

        //데이터가 변경되면 불러오는 호출
        protected virtual void RaisePropertyChanged(string propertyName) {
            // The event has no subscribers until a binding attaches, so the null check keeps early
            // property sets from throwing.
            if (PropertyChanged != null) //프로퍼티 변경 이벤트에 객체가 있다면
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public string ProfileName {
            get => _ProfileName;
            set {
                // Trim is called on the value, so these setters must never be given null.
                _ProfileName = value.Trim();
                RaisePropertyChanged("ProfileName");
            }
        }

        public string CoreDiameter {
            get => _CoreDiameter;
            set {
                _CoreDiameter = value.Trim();
                RaisePropertyChanged("CoreDiameter");
            }
        }

        public string CladdingDiameter {
            get => _CladdingDiameter;
            set {
                _CladdingDiameter = value.Trim();
                RaisePropertyChanged("CladdingDiameter");
            }
        }

        public string Description {
            get => _Description;
            set {
                _Description = value.Trim();
                RaisePropertyChanged("Description");
            }
        }

        public string User {
            get => _User;
            set {
                _User = value.Trim();
                RaisePropertyChanged("User");
            }
        }

        public string UserDate {
            get => _UserDate;
            set {
                _UserDate = value.Trim();
                RaisePropertyChanged("UserDate");
            }
        }

        /// <summary>
        /// Not trimmed, unlike the text properties above; the value is the zero-based zone index
        /// parsed from a radio button name.
        /// </summary>
        public int PAGE {
            get => _page;
            set {
                _page = value;
                RaisePropertyChanged("PAGE");
            }
        }

        public int PAGE_INTF {
            get => _page_intf;
            set {
                _page_intf = value;
                RaisePropertyChanged("PAGE_INTF");
            }
        }

        /// <summary>
        /// Region values are stored untrimmed; CheckProfile rejects empty or non-integer text
        /// before a save.
        /// </summary>
        public string FitRegion {
            get => _FitRegion;
            set {
                _FitRegion = value;
                RaisePropertyChanged("FitRegion");
            }
        }

        public string ExtRegion {
            get => _ExtRegion;
            set {
                _ExtRegion = value;
                RaisePropertyChanged("ExtRegion");
            }
        }

        public string AvgRegion {
            get => _AvgRegion;
            set {
                _AvgRegion = value;
                RaisePropertyChanged("AvgRegion");
            }
        }

        public string ApcAngle {
            get => _ApcAngle;
            set {
                _ApcAngle = value;
                RaisePropertyChanged("ApcAngle");
            }
        }

        // "" / NEW / EDT
        private string _smode = string.Empty;
        /// <summary>
        /// The setter raises no PropertyChanged; instead it calls ButtonControl so every mode
        /// change immediately reconfigures the buttons and inputs. Some handlers read _smode
        /// directly.
        /// </summary>
        public string SMODE {
            get => _smode;
            set {
                _smode = value;
                ButtonControl();
            }
        }

        /// <summary>
        /// Refreshes the profile cache before the window loads, because Window_Loaded and every
        /// fill method index DataList.profileList.
        /// </summary>
        public FrmProfileSetup() {
            InitializeComponent();

            this.Owner = Appenv.main;
            DATA.refreshData("PRF");
            this.DataContext = this;
        }

        /// <summary>
        /// Fills the fixed combos and then the profile combo; selecting the first profile there
        /// fires cbx_common_SelectionChanged, which fills every input before ButtonControl locks
        /// them for browse mode.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            this.cbx_zonenumber.Items.Clear();
            // Items "1" to "6", so throughout this class zone count is
            // cbx_zonenumber.SelectedIndex + 1.
            for (int i = 0; i < 6; i++) {
                this.cbx_zonenumber.Items.Add((i + 1).ToString());
            }

            this.cbx_fibertype.Items.Clear();
            for (int i = 0; i < DataList.fibertypeList.Count; i++) {
                // Each item carries the fiber type id, which SaveProfile and UpdateProfile send as
                // FIBERTYPE_ID.
                this.cbx_fibertype.Items.Add(new UserComboObject(DataList.fibertypeList[i].name, DataList.fibertypeList[i].id));
            }

            this.cbx_coattype.Items.Clear();
            // Item order matters: the stored coating_type is used directly as the index, and the
            // save methods map indices 1 to 3 to description tags.
            this.cbx_coattype.Items.Add("LIGHT");
            this.cbx_coattype.Items.Add("DARK");
            this.cbx_coattype.Items.Add("BARE");
            this.cbx_coattype.Items.Add("METAL");

            ReloadProfileData();
            ButtonControl();

            // The view switch button is shown only when an interferometer is present; otherwise
            // PAGE_INTF stays 0.
            if (Appenv.main.INTERFEROMETER) {
                this.btn_chgview.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Clears the grid rows and the main window's reference to this window.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e) {
            intfList.Clear();
            Appenv.main.frmProfileSetup = null;
        }

        /// <summary>
        /// Rebuilds the combo in the same order as DataList.profileList, which RefreshZoneInfo
        /// relies on when it uses SelectedIndex as a list index.
        /// </summary>
        private void ReloadProfileData() {
            this.cbx_profile.Items.Clear();
            for (int i = 0; i < DataList.profileList.Count; i++) {
                this.cbx_profile.Items.Add(new UserComboObject(DataList.profileList[i].name, DataList.profileList[i].id));
            }

            // Keeps the previous position if it still exists, otherwise falls back to the first
            // item; for example, with _profileSelect 4 and only four profiles left after a delete,
            // index 0 is selected.
            if (this.cbx_profile.Items.Count > _profileSelect && _profileSelect > -1) {
                this.cbx_profile.SelectedIndex = _profileSelect;
            }
            else {
                this.cbx_profile.SelectedIndex = 0;
            }
        }

        private void FillProfileData() {    // copy to textboxes
            // Resetting to -1 first makes the next assignment a real change even when the zone
            // count is the same, so the handler (which ignores -1) always rebuilds the zone
            // slides; for example, a stored zoneCount of 4 selects index 3.
            this.cbx_zonenumber.SelectedIndex = -1;
            this.cbx_zonenumber.SelectedIndex = DataList.profileList[_pre_idx].zoneCount - 1;
            // Any fiber type other than "SINGLE" selects index 1, so this assumes the second fiber
            // type item is the non-single one.
            this.cbx_fibertype.SelectedIndex = !DataList.profileList[_pre_idx].fibertype.Equals("SINGLE") ? 1 : 0;
            this.cbx_coattype.SelectedIndex = DataList.profileList[_pre_idx].coating_type;
            CoreDiameter = string.Format("{0}", DataList.profileList[_pre_idx].coreDiameter);
            CladdingDiameter = string.Format("{0}", DataList.profileList[_pre_idx].claddingDiameter);
            Description = DataList.profileList[_pre_idx].description;
            User = DataList.profileList[_pre_idx].chg_user;
            UserDate = DataList.profileList[_pre_idx].chg_date;
        }

        private bool _multiFiber = false;
        /// <summary>
        /// Runs only with an interferometer, so without one the interferometer inputs keep whatever
        /// values they had.
        /// </summary>
        private void FillInterProfile() {
            if (Appenv.main.INTERFEROMETER) {
                this.cbx_conntype.SelectedIndex = DataList.profileList[_pre_idx].conectorType;
                this.cbx_apctype.SelectedIndex = DataList.profileList[_pre_idx].apcType;
                _multiFiber = DataList.profileList[_pre_idx].multiFiber;
                this.chbx_multi.IsChecked = _multiFiber;
                FitRegion = string.Format("{0}", DataList.profileList[_pre_idx].fitRegion);
                ExtRegion = string.Format("{0}", DataList.profileList[_pre_idx].extRegion);
                AvgRegion = string.Format("{0}", DataList.profileList[_pre_idx].avgRegion);
                // One decimal place, for example an angle of 8 is shown as "8.0".
                ApcAngle = string.Format("{0:F1}", DataList.profileList[_pre_idx].apcAngle);
                intfList.Clear();
                // A new list is created so adding or removing grid rows does not change the cached
                // profile's own list.
                intfList = new List<IntfItem>(DataList.profileList[_pre_idx].intfList);
                FillInterList();
            }
        }

        /// <summary>
        /// Rows shown in dg_intf and written by insert_profile_intf; their seq values run from 1 up
        /// to 9, or up to 12 for multi fiber.
        /// </summary>
        private List<IntfItem> intfList = new List<IntfItem>();
        /// <summary>
        /// Builds the full default row set for the current fiber mode (12 rows for multi fiber, 9
        /// otherwise), keeps any existing row whose seq matches, then applies the PC/APC rule and
        /// rebinds the grid.
        /// </summary>
        private void FillInterList() {
            int _cnt = _multiFiber ? 12 : 9;
            // With no rows yet, the grid starts as all-default rows with min and max 0 and use_yn
            // off.
            if (intfList.Count == 0) {
                intfList.Clear();
                for (int i = 0; i < _cnt; i++) {
                    IntfItem ii = new IntfItem {
                        seq = i + 1,
                        item = DATA.InterProfile(i + 1, _multiFiber),
                        min = 0,
                        max = 0,
                        use_yn = false
                    };
                    intfList.Add(ii);
                }
            }
            else {
                // Existing rows replace defaults with the same seq; rows whose seq is beyond the
                // new count are dropped, for example seq 10 to 12 when switching from multi to
                // single fiber.
                List<IntfItem> _new_intfList = new List<IntfItem>();
                for (int i = 0; i < _cnt; i++) {
                    IntfItem ii = new IntfItem {
                        seq = i + 1,
                        item = DATA.InterProfile(i + 1, _multiFiber),
                        min = 0,
                        max = 0,
                        use_yn = false
                    };
                    _new_intfList.Add(ii);
                }

                for (int i = 0; i < intfList.Count; i++) {
                    for (int j = 0; j < _new_intfList.Count; j++) {
                        if (intfList[i].seq == _new_intfList[j].seq) {
                            _new_intfList[j] = intfList[i];
                            break;
                        }
                    }
                }
                intfList.Clear();
                intfList = _new_intfList;
            }

            // For single fiber only, PC type (index 0) removes rows 4 and 5 and APC type re-adds
            // them; multi fiber keeps all 12 rows.
            if (!_multiFiber) {
                if (this.cbx_apctype.SelectedIndex == 0) {      // PC type
                    RemoveAtInterList(4);
                    RemoveAtInterList(5);
                }
                else {                                          // APC type
                    // Order matters: InsertAtInterList needs the row before the given seq to be
                    // present, so 4 must be inserted before 5.
                    InsertAtInterList(4);
                    InsertAtInterList(5);
                }
            }

            // A List raises no change notifications, so the source is cleared and set again to
            // make the grid redraw.
            this.dg_intf.ItemsSource = null;
            this.dg_intf.ItemsSource = intfList;
        }

        /// <summary>
        /// Removes the first row with the given seq; does nothing if no row has it.
        /// </summary>
        private void RemoveAtInterList(int _seq) {
            for (int i = 0; i < intfList.Count; i++) {
                if (intfList[i].seq == _seq) {
                    intfList.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Inserts a default row just after the row with seq - 1, only when that row exists and no
        /// row with the given seq exists yet. For example, with rows 1,2,3,6,…, inserting 4 finds
        /// seq 3 at index 2, so it goes in at index 3.
        /// </summary>
        private void InsertAtInterList(int _seq) {
            bool _chk = false;
            int _idx = -1;
            for (int i = 0; i < intfList.Count; i++) {
                if (intfList[i].seq == _seq - 1) {
                    _idx = i + 1;
                }

                if (intfList[i].seq == _seq) {
                    _chk = true;
                    break;
                }
            }

            if (!_chk && _idx > -1) {
                IntfItem ii = new IntfItem {
                    seq = _seq,
                    item = DATA.InterProfile(_seq, _multiFiber),
                    min = 0,
                    max = 0,
                    use_yn = false
                };

                intfList.Insert(_idx, ii);
            }
        }

        /// <summary>
        /// Rebuilds one tab radio button and one slide holding a ZoneControl for each zone in the
        /// selected zone count, filled either from the profile selected in cbx_profile or with
        /// new-profile defaults.
        /// </summary>
        private void RefreshZoneInfo() {
            int _idx = 0;
            int _cnt = 1;

            // Stored data is used unless the window is in NEW mode with _show false; _idx is the
            // combo position, which matches the list position because ReloadProfileData adds items
            // in list order.
            if (!(this.SMODE.Equals("NEW") && !_show))
                _idx = this.cbx_profile.SelectedIndex;
            _cnt = this.cbx_zonenumber.SelectedIndex + 1;

            this.spnl_zone.Children.Clear();
            this.tran_zone.Items.Clear();

            for (int i = 0; i < _cnt; i++) {
                // The name "rbtn_{i}" is parsed back by rbtn_zone_Click, so the "rbtn_" prefix and
                // the zero-based index must stay in this form.
                RadioButton rbtn = new RadioButton {
                    Name = string.Format("rbtn_{0}", i),
                    Style = FindResource("MaterialDesignTabRadioButton") as Style,
                    FontSize = 14,
                    Margin = new Thickness(2),
                    Content = string.Format("Zone{0}", (i + 1))
                };
                rbtn.Click += rbtn_zone_Click;
                if (i == 0)
                    rbtn.IsChecked = true;
                this.spnl_zone.Children.Add(rbtn);

                TransitionerSlide ts = new TransitionerSlide();
                ZoneControl zc = new ZoneControl();

                // In browse mode the zone controls are read-only; in NEW and EDT they keep the
                // ZoneControl default.
                if (this.SMODE.Length == 0)
                    zc.EDITABLE = false;

                if (!(this.SMODE.Equals("NEW") && !_show)) {
                    // Only zones the stored profile has are filled; for example, raising a 3-zone
                    // profile to 5 leaves zones 4 and 5 empty for the user.
                    if (DataList.profileList[_idx].zoneCount > 0 && i < DataList.profileList[_idx].zoneCount) {
                        zc.ZoneName = DataList.profileList[_idx].zoneList[i].name;
                        zc.ZoneColor = DataList.profileList[_idx].zoneList[i].color;
                        zc.InnerDiameter = string.Format("{0}", DataList.profileList[_idx].zoneList[i].innerDiameter);
                        zc.OuterDiameter = string.Format("{0}", DataList.profileList[_idx].zoneList[i].outerDiameter);
                        // Each optional limit is shown only when its check flag is set, otherwise
                        // the field stays empty, which the save methods turn into null.
                        if (DataList.profileList[_idx].zoneList[i].chkMaxDefectDiameter)
                            zc.DefMaxDiameter = string.Format("{0:F}", DataList.profileList[_idx].zoneList[i].maxDefectsDiameter);
                        if (DataList.profileList[_idx].zoneList[i].chkMaxNumberDefect)
                            zc.DefMaxNumber = string.Format("{0}", DataList.profileList[_idx].zoneList[i].maxNumberDefect);
                        if (DataList.profileList[_idx].zoneList[i].chkMinDefectDiameter)
                            zc.DefMinDiameter = string.Format("{0:F}", DataList.profileList[_idx].zoneList[i].minDefectDiameter);
                        if (DataList.profileList[_idx].zoneList[i].chkMaxScratches)
                            zc.ScrMaxNumber = string.Format("{0}", DataList.profileList[_idx].zoneList[i].maxScratches);
                        if (DataList.profileList[_idx].zoneList[i].chkMaxScratchWidth)
                            zc.ScrMaxWidth = string.Format("{0:F}", DataList.profileList[_idx].zoneList[i].maxScratchWidth);
                        if (DataList.profileList[_idx].zoneList[i].chkMinScratchWidth)
                            zc.ScrMinWidth = string.Format("{0:F}", DataList.profileList[_idx].zoneList[i].minScratchWidth);
                    }
                }
                else {
                    // New profiles get "Zone1" to "Zone6" and a fixed color per index; the six
                    // cases cover the six possible zone counts.
                    zc.ZoneName = $"Zone{i + 1}";
                    switch (i) {
                        case 0:
                            zc.ZoneColor = "#FF0000FF";
                            break;
                        case 1:
                            zc.ZoneColor = "#FF00FFFF";
                            break;
                        case 2:
                            zc.ZoneColor = "#FFFF00FF";
                            break;
                        case 3:
                            zc.ZoneColor = "#FF000000";
                            break;
                        case 4:
                            zc.ZoneColor = "#FFFFFF00";
                            break;
                        case 5:
                            zc.ZoneColor = "#FF00FF00";
                            break;
                    }
                }
                ts.Content = zc;
                this.tran_zone.Items.Add(ts);
            }
            // Shows the first slide, matching the first radio button, which is the one checked.
            this.tran_zone.SelectedIndex = 0;
        }

        private void rbtn_zone_Click(object sender, RoutedEventArgs e) {
            // Takes the text after "rbtn_", so "rbtn_2" selects page 2, the third zone.
            PAGE = int.Parse((sender as RadioButton).Name.Substring(5));
        }

        /// <summary>
        /// Switching multi fiber only matters in NEW or EDT; in browse mode the flag changes but
        /// the grid is left as is.
        /// </summary>
        private void chbx_multi_Click(object sender, RoutedEventArgs e) {
            _multiFiber = this.chbx_multi.IsChecked.GetValueOrDefault();

            if (_smode.Length > 0) {
                intfList.Clear();
                // In EDT the stored rows are reused only when the stored profile has the same
                // multi-fiber setting; otherwise, and always in NEW, the list is left empty so
                // FillInterList builds defaults.
                if (!_smode.Equals("NEW")) {
                    if (_multiFiber && DataList.profileList[_pre_idx].multiFiber) {
                        intfList = new List<IntfItem>(DataList.profileList[_pre_idx].intfList);
                    }
                    else if (!_multiFiber && !DataList.profileList[_pre_idx].multiFiber) {
                        intfList = new List<IntfItem>(DataList.profileList[_pre_idx].intfList);
                    }
                }
                FillInterList();
            }
        }

        /// <summary>
        /// 버튼 컨트롤
        /// </summary>
        private void ButtonControl() {
            // _bet becomes true in NEW and EDT and flips the buttons so only save and cancel are
            // available while editing.
            bool _bet = false;

            // EMPTY (First screen)
            if (this.SMODE.Length == 0) {
                this.cbx_profile.IsEnabled = true;
                this.cbx_profile.Visibility = Visibility.Visible;
                this.tbx_profile.Visibility = Visibility.Hidden;
                ProfileName = string.Empty;
                this.grd_zone.IsEnabled = false;
                for (int i = 0; i < this.tran_zone.Items.Count; i++) {
                    ZoneControl _zc = (this.tran_zone.Items[i] as TransitionerSlide).Content as ZoneControl;
                    _zc.EDITABLE = false;
                }
                this.grd_intf.IsEnabled = false;
                this.dg_intf.IsEnabled = false;
                this._show = false;
            }
            else {
                // NEW or EDT
                switch (this.SMODE) {
                    case "NEW":
                        // The name text box replaces the combo, since a new profile needs a name
                        // that CheckProfile requires.
                        this.cbx_profile.Visibility = Visibility.Hidden;
                        this.tbx_profile.Visibility = Visibility.Visible;
                        // -1 then 3 forces a zone rebuild with 4 default zones, even if the count
                        // was already 4.
                        this.cbx_zonenumber.SelectedIndex = -1;
                        this.cbx_zonenumber.SelectedIndex = 3;
                        this.cbx_fibertype.SelectedIndex = 0;
                        this.cbx_coattype.SelectedIndex = 0;
                        CoreDiameter = "9";
                        CladdingDiameter = "125";
                        Description = string.Empty;
                        if (Appenv.main.INTERFEROMETER) {
                            this.cbx_conntype.SelectedIndex = 0;
                            this.cbx_apctype.SelectedIndex = 0;
                            FitRegion = "250";
                            ExtRegion = "140";
                            AvgRegion = "50";
                            ApcAngle = "0";
                            // intfList is not cleared before this call, so rows of the profile
                            // shown before NEW that share a seq are carried into the new grid.
                            FillInterList();
                        }
                        break;
                    case "EDT":
                        // The profile combo is locked so the selection, and with it _pre_idx,
                        // cannot change during an edit.
                        this.cbx_profile.IsEnabled = false;
                        if (Appenv.main.INTERFEROMETER) {
                            // Interferometer defaults are applied only when the stored profile had
                            // no rows.
                            if (intfList.Count == 0) {
                                FitRegion = "250";
                                ExtRegion = "140";
                                AvgRegion = "50";
                                ApcAngle = "0";
                                FillInterList();
                            }
                        }
                        break;
                }

                this.grd_zone.IsEnabled = true;
                // Only existing slides are unlocked here; slides rebuilt later in NEW or EDT are
                // never set read-only because SMODE is not empty.
                for (int i = 0; i < this.tran_zone.Items.Count; i++) {
                    ZoneControl _zc = (this.tran_zone.Items[i] as TransitionerSlide).Content as ZoneControl;
                    _zc.EDITABLE = true;
                }
                this.grd_intf.IsEnabled = true;
                this.dg_intf.IsEnabled = true;
                // User and change date are cleared because the save records the current user.
                User = string.Empty;
                UserDate = string.Empty;
                _bet = true;
            }

            this.btn_new.IsEnabled = !_bet;
            this.btn_edit.IsEnabled = !_bet;
            this.btn_delete.IsEnabled = !_bet;
            this.btn_save.IsEnabled = _bet;
            this.btn_cancel.IsEnabled = _bet;
        }

        /// <summary>
        /// Every button shares this handler; the command is the button name after the 4-character
        /// "btn_" prefix, for example "btn_save" gives "save".
        /// </summary>
        private void btn_common_Click(object sender, RoutedEventArgs e) {
            string _strCMD = (sender as Button).Name.Substring(4);
            switch (_strCMD) {
                case "new":                 // add profile
                    this.SMODE = "NEW";
                    break;
                case "edit":                // modify profile
                    // Edit needs a selected profile whose editable flag is set; default profiles
                    // only get a warning.
                    if (_profileSelect > -1) {
                        if (DataList.profileList[_pre_idx].editable) {
                            this.SMODE = "EDT";
                        }
                        else {
                            MessageBox.Show("Default profile, cannot edit.", "PROFILE", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    break;
                case "delete":              // delete profile
                    if (_profileSelect > -1) {
                        if (DataList.profileList[_pre_idx].editable) {
                            // Delete runs only while PAGE_INTF is 0 and after confirmation.
                            if (PAGE_INTF == 0) {
                                if (MessageBox.Show(string.Format("[{0}]\nDelete profile?", cbx_profile.Text), "Delete profile", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
                                    // After the database delete the cache and the main window's
                                    // combo are refreshed, then the combo is cleared and reloaded;
                                    // the old _profileSelect is kept and reused if it is still in
                                    // range, otherwise the first item is chosen.
                                    DeleteProfile();
                                    DATA.refreshData("PRF");
                                    Appenv.main.RefreshProfileCombo();
                                    SMODE = string.Empty;
                                    cbx_profile.SelectedIndex = -1;
                                    ReloadProfileData();
                                }
                            }
                        }
                        else {
                            MessageBox.Show("Default profile, cannot delete.", "PROFILE", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    break;
                case "save":                // save or update profile
                    // CheckProfile stops at the first invalid input with its own message, so
                    // nothing is written unless every check passes.
                    if (CheckProfile()) {
                        if (MessageBox.Show(string.Format("Save {0} profile?", this.SMODE.Equals("NEW") ? "save" : "update"), string.Format("{0} profile", this.SMODE.Equals("NEW") ? "Save" : "Update"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {   // 저장 확인
                            switch (this.SMODE) {                       // 신규 / 수정
                                case "NEW":
                                    string _newName = ProfileName;
                                    // A name already in the cache (index not -1) is refused and
                                    // return keeps the window in NEW mode so the name can be
                                    // changed.
                                    int _ck = DataList.findListIndexByName("PRF", _newName);
                                    if (_ck == -1) {
                                        SaveProfile(false);
                                        // Setting _show before the reselection below makes
                                        // RefreshZoneInfo, still running in NEW mode, copy the
                                        // saved zones rather than defaults.
                                        _show = true;
                                    }
                                    else {
                                        MessageBox.Show("Existed profile."
                                            , "Add profile", MessageBoxButton.OK, MessageBoxImage.Warning);
                                        return;
                                    }
                                    break;
                                case "EDT":
                                    UpdateProfile();
                                    break;
                            }

                            DATA.refreshData("PRF");
                            Appenv.main.RefreshProfileCombo();
                            ReloadProfileData();

                            // SMODE is still NEW or EDT here; NEW selects the last combo item,
                            // which assumes the new profile comes last in the refreshed list,
                            // while EDT reselects the edited one.
                            this.cbx_profile.SelectedIndex = this.SMODE.Equals("NEW") ? this.cbx_profile.Items.Count - 1 : _profileSelect;

                            SMODE = string.Empty;
                        }
                    }
                    break;
                case "cancel":              // cancel save or update
                    // _show is set first so the refill, which runs while SMODE is still NEW or
                    // EDT, shows the stored zones instead of defaults.
                    _show = true;
                    if (_pre_idx > -1) {
                        FillProfileData();
                        FillInterProfile();
                    }
                    this.SMODE = string.Empty;
                    break;
                case "close":               // close window
                    // Closing asks for confirmation only while editing, since only then are there
                    // unsaved inputs.
                    if (this.SMODE.Length == 0) {
                        this.Close();
                    }
                    else {
                        if (MessageBox.Show("Close window without save?", "Close window", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            this.Close();
                    }
                    break;
                case "chgview":
                    // Flips the interferometer view between 0 and 1.
                    PAGE_INTF = PAGE_INTF == 0 ? 1 : 0;
                    break;
                case "imp":
                    ImportProfileData();
                    break;
                case "exp":
                    // Export needs a selected profile; with none, only a message is shown.
                    if (_profileSelect > -1) {
                        ExportProfileData();
                    }
                    else {
                        MessageBox.Show("Profile not selected.");
                    }
                    break;
            }
        }

        /// <summary>
        /// Shared by the combos; the command is the name after "cbx_". Index -1 comes from the
        /// resets before reselection and is ignored.
        /// </summary>
        private void cbx_common_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if ((sender as ComboBox).SelectedIndex == -1) {
                return;
            }

            string _strCMD = (sender as ComboBox).Name.Substring(4);

            switch (_strCMD) {
                case "profile":
                    _profileSelect = this.cbx_profile.SelectedIndex;
                    // _pre_idx is found by the item's id, so it points into DataList.profileList
                    // independently of the combo position.
                    _pre_idx = DataList.findListIndex("PRF", (this.cbx_profile.SelectedItem as UserComboObject).getUserValue1ByInt);

                    FillProfileData();
                    FillInterProfile();
                    break;
                case "zonenumber":
                    // During Fill_ImportProfile the zone rebuild is skipped because that method
                    // builds the zones from the imported data itself.
                    if (!_import_profile)
                        RefreshZoneInfo();
                    break;
                case "apctype":
                    // Only while editing a single-fiber profile: the stored rows of the profile at
                    // _pre_idx (if any) are reloaded so that switching back to APC brings rows 4
                    // and 5 back with their stored values, then FillInterList removes or inserts
                    // those rows.
                    if (_smode.Length > 0) {
                        if (!_multiFiber) {
                            intfList.Clear();
                            if (_pre_idx > -1) {
                                intfList = new List<IntfItem>(DataList.profileList[_pre_idx].intfList);
                            }
                            FillInterList();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// 입력 데이터 체크
        /// </summary>
        private bool CheckProfile() {
            // Validates in a fixed order and stops at the first failure with a message; zero is
            // accepted everywhere a number is required.
            int _ival = 0;
            double _dval = 0.0, _dOuter = 0.0, _bfOuter = 0.0;

            if (SMODE.Equals("NEW")) {
                if (ProfileName.Length == 0) {
                    MessageBox.Show("Need profile name.", "Profile Name", MessageBoxButton.OK, MessageBoxImage.Stop);
                    return false;
                }
            }

            // Both diameters must parse as numbers of at least 0; empty text fails.
            if (CoreDiameter.Length == 0 || !double.TryParse(CoreDiameter, out _dval) || _dval < 0.0) {
                MessageBox.Show("Input positive number including 0.", "Core Diameter", MessageBoxButton.OK, MessageBoxImage.Stop);
                return false;
            }

            if (CladdingDiameter.Length == 0 || !double.TryParse(CladdingDiameter, out _dval) || _dval < 0.0) {
                MessageBox.Show("Input positive number including 0.", "Cladding Diameter", MessageBoxButton.OK, MessageBoxImage.Stop);
                return false;
            }

            //Zone
            int _zoneCount = this.cbx_zonenumber.SelectedIndex + 1;
            // Reads the first zoneCount slides, so the slides must have been built for the current
            // zone number.
            for (int i = 0; i < _zoneCount; i++) {
                ZoneControl _zc = (this.tran_zone.Items[i] as TransitionerSlide).Content as ZoneControl;
                if (_zc.ZoneName.Length == 0) {
                    MessageBox.Show($"Input zone{i + 1}'s name.", "Zone Name", MessageBoxButton.OK, MessageBoxImage.Stop);
                    return false;
                }

                if (_zc.InnerDiameter.Length == 0 || !double.TryParse(_zc.InnerDiameter, out _dval) || _dval < 0.0) {
                    MessageBox.Show($"[Zone{i + 1}] Input positive number including 0.", "Inner Diameter", MessageBoxButton.OK, MessageBoxImage.Stop);
                    return false;
                }

                if (_zc.OuterDiameter.Length == 0 || !double.TryParse(_zc.OuterDiameter, out _dOuter) || _dOuter < 0.0) {
                    MessageBox.Show($"[Zone{i + 1}] Input positive number including 0.", "Outer Diameter", MessageBoxButton.OK, MessageBoxImage.Stop);
                    return false;
                }

                // _dval still holds the inner diameter parsed above, so no other parse may come
                // between these checks; equal values fail, for example inner 9 and outer 9.
                if (_dval >= _dOuter) {
                    MessageBox.Show($"[Zone{i + 1}] The outer diameter must be bigger than the inner diameter.", "Diameter Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                    return false;
                }

                if (i > 0) {
                    // Zones must not overlap: if zone 1 ends at 9, zone 2 may start at 9 or more
                    // but not at 8.
                    if (_bfOuter > _dval) {
                        MessageBox.Show($"[Zone{i + 1}] The inner diameter must be equal to or greater than the previous outer diameter.", "Diameter Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                        return false;
                    }
                }
                _bfOuter = _dOuter;

                // The optional limits may be empty; when filled, counts must be non-negative
                // integers and sizes non-negative numbers.
                if (_zc.DefMaxDiameter.Length > 0) {
                    if (!double.TryParse(_zc.DefMaxDiameter, out _dval) || _dval < 0.0) {
                        MessageBox.Show($"[Zone{i + 1}] Input positive number including 0.", "[Defects] Diameter Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                        return false;
                    }
                }

                if (_zc.DefMaxNumber.Length > 0) {
                    if (!int.TryParse(_zc.DefMaxNumber, out _ival) || _ival < 0) {
                        MessageBox.Show($"[Zone{i + 1}] Input positive number including 0.", "[Defects] Number Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                        return false;
                    }
                }

                if (_zc.DefMinDiameter.Length > 0) {
                    if (!double.TryParse(_zc.DefMinDiameter, out _dval) || _dval < 0.0) {
                        MessageBox.Show($"[Zone{i + 1}] Input positive number including 0.", "[Defects] Diameter Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                        return false;
                    }
                }

                if (_zc.ScrMaxNumber.Length > 0) {
                    if (!int.TryParse(_zc.ScrMaxNumber, out _ival) || _ival < 0) {
                        MessageBox.Show($"[Zone{i + 1}] Input positive number including 0.", "[Scratches] Number Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                        return false;
                    }
                }

                if (_zc.ScrMaxWidth.Length > 0) {
                    if (!double.TryParse(_zc.ScrMaxWidth, out _dval) || _dval < 0.0) {
                        MessageBox.Show($"[Zone{i + 1}] Input positive number including 0.", "[Scratches] Diameter Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                        return false;
                    }
                }

                if (_zc.ScrMinWidth.Length > 0) {
                    if (!double.TryParse(_zc.ScrMinWidth, out _dval) || _dval < 0.0) {
                        MessageBox.Show($"[Zone{i + 1}] Input positive number including 0.", "[Scratches] Diameter Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                        return false;
                    }
                }
            }
            //--------

            if (Appenv.main.INTERFEROMETER) {
                // Region values must be non-negative integers, for example "250" passes and "25.5"
                // fails.
                if (FitRegion.Length == 0 || !int.TryParse(FitRegion, out _ival) || _ival < 0) {
                    MessageBox.Show("Input positive number including 0.", "Fitting Region", MessageBoxButton.OK, MessageBoxImage.Stop);
                    return false;
                }

                if (ExtRegion.Length == 0 || !int.TryParse(ExtRegion, out _ival) || _ival < 0) {
                    MessageBox.Show("Input positive number including 0.", "Extracting Region", MessageBoxButton.OK, MessageBoxImage.Stop);
                    return false;
                }

                if (AvgRegion.Length == 0 || !int.TryParse(AvgRegion, out _ival) || _ival < 0) {
                    MessageBox.Show("Input positive number including 0.", "Averaging Region", MessageBoxButton.OK, MessageBoxImage.Stop);
                    return false;
                }

                // The angle is checked only for APC (index 1); for PC it is overwritten with "0",
                // so validation also changes the value that is saved.
                if (this.cbx_apctype.SelectedIndex == 1) {      // APC
                    if (!double.TryParse(ApcAngle, out _dval) || _dval < 0.0) {
                        MessageBox.Show("Input positive number including 0.", "APC Angle", MessageBoxButton.OK, MessageBoxImage.Stop);
                        return false;
                    }
                }
                else {                                       // PC
                    ApcAngle = "0";
                }

                // With an interferometer at least one grid row is required.
                if (intfList.Count == 0) {
                    MessageBox.Show("No interferometer parameters.", "Interferometer Parameters", MessageBoxButton.OK, MessageBoxImage.Stop);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Inserts the profile from the current inputs and gets the new id, then inserts one zone
        /// row per zone and, when an interferometer is present or _intf_data is true (import), one
        /// row per grid entry. Any exception, including an id that does not parse as an integer, is
        /// shown in a message box.
        /// </summary>
        private void SaveProfile(bool _intf_data) {
            try {
                int _zoneCount = this.cbx_zonenumber.SelectedIndex + 1;
                MySqlCommand _cmd = new MySqlCommand();
                _cmd.Parameters.Clear();
                _cmd.CommandText = $"CALL insert_profile(@NAME, @FIBERTYPE_ID, @CORE, @CLADDING, @ZONE_CNT, @CONN_TYPE, @APC_TYPE, @FIT_REG, @EXT_REG, @AVG_REG, @APC_ANGLE, @DESCRIPTION, @EDITABLE, @CHG_ID);";
                _cmd.Parameters.AddWithValue("NAME", ProfileName);
                _cmd.Parameters.AddWithValue("FIBERTYPE_ID", (int)(this.cbx_fibertype.SelectedItem as UserComboObject).getUserValue1);
                _cmd.Parameters.AddWithValue("CORE", CoreDiameter);
                _cmd.Parameters.AddWithValue("CLADDING", CladdingDiameter);
                _cmd.Parameters.AddWithValue("ZONE_CNT", _zoneCount);
                // Connector and APC types are sent as combo indices only with an interferometer,
                // otherwise 0; region and angle text is sent either way.
                _cmd.Parameters.AddWithValue("CONN_TYPE", Appenv.main.INTERFEROMETER ? this.cbx_conntype.SelectedIndex : 0);
                _cmd.Parameters.AddWithValue("APC_TYPE", Appenv.main.INTERFEROMETER ? this.cbx_apctype.SelectedIndex : 0);
                _cmd.Parameters.AddWithValue("FIT_REG", FitRegion);
                _cmd.Parameters.AddWithValue("EXT_REG", ExtRegion);
                _cmd.Parameters.AddWithValue("AVG_REG", AvgRegion);
                _cmd.Parameters.AddWithValue("APC_ANGLE", ApcAngle);
                // The coating and multi-fiber state are appended to the description as tags: index
                // 1 gives "[DK]", 2 "[BR]", 3 "[MT]", index 0 nothing; for example "abc" with
                // index 2 and multi fiber is saved as "abc[BR][MF]".
                string _coattype = string.Empty;
                if (this.cbx_coattype.SelectedIndex == 1) {
                    _coattype = "[DK]";
                }
                else if (this.cbx_coattype.SelectedIndex == 2) {
                    _coattype = "[BR]";
                }
                else if (this.cbx_coattype.SelectedIndex == 3) {
                    _coattype = "[MT]";
                }

                if (_multiFiber) {
                    _coattype += "[MF]";
                }
                _cmd.Parameters.AddWithValue("DESCRIPTION", $"{Description}{_coattype}");
                _cmd.Parameters.AddWithValue("EDITABLE", 'Y');
                _cmd.Parameters.AddWithValue("CHG_ID", Appenv._user_id);

                // The procedure's single result is taken as the new profile id; zones and rows are
                // written only when it is above 0.
                int _pr_id = int.Parse(DBConnection.ExecuteQueryR1(_cmd));
                if (_pr_id > 0) {   // Zone
                    for (int i = 0; i < _zoneCount; i++) {
                        ZoneControl _zc = (this.tran_zone.Items[i] as TransitionerSlide).Content as ZoneControl;
                        _cmd.Parameters.Clear();
                        _cmd.CommandText = "CALL insert_profile_sub(@PROFILE_ID, @ZONE, @NAME, @COLOR, @INNER_DIAM, @OUTER_DIAM, @DEF_MAX_DIAM, @DEF_MAX_NUM, @DEF_MIN_DIAM, @SCR_MAX_NUM, @SCR_MAX_WID, @SCR_MIN_WID); ";
                        _cmd.Parameters.AddWithValue("PROFILE_ID", _pr_id);
                        _cmd.Parameters.AddWithValue("ZONE", i + 1);
                        _cmd.Parameters.AddWithValue("NAME", _zc.ZoneName);
                        _cmd.Parameters.AddWithValue("COLOR", _zc.ZoneColor);
                        _cmd.Parameters.AddWithValue("INNER_DIAM", _zc.InnerDiameter);
                        _cmd.Parameters.AddWithValue("OUTER_DIAM", _zc.OuterDiameter);
                        // Empty optional limits are sent as null rather than as empty text.
                        _cmd.Parameters.AddWithValue("DEF_MAX_DIAM", _zc.DefMaxDiameter.Length > 0 ? _zc.DefMaxDiameter : null);
                        _cmd.Parameters.AddWithValue("DEF_MAX_NUM", _zc.DefMaxNumber.Length > 0 ? _zc.DefMaxNumber : null);
                        _cmd.Parameters.AddWithValue("DEF_MIN_DIAM", _zc.DefMinDiameter.Length > 0 ? _zc.DefMinDiameter : null);
                        _cmd.Parameters.AddWithValue("SCR_MAX_NUM", _zc.ScrMaxNumber.Length > 0 ? _zc.ScrMaxNumber : null);
                        _cmd.Parameters.AddWithValue("SCR_MAX_WID", _zc.ScrMaxWidth.Length > 0 ? _zc.ScrMaxWidth : null);
                        _cmd.Parameters.AddWithValue("SCR_MIN_WID", _zc.ScrMinWidth.Length > 0 ? _zc.ScrMinWidth : null);

                        // A result of -1 counts as failure; break skips the remaining zones, but
                        // the interferometer rows are still written.
                        if (int.Parse(DBConnection.ExecuteQueryR1(_cmd)) == -1) {
                            MessageBox.Show("Error occured. [Zone Information]");
                            break;
                        }
                    }

                    // interferometer
                    if (Appenv.main.INTERFEROMETER || _intf_data) {
                        for (int i = 0; i < intfList.Count; i++) {
                            _cmd.Parameters.Clear();
                            _cmd.CommandText = "CALL insert_profile_intf(@PROFILE_ID, @SEQ, @VMIN, @VMAX, @USE_YN); ";
                            _cmd.Parameters.AddWithValue("PROFILE_ID", _pr_id);
                            _cmd.Parameters.AddWithValue("SEQ", intfList[i].seq);
                            // Min and max text comes from DATA.getInterProfileStr with selector 0
                            // for VMIN and 1 for VMAX, using the current fiber mode.
                            _cmd.Parameters.AddWithValue("VMIN", DATA.getInterProfileStr(intfList[i], 0, _multiFiber));
                            _cmd.Parameters.AddWithValue("VMAX", DATA.getInterProfileStr(intfList[i], 1, _multiFiber));
                            _cmd.Parameters.AddWithValue("USE_YN", intfList[i].use_yn ? "Y" : "N");

                            if (int.Parse(DBConnection.ExecuteQueryR1(_cmd)) == -1) {
                                MessageBox.Show("Error occured. [Interferometer]");
                                break;
                            }
                        }
                    }
                }
                else {
                    MessageBox.Show("[NEW] Save error.");
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Updates the profile at _pre_idx with the same parameter set as SaveProfile minus
        /// EDITABLE, then writes zones and grid rows through the same insert procedures keyed by
        /// the existing id; unlike SaveProfile, any -1 result returns at once.
        /// </summary>
        private void UpdateProfile() {
            try {
                int _pr_id = DataList.profileList[_pre_idx].id;
                int _zoneCount = this.cbx_zonenumber.SelectedIndex + 1;
                MySqlCommand _cmd = new MySqlCommand();
                _cmd.Parameters.Clear();
                _cmd.CommandText = "CALL update_profile(@ID, @FIBERTYPE_ID, @CORE, @CLADDING, @ZONE_CNT, @CONN_TYPE, @APC_TYPE, @FIT_REG, @EXT_REG, @AVG_REG, @APC_ANGLE, @DESCRIPTION, @CHG_ID);";
                _cmd.Parameters.AddWithValue("ID", _pr_id);
                _cmd.Parameters.AddWithValue("FIBERTYPE_ID", (int)(this.cbx_fibertype.SelectedItem as UserComboObject).getUserValue1);
                _cmd.Parameters.AddWithValue("CORE", CoreDiameter);
                _cmd.Parameters.AddWithValue("CLADDING", CladdingDiameter);
                _cmd.Parameters.AddWithValue("ZONE_CNT", _zoneCount);
                _cmd.Parameters.AddWithValue("CONN_TYPE", Appenv.main.INTERFEROMETER ? this.cbx_conntype.SelectedIndex : 0);
                _cmd.Parameters.AddWithValue("APC_TYPE", Appenv.main.INTERFEROMETER ? this.cbx_apctype.SelectedIndex : 0);
                _cmd.Parameters.AddWithValue("FIT_REG", FitRegion);
                _cmd.Parameters.AddWithValue("EXT_REG", ExtRegion);
                _cmd.Parameters.AddWithValue("AVG_REG", AvgRegion);
                _cmd.Parameters.AddWithValue("APC_ANGLE", ApcAngle);
                string _coattype = string.Empty;
                if (this.cbx_coattype.SelectedIndex == 1) {
                    _coattype = "[DK]";
                }
                else if (this.cbx_coattype.SelectedIndex == 2) {
                    _coattype = "[BR]";
                }
                else if (this.cbx_coattype.SelectedIndex == 3) {
                    _coattype = "[MT]";
                }

                if (_multiFiber) {
                    _coattype += "[MF]";
                }
                _cmd.Parameters.AddWithValue("DESCRIPTION", $"{Description}{_coattype}");
                _cmd.Parameters.AddWithValue("CHG_ID", Appenv._user_id);

                int _update = int.Parse(DBConnection.ExecuteQueryR1(_cmd));
                if (_update > 0) {
                    // Zone count is 0 only when no zone number is selected, in which case no zone
                    // rows are written.
                    if (_zoneCount > 0) {
                        // Zone
                        for (int i = 0; i < _zoneCount; i++) {
                            ZoneControl _zc = (this.tran_zone.Items[i] as TransitionerSlide).Content as ZoneControl;
                            _cmd.Parameters.Clear();
                            _cmd.CommandText = "CALL insert_profile_sub(@PROFILE_ID, @ZONE, @NAME, @COLOR, @INNER_DIAM, @OUTER_DIAM, @DEF_MAX_DIAM, @DEF_MAX_NUM, @DEF_MIN_DIAM, @SCR_MAX_NUM, @SCR_MAX_WID, @SCR_MIN_WID); ";
                            _cmd.Parameters.AddWithValue("PROFILE_ID", _pr_id);
                            _cmd.Parameters.AddWithValue("ZONE", i + 1);
                            _cmd.Parameters.AddWithValue("NAME", _zc.ZoneName);
                            _cmd.Parameters.AddWithValue("COLOR", _zc.ZoneColor);
                            _cmd.Parameters.AddWithValue("INNER_DIAM", _zc.InnerDiameter);
                            _cmd.Parameters.AddWithValue("OUTER_DIAM", _zc.OuterDiameter);
                            _cmd.Parameters.AddWithValue("DEF_MAX_DIAM", _zc.DefMaxDiameter.Length > 0 ? _zc.DefMaxDiameter : null);
                            _cmd.Parameters.AddWithValue("DEF_MAX_NUM", _zc.DefMaxNumber.Length > 0 ? _zc.DefMaxNumber : null);
                            _cmd.Parameters.AddWithValue("DEF_MIN_DIAM", _zc.DefMinDiameter.Length > 0 ? _zc.DefMinDiameter : null);
                            _cmd.Parameters.AddWithValue("SCR_MAX_NUM", _zc.ScrMaxNumber.Length > 0 ? _zc.ScrMaxNumber : null);
                            _cmd.Parameters.AddWithValue("SCR_MAX_WID", _zc.ScrMaxWidth.Length > 0 ? _zc.ScrMaxWidth : null);
                            _cmd.Parameters.AddWithValue("SCR_MIN_WID", _zc.ScrMinWidth.Length > 0 ? _zc.ScrMinWidth : null);

                            if (int.Parse(DBConnection.ExecuteQueryR1(_cmd)) == -1) {
                                MessageBox.Show("Error occured. [Zone Information]");
                                return;
                            }
                        }
                    }

                    //interferometer
                    if (Appenv.main.INTERFEROMETER) {
                        for (int i = 0; i < intfList.Count; i++) {
                            _cmd.Parameters.Clear();
                            _cmd.CommandText = "CALL insert_profile_intf(@PROFILE_ID, @SEQ, @VMIN, @VMAX, @USE_YN); ";
                            _cmd.Parameters.AddWithValue("PROFILE_ID", _pr_id);
                            _cmd.Parameters.AddWithValue("SEQ", intfList[i].seq);
                            _cmd.Parameters.AddWithValue("VMIN", DATA.getInterProfileStr(intfList[i], 0, _multiFiber));
                            _cmd.Parameters.AddWithValue("VMAX", DATA.getInterProfileStr(intfList[i], 1, _multiFiber));
                            _cmd.Parameters.AddWithValue("USE_YN", intfList[i].use_yn ? "Y" : "N");

                            if (int.Parse(DBConnection.ExecuteQueryR1(_cmd)) == -1) {
                                MessageBox.Show("Error occured. [Interferometer]");
                                return;
                            }
                        }
                    }
                }
                else {
                    MessageBox.Show("[NEW] Save error.");
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Deletes the profile at _pre_idx by id; a -1 result or an exception is only reported, and
        /// the caller refreshes the cache either way.
        /// </summary>
        private void DeleteProfile() {
            try {
                int _pr_id = DataList.profileList[_pre_idx].id;
                MySqlCommand _cmd = new MySqlCommand
                {
                    CommandText = "CALL delete_profile(@ID);"
                };
                _cmd.Parameters.AddWithValue("ID", _pr_id);
                if (int.Parse(DBConnection.ExecuteQueryR1(_cmd)) == -1) {
                    MessageBox.Show("Delete error.");
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.ToString());
            }
        }

        private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            // Setting Handled to true drops the typed text, so only input that
            // Common.AreAllValidNumericChars accepts reaches the box.
            e.Handled = !Common.AreAllValidNumericChars(e.Text);
            base.OnPreviewTextInput(e);
        }

        private void ExportProfileData() {
            // Only editable profiles are exported; for others nothing happens and no message is
            // shown.
            if (DataList.profileList[_pre_idx].editable) {
                if (MessageBox.Show(string.Format("[{0}] Export profile data.", DataList.profileList[_pre_idx].name), "EXPORT PROFILE", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
                    try {
                        // The cached profile object is written as JSON to the template folder
                        // under the home directory, named after the profile with a .prf extension,
                        // replacing any file with that name; any failure shows one generic
                        // message.
                        string _sData = JsonConvert.SerializeObject(DataList.profileList[_pre_idx]);
                        File.WriteAllText($@"{Appenv.HomeDir}\template\{DataList.profileList[_pre_idx].name}.prf", _sData);
                    }
                    catch {
                        MessageBox.Show("Error occured..");
                    }
                }
            }
        }

        /// <summary>
        /// Imports a profile from a .prf JSON file as a new profile: it fills the inputs from the
        /// file, then saves them through SaveProfile, so the current user is recorded as the
        /// changer.
        /// </summary>
        private void ImportProfileData() {
            if (MessageBox.Show("Import profile data. Would you like to continue?", "IMPORT PROFILE", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
                OpenFileDialog _ofd = new OpenFileDialog();
                _ofd.DefaultExt = ".prf";
                _ofd.Filter = "PROFILE Files (*.jig)|*.prf";

                if (_ofd.ShowDialog() == true) {
                    ProfileItem _objData = new ProfileItem(0, string.Empty);
                    try {
                        _objData = JsonConvert.DeserializeObject<ProfileItem>(File.ReadAllText(_ofd.FileName));
                    }
                    catch {
                        MessageBox.Show("Error occured..");
                        return;
                    }

                    // A file holding JSON null deserializes to null and is rejected here.
                    if (_objData == null) {
                        MessageBox.Show("No data.");
                        return;
                    }

                    // A name already in the cache is refused, so an import never overwrites an
                    // existing profile.
                    int _idx = DataList.findListIndexByName("PRF", _objData.name);

                    if (_idx == -1) {
                        string _pname = _objData.name;
                        Fill_ImportProfile(_objData);
                        // SaveProfile reads the controls, so Fill_ImportProfile must run first;
                        // true makes it write grid rows even without an interferometer.
                        SaveProfile(true);
                        DATA.refreshData("PRF");
                        Appenv.main.RefreshProfileCombo();
                        ReloadProfileData();
                        this.cbx_profile.SelectedIndex = this.cbx_profile.Items.Count - 1;

                        MessageBox.Show($"[{_pname}] Import complete.");
                    }
                    else {
                        MessageBox.Show("Profile already exists.");
                    }
                }
            }
        }

        /// <summary>
        /// True only while Fill_ImportProfile sets the zone number, so the selection handler skips
        /// RefreshZoneInfo.
        /// </summary>
        bool _import_profile = false;
        /// <summary>
        /// Copies an imported profile into the inputs and builds the zone slides and grid directly
        /// from it, independent of SMODE.
        /// </summary>
        private void Fill_ImportProfile(ProfileItem pi) {
            _import_profile = true;

            ProfileName = pi.name;
            // The flag above stops this from rebuilding zones from the selected profile; for
            // example zoneCount 3 selects index 2.
            this.cbx_zonenumber.SelectedIndex = pi.zoneCount - 1;
            this.cbx_fibertype.SelectedIndex = !pi.fibertype.Equals("SINGLE") ? 1 : 0;
            this.cbx_coattype.SelectedIndex = pi.coating_type;
            CoreDiameter = string.Format("{0}", pi.coreDiameter);
            CladdingDiameter = string.Format("{0}", pi.claddingDiameter);
            // The imported description gets the same coating and multi-fiber tags the save methods
            // append.
            string _coattype = string.Empty;
            if (this.cbx_coattype.SelectedIndex == 1) {
                _coattype = "[DK]";
            }
            else if (this.cbx_coattype.SelectedIndex == 2) {
                _coattype = "[BR]";
            }
            else if (this.cbx_coattype.SelectedIndex == 3) {
                _coattype = "[MT]";
            }

            if (pi.multiFiber) {
                _coattype += "[MF]";
            }
            Description = $"{pi.description}{_coattype}";
            User = pi.chg_user;
            UserDate = pi.chg_date;

            _import_profile = false;

            //Zone
            int _cnt = pi.zoneCount;
            this.spnl_zone.Children.Clear();
            this.tran_zone.Items.Clear();

            // Builds one tab and one editable slide per imported zone; pi.zoneList needs at least
            // zoneCount entries.
            for (int i = 0; i < _cnt; i++) {
                RadioButton rbtn = new RadioButton {
                    Name = string.Format("rbtn_{0}", i),
                    Style = FindResource("MaterialDesignTabRadioButton") as Style,
                    FontSize = 14,
                    Margin = new Thickness(2),
                    Content = string.Format("Zone{0}", (i + 1))
                };
                rbtn.Click += rbtn_zone_Click;
                if (i == 0)
                    rbtn.IsChecked = true;
                this.spnl_zone.Children.Add(rbtn);

                TransitionerSlide ts = new TransitionerSlide();
                ZoneControl zc = new ZoneControl {
                    EDITABLE = true,
                    ZoneName = pi.zoneList[i].name,
                    ZoneColor = pi.zoneList[i].color,
                    InnerDiameter = string.Format("{0}", pi.zoneList[i].innerDiameter),
                    OuterDiameter = string.Format("{0}", pi.zoneList[i].outerDiameter)
                };
                // Optional limits are filled only where the imported check flag is set, matching
                // RefreshZoneInfo.
                if (pi.zoneList[i].chkMaxDefectDiameter)
                    zc.DefMaxDiameter = string.Format("{0:F}", pi.zoneList[i].maxDefectsDiameter);
                if (pi.zoneList[i].chkMaxNumberDefect)
                    zc.DefMaxNumber = string.Format("{0}", pi.zoneList[i].maxNumberDefect);
                if (pi.zoneList[i].chkMinDefectDiameter)
                    zc.DefMinDiameter = string.Format("{0:F}", pi.zoneList[i].minDefectDiameter);
                if (pi.zoneList[i].chkMaxScratches)
                    zc.ScrMaxNumber = string.Format("{0}", pi.zoneList[i].maxScratches);
                if (pi.zoneList[i].chkMaxScratchWidth)
                    zc.ScrMaxWidth = string.Format("{0:F}", pi.zoneList[i].maxScratchWidth);
                if (pi.zoneList[i].chkMinScratchWidth)
                    zc.ScrMinWidth = string.Format("{0:F}", pi.zoneList[i].minScratchWidth);

                ts.Content = zc;
                this.tran_zone.Items.Add(ts);
            }
            this.tran_zone.SelectedIndex = 0;

            // Connector, APC type and multi-fiber state are set even without an interferometer,
            // since SaveProfile(true) writes the grid rows anyway.
            this.cbx_conntype.SelectedIndex = pi.conectorType;
            this.cbx_apctype.SelectedIndex = pi.apcType;
            _multiFiber = pi.multiFiber;
            this.chbx_multi.IsChecked = _multiFiber;

            FitRegion = string.Format("{0}", pi.fitRegion);
            ExtRegion = string.Format("{0}", pi.extRegion);
            AvgRegion = string.Format("{0}", pi.avgRegion);
            ApcAngle = string.Format("{0:F1}", pi.apcAngle);

            intfList.Clear();
            // FillInterList then adds default rows for any missing seq, drops rows past the count
            // for the fiber mode, and applies the PC/APC rule for rows 4 and 5.
            intfList = new List<IntfItem>(pi.intfList);
            FillInterList();
        }
    }
}
