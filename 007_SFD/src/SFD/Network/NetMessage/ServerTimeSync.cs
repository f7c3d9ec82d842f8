/*
 * Sends a server timestamp as one 32-bit float under the ServerTimeSync tag, using unreliable
 * sequenced delivery. Write emits the tag and the float, and Read, called after the tag is
 * consumed, returns the value wrapped in a new Data.
 */
using Lidgren.Network;

namespace SFD
{
    public static partial class NetMessage
    {
        public static partial class ServerTimeSync
        {
            public struct Data
            {
                public float ServerTimestamp;
            }

            public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.UnreliableSequenced, 15);

            public static NetMessage.ServerTimeSync.Data Read(NetIncomingMessage netIncomingMessage)
            {
                return new NetMessage.ServerTimeSync.Data()
                {
                    ServerTimestamp = netIncomingMessage.ReadFloat()
                };
            }

            public static NetOutgoingMessage Write(ref NetMessage.ServerTimeSync.Data dataToWrite, NetOutgoingMessage netOutgoingMessage)
            {
                NetMessage.WriteDataType(MessageType.ServerTimeSync, netOutgoingMessage);

                // The float is written as-is, so the receiver gets exactly the sender's
                // single-precision value.
                netOutgoingMessage.Write(dataToWrite.ServerTimestamp);

                return netOutgoingMessage;
            }
        }
    }
}
