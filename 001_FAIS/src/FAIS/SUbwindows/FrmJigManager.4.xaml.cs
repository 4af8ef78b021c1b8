using SolvoDor;
using MySqlConnector;
using System.ComponentModel;
using System.Runtime.Intrinsics.X86;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf.Transitions;

namespace WelraRex.SubWindows
{
    public partial class FrmJigManager : UserControl, INotifyPropertyChanged
    {
        private bool _contentLoaded;

        internal Grid grd_name, grd_edit;

        internal ComboBox cbx_name, cbx_type, cbx_connector, cbx_ferrule, cbx_apcdir;
        internal ComboBox cbx_in_alist_8, cbx_in_alist_9, cbx_in_alist_11, cbx_dbl_spc_13;
        internal ComboBox cbx_xref, cbx_col, cbx_row;

        internal Transitioner tran_type, tran_list;

        internal TextBox tbx_filter, tbx_name, tbx_margin, tbx_user, tbx_date;

        internal TextBox tbx_pos_x_1, tbx_pos_y_1, tbx_x1f_1, tbx_x2f_1, tbx_x3f_1, tbx_y1f_1, tbx_x4f_1;

        internal TextBox tbx_pos_x_2, tbx_pos_y_2, tbx_x1f_2, tbx_x2f_2, tbx_y1f_2, tbx_dbl_spc_2, tbx_x3f_2, tbx_x4f_2;

        internal TextBox tbx_pos_x_3, tbx_pos_y_3, tbx_out_diam_3, tbx_out_cnt_3, tbx_out_aoff_3;

        internal TextBox tbx_pos_x_4, tbx_pos_y_4, tbx_out_diam_4;
        internal TextBox tbx_out_alist1_4, tbx_out_alist2_4, tbx_out_alist3_4, tbx_out_alist4_4, tbx_out_alist5_4, tbx_out_alist6_4;

        internal TextBox tbx_pos_x_5, tbx_pos_y_5, tbx_out_diam_5, tbx_out_cnt_5, tbx_out_aoff_5, tbx_in_diam_5, tbx_in_cnt_5, tbx_in_aoff_5;

        internal TextBox tbx_pos_x_6, tbx_pos_y_6, tbx_out_diam_6, tbx_in_diam_6;
        internal TextBox tbx_out_alist1_6, tbx_out_alist2_6, tbx_out_alist3_6, tbx_out_alist4_6, tbx_out_alist5_6, tbx_out_alist6_6;
        internal TextBox tbx_in_alist1_6, tbx_in_alist2_6, tbx_in_alist3_6, tbx_in_alist4_6;

        internal TextBox tbx_pos_x_7, tbx_pos_y_7, tbx_out_diam_7, tbx_out_cnt_7, tbx_out_aoff_7, tbx_dbl_spc_7;
        internal CheckBox chbx_except4_7;

        internal TextBox tbx_pos_x_8, tbx_pos_y_8, tbx_out_diam_8, tbx_out_cnt_8, tbx_out_aoff_8, tbx_y1f_8, tbx_dbl_spc_8, tbx_out_alist_8;

        internal TextBox tbx_pos_x_9, tbx_pos_y_9, tbx_out_diam_9, tbx_out_cnt_9, tbx_out_aoff_9, tbx_in_diam_9, tbx_in_cnt_9, tbx_in_aoff_9;
        internal TextBox tbx_y1f_9, tbx_dbl_spc_9, tbx_out_alist_9;

        internal TextBox tbx_pos_x_10, tbx_pos_y_10, tbx_out_diam_10, tbx_dbl_spc_10;
        internal TextBox tbx_out_alist1_10, tbx_out_alist2_10, tbx_out_alist3_10, tbx_out_alist4_10, tbx_out_alist5_10;
        internal TextBox tbx_in_alist1_10, tbx_in_alist2_10, tbx_in_alist3_10, tbx_in_alist4_10, tbx_in_alist5_10;

        internal TextBox tbx_pos_x_11, tbx_pos_y_11, tbx_out_diam_11, tbx_out_cnt_11, tbx_out_aoff_11, tbx_in_diam_11, tbx_in_cnt_11, tbx_in_aoff_11;
        internal TextBox tbx_dp_diam_11, tbx_dp_cnt_11, tbx_dp_aoff_11, tbx_y1f_11, tbx_dbl_spc_11, tbx_out_alist_11;

