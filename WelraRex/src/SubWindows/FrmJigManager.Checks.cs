/*
 * Checks the text boxes of the holder page chosen by PAGET, so that every required value is
 * present and numeric. Each of the four entry checks first requires a name when SMODE is "NEW",
 * then switches on PAGET: CheckJigData handles pages 0 and 1, CheckCircleJigData pages 2, 4, 6, 7,
 * 8 and 10, CheckCircleDJigData pages 3, 5, 9 and 13, and CheckIrregularJigData pages 11 and 12.
 * Checks run in a fixed order and stop at the first failure, which shows a modal error dialog and
 * returns false. CheckCenter and CheckAngleList are shared helpers for the last two checks. Parsed
 * numbers are not kept, and the only state changed is one checkbox on page 6.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Net.Sockets;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MySqlConnector;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OpenCvSharp;


namespace WelraRex.SubWindows
{
    /// <summary>
    /// FrmJigManager.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class FrmJigManager : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Handles the two grid-style pages, 0 and 1, whose boxes end in _1 and _2. Returns true
        /// only when every required box on the current page holds text that double.TryParse accepts
        /// under the current culture. On the first failure it shows a modal error and returns
        /// false, so later fields are not examined. Any other PAGET skips the switch and returns
        /// true after the name check, so real checking happens only when this is called for pages 0
        /// and 1.
        /// </summary>
        private bool CheckJigData()
        {
            // R1 only gives each TryParse an out target and is overwritten by every parse. The
            // method returns just a bool, so any code that needs the numbers must parse the boxes
            // again.
            double R1 = 0;

            // A name is required only when SMODE equals "NEW" exactly, because string.Equals is
            // ordinal and case-sensitive. In any other mode an empty name passes. SMODE must not
            // be null here, since Equals is called on it.
            if (this.SMODE.Equals("NEW"))
            {
                // The text is trimmed first, so a name made only of spaces counts as empty and is
                // rejected.
                if (tbx_name.Text.Trim().Length == 0)
                {
                    MessageBox.Show("Type holder P/N.", "Holder P/N", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }

            // The page index picks which set of boxes is checked. In every method of this class
            // the suffix on a box name is one more than the page index, for example page 0 uses _1
            // and page 10 uses _11.
            switch (this.PAGET)
            {
                case 0:
                    // Every check has the same shape: the value is rejected if it is blank after
                    // Trim or if it does not parse as a double. The default double.TryParse allows
                    // signs, exponents and group separators, so "-3", "0" and "1e2" all pass.
                    // Under a culture whose group separator is a comma, "12,5" is accepted as 125.
                    // No range is checked.
                    if (tbx_pos_x_1.Text.Trim().Length == 0 || !double.TryParse(tbx_pos_x_1.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Require X distance between ports.", "Horizontal distance", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    // The same rule applies to the vertical spacing. A zero or negative spacing is
                    // accepted.
                    if (tbx_pos_y_1.Text.Trim().Length == 0 || !double.TryParse(tbx_pos_y_1.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Require Y distance between ports.", "Vertical distance", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    // The order of checks decides which message appears first. Here the order is
                    // x1f, x2f, y1f, x3f, x4f, so if x2f and y1f are both blank the user sees the
                    // 2F horizontal message.
                    if (tbx_x1f_1.Text.Trim().Length == 0 || !double.TryParse(tbx_x1f_1.Text.Trim(), out R1))
                    {
                        MessageBox.Show("[1F First port] Enter the actual horizontal position on the HOLDER.", "Horizontal position", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_x2f_1.Text.Trim().Length == 0 || !double.TryParse(tbx_x2f_1.Text.Trim(), out R1))
                    {
                        MessageBox.Show("[2F First port] Enter the actual horizontal position on the HOLDER.", "Horizontal position", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    // On this page the only vertical position required is the first port's, y1f.
                    // No y box for 2F to 4F is checked.
                    if (tbx_y1f_1.Text.Trim().Length == 0 || !double.TryParse(tbx_y1f_1.Text.Trim(), out R1))
                    {
                        MessageBox.Show("[1F First port] Enter th actual vertical position on the HOLDER.", "Vertical position", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_x3f_1.Text.Trim().Length == 0 || !double.TryParse(tbx_x3f_1.Text.Trim(), out R1))
                    {
                        MessageBox.Show("[3F First port] Enter the actual horizontal position on the HOLDER.", "Horizontal position", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_x4f_1.Text.Trim().Length == 0 || !double.TryParse(tbx_x4f_1.Text.Trim(), out R1))
                    {
                        MessageBox.Show("[4F First port] Enter the actual horizontal position on the HOLDER.", "Horizontal position", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    break;

                // Page 1 requires the same fields as page 0 plus the duplex spacing in
                // tbx_dbl_spc_2. The two distance messages are worded differently from page 0's.
                case 1:
                    if (tbx_pos_x_2.Text.Trim().Length == 0 || !double.TryParse(tbx_pos_x_2.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the horizontal distance between the ports.", "Horizontal distance", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_pos_y_2.Text.Trim().Length == 0 || !double.TryParse(tbx_pos_y_2.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the vertical distance between the ports.", "Vertical distance", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_x1f_2.Text.Trim().Length == 0 || !double.TryParse(tbx_x1f_2.Text.Trim(), out R1))
                    {
                        MessageBox.Show("[1F First port] Enter the actual horizontal position on the HOLDER.", "Horizontal position", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_x2f_2.Text.Trim().Length == 0 || !double.TryParse(tbx_x2f_2.Text.Trim(), out R1))
                    {
                        MessageBox.Show("[2F First port] Enter the actual horizontal position on the HOLDER.", "Horizontal position", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_y1f_2.Text.Trim().Length == 0 || !double.TryParse(tbx_y1f_2.Text.Trim(), out R1))
                    {
                        MessageBox.Show("[1F First port] Enter th actual vertical position on the HOLDER.", "Vertical position", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    // The duplex spacing is checked after y1f and before x3f, so a missing spacing
                    // is reported before any missing 3F or 4F position.
                    if (tbx_dbl_spc_2.Text.Trim().Length == 0 || !double.TryParse(tbx_dbl_spc_2.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the distance between duplex port.", "Duplex port", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_x3f_2.Text.Trim().Length == 0 || !double.TryParse(tbx_x3f_2.Text.Trim(), out R1))
                    {
                        MessageBox.Show("[3F First port] Enter the actual horizontal position on the HOLDER.", "Horizontal position", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_x4f_2.Text.Trim().Length == 0 || !double.TryParse(tbx_x4f_2.Text.Trim(), out R1))
                    {
                        MessageBox.Show("[4F First port] Enter the actual horizontal position on the HOLDER.", "Horizontal position", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    break;
            }

            // Reached when every check for the page passed, or when PAGET matched no case.
            return true;
        }

        /// <summary>
        /// Covers pages built from a center plus one or more rings, each given as a diameter, a
        /// start angle and a port count. Pages 7, 8 and 10 also need spacing fields and a pair
        /// count. Counts are parsed with int.TryParse, so "12.0" or "1e2" is rejected for a count
        /// but accepted for a diameter or an angle. Any PAGET not listed in the switch returns true
        /// after the name check.
        /// </summary>
        private bool CheckCircleJigData()
        {
            double R1 = 0;
            // R2 receives each int count in turn. On page 6 its value after the last parse is
            // read, so the order of the parses into it matters there.
            int R2 = 0;
            if (this.SMODE.Equals("NEW"))
            {
                if (tbx_name.Text.Trim().Length == 0)
                {
                    // The message wording differs from CheckJigData's name message, but the rule
                    // is the same: blank after Trim fails, and only in "NEW" mode.
                    MessageBox.Show("Enter the HOLDER name.", "Holder Name", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }

            switch (this.PAGET)
            {
                // Page 2 is a single ring: center X and Y, diameter, start angle and port count,
                // in that order. A port count of 0 or less parses and passes.
                case 2:
                    if (tbx_pos_x_3.Text.Trim().Length == 0 || !double.TryParse(tbx_pos_x_3.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the horizontal position of the center point.", "Center position", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_pos_y_3.Text.Trim().Length == 0 || !double.TryParse(tbx_pos_y_3.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the vertical position of the center point.", "Center position", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_out_diam_3.Text.Trim().Length == 0 || !double.TryParse(tbx_out_diam_3.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the diameter of the circle where the port is located.", "Diameter", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_out_aoff_3.Text.Trim().Length == 0 || !double.TryParse(tbx_out_aoff_3.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the starting angle of the topmost port.", "Starting angle", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    // int.TryParse rejects decimals such as "8.0" and values outside the int range
                    // such as "3000000000", so either shows the port count message.
                    if (tbx_out_cnt_3.Text.Trim().Length == 0 || !int.TryParse(tbx_out_cnt_3.Text.Trim(), out R2))
                    {
                        MessageBox.Show("Enter the number of ports.", "Number of ports", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    break;

                // Page 4 adds an inner ring with its own diameter, start angle and count. All
                // outer fields are checked before any inner field, so an outer error always
                // appears first.
                case 4:
                    if (tbx_pos_x_5.Text.Trim().Length == 0 || !double.TryParse(tbx_pos_x_5.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the horizontal position of the center point.", "Center position", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_pos_y_5.Text.Trim().Length == 0 || !double.TryParse(tbx_pos_y_5.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the vertical position of the center point.", "Center position", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_out_diam_5.Text.Trim().Length == 0 || !double.TryParse(tbx_out_diam_5.Text.Trim(), out R1))
                    {
                        MessageBox.Show("[Outer] Enter the diameter of the circle where the port is located.", "Diameter", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_out_aoff_5.Text.Trim().Length == 0 || !double.TryParse(tbx_out_aoff_5.Text.Trim(), out R1))
                    {
                        MessageBox.Show("[Outer] Enter the starting angle of the topmost port.", "Starting angle", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_out_cnt_5.Text.Trim().Length == 0 || !int.TryParse(tbx_out_cnt_5.Text.Trim(), out R2))
                    {
                        MessageBox.Show("[Outer] Enter the number of ports.", "Number of ports", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_in_diam_5.Text.Trim().Length == 0 || !double.TryParse(tbx_in_diam_5.Text.Trim(), out R1))
                    {
                        MessageBox.Show("[Inner] Enter the diameter of the circle where the inner port is located.", "Inner diameter", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_in_aoff_5.Text.Trim().Length == 0 || !double.TryParse(tbx_in_aoff_5.Text.Trim(), out R1))
                    {
                        MessageBox.Show("[Inner] Enter the starting angle of the topmost port at inside.", "Inner angle", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_in_cnt_5.Text.Trim().Length == 0 || !int.TryParse(tbx_in_cnt_5.Text.Trim(), out R2))
                    {
                        MessageBox.Show("[Inner] Enter the number of ports inside.", "Inside ports", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    break;

                // Page 6 is a single ring plus an MPO port count read as an int from
                // tbx_dbl_spc_7. The MPO count is then held to a fixed set of values.
                case 6:
                    if (tbx_pos_x_7.Text.Trim().Length == 0 || !double.TryParse(tbx_pos_x_7.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the horizontal position of the center point.", "Center position", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_pos_y_7.Text.Trim().Length == 0 || !double.TryParse(tbx_pos_y_7.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the vertical position of the center point.", "Center position", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_out_diam_7.Text.Trim().Length == 0 || !double.TryParse(tbx_out_diam_7.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the diameter of the circle where the port is located.", "Diameter", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_out_aoff_7.Text.Trim().Length == 0 || !double.TryParse(tbx_out_aoff_7.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the starting angle of the topmost port.", "Starting angle", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_out_cnt_7.Text.Trim().Length == 0 || !int.TryParse(tbx_out_cnt_7.Text.Trim(), out R2))
                    {
                        MessageBox.Show("Enter the number of ports.", "Number of ports", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    // This parse overwrites R2, replacing the ring's port count parsed just above,
                    // and the tests below read this MPO count.
                    if (tbx_dbl_spc_7.Text.Trim().Length == 0 || !int.TryParse(tbx_dbl_spc_7.Text.Trim(), out R2))
                    {
                        MessageBox.Show("Enter the number of MPO ports.", "MPO ports", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    else
                    {
                        // This runs before the remaining MPO tests. Any parsed count other than 12
                        // clears chbx_except4_7, even if the count is then rejected. For example,
                        // "13" clears the box and then fails the even test, while "12" leaves the
                        // box as it was. A count that fails to parse returns before this point and
                        // leaves the box unchanged.
                        if (R2 != 12)
                        {
                            chbx_except4_7.IsChecked = false;
                        }
                    }
                    // C#'s % keeps the sign of the left operand, so -12 % 2 is 0. A negative even
                    // count therefore passes this test and is stopped only by the switch below.
                    // Traces: 13 gives 1 and shows "divisible by 2"; 20 gives 0, passes here and
                    // fails the switch.
                    if (R2 % 2 != 0)
                    {
                        MessageBox.Show("MPO ports must be divisible by 2.", "MPO ports", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    // Only 12, 16, 24, 32 and 48 are accepted. All of them are even, so an odd
                    // count always gets the message above rather than the default here.
                    switch(R2)
                    {
                        case 12: break;
                        case 16: break;
                        case 24: break;
                        case 32: break;
                        case 48: break;
                        default: MessageBox.Show("Enter the correct MPO ports.", "MPO ports", MessageBoxButton.OK, MessageBoxImage.Error); return false;
                    }
                    break;

                // Page 7 is one ring followed by two doubles, tbx_y1f_8 and tbx_dbl_spc_8, and a
                // pair count read as an int from tbx_out_alist_8.
                case 7:
                    if (tbx_pos_x_8.Text.Trim().Length == 0 || !double.TryParse(tbx_pos_x_8.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the horizontal position of the center point.", "Center position", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_pos_y_8.Text.Trim().Length == 0 || !double.TryParse(tbx_pos_y_8.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the vertical position of the center point.", "Center position", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_out_diam_8.Text.Trim().Length == 0 || !double.TryParse(tbx_out_diam_8.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the diameter of the circle where the port is located.", "Diameter", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_out_aoff_8.Text.Trim().Length == 0 || !double.TryParse(tbx_out_aoff_8.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the starting angle of the topmost port.", "Starting angle", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_out_cnt_8.Text.Trim().Length == 0 || !int.TryParse(tbx_out_cnt_8.Text.Trim(), out R2))
                    {
                        MessageBox.Show("Enter the number of ports.", "Number of ports", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_y1f_8.Text.Trim().Length == 0 || !double.TryParse(tbx_y1f_8.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the horizontal distance between the ports.", "Horizontal distance", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_dbl_spc_8.Text.Trim().Length == 0 || !double.TryParse(tbx_dbl_spc_8.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the distance between multiple port.", "Multiple port", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    // The pair count overwrites R2 again. Like the other counts, zero or a
                    // negative value passes.
                    if (tbx_out_alist_8.Text.Trim().Length == 0 || !int.TryParse(tbx_out_alist_8.Text.Trim(), out R2))
                    {
                        MessageBox.Show("Enter the number of pairs.", "Number of pairs", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    break;

                // Page 8 combines page 4's outer and inner rings with page 7's spacing fields and
                // pair count. The checks run in the order outer ring, inner ring, spacings, pairs.
                case 8:
                    if (tbx_pos_x_9.Text.Trim().Length == 0 || !double.TryParse(tbx_pos_x_9.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the horizontal position of the center point.", "Center position", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_pos_y_9.Text.Trim().Length == 0 || !double.TryParse(tbx_pos_y_9.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the vertical position of the center point.", "Center position", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_out_diam_9.Text.Trim().Length == 0 || !double.TryParse(tbx_out_diam_9.Text.Trim(), out R1))
                    {
                        MessageBox.Show("[Outer] Enter the diameter of the circle where the port is located.", "Diameter", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_out_aoff_9.Text.Trim().Length == 0 || !double.TryParse(tbx_out_aoff_9.Text.Trim(), out R1))
                    {
                        MessageBox.Show("[Outer] Enter the starting angle of the topmost port.", "Starting angle", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_out_cnt_9.Text.Trim().Length == 0 || !int.TryParse(tbx_out_cnt_9.Text.Trim(), out R2))
                    {
                        MessageBox.Show("[Outer] Enter the number of ports.", "Number of ports", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_in_diam_9.Text.Trim().Length == 0 || !double.TryParse(tbx_in_diam_9.Text.Trim(), out R1))
                    {
                        MessageBox.Show("[Inner] Enter the diameter of the circle where the port is located.", "Diameter", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_in_aoff_9.Text.Trim().Length == 0 || !double.TryParse(tbx_in_aoff_9.Text.Trim(), out R1))
                    {
                        MessageBox.Show("[Inner] Enter the starting angle of the topmost port.", "Starting angle", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_in_cnt_9.Text.Trim().Length == 0 || !int.TryParse(tbx_in_cnt_9.Text.Trim(), out R2))
                    {
                        MessageBox.Show("[Inner] Enter the number of ports.", "Number of ports", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_y1f_9.Text.Trim().Length == 0 || !double.TryParse(tbx_y1f_9.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the horizontal distance between the ports.", "Horizontal distance", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_dbl_spc_9.Text.Trim().Length == 0 || !double.TryParse(tbx_dbl_spc_9.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the distance between multiple port.", "Multiple port", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_out_alist_9.Text.Trim().Length == 0 || !int.TryParse(tbx_out_alist_9.Text.Trim(), out R2))
                    {
                        MessageBox.Show("Enter the number of pairs.", "Number of pairs", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    break;

                // Page 10 adds a third ring, the dp boxes, after the outer and inner rings, then
                // the same spacing fields and pair count. That makes 14 required fields, checked
                // top to bottom.
                case 10:
                    if (tbx_pos_x_11.Text.Trim().Length == 0 || !double.TryParse(tbx_pos_x_11.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the horizontal position of the center point.", "Center position", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_pos_y_11.Text.Trim().Length == 0 || !double.TryParse(tbx_pos_y_11.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the vertical position of the center point.", "Center position", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_out_diam_11.Text.Trim().Length == 0 || !double.TryParse(tbx_out_diam_11.Text.Trim(), out R1))
                    {
                        MessageBox.Show("[Outer] Enter the diameter of the circle where the port is located.", "Diameter", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_out_aoff_11.Text.Trim().Length == 0 || !double.TryParse(tbx_out_aoff_11.Text.Trim(), out R1))
                    {
                        MessageBox.Show("[Outer] Enter the starting angle of the topmost port.", "Starting angle", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_out_cnt_11.Text.Trim().Length == 0 || !int.TryParse(tbx_out_cnt_11.Text.Trim(), out R2))
                    {
                        MessageBox.Show("[Outer] Enter the number of ports.", "Number of ports", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_in_diam_11.Text.Trim().Length == 0 || !double.TryParse(tbx_in_diam_11.Text.Trim(), out R1))
                    {
                        MessageBox.Show("[Inner] Enter the diameter of the circle where the port is located.", "Diameter", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_in_aoff_11.Text.Trim().Length == 0 || !double.TryParse(tbx_in_aoff_11.Text.Trim(), out R1))
                    {
                        MessageBox.Show("[Inner] Enter the starting angle of the topmost port.", "Starting angle", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_in_cnt_11.Text.Trim().Length == 0 || !int.TryParse(tbx_in_cnt_11.Text.Trim(), out R2))
                    {
                        MessageBox.Show("[Inner] Enter the number of ports.", "Number of ports", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_dp_diam_11.Text.Trim().Length == 0 || !double.TryParse(tbx_dp_diam_11.Text.Trim(), out R1))
                    {
                        MessageBox.Show("[Deep] Enter the diameter of the circle where the port is located.", "Diameter", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_dp_aoff_11.Text.Trim().Length == 0 || !double.TryParse(tbx_dp_aoff_11.Text.Trim(), out R1))
                    {
                        MessageBox.Show("[Deep] Enter the starting angle of the topmost port.", "Starting angle", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_dp_cnt_11.Text.Trim().Length == 0 || !int.TryParse(tbx_dp_cnt_11.Text.Trim(), out R2))
                    {
                        MessageBox.Show("[Deep] Enter the number of ports.", "Number of ports", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_y1f_11.Text.Trim().Length == 0 || !double.TryParse(tbx_y1f_11.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the horizontal distance between the ports.", "Horizontal distance", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_dbl_spc_11.Text.Trim().Length == 0 || !double.TryParse(tbx_dbl_spc_11.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the distance between multiple port.", "Multiple port", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_out_alist_11.Text.Trim().Length == 0 || !int.TryParse(tbx_out_alist_11.Text.Trim(), out R2))
                    {
                        MessageBox.Show("Enter the number of pairs.", "Number of pairs", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    break;
            }

            // Reached when every field of the page passed, or when PAGET is not one of this
            // method's pages.
            return true;
        }

        // circular types given by a list of angles (4, 6, 10, 14)
        private bool CheckCircleDJigData()
        {
            // Handles pages 3, 5, 9 and 13, where port angles come from arrays of text boxes
            // checked by CheckAngleList rather than from a start angle and count. The center is
            // checked through CheckCenter, which shows the same messages as the inline center
            // checks in CheckCircleJigData. R1 is only an out target, and other PAGET values pass
            // after the name check.
            double R1 = 0;
            // R2 is used only for page 13's MPO count.
            int R2 = 0;
            if (this.SMODE.Equals("NEW"))
            {
                if (tbx_name.Text.Trim().Length == 0)
                {
                    MessageBox.Show("Enter the HOLDER name.", "Holder Name", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }

            switch (this.PAGET)
            {
                // Page 3 checks the center, the diameter, then the out_alist_4 array, which must
                // hold at least one number.
                case 3:
                    if (!CheckCenter(tbx_pos_x_4, tbx_pos_y_4))
                        return false;
                    if (tbx_out_diam_4.Text.Trim().Length == 0 || !double.TryParse(tbx_out_diam_4.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the diameter of the circle where the port is located.", "Diameter", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (!CheckAngleList(out_alist_4, "Angles", true))
                        return false;
                    break;

                case 5:
                    if (!CheckCenter(tbx_pos_x_6, tbx_pos_y_6))
                        return false;
                    if (tbx_out_diam_6.Text.Trim().Length == 0 || !double.TryParse(tbx_out_diam_6.Text.Trim(), out R1))
                    {
                        MessageBox.Show("[Outer] Enter the diameter of the circle where the port is located.", "Diameter", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    // The outer angles are required but the inner angles are not, because required
                    // is false. The inner array may be all blank, but any text in it must still
                    // parse. For example, all-empty inner boxes pass, while one box holding "x"
                    // fails.
                    if (!CheckAngleList(out_alist_6, "[Outer] Angles", true))
                        return false;
                    if (tbx_in_diam_6.Text.Trim().Length == 0 || !double.TryParse(tbx_in_diam_6.Text.Trim(), out R1))
                    {
                        MessageBox.Show("[Inner] Enter the diameter of the circle where the inner port is located.", "Inner diameter", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (!CheckAngleList(in_alist_6, "[Inner] Angles", false))
                        return false;
                    break;

                // Page 9 checks the center, the diameter and the multi-port spacing, then the out
                // and in angle arrays.
                case 9:
                    if (!CheckCenter(tbx_pos_x_10, tbx_pos_y_10))
                        return false;
                    if (tbx_out_diam_10.Text.Trim().Length == 0 || !double.TryParse(tbx_out_diam_10.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the diameter of the circle where the port is located.", "Diameter", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_dbl_spc_10.Text.Trim().Length == 0 || !double.TryParse(tbx_dbl_spc_10.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the distance between multiple port.", "Multiple port", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    // || short-circuits, so in_alist_10 is checked only if out_alist_10 passed,
                    // and at most one message appears. Both calls use the caption "Angles". The
                    // number in the message is the 1-based position within whichever array failed.
                    if (!CheckAngleList(out_alist_10, "Angles", true) || !CheckAngleList(in_alist_10, "Angles", false))
                        return false;
                    break;

                // Page 13 holds the MPO count in tbx_dbl_spc_14 to the same set as page 6, but
                // without the even test or the checkbox change. An odd count such as 13 reaches
                // the default and gets "Enter the correct MPO ports."
                case 13:
                    if (!CheckCenter(tbx_pos_x_14, tbx_pos_y_14))
                        return false;
                    if (tbx_out_diam_14.Text.Trim().Length == 0 || !double.TryParse(tbx_out_diam_14.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the diameter of the circle where the port is located.", "Diameter", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_dbl_spc_14.Text.Trim().Length == 0 || !int.TryParse(tbx_dbl_spc_14.Text.Trim(), out R2))
                    {
                        MessageBox.Show("Enter the number of MPO ports.", "MPO ports", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    switch (R2)
                    {
                        case 12: break;
                        case 16: break;
                        case 24: break;
                        case 32: break;
                        case 48: break;
                        default: MessageBox.Show("Enter the correct MPO ports.", "MPO ports", MessageBoxButton.OK, MessageBoxImage.Error); return false;
                    }
                    // The angle array is checked only after the MPO count has been accepted.
                    if (!CheckAngleList(out_alist_14, "Angles", true))
                        return false;
                    break;
            }

            return true;
        }

        // irregular types given by lists of X and Y offsets (12, 13)
        private bool CheckIrregularJigData()
        {
            // Handles pages 11 and 12, where port positions come from X and Y offset arrays plus
            // an optional CB array, all checked by CheckAngleList. R1 is only an out target for
            // the single-value parses.
            double R1 = 0;
            if (this.SMODE.Equals("NEW"))
            {
                if (tbx_name.Text.Trim().Length == 0)
                {
                    MessageBox.Show("Enter the HOLDER name.", "Holder Name", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }

            switch (this.PAGET)
            {
                case 11:
                    // Page 11 checks the center, one port spacing, then the three arrays.
                    if (!CheckCenter(tbx_pos_x_12, tbx_pos_y_12))
                        return false;
                    if (tbx_dbl_spc_12.Text.Trim().Length == 0 || !double.TryParse(tbx_dbl_spc_12.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the distance between the ports.", "Distance", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    // The X offsets and Y offsets must each hold at least one number, and each
                    // array is checked on its own. The CB list may be entirely blank.
                    // Short-circuiting stops at the first array that fails, so only one message
                    // appears.
                    if (!CheckAngleList(out_alist_12, "X offsets", true) || !CheckAngleList(in_alist_12, "Y offsets", true) || !CheckAngleList(cb_alist_12, "CB list", false))
                        return false;
                    break;

                // Page 12 checks the center, the horizontal and vertical spacing between sets,
                // then the same three arrays as page 11.
                case 12:
                    if (!CheckCenter(tbx_pos_x_13, tbx_pos_y_13))
                        return false;
                    if (tbx_x1f_13.Text.Trim().Length == 0 || !double.TryParse(tbx_x1f_13.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the horizontal distance between the sets.", "Horizontal distance", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (tbx_y1f_13.Text.Trim().Length == 0 || !double.TryParse(tbx_y1f_13.Text.Trim(), out R1))
                    {
                        MessageBox.Show("Enter the vertical distance between the sets.", "Vertical distance", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (!CheckAngleList(out_alist_13, "X offsets", true) || !CheckAngleList(in_alist_13, "Y offsets", true) || !CheckAngleList(cb_alist_13, "CB list", false))
                        return false;
                    break;
            }

            return true;
        }

        /// <summary>
        /// Checks a pair of center boxes, X before Y, with the same blank-or-unparseable rule and
        /// the shared center messages. The boxes passed in decide which page is checked. Callers
        /// return false at once when it fails, since the message has already been shown.
        /// </summary>
        private bool CheckCenter(TextBox x, TextBox y)
        {
            double R1 = 0;
            if (x.Text.Trim().Length == 0 || !double.TryParse(x.Text.Trim(), out R1))
            {
                MessageBox.Show("Enter the horizontal position of the center point.", "Center position", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            if (y.Text.Trim().Length == 0 || !double.TryParse(y.Text.Trim(), out R1))
            {
                MessageBox.Show("Enter the vertical position of the center point.", "Center position", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        // every value given is a number; required: at least one is given
        private bool CheckAngleList(TextBox[] list, string caption, bool required)
        {
            // Walks the whole array, skips blank entries, and stops at the first entry that
            // double.TryParse rejects, reporting its position. For example, boxes "10", "", "abc"
            // fail at index 2 and show "Enter a number. (3)". The array itself must not be null,
            // because its Length is read.
            double R1 = 0;
            int given = 0;
            for (int i = 0; i < list.Length; i++)
            {
                string v = list[i].Text.Trim();
                // Blank or whitespace-only entries are skipped without being counted, so gaps
                // between filled boxes are allowed. For example, "", "30", "" ends with given = 1
                // and passes.
                if (v.Length == 0)
                    continue;
                if (!double.TryParse(v, out R1))
                {
                    // i + 1 turns the 0-based index into the box position counted from one, which
                    // is the number the user sees.
                    MessageBox.Show($"Enter a number. ({i + 1})", caption, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                // given counts only entries that parsed, since a bad entry returns before this
                // line.
                given++;
            }
            // With required false, an all-blank array or a zero-length array passes. With required
            // true, both fail here.
            if (required && given == 0)
            {
                MessageBox.Show("Enter at least one value.", caption, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }
    }
}
