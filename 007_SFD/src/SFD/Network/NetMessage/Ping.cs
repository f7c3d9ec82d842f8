/*
 * Carries a single bit saying whether the ping is a reply. Write adds the Ping message type first,
 * while Read reads only that bit, so the caller must have consumed the type.
 */
using Lidgren.Network;

namespace SFD
{
    public static partial class NetMessage
    {
        public static class Ping
        {
            public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.Unreliable, 0);

            public static bool Read(NetIncomingMessage netIncomingMessage)
            {
                return netIncomingMessage.ReadBoolean();
            }

            public static NetOutgoingMessage Write(bool isAnswer, NetOutgoingMessage netOutgoingMessage)
            {
                NetMessage.WriteDataType(MessageType.Ping, netOutgoingMessage);
                netOutgoingMessage.Write(isAnswer); //Whether this is a ping response message or not
                return netOutgoingMessage;
            }
        }
    }
}