        internal TextBox tbx_pos_x_12, tbx_pos_y_12, tbx_dbl_spc_12;
        internal TextBox tbx_out_alist1_12, tbx_out_alist2_12, tbx_out_alist3_12, tbx_out_alist4_12, tbx_out_alist5_12, tbx_out_alist6_12;
        internal TextBox tbx_out_alist7_12, tbx_out_alist8_12, tbx_out_alist9_12, tbx_out_alist10_12, tbx_out_alist11_12, tbx_out_alist12_12;
        internal TextBox tbx_out_alist13_12, tbx_out_alist14_12, tbx_out_alist15_12, tbx_out_alist16_12, tbx_out_alist17_12, tbx_out_alist18_12;
        internal TextBox tbx_in_alist1_12, tbx_in_alist2_12, tbx_in_alist3_12, tbx_in_alist4_12, tbx_in_alist5_12, tbx_in_alist6_12;
        internal TextBox tbx_in_alist7_12, tbx_in_alist8_12, tbx_in_alist9_12, tbx_in_alist10_12, tbx_in_alist11_12, tbx_in_alist12_12;
        internal TextBox tbx_in_alist13_12, tbx_in_alist14_12, tbx_in_alist15_12, tbx_in_alist16_12, tbx_in_alist17_12, tbx_in_alist18_12;
        internal TextBox tbx_cb_alist1_12, tbx_cb_alist2_12, tbx_cb_alist3_12, tbx_cb_alist4_12, tbx_cb_alist5_12, tbx_cb_alist6_12;
        internal TextBox tbx_cb_alist7_12, tbx_cb_alist8_12, tbx_cb_alist9_12, tbx_cb_alist10_12, tbx_cb_alist11_12, tbx_cb_alist12_12;
        internal TextBox tbx_cb_alist13_12, tbx_cb_alist14_12, tbx_cb_alist15_12, tbx_cb_alist16_12, tbx_cb_alist17_12, tbx_cb_alist18_12;
        internal TextBox tbx_cb_alist19_12, tbx_cb_alist20_12, tbx_cb_alist21_12, tbx_cb_alist22_12, tbx_cb_alist23_12, tbx_cb_alist24_12;

        internal TextBox tbx_pos_x_13, tbx_pos_y_13, tbx_x1f_13, tbx_y1f_13;
        internal TextBox tbx_out_alist1_13, tbx_out_alist2_13, tbx_out_alist3_13, tbx_out_alist4_13, tbx_out_alist5_13, tbx_out_alist6_13, tbx_out_alist7_13;
        internal TextBox tbx_out_alist8_13, tbx_out_alist9_13, tbx_out_alist10_13, tbx_out_alist11_13, tbx_out_alist12_13, tbx_out_alist13_13, tbx_out_alist14_13;
        internal TextBox tbx_in_alist1_13, tbx_in_alist2_13, tbx_in_alist3_13, tbx_in_alist4_13, tbx_in_alist5_13, tbx_in_alist6_13, tbx_in_alist7_13;
        internal TextBox tbx_in_alist8_13, tbx_in_alist9_13, tbx_in_alist10_13, tbx_in_alist11_13, tbx_in_alist12_13, tbx_in_alist13_13, tbx_in_alist14_13;
        internal TextBox tbx_cb_alist1_13, tbx_cb_alist2_13, tbx_cb_alist3_13, tbx_cb_alist4_13, tbx_cb_alist5_13, tbx_cb_alist6_13;
        internal TextBox tbx_cb_alist7_13, tbx_cb_alist8_13, tbx_cb_alist9_13, tbx_cb_alist10_13, tbx_cb_alist11_13, tbx_cb_alist12_13;
        internal TextBox tbx_cb_alist13_13, tbx_cb_alist14_13, tbx_cb_alist15_13, tbx_cb_alist16_13, tbx_cb_alist17_13, tbx_cb_alist18_13;
        internal TextBox tbx_cb_alist19_13, tbx_cb_alist20_13, tbx_cb_alist21_13, tbx_cb_alist22_13, tbx_cb_alist23_13, tbx_cb_alist24_13;

