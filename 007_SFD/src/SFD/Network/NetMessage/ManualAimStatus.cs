/*
 * Carries a player's manual aim angle and speed, captured from the Player in the Data constructor,
 * together with a 16-bit message counter. Write and Read use the same field order and ranges.
 */
using System;
using Lidgren.Network;

namespace SFD
{
    public static partial class NetMessage
    {
        public static class ManualAimStatus
        {
            /// <summary>
            /// Unreliable on channel 0, so updates may be lost and are not resent.
            /// </summary>
            public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.Unreliable, 0);
            public struct Data
            {
                public int PlayerID;
                public UInt16 MessageCount;
                public float AimAngle;
                public float AimSpeed;

                /// <summary>
                /// Copies the player's id, angle and speed at construction time; later changes to
                /// the player are not reflected in this Data.
                /// </summary>
                public Data(Player player, UInt16 msgCount)
                {
                    PlayerID = player.GetID();
                    MessageCount = msgCount;
                    AimAngle = player.AimAngle;
                    AimSpeed = player.AimSpeed;
                }
            }

            public static Data Read(NetIncomingMessage netIncomingMessage)
            {
                Data dataToReadTo = new Data();
                dataToReadTo.PlayerID = netIncomingMessage.ReadInt32();
                dataToReadTo.MessageCount = netIncomingMessage.ReadUInt16();
                // Both floats are packed into 16 bits each. The angle range of about 5.14 gives
                // steps near 0.0000785, and the speed range of 2.272 gives steps near 0.0000347.
                // Ranges and bit counts must match Write.
                dataToReadTo.AimAngle = netIncomingMessage.ReadRangedSingle(-2.5707965f, 2.5707965f, 16);
                dataToReadTo.AimSpeed = netIncomingMessage.ReadRangedSingle(-1.136f, 1.136f, 16);
                return dataToReadTo;
            }

            public static NetOutgoingMessage Write(ref Data dataToWrite, NetOutgoingMessage netOutgoingMessage)
            {
                NetMessage.WriteDataType(MessageType.ManualAimStatus, netOutgoingMessage);
                netOutgoingMessage.Write(dataToWrite.PlayerID);
                netOutgoingMessage.Write(dataToWrite.MessageCount);
                netOutgoingMessage.WriteRangedSingle(dataToWrite.AimAngle, -2.5707965f, 2.5707965f, 16);
                netOutgoingMessage.WriteRangedSingle(dataToWrite.AimSpeed, -1.136f, 1.136f, 16);
                return netOutgoingMessage;
            }
        }
    }
}
