/*
 * Sends a short list of user identifiers under the ClientUserIdentifiers tag. Write emits the tag,
 * the array length as a ranged value and then each identifier as an Int32. Read is called after
 * the tag is consumed; it sizes a new array from that length and fills it in the same order.
 */
using Lidgren.Network;

namespace SFD
{
    public static partial class NetMessage
    {
        public static partial class ClientUserIdentifiers
        {
            public struct Data
            {
                public int[] UserIdentifiers;

                public Data(int[] userIdentifiers)
                {
                    this.UserIdentifiers = userIdentifiers;
                }
            }

            public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.ReliableOrdered, 31);

            public static NetMessage.ClientUserIdentifiers.Data Read(NetIncomingMessage netIncomingMessage)
            {
                NetMessage.ClientUserIdentifiers.Data data = new NetMessage.ClientUserIdentifiers.Data();
                // The length is bounded to 0 through 2, so a received array never has more than
                // two entries and a bad count can't oversize the allocation.
                data.UserIdentifiers = new int[netIncomingMessage.ReadRangedInteger(0, 2)];
                for (int i = 0; i < data.UserIdentifiers.Length; i++)
                {
                    data.UserIdentifiers[i] = netIncomingMessage.ReadInt32();
                }

                return data;
            }

            public static NetOutgoingMessage Write(ref NetMessage.ClientUserIdentifiers.Data messageToWrite, NetOutgoingMessage netOutgoingMessage)
            {
                NetMessage.WriteDataType(MessageType.ClientUserIdentifiers, netOutgoingMessage);
                
                // Callers must keep the array to at most two entries, since a length outside 0 to
                // 2 doesn't fit the 2-bit field that Read decodes.
                netOutgoingMessage.WriteRangedInteger(0, 2, messageToWrite.UserIdentifiers.Length);
                for (int i = 0; i < messageToWrite.UserIdentifiers.Length; i++)
                {
                    netOutgoingMessage.Write(messageToWrite.UserIdentifiers[i]);
                }

                return netOutgoingMessage;
            }
        }
    }
}