        internal TextBox tbx_pos_x_14, tbx_pos_y_14, tbx_out_diam_14, tbx_dbl_spc_14;
        internal TextBox tbx_out_alist1_14, tbx_out_alist2_14, tbx_out_alist3_14, tbx_out_alist4_14, tbx_out_alist5_14, tbx_out_alist6_14;

        internal Button btn_apply_1, btn_apply_2, btn_apply_3, btn_apply_4, btn_apply_5, btn_apply_6, btn_apply_7;
        internal Button btn_apply_8, btn_apply_9, btn_apply_10, btn_apply_11, btn_apply_12, btn_apply_13, btn_apply_14;
        internal Button btn_pdel, btn_pedit, btn_padd, btn_pauto;
        internal Button btn_imp, btn_exp, btn_new, btn_edit, btn_delete, btn_save, btn_cancel, btn_close;

        internal ListView lv_point, lv_point2;
        internal WelraRex.Controls.JigView jigView;

        private TextBox NewTextBox(string name, bool hookFocus)
        {
            var tbx = new TextBox { Name = name };
            if (hookFocus)
                tbx.GotFocus += TextBox_GotFocus;
            return tbx;
        }

        private static ComboBox NewComboBox(string name, SelectionChangedEventHandler? selectionChanged = null)
        {
            var cbx = new ComboBox { Name = name };
            if (selectionChanged != null)
                cbx.SelectionChanged += selectionChanged;
            return cbx;
        }

        private Button NewButton(string name)
        {
            var btn = new Button { Name = name };
            btn.Click += btn_common_Click;
            return btn;
        }

        private ListView NewPointList(string name)
        {
            var lv = new ListView { Name = name };
            lv.SelectionChanged += lv_point_SelectionChanged;
            return lv;
        }

        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;

            Loaded += Window_Loaded;

            grd_name = new Grid { Name = "grd_name" };
            cbx_name = NewComboBox("cbx_name", cbx_name_SelectionChanged);
            tbx_filter = new TextBox { Name = "tbx_filter" };
            tbx_filter.TextChanged += tbx_filter_TextChanged;
            tbx_name = NewTextBox("tbx_name", false);
            cbx_type = NewComboBox("cbx_type", cbx_type_SelectionChanged);
            cbx_connector = NewComboBox("cbx_connector", cbx_common_SelectionChanged);
            cbx_ferrule = NewComboBox("cbx_ferrule", cbx_common_SelectionChanged);
            tbx_margin = NewTextBox("tbx_margin", true);
            cbx_apcdir = NewComboBox("cbx_apcdir");
            tran_type = new Transitioner { Name = "tran_type" };

            tbx_pos_x_1 = NewTextBox("tbx_pos_x_1", true);
            tbx_pos_y_1 = NewTextBox("tbx_pos_y_1", true);
            tbx_x1f_1 = NewTextBox("tbx_x1f_1", true);
            tbx_x2f_1 = NewTextBox("tbx_x2f_1", true);
            tbx_x3f_1 = NewTextBox("tbx_x3f_1", true);
            tbx_y1f_1 = NewTextBox("tbx_y1f_1", true);
            tbx_x4f_1 = NewTextBox("tbx_x4f_1", true);
            btn_apply_1 = NewButton("btn_apply_1");

            tbx_pos_x_2 = NewTextBox("tbx_pos_x_2", true);
            tbx_pos_y_2 = NewTextBox("tbx_pos_y_2", true);
            tbx_x1f_2 = NewTextBox("tbx_x1f_2", true);
            tbx_x2f_2 = NewTextBox("tbx_x2f_2", true);
            tbx_y1f_2 = NewTextBox("tbx_y1f_2", true);
            tbx_dbl_spc_2 = NewTextBox("tbx_dbl_spc_2", true);
            tbx_x3f_2 = NewTextBox("tbx_x3f_2", true);
            tbx_x4f_2 = NewTextBox("tbx_x4f_2", true);
            btn_apply_2 = NewButton("btn_apply_2");

            tbx_pos_x_3 = NewTextBox("tbx_pos_x_3", true);
            tbx_pos_y_3 = NewTextBox("tbx_pos_y_3", true);
            tbx_out_diam_3 = NewTextBox("tbx_out_diam_3", true);
            tbx_out_cnt_3 = NewTextBox("tbx_out_cnt_3", true);
            tbx_out_aoff_3 = NewTextBox("tbx_out_aoff_3", true);
            btn_apply_3 = NewButton("btn_apply_3");

