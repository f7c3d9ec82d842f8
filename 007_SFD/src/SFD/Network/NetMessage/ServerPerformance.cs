/*
 * Reports the server's update rate as one Int32 under the ServerPerformance tag. Write emits the
 * tag and the value, and Read, called once the tag is consumed, returns the value in a new Data.
 */
using Lidgren.Network;

namespace SFD
{
    public static partial class NetMessage
    {
        public static partial class ServerPerformance
        {
            public struct Data
            {
                public int ServerUPS;

                public Data(int serverUPS)
                {
                    this.ServerUPS = serverUPS;
                }
            }

            public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.ReliableSequenced, 20);

            public static NetMessage.ServerPerformance.Data Read(NetIncomingMessage netIncomingMessage)
            {
                return new NetMessage.ServerPerformance.Data()
                {
                    ServerUPS = netIncomingMessage.ReadInt32()
                };
            }

            public static NetOutgoingMessage Write(ref NetMessage.ServerPerformance.Data messageToWrite, NetOutgoingMessage netOutgoingMessage)
            {
                NetMessage.WriteDataType(MessageType.ServerPerformance, netOutgoingMessage);
                // The rate is sent unscaled as a full Int32, so any int value round-trips
                // unchanged.
                netOutgoingMessage.Write(messageToWrite.ServerUPS);
                return netOutgoingMessage;
            }
        }
    }
}
