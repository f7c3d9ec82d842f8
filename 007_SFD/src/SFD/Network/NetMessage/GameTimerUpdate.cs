/*
 * Syncs game timers by ID. The Data constructor converts each world timer into an ID, the whole
 * milliseconds remaining and a remove flag taken from IsOver. Write emits the GameTimers tag and a
 * count from 0 to 7, then per timer a 3-bit ID, an Int32 of milliseconds and a Boolean. Read runs
 * after the tag is consumed and passes each decoded triple straight to
 * GameWorld.UpdateCreateAndCheckTimer instead of building a Data.
 */
using Lidgren.Network;
using System.Collections.Generic;

namespace SFD
{
    public static partial class NetMessage
    {
        public static partial class GameTimerUpdate
        {
            public static partial class TimersInfo
            {
                public struct GameTimer
                {
                    public int ID;
                    public int TimeRemainingMs;
                    public bool Remove;

                    public GameTimer(int id, int timeRemainingMs, bool remove)
                    {
                        this.ID = id;
                        this.TimeRemainingMs = timeRemainingMs;
                        this.Remove = remove;
                    }
                }

                public class Data
                {
                    public GameTimer[] Timers;

                    public Data(List<GameWorld.GameTimer> timers)
                    {
                        // The array is sized from the list, so an empty list produces an empty
                        // array and a count of 0.
                        this.Timers = new GameTimer[timers.Count];
                        for (int i = 0; i < timers.Count; i++)
                        {
                            GameWorld.GameTimer timer = timers[i];
                            // The cast truncates: 1500.9 ms remaining is sent as 1500.
                            this.Timers[i] = new GameTimer(timer.ID, (int)timer.TimeRemaining.TotalMilliseconds, timer.IsOver);
                        }
                    }
                }

                public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.ReliableOrdered, 29);

                public static void Read(GameWorld gameWorld, NetIncomingMessage netIncomingMessage)
                {
                    int length = netIncomingMessage.ReadRangedInteger(0, 7);
                    for (int i = 0; i < length; i++)
                    {
                        int id = netIncomingMessage.ReadRangedInteger(0, 7);
                        int ms = netIncomingMessage.ReadInt32();
                        bool remove = netIncomingMessage.ReadBoolean();

                        gameWorld.UpdateCreateAndCheckTimer(id, ms, remove);
                    }
                }

                public static NetOutgoingMessage Write(ref NetMessage.GameTimerUpdate.TimersInfo.Data dataToWrite, NetOutgoingMessage netOutgoingMessage)
                {
                    NetMessage.WriteDataType(MessageType.GameTimers, netOutgoingMessage);

                    // The count and each ID are both limited to 0 to 7 (3 bits), so a message
                    // holds at most seven timers and only IDs 0 to 7 fit.
                    netOutgoingMessage.WriteRangedInteger(0, 7, dataToWrite.Timers.Length);
                    for (int i = 0; i < dataToWrite.Timers.Length; i++)
                    {
                        netOutgoingMessage.WriteRangedInteger(0, 7, dataToWrite.Timers[i].ID);
                        netOutgoingMessage.Write(dataToWrite.Timers[i].TimeRemainingMs);
                        netOutgoingMessage.Write(dataToWrite.Timers[i].Remove);
                    }

                    return netOutgoingMessage;
                }
            }
        }
    }
}