            tbx_pos_x_4 = NewTextBox("tbx_pos_x_4", true);
            tbx_pos_y_4 = NewTextBox("tbx_pos_y_4", true);
            tbx_out_diam_4 = NewTextBox("tbx_out_diam_4", true);
            tbx_out_alist1_4 = NewTextBox("tbx_out_alist1_4", false);
            tbx_out_alist2_4 = NewTextBox("tbx_out_alist2_4", false);
            tbx_out_alist3_4 = NewTextBox("tbx_out_alist3_4", false);
            tbx_out_alist4_4 = NewTextBox("tbx_out_alist4_4", false);
            tbx_out_alist5_4 = NewTextBox("tbx_out_alist5_4", false);
            tbx_out_alist6_4 = NewTextBox("tbx_out_alist6_4", false);
            btn_apply_4 = NewButton("btn_apply_4");

            tbx_pos_x_5 = NewTextBox("tbx_pos_x_5", true);
            tbx_pos_y_5 = NewTextBox("tbx_pos_y_5", true);
            tbx_out_diam_5 = NewTextBox("tbx_out_diam_5", true);
            tbx_out_cnt_5 = NewTextBox("tbx_out_cnt_5", true);
            tbx_out_aoff_5 = NewTextBox("tbx_out_aoff_5", true);
            tbx_in_diam_5 = NewTextBox("tbx_in_diam_5", true);
            tbx_in_cnt_5 = NewTextBox("tbx_in_cnt_5", true);
            tbx_in_aoff_5 = NewTextBox("tbx_in_aoff_5", true);
            btn_apply_5 = NewButton("btn_apply_5");

            tbx_pos_x_6 = NewTextBox("tbx_pos_x_6", true);
            tbx_pos_y_6 = NewTextBox("tbx_pos_y_6", true);
            tbx_out_diam_6 = NewTextBox("tbx_out_diam_6", true);
            tbx_out_alist1_6 = NewTextBox("tbx_out_alist1_6", false);
            tbx_out_alist2_6 = NewTextBox("tbx_out_alist2_6", false);
            tbx_out_alist3_6 = NewTextBox("tbx_out_alist3_6", false);
            tbx_out_alist4_6 = NewTextBox("tbx_out_alist4_6", false);
            tbx_out_alist5_6 = NewTextBox("tbx_out_alist5_6", false);
            tbx_out_alist6_6 = NewTextBox("tbx_out_alist6_6", false);
            tbx_in_diam_6 = NewTextBox("tbx_in_diam_6", true);
            tbx_in_alist1_6 = NewTextBox("tbx_in_alist1_6", false);
            tbx_in_alist2_6 = NewTextBox("tbx_in_alist2_6", false);
            tbx_in_alist3_6 = NewTextBox("tbx_in_alist3_6", false);
            tbx_in_alist4_6 = NewTextBox("tbx_in_alist4_6", false);
            btn_apply_6 = NewButton("btn_apply_6");

            tbx_pos_x_7 = NewTextBox("tbx_pos_x_7", true);
            tbx_pos_y_7 = NewTextBox("tbx_pos_y_7", true);
            tbx_out_diam_7 = NewTextBox("tbx_out_diam_7", true);
            tbx_out_cnt_7 = NewTextBox("tbx_out_cnt_7", true);
            tbx_out_aoff_7 = NewTextBox("tbx_out_aoff_7", true);
            tbx_dbl_spc_7 = NewTextBox("tbx_dbl_spc_7", true);
            chbx_except4_7 = new CheckBox { Name = "chbx_except4_7" };
            btn_apply_7 = NewButton("btn_apply_7");

            tbx_pos_x_8 = NewTextBox("tbx_pos_x_8", true);
            tbx_pos_y_8 = NewTextBox("tbx_pos_y_8", true);
            tbx_out_diam_8 = NewTextBox("tbx_out_diam_8", true);
            tbx_out_cnt_8 = NewTextBox("tbx_out_cnt_8", true);
            tbx_out_aoff_8 = NewTextBox("tbx_out_aoff_8", true);
            tbx_y1f_8 = NewTextBox("tbx_y1f_8", true);
            tbx_dbl_spc_8 = NewTextBox("tbx_dbl_spc_8", true);
            tbx_out_alist_8 = NewTextBox("tbx_out_alist_8", true);
            cbx_in_alist_8 = NewComboBox("cbx_in_alist_8");
            btn_apply_8 = NewButton("btn_apply_8");

