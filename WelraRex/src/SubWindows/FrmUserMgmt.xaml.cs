/*
 * A WPF window for managing user accounts: it lists users from DataList.userList, shows the
 * selected user's details in the edit fields, and lets the operator create, edit or soft-delete
 * rows in TB_USER. Assigning SMODE "NEW" or "EDT" puts the form into edit mode through
 * ButtonControl, and an empty SMODE returns it to browse mode. Saving checks the fields, builds an
 * INSERT or UPDATE and, on success, refreshes the cached data and the list. _userSelect holds the
 * list view's selected row and _pre_idx the matching DataList.userList index, which the edit,
 * delete and save paths read. Permissions are eight checkboxes backed by perlist and saved as the
 * permission combo index plus eight Y/N characters.
 */
using SolvoDor.Data;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace WelraRex.SubWindows
{
    /// <summary>
    /// FrmUserMgmt.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class FrmUserMgmt : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for PAGE, which the numbered radio buttons set.
        /// </summary>
        private int _page = 0;

        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged so that bindings update; the window is its own DataContext.
        /// </summary>
        public int PAGE
        {
            get { return _page; }
            set { _page = value; RaisePropertyChanged("PAGE"); }
        }

        /// <summary>
        /// Selected row index in lv_user, where -1 means no selection; edit and delete do nothing
        /// while it is -1.
        /// </summary>
        private int _userSelect = -1;
        /// <summary>
        /// Index into DataList.userList, found by looking up the selected row's id; edit, delete,
        /// save and fillTextBox read the user from here.
        /// </summary>
        private int _pre_idx = -1;
        /// <summary>
        /// Empty means browse mode, and "NEW" or "EDT" means edit mode;
        /// cbx_permission_SelectionChanged reads this field directly.
        /// </summary>
        private string _smode = string.Empty;

        public string SMODE
        {
            get { return _smode; }
            set { this._smode = value; ButtonControl(); }
        }

        /// <summary>
        /// Holds one checkbox item per menu; SetPermission and MakePermissionString index items 0
        /// to 7, so the list must hold eight items before either runs.
        /// </summary>
        private List<PERMISSION_ITEM> perlist = new();

        public class PERMISSION_ITEM
        {
            public bool check { get; set; }
            public string text { get; set; }
        }

        public FrmUserMgmt()
        {
            InitializeComponent();
            this.Owner = Appenv.main;

            // Reloads the user data before Window_Loaded binds DataList.userList to the list view.
            DATA.refreshData("USR");
            this.DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            fillListBox(0);

            DATA.FillComboBox_Permission(cbx_permission);
            // _smode is still empty here, so the combo's selection handler does nothing and no
            // permissions are changed.
            cbx_permission.SelectedIndex = 0;

            perlist.Clear();
            // Takes the headers of the first eight main-window menu items as the permission
            // labels, in the same order as the Y/N characters.
            for (int i = 0; i < 8; i++)
            {
                perlist.Add(new PERMISSION_ITEM() { check = false, text = Appenv.main.menuItems[i].Header.ToString() });
            }
            lbx_permission.ItemsSource = perlist;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Appenv.main.frmUserMgmt = null;
            perlist.Clear();
        }

        private void btn_common_Click(object sender, RoutedEventArgs e)
        {
            // Button names carry a four-character prefix that is dropped, e.g. "btn_edit" becomes
            // "edit".
            string mode = ((Button)sender).Name.Substring(4);

            switch (mode)
            {
                case "new":
                    SMODE = "NEW";
                    break;
                case "edit":
                    if (_userSelect > -1)
                    {
                        // A user may edit only accounts whose grade number is equal to or greater
                        // than their own.
                        if (DataList.userList[_pre_idx].grade >= Appenv._user_grade)
                        {
                            SMODE = "EDT";
                        }
                        else
                        {
                            MessageBox.Show("No permission, please login administrator.", "No permission", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    break;
                case "delete":
                    if (_userSelect > -1)
                    {
                        // Delete checks run in order: ids 1 and 2 are protected, then the grade
                        // rule applies, then users cannot delete their own account.
                        if (DataList.userList[_pre_idx].id > 2)
                        {
                            if (DataList.userList[_pre_idx].grade >= Appenv._user_grade)
                            {
                                if (DataList.userList[_pre_idx].id != Appenv._user_id)
                                {
                                    DeleteData();
                                }
                                else
                                {
                                    MessageBox.Show("No permission, cannot delete yourself.", "No permission", MessageBoxButton.OK, MessageBoxImage.Warning);
                                }
                            }
                            else
                            {
                                MessageBox.Show("No permission, please login administrator.", "No permission", MessageBoxButton.OK, MessageBoxImage.Warning);
                            }
                        }
                        else
                        {
                            MessageBox.Show("Cannot delete administrator.", "Administrator", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    break;
                case "save":
                    InsertData();
                    break;
                case "cancel":
                    SMODE = string.Empty;
                    // Reloads the selected user's values into the fields; with no user selected
                    // yet, _pre_idx is -1 and the fields are left as they are.
                    fillTextBox(false);
                    break;
                case "exit":
                    this.Close();
                    break;
            }
        }

        private void rbtn_data_Click(object sender, RoutedEventArgs e)
        {
            // Radio button names end in a one-based number after a five-character prefix, e.g.
            // "rbtn_2" gives PAGE 1; a non-numeric suffix makes int.Parse throw.
            PAGE = int.Parse((sender as RadioButton).Name.Substring(5)) - 1;
        }

        private void ButtonControl()
        {
            bool isMode = false;

            if (SMODE.Length == 0)
            {
                isMode = false;
            }
            else
            {
                switch (SMODE)
                {
                    // The NEW case clears every field, and setting the combo to index 0 fires its
                    // handler, which may raise the grade and preset the checkboxes.
                    case "NEW":
                        tbx_uid.IsEnabled = true;
                        tbx_uid.Text = string.Empty;
                        tbx_pw.Password = string.Empty;
                        tbx_cpw.Password = string.Empty;
                        tbx_name.Text = string.Empty;
                        tbx_company.Text = string.Empty;
                        cbx_permission.SelectedIndex = 0;
                        tbx_uid.Focus();
                        break;
                    case "EDT":
                        // The user ID cannot change while editing, because the UPDATE is keyed by
                        // ID and never writes UID.
                        tbx_uid.IsEnabled = false;
                        break;
                }
                isMode = true;
            }

            // Edit mode locks the list and the new, edit and delete buttons, and enables save,
            // cancel and the info grid.
            btn_new.IsEnabled = !isMode;
            btn_edit.IsEnabled = !isMode;
            btn_delete.IsEnabled = !isMode;
            btn_save.IsEnabled = isMode;
            btn_cancel.IsEnabled = isMode;
            lv_user.IsEnabled = !isMode;
            grd_info.IsEnabled = isMode;

            if (isMode)
            {
                // Grade 3 users cannot change menu permissions; in browse mode the list box keeps
                // whatever state it last had.
                lbx_permission.IsEnabled = (Appenv._user_grade == 3) ? false : true;
            }
        }

        private void DeleteData()
        {
            if (_userSelect > -1)
            {
                // The id is read from the list view row and looked up again in the cached list; a
                // miss shows "No user".
                int id = (lv_user.Items[_userSelect] as UserItem).id;

                int idx = DataList.findListIndex("USR", id);
                if (idx > -1)
                {
                    if (MessageBox.Show(string.Format("[{0}] Delete user.\nWould you like to continue?", DataList.userList[idx].uid), "User delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        DeleteSetting("USR", id);
                    }
                }
                else
                {
                    MessageBox.Show("No user.", "No user", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        private void DeleteSetting(string _mode, int _id)
        {
            // A soft delete: the row is kept and marked USE_YN = 'N', and rows already marked 'N'
            // are not matched.
            MySqlCommand _cmd = new MySqlCommand
            {
                CommandText = "UPDATE TB_USER SET USE_YN = 'N' WHERE USE_YN = 'Y' AND ID = @ID;"
            };
            _cmd.Parameters.AddWithValue("ID", _id);

            if (DBConnection.ExecuteNonQueryTRAN(_cmd) == true)
            {
                // On success the cache is reloaded and the list rebound.
                DATA.refreshData(_mode);
                fillListBox(0);
            }
            else
                MessageBox.Show("Delete error.");
        }

        private void InsertData()
        {
            if (tbx_uid.Text.Trim().Length == 0)
            {
                MessageBox.Show("User ID required.", "User management", MessageBoxButton.OK, MessageBoxImage.Warning);
                tbx_uid.Focus();
                return;
            }

            // An empty password and confirmation pass this check; in EDT mode a blank password
            // keeps the stored one (see SaveSetting).
            if (tbx_pw.Password.Trim().Equals(tbx_cpw.Password.Trim()) == false)
            {
                MessageBox.Show("Check password.", "User management", MessageBoxButton.OK, MessageBoxImage.Warning);
                tbx_pw.Focus();
                return;
            }

            string uid = tbx_uid.Text.Trim();

            switch (SMODE)
            {
                case "NEW":
                    // Checks the cached list for a duplicate user ID before asking to save.
                    if (DataList.findListIndexByName("USR", uid) == -1)
                    {
                        if (MessageBox.Show(string.Format("[{0}] Save user.\nWould you like to continue?", uid), "Add user", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            SaveSetting("USR", uid, tbx_pw.Password, tbx_name.Text.Trim(), tbx_company.Text.Trim());
                        }
                    }
                    else
                    {
                        MessageBox.Show("Existed user.", "Add user", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    break;
                case "EDT":
                    // In EDT mode the uid comes from the disabled box and appears only in the
                    // prompt; the update targets the selected user's ID.
                    if (MessageBox.Show(string.Format("[{0}] Edit user.\nWould you like to continue?", uid), "Edit user", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        SaveSetting("USR", uid, tbx_pw.Password, tbx_name.Text.Trim(), tbx_company.Text.Trim());
                    }
                    break;
            }
        }

        private void SaveSetting(string _mode, string _uid, string _pw, string _name, string _company)
        {
            MySqlCommand _cmd = new MySqlCommand();
            switch (SMODE)
            {
                case "NEW":
                    // New rows start active (USE_YN 'Y') with no DEVICE_ID.
                    _cmd.CommandText = "INSERT INTO TB_USER (UID, NAME, PW, COMPANY, DEVICE_ID, DESCRIPTION, CHG_ID, USE_YN) VALUES(@UID, @NAME, @PW, @COMPANY, NULL, @DESCRIPTION, @CHG_ID, 'Y'); ";
                    _cmd.Parameters.AddWithValue("UID", _uid);
                    break;
                case "EDT":
                    _cmd.CommandText = "UPDATE TB_USER SET NAME = @NAME, PW = @PW, COMPANY = @COMPANY, DESCRIPTION = @DESCRIPTION, CHG_ID = @CHG_ID WHERE USE_YN = 'Y' AND ID = @ID; ";
                    _cmd.Parameters.AddWithValue("ID", DataList.userList[_pre_idx].id);
                    break;
            }
            _cmd.Parameters.AddWithValue("NAME", _name);
            // When editing with a blank password, the stored value from the cache is written back
            // unchanged; otherwise the trimmed input is hashed with Common.HashPassword.
            _cmd.Parameters.AddWithValue("PW", (SMODE == "EDT" && _pw.Trim().Length == 0) ? DataList.userList[_pre_idx].pw : Common.HashPassword(_pw.Trim()));
            _cmd.Parameters.AddWithValue("COMPANY", _company);
            // DESCRIPTION stores the grade and menu flags from MakePermissionString, e.g.
            // "2:YYNNYNNN".
            _cmd.Parameters.AddWithValue("DESCRIPTION", MakePermissionString());
            _cmd.Parameters.AddWithValue("CHG_ID", Appenv._user_id);
            if (DBConnection.ExecuteNonQueryTRAN(_cmd) == true)
            {
                DATA.refreshData(_mode);
                fillListBox(0);
                // Edit mode is left only on success, so after a failed save the form stays
                // editable for another attempt.
                SMODE = string.Empty;
            }
            else
                MessageBox.Show("Save error.");
        }

        private void lv_common_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The name prefix is three characters, so "lv_user" gives "user".
            if ((sender as ListView).Name.Substring(3) == "user")
            {
                _userSelect = (sender as ListView).SelectedIndex;

                if (_userSelect > -1)
                {
                    _pre_idx = DataList.findListIndex("USR", (lv_user.Items[_userSelect] as UserItem).id); // original index backup
                    fillTextBox(false);
                }
                else
                {
                    // Clearing the selection empties all fields and unchecks every permission.
                    fillTextBox(true);
                }
            }
        }

        private void cbx_permission_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only reacts in edit mode, so fillTextBox setting the index while browsing does not
            // overwrite the loaded checkboxes.
            if (_smode.Length > 0)
            {
                // Index 1 is never kept; setting the index fires this handler again. Traced for a
                // grade 1 user choosing 0: it is raised to 2, then 2 < 3 checks all eight menus.
                if (cbx_permission.SelectedIndex == 1)
                {
                    cbx_permission.SelectedIndex = 2;
                    return;
                }
                if (Appenv._user_grade > cbx_permission.SelectedIndex)
                {
                    // Users cannot assign a grade below their own. A grade 3 user choosing 0 gets
                    // 3, and the next pass clears every checkbox.
                    cbx_permission.SelectedIndex = (Appenv._user_grade == 1) ? 2 : Appenv._user_grade;
                    return;
                }
                if (cbx_permission.SelectedIndex < 3)
                {
                    SetPermission("YYYYYYYY");
                }
                else
                {
                    SetPermission(string.Empty);
                }
            }
        }

        private void fillTextBox(bool _clear)
        {
            // With _clear false and no user selected, neither branch runs and the fields stay
            // unchanged.
            if (_pre_idx > -1 && !_clear)
            {
                tbx_uid.Text = DataList.userList[_pre_idx].uid;
                tbx_pw.Password = string.Empty; // the stored password is not shown; left empty, an edit keeps it
                tbx_cpw.Password = string.Empty;
                tbx_name.Text = DataList.userList[_pre_idx].name;
                tbx_company.Text = DataList.userList[_pre_idx].company;
                cbx_permission.SelectedIndex = DataList.userList[_pre_idx].grade;
                // Ids 1 and 2 always show all eight menus checked, whatever permission string is
                // stored.
                if (DataList.userList[_pre_idx].id > 2)
                {
                    SetPermission(DataList.userList[_pre_idx].permission);
                }
                else
                {
                    SetPermission("YYYYYYYY");
                }
            }

            if (_clear == true)
            {
                tbx_uid.Text = string.Empty;
                tbx_pw.Password = string.Empty;
                tbx_cpw.Password = string.Empty;
                tbx_name.Text = string.Empty;
                tbx_company.Text = string.Empty;
                cbx_permission.SelectedIndex = 0;
                SetPermission(string.Empty);
            }
        }

        private void SetPermission(string menu)
        {
            // Only a string of exactly eight characters is applied, and any other length unchecks
            // everything; "Y" checks a box and any other character unchecks it, e.g. "YNNNNNNY"
            // checks the first and last.
            if (menu.Length == 8)
            {
                for (int i = 0; i < 8; i++)
                {
                    perlist[i].check = menu.Substring(i, 1).Equals("Y") ? true : false;
                }
            }
            else
            {
                for (int i = 0; i < 8; i++)
                {
                    perlist[i].check = false;
                }
            }
            // PERMISSION_ITEM raises no change notifications, so the source is reset to make the
            // list box re-read the check values.
            lbx_permission.ItemsSource = null;
            lbx_permission.ItemsSource = perlist;
        }

        private string MakePermissionString()
        {
            StringBuilder sb = new();
            for (int i = 0; i < 8; i++)
            {
                sb.Append(perlist[i].check ? "Y" : "N");
            }
            // Prefixes the combo index, e.g. index 3 with only the first two menus checked gives
            // "3:YYNNNNNN".
            return $"{cbx_permission.SelectedIndex}:{sb.ToString()}";
        }

        private void fillListBox(int type)
        {
            if (type == 0)
            {
                // Rebinding forces the list view to show the refreshed DataList.userList; only
                // type 0 is handled.
                lv_user.ItemsSource = null;
                lv_user.ItemsSource = DataList.userList;
            }
        }
    }
}
