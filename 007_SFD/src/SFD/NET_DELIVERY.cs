/*
 * Pairs a Lidgren delivery method with the channel number a network message is sent on.
 */
using Lidgren.Network;
using SFD.Input;

namespace SFD
{
    public struct NET_DELIVERY
    {
        public NetDeliveryMethod Method;
        public int Channel;

        public NET_DELIVERY(NetDeliveryMethod deliveryMethod, int channel)
        {
            this.Method = deliveryMethod;
            this.Channel = channel;
        }
    }
}
