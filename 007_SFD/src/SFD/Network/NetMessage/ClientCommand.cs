/*
 * Sends a client command as one string, reliable and ordered on channel 30. Write prefixes the
 * ClientCommand type tag, which the caller must strip before Read returns the string.
 */
using Lidgren.Network;

namespace SFD
{
    public static partial class NetMessage
    {
        public static class ClientCommand
        {
            public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.ReliableOrdered, 30);

            public static string Read(NetIncomingMessage netIncomingMessage)
            {
                return netIncomingMessage.ReadString();
            }
            public static NetOutgoingMessage Write(string command, NetOutgoingMessage netOutgoingMessage)
            {
                NetMessage.WriteDataType(MessageType.ClientCommand, netOutgoingMessage);
                netOutgoingMessage.Write(command);
                return netOutgoingMessage;
            }
        }
    }
}
