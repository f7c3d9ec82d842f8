/*
 * Encodes one virtual key event for a player, along with the player's aim angle taken when the
 * Data is built. Read mirrors Write field for field: player ID, key index, event kind, suppressed
 * flag, then aim angle. Both sides must keep the same ranges and bit counts.
 */
using System;
using Lidgren.Network;

namespace SFD
{
    public static partial class NetMessage
    {
        public static class PlayerKeyEventUpdate
        {
            public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.Unreliable, 0);
            public struct Data
            {
                public int PlayerID;
                public int VirtualKey;
                public VIRTUAL_KEY_EVENT KeyEvent;
                public float AimAngle;
                public Boolean VirtualKeySuppressed;

                /// <summary>
                /// AimAngle is read from the player here, at construction, not when the message is
                /// written.
                /// </summary>
                public Data(Player player, int virtualKey, VIRTUAL_KEY_EVENT keyEvent, Boolean virtualKeySuppressed)
                {
                    PlayerID = player.GetID();
                    VirtualKey = virtualKey;
                    KeyEvent = keyEvent;
                    AimAngle = player.AimAngle;
                    VirtualKeySuppressed = virtualKeySuppressed;
                }
            }
            public static Data Read(NetIncomingMessage netIncomingMessage)
            {
                Data data;
                data.PlayerID = netIncomingMessage.ReadInt32();
                // Key index in -1..30, packed in 5 bits and stored as the value minus -1, so -1
                // goes out as 0 and 30 as 31.
                data.VirtualKey = netIncomingMessage.ReadRangedInteger(-1, 30);
                // Event kind in 0..2 takes 2 bits; the enum value must lie in that range.
                data.KeyEvent = (VIRTUAL_KEY_EVENT)netIncomingMessage.ReadRangedInteger(0, 2);
                data.VirtualKeySuppressed = netIncomingMessage.ReadBoolean();

                // 16 bits over -2.5707965..2.5707965 gives steps of about 0.0000785; an angle
                // outside this range cannot be encoded.
                data.AimAngle = netIncomingMessage.ReadRangedSingle(-2.5707965f, 2.5707965f, 16);
                return data;
            }

            public static NetOutgoingMessage Write(ref Data dataToWrite, NetOutgoingMessage netOutgoingMessage)
            {
                NetMessage.WriteDataType(MessageType.PlayerKeyEventUpdate, netOutgoingMessage);
                netOutgoingMessage.Write(dataToWrite.PlayerID);
                netOutgoingMessage.WriteRangedInteger(-1, 30, dataToWrite.VirtualKey);
                netOutgoingMessage.WriteRangedInteger(0, 2, (int)dataToWrite.KeyEvent);
                netOutgoingMessage.Write(dataToWrite.VirtualKeySuppressed);

                netOutgoingMessage.WriteRangedSingle(dataToWrite.AimAngle, -2.5707965f, 2.5707965f, 16);
                return netOutgoingMessage;
            }
        }
    }
}
