// Stand-in for Lidgren.Network: plain networking replacement over UDP sockets, written for this project.
// NetConnection: one end of a connection between two peers. It numbers the messages of each delivery
// method and channel, keeps reliable ones until the remote end acknowledges them (resending them
// meanwhile), puts ordered ones back in order, drops old sequenced ones, splits messages too big for one
// datagram into fragments, pings the remote end for the round-trip time and drops it when it goes silent.
using System;
using System.Collections.Generic;
using System.Net;

namespace Lidgren.Network
{
    /// <summary>
    /// Holds one connection's state; the handshake, send and receive methods expect the peer's lock
    /// to be held. The peer's network thread drives it through Heartbeat and the Receive methods,
    /// and outgoing data goes through EnqueueMessage and then Flush. Unlike Lidgren, whose
    /// NetConnection.SendMessage returns a NetSendResult, sends here report nothing, and a message
    /// sent while not connected is dropped silently.
    /// </summary>
    public class NetConnection
    {
        #region Constants

        internal const int CHANNELS_PER_METHOD = 32;
        private const int METHODS = 5;
        private const int WINDOW_SIZE = 128;
        private const int FRAGMENT_SIZE = 1200;
        /// <summary>
        /// Pings go out at this fixed one-second interval, whereas Lidgren takes the interval from
        /// NetPeerConfiguration.PingInterval.
        /// </summary>
        private const double PING_INTERVAL = 1.0;
        /// <summary>
        /// The connect record is resent at this fixed one-second interval, whereas Lidgren uses
        /// NetPeerConfiguration.ResendHandshakeInterval.
        /// </summary>
        private const double HANDSHAKE_INTERVAL = 1.0;
        private const double DISCONNECT_LINGER = 1.0;

        #endregion

        #region Fields

        private readonly NetPeer m_peer;
        private NetConnectionStatus m_status;
        private float m_averageRoundtripTime;
        private bool m_hasRoundtripTime;

        private double m_lastHeard;
        private double m_nextPing;
        private int m_pingNumber;
        private double m_nextHandshake;
        private int m_handshakeAttempts;
        private byte[] m_localHailData;
        private int m_localHailBits;
        private string m_disconnectReason;
        private double m_disconnectDeadline;

        private readonly int[] m_sendSequence = new int[METHODS * CHANNELS_PER_METHOD];
        private readonly ReceiveChannel[] m_receiveChannels = new ReceiveChannel[METHODS * CHANNELS_PER_METHOD];
        private readonly Queue<OutgoingRecord> m_sendQueue = new Queue<OutgoingRecord>();
        private readonly Dictionary<long, OutgoingRecord> m_unacked = new Dictionary<long, OutgoingRecord>();
        private readonly List<long> m_acksToSend = new List<long>();
        private readonly Dictionary<int, FragmentedMessage> m_fragments = new Dictionary<int, FragmentedMessage>();
        private int m_nextFragmentGroup;

        private class OutgoingRecord
        {
            public byte[] Bytes;
            public bool Reliable;
            public long Key;
            public double LastSent;
        }

        private class ReceivedPart
        {
            public bool Fragment;
            public int Group;
            public int TotalBits;
            public int Offset;
            public int Bits;
            public byte[] Bytes;
        }

        private class ReceiveChannel
        {
            public int Next;
            public int LastSequenced = -1;
            public readonly HashSet<int> Seen = new HashSet<int>();
            public readonly Dictionary<int, ReceivedPart> Held = new Dictionary<int, ReceivedPart>();
        }

        private class FragmentedMessage
        {
            public byte[] Data;
            public int TotalBits;
            public int ReceivedBytes;
        }

        #endregion

        internal NetConnection(NetPeer peer, IPEndPoint remoteEndPoint)
        {
            m_peer = peer;
            RemoteEndPoint = remoteEndPoint;
            m_lastHeard = NetTime.Now;
        }

        #region Properties

        public IPEndPoint RemoteEndPoint { get; private set; }

        /// <summary>
        /// The unique identifier of the peer at the other end (sent in the handshake)
        /// </summary>
        public long RemoteUniqueIdentifier { get; internal set; }

