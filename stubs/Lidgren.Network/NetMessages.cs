// Stand-in for Lidgren.Network: plain networking replacement over UDP sockets, written for this project.
// The outgoing message the game writes and the incoming message it reads (both bit streams).
using System;
using System.Net;

namespace Lidgren.Network
{
    public class NetOutgoingMessage : NetBuffer
    {
        internal NetOutgoingMessage(int capacityBytes, int gameNumber)
            : base(capacityBytes)
        {
            GameNumber = gameNumber;
        }

        /// <summary>
        /// The game number of the peer that created the message, when it was created
        /// </summary>
        public int GameNumber { get; private set; }

        /// <summary>
        /// A copy of the written bits, taken when the message is sent
        /// </summary>
        internal byte[] CopyBytes()
        {
            byte[] bytes = new byte[LengthBytes];
            if (m_data != null)
            {
                Buffer.BlockCopy(m_data, 0, bytes, 0, bytes.Length);
            }
            return bytes;
        }
    }

    public class NetIncomingMessage : NetBuffer
    {
        internal NetIncomingMessage(NetIncomingMessageType messageType, byte[] data, int bitLength)
            : base(data, bitLength)
        {
            MessageType = messageType;
        }

        public NetIncomingMessageType MessageType { get; private set; }

        /// <summary>
        /// The connection the message came through; null for unconnected, discovery and library messages
        /// </summary>
        public NetConnection SenderConnection { get; internal set; }

        public IPEndPoint SenderEndPoint { get; internal set; }

        public override string ToString()
        {
            return "[NetIncomingMessage " + MessageType + " " + LengthBytes + " bytes]";
        }
    }
}
