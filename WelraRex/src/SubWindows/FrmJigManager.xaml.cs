/*
 * Stores the holder being edited in the shared `jig` field in a MySQL database, and moves holders
 * in and out of JSON files. SaveJig calls the insert_jig procedure with only the geometry values
 * its holder type uses, then inserts one TB_JIG_SUB row per port under the id the procedure
 * returns. UpdateJig rewrites every column of the selected row and its port rows in place, and
 * DeleteJig flags the holder and its products as no longer in use. Update, delete and export find
 * their row through DataList.jigList[_pre_idx], so _pre_idx must point at the selected holder
 * first. Import remaps the holder type by name, fills `jig`, reuses SaveJig and then reloads the
 * lists and combo boxes.
 */
using SolvoDor.Data;
using System;
using System.Windows;
using System.Windows.Controls;

namespace WelraRex.SubWindows
{
    /// <summary>
    /// FrmJigManager.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class FrmJigManager : UserControl
    {
        /// <summary>
        /// Inserts the holder held in `jig` as a new row. For type ids 1 to 14, each of the 23
        /// placeholders in the CALL gets a value, and fields the type doesn't use are sent as null.
        /// Decimal fields go as fixed-point strings: for example pos.X 12.3456 becomes "12.35"
        /// under F2, and out_diam 0.1254 becomes "0.125" under F3. Any error, including a result
        /// that isn't a number, ends in a message box, so no exception leaves the method.
        /// </summary>
        private void SaveJig()
        {
            try
            {
                MySqlConnector.MySqlCommand mscmd = new();
                mscmd.Parameters.Clear();
                // The placeholders are positional arguments of insert_jig. Their order in this
                // text, not the order of the AddWithValue calls below, decides which procedure
                // argument each value fills.
                mscmd.CommandText = "CALL insert_jig(@NAME, @JIGTYPE_ID, @CONNECTOR_ID, @FERRULE_ID, @PORT_CNT, @POS_X, @POS_Y, @POS_X1F, " +
                                    "@POS_X2F, @POS_Y1F, @DBL_SPC, @OUT_DIAM, @OUT_CNT, @OUT_AOFF, @OUT_ALIST, @IN_DIAM, @IN_CNT, @IN_AOFF, @IN_ALIST, " +
                                    "@MARGIN, @DESCRIPTION, @EDITABLE, @CHG_ID);";

                // These five values are bound for every holder type. Only the geometry values
                // below depend on jigtype_id.
                mscmd.Parameters.AddWithValue("NAME", jig.name);
                mscmd.Parameters.AddWithValue("JIGTYPE_ID", jig.jigtype_id);
                mscmd.Parameters.AddWithValue("CONNECTOR_ID", jig.connector_id);
                mscmd.Parameters.AddWithValue("FERRULE_ID", jig.ferrule_id);
                mscmd.Parameters.AddWithValue("PORT_CNT", jig.port_cnt);

                // Each case binds the 15 geometry placeholders: the fields its type uses get
                // values and the rest get null. A type id outside 1 to 14 adds no geometry
                // parameters at all.
                switch (jig.jigtype_id)
                {
                    // Type 1 uses the position, the three offset fields, spacing and outer
                    // diameter. X1F, X2F and the spacing keep three decimals, while Y1F keeps two.
                    case 1:
                        mscmd.Parameters.AddWithValue("POS_X", $"{jig.pos.X:F2}");
                        mscmd.Parameters.AddWithValue("POS_Y", $"{jig.pos.Y:F2}");
                        mscmd.Parameters.AddWithValue("POS_X1F", $"{jig.pos_x1f:F3}");
                        mscmd.Parameters.AddWithValue("POS_X2F", $"{jig.pos_x2f:F3}");
                        mscmd.Parameters.AddWithValue("POS_Y1F", $"{jig.pos_y1f:F2}");
                        mscmd.Parameters.AddWithValue("DBL_SPC", $"{jig.dbl_spc:F3}");
                        mscmd.Parameters.AddWithValue("OUT_DIAM", $"{jig.out_diam:F3}");
                        mscmd.Parameters.AddWithValue("MARGIN", $"{jig.margin:F2}");

                        mscmd.Parameters.AddWithValue("OUT_CNT", null);
                        mscmd.Parameters.AddWithValue("OUT_AOFF", null);
                        mscmd.Parameters.AddWithValue("OUT_ALIST", null);
                        mscmd.Parameters.AddWithValue("IN_DIAM", null);
                        mscmd.Parameters.AddWithValue("IN_CNT", null);
                        mscmd.Parameters.AddWithValue("IN_AOFF", null);
                        mscmd.Parameters.AddWithValue("IN_ALIST", null);
                        break;
                    // Type 2 binds the same fields as type 1 plus out_aoff, and rounds the offsets
                    // and spacing to two decimals instead of three.
                    case 2:
                        mscmd.Parameters.AddWithValue("POS_X", $"{jig.pos.X:F2}");
                        mscmd.Parameters.AddWithValue("POS_Y", $"{jig.pos.Y:F2}");
                        mscmd.Parameters.AddWithValue("POS_X1F", $"{jig.pos_x1f:F2}");
                        mscmd.Parameters.AddWithValue("POS_X2F", $"{jig.pos_x2f:F2}");
                        mscmd.Parameters.AddWithValue("POS_Y1F", $"{jig.pos_y1f:F2}");
                        mscmd.Parameters.AddWithValue("MARGIN", $"{jig.margin:F2}");
                        mscmd.Parameters.AddWithValue("DBL_SPC", $"{jig.dbl_spc:F2}");
                        mscmd.Parameters.AddWithValue("OUT_DIAM", $"{jig.out_diam:F2}");
                        mscmd.Parameters.AddWithValue("OUT_AOFF", $"{jig.out_aoff:F2}");

                        mscmd.Parameters.AddWithValue("OUT_CNT", null);
                        mscmd.Parameters.AddWithValue("OUT_ALIST", null);
                        mscmd.Parameters.AddWithValue("IN_DIAM", null);
                        mscmd.Parameters.AddWithValue("IN_CNT", null);
                        mscmd.Parameters.AddWithValue("IN_AOFF", null);
                        mscmd.Parameters.AddWithValue("IN_ALIST", null);
                        break;
                    // Type 3 describes only an outer ring: diameter, count and offset, with no
                    // offset fields or spacing.
                    case 3:
                        mscmd.Parameters.AddWithValue("POS_X", $"{jig.pos.X:F2}");
                        mscmd.Parameters.AddWithValue("POS_Y", $"{jig.pos.Y:F2}");
                        mscmd.Parameters.AddWithValue("MARGIN", $"{jig.margin:F2}");
                        mscmd.Parameters.AddWithValue("OUT_DIAM", $"{jig.out_diam:F3}");
                        mscmd.Parameters.AddWithValue("OUT_CNT", jig.out_cnt);
                        mscmd.Parameters.AddWithValue("OUT_AOFF", $"{jig.out_aoff:F2}");

                        mscmd.Parameters.AddWithValue("POS_X1F", null);
                        mscmd.Parameters.AddWithValue("POS_X2F", null);
                        mscmd.Parameters.AddWithValue("POS_Y1F", null);
                        mscmd.Parameters.AddWithValue("DBL_SPC", null);
                        mscmd.Parameters.AddWithValue("OUT_ALIST", null);
                        mscmd.Parameters.AddWithValue("IN_DIAM", null);
                        mscmd.Parameters.AddWithValue("IN_CNT", null);
                        mscmd.Parameters.AddWithValue("IN_AOFF", null);
                        mscmd.Parameters.AddWithValue("IN_ALIST", null);
                        break;
                    // Type 4 is like type 3 but sends the outer list out_alist in place of
                    // out_aoff.
                    case 4:
                        mscmd.Parameters.AddWithValue("POS_X", $"{jig.pos.X:F2}");
                        mscmd.Parameters.AddWithValue("POS_Y", $"{jig.pos.Y:F2}");
                        mscmd.Parameters.AddWithValue("MARGIN", $"{jig.margin:F2}");
                        mscmd.Parameters.AddWithValue("OUT_DIAM", $"{jig.out_diam:F3}");
                        mscmd.Parameters.AddWithValue("OUT_CNT", jig.out_cnt);
                        mscmd.Parameters.AddWithValue("OUT_ALIST", jig.out_alist);

                        mscmd.Parameters.AddWithValue("POS_X1F", null);
                        mscmd.Parameters.AddWithValue("POS_X2F", null);
                        mscmd.Parameters.AddWithValue("POS_Y1F", null);
                        mscmd.Parameters.AddWithValue("DBL_SPC", null);
                        mscmd.Parameters.AddWithValue("OUT_AOFF", null);
                        mscmd.Parameters.AddWithValue("IN_DIAM", null);
                        mscmd.Parameters.AddWithValue("IN_CNT", null);
                        mscmd.Parameters.AddWithValue("IN_AOFF", null);
                        mscmd.Parameters.AddWithValue("IN_ALIST", null);
                        break;
                    // Type 5 adds an inner ring to type 3: inner diameter, count and offset, with
                    // both lists left null.
                    case 5:
                        mscmd.Parameters.AddWithValue("POS_X", $"{jig.pos.X:F2}");
                        mscmd.Parameters.AddWithValue("POS_Y", $"{jig.pos.Y:F2}");
                        mscmd.Parameters.AddWithValue("MARGIN", $"{jig.margin:F2}");
                        mscmd.Parameters.AddWithValue("OUT_DIAM", $"{jig.out_diam:F3}");
                        mscmd.Parameters.AddWithValue("OUT_CNT", jig.out_cnt);
                        mscmd.Parameters.AddWithValue("OUT_AOFF", $"{jig.out_aoff:F2}");
                        mscmd.Parameters.AddWithValue("IN_DIAM", $"{jig.in_diam:F3}");
                        mscmd.Parameters.AddWithValue("IN_CNT", jig.in_cnt);
                        mscmd.Parameters.AddWithValue("IN_AOFF", $"{jig.in_aoff:F2}");

                        mscmd.Parameters.AddWithValue("POS_X1F", null);
                        mscmd.Parameters.AddWithValue("POS_X2F", null);
                        mscmd.Parameters.AddWithValue("POS_Y1F", null);
                        mscmd.Parameters.AddWithValue("DBL_SPC", null);
                        mscmd.Parameters.AddWithValue("OUT_ALIST", null);
                        mscmd.Parameters.AddWithValue("IN_ALIST", null);
                        break;
                    // Type 6 is the list form of type 5: out_alist and in_alist are sent and both
                    // ring offsets are null.
                    case 6:
                        mscmd.Parameters.AddWithValue("POS_X", $"{jig.pos.X:F2}");
                        mscmd.Parameters.AddWithValue("POS_Y", $"{jig.pos.Y:F2}");
                        mscmd.Parameters.AddWithValue("MARGIN", $"{jig.margin:F2}");
                        mscmd.Parameters.AddWithValue("OUT_DIAM", $"{jig.out_diam:F3}");
                        mscmd.Parameters.AddWithValue("OUT_CNT", jig.out_cnt);
                        mscmd.Parameters.AddWithValue("OUT_ALIST", jig.out_alist);
                        mscmd.Parameters.AddWithValue("IN_DIAM", $"{jig.in_diam:F3}");
                        mscmd.Parameters.AddWithValue("IN_CNT", jig.in_cnt);
                        mscmd.Parameters.AddWithValue("IN_ALIST", jig.in_alist);

                        mscmd.Parameters.AddWithValue("POS_X1F", null);
                        mscmd.Parameters.AddWithValue("POS_X2F", null);
                        mscmd.Parameters.AddWithValue("POS_Y1F", null);
                        mscmd.Parameters.AddWithValue("DBL_SPC", null);
                        mscmd.Parameters.AddWithValue("OUT_AOFF", null);
                        mscmd.Parameters.AddWithValue("IN_AOFF", null);
                        break;
                    // Type 7 binds the outer ring with offset, plus the spacing and X1F cut to
                    // whole numbers.
                    case 7:
                        mscmd.Parameters.AddWithValue("POS_X", $"{jig.pos.X:F2}");
                        mscmd.Parameters.AddWithValue("POS_Y", $"{jig.pos.Y:F2}");
                        mscmd.Parameters.AddWithValue("MARGIN", $"{jig.margin:F2}");
                        // The (int) cast drops the fraction rather than rounding, so 3.9 is sent
                        // as "3". Below, POS_X1F gets the same cast but goes as an int, not a
                        // string.
                        mscmd.Parameters.AddWithValue("DBL_SPC", $"{(int)jig.dbl_spc}");
                        mscmd.Parameters.AddWithValue("OUT_DIAM", $"{jig.out_diam:F3}");
                        mscmd.Parameters.AddWithValue("OUT_CNT", jig.out_cnt);
                        mscmd.Parameters.AddWithValue("OUT_AOFF", $"{jig.out_aoff:F2}");
                        mscmd.Parameters.AddWithValue("POS_X1F", (int)jig.pos_x1f);

                        mscmd.Parameters.AddWithValue("POS_X2F", null);
                        mscmd.Parameters.AddWithValue("POS_Y1F", null);
                        mscmd.Parameters.AddWithValue("OUT_ALIST", null);
                        mscmd.Parameters.AddWithValue("IN_DIAM", null);
                        mscmd.Parameters.AddWithValue("IN_CNT", null);
                        mscmd.Parameters.AddWithValue("IN_AOFF", null);
                        mscmd.Parameters.AddWithValue("IN_ALIST", null);
                        break;
                    // Type 8 binds the outer ring with offset, Y1F, spacing and both lists, but no
                    // inner ring values.
                    case 8:
                        mscmd.Parameters.AddWithValue("POS_X", $"{jig.pos.X:F2}");
                        mscmd.Parameters.AddWithValue("POS_Y", $"{jig.pos.Y:F2}");
                        mscmd.Parameters.AddWithValue("MARGIN", $"{jig.margin:F2}");
                        mscmd.Parameters.AddWithValue("OUT_DIAM", $"{jig.out_diam:F3}");
                        mscmd.Parameters.AddWithValue("OUT_CNT", jig.out_cnt);
                        mscmd.Parameters.AddWithValue("OUT_AOFF", $"{jig.out_aoff:F2}");
                        mscmd.Parameters.AddWithValue("POS_Y1F", $"{jig.pos_y1f:F2}");
                        mscmd.Parameters.AddWithValue("DBL_SPC", $"{jig.dbl_spc:F2}");
                        mscmd.Parameters.AddWithValue("OUT_ALIST", jig.out_alist);
                        mscmd.Parameters.AddWithValue("IN_ALIST", jig.in_alist);

                        mscmd.Parameters.AddWithValue("POS_X1F", null);
                        mscmd.Parameters.AddWithValue("POS_X2F", null);
                        mscmd.Parameters.AddWithValue("IN_DIAM", null);
                        mscmd.Parameters.AddWithValue("IN_CNT", null);
                        mscmd.Parameters.AddWithValue("IN_AOFF", null);
                        break;
                    // Type 9 sends every geometry value except X1F and X2F: both rings with their
                    // offsets, Y1F, spacing and both lists.
                    case 9:
                        mscmd.Parameters.AddWithValue("POS_X", $"{jig.pos.X:F2}");
                        mscmd.Parameters.AddWithValue("POS_Y", $"{jig.pos.Y:F2}");
                        mscmd.Parameters.AddWithValue("MARGIN", $"{jig.margin:F2}");
                        mscmd.Parameters.AddWithValue("OUT_DIAM", $"{jig.out_diam:F3}");
                        mscmd.Parameters.AddWithValue("OUT_CNT", jig.out_cnt);
                        mscmd.Parameters.AddWithValue("OUT_AOFF", $"{jig.out_aoff:F2}");
                        mscmd.Parameters.AddWithValue("IN_DIAM", $"{jig.in_diam:F3}");
                        mscmd.Parameters.AddWithValue("IN_CNT", jig.in_cnt);
                        mscmd.Parameters.AddWithValue("IN_AOFF", $"{jig.in_aoff:F2}");
                        mscmd.Parameters.AddWithValue("POS_Y1F", $"{jig.pos_y1f:F2}");
                        mscmd.Parameters.AddWithValue("DBL_SPC", $"{jig.dbl_spc:F2}");
                        mscmd.Parameters.AddWithValue("OUT_ALIST", jig.out_alist);
                        mscmd.Parameters.AddWithValue("IN_ALIST", jig.in_alist);

                        mscmd.Parameters.AddWithValue("POS_X1F", null);
                        mscmd.Parameters.AddWithValue("POS_X2F", null);
                        break;
                    // Type 10 binds the outer diameter and count, the spacing and both lists, with
                    // no ring offsets and no inner ring.
                    case 10:
                        mscmd.Parameters.AddWithValue("POS_X", $"{jig.pos.X:F2}");
                        mscmd.Parameters.AddWithValue("POS_Y", $"{jig.pos.Y:F2}");
                        mscmd.Parameters.AddWithValue("MARGIN", $"{jig.margin:F2}");
                        mscmd.Parameters.AddWithValue("OUT_DIAM", $"{jig.out_diam:F3}");
                        mscmd.Parameters.AddWithValue("DBL_SPC", $"{jig.dbl_spc:F2}");
                        mscmd.Parameters.AddWithValue("OUT_CNT", jig.out_cnt);
                        mscmd.Parameters.AddWithValue("OUT_ALIST", jig.out_alist);
                        mscmd.Parameters.AddWithValue("IN_ALIST", jig.in_alist);

                        mscmd.Parameters.AddWithValue("POS_X1F", null);
                        mscmd.Parameters.AddWithValue("POS_X2F", null);
                        mscmd.Parameters.AddWithValue("POS_Y1F", null);
                        mscmd.Parameters.AddWithValue("OUT_AOFF", null);
                        mscmd.Parameters.AddWithValue("IN_AOFF", null);
                        mscmd.Parameters.AddWithValue("IN_DIAM", null);
                        mscmd.Parameters.AddWithValue("IN_CNT", null);
                        break;
                    // Type 11 binds all 15 geometry values. pos_x1f and pos_x2f are passed as
                    // their raw values, not as formatted strings.
                    case 11:
                        mscmd.Parameters.AddWithValue("POS_X", $"{jig.pos.X:F2}");
                        mscmd.Parameters.AddWithValue("POS_Y", $"{jig.pos.Y:F2}");
                        mscmd.Parameters.AddWithValue("MARGIN", $"{jig.margin:F2}");
                        mscmd.Parameters.AddWithValue("OUT_DIAM", $"{jig.out_diam:F3}");
                        mscmd.Parameters.AddWithValue("OUT_CNT", jig.out_cnt);
                        mscmd.Parameters.AddWithValue("OUT_AOFF", $"{jig.out_aoff:F2}");
                        mscmd.Parameters.AddWithValue("IN_DIAM", $"{jig.in_diam:F3}");
                        mscmd.Parameters.AddWithValue("IN_CNT", jig.in_cnt);
                        mscmd.Parameters.AddWithValue("IN_AOFF", $"{jig.in_aoff:F2}");
                        mscmd.Parameters.AddWithValue("POS_X1F", jig.pos_x1f);
                        mscmd.Parameters.AddWithValue("POS_X2F", jig.pos_x2f);
                        mscmd.Parameters.AddWithValue("POS_Y1F", $"{jig.pos_y1f:F2}");
                        mscmd.Parameters.AddWithValue("DBL_SPC", $"{jig.dbl_spc:F2}");
                        mscmd.Parameters.AddWithValue("OUT_ALIST", jig.out_alist);
                        mscmd.Parameters.AddWithValue("IN_ALIST", jig.in_alist);
                        break;

                    // Type 12 has no rings: only the position, margin, spacing and the two lists.
                    case 12:
                        mscmd.Parameters.AddWithValue("POS_X", $"{jig.pos.X:F2}");
                        mscmd.Parameters.AddWithValue("POS_Y", $"{jig.pos.Y:F2}");
                        mscmd.Parameters.AddWithValue("MARGIN", $"{jig.margin:F2}");
                        mscmd.Parameters.AddWithValue("DBL_SPC", $"{jig.dbl_spc:F2}");
                        mscmd.Parameters.AddWithValue("OUT_ALIST", jig.out_alist);
                        mscmd.Parameters.AddWithValue("IN_ALIST", jig.in_alist);

                        mscmd.Parameters.AddWithValue("POS_X1F", null);
                        mscmd.Parameters.AddWithValue("POS_X2F", null);
                        mscmd.Parameters.AddWithValue("POS_Y1F", null);
                        mscmd.Parameters.AddWithValue("OUT_DIAM", null);
                        mscmd.Parameters.AddWithValue("OUT_CNT", null);
                        mscmd.Parameters.AddWithValue("OUT_AOFF", null);
                        mscmd.Parameters.AddWithValue("IN_AOFF", null);
                        mscmd.Parameters.AddWithValue("IN_DIAM", null);
                        mscmd.Parameters.AddWithValue("IN_CNT", null);
                        break;

                    // Type 13 binds the spacing cut to an integer, both lists, and X1F and Y1F
                    // with three decimals.
                    case 13:
                        mscmd.Parameters.AddWithValue("POS_X", $"{jig.pos.X:F2}");
                        mscmd.Parameters.AddWithValue("POS_Y", $"{jig.pos.Y:F2}");
                        mscmd.Parameters.AddWithValue("MARGIN", $"{jig.margin:F2}");
                        mscmd.Parameters.AddWithValue("DBL_SPC", $"{(int)jig.dbl_spc}");
                        mscmd.Parameters.AddWithValue("OUT_ALIST", jig.out_alist);
                        mscmd.Parameters.AddWithValue("IN_ALIST", jig.in_alist);
                        mscmd.Parameters.AddWithValue("POS_X1F", $"{jig.pos_x1f:F3}");
                        mscmd.Parameters.AddWithValue("POS_Y1F", $"{jig.pos_y1f:F3}");

                        mscmd.Parameters.AddWithValue("POS_X2F", null);
                        mscmd.Parameters.AddWithValue("OUT_DIAM", null);
                        mscmd.Parameters.AddWithValue("OUT_CNT", null);
                        mscmd.Parameters.AddWithValue("OUT_AOFF", null);
                        mscmd.Parameters.AddWithValue("IN_AOFF", null);
                        mscmd.Parameters.AddWithValue("IN_DIAM", null);
                        mscmd.Parameters.AddWithValue("IN_CNT", null);
                        break;

                    // Type 14 binds the outer ring with its list and the spacing cut to an
                    // integer, as in type 7.
                    case 14:
                        mscmd.Parameters.AddWithValue("POS_X", $"{jig.pos.X:F2}");
                        mscmd.Parameters.AddWithValue("POS_Y", $"{jig.pos.Y:F2}");
                        mscmd.Parameters.AddWithValue("MARGIN", $"{jig.margin:F2}");
                        mscmd.Parameters.AddWithValue("DBL_SPC", $"{(int)jig.dbl_spc}");
                        mscmd.Parameters.AddWithValue("OUT_DIAM", $"{jig.out_diam:F3}");
                        mscmd.Parameters.AddWithValue("OUT_CNT", jig.out_cnt);
                        mscmd.Parameters.AddWithValue("OUT_ALIST", jig.out_alist);

                        mscmd.Parameters.AddWithValue("POS_X1F", null);
                        mscmd.Parameters.AddWithValue("POS_X2F", null);
                        mscmd.Parameters.AddWithValue("POS_Y1F", null);
                        mscmd.Parameters.AddWithValue("OUT_AOFF", null);
                        mscmd.Parameters.AddWithValue("IN_DIAM", null);
                        mscmd.Parameters.AddWithValue("IN_CNT", null);
                        mscmd.Parameters.AddWithValue("IN_AOFF", null);
                        mscmd.Parameters.AddWithValue("IN_ALIST", null);
                        break;
                    default:
                        break;
                }

                // These three values are bound for every type. EDITABLE is the char 'Y' for
                // holders saved here, and CHG_ID is Appenv._user_id as a string.
                mscmd.Parameters.AddWithValue("DESCRIPTION", jig.description);
                mscmd.Parameters.AddWithValue("EDITABLE", 'Y');
                mscmd.Parameters.AddWithValue("CHG_ID", $"{Appenv._user_id}");

                // The procedure's one result value is parsed as the new holder's id. A null or
                // non-numeric result throws and lands in the catch below, and 0 or less is treated
                // as a failed insert.
                int nJig = int.Parse(DBConnection.ExecuteQueryR1(mscmd));
                if (nJig > 0)
                {
                    // Port rows are numbered SEQ 1 to Count in portList order, so portList[0]
                    // becomes SEQ 1. UpdateJig finds rows by the same numbering.
                    for (int i = 0; i < jig.portList.Count; i++)
                    {
                        // The same command object is reused, so clearing it leaves only this
                        // port's six values bound and drops the procedure parameters.
                        mscmd.Parameters.Clear();
                        // There is no column list, so the six values must match the column order
                        // of TB_JIG_SUB.
                        mscmd.CommandText = "INSERT INTO TB_JIG_SUB VALUES(@JIG_ID, @SEQ, @PORT, @POS_X, @POS_Y, @REF_VAL);";
                        mscmd.Parameters.AddWithValue("JIG_ID", nJig);
                        mscmd.Parameters.AddWithValue("SEQ", i + 1);
                        mscmd.Parameters.AddWithValue("PORT", jig.portList[i].port);

                        switch (jig.jigtype_id)
                        {
                            case 1:
                            case 2:
                                mscmd.Parameters.AddWithValue("POS_X", jig.portList[i].pos_x);
                                mscmd.Parameters.AddWithValue("POS_Y", jig.portList[i].pos_y);
                                mscmd.Parameters.AddWithValue("REF_VAL", jig.portList[i].ref_val);
                                break;
                            default:
                                mscmd.Parameters.AddWithValue("POS_X", jig.portList[i].pos_x);
                                mscmd.Parameters.AddWithValue("POS_Y", jig.portList[i].pos_y);
                                mscmd.Parameters.AddWithValue("REF_VAL", jig.portList[i].ref_val);
                                break;
                        }

                        // Each port is sent as its own call. The loop stops at the first call that
                        // returns false, so the ports after it are not sent.
                        bool result = DBConnection.ExecuteNonQueryTRAN(mscmd);
                        if (!result)
                        {
                            MessageBox.Show("Error occured..");
                            break;
                        }
                    }
                }
                else
                {
                    // Reached when the returned id is 0 or negative. No port rows are written
                    // then.
                    MessageBox.Show("[NEW] Error occurred in saving.");
                }

                return;
            }
            catch (Exception e)
            {
                // Interpolation calls Exception.ToString, so the message shows the type, the text
                // and the stack trace.
                MessageBox.Show($"{e}");
                return;
            }
        }

        // the holder keeps its ports: its data and the positions of its ports are updated
        private void UpdateJig()
        {
            // Unlike SaveJig, this writes every column whatever the holder type, so fields the
            // type doesn't use are stored from whatever `jig` holds rather than as null.
            try
            {
                // The row id comes from the list entry at _pre_idx, while every new value comes
                // from `jig`, so both must refer to the same holder. An index out of range throws
                // and is reported by the catch.
                int id = DataList.jigList[_pre_idx].id;
                MySqlConnector.MySqlCommand mscmd = new();
                // Because of the USE_YN = 'Y' condition, a holder already flagged by DeleteJig
                // matches no row. CHG_DATE is set by the server's NOW(), not by a client value.
                mscmd.CommandText = "UPDATE TB_JIG SET NAME = @NAME, JIGTYPE_ID = @JIGTYPE_ID, CONNECTOR_ID = @CONNECTOR_ID, FERRULE_ID = @FERRULE_ID, " +
                                    "PORT_CNT = @PORT_CNT, POS_X = @POS_X, POS_Y = @POS_Y, POS_X1F = @POS_X1F, POS_X2F = @POS_X2F, POS_Y1F = @POS_Y1F, " +
                                    "DBL_SPC = @DBL_SPC, OUT_DIAM = @OUT_DIAM, OUT_CNT = @OUT_CNT, OUT_AOFF = @OUT_AOFF, OUT_ALIST = @OUT_ALIST, " +
                                    "IN_DIAM = @IN_DIAM, IN_CNT = @IN_CNT, IN_AOFF = @IN_AOFF, IN_ALIST = @IN_ALIST, MARGIN = @MARGIN, " +
                                    "DESCRIPTION = @DESCRIPTION, CHG_ID = @CHG_ID, CHG_DATE = NOW() WHERE USE_YN = 'Y' AND ID = @ID;";
                mscmd.Parameters.AddWithValue("ID", id);
                mscmd.Parameters.AddWithValue("NAME", jig.name);
                mscmd.Parameters.AddWithValue("JIGTYPE_ID", jig.jigtype_id);
                mscmd.Parameters.AddWithValue("CONNECTOR_ID", jig.connector_id);
                mscmd.Parameters.AddWithValue("FERRULE_ID", jig.ferrule_id);
                mscmd.Parameters.AddWithValue("PORT_CNT", jig.port_cnt);
                mscmd.Parameters.AddWithValue("POS_X", $"{jig.pos.X:F2}");
                mscmd.Parameters.AddWithValue("POS_Y", $"{jig.pos.Y:F2}");
                // Here the offsets and spacing always keep three decimals (pos_y1f 1.5 becomes
                // "1.500"), where SaveJig uses two for several types.
                mscmd.Parameters.AddWithValue("POS_X1F", $"{jig.pos_x1f:F3}");
                mscmd.Parameters.AddWithValue("POS_X2F", $"{jig.pos_x2f:F3}");
                mscmd.Parameters.AddWithValue("POS_Y1F", $"{jig.pos_y1f:F3}");
                mscmd.Parameters.AddWithValue("DBL_SPC", $"{jig.dbl_spc:F3}");
                mscmd.Parameters.AddWithValue("OUT_DIAM", $"{jig.out_diam:F3}");
                mscmd.Parameters.AddWithValue("OUT_CNT", jig.out_cnt);
                mscmd.Parameters.AddWithValue("OUT_AOFF", $"{jig.out_aoff:F2}");
                mscmd.Parameters.AddWithValue("OUT_ALIST", jig.out_alist);
                mscmd.Parameters.AddWithValue("IN_DIAM", $"{jig.in_diam:F3}");
                mscmd.Parameters.AddWithValue("IN_CNT", jig.in_cnt);
                mscmd.Parameters.AddWithValue("IN_AOFF", $"{jig.in_aoff:F2}");
                mscmd.Parameters.AddWithValue("IN_ALIST", jig.in_alist);
                mscmd.Parameters.AddWithValue("MARGIN", $"{jig.margin:F2}");
                mscmd.Parameters.AddWithValue("DESCRIPTION", jig.description);
                mscmd.Parameters.AddWithValue("CHG_ID", $"{Appenv._user_id}");

                // If the holder row can't be updated, the method returns before touching any port
                // row.
                if (!DBConnection.ExecuteNonQueryTRAN(mscmd))
                {
                    MessageBox.Show("[EDIT] Error occurred in saving.");
                    return;
                }

                // Ports are matched by JIG_ID and SEQ i + 1, the numbering SaveJig used. An entry
                // whose SEQ has no stored row matches nothing, and stored rows past Count are not
                // touched.
                for (int i = 0; i < jig.portList.Count; i++)
                {
                    // The command is reused from the holder update, so its 25 parameters are
                    // cleared before the six port values are bound.
                    mscmd.Parameters.Clear();
                    mscmd.CommandText = "UPDATE TB_JIG_SUB SET PORT = @PORT, POS_X = @POS_X, POS_Y = @POS_Y, REF_VAL = @REF_VAL WHERE JIG_ID = @JIG_ID AND SEQ = @SEQ;";
                    mscmd.Parameters.AddWithValue("JIG_ID", id);
                    mscmd.Parameters.AddWithValue("SEQ", i + 1);
                    mscmd.Parameters.AddWithValue("PORT", jig.portList[i].port);
                    mscmd.Parameters.AddWithValue("POS_X", jig.portList[i].pos_x);
                    mscmd.Parameters.AddWithValue("POS_Y", jig.portList[i].pos_y);
                    mscmd.Parameters.AddWithValue("REF_VAL", jig.portList[i].ref_val);

                    if (!DBConnection.ExecuteNonQueryTRAN(mscmd))
                    {
                        MessageBox.Show("Error occured..");
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, a bad _pre_idx included, is shown as text and not passed on to
                // the caller.
                MessageBox.Show($"{e}");
            }
        }

        // soft delete of the holder and of the products under it
        private void DeleteJig()
        {
            // One command runs both statements with the same @ID: first the holder row, then every
            // active product whose JIG_ID points to it. Rows are flagged USE_YN = 'N', not
            // removed.
            MySqlConnector.MySqlCommand mscmd = new()
            {
                CommandText = "UPDATE TB_JIG SET USE_YN = 'N' WHERE USE_YN = 'Y' AND ID = @ID; " +
                              "UPDATE TB_PRODUCT SET USE_YN = 'N' WHERE USE_YN = 'Y' AND JIG_ID = @ID;"
            };
            // The id is taken from the list entry at _pre_idx, not from `jig`, so _pre_idx must
            // index the selected holder.
            mscmd.Parameters.AddWithValue("ID", DataList.jigList[_pre_idx].id);

            // On failure only a message is shown, and no list is reloaded in this method.
            if (!DBConnection.ExecuteNonQueryTRAN(mscmd))
                MessageBox.Show("Delete error.");
        }

        // holder file (*.jig): the holder with its ports and the holder type list it was made with, as JSON
        private void ExportJigData()
        {
            // The stored list entry is written, not the `jig` field, so edits that have not been
            // saved are not exported.
            JigItem sel = DataList.jigList[_pre_idx];
            // The file name offered is the holder name passed through Common.MakeValidFileName,
            // with .jig appended.
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog
            {
                DefaultExt = ".jig",
                Filter = "HOLDER Files (*.jig)|*.jig",
                FileName = $"{Common.MakeValidFileName(sel.name)}.jig"
            };

            // ShowDialog returns a nullable bool, so comparing it with true treats both false
            // (cancel) and null as no save.
            if (sfd.ShowDialog() == true)
            {
                try
                {
                    // The whole holder type list goes into the file so that ImportJigData can turn
                    // the holder's type id back into a name and map it to the id in the importing
                    // database.
                    JigStructured js = new JigStructured { jtylist = DataList.jigtypeList, jig = sel };
                    // File.WriteAllText replaces an existing file of the same name, and the JSON
                    // uses Newtonsoft's default settings.
                    System.IO.File.WriteAllText(sfd.FileName, Newtonsoft.Json.JsonConvert.SerializeObject(js));
                    MessageBox.Show($"[{sel.name}] Export complete.");
                }
                catch
                {
                    // Any serialization or write error ends here with a general message, and the
                    // exception itself is dropped.
                    MessageBox.Show("Error occured..");
                }
            }
        }

        /// <summary>
        /// Reads a .jig file written by ExportJigData and stores it as a new holder through
        /// SaveJig. This happens only after the user answers Yes, and only if no holder of the same
        /// name is listed.
        /// </summary>
        private void ImportJigData()
        {
            if (MessageBox.Show("Import holder data. Would you like to continue?", "IMPORT HOLDER", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog
            {
                DefaultExt = ".jig",
                Filter = "HOLDER Files (*.jig)|*.jig"
            };

            if (ofd.ShowDialog() == true)
            {
                JigStructured js = null;
                try
                {
                    // A file that is unreadable or not valid JSON is swallowed here and leaves js
                    // null, which the check below reports as no data.
                    js = Newtonsoft.Json.JsonConvert.DeserializeObject<JigStructured>(System.IO.File.ReadAllText(ofd.FileName));
                }
                catch
                {
                }

                if (js == null || js.jig == null)
                {
                    MessageBox.Show("No data.");
                    return;
                }

                // A result above -1 means a holder with this name is already listed, so the import
                // stops before anything is written.
                if (DataList.findListIndexByName("JIG", js.jig.name) > -1)
                {
                    MessageBox.Show("Holder already exists.");
                    return;
                }

                // the holder type by its name in this database
                if (js.jtylist != null)
                {
                    // The type is found in the file's own list by the holder's stored id, then its
                    // name is looked up in this database's list. For example, file id 3 named "A",
                    // with local "A" at id 7, makes the holder save with 7. If either lookup
                    // fails, the file's id is kept.
                    CommonItem jty = js.jtylist.Find(t => t.id == js.jig.jigtype_id);
                    int idx = jty != null ? DataList.findListIndexByName("JTY", jty.name) : -1;
                    if (idx > -1)
                        js.jig.jigtype_id = DataList.jigtypeList[idx].id;
                }

                // SaveJig reads from the shared field, so the import replaces whatever the editor
                // held before saving.
                jig = js.jig;
                // MT holders count their ferrules, their port list holds one entry per fibre
                bool mt = jig.jigtype_id == JigItem.JigTypeID.FA_8 || jig.jigtype_id == JigItem.JigTypeID.SM_8;
                // For the two MT types, entries are divided by dbl_spc cut to an int, with a
                // minimum of 1. For example, 24 entries with dbl_spc 12 give 2, 25 also give 2 by
                // integer division, and dbl_spc 0 gives 24. Other types use the entry count as it
                // is.
                jig.port_cnt = mt ? jig.portList.Count / Math.Max((int)jig.dbl_spc, 1) : jig.portList.Count;
                // SaveJig returns nothing, so the reload and the message below run whether or not
                // it stored the holder.
                SaveJig();

                // The data lists are reloaded first so the combo boxes, the list and the name
                // lookup below see the new holder.
                DATA.refreshData("JIG");
                DATA.FillComboBox_Jig(Appenv.main.cbx_jig, true);
                RefreshJigList(string.Empty);
                // Selects the imported holder by name. A lookup result of -1 leaves the combo box
                // with no selection.
                cbx_name.SelectedIndex = DataList.findListIndexByName("JIG", jig.name);
                Appenv.main.SubWindowsSupport("jig");

                MessageBox.Show($"[{jig.name}] Import complete.");
            }
        }

        // number boxes: the whole value is selected to be typed over
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }
    }
}
