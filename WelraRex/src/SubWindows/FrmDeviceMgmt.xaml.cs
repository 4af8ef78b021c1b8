/*
 * Lets a user list, add and remove devices, with the database work done by the stored procedures
 * insert_device and delete_device. The constructor reloads device data through DATA, and
 * Window_Loaded binds DataList.deviceList to the list view. Selecting a row fills the name and
 * description boxes and records the row index for deletion. A successful insert or delete reloads
 * the device list and rebinds the view; a delete also reloads the "PRC" data and clears the
 * application's current device if that device was the one removed.
 */
using MySqlConnector;
using System;
using System.ComponentModel;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using WelraRex;
using SolvoDor.Data;

namespace WelraRex.SubWindows
{
    /// <summary>
    /// FrmDeviceMgmt.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class FrmDeviceMgmt : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void RaisePropertyChanged(string propertyName)
        { if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }

        private int _page;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, so bindings against this window,
        /// which is its own DataContext, follow page changes.
        /// </summary>
        public int PAGE { get { return _page; } set { _page = value; RaisePropertyChanged("PAGE"); } }

        /// <summary>
        /// Index of the selected row in lv_device, or -1 when nothing is selected; DeleteData does
        /// nothing while it is -1.
        /// </summary>
        private int _devSelect = -1;
 
        public FrmDeviceMgmt()
        {
            InitializeComponent();
            this.Owner = Appenv.main;

            // Reloads device data before DataContext is set and before Window_Loaded binds the
            // list view.
            DATA.refreshData("DEV");
            this.DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            fillListBox(0);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Clears the main window's reference to this window once it has closed.
            Appenv.main.frmDeviceMgmt = null;
        }

        private void btn_common_Click(object sender, RoutedEventArgs e)
        {
            // Dispatches on the button name after its first four characters: "delete", "save" or
            // "exit". Any other suffix does nothing.
            string btnName = (sender as Button).Name.Substring(4);

            switch (btnName)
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
            // Parses the radio button's name from its sixth character on and subtracts one, so a
            // suffix of "1" sets PAGE to 0.
            PAGE = Int32.Parse((sender as RadioButton).Name.Substring(5)) - 1;
        }

        #region control
        #region delete

        private void DeleteData()
        {
            if (_devSelect > -1)
            {
                // The row's CommonItem id is looked up in DataList. If findListIndex returns -1,
                // the "No device" message is shown instead of the confirmation.
                int _id = (lv_device.Items[_devSelect] as CommonItem).id;
                int _devIdx = DataList.findListIndex("DEV", _id);
                if (_devIdx > -1)
                {
                    if (MessageBox.Show(string.Format("[{0}] Delete device.\nWill be deleted all product under this device.\nWould you like to continue?", DataList.deviceList[_devIdx].name), "Device delete", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                    {
                        DeleteSetting("DEV", _id);
                    }
                }
                else
                {
                    MessageBox.Show("No device.", "No device", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }
        private void DeleteSetting(string _mode, int _id)
        {
            // The stored procedure is expected to return a single value, which is read through
            // ExecuteQueryR1.
            MySqlCommand cmd = new MySqlCommand() { CommandText = "CALL delete_device(@ID);" };
            cmd.Parameters.AddWithValue("ID", _id);
            // Success means the returned text parses as an integer greater than zero. Text that
            // does not parse as an integer makes Int32.Parse throw instead of showing the error
            // box.
            if (Int32.Parse(DBConnection.ExecuteQueryR1(cmd)) > 0)
            {
                DATA.refreshData(_mode);
                // The "PRC" data is reloaded as well because the confirmation warns that products
                // under the device are deleted with it.
                DATA.refreshData("PRC");
                // If the deleted device is the application's current one, Appenv._device_id is
                // reset to 0 and the device name to empty.
                if (Appenv._device_id == _id)
                {
                    Appenv._device_id = 0;
                    Appenv._device_name = string.Empty;
                }
                fillListBox(0);
            }
            else
            {
                MessageBox.Show("Delete error.");
            }
        }

        #endregion

        #region insert

        private void InsertData()
        {
            // A name that is empty after trimming is rejected, and focus returns to the name box.
            if (tbx_device.Text.Trim().Length == 0)
            {
                MessageBox.Show("Require device name.", "Device management", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                tbx_device.Focus();
                return;
            }
            string _name = tbx_device.Text.Trim();
            // findListIndexByName returning -1 means no device has this name yet; any other value
            // is treated as an existing device.
            if (DataList.findListIndexByName("DEV", _name) == -1)
            {
                if (MessageBox.Show(string.Format("[{0}] Save device.\nWould you like to continue?", _name), "Add device", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                {
                    SaveSetting("DEV", _name, tbx_devdesc.Text.Trim());
                }
            }
            else
            {
                MessageBox.Show("Existed device.", "Add device", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void SaveSetting(string _mode, string _name, string _desc)
        {
            // The stored procedure receives the trimmed name and description along with
            // Appenv._user_id as CHG_ID.
            MySqlCommand cmd = new MySqlCommand() { CommandText = "CALL insert_device(@NAME, @DESCRIPTION, @CHG_ID); " };
            cmd.Parameters.AddWithValue("NAME", _name);
            cmd.Parameters.AddWithValue("DESCRIPTION", _desc);
            cmd.Parameters.AddWithValue("CHG_ID", Appenv._user_id);

            // As with deletion, only an integer result greater than zero counts as saved and
            // triggers the reload and rebind.
            if (Int32.Parse(DBConnection.ExecuteQueryR1(cmd)) > 0)
            {
                DATA.refreshData(_mode);
                fillListBox(0);
            }
            else
            {
                MessageBox.Show("Save error.");
            }
        }

        #endregion

        #endregion

        private void lv_common_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Strips the "lv_" style prefix (the first three characters) from the list view's
            // name; only "device" is handled. A selected row fills both text boxes from
            // deviceList, and -1 clears them.
            string _type = (sender as ListView).Name.Substring(3);

            if (_type == "device") // DEVICE
            {
                _devSelect = (sender as ListView).SelectedIndex;
                if (_devSelect > -1)
                {
                    int _idx = DataList.findListIndex("DEV", (lv_device.Items[_devSelect] as CommonItem).id);
                    tbx_device.Text = DataList.deviceList[_idx].name;
                    tbx_devdesc.Text = DataList.deviceList[_idx].description;
                }
                else
                {
                    tbx_device.Text = string.Empty;
                    tbx_devdesc.Text = string.Empty;
                }
            }
        }

        private void fillListBox(int type)
        {
            switch (type)
            {
                case 0:
                    // Clearing ItemsSource first forces a rebind even if refreshData leaves the
                    // same deviceList instance in place.
                    lv_device.ItemsSource = null;
                    lv_device.ItemsSource = DataList.deviceList;
                    break;
            }
        }
    }
}
