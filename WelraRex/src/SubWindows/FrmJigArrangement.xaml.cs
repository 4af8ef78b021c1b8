/*
 * Lets the user choose which jigs stay visible. On load, each jig in DataList.jigList is copied
 * into holderList, and filterList holds further copies of the entries that match the search text,
 * which the checkbox list shows. Checkbox and select-all changes land on filterList items, and
 * updateData copies them back into holderList by id. Saving writes holderList to a config file and
 * into DataList.jigList, then refills the main window's jig combo box.
 */
using SolvoDor.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace WelraRex.SubWindows {
    /// <summary>
    /// frmJigArrangement.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class FrmJigArrangement : Window {
        /// <summary>
        /// Working copy of every jig; DataList.jigList changes only on save.
        /// </summary>
        List<HolderSmp> holderList = new List<HolderSmp>();
        /// <summary>
        /// Separate copies rather than shared objects, so edits reach holderList only through
        /// updateData.
        /// </summary>
        List<HolderSmp> filterList = new List<HolderSmp>();
        public FrmJigArrangement() {
            InitializeComponent();
            Owner = Appenv.main;
            DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            holderList.Clear();
            for(int i = 0; i < DataList.jigList.Count; i++) {
                HolderSmp h = new HolderSmp();
                h.id = DataList.jigList[i].id;
                h.name = DataList.jigList[i].name;
                h.visible = DataList.jigList[i].visible;
                holderList.Add(h);
            }
            refreshData(string.Empty);
        }

        private void Window_Closed(object sender,EventArgs e) {
            holderList.Clear();
            filterList.Clear();

            Appenv.main.frmJigArrangement = null;
        }

        /// <summary>
        /// Matching uses string IndexOf, so it is case-sensitive; for example, filter "ab" keeps
        /// "Tab" but not "AB". An empty filter keeps every holder.
        /// </summary>
        private void refreshData(string _filter) {
            bool b = true;
            filterList.Clear();
            for (int i = 0; i < holderList.Count; i++) {
                if(_filter.Length > 0) {
                    b = holderList[i].name.IndexOf(_filter) > -1;
                }else {
                    b = true;
                }
                if (b) {
                    HolderSmp h = new HolderSmp();
                    h.id = holderList[i].id;
                    h.name = holderList[i].name;
                    h.visible = holderList[i].visible;
                    filterList.Add(h);
                }
            }

            // A List raises no change events, so the source is cleared and reassigned to make the
            // list redraw.
            itm_holder.ItemsSource = null;
            itm_holder.ItemsSource = filterList;

        }

        private void SaveLabel() {
            try {
                // FileMode.Create overwrites the file; it ends up with one id per line for each
                // hidden holder only.
                using(FileStream stream = new FileStream(Appenv.HomeDir + @"\config\holder.txt", FileMode.Create, FileAccess.Write)) {
                    using (StreamWriter sw = new StreamWriter(stream)) {
                        for (int i = 0; i < holderList.Count; i++) {
                            if (!holderList[i].visible) {
                                sw.WriteLine(string.Format(@"{0}",holderList[i].id));
                            }

                            for (int j = 0; j < DataList.jigList.Count; j++) {
                                if (DataList.jigList[j].id == holderList[i].id) {
                                    DataList.jigList[j].visible = holderList[i].visible;
                                    break;
                                }
                            }
                        }
                    }
                }
            } catch {
            }
        }

        bool _all = false;
        private void btn_common_Click(object sender, RoutedEventArgs e) {
            // Strips a four-character prefix from the button name; for example, "btn_save" becomes
            // "save".
            string name = ((Button)sender).Name.Substring(4);
            switch (name) {
                case "all":
                    // The flag only flips and does not read the current boxes; the first click
                    // checks every filtered row, the next unchecks them.
                    _all = !_all;
                    for(int i = 0; i < filterList.Count; i++) {
                        filterList[i].visible = _all;
                    }

                    itm_holder.ItemsSource = null;
                    itm_holder.ItemsSource = filterList;
                    updateData();
                    break;
                case "save":
                    // The save runs first, so the combo box is refilled after jigList visibility
                    // is updated.
                    SaveLabel();
                    DATA.FillComboBox_Jig(Appenv.main.cbx_jig, false);
                    break;
                case "close":
                    Close();
                    break;
            }
        }
        private void tbx_search_TextChanged(object sender,TextChangedEventArgs e) {
            refreshData(tbx_search.Text.Trim());
        }

        private void CheckBox_Click(object sender,RoutedEventArgs e) {
            updateData();
        }

        private void updateData() {
            for (int i = 0; i < filterList.Count; i++) {
                for (int j = 0; j < holderList.Count; j++) {
                    // The first holder with the same id takes the value.
                    if (holderList[j].id == filterList[i].id) {
                        holderList[j].visible = filterList[i].visible;
                        break;
                    }
                }
            }
        }
    }
}