            tbx_pos_x_9 = NewTextBox("tbx_pos_x_9", true);
            tbx_pos_y_9 = NewTextBox("tbx_pos_y_9", true);
            tbx_out_diam_9 = NewTextBox("tbx_out_diam_9", true);
            tbx_out_cnt_9 = NewTextBox("tbx_out_cnt_9", true);
            tbx_out_aoff_9 = NewTextBox("tbx_out_aoff_9", true);
            tbx_in_diam_9 = NewTextBox("tbx_in_diam_9", true);
            tbx_in_cnt_9 = NewTextBox("tbx_in_cnt_9", true);
            tbx_in_aoff_9 = NewTextBox("tbx_in_aoff_9", true);
            tbx_y1f_9 = NewTextBox("tbx_y1f_9", true);
            tbx_dbl_spc_9 = NewTextBox("tbx_dbl_spc_9", true);
            tbx_out_alist_9 = NewTextBox("tbx_out_alist_9", true);
            cbx_in_alist_9 = NewComboBox("cbx_in_alist_9");
            btn_apply_9 = NewButton("btn_apply_9");

            tbx_pos_x_10 = NewTextBox("tbx_pos_x_10", true);
            tbx_pos_y_10 = NewTextBox("tbx_pos_y_10", true);
            tbx_out_diam_10 = NewTextBox("tbx_out_diam_10", true);
            tbx_dbl_spc_10 = NewTextBox("tbx_dbl_spc_10", true);
            tbx_out_alist1_10 = NewTextBox("tbx_out_alist1_10", false);
            tbx_out_alist2_10 = NewTextBox("tbx_out_alist2_10", false);
            tbx_out_alist3_10 = NewTextBox("tbx_out_alist3_10", false);
            tbx_out_alist4_10 = NewTextBox("tbx_out_alist4_10", false);
            tbx_out_alist5_10 = NewTextBox("tbx_out_alist5_10", false);
            tbx_in_alist1_10 = NewTextBox("tbx_in_alist1_10", false);
            tbx_in_alist2_10 = NewTextBox("tbx_in_alist2_10", false);
            tbx_in_alist3_10 = NewTextBox("tbx_in_alist3_10", false);
            tbx_in_alist4_10 = NewTextBox("tbx_in_alist4_10", false);
            tbx_in_alist5_10 = NewTextBox("tbx_in_alist5_10", false);
            btn_apply_10 = NewButton("btn_apply_10");

            tbx_pos_x_11 = NewTextBox("tbx_pos_x_11", true);
            tbx_pos_y_11 = NewTextBox("tbx_pos_y_11", true);
            tbx_out_diam_11 = NewTextBox("tbx_out_diam_11", true);
            tbx_out_cnt_11 = NewTextBox("tbx_out_cnt_11", true);
            tbx_out_aoff_11 = NewTextBox("tbx_out_aoff_11", true);
            tbx_in_diam_11 = NewTextBox("tbx_in_diam_11", true);
            tbx_in_cnt_11 = NewTextBox("tbx_in_cnt_11", true);
            tbx_in_aoff_11 = NewTextBox("tbx_in_aoff_11", true);
            tbx_dp_diam_11 = NewTextBox("tbx_dp_diam_11", true);
            tbx_dp_cnt_11 = NewTextBox("tbx_dp_cnt_11", true);
            tbx_dp_aoff_11 = NewTextBox("tbx_dp_aoff_11", true);
            tbx_y1f_11 = NewTextBox("tbx_y1f_11", true);
            tbx_dbl_spc_11 = NewTextBox("tbx_dbl_spc_11", true);
            tbx_out_alist_11 = NewTextBox("tbx_out_alist_11", true);
            cbx_in_alist_11 = NewComboBox("cbx_in_alist_11");
            btn_apply_11 = NewButton("btn_apply_11");

