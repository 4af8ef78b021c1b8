/*
 * Runs every button of the holder editor through one click handler, which picks a case from the
 * button's name. The port cases change jig.portList, set jig.port_cnt to the new list length and
 * redraw the holder through jigView.DisplayJig. Each apply_N case checks its parameter panel,
 * copies that panel's fields into jig and, for most types, empties the port list before redrawing.
 * The new, edit and cancel cases set SMODE to "NEW", "EDT" or empty. The save case reads SMODE to
 * decide between inserting a record, updating it, or deleting and re-inserting it. Edit must run
 * before save in an edit session, because it records _pre_port_cnt, the port count that save
 * compares against.
 */
using SolvoDor;
using SolvoDor.Data;
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
namespace WelraRex.SubWindows
{
    public partial class FrmJigManager : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Click handler shared by all the editor's buttons. It reads and writes the fields jig,
        /// SMODE, _port_idx, _pre_idx, _jigSelect and _pre_port_cnt, and only ever updates the
        /// holder held in jig until the save, delete or import branches touch stored data.
        /// </summary>
        private void btn_common_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Port count taken before this click changes anything. The add cases number new ports
            // from it, pdel uses it for its empty check and save uses it for its guard, all
            // instead of the live list length.
            int port_cnt = jig.portList.Count;
            int count;
            MessageBoxResult result;
            // Filled by Double.TryParse in the save branch and used there only after a successful
            // parse.
            double result_val;

