/*
 * Sends a one-off effect at a world position, optionally with object data attached. Write emits
 * the Effect type tag, the effect id, a quantised position and a presence bit, then the optional
 * object data. Read consumes the same sequence after the tag.
 */
using Lidgren.Network;

using Microsoft.Xna.Framework;

namespace SFD
{
    public static partial class NetMessage
    {
        public static class Effect
        {
            /// <summary>
            /// Unreliable on channel 0, so a lost effect is not resent.
            /// </summary>
            public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.Unreliable, 0);

            public struct Data
            {
                public string EffectId;
                public Vector2 WorldPosition;
                public NewObjectData ObjectData;


                /// <summary>
                /// Without object data the field is null, which Write encodes as a single false
                /// bit.
                /// </summary>
                public Data(string effectId, Vector2 worldPosition)
                {
                    EffectId = effectId;
                    WorldPosition = worldPosition;
                    ObjectData = null;
                }

                public Data(string effectId, Vector2 worldPosition, NewObjectData objectData)
                {
                    EffectId = effectId;
                    WorldPosition = worldPosition;
                    ObjectData = objectData; 
                }
            }

            public static Data Read(NetIncomingMessage netIncomingMessage)
            {
                Data dataToReadTo = new Data();
                dataToReadTo.EffectId = netIncomingMessage.ReadString();

                // Each coordinate takes 22 bits over -4000 to 4000, a step of about 8000 / 4194303
                // ≈ 0.0019 units; the range and bit count must equal those in Write.
                dataToReadTo.WorldPosition.X = netIncomingMessage.ReadRangedSingle(-4000.0f, 4000.0f, 22);
                dataToReadTo.WorldPosition.Y = netIncomingMessage.ReadRangedSingle(-4000.0f, 4000.0f, 22);
                
                // The presence bit says whether an object data block follows; when it is false
                // nothing more is read and ObjectData stays null.
                if (netIncomingMessage.ReadBoolean())
                {
                    dataToReadTo.ObjectData = NetMessage.ObjectData.Read(netIncomingMessage);
                }
                else
                {
                    dataToReadTo.ObjectData = null;
                }
                return dataToReadTo;
            }

            public static NetOutgoingMessage Write(ref Data messageToWrite, NetOutgoingMessage netOutgoingMessage)
            {
                NetMessage.WriteDataType(MessageType.Effect, netOutgoingMessage);
                netOutgoingMessage.Write(messageToWrite.EffectId);

                netOutgoingMessage.WriteRangedSingle(messageToWrite.WorldPosition.X, -4000.0f, 4000.0f, 22);
                netOutgoingMessage.WriteRangedSingle(messageToWrite.WorldPosition.Y, -4000.0f, 4000.0f, 22);

                if (messageToWrite.ObjectData != null)
                {
                    netOutgoingMessage.Write(true);
                    NetMessage.ObjectData.Write(ref messageToWrite.ObjectData, netOutgoingMessage);
                }
                else
                {
                    netOutgoingMessage.Write(false);
                }
                return netOutgoingMessage;
            }
        }
    }
}
