/*
 * Lets a user list, add and remove three kinds of lookup entries (jig types, connector types and
 * ferrule types), each kept in its own database table and in a matching list in DataList. The
 * constructor asks DATA to reload all three lists, and Window_Loaded binds each list to its list
 * view. Selecting a row copies its name and description into the text boxes and records the row
 * index. The Save and Delete buttons act only on the category whose page tran_data currently
 * shows. After each successful insert or delete, that category is reloaded and its list view
 * rebound, so the view matches the table.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MySqlConnector;
using SolvoDor.Data;
using System.ComponentModel;
using WelraRex;

namespace WelraRex.SubWindows
{
    /// <summary>
    /// FrmDataMgmt.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class FrmDataMgmt : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised for PAGE so that bindings against this window, which is its own DataContext, pick
        /// up page changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void RaisePropertyChanged(string propertyName)
        { if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }

        private int _page;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public int PAGE { get { return _page; } set { _page = value; RaisePropertyChanged("PAGE"); } }

        /// <summary> 
        /// 0 jig
        /// 1 conn
        /// 2 ferrule
        /// </summary>
        private int _jigSelect = -1;
        /// <summary>
        /// This field and its two neighbours hold the last selected row index in their list views,
        /// with -1 meaning no row. DeleteData does nothing for a category whose value is -1.
        /// </summary>
        private int _connSelect = -1;
        private int _ferruleSelect = -1;

        /// <summary>
        /// Sets this window's owner to the main window, then reloads the jig, connector and ferrule
        /// data before setting DataContext, so bindings start against the reloaded data.
        /// </summary>
        public FrmDataMgmt()
        {
            InitializeComponent();
            this.Owner = Appenv.main;

            DATA.refreshData("JTY");
            DATA.refreshData("CON");
            DATA.refreshData("FER");

            this.DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The list views are bound here rather than in the constructor, after the three
            // refreshData calls have run; 0, 1 and 2 select jig, connector and ferrule.
            fillListBox(0);
            fillListBox(1);
            fillListBox(2);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Clears the main window's reference to this window once it has closed.
            Appenv.main.frmDataMgmt = null;
        }

        private void btn_common_Click(object sender, RoutedEventArgs e)

        {
            // Drops the first four characters of the clicked button's name and dispatches on the
            // rest; a button whose name ends in "save" after that prefix runs InsertData. Any
            // other suffix does nothing.
            string btnName = (sender as Button).Name.Substring(4);
            
            switch (btnName)
            {
                case "delete": DeleteData(); break;
                case "save": InsertData(); break;
                case "exit": this.Close(); break;
            }
        }

        private void rbtn_data_Click(object sender, RoutedEventArgs e)
        {
            // Takes the radio button's name from its sixth character on, parses it as an integer
            // and subtracts one; a suffix of "2" sets PAGE to 1. A suffix that is not an integer
            // makes Int32.Parse throw.
            PAGE = Int32.Parse((sender as RadioButton).Name.Substring(5)) - 1;
        }

        #region control
        #region delete

        /// <summary>
        /// Deletes the selected entry of the category on the current tran_data page. It maps the
        /// list row to an id and the id back to a DataList index, then refuses entries not marked
        /// editable and asks for confirmation before calling DeleteSetting.
        /// </summary>
        private void DeleteData()
        {
            int _id = 0;
            int _idx = -1;
            // Page 0 is jig types, 1 connector types and 2 ferrule types; any other index leaves
            // the method with nothing done.
            switch (tran_data.SelectedIndex)
            {
                case 0:
                    if (_jigSelect > -1)
                    {
                        // The id comes from the CommonItem at the stored row index, and
                        // findListIndex returns -1 when no list entry has that id, which leads to
                        // the "no corresponding" message.
                        _id = (lv_jigtype.Items[_jigSelect] as CommonItem).id;
                        _idx = DataList.findListIndex("JTY", _id);
                        if (_idx > -1)
                        {
                            // Entries with editable false are reported as read-only and never
                            // reach the database.
                            if (DataList.jigtypeList[_idx].editable)
                            {
                                if (MessageBox.Show(string.Format("[{0}] Deleting jig type.\nAll product families using the previous jig type will be deleted.\nWould you like to continue?", DataList.jigtypeList[_idx].name), "JIG type delete", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                                {
                                    DeleteSetting("JTY", _id);
                                }
                            }
                            else
                            {
                                MessageBox.Show("Cannot delete this item. (Readonly)", "JIG TYPE", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                        }
                        else
                        {
                            MessageBox.Show("There is no corresponding jig type.", "No jig type", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                    }
                    break;

                case 1:
                    if (_connSelect > -1)
                    {
                        _id = (lv_conntype.Items[_connSelect] as CommonItem).id;
                        _idx = DataList.findListIndex("CON", _id);
                        if (_idx > -1)
                        {
                            if (DataList.connectorList[_idx].editable)
                            {
                                if (MessageBox.Show(string.Format("[{0}] Deleting connector type.\nAll product families using the previous connector type will be deleted.\nWould you like to continue?", DataList.connectorList[_idx].name), "Connector type delete", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                                {
                                    DeleteSetting("CON", _id);
                                }
                            }
                            else
                            {
                                MessageBox.Show("Cannot delete this item. (Readonly)", "CONNECTOR TYPE", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                        }
                        else
                        {
                            MessageBox.Show("There is no corresponding connector type.", "No connector type", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                    }
                    break;

                case 2:
                    if (_ferruleSelect > -1)
                    {
                        _id = (lv_ferrule.Items[_ferruleSelect] as CommonItem).id;
                        _idx = DataList.findListIndex("FER", _id);
                        if (_idx > -1)
                        {
                            if (DataList.ferruleList[_idx].editable)
                            {
                                if (MessageBox.Show(string.Format("[{0}] Deleting ferrule type.\nAll product families using the previous ferrule type will be deleted.\nWould you like to continue?", DataList.ferruleList[_idx].name), "Ferrule type delete", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                                {
                                    DeleteSetting("FER", _id);
                                }
                            }
                            else
                            {
                                MessageBox.Show("Cannot delete this item. (Readonly)", "FERRULE TYPE", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                        }
                        else
                        {
                            MessageBox.Show("There is no corresponding ferrule type.", "No ferrule type", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Maps the mode code to its table ("JTY" to TB_JIGTYPE, "CON" to TB_CONNECTOR, "FER" to
        /// TB_FERRULE), marks the row as unused, then on success reloads that category and rebinds
        /// its list view.
        /// </summary>
        private void DeleteSetting(string _mode, int _id)
        {
            string _type = string.Empty;

            switch (_mode)
            {
                case "JTY":
                    _type = "TB_JIGTYPE";
                    break;
                case "CON":
                    _type = "TB_CONNECTOR";
                    break;
                case "FER":
                    _type = "TB_FERRULE";
                    break;
            }

            // Deletion is a soft delete. The row stays in the table with USE_YN changed from 'Y'
            // to 'N', and a row already at 'N' is not matched. The table name is built into the
            // SQL text, while the id goes in as a parameter.
            MySqlCommand cmd = new MySqlCommand() { CommandText = string.Format("UPDATE {0} SET USE_YN = 'N' WHERE USE_YN = 'Y' AND ID = @ID;", _type) };
            cmd.Parameters.AddWithValue("ID", _id);

            // The reload and rebind run only when ExecuteNonQueryTRAN reports success; otherwise
            // the lists keep their current contents and a message is shown.
            if (DBConnection.ExecuteNonQueryTRAN(cmd))
            {
                DATA.refreshData(_mode);
                switch (_mode)
                {
                    case "JTY":
                        fillListBox(0);
                        break;
                    case "CON":
                        fillListBox(1);
                        break;
                    case "FER":
                        fillListBox(2);
                        break;
                }
            }
            else
            {
                MessageBox.Show("Error occurred in deleting.");
            }
        }

        #endregion

        #region insert

        /// <summary>
        /// Adds a new entry to the category on the current tran_data page, using the trimmed name
        /// and description text boxes. The save goes ahead only if findListIndexByName finds no
        /// entry with that name and the user confirms.
        /// </summary>
        private void InsertData()
        {
            string _name = string.Empty;
            switch (tran_data.SelectedIndex)
            {
                case 0:
                    _name = tbx_jigtype.Text.Trim();
                    // findListIndexByName returns -1 when the name is not yet in the list; any
                    // other value means a duplicate, and the insert is refused.
                    if (DataList.findListIndexByName("JTY", _name) == -1)
                    {
                        if (MessageBox.Show(string.Format("[{0}] Saving jig type.\nWould you like to continue?", _name), "Add jig type", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                        {
                            SaveSetting("JTY", _name, tbx_jigdesc.Text.Trim());
                        }
                    }
                    else
                    {
                        MessageBox.Show("There is a jig type already stored.", "Add jig type", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    break;

                case 1:
                    _name = tbx_conntype.Text.Trim();
                    if (DataList.findListIndexByName("CON", _name) == -1)
                    {
                        if (MessageBox.Show(string.Format("[{0}] Saving connector type.\nWould you like to continue?", _name), "Add connector type", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                        {
                            SaveSetting("CON", _name, tbx_conndesc.Text.Trim());
                        }
                    }
                    else
                    {
                        MessageBox.Show("There is a connector type already stored.", "Add connector type", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    break;

                case 2:
                    _name = tbx_ferrule.Text.Trim();
                    if (DataList.findListIndexByName("FER", _name) == -1)
                    {
                        if (MessageBox.Show(string.Format("[{0}] Saving ferrule type.\nWould you like to continue?", _name), "Add ferrule type", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                        {
                            SaveSetting("FER", _name, tbx_ferruledesc.Text.Trim());
                        }
                    }
                    else
                    {
                        MessageBox.Show("There is a ferrule type already stored.", "Add ferrule type", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    break;
            }
        }

        /// <summary>
        /// Uses the same mode-to-table mapping as DeleteSetting and inserts one row. On success it
        /// reloads and rebinds that category in the same way.
        /// </summary>
        private void SaveSetting(string _mode, string _name, string _desc)
        {
            string _type = string.Empty;

            switch (_mode)
            {
                case "JTY":
                    _type = "TB_JIGTYPE";
                    break;
                case "CON":
                    _type = "TB_CONNECTOR";
                    break;
                case "FER":
                    _type = "TB_FERRULE";
                    break;
            }

            // New rows are always created with EDITABLE 'Y', so DeleteData will accept them, and
            // with USE_YN 'Y'. CHG_ID records Appenv._user_id.
            MySqlCommand cmd = new MySqlCommand() { CommandText = string.Format("INSERT INTO {0} (NAME, DESCRIPTION, EDITABLE, CHG_ID, USE_YN) VALUES(@NAME, @DESCRIPTION, 'Y', @CHG_ID, 'Y');", _type) };
            cmd.Parameters.AddWithValue("NAME", _name);
            cmd.Parameters.AddWithValue("DESCRIPTION", _desc);
            cmd.Parameters.AddWithValue("CHG_ID", Appenv._user_id);

            if (DBConnection.ExecuteNonQueryTRAN(cmd))
            {
                DATA.refreshData(_mode);
                switch (_mode)
                {
                    case "JTY":
                        fillListBox(0);
                        break;
                    case "CON":
                        fillListBox(1);
                        break;
                    case "FER":
                        fillListBox(2);
                        break;
                }
            }
            else
            {
                MessageBox.Show("Error occured in saving.");
            }
        }

        #endregion
        #endregion

        #region event
        private void lv_common_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Strips the first three characters of the list view's name; the remainder, for
            // example "jigtype" from lv_jigtype, selects which category's text boxes to update.
            string _type = (sender as ListView).Name.Substring(3);

            switch (_type)
            {
                case "jigtype": // JIG
                    // Stores the selected row for DeleteData. The row is then resolved through its
                    // CommonItem id into a jigtypeList index to fill the name and description
                    // boxes, and a value of -1 clears both boxes.
                    _jigSelect = (sender as ListView).SelectedIndex;
                    if (_jigSelect > -1)
                    {
                        int _idx = DataList.findListIndex("JTY", (lv_jigtype.Items[_jigSelect] as CommonItem).id);
                        tbx_jigtype.Text = DataList.jigtypeList[_idx].name;
                        tbx_jigdesc.Text = DataList.jigtypeList[_idx].description;
                    }
                    else
                    {
                        tbx_jigtype.Text = string.Empty;
                        tbx_jigdesc.Text = string.Empty;
                    }
                    break;

                case "conntype": // CONN
                    _connSelect = (sender as ListView).SelectedIndex;
                    if (_connSelect > -1)
                    {
                        int _idx = DataList.findListIndex("CON", (lv_conntype.Items[_connSelect] as CommonItem).id);
                        tbx_conntype.Text = DataList.connectorList[_idx].name;
                        tbx_conndesc.Text = DataList.connectorList[_idx].description;
                    }
                    else
                    {
                        tbx_conntype.Text = string.Empty;
                        tbx_conndesc.Text = string.Empty;
                    }
                    break;

                case "ferrule": // FERRULE
                    _ferruleSelect = (sender as ListView).SelectedIndex;
                    if (_ferruleSelect > -1)
                    {
                        int _idx = DataList.findListIndex("FER", (lv_ferrule.Items[_ferruleSelect] as CommonItem).id);
                        tbx_ferrule.Text = DataList.ferruleList[_idx].name;
                        tbx_ferruledesc.Text = DataList.ferruleList[_idx].description;
                    }
                    else
                    {
                        tbx_ferrule.Text = string.Empty;
                        tbx_ferruledesc.Text = string.Empty;
                    }
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Rebinds one list view to its DataList list: 0 for jig types, 1 for connectors, 2 for
        /// ferrules. Other values do nothing.
        /// </summary>
        private void fillListBox(int type)
        {
            switch (type)
            {
                case 0:
                    // Clearing ItemsSource first makes the list view rebind even when refreshData
                    // leaves the same list instance in place.
                    lv_jigtype.ItemsSource = null;
                    lv_jigtype.ItemsSource = DataList.jigtypeList;
                    break;
                case 1:
                    lv_conntype.ItemsSource = null;
                    lv_conntype.ItemsSource = DataList.connectorList;
                    break;
                case 2:
                    lv_ferrule.ItemsSource = null;
                    lv_ferrule.ItemsSource = DataList.ferruleList;
                    break;
            }
        }
    }
}
