// Stand-in for Lidgren.Network: plain networking replacement over UDP sockets, written for this project.
// NetServer: a peer that accepts incoming connections (approved at once unless ConnectionApproval
// messages are enabled, in which case the program calls Approve or Deny on the connection).
using System;
using System.Collections.Generic;

namespace Lidgren.Network
{
    public class NetServer : NetPeer
    {
        public NetServer(NetPeerConfiguration config)
            : base(config, true)
        {
        }

        /// <summary>
        /// Sends the message to every connected connection except the one given (may be null)
        /// </summary>
        public void SendToAll(NetOutgoingMessage msg, NetConnection except, NetDeliveryMethod method, int sequenceChannel)
        {
            List<NetConnection> recipients = Connections;
            if (except != null)
            {
                recipients.Remove(except);
            }
            if (recipients.Count > 0)
            {
                SendMessage(msg, recipients, method, sequenceChannel);
            }
        }

        public void SendToAll(NetOutgoingMessage msg, NetDeliveryMethod method)
        {
            SendToAll(msg, null, method, 0);
        }
    }
}
