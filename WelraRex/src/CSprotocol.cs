/*
 * Connects the socket base class to the application. Connection events set CON_STATE on the
 * SeControl passed in and report progress 301 with a state value: 1 connected, 2 connect failed, 0
 * disconnected. Received data is parsed by that SeControl's pMessage.
 */
using System.Windows;
using System;
using System.Net.Sockets;
using System.Windows.Threading;

namespace WelraRex
{
        public class HmSock : ABinarySocket
        {
                SeControl sc;
                public HmSock(SeControl sc)
                {
                        this.sc = sc;
                }

                protected override void OnConnected()
                {
                        sc.CON_STATE = true;
                        Appenv.main.bgw.ReportProgress(301, 1);
                }
                protected override void OnConnectFailed(Exception ee)
                {
                        sc.CON_STATE = false;
                        Appenv.main.bgw.ReportProgress(301, 2);
                }
                protected override void OnDisconnected(Exception ee)
                {
                        sc.CON_STATE = false;
                        Appenv.main.bgw.ReportProgress(301, 0);
                }
                protected override void OnReceived(byte[] received_data, int recv_len)
                {
                        // The receive buffer is larger than the data, so only the first recv_len
                        // bytes are copied before parsing.
                        byte[] rev_data = new byte[recv_len];
                        Array.Copy(received_data, rev_data, recv_len);

                        int msg = sc.pMessage.Parse(sc, rev_data);
                        // Reset on every received chunk, whatever the parse result is.
                        Appenv._keep_count = 0;
                        // A non-negative parse result clears REQ_WAIT; -1 or lower leaves it
                        // unchanged.
                        if(msg > -1)
                        {
                                sc.REQ_WAIT = false;
                        }
                }
                protected override void OnSendFailed(Exception ee)
                {
                }
        }
}
