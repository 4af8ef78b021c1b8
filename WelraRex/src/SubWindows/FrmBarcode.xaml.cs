/*
 * A window that lets the operator set up an inspection either by clicking or by scanning printed
 * Code128 barcodes. Each choice goes to the main window's barCodeSelector, and the window then
 * shows the resulting holder, holder number, fiber type and profile through bindable properties.
 * On load it draws the fixed command barcodes into images and starts a BackgroundWorker that
 * builds one barcode tile for each entry of the main window's profile combo box, skipping the
 * first. Scanner keystrokes go through a phase machine in Window_PreviewKeyDown, which collects
 * the scanned text and acts on key code 13. A 200 ms DispatcherTimer, started by the first key,
 * then moves to the next page and resets the collected text.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using SolvoDor.Data;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using BarcodeStandard;
using System.Windows.Threading;
using SkiaSharp;
using System.Windows.Controls.Primitives;
using WelraRex.Controls;

namespace WelraRex.SubWindows {
    /// <summary>
    /// FrmBarcode.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class FrmBarcode : Window, INotifyPropertyChanged {
        /// <summary>
        /// Every property setter below raises this event, so XAML bindings refresh; they resolve
        /// against the window itself because DataContext is set to this.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void RaisePropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// PAGE 0 is the holder page, 1 the fiber type page, 2 the profile page and 3 the ready
        /// page where inspection is started. Clicks, scans and the timer tick all set it, and the
        /// radio buttons are kept in step by hand.
        /// </summary>
        private int _page = 0;
        public int PAGE { get { return _page; } set {  _page = value; RaisePropertyChanged("PAGE"); } }

        /// <summary>
        /// Each SEL_ string stays empty until its choice is made, and checkReady needs all four to
        /// be non-empty before the ready page can open.
        /// </summary>
        private string _sel_holder = string.Empty;
        public string SEL_HOLDER { get { return _sel_holder; } set {  _sel_holder = value; RaisePropertyChanged("SEL_HOLDER"); } }
        private string _sel_holder_no = string.Empty;
        public string SEL_HOLDER_NO { get { return _sel_holder_no; } set {  _sel_holder_no = value; RaisePropertyChanged("SEL_HOLDER_NO"); } }
        private string _sel_fiber_type = string.Empty;
        public string SEL_FIBER_TYPE { get { return _sel_fiber_type; } set {  _sel_fiber_type = value; RaisePropertyChanged("SEL_FIBER_TYPE"); } }
        private string _sel_profile = string.Empty;
        public string SEL_PROFILE { get { return _sel_profile; } set {  _sel_profile = value; RaisePropertyChanged("SEL_PROFILE"); } }
        /// <summary>
        /// Every route that opens the ready page resets READY_MSG and BUTTON_MSG to these starting
        /// texts.
        /// </summary>
        private string _ready_msg = "Ready to inspection.";
        public string READY_MSG { get { return _ready_msg; } set {  _ready_msg = value; RaisePropertyChanged("READY_MSG"); } }
        private string _button_msg = "START";
        public string BUTTON_MSG { get { return _button_msg; } set { _button_msg = value; RaisePropertyChanged("BUTTON_MSG"); } }

        /// <summary>
        /// Holds the text typed by the scanner. Only the timer tick clears it, and a successful
        /// holder scan replaces it with "HD" so that the tick can recognise it.
        /// </summary>
        private string _barCode = string.Empty;
        private BackgroundWorker bgw;
        /// <summary>
        /// This timer runs once per scan: the first key of a scan starts it and Timer_barcode_Tick
        /// stops it right away.
        /// </summary>
        private DispatcherTimer timer_barcode;
        /// <summary>
        /// Parser phases: 0 is idle, 1 and 2 follow key code 0xa0, 3 collects a command code and 7
        /// collects holder text. Only the timer tick sets the phase back to 0.
        /// </summary>
        private int _barCodePhase = 0;
        /// <summary>
        /// Last fiber type, 0 for single mode and 1 for multi mode, seeded from the main window's
        /// combo index, so the profile tiles are rebuilt only when the type really changes.
        /// </summary>
        private int _pre_fiber_type = 0;

        public FrmBarcode() {
            InitializeComponent();

            // The main window owns this form, and bindings in the XAML resolve against the
            // window's own properties.
            this.Owner = Appenv.main;
            this.DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // bgw must exist before updateProfile runs further down in this method, because
            // updateProfile uses it without a null check.
            bgw = new BackgroundWorker();
            bgw.WorkerReportsProgress = true;
            bgw.DoWork += bgw_DoWork;
            bgw.RunWorkerCompleted += bgw_RunWorkerCompleted;
            bgw.ProgressChanged += bgw_ProgressChanged;

            timer_barcode = new DispatcherTimer();
            timer_barcode.Interval = TimeSpan.FromMilliseconds(200);
            timer_barcode.Tick += Timer_barcode_Tick;

            // Each block draws a fixed code as a 120x60 Code128 image with no text label. The text
            // after the leading "$" matches a case in Window_PreviewKeyDown, so "$T1" is handled
            // as "T1" and opens page 1. One bitmap can feed several Image controls.
            Barcode oSKImageLoader = new Barcode();
            oSKImageLoader.IncludeLabel = false;

            using (Stream stream = oSKImageLoader.Encode(BarcodeStandard.Type.Code128, "$T0", SKColors.Black, SKColors.White, 120, 60).Encode().AsStream()) {
                BitmapImage bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.CacheOption = BitmapCacheOption.OnLoad;  // the stream closes after EndInit
                bmp.StreamSource = stream;
                bmp.EndInit();

                img_holder.Source = bmp;
                img_holder1.Source = bmp;
                img_back.Source = bmp;
            }

            Barcode oSKImageLoader1 = new Barcode();
            oSKImageLoader1.IncludeLabel = false;
            using (Stream stream = oSKImageLoader1.Encode(BarcodeStandard.Type.Code128, "$T1", SKColors.Black, SKColors.White, 120, 60).Encode().AsStream()) {
                BitmapImage bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.StreamSource = stream;
                bmp.EndInit();

                img_ftype.Source = bmp;
                img_ftype1.Source = bmp;
                img_ftype2.Source = bmp;
            }

            Barcode oSKImageLoader2 = new Barcode();
            oSKImageLoader2.IncludeLabel = false;
            using (Stream stream = oSKImageLoader2.Encode(BarcodeStandard.Type.Code128, "$T2", SKColors.Black, SKColors.White, 120, 60).Encode().AsStream()) {
                BitmapImage bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.StreamSource = stream;
                bmp.EndInit();

                img_profile.Source = bmp;
                img_profile1.Source = bmp;
            }

            Barcode oSKImageLoader3 = new Barcode();
            oSKImageLoader3.IncludeLabel = false;
            using (Stream stream = oSKImageLoader3.Encode(BarcodeStandard.Type.Code128, "$SG", SKColors.Black, SKColors.White, 120, 60).Encode().AsStream()) {
                BitmapImage bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.StreamSource = stream;
                bmp.EndInit();

                img_sng.Source = bmp;

            }

            Barcode oSKImageLoader4 = new Barcode();
            oSKImageLoader4.IncludeLabel = false;
            using (Stream stream = oSKImageLoader4.Encode(BarcodeStandard.Type.Code128, "$MT", SKColors.Black, SKColors.White, 120, 60).Encode().AsStream()) {
                BitmapImage bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.StreamSource = stream;
                bmp.EndInit();

                img_mul.Source = bmp;
            }

            Barcode oSKImageLoader6 = new Barcode();
            oSKImageLoader6.IncludeLabel = false;
            using (Stream stream = oSKImageLoader6.Encode(BarcodeStandard.Type.Code128, "$RY", SKColors.Black, SKColors.White, 120, 60).Encode().AsStream()) {
                BitmapImage bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.StreamSource = stream;
                bmp.EndInit();

                img_ready.Source = bmp;
            }

            Barcode oSKImageLoader7 = new Barcode();
            oSKImageLoader7.IncludeLabel = false;
            using (Stream stream = oSKImageLoader7.Encode(BarcodeStandard.Type.Code128, "$SS", SKColors.Black, SKColors.White, 120, 60).Encode().AsStream()) {
                BitmapImage bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.StreamSource = stream;
                bmp.EndInit();

                img_start.Source = bmp;
            }

            Barcode oSKImageLoader5 = new Barcode();
            oSKImageLoader5.IncludeLabel = false;
            using (Stream stream = oSKImageLoader5.Encode(BarcodeStandard.Type.Code128, "$EX", SKColors.Black, SKColors.White, 120, 60).Encode().AsStream()) {
                BitmapImage bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.StreamSource = stream;
                bmp.EndInit();

                img_close.Source = bmp;
            }

            // Taken from the main window's current selection, so choosing the same fiber type
            // again does not start a rebuild.
            _pre_fiber_type = Appenv.main.cbx_fibertype.SelectedIndex;

            // Starts the first build of the profile tiles on the worker.
            updateProfile();

            // The jig, product and profile combos ignore index 0, but the fiber type check below
            // also accepts index 0, so a fiber type at the first entry is still shown.
            if (Appenv.main.cbx_jig.SelectedIndex > 0) {
                SEL_HOLDER = ((UserComboObject)Appenv.main.cbx_jig.SelectedItem).getUserDisplayName;
            }

            if (Appenv.main.cbx_product.SelectedIndex > 0) {
                SEL_HOLDER_NO = ((UserComboObject)Appenv.main.cbx_product.SelectedItem).getUserDisplayName;
            }

            if (Appenv.main.cbx_fibertype.SelectedIndex > -1) {
                SEL_FIBER_TYPE = ((UserComboObject)Appenv.main.cbx_fibertype.SelectedItem).getUserDisplayName;
            }

            if (Appenv.main.cbx_profile.SelectedIndex > 0) {
                SEL_PROFILE = ((UserComboObject)Appenv.main.cbx_profile.SelectedItem).getUserDisplayName;
            }
        }

        private void Window_Closed(object sender, EventArgs e) {
            // Clears the main window's reference to this form and its _use_barcode flag.
            Appenv.main.frmBarcode = null;
            Appenv.main._use_barcode = false;
        }

        private void updateProfile() {
            // If a rebuild is already running, this request is dropped instead of queued, and the
            // running pass keeps going.
            if (!bgw.IsBusy)
                bgw.RunWorkerAsync();
        }

        /// <summary>
        /// True only when holder, holder number, fiber type and profile are all non-empty. Both the
        /// ready button and the scanned "RY" code check it before switching to page 3.
        /// </summary>
        private bool checkReady() {
            if (SEL_HOLDER.Length == 0)
                return false;

            if (SEL_HOLDER_NO.Length == 0)
                return false;

            if (SEL_FIBER_TYPE.Length == 0)
                return false;

            if (SEL_PROFILE.Length == 0)
                return false;

            return true;
        }

        private void rbtn_data_Click(object sender, RoutedEventArgs e) {
            // Substring(5) takes the text after the first five characters, so "rbtn_t1" gives
            // "t1". Any other name leaves PAGE unchanged.
            switch (((RadioButton)sender).Name.Substring(5)) {
                case "t0":
                    PAGE = 0;
                    break;
                case "t1":
                    PAGE = 1;
                    break;
                case "t2":
                    PAGE = 2;
                    break;
            }
        }

        private void btn_common_Click(object sender, RoutedEventArgs e) {
            // Substring(4) takes the text after the first four characters, so "btn_ftype1" gives
            // "ftype1". Buttons that lead to the same page share a case.
            switch (((Button)sender).Name.Substring(4)) {
                case "holder":
                case "back":
                    PAGE = 0;
                    rbtn_t0.IsChecked = true;
                    break;
                case "ftype":
                case "ftype1":
                    PAGE = 1;
                    rbtn_t1.IsChecked = true;
                    break;
                case "profile":
                    PAGE = 2;
                    rbtn_t2.IsChecked = true;
                    break;
                case "ready":
                    if (!checkReady())
                        break;

                    READY_MSG = "Ready to inspection.";
                    BUTTON_MSG = "START";
                    PAGE = 3;
                    // All three radio buttons are unchecked because the ready page has no radio
                    // button of its own.
                    rbtn_t0.IsChecked = false;
                    rbtn_t1.IsChecked = false;
                    rbtn_t2.IsChecked = false;
                    break;
                case "close":
                    Close();
                    break;
                case "sng":
                    // The main window decides whether the fiber type is accepted, and on false
                    // nothing in this window changes.
                    if (!Appenv.main.barCodeSelector("FT", "SG"))
                        break;

                    SEL_FIBER_TYPE = "SINGLE MODE";
                    // The profile is cleared because the profile tiles depend on the fiber type.
                    // The tiles are rebuilt only when the previous type was multi mode (1).
                    SEL_PROFILE = string.Empty;
                    if (_pre_fiber_type == 1)
                        updateProfile();

                    _pre_fiber_type = 0;
                    break;
                case "mul":
                    if (!Appenv.main.barCodeSelector("FT", "MT"))
                        break;

                    SEL_FIBER_TYPE = "MULTI MODE";
                    SEL_PROFILE = string.Empty;
                    if (_pre_fiber_type == 0)
                        updateProfile();

                    _pre_fiber_type = 1;
                    break;
                case "start":
                    // The button caption follows the result of the "IP"/"SS" request, so a false
                    // result puts it back to START.
                    if (Appenv.main.barCodeSelector("IP", "SS"))
                        BUTTON_MSG = "STOP";
                    else
                        BUTTON_MSG = "START";
                    break;
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e) {
            // Marking Space as handled keeps it away from the focused control, but the key still
            // goes through the scan parser below.
            if (e.Key == Key.Space)
                e.Handled = true;

            // The key is turned into its Windows virtual-key code; for letter and digit keys this
            // equals the uppercase ASCII character, which is what the (char)vk casts below rely
            // on.
            int vk = KeyInterop.VirtualKeyFromKey(e.Key);

            // The first 0xa0 key starts the timer. The same keystroke also falls into the block
            // below and moves phase 1 to 2, so one 0xa0 press leads from 0 to 2.
            if ((_barCodePhase == 0) && (vk == 0xa0)) {
                timer_barcode.Start();

                _barCodePhase++;
            }

            if (_barCodePhase > 0) {
                // In phase 2, the next key 0x33 chooses holder mode (7) and 0x34 chooses command
                // mode (3). Any other key leaves the phase at 2 until the timer resets it.
                if ((_barCodePhase == 1) && (vk == 0xa0))
                    _barCodePhase++;
                else if ((_barCodePhase == 2) && (vk == 0x33)) // 3
                    _barCodePhase = 7;
                else if ((_barCodePhase == 2) && (vk == 0x34)) // 4
                    _barCodePhase++;
                else if ((_barCodePhase == 3) && (vk == 0xa0)) {
                } else if ((_barCodePhase == 3) && (vk == 13)) {
                    // In command mode, code 13 runs the collected code. _barCode is kept so the
                    // timer tick can take the next step, and the phase stays 3, so keys that
                    // arrive before the tick are added to the same text.
                    switch (_barCode) {
                        case "T0": {
                                PAGE = 0;
                                rbtn_t0.IsChecked = true;
                            }
                            break;
                        case "T1": {
                                PAGE = 1;
                                rbtn_t1.IsChecked = true;
                            }
                            break;
                        case "T2": {
                                PAGE = 2;
                                rbtn_t2.IsChecked = true;
                            }
                            break;
                        case "RY":
                            if (!checkReady())
                                break;

                            READY_MSG = "Ready to inspection.";
                            BUTTON_MSG = "START";
                            PAGE = 3;
                            rbtn_t0.IsChecked = false;
                            rbtn_t1.IsChecked = false;
                            rbtn_t2.IsChecked = false;
                            break;
                        case "SG":
                            if (!Appenv.main.barCodeSelector("FT", "SG"))
                                break;

                            SEL_FIBER_TYPE = "SINGLE MODE";
                            SEL_PROFILE = string.Empty;
                            if (_pre_fiber_type == 1)
                                updateProfile();

                            _pre_fiber_type = 0;
                            break;
                        case "MT":
                            if (!Appenv.main.barCodeSelector("FT", "MT"))
                                break;

                            SEL_FIBER_TYPE = "MULTI MODE";
                            SEL_PROFILE = string.Empty;
                            if (_pre_fiber_type == 0)
                                updateProfile();

                            _pre_fiber_type = 1;
                            break;
                        case "P1":
                        case "P2":
                        case "P3":
                        case "P4":
                        case "P5":
                        case "P6":
                        case "P7":
                        case "P8":
                            // Substring(1) turns "P3" into "3", which goes to the main window and
                            // then serves as the index into the profile combo items. This matches
                            // the "$P{index}" codes printed on the profile tiles.
                            if (Appenv.main.barCodeSelector("PF", _barCode.Substring(1))) {
                                if (int.TryParse(_barCode.Substring(1), out int _index))
                                    SEL_PROFILE = ((UserComboObject)Appenv.main.cbx_profile.Items[_index]).getUserDisplayName;
                            }
                            break;
                        case "SS":
                            if (Appenv.main.barCodeSelector("IP", "SS"))
                                BUTTON_MSG = "STOP";
                            else
                                BUTTON_MSG = "START";
                            break;
                        case "EX": {
                                Close();
                            }
                            break;
                    }
                } else if (_barCodePhase == 3) {
                    // Any other key in command mode is added as a character, so the keys T and 0
                    // give "T0".
                    _barCode += (char)vk;
                } else if ((_barCodePhase == 7) && (vk != 0xa0)) {
                    // Holder mode adds 0xbd as "-" and 0xdc as "|", and any other key as its
                    // character. Code 13 is ignored until the text contains "|", so a holder code
                    // is only sent once it has that separator.
                    switch (vk) {
                        case 0xbd: _barCode += "-"; break;
                        case 0xdc: _barCode += "|"; break;
                        default: _barCode += (char)vk; break;
                        case 13 when !_barCode.Contains('|'): break;
                        case 13: {
                                    // On success, the jig and product now selected in the main
                                    // window are shown, and _barCode becomes "HD" so the tick
                                    // moves to page 1. On failure both fields are cleared, which
                                    // makes checkReady fail.
                                    if (Appenv.main.barCodeSelector("HD", _barCode)) {
                                        SEL_HOLDER = ((UserComboObject)Appenv.main.cbx_jig.SelectedItem).getUserDisplayName;
                                        SEL_HOLDER_NO = ((UserComboObject)Appenv.main.cbx_product.SelectedItem).getUserDisplayName;
                                        _barCode = "HD";
                                    } else {
                                        SEL_HOLDER = string.Empty;
                                        SEL_HOLDER_NO = string.Empty;
                                    }
                                }
                            break;
                    }
                }
            }
        }

        private void Timer_barcode_Tick(object sender, EventArgs e) {
            // The tick fires 200 ms after the first 0xa0 key. After it resets the state, later
            // keys are ignored until another 0xa0 starts a new scan.
            timer_barcode.Stop();

            // Moves to the next step of the flow after a scan: holder to fiber type page, fiber
            // type to profile page, profile to ready page. Each step happens only if the matching
            // selection stuck.
            switch (_barCode) {
                case "HD": {
                        if ((SEL_HOLDER.Length > 0) && (SEL_HOLDER_NO.Length > 0)) {
                            PAGE = 1;
                            rbtn_t1.IsChecked = true;
                        }
                    }
                    break;
                case "SG":
                case "MT": {
                        if (SEL_FIBER_TYPE.Length > 0) {
                            PAGE = 2;
                            rbtn_t2.IsChecked = true;
                        }
                    }
                    break;
                case "P1":
                case "P2":
                case "P3":
                case "P4":
                case "P5":
                case "P6":
                case "P7":
                case "P8":
                    // A profile scan opens the ready page only when the other three choices are
                    // set too; otherwise the page stays where it is.
                    if (checkReady()) {
                        READY_MSG = "Ready to inspection.";
                        BUTTON_MSG = "START";
                        PAGE = 3;
                        rbtn_t0.IsChecked = false;
                        rbtn_t1.IsChecked = false;
                        rbtn_t2.IsChecked = false;
                    }
                    break;
            }

            // The reset happens for every code, including ones no case handles, so each scan
            // starts from an empty state.
            _barCode = string.Empty;
            _barCodePhase = 0;
        }

        #region - Profile Update -
        private void bgw_DoWork(object sender, DoWorkEventArgs e) {
            var worker = sender as BackgroundWorker;
            // Progress code 0 tells the UI thread to clear the panel, then code 1 is sent once for
            // each profile index starting at 1. Entry 0 gets no tile, and the 200 ms sleep spaces
            // the tiles out as they appear.
            worker?.ReportProgress(0);

            for (int i = 1; i < Appenv.main.cbx_profile.Items.Count; i++) {
                worker?.ReportProgress(1, i);
                System.Threading.Thread.Sleep(200);
            }
        }

        private void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            // Nothing is done on completion beyond this early return.
            if (e.Cancelled)
                return;
        }

        private void bgw_ProgressChanged(object sender, ProgressChangedEventArgs e) {
            // ProgressPercentage is used here as a command code rather than a percentage. The
            // handler runs on the UI thread, so it can touch wpnl_profile.
            int percentage = e.ProgressPercentage;
            switch (percentage) {
                case 0:
                    wpnl_profile.Children.Clear();
                    break;
                case 1: {
                        // UserState holds the profile index sent by bgw_DoWork as a boxed int.
                        int _idx = (int)e.UserState!;
                        BarcodeControl bc = new BarcodeControl();
                        // The tile keeps its profile index in Tag.
                        bc.Tag = _idx;
                        bc.TXT_BARCODE = ((UserComboObject)Appenv.main.cbx_profile.Items[_idx]).getUserDisplayName;

                        Barcode oSKImageLoader = new Barcode();
                        oSKImageLoader.IncludeLabel = false;
                        // Encodes "$P" followed by the index, so index 3 gives "$P3", which the
                        // scan parser reads back as "P3". Only P1 to P8 have a case in the key
                        // handler.
                        using (Stream stream = oSKImageLoader.Encode(BarcodeStandard.Type.Code128, $"$P{_idx}", SKColors.Black, SKColors.White, 120, 60).Encode().AsStream()) {
                            BitmapImage bmp = new BitmapImage();
                            bmp.BeginInit();
                            bmp.CacheOption = BitmapCacheOption.OnLoad;
                            bmp.StreamSource = stream;
                            bmp.EndInit();

                            bc.IMG_BARCODE = bmp;
                        }

                        wpnl_profile.Children.Add(bc);

                        wpnl_profile.InvalidateVisual();
                    }
                    break;
            }
        }
        #endregion
    }
}
