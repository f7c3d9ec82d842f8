// Stand-in for Lidgren.Network: plain networking replacement over UDP sockets, written for this project.
// Counters of the datagrams (packets), their bytes and the messages a peer sent and received.
using System;
using System.Threading;

namespace Lidgren.Network
{
    public class NetPeerStatistics
    {
        private long m_sentPackets;
        private long m_sentBytes;
        private long m_sentMessages;
        private long m_receivedPackets;
        private long m_receivedBytes;
        private long m_receivedMessages;

        public ulong SentPackets { get { return (ulong)Interlocked.Read(ref m_sentPackets); } }
        public ulong SentBytes { get { return (ulong)Interlocked.Read(ref m_sentBytes); } }
        public ulong SentMessages { get { return (ulong)Interlocked.Read(ref m_sentMessages); } }
        public ulong ReceivedPackets { get { return (ulong)Interlocked.Read(ref m_receivedPackets); } }
        public ulong ReceivedBytes { get { return (ulong)Interlocked.Read(ref m_receivedBytes); } }
        public ulong ReceivedMessages { get { return (ulong)Interlocked.Read(ref m_receivedMessages); } }

        internal void PacketSent(int bytes)
        {
            Interlocked.Increment(ref m_sentPackets);
            Interlocked.Add(ref m_sentBytes, bytes);
        }

        internal void PacketReceived(int bytes)
        {
            Interlocked.Increment(ref m_receivedPackets);
            Interlocked.Add(ref m_receivedBytes, bytes);
        }

        internal void MessageSent()
        {
            Interlocked.Increment(ref m_sentMessages);
        }

        internal void MessageReceived()
        {
            Interlocked.Increment(ref m_receivedMessages);
        }
    }
}