            tbx_pos_x_12 = NewTextBox("tbx_pos_x_12", true);
            tbx_pos_y_12 = NewTextBox("tbx_pos_y_12", true);
            tbx_dbl_spc_12 = NewTextBox("tbx_dbl_spc_12", true);
            tbx_out_alist1_12 = NewTextBox("tbx_out_alist1_12", false);
            tbx_out_alist2_12 = NewTextBox("tbx_out_alist2_12", false);
            tbx_out_alist3_12 = NewTextBox("tbx_out_alist3_12", false);
            tbx_out_alist4_12 = NewTextBox("tbx_out_alist4_12", false);
            tbx_out_alist5_12 = NewTextBox("tbx_out_alist5_12", false);
            tbx_out_alist6_12 = NewTextBox("tbx_out_alist6_12", false);
            tbx_out_alist7_12 = NewTextBox("tbx_out_alist7_12", false);
            tbx_out_alist8_12 = NewTextBox("tbx_out_alist8_12", false);
            tbx_out_alist9_12 = NewTextBox("tbx_out_alist9_12", false);
            tbx_out_alist10_12 = NewTextBox("tbx_out_alist10_12", false);
            tbx_out_alist11_12 = NewTextBox("tbx_out_alist11_12", false);
            tbx_out_alist12_12 = NewTextBox("tbx_out_alist12_12", false);
            tbx_out_alist13_12 = NewTextBox("tbx_out_alist13_12", false);
            tbx_out_alist14_12 = NewTextBox("tbx_out_alist14_12", false);
            tbx_out_alist15_12 = NewTextBox("tbx_out_alist15_12", false);
            tbx_out_alist16_12 = NewTextBox("tbx_out_alist16_12", false);
            tbx_out_alist17_12 = NewTextBox("tbx_out_alist17_12", false);
            tbx_out_alist18_12 = NewTextBox("tbx_out_alist18_12", false);
            tbx_in_alist1_12 = NewTextBox("tbx_in_alist1_12", false);
            tbx_in_alist2_12 = NewTextBox("tbx_in_alist2_12", false);
            tbx_in_alist3_12 = NewTextBox("tbx_in_alist3_12", false);
            tbx_in_alist4_12 = NewTextBox("tbx_in_alist4_12", false);
            tbx_in_alist5_12 = NewTextBox("tbx_in_alist5_12", false);
            tbx_in_alist6_12 = NewTextBox("tbx_in_alist6_12", false);
            tbx_in_alist7_12 = NewTextBox("tbx_in_alist7_12", false);
            tbx_in_alist8_12 = NewTextBox("tbx_in_alist8_12", false);
            tbx_in_alist9_12 = NewTextBox("tbx_in_alist9_12", false);
            tbx_in_alist10_12 = NewTextBox("tbx_in_alist10_12", false);
            tbx_in_alist11_12 = NewTextBox("tbx_in_alist11_12", false);
            tbx_in_alist12_12 = NewTextBox("tbx_in_alist12_12", false);
            tbx_in_alist13_12 = NewTextBox("tbx_in_alist13_12", false);
            tbx_in_alist14_12 = NewTextBox("tbx_in_alist14_12", false);
            tbx_in_alist15_12 = NewTextBox("tbx_in_alist15_12", false);
            tbx_in_alist16_12 = NewTextBox("tbx_in_alist16_12", false);
            tbx_in_alist17_12 = NewTextBox("tbx_in_alist17_12", false);
            tbx_in_alist18_12 = NewTextBox("tbx_in_alist18_12", false);
            tbx_cb_alist1_12 = NewTextBox("tbx_cb_alist1_12", false);
            tbx_cb_alist2_12 = NewTextBox("tbx_cb_alist2_12", false);
            tbx_cb_alist3_12 = NewTextBox("tbx_cb_alist3_12", false);
            tbx_cb_alist4_12 = NewTextBox("tbx_cb_alist4_12", false);
            tbx_cb_alist5_12 = NewTextBox("tbx_cb_alist5_12", false);
            tbx_cb_alist6_12 = NewTextBox("tbx_cb_alist6_12", false);
            tbx_cb_alist7_12 = NewTextBox("tbx_cb_alist7_12", false);
            tbx_cb_alist8_12 = NewTextBox("tbx_cb_alist8_12", false);
            tbx_cb_alist9_12 = NewTextBox("tbx_cb_alist9_12", false);
            tbx_cb_alist10_12 = NewTextBox("tbx_cb_alist10_12", false);
            tbx_cb_alist11_12 = NewTextBox("tbx_cb_alist11_12", false);
            tbx_cb_alist12_12 = NewTextBox("tbx_cb_alist12_12", false);
            tbx_cb_alist13_12 = NewTextBox("tbx_cb_alist13_12", false);
            tbx_cb_alist14_12 = NewTextBox("tbx_cb_alist14_12", false);
            tbx_cb_alist15_12 = NewTextBox("tbx_cb_alist15_12", false);
            tbx_cb_alist16_12 = NewTextBox("tbx_cb_alist16_12", false);
            tbx_cb_alist17_12 = NewTextBox("tbx_cb_alist17_12", false);
            tbx_cb_alist18_12 = NewTextBox("tbx_cb_alist18_12", false);
            tbx_cb_alist19_12 = NewTextBox("tbx_cb_alist19_12", false);
            tbx_cb_alist20_12 = NewTextBox("tbx_cb_alist20_12", false);
            tbx_cb_alist21_12 = NewTextBox("tbx_cb_alist21_12", false);
            tbx_cb_alist22_12 = NewTextBox("tbx_cb_alist22_12", false);
            tbx_cb_alist23_12 = NewTextBox("tbx_cb_alist23_12", false);
            tbx_cb_alist24_12 = NewTextBox("tbx_cb_alist24_12", false);
            btn_apply_12 = NewButton("btn_apply_12");

