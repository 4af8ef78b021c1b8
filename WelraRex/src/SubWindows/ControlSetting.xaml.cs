/*
 * Queries the stage controller and fills two views: a DataTable grid with one row per parameter
 * letter and one column per slot, and the network and liquid-lens text boxes. Each value read is
 * also stored in _read_values, keyed by request name or by "letter,slot", as the baseline for
 * WriteSettings. WriteSettings sends set commands only for non-empty values that differ from that
 * baseline, then reads everything again so the grid and baseline match the controller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelraRex.Controls;

namespace WelraRex.SubWindows
{
    /// <summary>
    /// The stage controller's settings. While CTRL_SETTING is on, StageControl hands the controller's replies here
    /// (identity, slot labels, the parameter line of each slot, network and liquid-lens values); when the last
    /// parameter line has come StageControl ends the reading and calls ready4Modifying(true). Changes and typed
    /// commands go out through StageControl's command queue.
    /// </summary>
    public partial class ControlSetting : Window, INotifyPropertyChanged
    {
        // Query and set forms. StageControl itself uses "I", "syst:slo:lab?" and "syst:lim:enab/dist";
        // the others follow its syst:<group>:<item>[?] form.
        private const string CMD_IDENTITY = "I\n";
        private const string CMD_LABELS = "syst:slo:lab?\n";
        private const string CMD_PARAMS = "syst:par?\n";
        /// <summary>
        /// Placeholders are the parameter letter, the slot number and the new value; for row x,
        /// slot 2 and value 5 it gives "syst:par x,2,5\n".
        /// </summary>
        private const string CMD_SET_PARAM = "syst:par {0},{1},{2}\n";
        private const string CMD_SET_LIMIT = "syst:lim:enab {0},{1}\n";
        private const string CMD_SET_DIST = "syst:lim:dist {0},{1}\n";
        /// <summary>
        /// NET_REQ and NET_CMD are parallel: index i pairs a request key with its command root, so
        /// "LIQ" reads with "syst:liq:type?\n". Their order must also match the text box array in
        /// WriteSettings.
        /// </summary>
        private static readonly string[] NET_REQ = { "IP", "GW", "DNS", "SUB", "LIQ" };
        private static readonly string[] NET_CMD = { "syst:net:ip", "syst:net:gw", "syst:net:dns", "syst:net:sub", "syst:liq:type" };

        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private string _command_res = string.Empty;
        /// <summary>
        /// Column 0 is the parameter letter and column i is slot i, so a column index is used
        /// directly as the slot number in commands.
        /// </summary>
        private DataTable _params = new DataTable();
        /// <summary>
        /// Only keys present here can be written back, since WriteSettings skips any value with no
        /// recorded baseline.
        /// </summary>
        private Dictionary<string, string> _read_values = new Dictionary<string, string>();

        /// <summary>
        /// The controller's reply to the last typed command.
        /// </summary>
        public string COMMAND_RES
        {
            get { return _command_res; }
            set { _command_res = value; RaisePropertyChanged("COMMAND_RES"); }
        }

        /// <summary>
        /// On while the settings are read: StageControl then hands the controller's replies to this window.
        /// </summary>
        public bool CTRL_SETTING
        {
            get { return Appenv.main.CTRL_SETTING; }
            // The flag lives on the main window so that StageControl can see it there; the status
            // text shows "Reading..." while it is on.
            set
            {
                Appenv.main.CTRL_SETTING = value;
                tb_state.Text = value ? "Reading..." : string.Empty;
            }
        }

        public ControlSetting()
        {
            InitializeComponent();
            this.Owner = Appenv.main;
            this.DataContext = this;

            // The letter column is read-only because it names the row and is used to build the
            // command.
            _params.Columns.Add("PARAM", typeof(string)).ReadOnly = true;
            for (int i = 0; i < StageCommon._maximum_slot; i++)
            {
                _params.Columns.Add(string.Format("SLOT{0}", i + 1), typeof(string));
            }
            dg_param.ItemsSource = _params.DefaultView;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ReadSettings();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Turning the flag off stops the routing of replies to this window, and clearing the
            // main window's reference lets a new window be opened later.
            CTRL_SETTING = false;
            Appenv.main.frmControlSetting = null;
        }

        private void btn_common_Click(object sender, RoutedEventArgs e)
        {
            // Drops the first four characters of the button name, so "btn_read" becomes "read"; a
            // name that matches no case does nothing.
            switch (((Button)sender).Name.Substring(4))
            {
                case "read":
                    ReadSettings();
                    break;
                case "write":
                    WriteSettings();
                    break;
                case "send":
                    SendLine();
                    break;
                case "close":
                    this.Close();
                    break;
            }
        }

        private void tbx_cmd_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                SendLine();
            }
        }

        private void SendLine()
        {
            string cmd = tbx_cmd.Text.Trim();
            if (cmd.Length == 0)
                return;

            // Clears the earlier reply so COMMAND_RES shows only the answer to this line.
            COMMAND_RES = string.Empty;
            Appenv.main.stageCon.SendCommand(cmd + "\n", string.Format("Input line command [{0}]", cmd), "ILC", true);
        }

        private void ReadSettings()
        {
            // Editing is locked and the rows and baseline are cleared before the new query, so no
            // old value is compared with the new reading.
            ready4Modifying(false);
            _params.Rows.Clear();
            _read_values.Clear();

            CTRL_SETTING = true;
            StageControl stage = Appenv.main.stageCon;
            stage.SendCommand(CMD_IDENTITY, "Read controller identity.", string.Empty, true);
            stage.SendCommand(CMD_LABELS, "Read slot labels.", string.Empty, true);
            for (int i = 0; i < NET_REQ.Length; i++)
            {
                stage.SendCommand(NET_CMD[i] + "?\n", string.Format("Read {0}.", NET_REQ[i]), NET_REQ[i], true);
            }
            // the last parameter line ends the reading (StageControl: CTRL_SETTING = false, ready4Modifying(true))
            stage.SendCommand(CMD_PARAMS, "Read slot parameters.", string.Empty, true);
        }

        private void WriteSettings()
        {
            StageControl stage = Appenv.main.stageCon;
            int _cnt = 0;

            TextBox[] net = { tbx_ip, tbx_gw, tbx_dns, tbx_sub, tbx_liq };
            for (int i = 0; i < NET_REQ.Length; i++)
            {
                string v = net[i].Text.Trim();
                // A box is sent only if it was read, now differs and is not empty, so clearing a
                // box sends nothing. For example, LIQ read as "1" and typed as "2" sends
                // "syst:liq:type 2\n".
                if (_read_values.TryGetValue(NET_REQ[i], out string old) && !old.Equals(v) && v.Length > 0)
                {
                    stage.SendCommand(string.Format("{0} {1}\n", NET_CMD[i], v), string.Format("Modifying {0}", NET_REQ[i]), string.Empty, false);
                    _cnt++;
                }
            }

            foreach (DataRow row in _params.Rows)
            {
                string param = row["PARAM"].ToString();
                // Starts at 1 to skip the letter column, so s is both the column index and the
                // slot number.
                for (int s = 1; s < _params.Columns.Count; s++)
                {
                    string v = row[s].ToString().Trim();
                    if (!_read_values.TryGetValue(string.Format("{0},{1}", param, s), out string old) || old.Equals(v) || v.Length == 0)
                        continue;

                    string cmd;
                    switch (param)
                    {
                        case "l": cmd = string.Format(CMD_SET_LIMIT, s, v); break;
                        case "d": cmd = string.Format(CMD_SET_DIST, s, v); break;
                        default: cmd = string.Format(CMD_SET_PARAM, param, s, v); break;
                    }
                    stage.SendCommand(cmd, string.Format("Modifying slot {0} parameter {1}", s, param), string.Empty, false);
                    _cnt++;
                }
            }

            // Reads again only when something was sent, which refreshes the grid and the baseline.
            if (_cnt > 0)
            {
                ReadSettings();
            }
        }

        /// <summary>
        /// One value reply: SN, FW (identity) or IP, GW, DNS, SUB, LIQ.
        /// </summary>
        public void MulticastMessage(string _req, string _value)
        {
            switch (_req)
            {
                // SN and FW return before the value is recorded, so identity values never enter
                // the baseline and are never written; an unknown key is ignored.
                case "SN": tb_sn.Text = _value; return;
                case "FW": tb_fw.Text = _value; return;
                case "IP": tbx_ip.Text = _value; break;
                case "GW": tbx_gw.Text = _value; break;
                case "DNS": tbx_dns.Text = _value; break;
                case "SUB": tbx_sub.Text = _value; break;
                case "LIQ": tbx_liq.Text = _value; break;
                default: return;
            }
            _read_values[_req] = _value;
        }

        /// <summary>
        /// One line of the controller: "L" the slot labels, any other letter a parameter with a value per slot.
        /// </summary>
        public void MulticastMessage(string[] _cols)
        {
            // A line with no value after the letter carries nothing to show and is dropped.
            if (_cols == null || _cols.Length < 2)
                return;

            if (_cols[0].Equals("L"))
            {
                for (int i = 1; i < _cols.Length && i < _params.Columns.Count; i++)
                {
                    // Each column header becomes "SLOT" plus its number and label; labels beyond
                    // the number of slot columns are dropped.
                    _params.Columns[i].ColumnName = string.Format("SLOT{0}_{1}", i, _cols[i].Trim());
                }
                // Setting the source to null and back makes the grid rebuild its columns, because
                // renaming a DataTable column alone does not refresh the headers.
                dg_param.ItemsSource = null;
                dg_param.ItemsSource = _params.DefaultView;
                return;
            }

            DataRow row = null;
            // Looking up an existing row means a repeated letter overwrites its values instead of
            // adding a second row.
            foreach (DataRow r in _params.Rows)
            {
                if (r["PARAM"].ToString().Equals(_cols[0]))
                {
                    row = r;
                    break;
                }
            }
            if (row == null)
            {
                row = _params.NewRow();
                row["PARAM"] = _cols[0];
                _params.Rows.Add(row);
            }

            for (int i = 1; i < _cols.Length && i < _params.Columns.Count; i++)
            {
                row[i] = _cols[i].Trim();
                // The same trimmed value goes into the baseline so that WriteSettings compares
                // like with like.
                _read_values[string.Format("{0},{1}", _cols[0], i)] = _cols[i].Trim();
            }
        }

        /// <summary>
        /// Opens (true) or closes the settings for editing.
        /// </summary>
        public void ready4Modifying(bool _ready)
        {
            dg_param.IsReadOnly = !_ready;
            tbx_ip.IsReadOnly = !_ready;
            tbx_gw.IsReadOnly = !_ready;
            tbx_dns.IsReadOnly = !_ready;
            tbx_sub.IsReadOnly = !_ready;
            tbx_liq.IsReadOnly = !_ready;
            // The write button follows the same flag, so nothing can be written while a reading is
            // in progress.
            btn_write.IsEnabled = _ready;
        }
    }
}
