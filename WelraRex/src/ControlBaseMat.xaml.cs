/*
 * Runs image-processing operations from an iProcess instance on a three-channel copy of the main
 * window's grayscale image, and lets the user tune them with sliders, buttons and combo boxes.
 * Each handler stores its result in the shared Appenv.main.globalData._mMat and then raises
 * _isMainFrameReady. ConvertBase must run before any handler, because InitImage hands mRGB to
 * iproc and restores it once per conversion, using imgReady to track this. Slider and button
 * events go through two common handlers that drop the first four characters of the control's name
 * and switch on the rest. Gaussian and adaptive-threshold parameters come from InspecCommon
 * statics and are written back to the "Scope" section of the XML config.
 */
using SolvoDor.Data;
using SolvoDor.Insp;
using OpenCvSharp;
using System;
using System.Windows;
using System.Windows.Controls;

namespace WelraRex
{
    public partial class ControlBaseMat : System.Windows.Window
    {
        /// <summary>
        /// Stays false until Window_Loaded has filled the combo boxes. Setting slider values and
        /// SelectedIndex in Window_Loaded raises change events, and the guarded handlers return
        /// early on this flag instead of running operations half-configured.
        /// </summary>
        bool isInit;
        /// <summary>
        /// Mirrors the histogram checkbox. It is read only by the "clad" button.
        /// </summary>
        bool _histogram;
        /// <summary>
        /// True once the current mRGB has been given to iproc and restored. ConvertBase sets it
        /// back to false so the next handler loads the new image.
        /// </summary>
        bool imgReady;
        /// <summary>
        /// BGR copy of the grayscale source built by ConvertBase. It is released when the window
        /// closes.
        /// </summary>
        Mat mRGB;

        /// <summary>
        /// Holds the working image that every operation in this window runs on.
        /// </summary>
        iProcess iproc;

        /// <summary>
        /// The owner is set to Appenv.main because Window_Closed casts Owner to MainWindow to clear
        /// its frmControlMat reference.
        /// </summary>
        public ControlBaseMat()
        {
            InitializeComponent();
            this.Owner = Appenv.main;

            iproc = new iProcess();
        }

        /// <summary>
        /// The order of items added to each combo box fixes the SelectedIndex values that the
        /// switch statements below depend on. For example, cbx_line index 0 "Fast" becomes
        /// ScratchTest mode 1, and cbx_equil index 3 "Normalize" is passed on as 3.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            sli_gaus1.Value = InspecCommon._gaus_val1;
            sli_gaus2.Value = InspecCommon._gaus_val2;
            sli_athre1.Value = InspecCommon._athre_val1;
            sli_athre2.Value = InspecCommon._athre_val2;

            cbx_gaus.Items.Clear();
            cbx_gaus.Items.Add("Gaussian");
            cbx_gaus.Items.Add("Bilateral");
            cbx_gaus.SelectedIndex = 0;

            cbx_sobel.Items.Clear();
            cbx_sobel.Items.Add("Sobel");
            cbx_sobel.Items.Add("Scharr");
            cbx_sobel.Items.Add("Laplacian");
            cbx_sobel.Items.Add("Sobel Magnitude");
            cbx_sobel.SelectedIndex = 0;

            cbx_line.Items.Clear();
            cbx_line.Items.Add("Fast");
            cbx_line.Items.Add("Hough");
            cbx_line.Items.Add("HoughP");
            cbx_line.Items.Add("Contour");
            cbx_line.SelectedIndex = 0;

            cbx_channel.Items.Clear();
            cbx_channel.Items.Add("ALL");
            cbx_channel.Items.Add("RED");
            cbx_channel.Items.Add("GREEN");
            cbx_channel.Items.Add("BLUE");
            cbx_channel.SelectedIndex = 0;

            cbx_equil.Items.Clear();
            cbx_equil.Items.Add("Equilization");
            cbx_equil.Items.Add("CLAHE");
            cbx_equil.Items.Add("CLAHE+Param");
            cbx_equil.Items.Add("Normalize");
            cbx_equil.SelectedIndex = 0;

            // Set last so that every ValueChanged and SelectionChanged event raised while
            // populating the controls above is ignored by the guarded handlers.
            isInit = true;
        }

        /// <summary>
        /// Frees the image, clears INSPECTION_RUNNING on the main window, and removes the owner's
        /// reference to this window so it can be opened anew.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (mRGB != null)
                mRGB.Release();

            Appenv.main.INSPECTION_RUNNING = false;

