// Stand-in for Lidgren.Network: plain networking replacement over UDP sockets, written for this project.
// The settings of a peer: application identifier (peers with another one are ignored), port,
// connection limits and timeouts, and which kinds of incoming message are handed to the program.
using System;
using System.Collections.Generic;

namespace Lidgren.Network
{
    public class NetPeerConfiguration
    {
        private readonly HashSet<NetIncomingMessageType> m_enabledTypes = new HashSet<NetIncomingMessageType>();

        public NetPeerConfiguration(string appIdentifier)
        {
            if (string.IsNullOrEmpty(appIdentifier))
            {
                throw new NetException("App identifier must be a non-empty string");
            }
            AppIdentifier = appIdentifier;
            MaximumConnections = 32;
            DefaultOutgoingMessageCapacity = 16;
            MaximumHandshakeAttempts = 5;
            ConnectionTimeout = 25f;
            m_enabledTypes.Add(NetIncomingMessageType.Error);
            m_enabledTypes.Add(NetIncomingMessageType.StatusChanged);
            m_enabledTypes.Add(NetIncomingMessageType.Data);
            m_enabledTypes.Add(NetIncomingMessageType.WarningMessage);
            m_enabledTypes.Add(NetIncomingMessageType.ErrorMessage);
        }

        public string AppIdentifier { get; private set; }

        /// <summary>
        /// The local port to bind; 0 lets the system choose one
        /// </summary>
        public int Port { get; set; }

        public int MaximumConnections { get; set; }

        public bool EnableUPnP { get; set; }

        /// <summary>
        /// Initial capacity in bytes of messages made by CreateMessage
        /// </summary>
        public int DefaultOutgoingMessageCapacity { get; set; }

        /// <summary>
        /// How many times a connect is sent (one a second) before giving up
        /// </summary>
        public int MaximumHandshakeAttempts { get; set; }

        /// <summary>
        /// Seconds without hearing from the remote end before the connection is dropped
        /// </summary>
        public float ConnectionTimeout { get; set; }

        public void EnableMessageType(NetIncomingMessageType type)
        {
            lock (m_enabledTypes)
            {
                m_enabledTypes.Add(type);
            }
        }

        public void DisableMessageType(NetIncomingMessageType type)
        {
            lock (m_enabledTypes)
            {
                m_enabledTypes.Remove(type);
            }
        }

        internal bool IsMessageTypeEnabled(NetIncomingMessageType type)
        {
            lock (m_enabledTypes)
            {
                return m_enabledTypes.Contains(type);
            }
        }
    }
}
