// Stand-in for Lidgren.Network: plain networking replacement over UDP sockets, written for this project.
// NetPeer: one UDP socket and a network thread that receives datagrams, runs the handshakes, acks,
// resends, pings and time-outs, and queues what arrives as NetIncomingMessages for ReadMessage.
// A datagram holds one or more records, each starting with its record type byte.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lidgren.Network
{
    /// <summary>
    /// Owns the UDP socket and the background network thread that receives datagrams, routes each
    /// record to the NetConnection for the sender's address and runs every connection's Heartbeat.
    /// m_lock guards the connections and their send state. Received messages wait in m_incoming
    /// under that queue's own lock until ReadMessage or WaitMessage takes them.
    /// </summary>
    public class NetPeer
    {
        #region Constants

        internal const byte RECORD_CONNECT = 1;
        internal const byte RECORD_CONNECT_RESPONSE = 2;
        internal const byte RECORD_DISCONNECT = 3;
        internal const byte RECORD_PING = 4;
        internal const byte RECORD_PONG = 5;
        internal const byte RECORD_DATA = 6;
        internal const byte RECORD_ACK = 7;
        internal const byte RECORD_DISCOVERY = 8;
        internal const byte RECORD_DISCOVERY_RESPONSE = 9;
        internal const byte RECORD_UNCONNECTED = 10;

        internal const int DATAGRAM_SIZE = 1400;
        private const int RECEIVE_BUFFER_SIZE = 65536;

        #endregion

        #region Fields

        internal readonly object m_lock = new object();
        private readonly NetPeerConfiguration m_configuration;
        private readonly NetPeerStatistics m_statistics = new NetPeerStatistics();
        private readonly long m_uniqueIdentifier;
        private readonly bool m_acceptsConnections;
        private readonly List<NetConnection> m_connections = new List<NetConnection>();
        private readonly Dictionary<IPEndPoint, NetConnection> m_connectionLookup = new Dictionary<IPEndPoint, NetConnection>();
        private readonly Queue<NetIncomingMessage> m_incoming = new Queue<NetIncomingMessage>();
        private readonly byte[] m_receiveBuffer = new byte[RECEIVE_BUFFER_SIZE];
        private readonly DatagramPacker m_packer;

        private Socket m_socket;
        private Thread m_networkThread;
        private volatile bool m_stopNetworkThread;
        private volatile NetPeerStatus m_status = NetPeerStatus.NotRunning;
        private NetUPnP m_upnp;

        #endregion

        internal NetPeer(NetPeerConfiguration config, bool acceptsConnections)
        {
            m_configuration = config;
            m_acceptsConnections = acceptsConnections;
            byte[] identifier = Guid.NewGuid().ToByteArray();
            m_uniqueIdentifier = BitConverter.ToInt64(identifier, 0) ^ BitConverter.ToInt64(identifier, 8);
            m_packer = new DatagramPacker(this);
        }

        #region Properties

        public NetPeerConfiguration Configuration
        {
            get { return m_configuration; }
        }

        public NetPeerStatus Status
        {
            get { return m_status; }
        }

        public NetPeerStatistics Statistics
        {
            get { return m_statistics; }
        }

        /// <summary>
        /// The game number stamped on every message this peer creates
        /// </summary>
        public int GameNumber { get; set; }

        /// <summary>
        /// A copy of the list of connected connections
        /// </summary>
        public List<NetConnection> Connections
        {
            get
            {
                lock (m_lock)
                {
                    List<NetConnection> connected = new List<NetConnection>(m_connections.Count);
                    foreach (NetConnection connection in m_connections)
                    {
                        if (connection.Status == NetConnectionStatus.Connected)
                        {
                            connected.Add(connection);
                        }
                    }
                    return connected;
                }
            }
        }

        public int ConnectionsCount
        {
            get { return Connections.Count; }
        }

        /// <summary>
        /// Port forwarding; null unless the configuration enabled UPnP
        /// </summary>
        public NetUPnP UPnP
        {
            get { return m_upnp; }
        }

        #endregion

        #region Start and shutdown

        /// <summary>
        /// Binds the socket (throws SocketException if the port is taken) and starts the network thread
        /// </summary>
        public void Start()
        {
            lock (m_lock)
            {
                if (m_status == NetPeerStatus.Running)
                {
                    return;
                }
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                try
                {
                    //A port another program holds must fail the start (Mono allows sharing it unless told not to)
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
                    socket.ReceiveBufferSize = 1 << 20;
                    socket.SendBufferSize = 1 << 20;
                    socket.Bind(new IPEndPoint(IPAddress.Any, m_configuration.Port));
                }
                catch
                {
                    socket.Close();
                    throw;
                }
                m_socket = socket;
                if (m_configuration.EnableUPnP)
                {
                    m_upnp = new NetUPnP();
                }
                m_stopNetworkThread = false;
                m_status = NetPeerStatus.Running;
                m_networkThread = new Thread(NetworkLoop);
                m_networkThread.IsBackground = true;
                m_networkThread.Name = "Lidgren.Network thread";
                m_networkThread.Start();
            }
        }

        /// <summary>
        /// Sends the bye message to every connection, stops the network thread and closes the socket
        /// </summary>
        public void Shutdown(string bye)
        {
            Thread networkThread;
            lock (m_lock)
            {
                if (m_status != NetPeerStatus.Running)
                {
                    return;
                }
                m_status = NetPeerStatus.ShutdownRequested;
                // The connections are flushed, sent the bye and closed here on the calling thread,
                // and the call then waits up to a second for the network thread to end. Lidgren's
                // Shutdown instead only requests the shutdown and returns, leaving that work to
                // its network thread.
                double now = NetTime.Now;
                foreach (NetConnection connection in m_connections.ToArray())
                {
                    connection.Flush(now);
                    SendRecord(BuildDisconnect(bye), connection.RemoteEndPoint);
                    connection.Close(bye, true);
                }
                m_stopNetworkThread = true;
                networkThread = m_networkThread;
                m_networkThread = null;
            }
            if (networkThread != null && networkThread != Thread.CurrentThread)
            {
                networkThread.Join(1000);
            }
            lock (m_lock)
            {
                if (m_socket != null)
                {
                    m_socket.Close();
                    m_socket = null;
                }
                m_status = NetPeerStatus.NotRunning;
            }
        }

        #endregion

        #region Messages

        public NetOutgoingMessage CreateMessage()
        {
            return new NetOutgoingMessage(m_configuration.DefaultOutgoingMessageCapacity, GameNumber);
        }

        public NetOutgoingMessage CreateMessage(string content)
        {
            NetOutgoingMessage msg = CreateMessage();
            msg.Write(content);
            return msg;
        }

        /// <summary>
        /// The next received message, or null if there is none
        /// </summary>
        public NetIncomingMessage ReadMessage()
        {
            lock (m_incoming)
            {
                return m_incoming.Count > 0 ? m_incoming.Dequeue() : null;
            }
        }

        /// <summary>
        /// Waits up to the given time for a message and returns it (null if none came)
        /// </summary>
        public NetIncomingMessage WaitMessage(int maxMillis)
        {
            lock (m_incoming)
            {
                if (m_incoming.Count == 0)
                {
                    Monitor.Wait(m_incoming, maxMillis);
                }
                return m_incoming.Count > 0 ? m_incoming.Dequeue() : null;
            }
        }

        /// <summary>
        /// Gives the message's buffer back; the message must not be read after this
        /// </summary>
        public void Recycle(NetIncomingMessage msg)
        {
            if (msg != null)
            {
                // Recycling here only empties the message, whereas Lidgren returns it to a pool so
                // that later messages reuse it.
                msg.m_data = null;
                msg.m_bitLength = 0;
                msg.m_readPosition = 0;
            }
        }

        internal void ReleaseMessage(NetIncomingMessage msg)
        {
            if (!m_configuration.IsMessageTypeEnabled(msg.MessageType))
            {
                return;
            }
            lock (m_incoming)
            {
                m_incoming.Enqueue(msg);
                Monitor.PulseAll(m_incoming);
            }
        }

        internal void EmitStatusChanged(NetConnection connection, NetConnectionStatus status, string reason)
        {
            NetBuffer content = new NetBuffer(16);
            content.Write((byte)status);
            content.Write(reason);
            NetIncomingMessage msg = new NetIncomingMessage(NetIncomingMessageType.StatusChanged, content.m_data, content.m_bitLength);
            msg.SenderConnection = connection;
            msg.SenderEndPoint = connection.RemoteEndPoint;
            ReleaseMessage(msg);
        }

        private void EmitLibraryMessage(NetIncomingMessageType type, string text, IPEndPoint endPoint)
        {
            NetBuffer content = new NetBuffer(text.Length + 4);
            content.Write(text);
            NetIncomingMessage msg = new NetIncomingMessage(type, content.m_data, content.m_bitLength);
            msg.SenderEndPoint = endPoint;
            ReleaseMessage(msg);
        }

        #endregion

        #region Sending

        public void SendMessage(NetOutgoingMessage msg, NetConnection recipient, NetDeliveryMethod method, int sequenceChannel)
        {
            // Nothing is returned here, unlike Lidgren's SendMessage, which returns a
            // NetSendResult.
            if (msg == null || recipient == null)
            {
                throw new ArgumentNullException(msg == null ? "msg" : "recipient");
            }
            // The bytes are copied, so the same NetOutgoingMessage can be passed to SendMessage
            // again. Lidgren instead throws a NetException for a message that has already been
            // sent.
            byte[] bytes = msg.CopyBytes();
            lock (m_lock)
            {
                recipient.EnqueueMessage(bytes, msg.LengthBits, method, sequenceChannel);
                m_statistics.MessageSent();
            }
        }

        public void SendMessage(NetOutgoingMessage msg, IList<NetConnection> recipients, NetDeliveryMethod method, int sequenceChannel)
        {
            if (msg == null || recipients == null)
            {
                throw new ArgumentNullException(msg == null ? "msg" : "recipients");
            }
            byte[] bytes = msg.CopyBytes();
            lock (m_lock)
            {
                foreach (NetConnection recipient in recipients)
                {
                    if (recipient != null)
                    {
                        recipient.EnqueueMessage(bytes, msg.LengthBits, method, sequenceChannel);
                        m_statistics.MessageSent();
                    }
                }
            }
        }

        /// <summary>
        /// Sends what the connections have queued now instead of on the network thread's next turn
        /// </summary>
        public void FlushSendQueue()
        {
            lock (m_lock)
            {
                double now = NetTime.Now;
                foreach (NetConnection connection in m_connections.ToArray())
                {
                    connection.Flush(now);
                }
            }
        }

        public void SendUnconnectedMessage(NetOutgoingMessage msg, IPEndPoint recipient)
        {
            SendPayloadRecord(RECORD_UNCONNECTED, true, msg, recipient);
        }

        public void SendUnconnectedMessage(NetOutgoingMessage msg, string host, int port)
        {
            SendUnconnectedMessage(msg, new IPEndPoint(ResolveAddress(host), port));
        }

        /// <summary>
        /// Asks the peer at the address whether it answers discovery; the request may carry content
        /// </summary>
        public bool DiscoverKnownPeer(string host, int serverPort, NetOutgoingMessage request = null)
        {
            IPAddress address;
            try
            {
                address = ResolveAddress(host);
            }
            catch (NetException)
            {
                return false;
            }
            SendPayloadRecord(RECORD_DISCOVERY, true, request, new IPEndPoint(address, serverPort));
            return true;
        }

        public void SendDiscoveryResponse(NetOutgoingMessage msg, IPEndPoint recipient)
        {
            SendPayloadRecord(RECORD_DISCOVERY_RESPONSE, false, msg, recipient);
        }

        private void SendPayloadRecord(byte recordType, bool withAppIdentifier, NetOutgoingMessage msg, IPEndPoint recipient)
        {
            if (recipient == null)
            {
                throw new ArgumentNullException("recipient");
            }
            if (m_status != NetPeerStatus.Running)
            {
                throw new NetException("The peer must be started (Start) before sending");
            }
            NetBuffer record = new NetBuffer(msg != null ? msg.LengthBytes + 32 : 32);
            record.WriteBits(recordType, 8);
            if (withAppIdentifier)
            {
                record.Write(m_configuration.AppIdentifier);
            }
            record.Write(msg != null ? msg.LengthBits : 0);
            if (msg != null)
            {
                record.WriteBitsFrom(msg.CopyBytes(), msg.LengthBits);
            }
            lock (m_lock)
            {
                SendRecord(Trim(record), recipient);
                m_statistics.MessageSent();
            }
        }

        internal static IPAddress ResolveAddress(string host)
        {
            IPAddress address;
            if (IPAddress.TryParse(host, out address))
            {
                return address;
            }
            try
            {
                foreach (IPAddress candidate in Dns.GetHostAddresses(host))
                {
                    if (candidate.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return candidate;
                    }
                }
            }
            catch (SocketException)
            {
            }
            throw new NetException("Could not resolve host " + host);
        }

        #endregion

        #region Records and datagrams

        private static byte[] Trim(NetBuffer buffer)
        {
            byte[] bytes = new byte[buffer.LengthBytes];
            Buffer.BlockCopy(buffer.m_data, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        internal byte[] BuildConnect(byte[] hailData, int hailBits)
        {
            NetBuffer record = new NetBuffer(hailBits / 8 + 64);
            record.WriteBits(RECORD_CONNECT, 8);
            record.Write(m_configuration.AppIdentifier);
            record.WriteInt64(m_uniqueIdentifier);
            record.Write(hailData != null ? hailBits : -1);
            if (hailData != null)
            {
                record.WriteBitsFrom(hailData, hailBits);
            }
            return Trim(record);
        }

        internal byte[] BuildConnectResponse()
        {
            NetBuffer record = new NetBuffer(9);
            record.WriteBits(RECORD_CONNECT_RESPONSE, 8);
            record.WriteInt64(m_uniqueIdentifier);
            return Trim(record);
        }

        internal static byte[] BuildDisconnect(string reason)
        {
            NetBuffer record = new NetBuffer(32);
            record.WriteBits(RECORD_DISCONNECT, 8);
            record.Write(reason);
            return Trim(record);
        }

        /// <summary>
        /// Sends one record in a datagram of its own
        /// </summary>
        internal void SendRecord(byte[] record, IPEndPoint recipient)
        {
            SendDatagram(record, record.Length, recipient);
        }

        private void SendDatagram(byte[] data, int length, IPEndPoint recipient)
        {
            Socket socket = m_socket;
            if (socket == null)
            {
                return;
            }
            try
            {
                socket.SendTo(data, 0, length, SocketFlags.None, recipient);
                m_statistics.PacketSent(length);
            }
            catch (SocketException ex)
            {
                EmitLibraryMessage(NetIncomingMessageType.WarningMessage, "Send to " + recipient + " failed: " + ex.SocketErrorCode, recipient);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        internal DatagramPacker Packer(IPEndPoint recipient)
        {
            m_packer.Begin(recipient);
            return m_packer;
        }

        /// <summary>
        /// Packs records for one recipient into as few datagrams as fit
        /// </summary>
        internal class DatagramPacker
        {
            private readonly NetPeer m_peer;
            private readonly byte[] m_buffer = new byte[DATAGRAM_SIZE];
            private int m_length;
            private IPEndPoint m_recipient;

            public DatagramPacker(NetPeer peer)
            {
                m_peer = peer;
            }

            public void Begin(IPEndPoint recipient)
            {
                m_recipient = recipient;
                m_length = 0;
            }

            public void Add(byte[] record)
            {
                if (m_length + record.Length > DATAGRAM_SIZE)
                {
                    Finish();
                }
                if (record.Length > DATAGRAM_SIZE)
                {
                    m_peer.SendRecord(record, m_recipient);
                    return;
                }
                Buffer.BlockCopy(record, 0, m_buffer, m_length, record.Length);
                m_length += record.Length;
            }

            public void Finish()
            {
                if (m_length > 0)
                {
                    m_peer.SendDatagram(m_buffer, m_length, m_recipient);
                    m_length = 0;
                }
            }
        }

        #endregion

        #region Connections

        internal NetConnection AddConnection(IPEndPoint remoteEndPoint)
        {
            NetConnection connection = new NetConnection(this, remoteEndPoint);
            m_connections.Add(connection);
            m_connectionLookup[remoteEndPoint] = connection;
            return connection;
        }

        internal void RemoveConnection(NetConnection connection)
        {
            m_connections.Remove(connection);
            NetConnection known;
            if (m_connectionLookup.TryGetValue(connection.RemoteEndPoint, out known) && known == connection)
            {
                m_connectionLookup.Remove(connection.RemoteEndPoint);
            }
        }

        #endregion

        #region Network thread

        private void NetworkLoop()
        {
            while (!m_stopNetworkThread)
            {
                Socket socket = m_socket;
                if (socket == null)
                {
                    return;
                }
                try
                {
                    if (socket.Poll(1000, SelectMode.SelectRead))
                    {
                        while (!m_stopNetworkThread && socket.Available > 0)
                        {
                            EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                            int length = socket.ReceiveFrom(m_receiveBuffer, ref sender);
                            m_statistics.PacketReceived(length);
                            lock (m_lock)
                            {
                                if (!m_stopNetworkThread)
                                {
                                    HandleDatagram(length, (IPEndPoint)sender);
                                }
                            }
                        }
                    }
                    lock (m_lock)
                    {
                        if (!m_stopNetworkThread)
                        {
                            double now = NetTime.Now;
                            foreach (NetConnection connection in m_connections.ToArray())
                            {
                                connection.Heartbeat(now);
                            }
                        }
                    }
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException ex)
                {
                    //An ICMP error for an earlier datagram; the socket goes on working
                    EmitLibraryMessage(NetIncomingMessageType.WarningMessage, "Socket error: " + ex.SocketErrorCode, null);
                }
                catch (Exception ex)
                {
                    EmitLibraryMessage(NetIncomingMessageType.ErrorMessage, "Network thread error: " + ex.Message, null);
                }
            }
        }

        private void HandleDatagram(int length, IPEndPoint sender)
        {
            NetBuffer packet = new NetBuffer(m_receiveBuffer, length * 8);
            double now = NetTime.Now;
            NetConnection connection;
            m_connectionLookup.TryGetValue(sender, out connection);
            if (connection != null)
            {
                connection.Heard(now);
            }
            try
            {
                while (packet.RemainingBits >= 8)
                {
                    byte recordType = (byte)packet.ReadBits(8);
                    switch (recordType)
                    {
                        case RECORD_CONNECT:
                            {
                                string appIdentifier = packet.ReadString();
                                long remoteIdentifier = packet.ReadInt64();
                                int hailBits = packet.ReadInt32();
                                byte[] hail = hailBits >= 0 ? packet.ReadBytes((hailBits + 7) >> 3) : null;
                                HandleConnect(appIdentifier, remoteIdentifier, hail, hailBits, sender, ref connection);
                                break;
                            }
                        case RECORD_CONNECT_RESPONSE:
                            {
                                long remoteIdentifier = packet.ReadInt64();
                                if (connection != null && connection.Status == NetConnectionStatus.InitiatedConnect)
                                {
                                    connection.RemoteUniqueIdentifier = remoteIdentifier;
                                    connection.SetConnected();
                                }
                                break;
                            }
                        case RECORD_DISCONNECT:
                            {
                                string reason = packet.ReadString();
                                if (connection != null)
                                {
                                    connection.Close(reason, true);
                                    connection = null;
                                }
                                break;
                            }
                        case RECORD_PING:
                            {
                                int number = packet.ReadInt32();
                                double time = packet.ReadDouble();
                                if (connection != null && connection.Status == NetConnectionStatus.Connected)
                                {
                                    connection.ReceivePing(number, time);
                                }
                                break;
                            }
                        case RECORD_PONG:
                            {
                                packet.ReadInt32();
                                double time = packet.ReadDouble();
                                if (connection != null)
                                {
                                    connection.ReceivePong(time, now);
                                }
                                break;
                            }
                        case RECORD_DATA:
                            {
                                if (connection != null)
                                {
                                    connection.ReceiveData(packet);
                                }
                                else
                                {
                                    //Nobody to read the rest of this datagram for
                                    return;
                                }
                                break;
                            }
                        case RECORD_ACK:
                            {
                                int method = (int)packet.ReadBits(8);
                                int channel = (int)packet.ReadBits(8);
                                int sequence = packet.ReadInt32();
                                if (connection != null)
                                {
                                    connection.ReceiveAck(method, channel, sequence);
                                }
                                break;
                            }
                        case RECORD_DISCOVERY:
                        case RECORD_UNCONNECTED:
                            {
                                string appIdentifier = packet.ReadString();
                                NetIncomingMessage msg = ReadPayload(packet, recordType == RECORD_DISCOVERY ? NetIncomingMessageType.DiscoveryRequest : NetIncomingMessageType.UnconnectedData, sender, connection);
                                if (appIdentifier == m_configuration.AppIdentifier)
                                {
                                    m_statistics.MessageReceived();
                                    ReleaseMessage(msg);
                                }
                                break;
                            }
                        case RECORD_DISCOVERY_RESPONSE:
                            {
                                m_statistics.MessageReceived();
                                ReleaseMessage(ReadPayload(packet, NetIncomingMessageType.DiscoveryResponse, sender, connection));
                                break;
                            }
                        default:
                            EmitLibraryMessage(NetIncomingMessageType.WarningMessage, "Unknown record " + recordType + " from " + sender, sender);
                            return;
                    }
                }
            }
            catch (NetException ex)
            {
                EmitLibraryMessage(NetIncomingMessageType.WarningMessage, "Malformed datagram from " + sender + ": " + ex.Message, sender);
            }
        }

        private static NetIncomingMessage ReadPayload(NetBuffer packet, NetIncomingMessageType type, IPEndPoint sender, NetConnection connection)
        {
            int bits = packet.ReadInt32();
            byte[] data = packet.ReadBytes((Math.Max(bits, 0) + 7) >> 3);
            NetIncomingMessage msg = new NetIncomingMessage(type, data, Math.Max(bits, 0));
            msg.SenderEndPoint = sender;
            msg.SenderConnection = connection != null && connection.Status == NetConnectionStatus.Connected ? connection : null;
            return msg;
        }

        private void HandleConnect(string appIdentifier, long remoteIdentifier, byte[] hail, int hailBits, IPEndPoint sender, ref NetConnection connection)
        {
            if (!m_acceptsConnections || appIdentifier != m_configuration.AppIdentifier)
            {
                return;
            }
            if (connection != null)
            {
                if (connection.RemoteUniqueIdentifier == remoteIdentifier)
                {
                    //A resent connect: the response went missing
                    if (connection.Status == NetConnectionStatus.Connected)
                    {
                        SendRecord(BuildConnectResponse(), sender);
                    }
                    return;
                }
                //Another peer now uses the address
                connection.Close("Connection reset by a new connect", true);
            }
            if (m_connections.Count >= m_configuration.MaximumConnections)
            {
                SendRecord(BuildDisconnect("Server full"), sender);
                connection = null;
                return;
            }
            connection = AddConnection(sender);
            connection.RemoteUniqueIdentifier = remoteIdentifier;
            if (hail != null)
            {
                NetIncomingMessage hailMessage = new NetIncomingMessage(NetIncomingMessageType.Data, hail, hailBits);
                hailMessage.SenderConnection = connection;
                hailMessage.SenderEndPoint = sender;
                connection.RemoteHailMessage = hailMessage;
            }
            connection.SetAwaitingApproval();
            if (m_configuration.IsMessageTypeEnabled(NetIncomingMessageType.ConnectionApproval))
            {
                byte[] content = hail ?? new byte[0];
                NetIncomingMessage approval = new NetIncomingMessage(NetIncomingMessageType.ConnectionApproval, content, hail != null ? hailBits : 0);
                approval.SenderConnection = connection;
                approval.SenderEndPoint = sender;
                ReleaseMessage(approval);
            }
            else
            {
                connection.SetConnected();
                SendRecord(BuildConnectResponse(), sender);
            }
        }

        #endregion
    }
}
