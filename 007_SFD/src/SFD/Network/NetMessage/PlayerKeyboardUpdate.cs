/*
 * Sends a player's whole virtual keyboard state: 30 pressed flags, 30 suppressed flags, chat and
 * movement-flip state, a message count and the aim angle. The Data constructor takes the
 * keyboard's arrays by reference, so changes to the player's keyboard before Write show up in the
 * message. Write and Read both assume exactly 30 keys and the same field order.
 */
using System;
using Lidgren.Network;

namespace SFD
{
    public static partial class NetMessage
    {
        public static class PlayerKeyboardUpdate
        {
            public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.Unreliable, 0);
            public struct Data
            {
                public Boolean[] KeysPressed;
                public Boolean[] KeysSuppressed;
                public int PlayerID;
                public bool ChatActive;
                public bool MovementFlipped;
                public int MovementKeyFlipped;
                public ushort MessageCount;

                public float AimAngle;

                public Data(Player player, bool chatActive, ushort msgCount)
                {
                    KeysPressed = player.VirtualKeyboard.KeysPressed;
                    KeysSuppressed = player.VirtualKeyboard.KeysSuppressed;
                    MovementFlipped = player.VirtualKeyboard.MovementFlipped;
                    MovementKeyFlipped = player.VirtualKeyboard.MovementKeyFlipped;
                    PlayerID = player.GetID();
                    ChatActive = chatActive;
                    MessageCount = msgCount;
                    AimAngle = player.AimAngle;
                }
            }
            public static Data Read(NetIncomingMessage netIncomingMessage)
            {
                Data data;
                data = new Data();
                // Fresh arrays on every read, so a returned Data never shares storage with an
                // earlier one.
                data.KeysPressed = new Boolean[30];
                data.KeysSuppressed = new Boolean[30];
                data.PlayerID = netIncomingMessage.ReadInt32();
                data.MessageCount = netIncomingMessage.ReadUInt16();
                for (int i = 0; i < 30; i++)
                {
                    data.KeysPressed[i] = netIncomingMessage.ReadBoolean();
                }
                for (int i = 0; i < 30; i++)
                {
                    data.KeysSuppressed[i] = netIncomingMessage.ReadBoolean();
                }
                data.ChatActive = netIncomingMessage.ReadBoolean();
                data.MovementFlipped = netIncomingMessage.ReadBoolean();
                // Range -1..30 in 5 bits, the same encoding as the key index in
                // PlayerKeyEventUpdate.
                data.MovementKeyFlipped = netIncomingMessage.ReadRangedInteger(-1, 30);
                // Same 16-bit angle range as the writer; step about 0.0000785.
                data.AimAngle = netIncomingMessage.ReadRangedSingle(-2.5707965f, 2.5707965f, 16);
                return data;
            }

            public static NetOutgoingMessage Write(ref Data dataToWrite, NetOutgoingMessage netOutgoingMessage)
            {
                // Tagged as PlayerVirtualKBUpdate, which the receiver uses to route the message
                // here.
                NetMessage.WriteDataType(MessageType.PlayerVirtualKBUpdate, netOutgoingMessage);
                netOutgoingMessage.Write(dataToWrite.PlayerID);
                netOutgoingMessage.Write(dataToWrite.MessageCount);
                // Always writes 30 entries from each array, so both arrays must have at least 30
                // elements or indexing throws.
                for (int i = 0; i < 30; i++)
                {
                    netOutgoingMessage.Write(dataToWrite.KeysPressed[i]);
                }
                for (int i = 0; i < 30; i++)
                {
                    netOutgoingMessage.Write(dataToWrite.KeysSuppressed[i]);
                }
                netOutgoingMessage.Write(dataToWrite.ChatActive);
                netOutgoingMessage.Write(dataToWrite.MovementFlipped);
                netOutgoingMessage.WriteRangedInteger(-1, 30, dataToWrite.MovementKeyFlipped);

                netOutgoingMessage.WriteRangedSingle(dataToWrite.AimAngle, -2.5707965f, 2.5707965f, 16);
                return netOutgoingMessage;
            }
        }
    }
}
