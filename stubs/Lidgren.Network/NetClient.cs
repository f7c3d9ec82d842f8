// Stand-in for Lidgren.Network: plain networking replacement over UDP sockets, written for this project.
// NetClient: a peer with one connection, to a server.
using System;
using System.Net;

namespace Lidgren.Network
{
    public class NetClient : NetPeer
    {
        private NetConnection m_connection;

        public NetClient(NetPeerConfiguration config)
            : base(config, false)
        {
        }

        /// <summary>
        /// The connection to the server while connected, else null
        /// </summary>
        public NetConnection ServerConnection
        {
            get
            {
                NetConnection connection = m_connection;
                return connection != null && connection.Status == NetConnectionStatus.Connected ? connection : null;
            }
        }

        public NetConnectionStatus ConnectionStatus
        {
            get
            {
                NetConnection connection = m_connection;
                return connection != null ? connection.Status : NetConnectionStatus.Disconnected;
            }
        }

        public NetConnection Connect(string host, int port)
        {
            return Connect(new IPEndPoint(ResolveAddress(host), port), null);
        }

        public NetConnection Connect(string host, int port, NetOutgoingMessage hailMessage)
        {
            return Connect(new IPEndPoint(ResolveAddress(host), port), hailMessage);
        }

        /// <summary>
        /// Starts the handshake; the outcome arrives as a StatusChanged message (Connected, or Disconnected with the reason)
        /// </summary>
        private NetConnection Connect(IPEndPoint remoteEndPoint, NetOutgoingMessage hailMessage)
        {
            if (Status != NetPeerStatus.Running)
            {
                throw new NetException("The client must be started (Start) before connecting");
            }
            lock (m_lock)
            {
                if (m_connection != null && m_connection.Status != NetConnectionStatus.Disconnected)
                {
                    throw new NetException("The client is already connected or connecting");
                }
                m_connection = AddConnection(remoteEndPoint);
                m_connection.InitiateConnect(hailMessage);
                m_connection.Heartbeat(NetTime.Now);
                return m_connection;
            }
        }

        public void Disconnect(string byeMessage)
        {
            NetConnection connection = m_connection;
            if (connection != null)
            {
                connection.Disconnect(byeMessage);
            }
        }

        public void SendMessage(NetOutgoingMessage msg, NetDeliveryMethod method)
        {
            SendMessage(msg, method, 0);
        }

        /// <summary>
        /// Sends to the server; dropped if not connected
        /// </summary>
        public void SendMessage(NetOutgoingMessage msg, NetDeliveryMethod method, int sequenceChannel)
        {
            NetConnection connection = ServerConnection;
            if (connection != null)
            {
                SendMessage(msg, connection, method, sequenceChannel);
            }
        }
    }
}
