/*
 * A window for adding, viewing and deleting vendors in DataList.vendorList and the TB_VENDOR
 * table. Selecting a row in lv_vendor shows that vendor's name and description. Save inserts a new
 * vendor only if its trimmed name is not already listed; it never updates an existing one. Delete
 * calls the delete_vendor procedure, then reloads the VEN, PRD and PRC data and binds the vendor
 * list again.
 */
using SolvoDor.Data;
using MySqlConnector;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace WelraRex.SubWindows
{
    /// <summary>
    /// FrmVendorMgmt.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class FrmVendorMgmt : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for PAGE, which XAML binds to through DataContext = this.
        /// </summary>
        private int _page = 0;

        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public int PAGE
        {
            get { return _page; }
            set { _page = value; RaisePropertyChanged("PAGE"); }
        }

        /// <summary>
        /// Row index in lv_vendor, -1 when nothing is selected.
        /// </summary>
        private int _vndSelect = -1;

        public FrmVendorMgmt()
        {
            InitializeComponent();
            // Owner makes this window stay above the main window; the vendor data is reloaded
            // before Window_Loaded binds it.
            this.Owner = Appenv.main;

            DATA.refreshData("VEN");
            this.DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            fillListBox(0);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Clears the main window's reference to this closed window.
            Appenv.main.frmVendorMgmt = null;
        }

        private void btn_common_Click(object sender, RoutedEventArgs e)
        {
            // The action is the button name after four characters; only delete, save and exit do
            // anything.
            string mode = ((Button)sender).Name.Substring(4);

            switch (mode)
            {
                case "delete":
                    DeleteData();
                    break;
                case "save":
                    InsertData();
                    break;
                case "exit":
                    this.Close();
                    break;
            }
        }

        private void rbtn_data_Click(object sender, RoutedEventArgs e)
        {
            // Page index is the radio button name after five characters, minus one; e.g. "rbtn_1"
            // gives PAGE 0.
            PAGE = int.Parse((sender as RadioButton).Name.Substring(5)) - 1;
        }

        private void DeleteData()
        {
            if (_vndSelect > -1)
            {
                // The id is taken from the list row and looked up again in DataList.vendorList.
                int id = (lv_vendor.Items[_vndSelect] as CommonItem).id;

                int idx = DataList.findListIndex("VEN", id);
                if (idx > -1)
                {
                    // The prompt warns that the vendor's products are deleted too.
                    if (MessageBox.Show(string.Format("[{0}] Delete vendor.\nDelete all product under same vendor.\nWould you like to continue?", DataList.vendorList[idx].name), "Vendor delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        DeleteSetting("VEN", id);
                    }
                }
                else
                {
                    MessageBox.Show("There is no vendor.", "No vendor", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        private void DeleteSetting(string _mode, int _id)
        {
            MySqlCommand _cmd = new MySqlCommand
            {
                CommandText = "CALL delete_vendor(@ID);"
            };
            _cmd.Parameters.AddWithValue("ID", _id);

            // The procedure's result text is parsed as an integer, and a value above 0 counts as
            // success; non-numeric text makes int.Parse throw.
            if (int.Parse(DBConnection.ExecuteQueryR1(_cmd)) > 0)
            {
                DATA.refreshData(_mode);
                // PRD and PRC data are reloaded along with the vendors.
                DATA.refreshData("PRD");
                DATA.refreshData("PRC");
                fillListBox(0);
            }
            else
                MessageBox.Show("Delete error.");

        }

        private void InsertData()
        {
            if (tbx_vendor.Text.Trim().Length == 0)
            {
                MessageBox.Show("Require vendor name.", "Vendor management", MessageBoxButton.OK, MessageBoxImage.Warning);
                tbx_vendor.Focus();
                return;
            }

            string _name = tbx_vendor.Text.Trim();
            // The trimmed name must not already exist in the vendor list; the description may be
            // empty.
            if (DataList.findListIndexByName("VEN", _name) == -1)
            {
                if (MessageBox.Show(string.Format("[{0}] Save vendor.\nWould you like to continue?", _name), "Add vendor", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    SaveSetting("VEN", _name, tbx_vnddesc.Text.Trim());
                }
            }
            else
            {
                MessageBox.Show("Existed vendor.", "Add vendor", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void SaveSetting(string _mode, string _name, string _desc)
        {
            MySqlCommand _cmd = new MySqlCommand
            {
                CommandText = "INSERT INTO TB_VENDOR (NAME, DESCRIPTION, CHG_ID, USE_YN) VALUES(@NAME, @DESCRIPTION, @CHG_ID, 'Y'); "
            };
            _cmd.Parameters.AddWithValue("NAME", _name);
            _cmd.Parameters.AddWithValue("DESCRIPTION", _desc);
            _cmd.Parameters.AddWithValue("CHG_ID", Appenv._user_id);
            // On success the list is reloaded and bound again, but the text boxes keep their
            // contents.
            if (DBConnection.ExecuteNonQueryTRAN(_cmd) == true)
            {
                DATA.refreshData(_mode);
                fillListBox(0);
            }
            else
                MessageBox.Show("Saving error.");
        }

        private void lv_common_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Acts only for lv_vendor, whose name after three characters is "vendor".
            if ((sender as ListView).Name.Substring(3) == "vendor")
            {
                _vndSelect = (sender as ListView).SelectedIndex;

                if (_vndSelect > -1)
                {
                    // Maps the list row to its position in DataList.vendorList before reading its
                    // fields.
                    int iLastSelected = DataList.findListIndex("VEN", (lv_vendor.Items[_vndSelect] as CommonItem).id);
                    tbx_vendor.Text = DataList.vendorList[iLastSelected].name;
                    tbx_vnddesc.Text = DataList.vendorList[iLastSelected].description;
                }
                else
                {
                    // With no selection, both text boxes are cleared.
                    tbx_vendor.Text = string.Empty;
                    tbx_vnddesc.Text = string.Empty;
                }
            }
        }

        private void fillListBox(int type)
        {
            if (type == 0)
            {
                // Clearing first makes the ListView rebind even if the same list object is
                // assigned again.
                lv_vendor.ItemsSource = null;
                lv_vendor.ItemsSource = DataList.vendorList;
            }
        }
    }
}
