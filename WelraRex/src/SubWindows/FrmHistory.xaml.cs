/*
 * Searches the inspection history by date range and filters, and shows the detail rows of the
 * inspection picked in the list. Window_Loaded sets both dates to today, fills the product combo
 * and runs a first search. SearchHistory binds up to 1000 header rows to lv_history. Picking one
 * runs lv_history_SelectionChanged, which reads that inspection's rows by its SDT and DEVICE_ID.
 * HistoryNameConverter turns the stored profile and lens type ids into names, and closing the
 * window clears the main window's frmHistory reference.
 */
using MySqlConnector;
using SolvoDor.Collections;
using SolvoDor.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WelraRex.SubWindows
{
    /// <summary>
    /// The inspection history: the TB_HISTORY rows the program writes through insert_history, and for the
    /// row chosen its TB_HISTORY_SUB (2D, insert_history_sub) or TB_HISTORY_SUB_INTF (3D, insert_history_sub_intf) rows.
    /// </summary>
    public partial class FrmHistory : Window
    {
        public FrmHistory()
        {
            InitializeComponent();
            this.Owner = Appenv.main;

            // Called in the constructor, so it runs before Window_Loaded builds the product combo
            // from DataList.productList.
            DATA.refreshData("PRD");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            dp_from.SelectedDate = DateTime.Today;
            dp_to.SelectedDate = DateTime.Today;

            cbx_product.Items.Clear();
            // The "ALL" entry at index 0 carries no id; SearchHistory adds the PN filter only for
            // index > 0, so this null never reaches the query.
            cbx_product.Items.Add(new UserComboObject("ALL", null));
            for (int i = 0; i < DataList.productList.Count; i++)
            {
                cbx_product.Items.Add(new UserComboObject(DataList.productList[i].name, DataList.productList[i].id));
            }
            cbx_product.SelectedIndex = 0;

            SearchHistory();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Appenv.main.frmHistory = null;
        }

        private void btn_common_Click(object sender, RoutedEventArgs e)
        {
            // Button names carry a four-character prefix ("btn_search" gives "search"); a name
            // matching no case does nothing.
            switch (((Button)sender).Name.Substring(4))
            {
                case "search":
                    SearchHistory();
                    break;
                case "close":
                    this.Close();
                    break;
            }
        }

        private void SearchHistory()
        {
            lv_history.ItemsSource = null;
            lv_detail.ItemsSource = null;

            // A cleared date picker falls back to today rather than leaving the range open.
            DateTime _from = dp_from.SelectedDate ?? DateTime.Today;
            DateTime _to = dp_to.SelectedDate ?? DateTime.Today;

            MySqlCommand msc = new MySqlCommand();
            string sql = "SELECT SDT, DEVICE_ID, (SELECT NAME FROM TB_PRODUCT WHERE ID = A.PN) PN_NAME, SN, PROFILE_ID, LENSTYPE_ID, WN, DESCRIPTION, " +
                         " (SELECT UID FROM TB_USER WHERE ID = A.CHG_ID) CHG_USER, CHG_DATE " +
                         " FROM TB_HISTORY A WHERE SDT BETWEEN @SDT_FROM AND @SDT_TO ";
            // SDT is compared as a yyyyMMddHHmmss string, so a day D becomes D+"000000" through
            // D+"235959" and both end days are included whole; a start after the end matches
            // nothing.
            msc.Parameters.AddWithValue("SDT_FROM", _from.ToString("yyyyMMdd") + "000000");
            msc.Parameters.AddWithValue("SDT_TO", _to.ToString("yyyyMMdd") + "235959");
            // IsChecked is nullable; comparing with true treats the indeterminate state as
            // unchecked.
            if (chbx_device.IsChecked == true)
            {
                sql += " AND DEVICE_ID = @DEVICE_ID ";
                msc.Parameters.AddWithValue("DEVICE_ID", Appenv._device_id);
            }
            if (cbx_product.SelectedIndex > 0)
            {
                sql += " AND PN = @PN ";
                msc.Parameters.AddWithValue("PN", (cbx_product.SelectedItem as UserComboObject).getUserValue1);
            }
            if (tbx_serial.Text.Trim().Length > 0)
            {
                sql += " AND SN LIKE @SN ";
                // The % wildcards go into the parameter value, so typing "12" matches any serial
                // containing 12 anywhere.
                msc.Parameters.AddWithValue("SN", "%" + tbx_serial.Text.Trim() + "%");
            }
            if (tbx_lotno.Text.Trim().Length > 0)
            {
                sql += " AND WN LIKE @WN ";
                msc.Parameters.AddWithValue("WN", "%" + tbx_lotno.Text.Trim() + "%");
            }
            // Newest first, with rows sharing one SDT ordered by device; the 1000-row cap means
            // the count shown stops at 1000.
            msc.CommandText = sql + " ORDER BY SDT DESC, DEVICE_ID LIMIT 1000;";

            List<HistoryItem> list = new List<HistoryItem>();
            try
            {
                DataTable dt = DBConnection.ExecuteQuery(msc);
                if (dt != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        HistoryItem item = new HistoryItem();
                        item.sdt = Common.GetStrToDateView(dr["SDT"].ToString());
                        // A non-numeric DEVICE_ID throws here and lands in the catch, which keeps
                        // the rows read so far.
                        item.device_id = int.Parse(dr["DEVICE_ID"].ToString());
                        item.pn = dr["PN_NAME"].ToString();
                        item.sn = dr["SN"].ToString();
                        // A NULL or non-numeric id becomes 0 instead of failing the row.
                        int.TryParse(dr["PROFILE_ID"].ToString(), out int _profile_id);
                        item.profile_id = _profile_id;
                        int.TryParse(dr["LENSTYPE_ID"].ToString(), out int _lenstype_id);
                        item.lenstype_id = _lenstype_id;
                        item.wn = dr["WN"].ToString();
                        item.description = dr["DESCRIPTION"].ToString();
                        item.chg_user = dr["CHG_USER"].ToString();
                        item.chg_date = dr["CHG_DATE"].ToString();
                        list.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // After an error the partial list is still bound below, so the grid and count show
                // what was read.
                MessageBox.Show(ex.Message, "History", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            lv_history.ItemsSource = list;
            tb_count.Text = string.Format("{0} inspections", list.Count);
        }

        private void lv_history_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SearchHistory nulls lv_history's source, which fires this handler with no selection;
            // clearing first keeps the detail empty in that case.
            lv_detail.ItemsSource = null;

            HistoryItem hi = lv_history.SelectedItem as HistoryItem;
            if (hi == null)
                return;

            // Ready2Measure saves a 3D measurement with LENSTYPE_ID + 10; its ports go to TB_HISTORY_SUB_INTF.
            MySqlCommand msc = new MySqlCommand
            {
                CommandText = string.Format("SELECT SDT, DEVICE_ID, PN, SLOT, PORT, RETRY, VAL, PF, WN FROM {0} " +
                                            " WHERE SDT = @SDT AND DEVICE_ID = @DEVICE_ID ORDER BY SLOT, PORT;",
                                            hi.lenstype_id >= 10 ? "TB_HISTORY_SUB_INTF" : "TB_HISTORY_SUB")
            };
            // The displayed SDT is turned back into the stored string so it matches the header
            // row; SDT with DEVICE_ID picks one inspection's detail rows.
            msc.Parameters.AddWithValue("SDT", Common.GetDateViewToStr(hi.sdt));
            msc.Parameters.AddWithValue("DEVICE_ID", hi.device_id);

            List<HistoryItemNew> list = new List<HistoryItemNew>();
            try
            {
                DataTable dt = DBConnection.ExecuteQuery(msc);
                if (dt != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        HistoryItemNew item = new HistoryItemNew();
                        // Header fields come from the selected row; only WN, SLOT, PORT, PF and
                        // VAL are read from the detail row, with VAL kept in description.
                        item.sdt = hi.sdt;
                        item.device_id = hi.device_id;
                        item.pn = hi.pn;
                        item.sn = hi.sn;
                        item.profile_id = hi.profile_id;
                        item.lenstype_id = hi.lenstype_id;
                        item.wn = dr["WN"].ToString();
                        item.slot = dr["SLOT"].ToString();
                        item.ch_m = dr["PORT"].ToString();
                        item.pf = dr["PF"].ToString();
                        item.description = dr["VAL"].ToString();
                        list.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "History", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            lv_detail.ItemsSource = list;
        }
    }

    /// <summary>
    /// History list: profile id (parameter "PRF") or lens type id (parameter "LTY"; 3D rows are saved as id + 10) to its name.
    /// </summary>
    public class HistoryNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a boxed int, such as null, is returned unchanged.
            if (!(value is int id))
                return value;

            switch (parameter as string)
            {
                case "PRF":
                    {
                        int idx = DataList.findListIndex("PRF", id);
                        // An unknown profile id shows as its number.
                        return idx > -1 ? DataList.profileList[idx].name : id.ToString();
                    }
                case "LTY":
                    {
                        // The +10 offset is removed before lookup: id 13 looks up lens type 3 and
                        // shows "name (3D)", id 3 shows "name (2D)", and an id not in the list
                        // shows its number.
                        int lid = id >= 10 ? id - 10 : id;
                        int idx = DataList.findListIndex("LTY", lid);
                        string name = idx > -1 ? DataList.lenstypeList[idx].name : lid.ToString();
                        return string.Format("{0} ({1})", name, id >= 10 ? "3D" : "2D");
                    }
            }
            // Any parameter other than "PRF" or "LTY" returns the id unchanged.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Display only; a two-way binding on this converter would throw.
            throw new NotSupportedException();
        }
    }
}