        /// <summary>
        /// The hail message the remote end sent with its connect; null if it sent none
        /// </summary>
        public NetIncomingMessage RemoteHailMessage { get; internal set; }

        public NetConnectionStatus Status
        {
            get { return m_status; }
        }

        /// <summary>
        /// Smoothed round-trip time in seconds (0 until the first ping has come back)
        /// </summary>
        public float AverageRoundtripTime
        {
            get { return m_averageRoundtripTime; }
        }

        public object Tag { get; set; }

        #endregion

        #region Public

        public void SendMessage(NetOutgoingMessage msg, NetDeliveryMethod method, int sequenceChannel)
        {
            m_peer.SendMessage(msg, this, method, sequenceChannel);
        }

        /// <summary>
        /// Sends what is queued, then tells the remote end the reason and closes the connection
        /// </summary>
        public void Disconnect(string byeMessage)
        {
            lock (m_peer.m_lock)
            {
                if (m_status == NetConnectionStatus.Disconnected || m_status == NetConnectionStatus.Disconnecting)
                {
                    return;
                }
                if (m_status != NetConnectionStatus.Connected)
                {
                    m_peer.SendRecord(NetPeer.BuildDisconnect(byeMessage), RemoteEndPoint);
                    Close(byeMessage, true);
                    return;
                }
                m_status = NetConnectionStatus.Disconnecting;
                m_disconnectReason = byeMessage;
                m_disconnectDeadline = NetTime.Now + DISCONNECT_LINGER;
                Flush(NetTime.Now);
            }
        }

        /// <summary>
        /// Accepts a connection waiting for approval (a ConnectionApproval message)
        /// </summary>
        public void Approve()
        {
            lock (m_peer.m_lock)
            {
                if (m_status == NetConnectionStatus.RespondedAwaitingApproval)
                {
                    SetConnected();
                    m_peer.SendRecord(m_peer.BuildConnectResponse(), RemoteEndPoint);
                }
            }
        }

        /// <summary>
        /// Refuses a connection waiting for approval; the remote end gets the reason in its Disconnected status
        /// </summary>
        public void Deny(string reason)
        {
            lock (m_peer.m_lock)
            {
                if (m_status == NetConnectionStatus.RespondedAwaitingApproval)
                {
                    m_peer.SendRecord(NetPeer.BuildDisconnect(reason), RemoteEndPoint);
                    Close(reason, false);
                }
            }
        }

        public override string ToString()
        {
            return "[NetConnection to " + RemoteEndPoint + " " + m_status + "]";
        }

        #endregion

        #region Handshake and status (called with the peer locked)

        internal void InitiateConnect(NetOutgoingMessage hail)
        {
            if (hail != null)
            {
                m_localHailData = hail.CopyBytes();
                m_localHailBits = hail.LengthBits;
            }
            m_status = NetConnectionStatus.InitiatedConnect;
            m_nextHandshake = NetTime.Now;
            m_peer.EmitStatusChanged(this, m_status, "Connecting");
        }

        internal void SetAwaitingApproval()
        {
            m_status = NetConnectionStatus.RespondedAwaitingApproval;
        }

        internal void SetConnected()
        {
            double now = NetTime.Now;
            m_status = NetConnectionStatus.Connected;
            m_lastHeard = now;
            m_nextPing = now;
            m_peer.EmitStatusChanged(this, m_status, "Connected");
        }

        /// <summary>
        /// Marks the connection disconnected, forgets it and (if asked) tells the program why
        /// </summary>
        internal void Close(string reason, bool emitStatus)
        {
            if (m_status == NetConnectionStatus.Disconnected)
            {
                return;
            }
            m_status = NetConnectionStatus.Disconnected;
            m_sendQueue.Clear();
            m_unacked.Clear();
            m_acksToSend.Clear();
            m_fragments.Clear();
            m_peer.RemoveConnection(this);
            if (emitStatus)
            {
                m_peer.EmitStatusChanged(this, m_status, reason ?? string.Empty);
            }
        }

