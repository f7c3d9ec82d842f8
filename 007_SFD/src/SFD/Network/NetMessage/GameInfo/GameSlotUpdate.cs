/*
 * Sends the state, current team and next team of one game slot. Write looks up the slot by index
 * in the given array and emits the GameInfo_GameSlotUpdate tag, the index and the three values,
 * each as a 3-bit ranged integer. Read runs after the tag is consumed; it decodes the index and
 * writes the values in place into the matching entry of an existing array, instead of returning
 * new data.
 */
using Lidgren.Network;

namespace SFD
{
    public static partial class NetMessage
    {
        public static partial class GameInfo
        {
            public static partial class GameSlotUpdate
            {
                public struct DataWrite
                {
                    public SFD.GameSlot[] ConnectionSlots;
                    public int ConnectionSlotIndex;

                    public DataWrite(GameSlot[] connectionSlots, int connectionSlotIndex)
                    {
                        this.ConnectionSlots = connectionSlots;
                        this.ConnectionSlotIndex = connectionSlotIndex;
                    }
                }

                public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.ReliableOrdered, 31);

                public static void Read(GameSlot[] connectionSlotsDestination, NetIncomingMessage netIncomingMessage)
                {
                    int index = netIncomingMessage.ReadRangedInteger(0, 7);
                    // The destination array must already hold a GameSlot at the received index (0
                    // to 7), since the values are assigned onto that object.
                    GameSlot connectionSlot = connectionSlotsDestination[index];

                    connectionSlot.CurrentState = (GameSlot.State)netIncomingMessage.ReadRangedInteger(0, 7);
                    connectionSlot.CurrentTeam = (Team)netIncomingMessage.ReadRangedInteger(0, 7);
                    connectionSlot.NextTeam = (Team)netIncomingMessage.ReadRangedInteger(0, 7);
                }

                public static NetOutgoingMessage Write(ref NetMessage.GameInfo.GameSlotUpdate.DataWrite dataToWrite, NetOutgoingMessage netOutgoingMessage)
                {
                    NetMessage.WriteDataType(MessageType.GameInfo_GameSlotUpdate, netOutgoingMessage);

                    GameSlot connectionSlot = dataToWrite.ConnectionSlots[dataToWrite.ConnectionSlotIndex];

                    netOutgoingMessage.WriteRangedInteger(0, 7, dataToWrite.ConnectionSlotIndex);
                    // State and both teams must be in 0 to 7 to fit the 3 bits that Read decodes.
                    netOutgoingMessage.WriteRangedInteger(0, 7, (int)connectionSlot.CurrentState);
                    netOutgoingMessage.WriteRangedInteger(0, 7, (int)connectionSlot.CurrentTeam);
                    netOutgoingMessage.WriteRangedInteger(0, 7, (int)connectionSlot.NextTeam);

                    return netOutgoingMessage;
                }
            }
        }
    }
}
