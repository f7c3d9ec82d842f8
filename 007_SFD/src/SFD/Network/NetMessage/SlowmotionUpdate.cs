/*
 * Sends the slow-motion state as a message count, a global modifier and a list of individual
 * slowmotions, each written as six values, and rebuilds that list on read. Data captures a
 * SlowmotionHandler's state, and Write and Read walk the fields in the same order.
 */
namespace SFD
{
    public static partial class NetMessage
    {
        public static class SlowmotionUpdate
        {
            public struct Data
            {
                public ushort MessageCount;
                public float GloblaSlowmotionModifier;
                public System.Collections.Generic.List<Slowmotion> Slowmotions;

                public Data(SlowmotionHandler slowmotionHandler, ushort msgCount)
                {
                    this.MessageCount = msgCount;
                    this.GloblaSlowmotionModifier = slowmotionHandler.SlowmotionModifier;
                    // Write later dereferences Slowmotions, so this must not be null when the data
                    // is written.
                    this.Slowmotions = slowmotionHandler.GetSlowmotions();
                }
            }

            public static Data Read(Lidgren.Network.NetIncomingMessage netIncomingMessage)
            {
                Data data = new Data();
                data.MessageCount = netIncomingMessage.ReadUInt16();
                data.GloblaSlowmotionModifier = netIncomingMessage.ReadSingle();

                // The count is 8 bits, 0..255, so Write must not send more entries than that.
                int count = netIncomingMessage.ReadRangedInteger(0, 255);
                data.Slowmotions = new System.Collections.Generic.List<Slowmotion>(count);
                for (int i = 0; i < count; i++)
                {
                    // Each entry is a new Slowmotion, so the returned list shares no objects with
                    // earlier reads.
                    Slowmotion slowmotion = new Slowmotion();
                    slowmotion.ActiveTime = netIncomingMessage.ReadFloat();
                    slowmotion.FadeInTime = netIncomingMessage.ReadFloat();
                    slowmotion.FadeOutTime = netIncomingMessage.ReadFloat();
                    slowmotion.Intensity = netIncomingMessage.ReadFloat();
                    // Progress and the other floats here are sent at full precision, with no
                    // quantization.
                    slowmotion.Progress = netIncomingMessage.ReadFloat();
                    slowmotion.PlayerOwnerID = netIncomingMessage.ReadInt32();
                    data.Slowmotions.Add(slowmotion);
                }
                return data;
            }

            /// <summary>
            /// Writes the type tag, then the same fields Read expects, in the same order.
            /// Slowmotions must hold at most 255 entries to fit the ranged count.
            /// </summary>
            public static Lidgren.Network.NetOutgoingMessage Write(ref Data dataToWrite, Lidgren.Network.NetOutgoingMessage netOutgoingMessage)
            {
                NetMessage.WriteDataType(MessageType.Slowmotion, netOutgoingMessage);
                netOutgoingMessage.Write(dataToWrite.MessageCount);
                netOutgoingMessage.Write(dataToWrite.GloblaSlowmotionModifier);
                netOutgoingMessage.WriteRangedInteger(0, 255, dataToWrite.Slowmotions.Count);
                for (int i = 0; i < dataToWrite.Slowmotions.Count; i++)
                {
                    Slowmotion slowmotion = dataToWrite.Slowmotions[i];
                    netOutgoingMessage.Write(slowmotion.ActiveTime);
                    netOutgoingMessage.Write(slowmotion.FadeInTime);
                    netOutgoingMessage.Write(slowmotion.FadeOutTime);
                    netOutgoingMessage.Write(slowmotion.Intensity);
                    netOutgoingMessage.Write(slowmotion.Progress);
                    netOutgoingMessage.Write(slowmotion.PlayerOwnerID);
                }
                return netOutgoingMessage;
            }

            /// <summary>
            /// Unreliable on channel 0, so any update may be dropped or arrive out of order.
            /// </summary>
            public static NetMessage.NET_DELIVERY Delivery = new NetMessage.NET_DELIVERY(Lidgren.Network.NetDeliveryMethod.Unreliable, 0);
        }
    }
}
