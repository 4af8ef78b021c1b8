/*
 * Reacts to selection changes in the jig editor's combo boxes. Choosing a jig name finds the
 * matching entry in DataList.jigList, copies its fields and ports into the shared working jig,
 * then calls FillJigData to show it. If no entry matches, the text fields, port list and jig view
 * are cleared instead. The type combo sets the PAGET and PAGEL page values, and the connector and
 * ferrule combos write their selected id back into the working jig.
 */
namespace WelraRex.SubWindows
{
    using WelraRex.Controls;
    using SolvoDor;
    using SolvoDor.Data;
    using Microsoft.Win32;
    using OpenCvSharp;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;

    public partial class FrmJigManager : UserControl, INotifyPropertyChanged
    {
        private void cbx_name_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cbx_name.SelectedIndex > -1)
            {
                this._jigSelect = this.cbx_name.SelectedIndex;
                // The selected item's integer user value is looked up as a "JIG" id; -1 means no
                // jig in the list has that id.
                this._pre_idx = DataList.findListIndex("JIG", ((UserComboObject)this.cbx_name.SelectedItem).getUserValue1ByInt);
                if (this._pre_idx == -1)
                {
                    this.ClearAllText();
                    this.jig.portList.Clear();
                    this.jigView.DisplayJig(null, false, false);
                    this.UpdatePortList();
                    return;
                }
                JigItem jigItem = DataList.jigList[this._pre_idx];
                this.jig.id = jigItem.id;
                this.jig.name = jigItem.name;
                this.jig.jigtype_id = jigItem.jigtype_id;
                this.jig.connector_id = jigItem.connector_id;
                // Ferrule ids below 3 are kept as they are with _apc_dir 0. Higher ids are stored
                // as ferrule 2 and the excess becomes the direction, so ferrule id 4 gives
                // ferrule_id 2 and _apc_dir 2.
                if (jigItem.ferrule_id < 3)
                {
                    this.jig.ferrule_id = jigItem.ferrule_id;
                    this._apc_dir = 0;
                }
                else
                {
                    this.jig.ferrule_id = 2;
                    this._apc_dir = jigItem.ferrule_id - 2;
                }
                this.jig.port_cnt = jigItem.port_cnt;
                this.jig.pos = jigItem.pos;
                this.jig.pos_x1f = jigItem.pos_x1f;
                this.jig.pos_x2f = jigItem.pos_x2f;
                this.jig.pos_y1f = jigItem.pos_y1f;
                this.jig.dbl_spc = jigItem.dbl_spc;
                this.jig.out_diam = jigItem.out_diam;
                this.jig.out_cnt = jigItem.out_cnt;
                this.jig.out_aoff = jigItem.out_aoff;
                this.jig.out_alist = jigItem.out_alist;
                this.jig.in_diam = jigItem.in_diam;
                this.jig.in_cnt = jigItem.in_cnt;
                this.jig.in_aoff = jigItem.in_aoff;
                this.jig.in_alist = jigItem.in_alist;
                this.jig.margin = jigItem.margin;
                this.jig.description = jigItem.description;
                this.jig.editable = jigItem.editable;
                this.jig.chg_user = jigItem.chg_user;
                this.jig.chg_date = jigItem.chg_date;
                // Clearing first keeps ports from the previously selected jig from staying in the
                // list. Ports are copied only for jig types 1 and 2, so for any other type the
                // list stays empty.
                this.jig.portList.Clear();
                int mtag = this.jig.jigtype_id;
                if (mtag == 1 || mtag == 2)
                {
                    for (int i = 0; i < jigItem.portList.Count; i++)
                    {
                        // Each port is copied field by field into a new item, so the working jig
                        // does not share port objects with DataList.
                        JigPortItem jigPortItem = new JigPortItem();
                        jigPortItem.seq = jigItem.portList[i].seq;
                        jigPortItem.port = jigItem.portList[i].port;
                        jigPortItem.pos_x = jigItem.portList[i].pos_x;
                        jigPortItem.pos_y = jigItem.portList[i].pos_y;
                        jigPortItem.ref_val = jigItem.portList[i].ref_val;
                        this.jig.portList.Add(jigPortItem);
                    }
                }
                // This runs only after every field and port has been copied, so the controls show
                // the complete jig.
                this.FillJigData();
            }
        }

        private void cbx_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selectedIndex = this.cbx_type.SelectedIndex;
            this.PAGET = selectedIndex;
            // Indexes 0 and 1 give PAGEL 0, and 2 or higher give PAGEL 1. With no selection, PAGET
            // becomes -1 and PAGEL 0.
            if (selectedIndex >= 2)
            {
                this.PAGEL = 1;
                return;
            }
            this.PAGEL = 0;
        }

        private void cbx_common_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Dropping the first four characters turns "cbx_connector" into "connector". A combo
            // whose name gives neither "connector" nor "ferrule" changes nothing.
            string a = ((ComboBox)sender).Name.Substring(4);
            if (!(a == "connector"))
            {
                if (!(a == "ferrule"))
                {
                    return;
                }
                this.jig.ferrule_id = ((UserComboObject)this.cbx_ferrule.SelectedItem).getUserValue1ByInt;
                return;
            }
            else
            {
                // A connector choice is stored only while SMODE is non-empty, but a ferrule choice
                // is always stored.
                if (this.SMODE.Length > 0)
                {
                    this.jig.connector_id = ((UserComboObject)this.cbx_connector.SelectedItem).getUserValue1ByInt;
                    return;
                }
                return;
            }
        }
    }
}
