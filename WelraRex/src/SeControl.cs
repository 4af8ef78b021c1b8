using System;
using System.Net;
using System.Text;

namespace WelraRex
{
        // TCP link to the line's PLC / automation host (FAIS.xml Automation/AutoIp and AutoPort): its HmSock connects to
        // IP_ADDRESS:PORT_NO and hands each received message to pMessage.Parse.
        public class SeControl
        {
                public string IP_ADDRESS { get; set; } = string.Empty;
                public int PORT_NO { get; set; } = 0;
                public bool CON_STATE { get; set; } = false;
                public bool REQ_WAIT { get; set; } = false;

                public CSprotocol pMessage { get; } = new CSprotocol();
                private HmSock hmSock;

                // Connects anew (an earlier link is closed); isReq: HmSock reports the outcome. No address: no link.
                public void Start(bool isReq)
                {
                        if (hmSock != null)
                        {
                                // The field holds only one HmSock, so the earlier link is stopped
                                // before the reference is replaced.
                                hmSock.Stop(false);
                        }

                        // A new HmSock is made even when the address fails to parse, so the old
                        // link is never kept.
                        hmSock = new HmSock(this);
                        if (IPAddress.TryParse(IP_ADDRESS, out IPAddress address))
                        {
                                hmSock.Start(new IPEndPoint(address, PORT_NO), isReq);
                        }
                        else
                        {
                                // With no parsable IP_ADDRESS, no connection is attempted and the
                                // state is forced to disconnected.
                                CON_STATE = false;
                        }
                }
        }

        // The automation host's messages. Their format is not in the repo: a message is its text (UTF-8), and any text is a
        // reply (0); nothing but padding and line ends is none (-1).
        public class CSprotocol
        {
                public int Parse(SeControl sc, byte[] data)
                {
                        // Only trailing NULs, CR and LF are stripped. Leading characters and
                        // spaces still count, so " " gives 0 and "\r\n" gives -1.
                        return Encoding.UTF8.GetString(data).TrimEnd('\0', '\r', '\n').Length > 0 ? 0 : -1;
                }
        }
}
