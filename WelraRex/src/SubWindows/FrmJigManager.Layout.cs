/*
 * Builds the jig manager's whole interface in code: it creates each named control, attaches its
 * handlers, arranges the controls into a three-column grid with a footer, and registers their
 * names so FindName can find them. The fields hold the controls for the partial class's other
 * code. The four factory helpers attach the shared handlers. Row, Page and PointColumns assemble
 * the labelled rows, the per-type slides and the list columns. InitializeComponent must finish
 * before Window_Loaded runs, since that handler looks controls up by name.
 */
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
        /// <summary>
        /// Set on the first InitializeComponent call, so later calls return at once instead of
        /// rebuilding the tree and attaching every handler a second time.
        /// </summary>
        private bool _contentLoaded;

        internal Grid grd_name, grd_edit;

        /// <summary>
        /// cbx_connector and cbx_ferrule share cbx_common_SelectionChanged. cbx_apcdir, cbx_xref,
        /// cbx_col and cbx_row get no handler here.
        /// </summary>
        internal ComboBox cbx_name, cbx_type, cbx_connector, cbx_ferrule, cbx_apcdir;
        /// <summary>
        /// These get fixed items in InitializeComponent: "1 ROW"/"2 ROWS" for the three in_alist
        /// combos and "1 SET"/"2 SETS" for cbx_dbl_spc_13.
        /// </summary>
        internal ComboBox cbx_in_alist_8, cbx_in_alist_9, cbx_in_alist_11, cbx_dbl_spc_13;
        internal ComboBox cbx_xref, cbx_col, cbx_row;

        /// <summary>
        /// tran_type holds one slide per holder type, with its SelectedIndex bound to PAGET;
        /// tran_list holds the two port lists, bound to PAGEL.
        /// </summary>
        internal Transitioner tran_type, tran_list;

        /// <summary>
        /// tbx_user and tbx_date are made read-only. tbx_filter is wired to TextChanged and gets no
        /// focus handler.
        /// </summary>
        internal TextBox tbx_filter, tbx_name, tbx_margin, tbx_user, tbx_date;

        /// <summary>
        /// The numeric suffix names the type slide: suffix n sits on the nth slide added to
        /// tran_type, which is PAGET index n-1. For example, the _7 fields appear when PAGET is 6,
        /// "Circular MT".
        /// </summary>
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
        /// <summary>
        /// The 24 CB boxes of slide 12 are laid out by Row six to a line, giving four lines.
        /// </summary>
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

        /// <summary>
        /// Every button's Click goes to btn_common_Click, so that handler has to tell them apart by
        /// sender.
        /// </summary>
        internal Button btn_apply_1, btn_apply_2, btn_apply_3, btn_apply_4, btn_apply_5, btn_apply_6, btn_apply_7;
        internal Button btn_apply_8, btn_apply_9, btn_apply_10, btn_apply_11, btn_apply_12, btn_apply_13, btn_apply_14;
        internal Button btn_pdel, btn_pedit, btn_padd, btn_pauto;
        internal Button btn_imp, btn_exp, btn_new, btn_edit, btn_delete, btn_save, btn_cancel, btn_close;

        /// <summary>
        /// lv_point shows five columns (SEQ, PORT, COL, ROW, REF) and lv_point2 four (SEQ, PORT, X,
        /// Y). Both raise lv_point_SelectionChanged.
        /// </summary>
        internal ListView lv_point, lv_point2;
        internal WelraRex.Controls.JigView jigView;

        /// <summary>
        /// With hookFocus true, the box raises TextBox_GotFocus. The angle, offset and CB list
        /// boxes are made with false, except tbx_out_alist_8, _9 and _11.
        /// </summary>
        private TextBox NewTextBox(string name, bool hookFocus)
        {
            var tbx = new TextBox { Name = name };
            if (hookFocus)
                tbx.GotFocus += TextBox_GotFocus;
            return tbx;
        }

        /// <summary>
        /// When selectionChanged is null, the combo gets no handler.
        /// </summary>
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

        /// <summary>
        /// Slide order sets the PAGET mapping: index 0 is "Linear uniform" and index 13 is
        /// "Circular MT non uniform", so inserting a slide shifts every later index. tbx_name
        /// shares one cell with grd_name and starts hidden. The root grid has a fixed 460-pixel
        /// column for the header and type slides, a fixed 320-pixel column for the port lists, the
        /// drawing in the remaining width, and a footer row spanning all three. ButtonControl runs
        /// only after all controls exist. The NameScope must be set on this control before
        /// RegisterNames, because RegisterName needs a scope to write into.
        /// </summary>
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

            // ---- the layout: holder data and the type pages left, the port list in the middle, the holder drawing right ----
            foreach (var (btn, text) in new[] { (btn_padd, "Add"), (btn_pauto, "Auto"), (btn_pedit, "Edit"), (btn_pdel, "Delete"),
                (btn_imp, "Import"), (btn_exp, "Export"), (btn_new, "New"), (btn_edit, "Edit"), (btn_delete, "Delete"),
                (btn_save, "Save"), (btn_cancel, "Cancel"), (btn_close, "Close") })
                btn.Content = text;
            foreach (var cbx in new[] { cbx_in_alist_8, cbx_in_alist_9, cbx_in_alist_11 })
            {
                cbx.Items.Add("1 ROW");
                cbx.Items.Add("2 ROWS");
            }
            cbx_dbl_spc_13.Items.Add("1 SET");
            cbx_dbl_spc_13.Items.Add("2 SETS");
            chbx_except4_7.Content = "Except 4 (12 fibres)";
            tbx_filter.ToolTip = "Filter";

            grd_name.ColumnDefinitions.Add(new ColumnDefinition());
            grd_name.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(110) });
            Grid.SetColumn(tbx_filter, 1);
            grd_name.Children.Add(cbx_name);
            grd_name.Children.Add(tbx_filter);
            var name = new Grid();
            name.Children.Add(grd_name);
            name.Children.Add(tbx_name);
            tbx_name.Visibility = Visibility.Hidden;

            var head = new StackPanel { Margin = new Thickness(4) };
            head.Children.Add(Row("Holder P/N", name));
            head.Children.Add(Row("Holder type", cbx_type));
            head.Children.Add(Row("Connector", cbx_connector));
            head.Children.Add(Row("Ferrule / APC direction", cbx_ferrule, cbx_apcdir));
            head.Children.Add(Row("Max protrusion (mm)", tbx_margin));

            var center = new Func<TextBox, TextBox, FrameworkElement>((x, y) => Row("Center X / Y (mm)", x, y));
            tran_type.Items.Add(Page("Linear uniform", btn_apply_1, Row("Port pitch X / Y (mm)", tbx_pos_x_1, tbx_pos_y_1),
                Row("First port X 1F / 2F", tbx_x1f_1, tbx_x2f_1), Row("First port X 3F / 4F", tbx_x3f_1, tbx_x4f_1), Row("First port Y 1F", tbx_y1f_1)));
            tran_type.Items.Add(Page("Linear non uniform", btn_apply_2, Row("Port pitch X / Y (mm)", tbx_pos_x_2, tbx_pos_y_2),
                Row("First port X 1F / 2F", tbx_x1f_2, tbx_x2f_2), Row("First port X 3F / 4F", tbx_x3f_2, tbx_x4f_2), Row("First port Y 1F", tbx_y1f_2),
                Row("Duplex distance", tbx_dbl_spc_2)));
            tran_type.Items.Add(Page("Circular uniform", btn_apply_3, center(tbx_pos_x_3, tbx_pos_y_3),
                Row("Diameter / ports / angle", tbx_out_diam_3, tbx_out_cnt_3, tbx_out_aoff_3)));
            tran_type.Items.Add(Page("Circular non uniform", btn_apply_4, center(tbx_pos_x_4, tbx_pos_y_4), Row("Diameter", tbx_out_diam_4),
                Row("Angles", tbx_out_alist1_4, tbx_out_alist2_4, tbx_out_alist3_4, tbx_out_alist4_4, tbx_out_alist5_4, tbx_out_alist6_4)));
            tran_type.Items.Add(Page("Double circular uniform", btn_apply_5, center(tbx_pos_x_5, tbx_pos_y_5),
                Row("Outer diameter / ports / angle", tbx_out_diam_5, tbx_out_cnt_5, tbx_out_aoff_5),
                Row("Inner diameter / ports / angle", tbx_in_diam_5, tbx_in_cnt_5, tbx_in_aoff_5)));
            tran_type.Items.Add(Page("Double circular non uniform", btn_apply_6, center(tbx_pos_x_6, tbx_pos_y_6), Row("Outer diameter", tbx_out_diam_6),
                Row("Outer angles", tbx_out_alist1_6, tbx_out_alist2_6, tbx_out_alist3_6, tbx_out_alist4_6, tbx_out_alist5_6, tbx_out_alist6_6),
                Row("Inner diameter", tbx_in_diam_6), Row("Inner angles", tbx_in_alist1_6, tbx_in_alist2_6, tbx_in_alist3_6, tbx_in_alist4_6)));
            tran_type.Items.Add(Page("Circular MT", btn_apply_7, center(tbx_pos_x_7, tbx_pos_y_7),
                Row("Diameter / ports / angle", tbx_out_diam_7, tbx_out_cnt_7, tbx_out_aoff_7), Row("MPO ports", tbx_dbl_spc_7), Row(string.Empty, chbx_except4_7)));
            tran_type.Items.Add(Page("Circular uniform multiple", btn_apply_8, center(tbx_pos_x_8, tbx_pos_y_8),
                Row("Diameter / ports / angle", tbx_out_diam_8, tbx_out_cnt_8, tbx_out_aoff_8), Row("Horizontal distance", tbx_y1f_8),
                Row("Multiple distance", tbx_dbl_spc_8), Row("Pairs / rows", tbx_out_alist_8, cbx_in_alist_8)));
            tran_type.Items.Add(Page("Double circular uniform multiple", btn_apply_9, center(tbx_pos_x_9, tbx_pos_y_9),
                Row("Outer diameter / ports / angle", tbx_out_diam_9, tbx_out_cnt_9, tbx_out_aoff_9),
                Row("Inner diameter / ports / angle", tbx_in_diam_9, tbx_in_cnt_9, tbx_in_aoff_9), Row("Horizontal distance", tbx_y1f_9),
                Row("Multiple distance", tbx_dbl_spc_9), Row("Pairs / rows", tbx_out_alist_9, cbx_in_alist_9)));
            tran_type.Items.Add(Page("Circular non uniform multiple", btn_apply_10, center(tbx_pos_x_10, tbx_pos_y_10), Row("Diameter", tbx_out_diam_10),
                Row("Multiple distance", tbx_dbl_spc_10),
                Row("Angles (1)", tbx_out_alist1_10, tbx_out_alist2_10, tbx_out_alist3_10, tbx_out_alist4_10, tbx_out_alist5_10),
                Row("Angles (2)", tbx_in_alist1_10, tbx_in_alist2_10, tbx_in_alist3_10, tbx_in_alist4_10, tbx_in_alist5_10)));
            tran_type.Items.Add(Page("Triple circular uniform multiple", btn_apply_11, center(tbx_pos_x_11, tbx_pos_y_11),
                Row("Outer diameter / ports / angle", tbx_out_diam_11, tbx_out_cnt_11, tbx_out_aoff_11),
                Row("Inner diameter / ports / angle", tbx_in_diam_11, tbx_in_cnt_11, tbx_in_aoff_11),
                Row("Deep diameter / ports / angle", tbx_dp_diam_11, tbx_dp_cnt_11, tbx_dp_aoff_11), Row("Horizontal distance", tbx_y1f_11),
                Row("Multiple distance", tbx_dbl_spc_11), Row("Pairs / rows", tbx_out_alist_11, cbx_in_alist_11)));
            tran_type.Items.Add(Page("Irregular non uniform", btn_apply_12, center(tbx_pos_x_12, tbx_pos_y_12), Row("Distance", tbx_dbl_spc_12),
                Row("X offsets", tbx_out_alist1_12, tbx_out_alist2_12, tbx_out_alist3_12, tbx_out_alist4_12, tbx_out_alist5_12, tbx_out_alist6_12,
                    tbx_out_alist7_12, tbx_out_alist8_12, tbx_out_alist9_12, tbx_out_alist10_12, tbx_out_alist11_12, tbx_out_alist12_12,
                    tbx_out_alist13_12, tbx_out_alist14_12, tbx_out_alist15_12, tbx_out_alist16_12, tbx_out_alist17_12, tbx_out_alist18_12),
                Row("Y offsets", tbx_in_alist1_12, tbx_in_alist2_12, tbx_in_alist3_12, tbx_in_alist4_12, tbx_in_alist5_12, tbx_in_alist6_12,
                    tbx_in_alist7_12, tbx_in_alist8_12, tbx_in_alist9_12, tbx_in_alist10_12, tbx_in_alist11_12, tbx_in_alist12_12,
                    tbx_in_alist13_12, tbx_in_alist14_12, tbx_in_alist15_12, tbx_in_alist16_12, tbx_in_alist17_12, tbx_in_alist18_12),
                Row("CB list", tbx_cb_alist1_12, tbx_cb_alist2_12, tbx_cb_alist3_12, tbx_cb_alist4_12, tbx_cb_alist5_12, tbx_cb_alist6_12,
                    tbx_cb_alist7_12, tbx_cb_alist8_12, tbx_cb_alist9_12, tbx_cb_alist10_12, tbx_cb_alist11_12, tbx_cb_alist12_12,
                    tbx_cb_alist13_12, tbx_cb_alist14_12, tbx_cb_alist15_12, tbx_cb_alist16_12, tbx_cb_alist17_12, tbx_cb_alist18_12,
                    tbx_cb_alist19_12, tbx_cb_alist20_12, tbx_cb_alist21_12, tbx_cb_alist22_12, tbx_cb_alist23_12, tbx_cb_alist24_12)));
            tran_type.Items.Add(Page("Irregular non uniform multiple", btn_apply_13, center(tbx_pos_x_13, tbx_pos_y_13), Row("Sets", cbx_dbl_spc_13),
                Row("Set distance X / Y", tbx_x1f_13, tbx_y1f_13),
                Row("X offsets", tbx_out_alist1_13, tbx_out_alist2_13, tbx_out_alist3_13, tbx_out_alist4_13, tbx_out_alist5_13, tbx_out_alist6_13,
                    tbx_out_alist7_13, tbx_out_alist8_13, tbx_out_alist9_13, tbx_out_alist10_13, tbx_out_alist11_13, tbx_out_alist12_13,
                    tbx_out_alist13_13, tbx_out_alist14_13),
                Row("Y offsets", tbx_in_alist1_13, tbx_in_alist2_13, tbx_in_alist3_13, tbx_in_alist4_13, tbx_in_alist5_13, tbx_in_alist6_13,
                    tbx_in_alist7_13, tbx_in_alist8_13, tbx_in_alist9_13, tbx_in_alist10_13, tbx_in_alist11_13, tbx_in_alist12_13,
                    tbx_in_alist13_13, tbx_in_alist14_13),
                Row("CB list", tbx_cb_alist1_13, tbx_cb_alist2_13, tbx_cb_alist3_13, tbx_cb_alist4_13, tbx_cb_alist5_13, tbx_cb_alist6_13,
                    tbx_cb_alist7_13, tbx_cb_alist8_13, tbx_cb_alist9_13, tbx_cb_alist10_13, tbx_cb_alist11_13, tbx_cb_alist12_13,
                    tbx_cb_alist13_13, tbx_cb_alist14_13, tbx_cb_alist15_13, tbx_cb_alist16_13, tbx_cb_alist17_13, tbx_cb_alist18_13,
                    tbx_cb_alist19_13, tbx_cb_alist20_13, tbx_cb_alist21_13, tbx_cb_alist22_13, tbx_cb_alist23_13, tbx_cb_alist24_13)));
            tran_type.Items.Add(Page("Circular MT non uniform", btn_apply_14, center(tbx_pos_x_14, tbx_pos_y_14), Row("Diameter", tbx_out_diam_14),
                Row("MPO ports", tbx_dbl_spc_14),
                Row("Angles", tbx_out_alist1_14, tbx_out_alist2_14, tbx_out_alist3_14, tbx_out_alist4_14, tbx_out_alist5_14, tbx_out_alist6_14)));
            tran_type.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedIndexProperty, new System.Windows.Data.Binding("PAGET"));

            var edit = new StackPanel();
            edit.Children.Add(Row("X reference", cbx_xref));
            edit.Children.Add(Row("Column / row", cbx_col, cbx_row));
            edit.Children.Add(Row(string.Empty, btn_padd, btn_pauto, btn_pedit, btn_pdel));
            grd_edit.Children.Add(edit);
            lv_point.View = PointColumns("SEQ", "seq", "PORT", "port", "COL", "pos_x", "ROW", "pos_y", "REF", "ref_val");
            lv_point2.View = PointColumns("SEQ", "seq", "PORT", "port", "X", "pos_x", "Y", "pos_y");
            var list1 = new DockPanel();
            DockPanel.SetDock(grd_edit, Dock.Top);
            list1.Children.Add(grd_edit);
            list1.Children.Add(lv_point);
            tran_list.Items.Add(new TransitionerSlide { Content = list1 });
            tran_list.Items.Add(new TransitionerSlide { Content = lv_point2 });
            tran_list.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedIndexProperty, new System.Windows.Data.Binding("PAGEL"));

            var left = new DockPanel();
            DockPanel.SetDock(head, Dock.Top);
            left.Children.Add(head);
            left.Children.Add(tran_type);

            var foot = new DockPanel { Margin = new Thickness(4) };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (var btn in new[] { btn_imp, btn_exp, btn_new, btn_edit, btn_delete, btn_save, btn_cancel, btn_close })
            {
                btn.Width = 80;
                btn.Margin = new Thickness(2, 0, 2, 0);
                buttons.Children.Add(btn);
            }
            DockPanel.SetDock(buttons, Dock.Right);
            foot.Children.Add(buttons);
            tbx_user.IsReadOnly = true;
            tbx_date.IsReadOnly = true;
            foot.Children.Add(Row("Changed by / date", tbx_user, tbx_date));

            var root = new Grid();
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(460) });
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(320) });
            root.ColumnDefinitions.Add(new ColumnDefinition());
            root.RowDefinitions.Add(new RowDefinition());
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetColumn(tran_list, 1);
            Grid.SetColumn(jigView, 2);
            Grid.SetRow(foot, 1);
            Grid.SetColumnSpan(foot, 3);
            root.Children.Add(left);
            root.Children.Add(tran_list);
            root.Children.Add(jigView);
            root.Children.Add(foot);
            Content = root;
            ButtonControl();    // the controls as the selection mode shows them

            // the names the code finds (Window_Loaded's FindName)
            System.Windows.NameScope.SetNameScope(this, new System.Windows.NameScope());
            RegisterNames(root);
        }

        /// <summary>
        /// Walks the logical tree depth first and registers each named element in this control's
        /// scope. A duplicate name would make RegisterName throw.
        /// </summary>
        private void RegisterNames(DependencyObject parent)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                if (child is FrameworkElement fe && fe.Name.Length > 0)
                    RegisterName(fe.Name, fe);
                // Plain strings, such as button captions, come back from GetChildren but are not
                // DependencyObjects, so they are skipped.
                if (child is DependencyObject d)
                    RegisterNames(d);
            }
        }

        /// <summary>
        /// Puts a 150-pixel label on the left and the controls in a UniformGrid to its right,
        /// replacing each control's margin with 1.
        /// </summary>
        private static FrameworkElement Row(string label, params FrameworkElement[] ctrls)
        {
            var row = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
            var lbl = new TextBlock { Text = label, Width = 150, VerticalAlignment = VerticalAlignment.Center };
            DockPanel.SetDock(lbl, Dock.Left);
            row.Children.Add(lbl);
            // Caps the grid at six columns. With 18 offset boxes this gives three lines of six,
            // and with 14 it gives lines of 6, 6 and 2; with three controls it gives one line of
            // three.
            var cells = new System.Windows.Controls.Primitives.UniformGrid { Columns = Math.Min(ctrls.Length, 6) };
            foreach (var c in ctrls)
            {
                c.Margin = new Thickness(1);
                cells.Children.Add(c);
            }
            row.Children.Add(cells);
            return row;
        }

        /// <summary>
        /// Sets the apply button's caption, width and right alignment as a side effect, then
        /// appends it below the rows.
        /// </summary>
        private static TransitionerSlide Page(string title, Button apply, params FrameworkElement[] rows)
        {
            var sp = new StackPanel { Margin = new Thickness(4) };
            sp.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 4) });
            foreach (var r in rows)
                sp.Children.Add(r);
            apply.Content = "Apply";
            apply.Width = 90;
            apply.HorizontalAlignment = HorizontalAlignment.Right;
            sp.Children.Add(apply);
            // The ScrollViewer lets the long irregular slides, with up to 24-box lists, scroll
            // inside the fixed-width column.
            return new TransitionerSlide { Content = new ScrollViewer { Content = sp, VerticalScrollBarVisibility = ScrollBarVisibility.Auto } };
        }

        /// <summary>
        /// Reads the arguments as header/path pairs, each column bound by DisplayMemberBinding at
        /// width 56.
        /// </summary>
        private static GridView PointColumns(params string[] headerAndPath)
        {
            var gv = new GridView();
            // i + 1 < Length stops before a trailing unpaired header, so 10 strings give 5 columns
            // and 9 would give 4.
            for (int i = 0; i + 1 < headerAndPath.Length; i += 2)
                gv.Columns.Add(new GridViewColumn { Header = headerAndPath[i], DisplayMemberBinding = new System.Windows.Data.Binding(headerAndPath[i + 1]), Width = 56 });
            return gv;
        }
    }
}
