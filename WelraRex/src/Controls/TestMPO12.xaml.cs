/*
 * Shows a grid of TestMTOne port cells whose count and states come from one digit string. Setting
 * STATE first calls MakeMpoPorts with the string's length. That call fills the mt array with the
 * cells in display order and shows or collapses the row panels. Only then does the setter walk the
 * string, giving cell i the label i+1 and a state taken from digit i. Because the loop reads mt,
 * MakeMpoPorts must run before it on every assignment. STATE_2 and STATE_3 are only stored here.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SolvoDor.Comm;

namespace WelraRex.Controls
{
    /// <summary>
    /// TestMPO12.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class TestMPO12 : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only by the STATE setter in this control; STATE_2 and STATE_3 raise nothing, so
        /// bindings to them do not refresh when they change.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event EventHandler<SlmEventArgs>? OnStateChangeHandler;

        protected virtual void OnStateChange(SlmEventArgs e)
        {
            OnStateChangeHandler?.Invoke(this, e);
        }

        /// <summary>
        /// Maps a string position to its cell control and is sized for the largest layout, 48. Only
        /// MakeMpoPorts writes entries, so slots past the current length keep an earlier layout's
        /// cells or null. That is harmless because the STATE loop never reads past the string
        /// length.
        /// </summary>
        private TestMTOne[] mt = new TestMTOne[48];

        private string _state = string.Empty;
        public string STATE
        {
            get { return _state; }
            set
            {
                // The raw string is stored before the length check, so the getter returns even a
                // value whose length has no layout, although no cell was updated for it.
                _state = value;
                // Null leaves every cell and panel as it was and raises no notification.
                if (_state == null) return;

                // Only lengths 0, 8, 12, 16, 24, 32 and 48 get past this point. Any other length
                // leaves the screen unchanged and skips the notification; for example "0123"
                // (length 4) changes nothing.
                if (!MakeMpoPorts(_state.Length)) return;

                int state = 0;
                for (int i = 0; i < _state.Length; i++)
                {
                    // Labels are 1-based and follow mt order, not the cell names; in the 8-port
                    // layout mt[4] is c9, so c9 shows "5".
                    mt[i].LABEL = $"{i + 1}";
                    // Each character is parsed as a single digit. A non-digit character makes
                    // int.Parse throw a FormatException, and the cells before it stay updated.
                    state = int.Parse(_state.Substring(i, 1));
                    // Codes 0 to 4 pass through and larger digits become -1. For example,
                    // "01290000" gives the first four cells 0, 1, 2 and -1. A string of twelve '5'
                    // characters gives the 12-cell layout with every cell at -1.
                    mt[i].STATE = state < 5 ? state : -1;
                }

                // Raised once, after all cells are updated, and also for the empty string, where
                // no cell changes but every row panel is collapsed.
                OnPropertyChanged("STATE");
            }
        }

        private string _state_2 = string.Empty;
        /// <summary>
        /// Stored only; nothing in this control reads it or pushes it to the cells.
        /// </summary>
        public string STATE_2
        {
            get { return _state_2; }
            set
            {
                _state_2 = value;
            }
        }

        private string _state_3 = string.Empty;
        public string STATE_3
        {
            get { return _state_3; }
            set
            {
                _state_3 = value;
            }
        }

        public TestMPO12()
        {
            InitializeComponent();

            // Bindings in the XAML resolve against this control's own properties rather than an
            // inherited data context.
            DataContext = this;
        }

        //상태창 표시,개수를 변경 - row1은 무조건 표시
        private bool MakeMpoPorts(int _ports)
        {
            // Each supported count maps string positions to cells and chooses which row panels
            // show; spnl_r0 is visible in every non-zero layout. Returns true for supported
            // counts, including 0, and false otherwise.
            switch (_ports)
            {
                // With an empty string, every panel is collapsed and mt is left untouched, so the
                // STATE loop has nothing to walk.
                case 0:
                    spnl_r0.Visibility = Visibility.Collapsed;
                    spnl_r1.Visibility = Visibility.Collapsed;
                    spnl_r2.Visibility = Visibility.Collapsed;
                    spnl_r3.Visibility = Visibility.Collapsed;
                    spnl_r4.Visibility = Visibility.Collapsed;
                    break;
                // Eight ports use c1-c4 and c9-c12, skipping c5-c8. The STATE loop never reaches
                // those four, so they are blanked here. Otherwise they would keep the labels and
                // states of an earlier 12- or 16-port string.
                case 8:
                    mt[0] = c1;
                    mt[1] = c2;
                    mt[2] = c3;
                    mt[3] = c4;
                    mt[4] = c9;
                    mt[5] = c10;
                    mt[6] = c11;
                    mt[7] = c12;
                    c5.LABEL = "";
                    c6.LABEL = "";
                    c7.LABEL = "";
                    c8.LABEL = "";
                    c5.STATE = -1;
                    c6.STATE = -1;
                    c7.STATE = -1;
                    c8.STATE = -1;
                    spnl_r0.Visibility = Visibility.Visible;
                    spnl_r1.Visibility = Visibility.Collapsed;
                    spnl_r2.Visibility = Visibility.Collapsed;
                    spnl_r3.Visibility = Visibility.Collapsed;
                    spnl_r4.Visibility = Visibility.Collapsed;
                    break;
                // Twelve ports map c1-c12 in order. The loop rewrites all of them, including c5-c8
                // after an 8-port string, so no blanking is needed.
                case 12:
                    mt[0] = c1;
                    mt[1] = c2;
                    mt[2] = c3;
                    mt[3] = c4;
                    mt[4] = c5;
                    mt[5] = c6;
                    mt[6] = c7;
                    mt[7] = c8;
                    mt[8] = c9;
                    mt[9] = c10;
                    mt[10] = c11;
                    mt[11] = c12;
                    spnl_r0.Visibility = Visibility.Visible;
                    spnl_r1.Visibility = Visibility.Collapsed;
                    spnl_r2.Visibility = Visibility.Collapsed;
                    spnl_r3.Visibility = Visibility.Collapsed;
                    spnl_r4.Visibility = Visibility.Collapsed;
                    break;
                // Sixteen ports continue into c13-c16 and show spnl_r1 beside spnl_r0.
                case 16:
                    mt[0] = c1;
                    mt[1] = c2;
                    mt[2] = c3;
                    mt[3] = c4;
                    mt[4] = c5;
                    mt[5] = c6;
                    mt[6] = c7;
                    mt[7] = c8;
                    mt[8] = c9;
                    mt[9] = c10;
                    mt[10] = c11;
                    mt[11] = c12;
                    mt[12] = c13;
                    mt[13] = c14;
                    mt[14] = c15;
                    mt[15] = c16;
                    spnl_r0.Visibility = Visibility.Visible;
                    spnl_r1.Visibility = Visibility.Visible;
                    spnl_r2.Visibility = Visibility.Collapsed;
                    spnl_r3.Visibility = Visibility.Collapsed;
                    spnl_r4.Visibility = Visibility.Collapsed;
                    break;
                // Twenty-four ports skip c13-c16 and take d1-d12 for positions 13 to 24. Here
                // spnl_r1 stays collapsed and spnl_r2 is shown instead.
                case 24:
                    mt[0] = c1;
                    mt[1] = c2;
                    mt[2] = c3;
                    mt[3] = c4;
                    mt[4] = c5;
                    mt[5] = c6;
                    mt[6] = c7;
                    mt[7] = c8;
                    mt[8] = c9;
                    mt[9] = c10;
                    mt[10] = c11;
                    mt[11] = c12;
                    mt[12] = d1;
                    mt[13] = d2;
                    mt[14] = d3;
                    mt[15] = d4;
                    mt[16] = d5;
                    mt[17] = d6;
                    mt[18] = d7;
                    mt[19] = d8;
                    mt[20] = d9;
                    mt[21] = d10;
                    mt[22] = d11;
                    mt[23] = d12;
                    spnl_r0.Visibility = Visibility.Visible;
                    spnl_r1.Visibility = Visibility.Collapsed;
                    spnl_r2.Visibility = Visibility.Visible;
                    spnl_r3.Visibility = Visibility.Collapsed;
                    spnl_r4.Visibility = Visibility.Collapsed;
                    break;
                // Thirty-two ports use c1-c16 and then d1-d16, with spnl_r0 to spnl_r3 visible and
                // spnl_r4 collapsed.
                case 32:
                    mt[0] = c1;
                    mt[1] = c2;
                    mt[2] = c3;
                    mt[3] = c4;
                    mt[4] = c5;
                    mt[5] = c6;
                    mt[6] = c7;
                    mt[7] = c8;
                    mt[8] = c9;
                    mt[9] = c10;
                    mt[10] = c11;
                    mt[11] = c12;
                    mt[12] = c13;
                    mt[13] = c14;
                    mt[14] = c15;
                    mt[15] = c16;
                    mt[16] = d1;
                    mt[17] = d2;
                    mt[18] = d3;
                    mt[19] = d4;
                    mt[20] = d5;
                    mt[21] = d6;
                    mt[22] = d7;
                    mt[23] = d8;
                    mt[24] = d9;
                    mt[25] = d10;
                    mt[26] = d11;
                    mt[27] = d12;
                    mt[28] = d13;
                    mt[29] = d14;
                    mt[30] = d15;
                    mt[31] = d16;
                    spnl_r0.Visibility = Visibility.Visible;
                    spnl_r1.Visibility = Visibility.Visible;
                    spnl_r2.Visibility = Visibility.Visible;
                    spnl_r3.Visibility = Visibility.Visible;
                    spnl_r4.Visibility = Visibility.Collapsed;
                    break;
                // Forty-eight ports fill every mt slot with c1-c12, then d1-d12, then p1-p24, with
                // spnl_r0, spnl_r2 and spnl_r4 visible.
                case 48:
                    mt[0] = c1;
                    mt[1] = c2;
                    mt[2] = c3;
                    mt[3] = c4;
                    mt[4] = c5;
                    mt[5] = c6;
                    mt[6] = c7;
                    mt[7] = c8;
                    mt[8] = c9;
                    mt[9] = c10;
                    mt[10] = c11;
                    mt[11] = c12;
                    mt[12] = d1;
                    mt[13] = d2;
                    mt[14] = d3;
                    mt[15] = d4;
                    mt[16] = d5;
                    mt[17] = d6;
                    mt[18] = d7;
                    mt[19] = d8;
                    mt[20] = d9;
                    mt[21] = d10;
                    mt[22] = d11;
                    mt[23] = d12;
                    mt[24] = p1;
                    mt[25] = p2;
                    mt[26] = p3;
                    mt[27] = p4;
                    mt[28] = p5;
                    mt[29] = p6;
                    mt[30] = p7;
                    mt[31] = p8;
                    mt[32] = p9;
                    mt[33] = p10;
                    mt[34] = p11;
                    mt[35] = p12;
                    mt[36] = p13;
                    mt[37] = p14;
                    mt[38] = p15;
                    mt[39] = p16;
                    mt[40] = p17;
                    mt[41] = p18;
                    mt[42] = p19;
                    mt[43] = p20;
                    mt[44] = p21;
                    mt[45] = p22;
                    mt[46] = p23;
                    mt[47] = p24;
                    spnl_r0.Visibility = Visibility.Visible;
                    spnl_r1.Visibility = Visibility.Collapsed;
                    spnl_r2.Visibility = Visibility.Visible;
                    spnl_r3.Visibility = Visibility.Collapsed;
                    spnl_r4.Visibility = Visibility.Visible;
                    break;
                // Any other length returns false before any cell or panel is touched, which makes
                // the STATE setter stop.
                default:
                    return false;
            }
            return true;
        }
    }
}
