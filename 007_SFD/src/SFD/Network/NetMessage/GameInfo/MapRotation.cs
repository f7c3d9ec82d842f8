/*
 * Syncs the current map and the map rotation settings held by a GameInfo. On the sending side the
 * Data constructor copies them from a GameInfo. Write emits the GameInfo_MapRotation tag, the map
 * description through WriteMapInfo, and then the active flag, interval, fights left and order
 * category. Read is called after the tag is consumed and applies the same fields, in that order,
 * straight onto a receiving GameInfo. WriteMapInfo and ReadMapInfo form a pair whose field order
 * must stay identical.
 */
using Lidgren.Network;
using System;

namespace SFD
{
    public static partial class NetMessage
    {
        public static partial class GameInfo
        {
            public static class MapRotation
            {
                public struct Data
                {
                    public bool IntervalActive;
                    public int Interval;
                    public int IntervalFightsLeft;
                    public MapRotationInfo.MapOrderCategoryType MapOrderCategoryType;
                    public MapInfo MapInfo;

                    /// <summary>
                    /// The rotation values are copied here at construction, so later changes to
                    /// gameInfo.MapRotation are not seen by this Data.
                    /// </summary>
                    public Data(SFD.GameInfo gameInfo)
                    {
                        this.MapInfo = gameInfo.CurrentMapInfo;
                        this.IntervalActive = gameInfo.MapRotation.Active;
                        this.Interval = gameInfo.MapRotation.Interval;
                        this.IntervalFightsLeft = gameInfo.MapRotation.IntervalFightsLeft;
                        this.MapOrderCategoryType = gameInfo.MapRotation.MapOrderCategory;
                    }
                }

                public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.ReliableOrdered, 31);

                public static void Read(SFD.GameInfo gameInfo, NetIncomingMessage netIncomingMessage)
                {
                    gameInfo.CurrentMapInfo = ReadMapInfo(netIncomingMessage);
                    gameInfo.MapRotation.Active = netIncomingMessage.ReadBoolean();
                    gameInfo.MapRotation.Interval = netIncomingMessage.ReadInt32();
                    gameInfo.MapRotation.IntervalFightsLeft = netIncomingMessage.ReadInt32();
                    // The category travels as a full Int32 and is cast back to the enum as
                    // received.
                    gameInfo.MapRotation.MapOrderCategory = (MapRotationInfo.MapOrderCategoryType)netIncomingMessage.ReadInt32();
                }

                public static NetOutgoingMessage Write(ref NetMessage.GameInfo.MapRotation.Data dataToWrite, NetOutgoingMessage netOutgoingMessage)
                {
                    NetMessage.WriteDataType(MessageType.GameInfo_MapRotation, netOutgoingMessage);

                    WriteMapInfo(dataToWrite.MapInfo, netOutgoingMessage);

                    netOutgoingMessage.Write(dataToWrite.IntervalActive);
                    netOutgoingMessage.Write(dataToWrite.Interval);
                    netOutgoingMessage.Write(dataToWrite.IntervalFightsLeft);
                    netOutgoingMessage.Write((int)dataToWrite.MapOrderCategoryType);

                    return netOutgoingMessage;
                }

                public static void WriteMapInfo(MapInfo mapInfo, NetOutgoingMessage netOutgoingMessage)
                {
                    // The Guid goes out in its string form and ReadMapInfo parses it back.
                    netOutgoingMessage.Write(mapInfo.Guid.ToString());
                    netOutgoingMessage.Write(mapInfo.Version);
                    netOutgoingMessage.Write(mapInfo.Name);
                    netOutgoingMessage.Write(mapInfo.IsOfficial);
                    netOutgoingMessage.Write(mapInfo.IsTemplate);
                    netOutgoingMessage.Write(mapInfo.Author);
                    netOutgoingMessage.Write(mapInfo.Description);
                }

                public static MapInfo ReadMapInfo(NetIncomingMessage netIncomingMessage)
                {
                    // Guid and version are read first because the MapInfo constructor needs them;
                    // the remaining fields are assigned afterward in the order WriteMapInfo wrote
                    // them.
                    string guidString = netIncomingMessage.ReadString();
                    string version = netIncomingMessage.ReadString();

                    Guid guidOfMap;
                    // The TryParse result is not checked, so a string that doesn't parse still
                    // yields a MapInfo and the read continues.
                    Guid.TryParse(guidString, out guidOfMap);

                    MapInfo mapInfo = new MapInfo(guidOfMap, version, "");
                    mapInfo.Name = netIncomingMessage.ReadString();
                    mapInfo.IsOfficial = netIncomingMessage.ReadBoolean();
                    mapInfo.IsTemplate = netIncomingMessage.ReadBoolean();
                    mapInfo.Author = netIncomingMessage.ReadString();
                    mapInfo.Description = netIncomingMessage.ReadString();

                    return mapInfo;
                }
            }
        }
    }
}