            (this.Owner as MainWindow).frmControlMat = null;
        }

        #region method -> convert, handle common
        /// <summary>
        /// Allocates a new Mat and expands the one-channel MGRAY into three identical B, G and R
        /// channels. The image is not given to iproc here; clearing imgReady defers that to the
        /// first handler call through InitImage.
        /// </summary>
        public void ConvertBase()
        {
            mRGB = new Mat();
            Cv2.CvtColor(Appenv.main.imgproc.MGRAY, mRGB, ColorConversionCodes.GRAY2BGR);
            imgReady = false;
        }

        /// <summary>
        /// Loads mRGB into iproc only once per ConvertBase call, so later operations keep working
        /// on iproc's state instead of being reset on every slider move. Restore's return value is
        /// discarded here; only the "restore" button publishes it.
        /// </summary>
        void InitImage()
        {
            if (!imgReady)
            {
                iproc.mRGB = mRGB;
                iproc.Restore();
                imgReady = true;
            }
        }
        #endregion

        #region [common] handle slider / button
        /// <summary>
        /// Handles every parameter slider. Both sliders of a pair are read, so moving either one
        /// reruns the operation with the current values of both. Values are truncated to int before
        /// they are passed on.
        /// </summary>
        private void sli_common_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!isInit)
                return;

            InitImage();

            // Strips the "sli_" prefix, so "sli_gaus1" becomes "gaus1". Names outside the cases
            // below fall through and only raise the frame flag.
            string senderName = (sender as Slider).Name.Substring(4);

            switch (senderName)
            {
                case "gaus1":
                case "gaus2":
                    if (sli_gaus1 != null && sli_gaus2 != null)
                    {
                        // 0 selects Gaussian blur and 1 selects the bilateral filter. Both use the
                        // same two sliders as their parameters.
                        switch (cbx_gaus.SelectedIndex)
                        {
                            case 0:
                                Appenv.main.globalData._mMat = iproc.GaussionBlur((int)sli_gaus1.Value, (int)sli_gaus2.Value);
                                break;

                            case 1:
                                Appenv.main.globalData._mMat = iproc.BilateralFilter((int)sli_gaus1.Value, (int)sli_gaus2.Value);
                                break;
                        }
                    }
                    break;

                case "canny1":
                case "canny2":
                    if (sli_canny1 != null && sli_canny2 != null)
                    {
                        Appenv.main.globalData._mMat = iproc.Canny((int)sli_canny1.Value, (int)sli_canny2.Value);
                    }
                    break;

                case "thre1":
                case "thre2":
                    if (sli_thre1 != null && sli_thre2 != null)
                    {
                        Appenv.main.globalData._mMat = iproc.Threshold((int)sli_thre1.Value, (int)sli_thre2.Value);
                    }
                    break;

                case "athre1":
                case "athre2":
                    if (sli_athre1 != null && sli_athre2 != null)
                    {
                        Appenv.main.globalData._mMat = iproc.AdaptiveThreshold((int)sli_athre1.Value, (int)sli_athre2.Value);
                    }
                    break;

                case "norm1":
                case "norm2":
                    if (sli_norm1 != null && sli_norm2 != null)
                    {
                        Appenv.main.globalData._mMat = iproc.Normalize((int)sli_norm1.Value, (int)sli_norm2.Value);
                    }
                    break;

                case "sobel1":
                case "sobel2":
                    if (sli_sobel1 != null && sli_sobel2 != null)
                    {
                        switch (cbx_sobel.SelectedIndex)
                        {
                            case 0:
                                // Sobel runs only when at least one of the two values is above
                                // zero. With both at 0 the call is skipped and the previous image
                                // stays shown.
                                if (sli_sobel1.Value > 0 || sli_sobel2.Value > 0)
                                    Appenv.main.globalData._mMat = iproc.Sobel((int)sli_sobel1.Value, (int)sli_sobel2.Value);
                                break;

                            case 1:
                                // Scharr runs only when the two integer values sum to exactly 1,
                                // such as 1 and 0 or 0 and 1. A pair such as 1 and 1 is skipped.
                                if ((int)sli_sobel1.Value + (int)sli_sobel2.Value == 1)
                                    Appenv.main.globalData._mMat = iproc.Scharr((int)sli_sobel1.Value, (int)sli_sobel2.Value);
                                break;

                            case 2:
                                // Laplacian also needs the first value to be odd. For example, 3
                                // runs while 4 is skipped, even though the second slider is
                                // non-zero.
                                if ((sli_sobel1.Value > 0 || sli_sobel2.Value > 0) && ((int)sli_sobel1.Value % 2) == 1)
                                    Appenv.main.globalData._mMat = iproc.Laplacian((int)sli_sobel1.Value, (int)sli_sobel2.Value);
                                break;

                            case 3:
                                // Sobel magnitude takes no slider values.
                                Appenv.main.globalData._mMat = iproc.SobelMagnitude();
                                break;
                        }
                    }
                    break;
            }
            // Raised even when no case matched or a guard skipped the operation, in which case the
            // unchanged _mMat is flagged again.
            Appenv.main.globalData._isMainFrameReady = true;
        }

        /// <summary>
        /// Handles every button the same way as the slider handler, so "btn_restore" becomes
        /// "restore". All operations use the current slider and combo box values.
        /// </summary>
        private void btn_common_Click(object sender, RoutedEventArgs e)
        {
            if (!isInit)
                return;

            InitImage();

            string senderName = (sender as Button).Name.Substring(4);

            switch (senderName)
            {
                case "restore":
                    // Publishes the image returned by iproc's Restore.
                    Appenv.main.globalData._mMat = iproc.Restore();
                    break;

                case "apply":
                    // Passes the currently displayed _mMat to iproc.ApplyMat, while _mMat itself
                    // is left as it is.
                    iproc.ApplyMat(Appenv.main.globalData._mMat);
                    break;

                case "default":
                    // Resets the Gaussian pair to 5 and 1 and the adaptive-threshold pair to 9 and
                    // 3. Assigning the sliders afterwards raises ValueChanged, which reruns the
                    // Gaussian and adaptive-threshold operations with these values. The values are
                    // then saved as "5,1" under Gb and "9,3" under At.
                    InspecCommon._gaus_val1 = 5;
                    InspecCommon._gaus_val2 = 1;
                    InspecCommon._athre_val1 = 9;
                    InspecCommon._athre_val2 = 3;

                    sli_gaus1.Value = InspecCommon._gaus_val1;
                    sli_gaus2.Value = InspecCommon._gaus_val2;
                    sli_athre1.Value = InspecCommon._athre_val1;
                    sli_athre2.Value = InspecCommon._athre_val2;

                    XMLControl xmlDefault = new XMLControl();
                    xmlDefault.WriteConfig("Scope", "Gb", string.Format("{0},{1}", InspecCommon._gaus_val1, InspecCommon._gaus_val2));
                    xmlDefault.WriteConfig("Scope", "At", string.Format("{0},{1}", InspecCommon._athre_val1, InspecCommon._athre_val2));
                    break;

                case "set":
                    // Slider values are truncated to int before they are stored in InspecCommon
                    // and written to the config in the same "a,b" form, so 5.7 is saved as 5.
                    InspecCommon._gaus_val1 = (int)sli_gaus1.Value;
                    InspecCommon._gaus_val2 = (int)sli_gaus2.Value;
                    InspecCommon._athre_val1 = (int)sli_athre1.Value;
                    InspecCommon._athre_val2 = (int)sli_athre2.Value;

                    XMLControl xmlSet = new XMLControl();
                    xmlSet.WriteConfig("Scope", "Gb", string.Format("{0},{1}", InspecCommon._gaus_val1, InspecCommon._gaus_val2));
                    xmlSet.WriteConfig("Scope", "At", string.Format("{0},{1}", InspecCommon._athre_val1, InspecCommon._athre_val2));
                    break;

                case "gaus":
                    switch (cbx_gaus.SelectedIndex)
                    {
                        case 0:
                            Appenv.main.globalData._mMat = iproc.GaussionBlur((int)sli_gaus1.Value, (int)sli_gaus2.Value);
                            break;

                        case 1:
                            Appenv.main.globalData._mMat = iproc.BilateralFilter((int)sli_gaus1.Value, (int)sli_gaus2.Value);
                            break;
                    }
                    break;

                case "canny":
                    Appenv.main.globalData._mMat = iproc.Canny((int)sli_canny1.Value, (int)sli_canny2.Value);
                    break;

                case "thre":
                    Appenv.main.globalData._mMat = iproc.Threshold((int)sli_thre1.Value, (int)sli_thre2.Value);
                    break;

                case "athre":
                    Appenv.main.globalData._mMat = iproc.AdaptiveThreshold((int)sli_athre1.Value, (int)sli_athre2.Value);
                    break;

                case "norm":
                    Appenv.main.globalData._mMat = iproc.Normalize((int)sli_norm1.Value, (int)sli_norm2.Value);
                    break;

                case "sobel":
                    switch (cbx_sobel.SelectedIndex)
                    {
                        case 0:
                            if (sli_sobel1.Value > 0 || sli_sobel2.Value > 0)
                                Appenv.main.globalData._mMat = iproc.Sobel((int)sli_sobel1.Value, (int)sli_sobel2.Value);
                            break;

                        case 1:
                            if ((int)sli_sobel1.Value + (int)sli_sobel2.Value == 1)
                                Appenv.main.globalData._mMat = iproc.Scharr((int)sli_sobel1.Value, (int)sli_sobel2.Value);
                            break;

                        case 2:
                            if ((sli_sobel1.Value > 0 || sli_sobel2.Value > 0) && ((int)sli_sobel1.Value % 2) == 1)
                                Appenv.main.globalData._mMat = iproc.Laplacian((int)sli_sobel1.Value, (int)sli_sobel2.Value);
                            break;

                        case 3:
                            Appenv.main.globalData._mMat = iproc.SobelMagnitude();
                            break;
                    }
                    break;

                case "line":
                    // Operations that need a profile require _profile_idx above -1. Otherwise they
                    // show a warning and leave _mMat unchanged. The same index is used directly
                    // into DataList.profileList further down.
                    if (InspecCommon._profile_idx > -1)
                    {
                        if ((int)sli_line1.Value > 0 && (int)sli_line2.Value > 0)
                            Appenv.main.globalData._mMat = iproc.ScratchTest(cbx_line.SelectedIndex + 1, (int)sli_line1.Value, (int)sli_line2.Value);
                    }
                    else
                        MessageBox.Show("Select a profile.", "Profile", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;

                case "detline":
                    if (InspecCommon._profile_idx > -1)
                        Appenv.main.globalData._mMat = iproc.DetectLineTest();
                    else
                        MessageBox.Show("Select a profile.", "Profile", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;

                case "equhist":
                    if (InspecCommon._profile_idx > -1)
                        Appenv.main.globalData._mMat = iproc.EqualHist();
                    else
                        MessageBox.Show("Select a profile.", "Profile", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;

                case "clad":
                    if (InspecCommon._profile_idx > -1)
                    {
                        Appenv.main.globalData._mMat = iproc.CheckCladdingRemain();

                        // The histogram step runs after the remain check, and only while the
                        // checkbox is ticked.
                        if (_histogram)
                            iproc.CheckCladdingHistogram();
                    }
                    else
                        MessageBox.Show("Select a profile.", "Profile", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;

                case "center":
                    if (InspecCommon._profile_idx > -1)
                    {
                        Appenv.main.globalData._mMat = iproc.FindCenterCircle(DataList.profileList[InspecCommon._profile_idx]);
                    }
                    else
                        MessageBox.Show("Select a profile.", "Profile", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;

                case "cinvert":
                    if (InspecCommon._profile_idx > -1)
                        Appenv.main.globalData._mMat = iproc.CoreInvert();
                    else
                        MessageBox.Show("Select a profile.", "Profile", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;

                case "clahe":
                    Appenv.main.globalData._mMat = iproc.GetClahe();
                    break;

                case "contrast":
                    // When both line sliders are 0, they are first set to 100 each. Those
                    // assignments raise ValueChanged, but "line1" and "line2" match no case there,
                    // so only the frame flag is set.
                    if (sli_line1.Value == 0 && sli_line2.Value == 0)
                    {
                        sli_line1.Value = 100;
                        sli_line2.Value = 100;
                    }
                    Appenv.main.globalData._mMat = iproc.GetContrast((int)sli_line1.Value, (int)sli_line2.Value);
                    break;

                case "cladtest":
                    Appenv.main.globalData._mMat = iproc.LoadCladdingTest();
                    break;

                case "equil":
                    if (InspecCommon._profile_idx > -1)
                        Appenv.main.globalData._mMat = iproc.EquilizationImage(cbx_equil.SelectedIndex, (int)sli_line1.Value);
                    else
                        MessageBox.Show("Select a profile.", "Profile", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;

                case "batcht":
                    if (InspecCommon._profile_idx > -1)
                    {
                        Appenv.main.globalData._mMat = iproc.BatchTest(false);
                    }
                    else
                        MessageBox.Show("Select a profile.", "Profile", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;

                case "batchts":
                    if (InspecCommon._profile_idx > -1)
                        Appenv.main.globalData._mMat = iproc.BatchTest2(DataList.profileList[InspecCommon._profile_idx]);
                    else
                        MessageBox.Show("Select a profile.", "Profile", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;

                case "invert":
                    Appenv.main.globalData._mMat = iproc.InvertImage();
                    break;

                case "fringe":
                    Appenv.main.globalData._mMat = iproc.checkFringe(false);
                    break;

                case "erode":
                    Appenv.main.globalData._mMat = iproc.Erode();
                    break;

                case "dilate":
                    Appenv.main.globalData._mMat = iproc.Dilate();
                    break;

                case "newc":
                    Appenv.main.globalData._mMat = iproc.findCircleNew();
                    break;

                case "emboss":
                    // Only fills the nine kernel text boxes, which are laid out as row and column
                    // digits. Nothing is computed until the "filter" button is pressed.
                    tbx_00.Text = "-1";
                    tbx_01.Text = "0";
                    tbx_02.Text = "0";
                    tbx_10.Text = "0";
                    tbx_11.Text = "0";
                    tbx_12.Text = "0";
                    tbx_20.Text = "0";
                    tbx_21.Text = "0";
                    tbx_22.Text = "1";
                    break;

                case "allzero":
                    tbx_00.Text = "0";
                    tbx_01.Text = "0";
                    tbx_02.Text = "0";
                    tbx_10.Text = "0";
                    tbx_11.Text = "0";
                    tbx_12.Text = "0";
                    tbx_20.Text = "0";
                    tbx_21.Text = "0";
                    tbx_22.Text = "0";
                    break;

                case "filter":
                    // Joins the nine trimmed box texts in row-major order (00, 01, 02, 10 and so
                    // on) and splits them on commas. A comma typed inside a box therefore yields
                    // more than nine entries.
                    string[] arrfilt = $"{tbx_00.Text.Trim()},{tbx_01.Text.Trim()},{tbx_02.Text.Trim()},{tbx_10.Text.Trim()},{tbx_11.Text.Trim()},{tbx_12.Text.Trim()},{tbx_20.Text.Trim()},{tbx_21.Text.Trim()},{tbx_22.Text.Trim()}"
                                        .Split(',');

                    Appenv.main.globalData._mMat = iproc.MakeFilter2D(arrfilt);
                    break;

                case "msf":
                    if (InspecCommon._profile_idx > -1)
                        Appenv.main.globalData._mMat = iproc.MeanShiftFilter();
                    else
                        MessageBox.Show("Select a profile.", "Profile", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;

                case "getmt":
                    // Publishes a deep copy made by OpenCV's Clone, so later edits to _mMat do not
                    // change MMULTI. If MMULTI is null, _mMat is left as it is.
                    if (Appenv.main.imgproc.MMULTI != null)
                        Appenv.main.globalData._mMat = Appenv.main.imgproc.MMULTI.Clone();
                    break;

                case "mtclad":
                    if (Appenv.main.imgproc.MMULTI != null)
                    {
                        // Draws every entry of RIBBONLIST as a red circle, two pixels thick, on a
                        // copy of MMULTI. Each radius is truncated to int, so 12.8 is drawn as 12.
                        Mat mmulti = Appenv.main.imgproc.MMULTI.Clone();

                        for (int i = 0; i < Appenv.main.imgproc.RIBBONLIST.Count; i++)
                            Cv2.Circle(mmulti, Appenv.main.imgproc.RIBBONLIST[i].point, (int)Appenv.main.imgproc.RIBBONLIST[i].radius, Scalar.Red, 2);

                        Appenv.main.globalData._mMat = mmulti;
                    }
                        
                    break;
            }
            // Set after every button, including those that only changed text boxes or showed a
            // warning.
            Appenv.main.globalData._isMainFrameReady = true;
        }

        #endregion

        #region [special] control item

        /// <summary>
        /// The index maps to 0 ALL, 1 RED, 2 GREEN and 3 BLUE. A selection changed before isInit is
        /// set is ignored.
        /// </summary>
        private void cbx_channel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!isInit)
                return;

            InitImage();

            Appenv.main.globalData._mMat = iproc.GetChannel(cbx_channel.SelectedIndex);

            Appenv.main.globalData._isMainFrameReady = true;
        }

        /// <summary>
        /// Only relabels what the two line sliders mean for the chosen mode. It has no isInit guard
        /// because it touches only the label.
        /// </summary>
        private void cbx_line_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (cbx_line.SelectedIndex)
            {
                case 0:
                    lbl_line.Content = "Canny Th1 / Canny Th2";
                    break;

                case 1:
                    lbl_line.Content = "Threshold";
                    break;

                case 2:
                    lbl_line.Content = "Threshold / Min Line Length";
                    break;

                case 3:
                    lbl_line.Content = "Contour epsilon";
                    break;
            }
        }

        private void chbx_hist_Click(object sender, RoutedEventArgs e)
        {
            // A null IsChecked, which is the indeterminate state, is treated as unchecked.
            _histogram = chbx_hist.IsChecked.GetValueOrDefault() ? true : false;
        }
        #endregion
    }
}
