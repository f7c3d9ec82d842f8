/*
 * Carries one 16-bit count under the ClientMovementMasterCountUpdate type tag. Write puts the tag
 * first and then the short, while Read takes only the short, so the caller must have consumed the
 * tag before calling it.
 */
using Lidgren.Network;

namespace SFD
{
    public static partial class NetMessage
    { 
        public static partial class ClientMasterMovementCount
        {
            /// <summary>
            /// Two delivery settings share 13 as their second argument: one is unreliable
            /// sequenced, the other reliable sequenced.
            /// </summary>
            public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.UnreliableSequenced, 13);
            public static NET_DELIVERY TCPDelivery = new NET_DELIVERY(NetDeliveryMethod.ReliableSequenced, 13);

            public static short Read(NetIncomingMessage netIncomingMessage)
            {
                return netIncomingMessage.ReadInt16();
            }

            public static NetOutgoingMessage Write(short count, NetOutgoingMessage netOutgoingMessage)
            {
                NetMessage.WriteDataType(MessageType.ClientMovementMasterCountUpdate, netOutgoingMessage);

                netOutgoingMessage.Write(count);

                return netOutgoingMessage;
            }
        }
    }
}