            tbx_pos_x_13 = NewTextBox("tbx_pos_x_13", true);
            tbx_pos_y_13 = NewTextBox("tbx_pos_y_13", true);
            cbx_dbl_spc_13 = NewComboBox("cbx_dbl_spc_13");
            tbx_x1f_13 = NewTextBox("tbx_x1f_13", true);
            tbx_y1f_13 = NewTextBox("tbx_y1f_13", true);
            tbx_out_alist1_13 = NewTextBox("tbx_out_alist1_13", false);
            tbx_out_alist2_13 = NewTextBox("tbx_out_alist2_13", false);
            tbx_out_alist3_13 = NewTextBox("tbx_out_alist3_13", false);
            tbx_out_alist4_13 = NewTextBox("tbx_out_alist4_13", false);
            tbx_out_alist5_13 = NewTextBox("tbx_out_alist5_13", false);
            tbx_out_alist6_13 = NewTextBox("tbx_out_alist6_13", false);
            tbx_out_alist7_13 = NewTextBox("tbx_out_alist7_13", false);
            tbx_out_alist8_13 = NewTextBox("tbx_out_alist8_13", false);
            tbx_out_alist9_13 = NewTextBox("tbx_out_alist9_13", false);
            tbx_out_alist10_13 = NewTextBox("tbx_out_alist10_13", false);
            tbx_out_alist11_13 = NewTextBox("tbx_out_alist11_13", false);
            tbx_out_alist12_13 = NewTextBox("tbx_out_alist12_13", false);
            tbx_out_alist13_13 = NewTextBox("tbx_out_alist13_13", false);
            tbx_out_alist14_13 = NewTextBox("tbx_out_alist14_13", false);
            tbx_in_alist1_13 = NewTextBox("tbx_in_alist1_13", false);
            tbx_in_alist2_13 = NewTextBox("tbx_in_alist2_13", false);
            tbx_in_alist3_13 = NewTextBox("tbx_in_alist3_13", false);
            tbx_in_alist4_13 = NewTextBox("tbx_in_alist4_13", false);
            tbx_in_alist5_13 = NewTextBox("tbx_in_alist5_13", false);
            tbx_in_alist6_13 = NewTextBox("tbx_in_alist6_13", false);
            tbx_in_alist7_13 = NewTextBox("tbx_in_alist7_13", false);
            tbx_in_alist8_13 = NewTextBox("tbx_in_alist8_13", false);
            tbx_in_alist9_13 = NewTextBox("tbx_in_alist9_13", false);
            tbx_in_alist10_13 = NewTextBox("tbx_in_alist10_13", false);
            tbx_in_alist11_13 = NewTextBox("tbx_in_alist11_13", false);
            tbx_in_alist12_13 = NewTextBox("tbx_in_alist12_13", false);
            tbx_in_alist13_13 = NewTextBox("tbx_in_alist13_13", false);
            tbx_in_alist14_13 = NewTextBox("tbx_in_alist14_13", false);
            tbx_cb_alist1_13 = NewTextBox("tbx_cb_alist1_13", false);
            tbx_cb_alist2_13 = NewTextBox("tbx_cb_alist2_13", false);
            tbx_cb_alist3_13 = NewTextBox("tbx_cb_alist3_13", false);
            tbx_cb_alist4_13 = NewTextBox("tbx_cb_alist4_13", false);
            tbx_cb_alist5_13 = NewTextBox("tbx_cb_alist5_13", false);
            tbx_cb_alist6_13 = NewTextBox("tbx_cb_alist6_13", false);
            tbx_cb_alist7_13 = NewTextBox("tbx_cb_alist7_13", false);
            tbx_cb_alist8_13 = NewTextBox("tbx_cb_alist8_13", false);
            tbx_cb_alist9_13 = NewTextBox("tbx_cb_alist9_13", false);
            tbx_cb_alist10_13 = NewTextBox("tbx_cb_alist10_13", false);
            tbx_cb_alist11_13 = NewTextBox("tbx_cb_alist11_13", false);
            tbx_cb_alist12_13 = NewTextBox("tbx_cb_alist12_13", false);
            tbx_cb_alist13_13 = NewTextBox("tbx_cb_alist13_13", false);
            tbx_cb_alist14_13 = NewTextBox("tbx_cb_alist14_13", false);
            tbx_cb_alist15_13 = NewTextBox("tbx_cb_alist15_13", false);
            tbx_cb_alist16_13 = NewTextBox("tbx_cb_alist16_13", false);
            tbx_cb_alist17_13 = NewTextBox("tbx_cb_alist17_13", false);
            tbx_cb_alist18_13 = NewTextBox("tbx_cb_alist18_13", false);
            tbx_cb_alist19_13 = NewTextBox("tbx_cb_alist19_13", false);
            tbx_cb_alist20_13 = NewTextBox("tbx_cb_alist20_13", false);
            tbx_cb_alist21_13 = NewTextBox("tbx_cb_alist21_13", false);
            tbx_cb_alist22_13 = NewTextBox("tbx_cb_alist22_13", false);
            tbx_cb_alist23_13 = NewTextBox("tbx_cb_alist23_13", false);
            tbx_cb_alist24_13 = NewTextBox("tbx_cb_alist24_13", false);
            btn_apply_13 = NewButton("btn_apply_13");

