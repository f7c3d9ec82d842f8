using System;
using System.Web;
using Lidgren.Network;
using System.Net.Sockets;

namespace SFD
{
    //Keeps track of total bytes sent using this client and any previous client...
    //though does not keep track of any server use.
    //Works by keeping 2 counters, 1 for current client and 1 for total,
    //so when the client changes the transfered bytes can stack up...
    //
    //to keep track of the current client usage we can use ->
    //NetPeerStatistics.m_sentBytes
    //NetPeerStatistics.m_receivedBytes
    //
    //if the client is null we do automatically reset the counters, this might result in wrong counted values.

    class NetClientStatistics
    {
        /// <summary>
        /// Kept only to detect a server change in UpdateServer.
        /// </summary>
        private NetServer m_localServer;
        private NetClient m_localClient;

        //counters for previous client...
        private UInt64 buffer_creceivedBytes;
        private UInt64 buffer_creceivedMessages;
        private UInt64 buffer_creceivedPackets;

        private UInt64 buffer_csentBytes;
        private UInt64 buffer_csentMessages;
        private UInt64 buffer_csentPackets;

        //counters for current client...
        private UInt64 creceivedBytes;
        private UInt64 creceivedMessages;
        private UInt64 creceivedPackets;

        private UInt64 csentBytes;
        private UInt64 csentMessages;
        private UInt64 csentPackets;


        /// <summary>
        /// Totals combine earlier clients with the current one. For example, 1000 bytes on an
        /// earlier client plus 200 on the current one gives 1200.
        /// </summary>
        public UInt64 total_creceivedBytes { get { return buffer_creceivedBytes + creceivedBytes; } }
        public UInt64 total_creceivedMessages { get { return buffer_creceivedMessages + creceivedMessages; } }
        public UInt64 total_creceivedPackets { get { return buffer_creceivedPackets + creceivedPackets; } }

        public UInt64 total_csentBytes { get { return buffer_csentBytes + csentBytes; } }
        public UInt64 total_csentMessages { get { return buffer_csentMessages + csentMessages; } }
        public UInt64 total_csentPackets { get { return buffer_csentPackets + csentPackets; } }

        public NetClientStatistics()
        {
            buffer_creceivedBytes = 0;
            buffer_creceivedMessages = 0;
            buffer_creceivedPackets = 0;

            buffer_csentBytes = 0;
            buffer_csentMessages = 0;
            buffer_csentPackets = 0;

            creceivedBytes = 0;
            creceivedMessages = 0;
            creceivedPackets = 0;

            csentBytes = 0;
            csentMessages = 0;
            csentPackets = 0;
        }

        /// <summary>
        /// A different server (including null) zeroes every counter, buffered ones too. Passing the
        /// same server again has no effect.
        /// </summary>
        public void UpdateServer(NetServer server)
        {
            if (m_localServer != server)
            {
                creceivedBytes = 0;
                creceivedMessages = 0;
                creceivedPackets = 0;

                csentBytes = 0;
                csentMessages = 0;
                csentPackets = 0;


                buffer_creceivedBytes = 0;
                buffer_creceivedMessages = 0;
                buffer_creceivedPackets = 0;

                buffer_csentBytes = 0;
                buffer_csentMessages = 0;
                buffer_csentPackets = 0;

                m_localServer = server; 
            }
        }
        /// <summary>
        /// Call this regularly with the active client, or null. Live counters are copied from the
        /// client on every call, not accumulated.
        /// </summary>
        public void UpdateClient(NetClient client)
        {
            //did client change?
            //dump buffer...
            if (m_localClient != client)
            {
                // When the client changes, the old client's last copied values are folded into the
                // buffer before the current counters are zeroed.
                buffer_creceivedBytes += creceivedBytes;
                buffer_creceivedMessages += creceivedMessages;
                buffer_creceivedPackets += creceivedPackets;

                buffer_csentBytes += csentBytes;
                buffer_csentMessages += csentMessages;
                buffer_csentPackets += csentPackets;

                creceivedBytes = 0;
                creceivedMessages = 0;
                creceivedPackets = 0;

                csentBytes = 0;
                csentMessages = 0;
                csentPackets = 0;

                m_localClient = client;
            }


            if (client != null)
            {
                creceivedBytes = client.Statistics.ReceivedBytes;
                creceivedMessages = client.Statistics.ReceivedMessages;
                creceivedPackets = client.Statistics.ReceivedPackets;

                csentBytes = client.Statistics.SentBytes;
                csentMessages = client.Statistics.SentMessages;
                csentPackets = client.Statistics.SentPackets;
            }
            else
            {
                // With no client, the current counters read zero and the totals show only the
                // buffered values.
                creceivedBytes = 0;
                creceivedMessages = 0;
                creceivedPackets = 0;

                csentBytes = 0;
                csentMessages = 0;
                csentPackets = 0;
            }
        }

        
    }
}
