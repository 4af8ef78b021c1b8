using System;
using System.IO.Ports;
using System.Text;

namespace SolvoDor.Comm
{
    // Serial link to the motion-stage controller: ASCII command lines out (the caller ends each with "\n"), one data event per
    // received line, and a state event when the port opens (1), closes (0) or fails (-1).
    public class SpControl
    {
        private readonly int baudRate;
        private readonly bool dtrEnable;
        private readonly StringBuilder received = new StringBuilder();
        private SerialPort port;

        public event EventHandler<SlmEventArgs> OnStateChangeHandler;
        public event EventHandler<SlmEventArgs> OnDataReceivedHandler;

        public SpControl(int baudRate, bool dtrEnable)
        {
            this.baudRate = baudRate;
            this.dtrEnable = dtrEnable;
        }

        // Opens the port (8N1 at the baud rate given); isReq: report the opening. A failure is always reported.
        public void Start(string portName, bool isReq)
        {
            // Any earlier port is closed silently first, so at most one port is held.
            Stop(false);
            try
            {
                SerialPort sp = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One);
                sp.Encoding = Encoding.ASCII;
                sp.DtrEnable = dtrEnable;
                // Subscribed before Open, so bytes that arrive right after opening are not missed.
                sp.DataReceived += Port_DataReceived;
                sp.Open();
                // Drops a partial line left from the previous port.
                lock (received) received.Clear();
                // Set only after Open succeeds, so a failed open leaves port null and SendCommand
                // does nothing.
                port = sp;
            }
            catch (Exception ee)
            {
                OnStateChange(-1, ee.Message);
                return;
            }
            if (isReq) OnStateChange(1, portName);
        }

        // Closes the port; isReq: report the closing.
        public void Stop(bool isReq)
        {
            // The field is cleared before closing, so a repeated Stop returns at once.
            SerialPort sp = port;
            port = null;
            if (sp == null) return;
            try
            {
                // Unsubscribed first so no line is delivered after closing; close errors are
                // ignored and the port counts as closed.
                sp.DataReceived -= Port_DataReceived;
                sp.Close();
            }
            catch
            {
            }
            if (isReq) OnStateChange(0, sp.PortName);
        }

        // Writes the command as given; nothing while the port is closed. A failed write closes the port and is reported.
        public void SendCommand(string command)
        {
            // Local copy, as Stop may clear the field from another thread.
            SerialPort sp = port;
            if (sp == null || !sp.IsOpen) return;
            try
            {
                sp.Write(command);
            }
            catch (Exception ee)
            {
                Stop(false);
                OnStateChange(-1, ee.Message);
            }
        }

        // Collects the bytes and hands on each complete line, without its "\r\n" or "\n"; empty lines carry nothing.
        private void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            string text;
            try
            {
                // Reads through sender, since port may already be null; a read error drops this
                // chunk.
                text = ((SerialPort)sender).ReadExisting();
            }
            catch (Exception)
            {
                return;
            }

            // One chunk may hold several lines; each is cut under the lock and raised outside it.
            // For example "G1\r\nOK" gives "G1" and keeps "OK" until its "\n" arrives.
            while (true)
            {
                string line;
                lock (received)
                {
                    received.Append(text);
                    text = string.Empty;
                    string all = received.ToString();
                    int end = all.IndexOf('\n');
                    if (end < 0) return;
                    line = all.Substring(0, end).TrimEnd('\r');
                    received.Remove(0, end + 1);
                }
                // Raised on the thread that fires DataReceived, which is not the UI thread.
                if (line.Length > 0) OnDataReceivedHandler?.Invoke(this, new SlmEventArgs { State = 1, Msg = line });
            }
        }

        private void OnStateChange(int state, string msg)
        {
            OnStateChangeHandler?.Invoke(this, new SlmEventArgs { State = state, Msg = msg });
        }
    }
}
