/*
 * Plain state holders for the socket layer: SendStatus records whether a send is running,
 * ReceiveSession carries one read's buffer, and SendSession carries one outgoing packet with its
 * progress.
 */
using System;
using System.Net.Sockets;
using System.Timers;
using static WelraRex.DataSetList;

namespace WelraRex
{
        public static class DataSetList
        {
                public enum SendStatus { Ready, Sending }
        }

        public class ReceiveSession
        {
                /// <summary>
                /// ABinarySocket creates a new session, and so a new buffer, for each BeginReceive.
                /// </summary>
                public byte[] Buffer;
                public int ReceiveSize;
                public int Idx;
                public int PacketLen;

                public ReceiveSession(int buffer_size)
                {
                        Buffer = new byte[buffer_size];
                        ReceiveSize = 0;
                        Idx = 0;
                        PacketLen = 0;
                }
        }

        public class SendSession
        {
                /// <summary>
                /// Holds the caller's array by reference; SentSize grows with each partial send
                /// until it equals PacketLen.
                /// </summary>
                public byte[] Buffer;
                public int SentSize;
                public int PacketLen;

                public SendSession(byte[] buffer, int packetlen)
                {
                        Buffer = buffer;
                        SentSize = 0;
                        PacketLen = packetlen;
                }
        }
}