            tbx_pos_x_14 = NewTextBox("tbx_pos_x_14", true);
            tbx_pos_y_14 = NewTextBox("tbx_pos_y_14", true);
            tbx_out_diam_14 = NewTextBox("tbx_out_diam_14", true);
            tbx_out_alist1_14 = NewTextBox("tbx_out_alist1_14", false);
            tbx_out_alist2_14 = NewTextBox("tbx_out_alist2_14", false);
            tbx_out_alist3_14 = NewTextBox("tbx_out_alist3_14", false);
            tbx_out_alist4_14 = NewTextBox("tbx_out_alist4_14", false);
            tbx_out_alist5_14 = NewTextBox("tbx_out_alist5_14", false);
            tbx_out_alist6_14 = NewTextBox("tbx_out_alist6_14", false);
            tbx_dbl_spc_14 = NewTextBox("tbx_dbl_spc_14", true);
            btn_apply_14 = NewButton("btn_apply_14");

            tran_list = new Transitioner { Name = "tran_list" };
            lv_point = NewPointList("lv_point");
            grd_edit = new Grid { Name = "grd_edit" };
            cbx_xref = NewComboBox("cbx_xref");
            cbx_col = NewComboBox("cbx_col");
            cbx_row = NewComboBox("cbx_row");
            btn_pdel = NewButton("btn_pdel");
            btn_pedit = NewButton("btn_pedit");
            btn_padd = NewButton("btn_padd");
            btn_pauto = NewButton("btn_pauto");
            lv_point2 = NewPointList("lv_point2");
            jigView = new WelraRex.Controls.JigView { Name = "jigView" };
            tbx_user = NewTextBox("tbx_user", false);
            tbx_date = NewTextBox("tbx_date", false);
            btn_imp = NewButton("btn_imp");
            btn_exp = NewButton("btn_exp");
            btn_new = NewButton("btn_new");
            btn_edit = NewButton("btn_edit");
            btn_delete = NewButton("btn_delete");
            btn_save = NewButton("btn_save");
            btn_cancel = NewButton("btn_cancel");
            btn_close = NewButton("btn_close");
        }
    }
}
