/*
 * A preferences window edits image-inspection tuning values. These values are statically imported
 * fields from InspecCommon, shown on sliders plus a liquid-lens type combo box. On load the
 * controls are filled from those fields. The default button resets the slider-backed fields, while
 * save copies the controls back and writes each value to the XML config.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using static SolvoDor.Insp.InspecCommon;

namespace WelraRex.SubWindows
{
    /// <summary>
    /// frmPrefHidden.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class FrmPrefHidden : Window
    {
        public FrmPrefHidden(FrmPrefSetup owner)
        {
            InitializeComponent();
            Owner = owner;
            DataContext = this;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            sli_preimg.Value = _athre_val1;
            sli_detecmin.Value = _line_detector_per;
            sli_detecmerge.Value = _line_detector_merge;
            sli_corrinner.Value = _corr_inner;                  // -4
            sli_corrbright.Value = _corr_bright_area;
            sli_pitsdiff.Value = _pits_difference;              // 20
            // Clearing first keeps repeated loads from duplicating entries; index 0 is "39N" and 1
            // is "EL3", matching the index saved later.
            cbx_liqtype.Items.Clear();
            cbx_liqtype.Items.Add("39N");
            cbx_liqtype.Items.Add("EL3");
            cbx_liqtype.SelectedIndex = _liquid_lens_type;

        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Drops the setup window's reference so it no longer points at this closed window.
            Appenv.main.frmPrefSetup.frmPrefHidden = null;
        }



        private void btn_common_Click(object sender, RoutedEventArgs e)
        {
            // Dispatches on the button name after its first four characters, e.g. "btn_save" gives
            // "save"; unmatched names do nothing.
            switch (((Button)sender).Name.Substring(4))
            {
                case "hist":
                    Appenv.main.imgproc.SHOW_HIST = !Appenv.main.imgproc.SHOW_HIST;
                    Appenv.main.SetShowHistogram();
                    // The focus label follows the histogram toggle only when SMODE is empty.
                    if (Appenv.main.SMODE == "")
                        Appenv.main.lbl_focus.Visibility = Appenv.main.imgproc.SHOW_HIST ? Visibility.Visible : Visibility.Hidden;
                    break;
                case "default": DefaultConfig(); break;
                case "save": SaveConfig(); break;
                case "exit": Close(); break;
            }
        }
        /// <summary>
        /// Changes only memory and sliders, and leaves the lens type as is; nothing reaches the
        /// config file until save.
        /// </summary>
        private void DefaultConfig()
        {
            _athre_val1 = 9;
            sli_preimg.Value = _athre_val1;
            _line_detector_per = 30;
            sli_detecmin.Value = _line_detector_per;
            _line_detector_merge = 3;
            sli_detecmerge.Value = _line_detector_merge;
            _corr_inner = -4;
            sli_corrinner.Value = _corr_inner;
            _corr_bright_area = 10;
            sli_corrbright.Value = _corr_bright_area;
            _pits_difference = 20;
            sli_pitsdiff.Value = _pits_difference;
        }
        private void SaveConfig()
        {
            var xml = new XMLControl();

            // Int casts truncate slider values, e.g. 20.7 becomes 20.
            _athre_val1 = (int)sli_preimg.Value;
            // "At" stores two comma-joined values; the second is not edited here and is written
            // unchanged.
            xml.WriteConfig("Scope", "At", $"{_athre_val1},{_athre_val2}");
            _line_detector_per = (int)sli_detecmin.Value;
            xml.WriteConfig("Scope", "Ldn", $"{_line_detector_per}");
            _line_detector_merge = (float)sli_detecmerge.Value;
            // One decimal place is kept, e.g. 2.96 is written as "3.0".
            xml.WriteConfig("Scope", "Ldm", $"{_line_detector_merge:F1}");
            _corr_inner = (int)sli_corrinner.Value;
            xml.WriteConfig("Scope", "Ci", $"{_corr_inner}");
            _corr_bright_area = (int)sli_corrbright.Value;
            xml.WriteConfig("Scope", "Cb", $"{_corr_bright_area}");
            _pits_difference = (int)sli_pitsdiff.Value;
            xml.WriteConfig("Scope", "Pdiff", $"{_pits_difference}");
            _liquid_lens_type = cbx_liqtype.SelectedIndex;
            // Index 0 is stored as "N" and any other index as "E".
            xml.WriteConfig("System", "Rsv1", _liquid_lens_type == 0 ? "N" : "E");

            MessageBox.Show("Saved.");
        }

    }
}
