/*
 * Describes one change to a game slot: the slot index, which property changes (state, team or
 * difficulty) and the new value as a plain Int32. Write emits the GameInfo_GameSlotChange tag
 * followed by those three fields, and Read reads them in the same order once the tag is consumed.
 */
using Lidgren.Network;

namespace SFD
{
    public static partial class NetMessage
    {
        public static partial class GameInfo
        {
            public static class GameSlotChange
            {
                public enum DataChangeType
                {
                    State,
                    Team,
                    Difficulty
                }

                public enum NewStateValue
                {
                    Open = 0,
                    Close = 1,
                    Bot = 2
                }

                public struct Data
                {
                    public int SlotIndex;
                    public DataChangeType DataToChange;
                    public int NewValue;

                    public Data(int slotIndex, DataChangeType dataToChange, int newValue)
                    {
                        this.SlotIndex = slotIndex;
                        this.DataToChange = dataToChange;
                        this.NewValue = newValue;
                    }
                }

                public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.ReliableOrdered, 31);

                public static Data Read(NetIncomingMessage netIncomingMessage)
                {
                    Data data;
                    // The index uses the 3 bits of the 0 to 7 range, so only slots 0 to 7 can be
                    // addressed.
                    data.SlotIndex = netIncomingMessage.ReadRangedInteger(0, 7);
                    // The change kind is read from a 0 to 3 range (2 bits). The enum defines
                    // values 0 to 2, so a value of 3 decodes to no named member.
                    data.DataToChange = (DataChangeType)netIncomingMessage.ReadRangedInteger(0, 3);
                    data.NewValue = netIncomingMessage.ReadInt32();
                    return data;
                }

                public static NetOutgoingMessage Write(ref Data dataToWrite, NetOutgoingMessage netOutgoingMessage)
                {
                    NetMessage.WriteDataType(MessageType.GameInfo_GameSlotChange, netOutgoingMessage);

                    netOutgoingMessage.WriteRangedInteger(0, 7, dataToWrite.SlotIndex);
                    netOutgoingMessage.WriteRangedInteger(0, 3, (int)dataToWrite.DataToChange);
                    netOutgoingMessage.Write(dataToWrite.NewValue);

                    return netOutgoingMessage;
                }
            }
        }
    }
}