        internal void Heard(double now)
        {
            m_lastHeard = now;
        }

        #endregion

        #region Sending (called with the peer locked)

        internal void EnqueueMessage(byte[] bytes, int bits, NetDeliveryMethod method, int channel)
        {
            if (m_status != NetConnectionStatus.Connected)
            {
                return;
            }
            if (channel < 0 || channel >= CHANNELS_PER_METHOD)
            {
                throw new NetException("Sequence channel must be 0 to " + (CHANNELS_PER_METHOD - 1));
            }
            if (bytes.Length <= FRAGMENT_SIZE)
            {
                EnqueueRecord(method, channel, false, 0, bits, 0, bytes, bytes.Length);
                return;
            }
            //Too big for one datagram: fragments, sent reliably (in order if asked)
            if (method != NetDeliveryMethod.ReliableOrdered)
            {
                method = NetDeliveryMethod.ReliableUnordered;
            }
            int group = m_nextFragmentGroup++;
            for (int offset = 0; offset < bytes.Length; offset += FRAGMENT_SIZE)
            {
                int length = Math.Min(FRAGMENT_SIZE, bytes.Length - offset);
                byte[] chunk = new byte[length];
                Buffer.BlockCopy(bytes, offset, chunk, 0, length);
                EnqueueRecord(method, channel, true, group, bits, offset, chunk, length);
            }
        }

        private void EnqueueRecord(NetDeliveryMethod method, int channel, bool fragment, int group, int totalBits, int offset, byte[] chunk, int length)
        {
            int channelIndex = (int)method * CHANNELS_PER_METHOD + channel;
            // Each method and channel pair numbers its messages with a plain int counter, unlike
            // Lidgren, whose sequence numbers wrap modulo 1024.
            int sequence = m_sendSequence[channelIndex]++;
            NetBuffer record = new NetBuffer(length + 24);
            record.WriteBits(NetPeer.RECORD_DATA, 8);
            record.WriteBits((byte)method, 8);
            record.WriteBits((uint)channel, 8);
            record.Write(sequence);
            record.Write(fragment);
            record.WriteBits(0, 7);
            if (fragment)
            {
                record.Write(group);
                record.Write(totalBits);
                record.Write(offset);
                record.Write(length);
            }
            else
            {
                record.Write(totalBits);
            }
            record.WriteBitsFrom(chunk, length * 8);

            OutgoingRecord outgoing = new OutgoingRecord();
            outgoing.Bytes = TrimmedBytes(record);
            outgoing.Reliable = method >= NetDeliveryMethod.ReliableUnordered;
            outgoing.Key = ((long)channelIndex << 32) | (uint)sequence;
            m_sendQueue.Enqueue(outgoing);
        }

