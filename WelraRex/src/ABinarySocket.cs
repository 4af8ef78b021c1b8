/*
 * Wraps one IPv4 TCP socket in an event-driven base class: derived classes implement the five
 * abstract hooks, and this class drives connect, receive and send through the socket's Begin/End
 * asynchronous calls. A client calls Start with an endpoint. Its connect callback hands the socket
 * to Start(Socket), the same entry a server uses for an already connected socket. That entry
 * resets the send queue, may raise OnConnected, and starts a receive loop in which each completed
 * read raises OnReceived and posts the next read. Send queues outgoing buffers under a lock on
 * mQueue, and mSendStatus keeps a single BeginSend chain running, which AsyncSendCallback drains
 * in order. IsReturn decides whether connect outcomes are reported and is cleared after each
 * report.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Timers;

using static WelraRex.DataSetList;

namespace WelraRex
{
        public abstract class ABinarySocket
        {
                /// <summary>
                /// Size of each fresh receive buffer; one read returns at most this many bytes, so
                /// a longer message arrives across several OnReceived calls.
                /// </summary>
                private int bufferSize = 1024;
                /// <summary>
                /// Null until a Start overload runs; Connected, LocalEndPoint and RemoteEndPoint
                /// return false or null while it is null.
                /// </summary>
                private Socket mSocket;

                /// <summary>
                /// Holds SendSession objects waiting for the running send to finish; it is also the
                /// lock object that guards both the queue and mSendStatus.
                /// </summary>
                private Queue mQueue = new Queue();
                /// <summary>
                /// Ready when no send is running, Sending while a BeginSend chain is active; it is
                /// changed only under the mQueue lock.
                /// </summary>
                private SendStatus mSendStatus;
                abstract protected void OnConnectFailed(Exception ee);//연결 실패
                abstract protected void OnConnected();//연결됨
                abstract protected void OnDisconnected(Exception ee);//연결 해제됨
                abstract protected void OnReceived(byte[] received_data, int recv_len);//받음
                abstract protected void OnSendFailed(Exception ee);//보내기 실패
                /// <summary>
                /// Reflects Socket.Connected, which reports the state as of the last send or
                /// receive, so it can still read true after the peer has gone until an operation
                /// fails.
                /// </summary>
                public bool Connected
                {
                        get
                        {
                                //연결된 상태를 체크
                                if(mSocket == null)
                                {
                                        return false;
                                }
                                return mSocket.Connected;
                        }
                }

                /// <summary>
                /// Decides whether the connect hooks fire: OnConnected and OnConnectFailed run only
                /// while it is true, and the code clears it right after each one, so one Start call
                /// reports at most once. The receive loop also clears it after OnDisconnected.
                /// </summary>
                public bool IsReturn { get; set; } = false;
                public EndPoint LocalEndPoint
                {
                        get
                        {
                                //로컬 EndPoint 구함
                                if(mSocket == null)
                                {
                                        return null;
                                }
                                return mSocket.LocalEndPoint;
                        }
                }
                public EndPoint RemoteEndPoint
                {
                        get
                        {
                                //원격 EndPoint 구함
                                if(mSocket == null)
                                {
                                        return null;
                                }
                                return mSocket.RemoteEndPoint;
                        }
                }

                #region 클라이언트(Client)

                /// <summary>
                /// Client entry; isReq decides whether connect success or failure is reported. A
                /// new socket is created on every call and replaces mSocket.
                /// </summary>
                public void Start(EndPoint remote_end_point, bool isReq)
                {
                        try
                        {
                                //원격지로 연결
                                IsReturn = isReq;
                                // AddressFamily.InterNetwork with Stream and Tcp makes this an
                                // IPv4 TCP socket.
                                mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                                // Returns at once; the outcome arrives on another thread in
                                // AsyncConnectCallback.
                                mSocket.BeginConnect(remote_end_point, new AsyncCallback(AsyncConnectCallback), this);
                        }
                        catch (Exception ee)
                        {
                                // Synchronous errors from creating the socket or starting the
                                // connect are reported like a failed connect, and only when
                                // IsReturn is set.
                                if (IsReturn)
                                {
                                        OnConnectFailed(ee);
                                        IsReturn = false;
                                }
                        }
                }

                /// <summary>
                /// Completes the connect and then reuses the server path, so client and server
                /// sockets get the same setup; a refused or timed-out connect surfaces here as an
                /// exception from EndConnect.
                /// </summary>
                private void AsyncConnectCallback(IAsyncResult ar)
                {
                        try
                        {
                                //원격지 연결됨
                                mSocket.EndConnect(ar);
                                // Passing the same socket leaves mSocket unchanged but runs the
                                // queue reset, OnConnected and the first receive.
                                Start(mSocket);
                        }
                        catch (Exception ee)
                        {
                                if (IsReturn)
                                {
                                        OnConnectFailed(ee);
                                        IsReturn = false;
                                }
                        }
                }
                #endregion

                #region 서버(Server)

                /// <summary>
                /// Takes a socket that is already connected. OnConnected fires here only if
                /// IsReturn was set beforehand: the client path sets it, but a direct call does not
                /// unless the caller sets it first.
                /// </summary>
                public void Start(Socket socket)
                {
                        try
                        {
                                mSocket = socket;

                                // Sends left over from an earlier connection are discarded, so the
                                // new connection starts with an empty queue and no send marked as
                                // running.
                                lock (mQueue)
                                {
                                        mQueue.Clear();
                                        mSendStatus = SendStatus.Ready;
                                }

                                if (IsReturn)
                                {
                                        // Raised before the first BeginReceive, so OnReceived
                                        // can't be called before the derived class has seen the
                                        // connect.
                                        OnConnected();
                                        IsReturn = false;
                                }

                                // ReceiveSize is 0 in a fresh session, so the read may fill the
                                // whole buffer from offset 0 (1024 bytes by default).
                                var session = new ReceiveSession(bufferSize);
                                mSocket.BeginReceive(session.Buffer, session.ReceiveSize, session.Buffer.Length - session.ReceiveSize, SocketFlags.None, new AsyncCallback(AsyncReceiveCallback), session);
                        }
                        catch (Exception ee)
                        {
                                if (IsReturn)
                                {
                                        OnConnectFailed(ee);
                                        IsReturn = false;
                                }
                        }
                }

                #endregion

                #region 공통(Common)

                /// <summary>
                /// Receive loop body: each completion delivers one chunk and posts a new read with
                /// a fresh buffer, so the array handed to OnReceived is not reused by later reads.
                /// TCP keeps no message boundaries, so one chunk can hold part of a message or
                /// several messages.
                /// </summary>
                private void AsyncReceiveCallback(IAsyncResult ar)
                {
                        try
                        {
                                //데이터 받음
                                var session = (ReceiveSession)ar.AsyncState;
                                int received = mSocket.EndReceive(ar);
                                // A zero-byte read means the peer closed its side; throwing sends
                                // it to the catch, which reports a disconnect and ends the loop.
                                if (received == 0)
                                {
                                        throw new Exception("EndReceive(...) returned 0.");
                                }

                                session.ReceiveSize = received;
                                if (received > 0)
                                {
                                        // Only the first received bytes of the 1024-byte buffer
                                        // are valid, hence the length argument; for example, a
                                        // 10-byte reply gives recv_len 10 and the rest of the
                                        // array stays zero.
                                        OnReceived(session.Buffer, received);
                                }

                                session = new ReceiveSession(bufferSize);
                                // The next read is posted only after OnReceived returns, so
                                // receive callbacks for one socket run one after another and a
                                // slow handler delays further reading.
                                mSocket.BeginReceive(session.Buffer, session.ReceiveSize, session.Buffer.Length - session.ReceiveSize, SocketFlags.None, new AsyncCallback(AsyncReceiveCallback), session);
                        }
                        catch (Exception ee)
                        {
                                // Any exception ends the loop, because no new read is posted from
                                // here. That includes one thrown by OnReceived itself, and every
                                // case is reported as a disconnect.
                                OnDisconnected(ee);
                                IsReturn = false;
                        }
                }

                /// <summary>
                /// Queues packet_len bytes from the start of data_buffer. SendSession keeps a
                /// reference to the array rather than a copy, so the caller must leave it unchanged
                /// until the send completes. When nothing is running the packet is sent at once;
                /// otherwise AsyncSendCallback picks it up later in FIFO order.
                /// </summary>
                public void Send(byte[] data_buffer, int packet_len)
                {
                        try
                        {
                                if (Connected)
                                {
                                        SendSession session = null;
                                        session = new SendSession(data_buffer, packet_len);

                                        lock (mQueue)
                                        {
                                                mQueue.Enqueue(session);
                                                // Enqueue then dequeue keeps one code path: with an
                                                // empty queue and Ready status, the packet just
                                                // added is the one sent.
                                                if (mSendStatus == SendStatus.Ready)
                                                {
                                                        mSendStatus = SendStatus.Sending;
                                                        var s = (SendSession)mQueue.Dequeue();
                                                        // BeginSend is started while the lock is still held,
                                                        // so a concurrent Send or send completion waits
                                                        // until the chain has begun and mSendStatus matches
                                                        // it.
                                                        mSocket.BeginSend(s.Buffer, s.SentSize, s.PacketLen - s.SentSize, SocketFlags.None, new AsyncCallback(AsyncSendCallback), s);
                                                }
                                        }
                                }
                                else
                                {
                                        // When not connected, the packet is dropped without
                                        // raising OnSendFailed, and any queued packets are
                                        // discarded with it.
                                        lock (mQueue)
                                        {
                                                mQueue.Clear();
                                                mSendStatus = SendStatus.Ready;
                                        }
                                }
                        }
                        catch (Exception ee)
                        {
                                OnSendFailed(ee);
                        }
                }

                /// <summary>
                /// Continues a send chain. It finishes a partial send, or else starts the next
                /// queued packet, and it returns to Ready when the queue is empty. Only one chain
                /// runs at a time, so packets go out whole and in queue order.
                /// </summary>
                private void AsyncSendCallback(IAsyncResult ar)
                {
                        try
                        {
                                if (Connected)
                                {
                                        //보냄
                                        var session = (SendSession)ar.AsyncState;
                                        int sent = mSocket.EndSend(ar);
                                        // Zero bytes sent is turned into an exception and reported
                                        // through OnSendFailed.
                                        if (sent == 0)
                                        {
                                                throw new Exception("EndSend(...) returned 0.");
                                        }

                                        session.SentSize += sent;
                                        // Example: PacketLen 3000 with 2048 bytes sent leaves 952
                                        // bytes, which the BeginSend below sends from offset 2048.
                                        if (session.SentSize < session.PacketLen)
                                        { //나머지 보냄
                                                mSocket.BeginSend(session.Buffer, session.SentSize, session.PacketLen - session.SentSize, SocketFlags.None, new AsyncCallback(AsyncSendCallback), session);
                                        }
                                        else
                                        { //큐에 대기중인 데이터 보냄
                                                lock (mQueue)
                                                {
                                                        if (0 < mQueue.Count)
                                                        {
                                                                session = (SendSession)mQueue.Dequeue();
                                                                mSocket.BeginSend(session.Buffer, session.SentSize, session.PacketLen - session.SentSize, SocketFlags.None, new AsyncCallback(AsyncSendCallback), session);
                                                        }
                                                        else
                                                        {
                                                                // Ready is set only here, under the lock. A Send
                                                                // that races with this completion either sees
                                                                // Sending and queues its packet, which the branch
                                                                // above picks up, or sees Ready and starts a new
                                                                // chain.
                                                                mSendStatus = SendStatus.Ready;
                                                        }
                                                }
                                        }
                                }
                                else
                                {
                                        // If the socket went down in the middle of a chain, the
                                        // remaining bytes and all queued packets are dropped, and
                                        // the status resets so a later connection can send.
                                        lock (mQueue)
                                        {
                                                mQueue.Clear();
                                                mSendStatus = SendStatus.Ready;
                                        }
                                }
                        }
                        catch (Exception ee)
                        {
                                OnSendFailed(ee);
                        }
                }

                /// <summary>
                /// Shuts down both directions and closes the socket only while it still reports
                /// connected; errors are swallowed. Closing makes the pending receive complete with
                /// an exception, which ends the receive loop through OnDisconnected.
                /// </summary>
                public void Stop(bool isReq)
                {
                        try
                        {
                                if (Connected)
                                {
                                        IsReturn = isReq;
                                        mSocket.Shutdown(SocketShutdown.Both);
                                        mSocket.Close();
                                }
                        }
                        catch
                        {

                        }

                }

                #endregion
                #region 보조(Util)

                /// <summary>
                /// UTF-8 with no length prefix, so the receiving side must know where the string
                /// ends.
                /// </summary>
                public byte[] EncodeString(string value)
                {
                        return Encoding.UTF8.GetBytes(value);
                }

                public string DecodeString(byte[] value)
                {
                        return Encoding.UTF8.GetString(value);
                }

                /// <summary>
                /// BitConverter uses the machine's byte order; on little-endian hardware 1 becomes
                /// the bytes 01 00 00 00.
                /// </summary>
                public byte[] EncodeInt32(int value)
                {
                        return BitConverter.GetBytes(value);
                }

                /// <summary>
                /// Reads only the first four bytes; a shorter array throws.
                /// </summary>
                public int DecodeInt32(byte[] value)
                {
                        return BitConverter.ToInt32(value, 0);
                }

                public byte[] EncodeLong(long value)
                {
                        return BitConverter.GetBytes(value);
                }

                public long DecodeLong(byte[] value)
                {
                        return BitConverter.ToInt64(value, 0);
                }

                /// <summary>
                /// Encodes the 8-byte Ticks count only; DateTimeKind is not stored, so a decoded
                /// value comes back as Unspecified.
                /// </summary>
                public byte[] EncodeDateTime(DateTime value)
                {
                        return this.EncodeLong(value.Ticks);
                }

                public DateTime DecodeDateTime(byte[] value)
                {
                        return new DateTime(this.DecodeLong(value));
                }

                #endregion
        }
}
