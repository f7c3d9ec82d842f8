/*
 * Broadcasts the ping of up to twelve game users. Write emits the GameInfo_GameUserPing tag and
 * the user count as a ranged integer from 0 to 12. It then writes, per user, the identifier as an
 * Int32 and the ping clamped to 0 to 9999. Read runs after the tag is consumed; it looks each
 * identifier up in the GameInfo and updates that user's Ping.
 */
using Lidgren.Network;

namespace SFD
{
    public static partial class NetMessage
    {
        public static partial class GameInfo
        {
            public static class GameUserPing
            {
                public struct DataWrite
                {
                    public GameUser[] GameUsers;

                    public DataWrite(GameUser[] gameUsers)
                    {
                        this.GameUsers = gameUsers;
                    }
                }

                public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.UnreliableSequenced, 10);

                public static void Read(SFD.GameInfo gameInfo, NetIncomingMessage netIncomingMessage)
                {
                    int userIdentifiersLength = netIncomingMessage.ReadRangedInteger(0, 12);
                    for (int i = 0; i < userIdentifiersLength; i++)
                    {
                        int userIdentifier = netIncomingMessage.ReadInt32();
                        int ping = netIncomingMessage.ReadRangedInteger(0, 9999);

                        // Users that aren't found are skipped, but their identifier and ping have
                        // already been read, so the entries that follow stay aligned.
                        GameUser gameUser = gameInfo.GetGameUserByUserIdentifier(userIdentifier);
                        if (gameUser != null)
                        {
                            gameUser.Ping = ping;
                        }
                    }
                }

                public static NetOutgoingMessage Write(ref NetMessage.GameInfo.GameUserPing.DataWrite dataToWrite, NetOutgoingMessage netOutgoingMessage)
                {
                    NetMessage.WriteDataType(MessageType.GameInfo_GameUserPing, netOutgoingMessage);

                    // More than twelve users won't fit the 0 to 12 count range.
                    netOutgoingMessage.WriteRangedInteger(0, 12, dataToWrite.GameUsers.Length);
                    for (int i = 0; i < dataToWrite.GameUsers.Length; i++)
                    {
                        netOutgoingMessage.Write(dataToWrite.GameUsers[i].UserIdentifier);

                        int ping = dataToWrite.GameUsers[i].Ping;
                        // Clamping keeps the value inside the ranged field: a ping of 12000 goes
                        // out as 9999 and a ping of -5 as 0.
                        if (ping < 0)
                        {
                            ping = 0;
                        }
                        if (ping > 9999)
                        {
                            ping = 9999;
                        }

                        netOutgoingMessage.WriteRangedInteger(0, 9999, ping);
                    }

                    return netOutgoingMessage;
                }
            }
        }
    }
}