        private static byte[] TrimmedBytes(NetBuffer buffer)
        {
            byte[] bytes = new byte[buffer.LengthBytes];
            Buffer.BlockCopy(buffer.m_data, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// Handshake, pings, time-out and lingering disconnect, then the send queue
        /// </summary>
        internal void Heartbeat(double now)
        {
            switch (m_status)
            {
                case NetConnectionStatus.InitiatedConnect:
                    if (now >= m_nextHandshake)
                    {
                        if (m_handshakeAttempts >= Math.Max(1, m_peer.Configuration.MaximumHandshakeAttempts))
                        {
                            Close("Failed to establish connection - no response from remote host", true);
                            return;
                        }
                        m_handshakeAttempts++;
                        m_nextHandshake = now + HANDSHAKE_INTERVAL;
                        m_peer.SendRecord(m_peer.BuildConnect(m_localHailData, m_localHailBits), RemoteEndPoint);
                    }
                    return;
                case NetConnectionStatus.Connected:
                case NetConnectionStatus.Disconnecting:
                    if (now - m_lastHeard > m_peer.Configuration.ConnectionTimeout)
                    {
                        Close("Connection timed out", true);
                        return;
                    }
                    if (now >= m_nextPing)
                    {
                        m_nextPing = now + PING_INTERVAL;
                        NetBuffer ping = new NetBuffer(16);
                        ping.WriteBits(NetPeer.RECORD_PING, 8);
                        ping.Write(m_pingNumber++);
                        ping.WriteDouble(now);
                        m_peer.SendRecord(TrimmedBytes(ping), RemoteEndPoint);
                    }
                    Flush(now);
                    if (m_status == NetConnectionStatus.Disconnecting && ((m_sendQueue.Count == 0 && m_unacked.Count == 0) || now > m_disconnectDeadline))
                    {
                        m_peer.SendRecord(NetPeer.BuildDisconnect(m_disconnectReason), RemoteEndPoint);
                        Close(m_disconnectReason, true);
                    }
                    return;
            }
        }

        /// <summary>
        /// Sends acks, due resends and queued records (reliable ones while the window has room), packed into datagrams
        /// </summary>
        internal void Flush(double now)
        {
            if (m_status != NetConnectionStatus.Connected && m_status != NetConnectionStatus.Disconnecting)
            {
                return;
            }
            NetPeer.DatagramPacker packer = m_peer.Packer(RemoteEndPoint);
            for (int i = 0; i < m_acksToSend.Count; i++)
            {
                long key = m_acksToSend[i];
                int channelIndex = (int)(key >> 32);
                byte[] ack = new byte[7];
                ack[0] = NetPeer.RECORD_ACK;
                ack[1] = (byte)(channelIndex / CHANNELS_PER_METHOD);
                ack[2] = (byte)(channelIndex % CHANNELS_PER_METHOD);
                uint sequence = (uint)key;
                ack[3] = (byte)sequence;
                ack[4] = (byte)(sequence >> 8);
                ack[5] = (byte)(sequence >> 16);
                ack[6] = (byte)(sequence >> 24);
                packer.Add(ack);
            }
            m_acksToSend.Clear();

            if (m_unacked.Count > 0)
            {
                double resendDelay = 0.1 + 2.0 * m_averageRoundtripTime;
                foreach (OutgoingRecord record in m_unacked.Values)
                {
                    if (now - record.LastSent > resendDelay)
                    {
                        record.LastSent = now;
                        packer.Add(record.Bytes);
                    }
                }
            }

            while (m_sendQueue.Count > 0)
            {
                OutgoingRecord record = m_sendQueue.Peek();
                if (record.Reliable)
                {
                    if (m_unacked.Count >= WINDOW_SIZE)
                    {
                        break;
                    }
                    record.LastSent = now;
                    m_unacked[record.Key] = record;
                }
                m_sendQueue.Dequeue();
                packer.Add(record.Bytes);
            }
            packer.Finish();
        }

        #endregion

        #region Receiving (called with the peer locked)

        internal void ReceivePing(int number, double time)
        {
            NetBuffer pong = new NetBuffer(16);
            pong.WriteBits(NetPeer.RECORD_PONG, 8);
            pong.Write(number);
            pong.WriteDouble(time);
            m_peer.SendRecord(TrimmedBytes(pong), RemoteEndPoint);
        }

        internal void ReceivePong(double time, double now)
        {
            float sample = (float)Math.Max(0.0, now - time);
            if (!m_hasRoundtripTime)
            {
                m_averageRoundtripTime = sample;
                m_hasRoundtripTime = true;
            }
            else
            {
                m_averageRoundtripTime = m_averageRoundtripTime * 0.7f + sample * 0.3f;
            }
            if (m_peer.Configuration.IsMessageTypeEnabled(NetIncomingMessageType.ConnectionLatencyUpdated))
            {
                NetBuffer content = new NetBuffer(4);
                content.Write(m_averageRoundtripTime);
                NetIncomingMessage msg = new NetIncomingMessage(NetIncomingMessageType.ConnectionLatencyUpdated, content.m_data, content.m_bitLength);
                msg.SenderConnection = this;
                msg.SenderEndPoint = RemoteEndPoint;
                m_peer.ReleaseMessage(msg);
            }
        }

        internal void ReceiveAck(int method, int channel, int sequence)
        {
            long key = ((long)(method * CHANNELS_PER_METHOD + channel) << 32) | (uint)sequence;
            m_unacked.Remove(key);
        }

        internal void ReceiveData(NetBuffer packet)
        {
            int method = (int)packet.ReadBits(8);
            int channel = (int)packet.ReadBits(8);
            int sequence = packet.ReadInt32();
            ReceivedPart part = new ReceivedPart();
            part.Fragment = packet.ReadBoolean();
            packet.ReadBits(7);
            if (part.Fragment)
            {
                part.Group = packet.ReadInt32();
                part.TotalBits = packet.ReadInt32();
                part.Offset = packet.ReadInt32();
                part.Bytes = packet.ReadBytes(packet.ReadInt32());
            }
            else
            {
                part.Bits = packet.ReadInt32();
                part.Bytes = packet.ReadBytes((part.Bits + 7) >> 3);
            }
            if (method >= METHODS || channel >= CHANNELS_PER_METHOD || m_status != NetConnectionStatus.Connected)
            {
                return;
            }
            int channelIndex = method * CHANNELS_PER_METHOD + channel;
            ReceiveChannel receive = m_receiveChannels[channelIndex];
            if (receive == null)
            {
                receive = m_receiveChannels[channelIndex] = new ReceiveChannel();
            }
            NetDeliveryMethod deliveryMethod = (NetDeliveryMethod)method;
            if (deliveryMethod >= NetDeliveryMethod.ReliableUnordered)
            {
                m_acksToSend.Add(((long)channelIndex << 32) | (uint)sequence);
            }
            switch (deliveryMethod)
            {
                case NetDeliveryMethod.Unreliable:
                    Deliver(part);
                    break;
                case NetDeliveryMethod.UnreliableSequenced:
                case NetDeliveryMethod.ReliableSequenced:
                    if (sequence > receive.LastSequenced)
                    {
                        receive.LastSequenced = sequence;
                        Deliver(part);
                    }
                    break;
                case NetDeliveryMethod.ReliableUnordered:
                    if (sequence >= receive.Next && receive.Seen.Add(sequence))
                    {
                        while (receive.Seen.Remove(receive.Next))
                        {
                            receive.Next++;
                        }
                        Deliver(part);
                    }
                    break;
                case NetDeliveryMethod.ReliableOrdered:
                    if (sequence == receive.Next)
                    {
                        Deliver(part);
                        receive.Next++;
                        ReceivedPart held;
                        while (receive.Held.TryGetValue(receive.Next, out held))
                        {
                            receive.Held.Remove(receive.Next);
                            Deliver(held);
                            receive.Next++;
                        }
                    }
                    else if (sequence > receive.Next && !receive.Held.ContainsKey(sequence))
                    {
                        receive.Held[sequence] = part;
                    }
                    break;
            }
        }

        private void Deliver(ReceivedPart part)
        {
            byte[] data = part.Bytes;
            int bits = part.Bits;
            if (part.Fragment)
            {
                FragmentedMessage message;
                if (!m_fragments.TryGetValue(part.Group, out message))
                {
                    message = new FragmentedMessage();
                    message.TotalBits = part.TotalBits;
                    message.Data = new byte[(part.TotalBits + 7) >> 3];
                    m_fragments[part.Group] = message;
                }
                if (part.Offset < 0 || part.Offset + part.Bytes.Length > message.Data.Length)
                {
                    return;
                }
                Buffer.BlockCopy(part.Bytes, 0, message.Data, part.Offset, part.Bytes.Length);
                message.ReceivedBytes += part.Bytes.Length;
                if (message.ReceivedBytes < message.Data.Length)
                {
                    return;
                }
                m_fragments.Remove(part.Group);
                data = message.Data;
                bits = message.TotalBits;
            }
            NetIncomingMessage msg = new NetIncomingMessage(NetIncomingMessageType.Data, data, bits);
            msg.SenderConnection = this;
            msg.SenderEndPoint = RemoteEndPoint;
            m_peer.Statistics.MessageReceived();
            m_peer.ReleaseMessage(msg);
        }

        #endregion
    }
}
