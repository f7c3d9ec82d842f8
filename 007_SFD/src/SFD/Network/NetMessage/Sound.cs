/*
 * Carries a sound cue as an id, a global flag, a position for non-global sounds only, and a
 * quantized volume, with Read mirroring Write. Global sounds skip the position on the wire and are
 * read back at Vector2.Zero.
 */
namespace SFD
{
    public static partial class NetMessage
    {
        public static class Sound
        {
            public struct Data
            {
                public string SoundId;
                public bool GlobalSound;
                public Microsoft.Xna.Framework.Vector2 WorldPosition;
                public float VolumeModifier;

                public Data(string soundId, bool globalSound, Microsoft.Xna.Framework.Vector2 worldPosition, float volumeModifier)
                {
                    this.SoundId = soundId;
                    this.GlobalSound = globalSound;
                    this.WorldPosition = worldPosition;
                    this.VolumeModifier = volumeModifier;
                }
            }

            public static Data Read(Lidgren.Network.NetIncomingMessage netIncomingMessage)
            {
                Data data = new Data();
                data.SoundId = netIncomingMessage.ReadString();
                data.GlobalSound = netIncomingMessage.ReadBoolean();
                // The position fields are present only when the sender wrote GlobalSound as false,
                // so this test must match Write.
                if (!data.GlobalSound)
                {
                    Microsoft.Xna.Framework.Vector2 worldPosition;
                    // Unlike projectile positions, this value is quantized directly with no Box2D
                    // conversion: 22 bits over [-4000, 4000], a step of about 0.0019.
                    worldPosition.X = netIncomingMessage.ReadRangedSingle(-4000f, 4000f, 22);
                    worldPosition.Y = netIncomingMessage.ReadRangedSingle(-4000f, 4000f, 22);
                    data.WorldPosition = worldPosition;
                }
                else
                {
                    data.WorldPosition = Microsoft.Xna.Framework.Vector2.Zero;
                }
                // 8 bits over [0, 2] give a step of 2/255, about 0.0078. A volume of exactly 1
                // cannot be carried, since it lies halfway between steps 127 and 128.
                data.VolumeModifier = netIncomingMessage.ReadRangedSingle(0f, 2f, 8);
                return data;
            }

            public static Lidgren.Network.NetOutgoingMessage Write(ref Data messageToWrite, Lidgren.Network.NetOutgoingMessage netOutgoingMessage)
            {
                NetMessage.WriteDataType(MessageType.Sound, netOutgoingMessage);
                netOutgoingMessage.Write(messageToWrite.SoundId);
                netOutgoingMessage.Write(messageToWrite.GlobalSound);
                if (!messageToWrite.GlobalSound)
                {
                    netOutgoingMessage.WriteRangedSingle(messageToWrite.WorldPosition.X, -4000f, 4000f, 22);
                    netOutgoingMessage.WriteRangedSingle(messageToWrite.WorldPosition.Y, -4000f, 4000f, 22);
                }
                netOutgoingMessage.WriteRangedSingle(messageToWrite.VolumeModifier, 0f, 2f, 8);
                return netOutgoingMessage;
            }

            /// <summary>
            /// Callers choose between the unreliable Delivery and DeliveryReliable, which
            /// guarantees arrival but not order. Both use channel 0.
            /// </summary>
            public static NetMessage.NET_DELIVERY Delivery = new NetMessage.NET_DELIVERY(Lidgren.Network.NetDeliveryMethod.Unreliable, 0);
            public static NetMessage.NET_DELIVERY DeliveryReliable = new NetMessage.NET_DELIVERY(Lidgren.Network.NetDeliveryMethod.ReliableUnordered, 0);
        }
    }
}
