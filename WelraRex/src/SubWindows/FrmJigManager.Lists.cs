/*
 * Switches the jig editor panel between browsing and editing, and copies the shared `jig` field
 * into the panel's controls. `ButtonControl` reads `SMODE`. An empty value means browse, "NEW"
 * builds a default jig and shows it through `FillJigData`, and "EDT" locks the name selection.
 * `RefreshJigList` and the filter handler rebuild the name combo from `DataList.jigList` by
 * substring match. `FillJigData` picks one of fourteen per-type groups of boxes by
 * `jig.jigtype_id`, formats the jig's fields into it, then redraws the jig and rebinds its port
 * list via `UpdatePortList`. `ClearAllText` blanks the per-type groups, since `FillJigData` writes
 * only the group of the current type.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SolvoDor.Data;

namespace WelraRex.SubWindows
{
    public partial class FrmJigManager : UserControl, INotifyPropertyChanged
    {
        // ==================== UI Initialization ====================

        private void ButtonControl()
        {
            // Stays false only in browse mode. Any non-empty `SMODE`, including values other than
            // NEW or EDT, sets it true, and the enable flags at the end follow from it.
            var isEdit = false;

            // `SMODE` must not be null, since its `Length` is read. An empty value selects browse
            // mode, where an existing jig is picked from the name combo.
            if (SMODE.Length == 0)
            {
                // Init mode
                cbx_name.IsEnabled = true;
                // The name combo's grid is shown and the free-text name box is hidden, so the name
                // comes from the list rather than from typing.
                grd_name.Visibility = Visibility.Visible;
                tbx_filter.IsEnabled = true;
                // If the filter held text, clearing it raises `tbx_filter_TextChanged`, which
                // reloads the full name list and selects its first entry.
                tbx_filter.Text = string.Empty;
                tbx_name.Visibility = Visibility.Hidden;
                tbx_name.Text = string.Empty;

                // The fourteen apply buttons, one per jig type group, are hidden whenever nothing
                // is being edited.
                btn_apply_1.Visibility = Visibility.Hidden;
                btn_apply_2.Visibility = Visibility.Hidden;
                btn_apply_3.Visibility = Visibility.Hidden;
                btn_apply_4.Visibility = Visibility.Hidden;
                btn_apply_5.Visibility = Visibility.Hidden;
                btn_apply_6.Visibility = Visibility.Hidden;
                btn_apply_7.Visibility = Visibility.Hidden;
                btn_apply_8.Visibility = Visibility.Hidden;
                btn_apply_9.Visibility = Visibility.Hidden;
                btn_apply_10.Visibility = Visibility.Hidden;
                btn_apply_11.Visibility = Visibility.Hidden;
                btn_apply_12.Visibility = Visibility.Hidden;
                btn_apply_13.Visibility = Visibility.Hidden;
                btn_apply_14.Visibility = Visibility.Hidden;
            }
            else
            {
                // NEW swaps the name combo for the free-text name box and builds a fresh jig with
                // defaults: type 1, connector id 4, ferrule id 1, margin 1.46 and APC direction
                // index 0. `FillJigData` later matches the connector and ferrule ids against combo
                // values, so if no item carries them, those combos keep their old selection.
                if (SMODE == "NEW")
                {
                    grd_name.Visibility = Visibility.Hidden;
                    tbx_filter.Text = string.Empty;
                    tbx_name.Visibility = Visibility.Visible;
                    jig = new JigItem(0, string.Empty);
                    jig.jigtype_id = 1;
                    jig.connector_id = 4;
                    jig.ferrule_id = 1;
                    jig.margin = 1.46;
                    _apc_dir = 0;
                    // Writes the defaults into the type 1 group, draws the jig and binds its port
                    // list. This also copies `chg_user` and `chg_date` into their boxes, which are
                    // blanked again further down.
                    FillJigData();
                }
                else if (SMODE == "EDT")
                {
                    // EDT keeps the loaded jig, but disables the name combo and filter so the
                    // selected jig cannot change mid-edit.
                    cbx_name.IsEnabled = false;
                    tbx_filter.IsEnabled = false;
                }

                // Every non-empty mode shows all fourteen apply buttons, whichever type is being
                // edited.
                btn_apply_1.Visibility = Visibility.Visible;
                btn_apply_2.Visibility = Visibility.Visible;
                btn_apply_3.Visibility = Visibility.Visible;
                btn_apply_4.Visibility = Visibility.Visible;
                btn_apply_5.Visibility = Visibility.Visible;
                btn_apply_6.Visibility = Visibility.Visible;
                btn_apply_7.Visibility = Visibility.Visible;
                btn_apply_8.Visibility = Visibility.Visible;
                btn_apply_9.Visibility = Visibility.Visible;
                btn_apply_10.Visibility = Visibility.Visible;
                btn_apply_11.Visibility = Visibility.Visible;
                btn_apply_12.Visibility = Visibility.Visible;
                btn_apply_13.Visibility = Visibility.Visible;
                btn_apply_14.Visibility = Visibility.Visible;

                // This runs after `FillJigData` in NEW mode, so the user and date boxes end up
                // empty for both NEW and EDT.
                tbx_user.Text = string.Empty;
                tbx_date.Text = string.Empty;
                isEdit = true;
            }

            // The toolbar is mutually exclusive. New, edit, delete, import and export work only
            // while browsing. Save, cancel and the edit grid work only while editing.
            btn_new.IsEnabled = !isEdit;
            btn_edit.IsEnabled = !isEdit;
            btn_delete.IsEnabled = !isEdit;
            btn_save.IsEnabled = isEdit;
            btn_cancel.IsEnabled = isEdit;
            grd_edit.IsEnabled = isEdit;
            btn_imp.IsEnabled = !isEdit;
            btn_exp.IsEnabled = !isEdit;
        }

        /// <summary>
        /// Rebuilds the type combo in `DataList.jigtypeList` order, with each item holding the
        /// type's name and its id.
        /// </summary>
        private void RefreshJigTypeList()
        {
            cbx_type.Items.Clear();
            for (var i = 0; i < DataList.jigtypeList.Count; i++)
                cbx_type.Items.Add(new UserComboObject(DataList.jigtypeList[i].name, DataList.jigtypeList[i].id));
        }

        /// <summary>
        /// Rebuilds the name combo from `DataList.jigList`, keeping list order. A non-empty filter
        /// keeps only names containing it, using the ordinal-case `IndexOf(string)`, which is
        /// case-sensitive: filter "ab" keeps "slab" but not "SLAB". An empty filter keeps every
        /// jig.
        /// </summary>
        internal void RefreshJigList(string _filter)
        {
            var matches = true;
            cbx_name.Items.Clear();
            for (var i = 0; i < DataList.jigList.Count; i++)
            {
                // `matches` is recomputed for each jig, so a miss on one entry does not carry over
                // to the next.
                if (_filter.Length > 0)
                    matches = DataList.jigList[i].name.IndexOf(_filter) > -1;
                else
                    matches = true;

                if (matches)
                    cbx_name.Items.Add(new UserComboObject(DataList.jigList[i].name, DataList.jigList[i].id));
            }
        }

        /// <summary>
        /// The text is trimmed, so a filter of only spaces behaves like an empty one and lists
        /// every jig.
        /// </summary>
        private void tbx_filter_TextChanged(object sender, TextChangedEventArgs e)
        {
            var filter = tbx_filter.Text.Trim();
            RefreshJigList(filter);

            // When nothing matches, a placeholder item with id 0 is added. This means the combo
            // always has an entry at index 0 to select: the first match, or the placeholder.
            if (cbx_name.Items.Count == 0)
                cbx_name.Items.Add(new UserComboObject("NOT MATCHED", 0));

            cbx_name.SelectedIndex = 0;
        }

        // ==================== Data Loading ====================

        private void FillJigData()
        {
            // Type ids 1 to 14 map to fixed display strings. Any other id leaves `cbx_type.Text`
            // unchanged.
            switch (jig.jigtype_id)
            {
                case 1: cbx_type.Text = "Linear uniform"; break;
                case 2: cbx_type.Text = "Linear non uniform"; break;
                case 3: cbx_type.Text = "Circular uniform"; break;
                case 4: cbx_type.Text = "Circular non uniform"; break;
                case 5: cbx_type.Text = "Double circular uniform"; break;
                case 6: cbx_type.Text = "Double circular non uniform"; break;
                case 7: cbx_type.Text = "Circular MT"; break;
                case 8: cbx_type.Text = "Circular uniform multiple"; break;
                case 9: cbx_type.Text = "Double circular uniform multiple"; break;
                case 10: cbx_type.Text = "Circular non uniform multiple"; break;
                case 11: cbx_type.Text = "Triple circular uniform multiple"; break;
                case 12: cbx_type.Text = "Irregular non uniform"; break;
                case 13: cbx_type.Text = "Irregular non uniform multiple"; break;
                case 14: cbx_type.Text = "Circular MT non uniform"; break;
            }

            // Linear search for the item whose integer value equals `connector_id`; the first hit
            // wins. Items must be `UserComboObject` or the cast throws, and with no hit the
            // previous selection remains.
            for (var i = 0; i < cbx_connector.Items.Count; i++)
            {
                if (((UserComboObject)cbx_connector.Items[i]).getUserValue1ByInt == jig.connector_id)
                {
                    cbx_connector.SelectedIndex = i;
                    break;
                }
            }

            // Same search as for the connector, keyed on `ferrule_id`.
            for (var i = 0; i < cbx_ferrule.Items.Count; i++)
            {
                if (((UserComboObject)cbx_ferrule.Items[i]).getUserValue1ByInt == jig.ferrule_id)
                {
                    cbx_ferrule.SelectedIndex = i;
                    break;
                }
            }

            // The margin is shown with two decimals, so 1.456 displays as "1.46". `_apc_dir` is
            // used directly as the combo index.
            tbx_margin.Text = $"{jig.margin:F2}";
            cbx_apcdir.SelectedIndex = _apc_dir;

            // Only the group matching the jig type is written. Boxes of the other types keep
            // whatever they held before, which `ClearAllText` can blank. Positions use two
            // decimals, most diameters three, angle offsets two, and counts two digits (8 shows as
            // "08").
            switch (jig.jigtype_id)
            {
                case 1:
                    tbx_pos_x_1.Text = $"{jig.pos.X:F2}";
                    tbx_pos_y_1.Text = $"{jig.pos.Y:F2}";
                    tbx_x1f_1.Text = $"{jig.pos_x1f:F3}";
                    tbx_x2f_1.Text = $"{jig.pos_x2f:F3}";
                    tbx_y1f_1.Text = $"{jig.pos_y1f:F3}";
                    // For type 1, `dbl_spc` and `out_diam` are shown in the boxes named `x3f` and
                    // `x4f`.
                    tbx_x3f_1.Text = $"{jig.dbl_spc:F3}";
                    tbx_x4f_1.Text = $"{jig.out_diam:F3}";
                    break;
                case 2:
                    tbx_pos_x_2.Text = $"{jig.pos.X:F2}";
                    tbx_pos_y_2.Text = $"{jig.pos.Y:F2}";
                    tbx_x1f_2.Text = $"{jig.pos_x1f:F3}";
                    tbx_x2f_2.Text = $"{jig.pos_x2f:F3}";
                    tbx_y1f_2.Text = $"{jig.pos_y1f:F3}";
                    tbx_dbl_spc_2.Text = $"{jig.dbl_spc:F3}";
                    tbx_x3f_2.Text = $"{jig.out_diam:F3}";
                    tbx_x4f_2.Text = $"{jig.out_aoff:F3}";
                    break;
                case 3:
                    tbx_pos_x_3.Text = $"{jig.pos.X:F2}";
                    tbx_pos_y_3.Text = $"{jig.pos.Y:F2}";
                    tbx_out_diam_3.Text = $"{jig.out_diam:F3}";
                    tbx_out_aoff_3.Text = $"{jig.out_aoff:F2}";
                    tbx_out_cnt_3.Text = $"{jig.out_cnt:D2}";
                    break;
                case 4:
                    tbx_pos_x_4.Text = $"{jig.pos.X:F2}";
                    tbx_pos_y_4.Text = $"{jig.pos.Y:F2}";
                    tbx_out_diam_4.Text = $"{jig.out_diam:F3}";
                    // `out_alist` must not be null, since it is split on commas. Only exactly six
                    // parts fill the six boxes in order. A string with four commas gives five
                    // parts, and then all six boxes are blanked rather than partly filled.
                    var da = jig.out_alist.Split(',');
                    if (da.Length == 6)
                        for (var i = 0; i < 6; i++) out_alist_4[i].Text = $"{da[i]}";
                    else
                        for (var i = 0; i < 6; i++) out_alist_4[i].Text = string.Empty;
                    break;
                case 5:
                    tbx_pos_x_5.Text = $"{jig.pos.X:F2}";
                    tbx_pos_y_5.Text = $"{jig.pos.Y:F2}";
                    tbx_out_diam_5.Text = $"{jig.out_diam:F3}";
                    tbx_out_aoff_5.Text = $"{jig.out_aoff:F2}";
                    tbx_out_cnt_5.Text = $"{jig.out_cnt:D2}";
                    tbx_in_diam_5.Text = $"{jig.in_diam:F3}";
                    tbx_in_aoff_5.Text = $"{jig.in_aoff:F2}";
                    tbx_in_cnt_5.Text = $"{jig.in_cnt:D2}";
                    break;
                case 6:
                    tbx_pos_x_6.Text = $"{jig.pos.X:F2}";
                    tbx_pos_y_6.Text = $"{jig.pos.Y:F2}";
                    tbx_out_diam_6.Text = $"{jig.out_diam:F3}";
                    // Same all-or-nothing rule as type 4 for the outer list, which needs exactly
                    // six parts.
                    var oda = jig.out_alist.Split(',');
                    if (oda.Length == 6)
                        for (var i = 0; i < 6; i++) out_alist_6[i].Text = $"{oda[i]}";
                    else
                        for (var i = 0; i < 6; i++) out_alist_6[i].Text = string.Empty;

                    tbx_in_diam_6.Text = $"{jig.in_diam:F3}";
                    // The inner list needs exactly four parts, or all four inner boxes are
                    // blanked.
                    var ida = jig.in_alist.Split(',');
                    if (ida.Length == 4)
                        for (var i = 0; i < 4; i++) in_alist_6[i].Text = $"{ida[i]}";
                    else
                        for (var i = 0; i < 4; i++) in_alist_6[i].Text = string.Empty;
                    break;
                case 7:
                    tbx_pos_x_7.Text = $"{jig.pos.X:F2}";
                    tbx_pos_y_7.Text = $"{jig.pos.Y:F2}";
                    tbx_out_diam_7.Text = $"{jig.out_diam:F3}";
                    tbx_out_aoff_7.Text = $"{jig.out_aoff:F2}";
                    tbx_out_cnt_7.Text = $"{jig.out_cnt:D2}";
                    // `dbl_spc` is truncated to an integer and shown with two digits, so 3.7 shows
                    // as "03". The checkbox is ticked when `pos_x1f` truncates to non-zero: 0.5
                    // truncates to 0 and leaves it unticked.
                    tbx_dbl_spc_7.Text = $"{(int)jig.dbl_spc:D2}";
                    chbx_except4_7.IsChecked = ((int)jig.pos_x1f != 0);
                    break;
                case 8:
                    tbx_pos_x_8.Text = $"{jig.pos.X:F2}";
                    tbx_pos_y_8.Text = $"{jig.pos.Y:F2}";
                    tbx_out_diam_8.Text = $"{jig.out_diam:F3}";
                    tbx_out_aoff_8.Text = $"{jig.out_aoff:F2}";
                    tbx_out_cnt_8.Text = $"{jig.out_cnt:D2}";
                    tbx_y1f_8.Text = $"{jig.pos_y1f:F2}";
                    tbx_dbl_spc_8.Text = $"{jig.dbl_spc:F2}";
                    // The outer list is shown as one raw string. The inner list is parsed as an
                    // integer and used as a combo index; if parsing fails, `TryParse` yields 0 and
                    // the first item is selected.
                    tbx_out_alist_8.Text = jig.out_alist;
                    int.TryParse(jig.in_alist, out int i8);
                    cbx_in_alist_8.SelectedIndex = i8;
                    break;
                case 9:
                    tbx_pos_x_9.Text = $"{jig.pos.X:F2}";
                    tbx_pos_y_9.Text = $"{jig.pos.Y:F2}";
                    tbx_out_diam_9.Text = $"{jig.out_diam:F3}";
                    tbx_out_aoff_9.Text = $"{jig.out_aoff:F2}";
                    tbx_out_cnt_9.Text = $"{jig.out_cnt:D2}";
                    tbx_in_diam_9.Text = $"{jig.in_diam:F3}";
                    tbx_in_aoff_9.Text = $"{jig.in_aoff:F2}";
                    tbx_in_cnt_9.Text = $"{jig.in_cnt:D2}";
                    tbx_y1f_9.Text = $"{jig.pos_y1f:F2}";
                    tbx_dbl_spc_9.Text = $"{jig.dbl_spc:F2}";
                    // Same handling as type 8: raw outer list, inner list parsed to a combo index
                    // that defaults to 0.
                    tbx_out_alist_9.Text = jig.out_alist;
                    int.TryParse(jig.in_alist, out int i9);
                    cbx_in_alist_9.SelectedIndex = i9;
                    break;
                case 10:
                    tbx_pos_x_10.Text = $"{jig.pos.X:F2}";
                    tbx_pos_y_10.Text = $"{jig.pos.Y:F2}";
                    tbx_out_diam_10.Text = $"{jig.out_diam:F3}";
                    tbx_dbl_spc_10.Text = $"{jig.dbl_spc:F2}";
                    // Type 10 needs exactly five parts in each of its outer and inner lists,
                    // checked separately; a list with another count blanks only its own five
                    // boxes.
                    var oa10 = jig.out_alist.Split(',');
                    if (oa10.Length == 5)
                        for (var i = 0; i < 5; i++) out_alist_10[i].Text = $"{oa10[i]}";
                    else
                        for (var i = 0; i < 5; i++) out_alist_10[i].Text = string.Empty;

                    var ia10 = jig.in_alist.Split(',');
                    if (ia10.Length == 5)
                        for (var i = 0; i < 5; i++) in_alist_10[i].Text = $"{ia10[i]}";
                    else
                        for (var i = 0; i < 5; i++) in_alist_10[i].Text = string.Empty;
                    break;
                case 11:
                    tbx_pos_x_11.Text = $"{jig.pos.X:F2}";
                    tbx_pos_y_11.Text = $"{jig.pos.Y:F2}";
                    tbx_out_diam_11.Text = $"{jig.out_diam:F3}";
                    tbx_out_aoff_11.Text = $"{jig.out_aoff:F2}";
                    tbx_out_cnt_11.Text = $"{jig.out_cnt:D2}";
                    tbx_in_diam_11.Text = $"{jig.in_diam:F3}";
                    tbx_in_aoff_11.Text = $"{jig.in_aoff:F2}";
                    tbx_in_cnt_11.Text = $"{jig.in_cnt:D2}";
                    // Type 11 shows a third ring from `pos_x1f`, `pos_x2f` and the trimmed
                    // `description`. `description` must therefore be non-null for this type.
                    tbx_dp_diam_11.Text = $"{jig.pos_x1f:F3}";
                    tbx_dp_aoff_11.Text = $"{jig.pos_x2f:F2}";
                    tbx_dp_cnt_11.Text = $"{jig.description.Trim()}";
                    tbx_y1f_11.Text = $"{jig.pos_y1f:F2}";
                    tbx_dbl_spc_11.Text = $"{jig.dbl_spc:F2}";
                    tbx_out_alist_11.Text = jig.out_alist;
                    // As in types 8 and 9, a non-numeric inner list selects index 0.
                    int.TryParse(jig.in_alist, out int i11);
                    cbx_in_alist_11.SelectedIndex = i11;
                    break;
                case 12:
                    tbx_pos_x_12.Text = $"{jig.pos.X:F2}";
                    tbx_pos_y_12.Text = $"{jig.pos.Y:F2}";
                    tbx_dbl_spc_12.Text = $"{jig.dbl_spc:F2}";
                    var oa12 = jig.out_alist.Split(',');
                    // Type 12 expects 18 outer parts, 18 inner parts and 24 comma-separated parts
                    // in `description`. Each list is checked on its own, so a bad count blanks
                    // only that list's boxes.
                    if (oa12.Length == 18)
                        for (var i = 0; i < 18; i++) out_alist_12[i].Text = $"{oa12[i]}";
                    else
                        for (var i = 0; i < 18; i++) out_alist_12[i].Text = string.Empty;

                    var ia12 = jig.in_alist.Split(',');
                    if (ia12.Length == 18)
                        for (var i = 0; i < 18; i++) in_alist_12[i].Text = $"{ia12[i]}";
                    else
                        for (var i = 0; i < 18; i++) in_alist_12[i].Text = string.Empty;

                    var cb12 = jig.description.Split(',');
                    if (cb12.Length == 24)
                        for (var i = 0; i < 24; i++) cb_alist_12[i].Text = $"{cb12[i]}";
                    else
                        for (var i = 0; i < 24; i++) cb_alist_12[i].Text = string.Empty;
                    break;
                case 13:
                    tbx_pos_x_13.Text = $"{jig.pos.X:F2}";
                    tbx_pos_y_13.Text = $"{jig.pos.Y:F2}";
                    // `dbl_spc` is truncated and used as a combo index, so 1.9 selects index 1.
                    cbx_dbl_spc_13.SelectedIndex = (int)jig.dbl_spc;
                    tbx_x1f_13.Text = $"{jig.pos_x1f:F3}";
                    tbx_y1f_13.Text = $"{jig.pos_y1f:F3}";
                    var oa13 = jig.out_alist.Split(',');
                    // Type 13 expects 14 outer parts, 14 inner parts and 24 `description` parts,
                    // each all-or-nothing.
                    if (oa13.Length == 14)
                        for (var i = 0; i < 14; i++) out_alist_13[i].Text = $"{oa13[i]}";
                    else
                        for (var i = 0; i < 14; i++) out_alist_13[i].Text = string.Empty;

                    var ia13 = jig.in_alist.Split(',');
                    if (ia13.Length == 14)
                        for (var i = 0; i < 14; i++) in_alist_13[i].Text = $"{ia13[i]}";
                    else
                        for (var i = 0; i < 14; i++) in_alist_13[i].Text = string.Empty;

                    var cb13 = jig.description.Split(',');
                    if (cb13.Length == 24)
                        for (var i = 0; i < 24; i++) cb_alist_13[i].Text = $"{cb13[i]}";
                    else
                        for (var i = 0; i < 24; i++) cb_alist_13[i].Text = string.Empty;
                    break;
                case 14:
                    tbx_pos_x_14.Text = $"{jig.pos.X:F2}";
                    tbx_pos_y_14.Text = $"{jig.pos.Y:F2}";
                    tbx_out_diam_14.Text = $"{jig.out_diam:F3}";
                    // Same two-digit integer truncation of `dbl_spc` as type 7, and a six-part
                    // outer list as type 4.
                    tbx_dbl_spc_14.Text = $"{(int)jig.dbl_spc:D2}";
                    var oa14 = jig.out_alist.Split(',');
                    if (oa14.Length == 6)
                        for (var i = 0; i < 6; i++) out_alist_14[i].Text = $"{oa14[i]}";
                    else
                        for (var i = 0; i < 6; i++) out_alist_14[i].Text = string.Empty;
                    break;
            }

            // The last-change user and date are copied for every type, after the type-specific
            // group.
            tbx_user.Text = jig.chg_user;
            tbx_date.Text = jig.chg_date;

            // The boxes are filled first, then the jig is redrawn, then its ports are rebound.
            jigView.DisplayJig(jig, true, false);
            UpdatePortList();
        }

        /// <summary>
        /// Blanks the per-type box groups and the array-backed boxes at their fixed sizes. The
        /// inner-list combos of types 8, 9 and 11 and the spacing combo of type 13 are reset to
        /// index 0 rather than emptied.
        /// </summary>
        private void ClearAllText()
        {
            tbx_pos_x_1.Text = string.Empty;
            tbx_pos_y_1.Text = string.Empty;
            tbx_x1f_1.Text = string.Empty;
            tbx_x2f_1.Text = string.Empty;
            tbx_y1f_1.Text = string.Empty;
            tbx_x3f_1.Text = string.Empty;
            tbx_x4f_1.Text = string.Empty;

            tbx_pos_x_2.Text = string.Empty;
            tbx_pos_y_2.Text = string.Empty;
            tbx_x1f_2.Text = string.Empty;
            tbx_x2f_2.Text = string.Empty;
            tbx_y1f_2.Text = string.Empty;
            tbx_dbl_spc_2.Text = string.Empty;

            tbx_pos_x_3.Text = string.Empty;
            tbx_pos_y_3.Text = string.Empty;
            tbx_out_diam_3.Text = string.Empty;
            tbx_out_aoff_3.Text = string.Empty;
            tbx_out_cnt_3.Text = string.Empty;

            tbx_pos_x_4.Text = string.Empty;
            tbx_pos_y_4.Text = string.Empty;
            tbx_out_diam_4.Text = string.Empty;
            for (var i = 0; i < 6; i++) out_alist_4[i].Text = string.Empty;

            tbx_pos_x_5.Text = string.Empty;
            tbx_pos_y_5.Text = string.Empty;
            tbx_out_diam_5.Text = string.Empty;
            tbx_out_aoff_5.Text = string.Empty;
            tbx_out_cnt_5.Text = string.Empty;
            tbx_in_diam_5.Text = string.Empty;
            tbx_in_aoff_5.Text = string.Empty;
            tbx_in_cnt_5.Text = string.Empty;

            tbx_pos_x_6.Text = string.Empty;
            tbx_pos_y_6.Text = string.Empty;
            tbx_out_diam_6.Text = string.Empty;
            for (var i = 0; i < 6; i++) out_alist_6[i].Text = string.Empty;
            tbx_in_diam_6.Text = string.Empty;
            for (var i = 0; i < 4; i++) in_alist_6[i].Text = string.Empty;

            tbx_pos_x_7.Text = string.Empty;
            tbx_pos_y_7.Text = string.Empty;
            tbx_out_diam_7.Text = string.Empty;
            tbx_out_aoff_7.Text = string.Empty;
            tbx_out_cnt_7.Text = string.Empty;
            tbx_dbl_spc_7.Text = string.Empty;

            tbx_pos_x_8.Text = string.Empty;
            tbx_pos_y_8.Text = string.Empty;
            tbx_out_diam_8.Text = string.Empty;
            tbx_out_aoff_8.Text = string.Empty;
            tbx_out_cnt_8.Text = string.Empty;
            tbx_y1f_8.Text = string.Empty;
            tbx_dbl_spc_8.Text = string.Empty;
            tbx_out_alist_8.Text = string.Empty;
            cbx_in_alist_8.SelectedIndex = 0;

            tbx_pos_x_9.Text = string.Empty;
            tbx_pos_y_9.Text = string.Empty;
            tbx_out_diam_9.Text = string.Empty;
            tbx_out_aoff_9.Text = string.Empty;
            tbx_out_cnt_9.Text = string.Empty;
            tbx_in_diam_9.Text = string.Empty;
            tbx_in_aoff_9.Text = string.Empty;
            tbx_in_cnt_9.Text = string.Empty;
            tbx_y1f_9.Text = string.Empty;
            tbx_dbl_spc_9.Text = string.Empty;
            tbx_out_alist_9.Text = string.Empty;
            cbx_in_alist_9.SelectedIndex = 0;

            tbx_pos_x_10.Text = string.Empty;
            tbx_pos_y_10.Text = string.Empty;
            tbx_out_diam_10.Text = string.Empty;
            tbx_dbl_spc_10.Text = string.Empty;
            for (var i = 0; i < 5; i++) out_alist_10[i].Text = string.Empty;
            for (var i = 0; i < 5; i++) in_alist_10[i].Text = string.Empty;

            tbx_pos_x_11.Text = string.Empty;
            tbx_pos_y_11.Text = string.Empty;
            tbx_out_diam_11.Text = string.Empty;
            tbx_out_aoff_11.Text = string.Empty;
            tbx_out_cnt_11.Text = string.Empty;
            tbx_in_diam_11.Text = string.Empty;
            tbx_in_aoff_11.Text = string.Empty;
            tbx_in_cnt_11.Text = string.Empty;
            tbx_dp_diam_11.Text = string.Empty;
            tbx_dp_aoff_11.Text = string.Empty;
            tbx_dp_cnt_11.Text = string.Empty;
            tbx_y1f_11.Text = string.Empty;
            tbx_dbl_spc_11.Text = string.Empty;
            tbx_out_alist_11.Text = string.Empty;
            cbx_in_alist_11.SelectedIndex = 0;

            tbx_pos_x_12.Text = string.Empty;
            tbx_pos_y_12.Text = string.Empty;
            tbx_dbl_spc_12.Text = string.Empty;
            for (var i = 0; i < 18; i++) out_alist_12[i].Text = string.Empty;
            for (var i = 0; i < 18; i++) in_alist_12[i].Text = string.Empty;
            for (var i = 0; i < 24; i++) cb_alist_12[i].Text = string.Empty;

            tbx_pos_x_13.Text = string.Empty;
            tbx_pos_y_13.Text = string.Empty;
            cbx_dbl_spc_13.SelectedIndex = 0;
            tbx_x1f_13.Text = string.Empty;
            tbx_y1f_13.Text = string.Empty;
            for (var i = 0; i < 14; i++) out_alist_13[i].Text = string.Empty;
            for (var i = 0; i < 14; i++) in_alist_13[i].Text = string.Empty;
            for (var i = 0; i < 24; i++) cb_alist_13[i].Text = string.Empty;

            tbx_pos_x_14.Text = string.Empty;
            tbx_pos_y_14.Text = string.Empty;
            tbx_out_diam_14.Text = string.Empty;
            tbx_dbl_spc_14.Text = string.Empty;
            for (var i = 0; i < 6; i++) out_alist_14[i].Text = string.Empty;
        }

        /// <summary>
        /// Types 1 and 2 list their ports in `lv_point`, and every other type uses `lv_point2`.
        /// </summary>
        private void UpdatePortList()
        {
            switch (jig.jigtype_id)
            {
                case 1:
                case 2:
                    // Setting `ItemsSource` to null first makes the ListView reload, even when the
                    // same `portList` instance is assigned again after the jig changed.
                    lv_point.ItemsSource = null;
                    lv_point.ItemsSource = jig.portList;
                    break;
                default:
                    lv_point2.ItemsSource = null;
                    lv_point2.ItemsSource = jig.portList;
                    break;
            }
        }
    }
}