            // The first four characters of the button name are dropped, and the rest selects a
            // case. A name of fewer than four characters makes Substring throw, and a name that
            // matches no case does nothing.
            string btn_name = (sender as Button).Name.Substring(4);
            switch (btn_name)
            {
                // Adds ports at the column, row and X-reference chosen in the three combo boxes.
                // Each choice is stored as its selected index in text form, so a column index of 3
                // becomes "3".
                case "padd":
                    // add port
                    if (jig.jigtype_id == 1)
                    {
                        // Type 1 adds one port, with seq and port both one past the snapshot: with
                        // 3 ports already present, the new one gets seq 4 and port 4.
                        JigPortItem port = new JigPortItem();
                        port.seq = port_cnt + 1;
                        port.port = port_cnt + 1;
                        port.pos_x = $"{cbx_col.SelectedIndex}";
                        port.pos_y = $"{cbx_row.SelectedIndex}";
                        port.ref_val = $"{cbx_xref.SelectedIndex}";

                        jig.portList.Add(port);
                    }
                    else if(jig.jigtype_id == 2)
                    {
                        // Type 2 adds a pair at the same position that differ only in ref_val, the
                        // second being the X-reference index plus 10. With 3 ports present and
                        // X-reference index 2, port 4 gets ref "2" and port 5 gets ref "12".
                        for (int y = 0; y < 2; y++)
                        {
                            JigPortItem port = new JigPortItem();
                            port.seq = port_cnt + y + 1;
                            port.port = port_cnt + y + 1;
                            port.pos_x = $"{cbx_col.SelectedIndex}";
                            port.pos_y = $"{cbx_row.SelectedIndex}";
                            port.ref_val = $"{(y == 0 ? cbx_xref.SelectedIndex : cbx_xref.SelectedIndex + 10)}";

                            jig.portList.Add(port);
                        }
                    }

                    // Runs for every holder type, even one other than 1 or 2 that added nothing.
                    // It refreshes the port list view, keeps jig.port_cnt equal to the list length
                    // and redraws the holder.
                    UpdatePortList();
                    jig.port_cnt = jig.portList.Count;
                    jigView.DisplayJig(jig, true, false);

                    break;

                // Creates a whole row of ports at once, one column per port, at the chosen row and
                // X-reference. The column index runs from 0 up to the count read from the column
                // combo.
                case "pauto":
                    // Reads the column combo's text rather than its index. Int32.Parse throws if
                    // that text is not an integer, and a count of 0 adds nothing but still
                    // refreshes.
                    count = Int32.Parse(cbx_col.Text.Trim());
                    result = MessageBox.Show($"X Reference : [{cbx_xref.Text}], Row Position : [{cbx_row.Text}] → Create {count} ea ports.\n\n[YES] Right direction, [NO] Left direction.",
                        "Automatic Port Creation", MessageBoxButton.YesNoCancel, MessageBoxImage.Information);
                    // Yes builds the row left to right, No builds it right to left, and Cancel
                    // changes nothing.
                    switch (result)
                    {
                        case MessageBoxResult.Yes:
                            // Column i becomes port snapshot+i+1 for type 1, so with an empty list
                            // and a count of 4, columns 0 to 3 become ports 1 to 4.
                            for(int i = 0; i < count; i++)
                            { 
                                if (jig.jigtype_id == 1)
                                {
                                    JigPortItem port = new JigPortItem();
                                    port.seq = port_cnt + i + 1;
                                    port.port = port_cnt + i + 1;
                                    port.pos_x = $"{i}";
                                    port.pos_y = $"{cbx_row.SelectedIndex}";
                                    port.ref_val = $"{cbx_xref.SelectedIndex}";

                                    jig.portList.Add(port);
                                }
                                else if (jig.jigtype_id == 2)
                                {
                                    // For type 2 each column takes two consecutive numbers. With
                                    // an empty list and a count of 3, columns 0, 1 and 2 get ports
                                    // 1–2, 3–4 and 5–6, the second of each pair carrying the
                                    // X-reference index plus 10.
                                    for (int y = 0; y < 2; y++)
                                    {
                                        JigPortItem port = new JigPortItem();
                                        port.seq = port_cnt + (i * 2) + y + 1;
                                        port.port = port_cnt + (i * 2) + y + 1;
                                        port.pos_x = $"{i}";
                                        port.pos_y = $"{cbx_row.SelectedIndex}";
                                        port.ref_val = $"{(y == 0 ? cbx_xref.SelectedIndex : cbx_xref.SelectedIndex + 10)}";

                                        jig.portList.Add(port);
                                    }
                                }
                            }

                            break;
                        
                        case MessageBoxResult.No:
                            // Walks the columns from the last back to the first, so items are
                            // appended in reverse column order. Port numbers still follow the
                            // column as in the Yes branch: snapshot+i+1 for type 1, and
                            // snapshot+2i+1 and +2 for type 2.
                            for (int i=count-1; i>-1; i--)
                            {
                                if (jig.jigtype_id == 1)
                                {
                                    JigPortItem port = new JigPortItem();
                                    // seq is computed from count - i, so it rises while i falls,
                                    // unlike port, which follows i.
                                    port.seq = port_cnt + count - i + 1;
                                    port.port = port_cnt + i + 1;
                                    port.pos_x = $"{i}";
                                    port.pos_y = $"{cbx_row.SelectedIndex}";
                                    port.ref_val = $"{cbx_xref.SelectedIndex}";

                                    jig.portList.Add(port);
                                }
                                else if (jig.jigtype_id == 2)
                                {
                                    // y counts down from 1, so within each pair the port with the
                                    // +10 reference is appended before its partner, with the
                                    // higher port number first.
                                    for (int y = 1; y > -1; y--)
                                    {
                                        JigPortItem port = new JigPortItem();
                                        port.seq = port_cnt + (i * 2) + y + 1;
                                        port.port = port_cnt + (i * 2) + y + 1;
                                        port.pos_x = $"{i}";
                                        port.pos_y = $"{cbx_row.SelectedIndex}";
                                        port.ref_val = $"{(y == 0 ? cbx_xref.SelectedIndex : cbx_xref.SelectedIndex + 10)}";

                                        jig.portList.Add(port);
                                    }
                                }
                            }

                            break;

                        case MessageBoxResult.Cancel:
                            break;
                    }

                    // Cancel leaves the list as it was, so the refresh, the count update and the
                    // redraw are skipped.
                    if (result != MessageBoxResult.Cancel)
                    {
                        UpdatePortList();
                        jig.port_cnt = jig.portList.Count;
                        jigView.DisplayJig(jig, true, false);
                    }

                    break;

                // _port_idx is the selected entry's index in jig.portList and is -1 when nothing
                // is selected. Only the selected port's position and reference are overwritten.
                case "pedit":
                    // edit port
                    if (_port_idx > -1)
                    {
                        if (MessageBox.Show($"[PORT {jig.portList[_port_idx].port}] Change position?", "Change port position",
                            MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                        {
                            // The port and seq numbers are kept, and the list length does not
                            // change. That is why only the drawing is refreshed and jig.port_cnt
                            // is left alone.
                            jig.portList[_port_idx].pos_x = $"{cbx_col.SelectedIndex}";
                            jig.portList[_port_idx].pos_y = $"{cbx_row.SelectedIndex}";
                            jig.portList[_port_idx].ref_val = $"{cbx_xref.SelectedIndex}";

                            jigView.DisplayJig(jig, true, false);
                        }
                    }
                    break;

                // Yes deletes the selected port, No empties the whole list and Cancel does
                // nothing. When no port is selected, the branch below offers to clear everything
                // instead.
                case "pdel":
                    // delete port
                    if (_port_idx > -1)
                    {
                        result = MessageBox.Show($"[PORT {jig.portList[_port_idx].port}] Delete port?\nUpdating port numbers.\n\n[YES] Delete selected port, [NO] Delete all ports",
                               "Port delete", MessageBoxButton.YesNoCancel, MessageBoxImage.Information);
                        switch (result)
                        {
                            case MessageBoxResult.Yes:
                                // The removed port's number is kept so that higher numbers can be
                                // closed up after RemoveAt.
                                int nport = jig.portList[_port_idx].port;
                                jig.portList.RemoveAt(_port_idx);

                                // Each port numbered above the removed one moves down by one:
                                // removing port 3 from ports 1–5 leaves 1, 2, 3, 4. Only port
                                // changes, and seq keeps its old value.
                                for (int i = 0; i < jig.portList.Count; i++)
                                {
                                    if (jig.portList[i].port > nport)
                                        jig.portList[i].port--;
                                }

                                break;

                            case MessageBoxResult.No:
                                jig.portList.Clear();
                                break;

                            case MessageBoxResult.Cancel:
                                break;
                        }

                        if (result != MessageBoxResult.Cancel)
                        {
                            UpdatePortList();
                            jig.port_cnt = jig.portList.Count;
                            jigView.DisplayJig(jig, true, false);
                            // Once entries are removed the old index no longer names the same
                            // port, and it may point past the end, so the selection is cleared.
                            _port_idx = -1;
                        }
                    }
                    else
                    {
                        // With no selection and an empty list, nothing happens. Otherwise the user
                        // is asked before every port is removed.
                        if (port_cnt <= 0)
                            return;

                        if (MessageBox.Show("Delete all port?", "All port delete", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                        {
                            jig.portList.Clear();
                            UpdatePortList();
                            jig.port_cnt = jig.portList.Count;
                            jigView.DisplayJig(jig, true, false);
                            _port_idx = -1;
                        }
                    }

                    break;

                // save config
                case "apply_1":
                    // Each apply case first runs the validator for its panel and returns before
                    // touching jig if that fails. The header fields after it (name, type,
                    // connector, ferrule and position) are filled the same way in every apply
                    // case, and each reads its own numbered position boxes.
                    if (!CheckJigData())
                        return;

                    // In NEW mode the name comes from the free-text box. In any other mode it
                    // comes from the holder combo's text.
                    jig.name = SMODE.Equals("NEW") ? tbx_name.Text.Trim() : cbx_name.Text.Trim();
                    // The type and connector ids are the user value of the selected combo item,
                    // cast to int.
                    jig.jigtype_id = (int)((cbx_type.SelectedItem as UserComboObject).getUserValue1);
                    jig.connector_id = (int)((cbx_connector.SelectedItem as UserComboObject).getUserValue1);
                    // ferrule_id is the selected ferrule's value offset by the APC direction
                    // combo's index. A ferrule value of 10 with direction index 1 is stored as 11.
                    jig.ferrule_id = (int)((cbx_ferrule.SelectedItem as UserComboObject).getUserValue1) + cbx_apcdir.SelectedIndex;
                    // Double.Parse uses the current culture and throws on text it cannot read. A
                    // parse failure part-way through leaves jig with only the fields assigned
                    // before it.
                    jig.pos = new System.Windows.Point(Double.Parse(tbx_pos_x_1.Text.Trim()), Double.Parse(tbx_pos_y_1.Text.Trim()));
                    jig.pos_x1f = Double.Parse(tbx_x1f_1.Text.Trim());
                    jig.pos_x2f = Double.Parse(tbx_x2f_1.Text.Trim());
                    jig.pos_y1f = Double.Parse(tbx_y1f_1.Text.Trim());
                    // The text box suffixes do not match the fields on this panel: x3f fills
                    // dbl_spc and x4f fills out_diam.
                    jig.dbl_spc = Double.Parse(tbx_x3f_1.Text.Trim());
                    jig.out_diam = Double.Parse(tbx_x4f_1.Text.Trim());

                    // Types 1 and 2 keep their hand-placed port list. Unlike the later apply
                    // cases, nothing is cleared or redrawn here; only a confirmation is shown.
                    MessageBox.Show("Applied and updated.", "HOLDER setting", MessageBoxButton.OK, MessageBoxImage.Information);

                    break;

                case "apply_2": // save config
                    if (!CheckJigData())
                        return;

                    jig.name = SMODE.Equals("NEW") ? tbx_name.Text.Trim() : cbx_name.Text.Trim();
                    jig.jigtype_id = (int)((cbx_type.SelectedItem as UserComboObject).getUserValue1);
                    jig.connector_id = (int)((cbx_connector.SelectedItem as UserComboObject).getUserValue1);
                    jig.ferrule_id = (int)((cbx_ferrule.SelectedItem as UserComboObject).getUserValue1) + cbx_apcdir.SelectedIndex;
                    jig.pos = new System.Windows.Point(Double.Parse(tbx_pos_x_2.Text.Trim()), Double.Parse(tbx_pos_y_2.Text.Trim()));
                    jig.pos_x1f = Double.Parse(tbx_x1f_2.Text.Trim());
                    jig.pos_x2f = Double.Parse(tbx_x2f_2.Text.Trim());
                    jig.pos_y1f = Double.Parse(tbx_y1f_2.Text.Trim());
                    // On this panel dbl_spc has its own box, x3f fills out_diam and x4f fills
                    // out_aoff.
                    jig.dbl_spc = Double.Parse(tbx_dbl_spc_2.Text.Trim());
                    jig.out_diam = Double.Parse(tbx_x3f_2.Text.Trim());
                    jig.out_aoff = Double.Parse(tbx_x4f_2.Text.Trim());

                    MessageBox.Show("Applied and updated.", "HOLDER setting", MessageBoxButton.OK, MessageBoxImage.Information);

                    break;

                case "apply_3": // save config
                    if (!CheckCircleJigData())
                        return;

                    jig.name = SMODE.Equals("NEW") ? tbx_name.Text.Trim() : cbx_name.Text.Trim();
                    jig.jigtype_id = (int)((cbx_type.SelectedItem as UserComboObject).getUserValue1);
                    jig.connector_id = (int)((cbx_connector.SelectedItem as UserComboObject).getUserValue1);
                    jig.ferrule_id = (int)((cbx_ferrule.SelectedItem as UserComboObject).getUserValue1) + cbx_apcdir.SelectedIndex;
                    jig.pos = new System.Windows.Point(Double.Parse(tbx_pos_x_3.Text.Trim()), Double.Parse(tbx_pos_y_3.Text.Trim()));
                    // Int32.Parse means a count typed with a decimal point, such as "8.0", throws
                    // rather than rounding.
                    jig.out_cnt = Int32.Parse(tbx_out_cnt_3.Text.Trim());
                    jig.out_diam = Double.Parse(tbx_out_diam_3.Text.Trim());
                    jig.out_aoff = Double.Parse(tbx_out_aoff_3.Text.Trim());
                    // On this panel the port count comes from the out_cnt parameter, not from
                    // portList, which is emptied just below.
                    jig.port_cnt = jig.out_cnt;

                    // Discards any hand-placed port entries, redraws the holder from the
                    // parameters just set, and then refreshes the port list view.
                    jig.portList.Clear();
                    jigView.DisplayJig(jig, true, false);
                    UpdatePortList();

                    break;

                case "apply_4": // save config
                    if (!CheckCircleDJigData())
                        return;

                    jig.name = SMODE.Equals("NEW") ? tbx_name.Text.Trim() : cbx_name.Text.Trim();
                    jig.jigtype_id = (int)((cbx_type.SelectedItem as UserComboObject).getUserValue1);
                    jig.connector_id = (int)((cbx_connector.SelectedItem as UserComboObject).getUserValue1);
                    jig.ferrule_id = (int)((cbx_ferrule.SelectedItem as UserComboObject).getUserValue1) + cbx_apcdir.SelectedIndex;
                    jig.pos = new System.Windows.Point(Double.Parse(tbx_pos_x_4.Text.Trim()), Double.Parse(tbx_pos_y_4.Text.Trim()));
                    jig.out_diam = Double.Parse(tbx_out_diam_4.Text.Trim());
                    jig.out_aoff = 0.0;
                    // sb is declared in this section, but all switch sections in C# share one
                    // declaration space. The later apply cases therefore reuse the variable by
                    // assigning a new builder to it.
                    StringBuilder sb = new StringBuilder();
                    // Joins the six out_alist_4 boxes with commas and no trailing comma: boxes
                    // holding 1 to 6 give "1,2,3,4,5,6". An empty box leaves an empty item, as in
                    // "1,,3,4,5,6".
                    for (int i = 0; i < 5; i++)
                    {
                        sb.Append(out_alist_4[i].Text.Trim() + ",");
                    }
                    sb.Append(out_alist_4[5].Text.Trim());
                    jig.out_alist = sb.ToString();

                    // The in_ fields are reset so that values set by an earlier apply of another
                    // panel do not stay on jig.
                    jig.in_diam = 0;
                    jig.in_aoff = 0;
                    jig.in_alist = string.Empty;

                    jig.portList.Clear();
                    jigView.DisplayJig(jig, true, false);
                    UpdatePortList();

                    break;

                case "apply_5": // save config
                    if (!CheckCircleJigData())
                        return;

                    jig.name = SMODE.Equals("NEW") ? tbx_name.Text.Trim() : cbx_name.Text.Trim();
                    jig.jigtype_id = (int)((cbx_type.SelectedItem as UserComboObject).getUserValue1);
                    jig.connector_id = (int)((cbx_connector.SelectedItem as UserComboObject).getUserValue1);
                    jig.ferrule_id = (int)((cbx_ferrule.SelectedItem as UserComboObject).getUserValue1) + cbx_apcdir.SelectedIndex;
                    jig.pos = new System.Windows.Point(Double.Parse(tbx_pos_x_5.Text.Trim()), Double.Parse(tbx_pos_y_5.Text.Trim()));
                    jig.out_cnt = Int32.Parse(tbx_out_cnt_5.Text.Trim());
                    jig.out_diam = Double.Parse(tbx_out_diam_5.Text.Trim());
                    jig.out_aoff = Double.Parse(tbx_out_aoff_5.Text.Trim());
                    jig.in_cnt = Int32.Parse(tbx_in_cnt_5.Text.Trim());
                    jig.in_diam = Double.Parse(tbx_in_diam_5.Text.Trim());
                    jig.in_aoff = Double.Parse(tbx_in_aoff_5.Text.Trim());
                    // The port count covers both groups: out_cnt 8 and in_cnt 4 give port_cnt 12.
                    jig.port_cnt = jig.out_cnt + jig.in_cnt;

                    jig.portList.Clear();
                    jigView.DisplayJig(jig, true, false);
                    UpdatePortList();

                    break;

                case "apply_6": // save config
                    if (!CheckCircleDJigData())
                        return;

                    jig.name = SMODE.Equals("NEW") ? tbx_name.Text.Trim() : cbx_name.Text.Trim();
                    jig.jigtype_id = (int)((cbx_type.SelectedItem as UserComboObject).getUserValue1);
                    jig.connector_id = (int)((cbx_connector.SelectedItem as UserComboObject).getUserValue1);
                    jig.ferrule_id = (int)((cbx_ferrule.SelectedItem as UserComboObject).getUserValue1) + cbx_apcdir.SelectedIndex;
                    jig.pos = new System.Windows.Point(Double.Parse(tbx_pos_x_6.Text.Trim()), Double.Parse(tbx_pos_y_6.Text.Trim()));
                    jig.out_diam = Double.Parse(tbx_out_diam_6.Text.Trim());
                    jig.out_aoff = 0.0;
                    // A fresh builder goes into the sb declared under apply_4. sb.Clear() below
                    // then lets the same builder collect the four in_alist_6 values into a second
                    // list.
                    sb = new StringBuilder();
                    for (int i = 0; i < 5; i++)
                    {
                        sb.Append(out_alist_6[i].Text.Trim() + ",");
                    }
                    sb.Append(out_alist_6[5].Text.Trim());
                    jig.out_alist = sb.ToString();

                    jig.in_diam = Double.Parse(tbx_in_diam_6.Text.Trim());
                    jig.in_aoff = 0.0;
                    sb.Clear();
                    // Three boxes are joined with a trailing comma and the fourth is appended
                    // without one, so in_alist holds four values.
                    for (int i = 0; i < 3; i++)
                    {
                        sb.Append(in_alist_6[i].Text.Trim() + ",");
                    }
                    sb.Append(in_alist_6[3].Text.Trim());
                    jig.in_alist = sb.ToString();

                    jig.portList.Clear();
                    jigView.DisplayJig(jig, true, false);
                    UpdatePortList();

                    break;

                case "apply_7":
                    if (!CheckCircleJigData())
                        return;

                    jig.name = SMODE.Equals("NEW") ? tbx_name.Text.Trim() : cbx_name.Text.Trim();
                    jig.jigtype_id = (int)((cbx_type.SelectedItem as UserComboObject).getUserValue1);
                    jig.connector_id = (int)((cbx_connector.SelectedItem as UserComboObject).getUserValue1);
                    jig.ferrule_id = (int)((cbx_ferrule.SelectedItem as UserComboObject).getUserValue1) + cbx_apcdir.SelectedIndex;
                    jig.pos = new System.Windows.Point(Double.Parse(tbx_pos_x_7.Text.Trim()), Double.Parse(tbx_pos_y_7.Text.Trim()));

                    jig.dbl_spc = Double.Parse(tbx_dbl_spc_7.Text.Trim());
                    jig.out_cnt = Int32.Parse(tbx_out_cnt_7.Text.Trim());
                    jig.out_diam = Double.Parse(tbx_out_diam_7.Text.Trim());
                    jig.out_aoff = Double.Parse(tbx_out_aoff_7.Text.Trim());
                    // The checkbox is stored as a number in pos_x1f: 1.0 when checked, and 0.0
                    // when unchecked or indeterminate, because a null IsChecked fails the == true
                    // test.
                    jig.pos_x1f = Convert.ToDouble(chbx_except4_7.IsChecked == true);
                    jig.port_cnt = jig.out_cnt;

                    jig.portList.Clear();
                    jigView.DisplayJig(jig, true, false);
                    UpdatePortList();

                    break;

                case "apply_8":
                    if (!CheckCircleJigData())
                        return;

                    jig.name = SMODE.Equals("NEW") ? tbx_name.Text.Trim() : cbx_name.Text.Trim();
                    jig.jigtype_id = (int)((cbx_type.SelectedItem as UserComboObject).getUserValue1);
                    jig.connector_id = (int)((cbx_connector.SelectedItem as UserComboObject).getUserValue1);
                    jig.ferrule_id = (int)((cbx_ferrule.SelectedItem as UserComboObject).getUserValue1) + cbx_apcdir.SelectedIndex;
                    jig.pos = new System.Windows.Point(Double.Parse(tbx_pos_x_8.Text.Trim()), Double.Parse(tbx_pos_y_8.Text.Trim()));
                    jig.out_cnt = Int32.Parse(tbx_out_cnt_8.Text.Trim());
                    jig.out_diam = Double.Parse(tbx_out_diam_8.Text.Trim());
                    jig.out_aoff = Double.Parse(tbx_out_aoff_8.Text.Trim());
                    jig.port_cnt = jig.out_cnt;
                    jig.pos_y1f = Double.Parse(tbx_y1f_8.Text.Trim());
                    jig.dbl_spc = Double.Parse(tbx_dbl_spc_8.Text.Trim());
                    // out_alist is taken as the raw text of a single box here, not joined from
                    // separate boxes.
                    jig.out_alist = tbx_out_alist_8.Text.Trim();
                    // in_alist holds the combo's selected index as text, which is "-1" when
                    // nothing is selected.
                    jig.in_alist = $"{cbx_in_alist_8.SelectedIndex}";

                    jig.portList.Clear();
                    jigView.DisplayJig(jig, true, false);
                    UpdatePortList();

                    break;

                case "apply_9":
                    if (!CheckCircleJigData())
                        return;

                    jig.name = SMODE.Equals("NEW") ? tbx_name.Text.Trim() : cbx_name.Text.Trim();
                    jig.jigtype_id = (int)((cbx_type.SelectedItem as UserComboObject).getUserValue1);
                    jig.connector_id = (int)((cbx_connector.SelectedItem as UserComboObject).getUserValue1);
                    jig.ferrule_id = (int)((cbx_ferrule.SelectedItem as UserComboObject).getUserValue1) + cbx_apcdir.SelectedIndex;
                    jig.pos = new System.Windows.Point(Double.Parse(tbx_pos_x_9.Text.Trim()), Double.Parse(tbx_pos_y_9.Text.Trim()));
                    jig.out_cnt = Int32.Parse(tbx_out_cnt_9.Text.Trim());
                    jig.out_diam = Double.Parse(tbx_out_diam_9.Text.Trim());
                    jig.out_aoff = Double.Parse(tbx_out_aoff_9.Text.Trim());
                    jig.in_cnt = Int32.Parse(tbx_in_cnt_9.Text.Trim());
                    jig.in_diam = Double.Parse(tbx_in_diam_9.Text.Trim());
                    jig.in_aoff = Double.Parse(tbx_in_aoff_9.Text.Trim());
                    // As in apply_5, the port count is the sum of out_cnt and in_cnt.
                    jig.port_cnt = jig.out_cnt + jig.in_cnt;
                    jig.pos_y1f = Double.Parse(tbx_y1f_9.Text.Trim());
                    jig.dbl_spc = Double.Parse(tbx_dbl_spc_9.Text.Trim());
                    jig.out_alist = tbx_out_alist_9.Text.Trim();
                    jig.in_alist = $"{cbx_in_alist_9.SelectedIndex}";

                    jig.portList.Clear();
                    jigView.DisplayJig(jig, true, false);
                    UpdatePortList();

                    break;

                case "apply_10":
                    if (!CheckCircleDJigData())
                        return;

                    jig.name = SMODE.Equals("NEW") ? tbx_name.Text.Trim() : cbx_name.Text.Trim();
                    jig.jigtype_id = (int)((cbx_type.SelectedItem as UserComboObject).getUserValue1);
                    jig.connector_id = (int)((cbx_connector.SelectedItem as UserComboObject).getUserValue1);
                    jig.ferrule_id = (int)((cbx_ferrule.SelectedItem as UserComboObject).getUserValue1) + cbx_apcdir.SelectedIndex;
                    jig.pos = new System.Windows.Point(Double.Parse(tbx_pos_x_10.Text.Trim()), Double.Parse(tbx_pos_y_10.Text.Trim()));
                    jig.out_diam = Double.Parse(tbx_out_diam_10.Text.Trim());
                    jig.dbl_spc = Double.Parse(tbx_dbl_spc_10.Text.Trim());
                    sb = new StringBuilder();
                    for (int i = 0; i < 4; i++)
                    {
                        sb.Append(out_alist_10[i].Text.Trim() + ",");
                    }
                    sb.Append(out_alist_10[4].Text.Trim());
                    jig.out_alist = sb.ToString();

                    sb.Clear();
                    for (int i = 0; i < 4; i++)
                    {
                        sb.Append(in_alist_10[i].Text.Trim() + ",");
                    }
                    sb.Append(in_alist_10[4].Text.Trim());
                    jig.in_alist = sb.ToString();

                    jig.portList.Clear();
                    jigView.DisplayJig(jig, true, false);
                    UpdatePortList();

                    break;

                case "apply_11":
                    if (!CheckCircleJigData())
                        return;

                    jig.name = SMODE.Equals("NEW") ? tbx_name.Text.Trim() : cbx_name.Text.Trim();
                    jig.jigtype_id = (int)((cbx_type.SelectedItem as UserComboObject).getUserValue1);
                    jig.connector_id = (int)((cbx_connector.SelectedItem as UserComboObject).getUserValue1);
                    jig.ferrule_id = (int)((cbx_ferrule.SelectedItem as UserComboObject).getUserValue1) + cbx_apcdir.SelectedIndex;
                    jig.pos = new System.Windows.Point(Double.Parse(tbx_pos_x_11.Text.Trim()), Double.Parse(tbx_pos_y_11.Text.Trim()));
                    jig.out_cnt = Int32.Parse(tbx_out_cnt_11.Text.Trim());
                    jig.out_diam = Double.Parse(tbx_out_diam_11.Text.Trim());
                    jig.out_aoff = Double.Parse(tbx_out_aoff_11.Text.Trim());
                    jig.in_cnt = Int32.Parse(tbx_in_cnt_11.Text.Trim());
                    jig.in_diam = Double.Parse(tbx_in_diam_11.Text.Trim());
                    jig.in_aoff = Double.Parse(tbx_in_aoff_11.Text.Trim());
                    // description stores the raw text of the dp count box, and pos_x1f and pos_x2f
                    // store that group's diameter and offset. The same count text is parsed again
                    // below, only to add it to port_cnt.
                    jig.description = tbx_dp_cnt_11.Text.Trim();
                    jig.pos_x1f = Double.Parse(tbx_dp_diam_11.Text.Trim());
                    jig.pos_x2f = Double.Parse(tbx_dp_aoff_11.Text.Trim());
                    // The port count adds three groups: out_cnt 12, in_cnt 6 and a dp count of 4
                    // give port_cnt 22. If the dp count box is not an integer, Int32.Parse throws
                    // after description has already been set.
                    jig.port_cnt = jig.out_cnt + jig.in_cnt + Int32.Parse(tbx_dp_cnt_11.Text.Trim());
                    jig.pos_y1f = Double.Parse(tbx_y1f_11.Text.Trim());
                    jig.dbl_spc = Double.Parse(tbx_dbl_spc_11.Text.Trim());
                    jig.out_alist = tbx_out_alist_11.Text.Trim();
                    jig.in_alist = $"{cbx_in_alist_11.SelectedIndex}";

                    jig.portList.Clear();
                    jigView.DisplayJig(jig, true, false);
                    UpdatePortList();

                    break;

                case "apply_12":
                    if (!CheckIrregularJigData())
                        return;

                    jig.name = SMODE.Equals("NEW") ? tbx_name.Text.Trim() : cbx_name.Text.Trim();
                    jig.jigtype_id = (int)((cbx_type.SelectedItem as UserComboObject).getUserValue1);
                    jig.connector_id = (int)((cbx_connector.SelectedItem as UserComboObject).getUserValue1);
                    jig.ferrule_id = (int)((cbx_ferrule.SelectedItem as UserComboObject).getUserValue1) + cbx_apcdir.SelectedIndex;
                    jig.pos = new System.Windows.Point(Double.Parse(tbx_pos_x_12.Text.Trim()), Double.Parse(tbx_pos_y_12.Text.Trim()));
                    jig.dbl_spc = Double.Parse(tbx_dbl_spc_12.Text.Trim());
                    sb = new StringBuilder();
                    // On this panel out_alist and in_alist hold 18 values each, from boxes 0–17,
                    // and description holds 24 comma-joined values from cb_alist_12.
                    for (int i = 0; i < 17; i++)
                    {
                        sb.Append(out_alist_12[i].Text.Trim() + ",");
                    }
                    sb.Append(out_alist_12[17].Text.Trim());
                    jig.out_alist = sb.ToString();
                    sb.Clear();
                    for (int i = 0; i < 17; i++)
                    {
                        sb.Append(in_alist_12[i].Text.Trim() + ",");
                    }
                    sb.Append(in_alist_12[17].Text.Trim());
                    jig.in_alist = sb.ToString();
                    sb.Clear();
                    for (int i = 0; i < 23; i++)
                    {
                        sb.Append(cb_alist_12[i].Text.Trim() + ",");
                    }
                    sb.Append(cb_alist_12[23].Text.Trim());
                    jig.description = sb.ToString();

                    jig.portList.Clear();
                    jigView.DisplayJig(jig, true, false);
                    UpdatePortList();

                    break;

                case "apply_13":
                    if (!CheckIrregularJigData())
                        return;

                    jig.name = SMODE.Equals("NEW") ? tbx_name.Text.Trim() : cbx_name.Text.Trim();
                    jig.jigtype_id = (int)((cbx_type.SelectedItem as UserComboObject).getUserValue1);
                    jig.connector_id = (int)((cbx_connector.SelectedItem as UserComboObject).getUserValue1);
                    jig.ferrule_id = (int)((cbx_ferrule.SelectedItem as UserComboObject).getUserValue1) + cbx_apcdir.SelectedIndex;
                    jig.pos = new System.Windows.Point(Double.Parse(tbx_pos_x_13.Text.Trim()), Double.Parse(tbx_pos_y_13.Text.Trim()));
                    // dbl_spc stores the combo's selected index, not a parsed number: index 2 is
                    // stored as 2.0.
                    jig.dbl_spc = cbx_dbl_spc_13.SelectedIndex;
                    jig.pos_x1f = Double.Parse(tbx_x1f_13.Text.Trim());
                    jig.pos_y1f = Double.Parse(tbx_y1f_13.Text.Trim());
                    sb = new StringBuilder();
                    // Same joining as apply_12, but with 14 values in each list and 24 in
                    // description.
                    for (int i = 0; i < 13; i++)
                    {
                        sb.Append(out_alist_13[i].Text.Trim() + ",");
                    }
                    sb.Append(out_alist_13[13].Text.Trim());
                    jig.out_alist = sb.ToString();
                    sb.Clear();
                    for (int i = 0; i < 13; i++)
                    {
                        sb.Append(in_alist_13[i].Text.Trim() + ",");
                    }
                    sb.Append(in_alist_13[13].Text.Trim());
                    jig.in_alist = sb.ToString();
                    sb.Clear();
                    for (int i = 0; i < 23; i++)
                    {
                        sb.Append(cb_alist_13[i].Text.Trim() + ",");
                    }
                    sb.Append(cb_alist_13[23].Text.Trim());
                    jig.description = sb.ToString();

                    jig.portList.Clear();
                    jigView.DisplayJig(jig, true, false);
                    UpdatePortList();

                    break;

                case "apply_14": // save config
                    if (!CheckCircleDJigData())
                        return;

                    jig.name = SMODE.Equals("NEW") ? tbx_name.Text.Trim() : cbx_name.Text.Trim();
                    jig.jigtype_id = (int)((cbx_type.SelectedItem as UserComboObject).getUserValue1);
                    jig.connector_id = (int)((cbx_connector.SelectedItem as UserComboObject).getUserValue1);
                    jig.ferrule_id = (int)((cbx_ferrule.SelectedItem as UserComboObject).getUserValue1) + cbx_apcdir.SelectedIndex;
                    jig.pos = new System.Windows.Point(Double.Parse(tbx_pos_x_14.Text.Trim()), Double.Parse(tbx_pos_y_14.Text.Trim()));
                    // Same as apply_4, except that dbl_spc is also read from its own box.
                    jig.dbl_spc = Double.Parse(tbx_dbl_spc_14.Text.Trim());
                    jig.out_diam = Double.Parse(tbx_out_diam_14.Text.Trim());
                    jig.out_aoff = 0.0;
                    sb = new StringBuilder();
                    for (int i = 0; i < 5; i++)
                    {
                        sb.Append(out_alist_14[i].Text.Trim() + ",");
                    }
                    sb.Append(out_alist_14[5].Text.Trim());
                    jig.out_alist = sb.ToString();

                    jig.in_diam = 0;
                    jig.in_aoff = 0;
                    jig.in_alist = string.Empty;

                    jig.portList.Clear();
                    jigView.DisplayJig(jig, true, false);
                    UpdatePortList();

                    break;

                // add new holder
                case "new":
                    // Starts a blank profile by clearing the form and the port list. With SMODE
                    // set to NEW, later apply cases read the name from tbx_name and save inserts a
                    // new record.
                    ClearAllText();

                    jig.portList.Clear();
                    UpdatePortList();

                    SMODE = "NEW";

                    break;

                case "edit":
                    // jig select
                    if (_jigSelect > -1)
                    {
                        // Only a stored holder marked editable can be edited. The port count
                        // recorded here is what save later compares against to decide whether the
                        // stored profile must be replaced.
                        if (DataList.jigList[_pre_idx].editable)
                        {
                            SMODE = "EDT";
                            _pre_port_cnt = DataList.jigList[_pre_idx].portList.Count;
                        }
                        else
                            MessageBox.Show("Cannot edit this item. (Readonly)", "HOLDER", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                    break;

                case "delete":
                    if (_jigSelect > -1)
                    {
                        if (DataList.jigList[_pre_idx].editable)
                        {
                            if (MessageBox.Show($"[{cbx_name.Text}] Delete holder.\nWill be deleted all product under this holder.\nWould you like to continue?",
                                "HOLDER delete", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                            {
                                // Removes the stored holder, then reloads holder data, refills the
                                // main window's holder combo and rebuilds this window's list.
                                DeleteJig();

                                DATA.refreshData("JIG");
                                DATA.FillComboBox_Jig(Appenv.main.cbx_jig, false);

                                RefreshJigList(string.Empty);
                                // The index is set to -1 before 0 so that a selection change fires
                                // even if entry 0 was already selected, which reloads the first
                                // holder into the form.
                                cbx_name.SelectedIndex = -1;
                                cbx_name.SelectedIndex = 0;

                                Appenv.main.SubWindowsSupport("jig");
                            }
                        }
                        else
                            MessageBox.Show("Cannot delete this item. (Readonly)", "HOLDER", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                    break;

                case "save":
                    // save
                    if (port_cnt == 0)
                    {
                        MessageBox.Show("Require port data.", "No port data", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                    {
                        // An empty or unparseable max protrusion is refused before the range check
                        // runs.
                        if (tbx_margin.Text.Trim().Length == 0 || !Double.TryParse(tbx_margin.Text.Trim(), out result_val))
                            MessageBox.Show("Set max protrusion.", "Max protrusion", MessageBoxButton.OK, MessageBoxImage.Error);
                        else
                        {
                            // Accepts values from 0 through 5 inclusive: 5.0 passes, 5.01 and -0.1
                            // fail.
                            if (result_val < 0 || result_val > 5)
                                MessageBox.Show("Incorrect. (range: 0.00 to 2.00 mm)", "Max protrusion", MessageBoxButton.OK, MessageBoxImage.Error);
                            else
                            {
                                // The margin is written to jig before the type validator runs. If
                                // validation fails below, the method returns with the new margin
                                // already on jig.
                                jig.margin = result_val;

                                // Re-runs the validator for the type id held on jig, which is the
                                // one last applied or loaded. An id not listed here goes straight
                                // to the confirmation without any check.
                                switch(jig.jigtype_id)
                                {
                                    case 1:
                                    case 2:
                                        if (!CheckJigData())
                                            return;
                                        break;

                                    case 3:
                                    case 5: // circle single                                
                                        if (!CheckCircleJigData())
                                            return;
                                        break;

                                    case 4:
                                    case 6:
                                    case 10:
                                    case 14:
                                        if (!CheckCircleDJigData())
                                            return;
                                        break;

                                    case 7: // circle double type1                                
                                        if (!CheckCircleJigData())
                                            return;
                                        break;

                                    case 8:
                                    case 9:
                                    case 11:
                                        if (!CheckCircleJigData())
                                            return;
                                        break;

                                    case 12:
                                    case 13:
                                        if (!CheckIrregularJigData())
                                            return;
                                        break;
                                }

                                // The prompt and title say "save" in NEW mode and "update" in any
                                // other mode.
                                if (MessageBox.Show($"Save {(SMODE.Equals("NEW") ? "save" : "update")} holder profile?",
                                    $"HOLDER {(SMODE.Equals("NEW") ? "save" : "update")}", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                                {
                                    switch (SMODE)
                                    {
                                        case "NEW":
                                            // A name already in the holder list is refused. The
                                            // method then returns with SMODE still NEW, so the
                                            // user can rename the holder and save again.
                                            if (DataList.findListIndexByName("JIG", jig.name) == -1)
                                                SaveJig();
                                            else
                                            {
                                                MessageBox.Show("Existed holder profile.", "Add holder", MessageBoxButton.OK, MessageBoxImage.Warning);
                                                return;
                                            }

                                            break;

                                        case "EDT":
                                            // the stored port rows change in number (an MT holder's port_cnt counts its ferrules, its rows its fibres)
                                            if (_pre_port_cnt != jig.portList.Count)
                                            {
                                                if (MessageBox.Show($"[{cbx_name.Text}] Holder profile changed.\nWill be deleted all product related with this holder.\nWould you like to continue?",
                                                    "HOLDER change", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                                                {
                                                    // The old record is removed first and the profile is
                                                    // then written as a new record. Declining at the
                                                    // prompt returns with nothing stored changed and
                                                    // SMODE still EDT.
                                                    DeleteJig();
                                                    SaveJig();
                                                }
                                                else
                                                    return;
                                            }
                                            else
                                                UpdateJig();
                                            break;
                                    }

                                    // After storing, holder data is reloaded and both the main
                                    // window's combo and this window's list are rebuilt, so the
                                    // new or changed profile appears in both.
                                    DATA.refreshData("JIG");
                                    DATA.FillComboBox_Jig(Appenv.main.cbx_jig, true);

                                    RefreshJigList(string.Empty);
                                    // A new profile is selected as the last entry of the rebuilt
                                    // list, and an edited one by its earlier index _jigSelect.
                                    // This line reads SMODE, so SMODE may be cleared only after
                                    // it.
                                    cbx_name.SelectedIndex = SMODE.Equals("NEW") ? cbx_name.Items.Count - 1 : _jigSelect;

                                    Appenv.main.SubWindowsSupport("jig");

                                    SMODE = string.Empty;
                                }
                            }
                        }
                    }
                    break;

                // back to prev jig
                case "cancel":
                    // Leaves edit mode and reselects the holder that was shown before. The -1 step
                    // makes the reselect take effect even when _pre_idx is already selected, so
                    // unsaved form changes are replaced.
                    SMODE = string.Empty;
                    cbx_name.SelectedIndex = -1;
                    cbx_name.SelectedIndex = _pre_idx;
                    break;

                // close windows
                case "close":
                    // An empty SMODE means no new or edit session is open, so the window closes
                    // without asking.
                    if (SMODE.Length == 0)
                    {
                        // from jig select mode
                        Appenv.main.SubWindowsSupport("jigclose");
                    }
                    else
                    {
                        // from jig edit mode
                        if (MessageBox.Show("Close window without save.", "Cancel job",
                            MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            Appenv.main.SubWindowsSupport("jigclose");
                    }

                    break;

                case "imp":
                    // import
                    ImportJigData();
                    break;

                case "exp":
                    // export
                    if (_jigSelect > -1)
                        ExportJigData();
                    else
                        MessageBox.Show("Holder not selected.");

                    break;
            }
        }
    }
}
