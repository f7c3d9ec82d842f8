using Lidgren.Network;

namespace SFD
{
    public static partial class NetMessage
    {
        /// <summary>
        /// How a message type is sent: delivery method and sequence channel
        /// </summary>
        public struct NET_DELIVERY
        {
            /// <summary>
            /// Lidgren uses separate sequence channels per delivery method; messages keep their
            /// order only within the same method and channel.
            /// </summary>
            public NetDeliveryMethod Method;
            public int Channel;

            public NET_DELIVERY(NetDeliveryMethod deliveryMethod, int channel)
            {
                this.Method = deliveryMethod;
                this.Channel = channel;
            }
        }
    }
}
