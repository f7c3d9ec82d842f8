/*
 * Converts game network messages to and from Lidgren bit streams, with one nested static class per
 * message that pairs a Write method with a Read method and usually a Data struct. Each Write puts
 * its fields in a fixed order, and the matching Read must take them in exactly that order and with
 * the same bit widths, because nothing in the stream marks where one field ends and the next
 * begins. The GameInfo writers first call WriteDataType to prefix a message type and a game
 * number, while their readers start after that header, so the caller must already have consumed it
 * with ReadDataType and dispatched on the type. The Connection messages write no such header.
 * Several GameInfo readers return nothing and instead copy the fields straight into a supplied
 * SFD.GameInfo, and each GameInfo message class holds a static NET_DELIVERY to send it with.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SFD
{
    public static partial class NetMessage
    {
        /// <summary>
        /// The amount of MessageTypes
        /// </summary>
        private const int MESSAGE_TYPE_LENGTH = 62;

        //Read/write header
        public static Lidgren.Network.NetOutgoingMessage WriteDataType(MessageType msgType, Lidgren.Network.NetOutgoingMessage netOutgoingMessage)
        {
            // Ranged integers use only as many bits as the span max - min needs: the type field
            // spans -1..61, a span of 62, which fits in 6 bits, and the game number spans 0..4,
            // which takes 3 bits. The header is therefore 9 bits rather than two full ints.
            netOutgoingMessage.WriteRangedInteger(-1, MESSAGE_TYPE_LENGTH - 1, (int)msgType);
            netOutgoingMessage.WriteRangedInteger(0, 4, netOutgoingMessage.GameNumber);
            return netOutgoingMessage;
        }

        /// <summary>
        /// Must use the same two ranges in the same order as WriteDataType, or every following
        /// field is read from the wrong bit offset. Afterwards the stream is positioned at the
        /// first payload field, which is where the per-message Read methods expect to start.
        /// </summary>
        public static MessageData ReadDataType(Lidgren.Network.NetIncomingMessage netIncomingMessage)
        {
            MessageData md = new MessageData();
            md.MessageType = (MessageType)netIncomingMessage.ReadRangedInteger(-1, MESSAGE_TYPE_LENGTH - 1);
            md.GameNumber = netIncomingMessage.ReadRangedInteger(0, 4);
            return md;
        }

        /// <summary>
        /// Writes a one-bit flag followed by either 16 or 32 bits, so small IDs cost 17 bits
        /// instead of 32. For example, ID 500 fits in Int16 and is sent as false plus 16 bits,
        /// while ID 40000 exceeds 32767 and is sent as true plus 32 bits. Negative IDs down to
        /// -32768 also take the short form.
        /// </summary>
        public static void WriteShortID(Lidgren.Network.NetOutgoingMessage netOutgoingMessage, int ID)
        {
            if (ID < Int16.MinValue || ID > Int16.MaxValue)
            {
                netOutgoingMessage.Write(true); //32 bit int ID
                netOutgoingMessage.Write((Int32)ID);
            }
            else
            {
                netOutgoingMessage.Write(false); //16 bit int ID
                netOutgoingMessage.Write((Int16)ID);
            }
        }

        /// <summary>
        /// Reads the flag written by WriteShortID to choose the width. The Int16 branch widens to
        /// int with its sign kept, so a short-form -5 comes back as -5.
        /// </summary>
        public static int ReadShortID(Lidgren.Network.NetIncomingMessage netIncomingMessage)
        {
            if (netIncomingMessage.ReadBoolean())
            {
                return netIncomingMessage.ReadInt32();
            }
            return netIncomingMessage.ReadInt16();
        }

        public static class Connection
        {
            /// <summary>
            /// Handles a headerless payload of two Int16 values, giving exactly 4 bytes.
            /// </summary>
            public static class DiscoveryRequest
            {
                /// <summary>
                /// Only a payload of exactly 4 bytes is parsed. Any other length, or a message with
                /// no data, yields ConnectingUserCount 0 and AsSpectators false from the default
                /// struct, and no exception is thrown.
                /// </summary>
                public static Data Read(Lidgren.Network.NetIncomingMessage netIncomingMessage)
                {
                    Data data = new Data();
                    if (netIncomingMessage.Data != null && netIncomingMessage.LengthBytes == 4) //4 byte message
                    {
                        data.ConnectingUserCount = netIncomingMessage.ReadInt16();
                        Int16 asSpec = netIncomingMessage.ReadInt16();
                        // Only the value 1 marks spectators; 0 or any other number reads as false.
                        data.AsSpectators = asSpec == 1;
                    }
                    else
                    {
                        data.ConnectingUserCount = 0;
                    }
                    return data;
                }

                public static Lidgren.Network.NetOutgoingMessage Write(ref Data dataToWrite, Lidgren.Network.NetOutgoingMessage netOutgoingMessage)
                {
                    // The int count is cast to Int16, which keeps only the low 16 bits, so a count
                    // above 32767 would arrive as a different number. Together with the spectator
                    // flag this yields the 4-byte payload that Read requires.
                    netOutgoingMessage.Write((Int16)dataToWrite.ConnectingUserCount);
                    netOutgoingMessage.Write((Int16)(dataToWrite.AsSpectators ? 1 : 0));
                    return netOutgoingMessage;
                }

                public struct Data
                {
                    public int ConnectingUserCount;
                    public bool AsSpectators;

                    public Data(int connectingUserCount, bool asSpectators)
                    {
                        this.ConnectingUserCount = connectingUserCount;
                        this.AsSpectators = asSpectators;
                    }
                }
            }

            /// <summary>
            /// Handles a headerless payload consisting of a version string followed by a
            /// ServerResponse sent as a full Int32.
            /// </summary>
            public static class DiscoveryResponse
            {
                public static Data Read(Lidgren.Network.NetIncomingMessage netIncomingMessage)
                {
                    Data data = new Data();
                    data.Version = netIncomingMessage.ReadString();
                    data.Response = (ServerResponse)netIncomingMessage.ReadInt32();
                    return data;
                }

                public static Lidgren.Network.NetOutgoingMessage Write(ref Data dataToWrite, Lidgren.Network.NetOutgoingMessage netOutgoingMessage)
                {
                    netOutgoingMessage.Write(dataToWrite.Version);
                    netOutgoingMessage.Write((Int32)dataToWrite.Response);
                    return netOutgoingMessage;
                }

                public struct Data
                {
                    public ServerResponse Response;
                    public string Version;

                    public Data(ServerResponse response, string version)
                    {
                        this.Response = response;
                        this.Version = version;
                    }
                }
            }

            /// <summary>
            /// Handles a headerless payload: an Int32 user count, that many player profiles written
            /// through PlayerProfileMessage, and a trailing spectator flag.
            /// </summary>
            public static class ConnectRequest
            {
                /// <summary>
                /// A null message does not throw. It yields an empty request with zero users, an
                /// empty profile array and AsSpectators false.
                /// </summary>
                public static Data Read(Lidgren.Network.NetIncomingMessage netIncomingMessage)
                {
                    Data data = new Data();
                    if (netIncomingMessage != null)
                    {
                        data.ConnectingUserCount = netIncomingMessage.ReadInt32();
                        // Computes how many unread bits remain after the count, using long
                        // arithmetic so that the subtraction cannot overflow.
                        long remainingBits = (long)netIncomingMessage.LengthBits - (long)netIncomingMessage.Position;
                        // The count comes from the sender, so it is checked before it is used to
                        // size the array. A negative count, or one larger than the number of
                        // unread bits, throws NetException. For example, a count of 1000 with 100
                        // bits left is rejected.
                        if (data.ConnectingUserCount < 0 || data.ConnectingUserCount > remainingBits)
                        {
                            throw new Lidgren.Network.NetException("Invalid connecting user count: " + data.ConnectingUserCount);
                        }
                        data.UserProfiles = new Profile[data.ConnectingUserCount];

                        for (int i = 0; i < data.ConnectingUserCount; i++)
                        {
                            // Each profile is read from the current position, so the profiles must
                            // be consumed in the same order as the writer's loop before the
                            // trailing flag is read.
                            data.UserProfiles[i] = PlayerProfileMessage.Read(netIncomingMessage);
                        }
                        data.AsSpectators = netIncomingMessage.ReadBoolean();
                    }
                    else
                    {
                        data.ConnectingUserCount = 0;
                        data.UserProfiles = new Profile[0];
                        data.AsSpectators = false;
                    }
                    return data;
                }

                public static Lidgren.Network.NetOutgoingMessage Write(ref Data dataToWrite, Lidgren.Network.NetOutgoingMessage netOutgoingMessage)
                {
                    // UserProfiles must hold at least ConnectingUserCount entries, because the
                    // loop indexes the array by the count rather than by the array's length.
                    netOutgoingMessage.Write(dataToWrite.ConnectingUserCount);
                    for (int i = 0; i < dataToWrite.ConnectingUserCount; i++)
                    {
                        PlayerProfileMessage.Write(dataToWrite.UserProfiles[i], netOutgoingMessage);
                    }
                    netOutgoingMessage.Write(dataToWrite.AsSpectators);
                    return netOutgoingMessage;
                }

                public struct Data
                {
                    public int ConnectingUserCount;
                    public Profile[] UserProfiles;
                    public bool AsSpectators;

                    public Data(int connectingUserCount, Profile[] userProfiles, bool asSpectators)
                    {
                        this.ConnectingUserCount = connectingUserCount;
                        this.UserProfiles = userProfiles;
                        this.AsSpectators = asSpectators;
                    }
                }
            }
        }

        public static partial class GameInfo
        {
            /// <summary>
            /// Carries a single Int32 user identifier after the header.
            /// </summary>
            public static class GameUserRemove
            {
                /// <summary>
                /// Starts after the header, which the caller must already have read.
                /// </summary>
                public static Data Read(Lidgren.Network.NetIncomingMessage netIncomingMessage)
                {
                    Data data = new Data();
                    data.UserIdentifier = netIncomingMessage.ReadInt32();
                    return data;
                }

                public static Lidgren.Network.NetOutgoingMessage Write(ref Data dataToWrite, Lidgren.Network.NetOutgoingMessage netOutgoingMessage)
                {
                    WriteDataType(MessageType.GameInfo_GameUserRemove, netOutgoingMessage);
                    netOutgoingMessage.Write(dataToWrite.UserIdentifier);
                    return netOutgoingMessage;
                }

                /// <summary>
                /// Uses the same delivery settings as the other GameInfo messages in this file,
                /// except the two vote messages.
                /// </summary>
                public static NET_DELIVERY Delivery = new NET_DELIVERY(Lidgren.Network.NetDeliveryMethod.ReliableOrdered, 31);

                public struct Data
                {
                    public int UserIdentifier;
                    public Data(int userIdentifier)
                    {
                        this.UserIdentifier = userIdentifier;
                    }
                }
            }

            /// <summary>
            /// Sends the list of game users in batches. Every entry carries its identifier and
            /// local index, but full details travel only for the entries whose index lies in the
            /// half-open range from StartIndex to EndIndex.
            /// </summary>
            public static class GameUserUpdate
            {
                public static Data Read(Lidgren.Network.NetIncomingMessage netIncomingMessage)
                {
                    Data data = new Data();
                    // Field order is MultiMode, StartIndex, EndIndex and then the entry count,
                    // each of the last three in 5 bits (0..31). This matches Write.
                    bool multiMode = netIncomingMessage.ReadBoolean();
                    data.MultiMode = multiMode;
                    data.StartIndex = netIncomingMessage.ReadRangedInteger(0, 31);
                    data.EndIndex = netIncomingMessage.ReadRangedInteger(0, 31);
                    // The length comes from a 0..31 ranged field, so a single message can describe
                    // at most 31 users.
                    GameUserNetData[] GUNDs = new GameUserNetData[netIncomingMessage.ReadRangedInteger(0, 31)];
                    for (int i = 0; i < GUNDs.Length; i++)
                    {
                        int gameUserIdentifier = netIncomingMessage.ReadInt32();
                        int localUserIndex = netIncomingMessage.ReadRangedInteger(0, 3);
                        GameUser gameUser = new GameUser(localUserIndex, gameUserIdentifier);
                        // Stays -1 for entries outside the detail range. Those entries also keep
                        // GameUser's default type, score and flags, because none of their detail
                        // fields are present in the stream.
                        int slotIndex = -1;

                        // EndIndex is exclusive. With StartIndex 2, EndIndex 4 and 6 entries, only
                        // entries 2 and 3 carry full data; entries 0, 1, 4 and 5 carry only an
                        // identifier and a local index.
                        if (data.StartIndex <= i && i < data.EndIndex)
                        {
                            gameUser.UserType = (GameUser.Type)netIncomingMessage.ReadRangedInteger(0, 3);
                            gameUser.Score.TotalGames = netIncomingMessage.ReadUInt16();
                            gameUser.Score.TotalWins = netIncomingMessage.ReadUInt16();
                            gameUser.Score.TotalLosses = netIncomingMessage.ReadUInt16();
                            gameUser.Spectating = netIncomingMessage.ReadBoolean();
                            gameUser.IsSpectator = netIncomingMessage.ReadBoolean();
                            gameUser.IsHost = netIncomingMessage.ReadBoolean();
                            gameUser.IsModerator = netIncomingMessage.ReadBoolean();
                            slotIndex = netIncomingMessage.ReadRangedInteger(-1, 8); //-1 = server pause or allcomputers mode (this user doesn't belong to any team)
                            // A flag bit precedes the profile, so a user without a profile costs
                            // one bit and leaves gameUser.Profile unset.
                            bool profileExists = netIncomingMessage.ReadBoolean();
                            if (profileExists)
                            {
                                gameUser.Profile = PlayerProfileMessage.Read(netIncomingMessage);
                            }
                        }

                        GameUserNetData GUND = new GameUserNetData(gameUser, slotIndex);
                        GUNDs[i] = GUND;
                    }

                    data.GUNDs = GUNDs;
                    return data;
                }

                /// <summary>
                /// Writes exactly the layout Read expects, behind a GameInfo_GameUserUpdate header.
                /// GUNDs.Length, StartIndex and EndIndex must each fit in 0..31, LocalUserIndex and
                /// UserType in 0..3, and GameSlotIndex in -1..8.
                /// </summary>
                public static Lidgren.Network.NetOutgoingMessage Write(ref Data dataToWrite, Lidgren.Network.NetOutgoingMessage netOutgoingMessage)
                {
                    WriteDataType(MessageType.GameInfo_GameUserUpdate, netOutgoingMessage);
                    netOutgoingMessage.Write(dataToWrite.MultiMode);
                    netOutgoingMessage.WriteRangedInteger(0, 31, dataToWrite.StartIndex);
                    netOutgoingMessage.WriteRangedInteger(0, 31, dataToWrite.EndIndex);

                    netOutgoingMessage.WriteRangedInteger(0, 31, dataToWrite.GUNDs.Length);
                    for (int i = 0; i < dataToWrite.GUNDs.Length; i++)
                    {
                        GameUserNetData GUND = dataToWrite.GUNDs[i];
                        netOutgoingMessage.Write(GUND.GameUser.UserIdentifier);
                        netOutgoingMessage.WriteRangedInteger(0, 3, GUND.GameUser.LocalUserIndex);

                        // Uses the same half-open index test as Read. Both sides must agree on it,
                        // because the reader decides from the indices alone whether detail fields
                        // follow.
                        if (dataToWrite.StartIndex <= i && i < dataToWrite.EndIndex)
                        {
                            netOutgoingMessage.WriteRangedInteger(0, 3, (int)GUND.GameUser.UserType);
                            // Scores are cast to UInt16 and so carry only their low 16 bits; a
                            // total above 65535 is sent as that value modulo 65536.
                            netOutgoingMessage.Write((UInt16)GUND.GameUser.Score.TotalGames);
                            netOutgoingMessage.Write((UInt16)GUND.GameUser.Score.TotalWins);
                            netOutgoingMessage.Write((UInt16)GUND.GameUser.Score.TotalLosses);
                            netOutgoingMessage.Write(GUND.GameUser.Spectating);
                            netOutgoingMessage.Write(GUND.GameUser.IsSpectator);
                            netOutgoingMessage.Write(GUND.GameUser.IsHost);
                            netOutgoingMessage.Write(GUND.GameUser.IsModerator);
                            netOutgoingMessage.WriteRangedInteger(-1, 8, GUND.GameSlotIndex); //-1 = server pause or allcomputers mode (this user doesn't belong to any team)
                            if (GUND.GameUser.Profile == null)
                            {
                                netOutgoingMessage.Write(false);
                            }
                            else
                            {
                                netOutgoingMessage.Write(true);
                                PlayerProfileMessage.Write(GUND.GameUser.Profile, netOutgoingMessage);
                            }
                        }
                    }
                    return netOutgoingMessage;
                }

                public static NET_DELIVERY Delivery = new NET_DELIVERY(Lidgren.Network.NetDeliveryMethod.ReliableOrdered, 31);

                /// <summary>
                /// Pairs a user with a slot index kept beside it. On the receiving side the slot
                /// comes from the stream rather than from the GameUser object.
                /// </summary>
                public class GameUserNetData
                {
                    public GameUser GameUser;
                    public int GameSlotIndex;

                    public GameUserNetData(GameUser gameUser, int gameSlotIndex)
                    {
                        this.GameUser = gameUser;
                        this.GameSlotIndex = gameSlotIndex;
                    }
                }

                public struct Data
                {
                    public GameUserNetData[] GUNDs;
                    public bool MultiMode;
                    public int StartIndex;
                    public int EndIndex;

                    /// <summary>
                    /// Takes each user's GameSlotIndex at construction time, so later slot changes
                    /// on those GameUser objects are not reflected in this Data. The array refers
                    /// to the same GameUser instances that were passed in.
                    /// </summary>
                    public Data(GameUser[] gameUsers, bool multiMode, int startIndex, int endIndex)
                    {
                        this.MultiMode = multiMode;
                        this.GUNDs = new GameUserNetData[gameUsers.Length];
                        for (int i = 0; i < gameUsers.Length; i++)
                        {
                            GUNDs[i] = new GameUserNetData(gameUsers[i], gameUsers[i].GameSlotIndex);
                        }
                        this.StartIndex = startIndex;
                        this.EndIndex = endIndex;
                    }
                }
            }

            public static class MaxPingInfo
            {
                /// <summary>
                /// Writes the received values straight into gameInfo.MaxPingInfo instead of
                /// returning a Data struct. It reads a bool and then an Int32, the order Write
                /// uses.
                /// </summary>
                public static void Read(SFD.GameInfo gameInfo, Lidgren.Network.NetIncomingMessage netIncomingMessage)
                {
                    gameInfo.MaxPingInfo.Active = netIncomingMessage.ReadBoolean();
                    gameInfo.MaxPingInfo.MaxPingValue = netIncomingMessage.ReadInt32();
                }

                public static Lidgren.Network.NetOutgoingMessage Write(ref Data dataToWrite, Lidgren.Network.NetOutgoingMessage netOutgoingMessage)
                {
                    WriteDataType(MessageType.GameInfo_MaxPingInfo, netOutgoingMessage);
                    netOutgoingMessage.Write(dataToWrite.MaxPingActive);
                    netOutgoingMessage.Write(dataToWrite.MaxPingValue);
                    return netOutgoingMessage;
                }

                public static NET_DELIVERY Delivery = new NET_DELIVERY(Lidgren.Network.NetDeliveryMethod.ReliableOrdered, 31);

                public struct Data
                {
                    public bool MaxPingActive;
                    public int MaxPingValue;

                    /// <summary>
                    /// Copies the current settings from gameInfo so that Write can send them.
                    /// </summary>
                    public Data(SFD.GameInfo gameInfo)
                    {
                        this.MaxPingActive = gameInfo.MaxPingInfo.Active;
                        this.MaxPingValue = gameInfo.MaxPingInfo.MaxPingValue;
                    }
                }
            }

            public static class KickAFKInfo
            {
                /// <summary>
                /// Writes straight into gameInfo.KickAFKInfo: the active flag first, then the Int32
                /// time limit, matching Write.
                /// </summary>
                public static void Read(SFD.GameInfo gameInfo, Lidgren.Network.NetIncomingMessage netIncomingMessage)
                {
                    gameInfo.KickAFKInfo.Active = netIncomingMessage.ReadBoolean();
                    gameInfo.KickAFKInfo.TimeLimit = netIncomingMessage.ReadInt32();
                }

                public static Lidgren.Network.NetOutgoingMessage Write(ref Data dataToWrite, Lidgren.Network.NetOutgoingMessage netOutgoingMessage)
                {
                    WriteDataType(MessageType.GameInfo_KickAFKInfo, netOutgoingMessage);
                    netOutgoingMessage.Write(dataToWrite.AutoKickAFKActive);
                    netOutgoingMessage.Write(dataToWrite.AutoKickAFKTimeLimit);
                    return netOutgoingMessage;
                }

                public static NET_DELIVERY Delivery = new NET_DELIVERY(Lidgren.Network.NetDeliveryMethod.ReliableOrdered, 31);

                public struct Data
                {
                    public bool AutoKickAFKActive;
                    public int AutoKickAFKTimeLimit;

                    public Data(SFD.GameInfo gameInfo)
                    {
                        this.AutoKickAFKActive = gameInfo.KickAFKInfo.Active;
                        this.AutoKickAFKTimeLimit = gameInfo.KickAFKInfo.TimeLimit;
                    }
                }
            }

            public static class MiscHostOptions
            {
                /// <summary>
                /// Overwrites four GameInfo fields in place, in the order string, then three bools,
                /// which must match Write.
                /// </summary>
                public static void Read(SFD.GameInfo gameInfo, Lidgren.Network.NetIncomingMessage netIncomingMessage)
                {
                    gameInfo.GameName = netIncomingMessage.ReadString();
                    gameInfo.PublicGame = netIncomingMessage.ReadBoolean();
                    gameInfo.AllowDropIn = netIncomingMessage.ReadBoolean();
                    gameInfo.EvenTeams = netIncomingMessage.ReadBoolean();
                }

                public static Lidgren.Network.NetOutgoingMessage Write(ref Data dataToWrite, Lidgren.Network.NetOutgoingMessage netOutgoingMessage)
                {
                    WriteDataType(MessageType.GameInfo_MiscHostOptions, netOutgoingMessage);
                    netOutgoingMessage.Write(dataToWrite.GameName);
                    netOutgoingMessage.Write(dataToWrite.PublicGame);
                    netOutgoingMessage.Write(dataToWrite.AllowDropIn);
                    netOutgoingMessage.Write(dataToWrite.EvenTeams);
                    return netOutgoingMessage;
                }

                public static NET_DELIVERY Delivery = new NET_DELIVERY(Lidgren.Network.NetDeliveryMethod.ReliableOrdered, 31); //Ordered to prevent overrides
                
                public struct Data
                {
                    public string GameName;
                    public bool PublicGame;
                    public bool AllowDropIn;
                    public bool EvenTeams;
                    
                    public Data(SFD.GameInfo gameInfo)
                    {
                        this.GameName = gameInfo.GameName;
                        this.PublicGame = gameInfo.PublicGame;
                        this.AllowDropIn = gameInfo.AllowDropIn;
                        this.EvenTeams = gameInfo.EvenTeams;
                    }
                }
            }

            /// <summary>
            /// Sends a vote answer as the vote's Int32 ID followed by a signed byte for the chosen
            /// alternative. Its header type is GameVoteAnswer, not one of the GameInfo_ types.
            /// </summary>
            public static class GameVoteAnswer
            {
                /// <summary>
                /// When there is no sender connection the payload is left unread and nothing
                /// changes. A vote ID with no matching vote in gameInfo.VoteInfo is also ignored
                /// without an error.
                /// </summary>
                public static void Read(SFD.GameInfo gameInfo, Lidgren.Network.NetIncomingMessage netIncomingMessage)
                {
                    if (netIncomingMessage.SenderConnection != null) //Make sure its a player. NO SERVER FAKING!
                    {
                        Int32 voteID = netIncomingMessage.ReadInt32();
                        SByte selectedAlternativeIndex = netIncomingMessage.ReadSByte();
                        GameVote currentVote = gameInfo.VoteInfo.GetVote(voteID);
                        if (currentVote != null)
                        {
                            // The vote is recorded under the sending connection's
                            // RemoteUniqueIdentifier, not under any user identifier carried in the
                            // message.
                            currentVote.AddUserVote(gameInfo, netIncomingMessage.SenderConnection.RemoteUniqueIdentifier, selectedAlternativeIndex);
                        }
                    }
                }

                public static Lidgren.Network.NetOutgoingMessage Write(ref Data dataToWrite, Lidgren.Network.NetOutgoingMessage netOutgoingMessage)
                {
                    WriteDataType(MessageType.GameVoteAnswer, netOutgoingMessage);
                    netOutgoingMessage.Write(dataToWrite.ID);
                    netOutgoingMessage.Write(dataToWrite.SelectedIndex);
                    return netOutgoingMessage;
                }

                /// <summary>
                /// Vote messages use 29 as the second NET_DELIVERY argument, where the other
                /// GameInfo messages use 31.
                /// </summary>
                public static NET_DELIVERY Delivery = new NET_DELIVERY(Lidgren.Network.NetDeliveryMethod.ReliableOrdered, 29);

                public struct Data
                {
                    public Int32 ID;
                    public SByte SelectedIndex;
                    public Data(Int32 id, SByte selectedIndex)
                    {
                        this.ID = id;
                        this.SelectedIndex = selectedIndex;
                    }
                }
            }

            /// <summary>
            /// Creates or removes a vote. After the ID, the type (4 bits) and a remove flag, the
            /// description and alternatives follow only when the flag is false.
            /// </summary>
            public static class GameVoteInfo
            {
                /// <summary>
                /// Applies the result directly to gameInfo.VoteInfo instead of returning the parsed
                /// Data.
                /// </summary>
                public static void Read(SFD.GameInfo gameInfo, Lidgren.Network.NetIncomingMessage netIncomingMessage)
                {
                    Data data = new Data();
                    data.ID = netIncomingMessage.ReadInt32();
                    data.VoteType = (GameVote.Type)netIncomingMessage.ReadRangedInteger(0, 0xF);
                    data.Remove = netIncomingMessage.ReadBoolean();

                    if (data.Remove == false)
                    {
                        data.DescriptionTextID = netIncomingMessage.ReadString();

                        // Parameter counts are 4-bit ranged values (0..15), and the alternative
                        // count below is 7 bits (0..127). These widths must match Write.
                        int desParamCount = netIncomingMessage.ReadRangedInteger(0, 0xF);
                        data.DescriptionParameters = new string[desParamCount];

                        for (int i = 0; i < desParamCount; i++)
                        {
                            data.DescriptionParameters[i] = netIncomingMessage.ReadString();
                        }


                        int altCount = netIncomingMessage.ReadRangedInteger(0, 0x7F);
                        data.Alternatives = new List<GameVoteAlternative>(altCount);
                        for (int i = 0; i < altCount; i++)
                        {
                            string desTextID = "";
                            string[] desParams = null;
                           
                            desTextID = netIncomingMessage.ReadString();
                            // Reuses desParamCount for each alternative's own parameter count,
                            // after the description's parameters have already been read.
                            desParamCount = netIncomingMessage.ReadRangedInteger(0, 0xF);
                            desParams = new string[desParamCount];
                            for (int n = 0; n < desParamCount; n++)
                            {
                                desParams[n] = netIncomingMessage.ReadString();
                            }
                            // Each alternative's index is its position in the stream, cast to
                            // SByte. Positions run at most to 126 and so always fit in a signed
                            // byte.
                            data.Alternatives.Add(new GameVoteAlternative((SByte)i, desTextID, desParams));
                         
                        }

                        GameVote newVote = new GameVote(data.ID, data.VoteType);
                        newVote.DescriptionTextID = data.DescriptionTextID;
                        newVote.DescriptionParameters = data.DescriptionParameters;
                        newVote.Alternatives.AddRange(data.Alternatives);
                        // Builds a new GameVote from the parsed fields and registers it. The
                        // alternatives are copied into the vote's own list with AddRange.
                        gameInfo.VoteInfo.AddVote(newVote);
                    }
                    else
                    {
                        // On a remove message only the ID, type and flag were sent, so the vote is
                        // removed by ID alone.
                        gameInfo.VoteInfo.RemoveVote(data.ID, true);
                    }
                }

                public static Lidgren.Network.NetOutgoingMessage Write(ref Data dataToWrite, Lidgren.Network.NetOutgoingMessage netOutgoingMessage)
                {
                    WriteDataType(MessageType.GameVote, netOutgoingMessage);
                    netOutgoingMessage.Write(dataToWrite.ID);
                    netOutgoingMessage.WriteRangedInteger(0, 0xF, (int)dataToWrite.VoteType);
                    netOutgoingMessage.Write(dataToWrite.Remove);
                    if (dataToWrite.Remove == false)
                    {
                        netOutgoingMessage.Write(dataToWrite.DescriptionTextID);
                        // A null or empty parameter array is sent as a count of 0, so the reader
                        // always receives an empty array, never null. The count must not exceed
                        // 15, the ranged field's maximum.
                        if (dataToWrite.DescriptionParameters != null && dataToWrite.DescriptionParameters.Length > 0)
                        {
                            netOutgoingMessage.WriteRangedInteger(0, 0xF, dataToWrite.DescriptionParameters.Length);
                            foreach (string parameter in dataToWrite.DescriptionParameters)
                            {
                                netOutgoingMessage.Write(parameter);
                            }
                        }
                        else
                        {
                            netOutgoingMessage.WriteRangedInteger(0, 0xF, 0); //Write param count = 0
                        }
                        // Null or empty alternatives are likewise sent as a count of 0, and the
                        // count must stay within 0..127. Each alternative writes its text ID and
                        // then its own parameter count and parameters, in the order Read consumes
                        // them.
                        if (dataToWrite.Alternatives != null && dataToWrite.Alternatives.Count > 0)
                        {
                            netOutgoingMessage.WriteRangedInteger(0, 0x7F, dataToWrite.Alternatives.Count);
                            foreach (GameVoteAlternative alt in dataToWrite.Alternatives)
                            {
                                netOutgoingMessage.Write(alt.DescriptionTextID);
                                if (alt.DescriptionParameters != null && alt.DescriptionParameters.Length > 0)
                                {
                                    netOutgoingMessage.WriteRangedInteger(0, 0xF, alt.DescriptionParameters.Length);
                                    foreach (string parameter in alt.DescriptionParameters)
                                    {
                                        netOutgoingMessage.Write(parameter);
                                    }
                                }
                                else
                                {
                                    netOutgoingMessage.WriteRangedInteger(0, 0xF, 0); //Write param count = 0
                                }
                            }
                        }
                        else
                        {
                            netOutgoingMessage.WriteRangedInteger(0, 0x7F, 0); //Write alt count = 0
                        }
                    }
                    return netOutgoingMessage;
                }

                public static NET_DELIVERY Delivery = new NET_DELIVERY(Lidgren.Network.NetDeliveryMethod.ReliableOrdered, 29);

                public struct Data
                {
                    public Int32 ID;
                    public GameVote.Type VoteType;
                    public bool Remove;
                    public string DescriptionTextID;
                    public string[] DescriptionParameters;
                    public List<GameVoteAlternative> Alternatives;
                    
                    /// <summary>
                    /// Holds references to the vote's parameter array and alternatives list, so
                    /// changes made to the vote before Write runs are sent.
                    /// </summary>
                    public Data(GameVote gameVote, bool remove)
                    {
                        this.ID = gameVote.VoteID;
                        this.VoteType = gameVote.VoteType;
                        this.Remove = remove;
                        this.DescriptionTextID = gameVote.DescriptionTextID;
                        this.DescriptionParameters =gameVote.DescriptionParameters;
                        this.Alternatives = gameVote.Alternatives;
                    }
                }
            }

            public static class TimeLimitInfo
            {
                /// <summary>
                /// Sets the time-limit state in place, in the order active flag, sudden-death flag,
                /// then Int32 limit, matching Write.
                /// </summary>
                public static void Read(SFD.GameInfo gameInfo, Lidgren.Network.NetIncomingMessage netIncomingMessage)
                {
                    gameInfo.TimeLimit.Active = netIncomingMessage.ReadBoolean();
                    gameInfo.TimeLimit.SuddenDeathEnabled = netIncomingMessage.ReadBoolean();
                    gameInfo.TimeLimit.TimeLimit = netIncomingMessage.ReadInt32();
                }

                public static Lidgren.Network.NetOutgoingMessage Write(ref Data dataToWrite, Lidgren.Network.NetOutgoingMessage netOutgoingMessage)
                {
                    WriteDataType(MessageType.GameInfo_TimeLimitInfo, netOutgoingMessage);
                    netOutgoingMessage.Write(dataToWrite.TimeLimitActive);
                    netOutgoingMessage.Write(dataToWrite.SuddenDeathActive);
                    netOutgoingMessage.Write(dataToWrite.TimeLimit);
                    return netOutgoingMessage;
                }

                public static NET_DELIVERY Delivery = new NET_DELIVERY(Lidgren.Network.NetDeliveryMethod.ReliableOrdered, 31);

                public struct Data
                {
                    public bool TimeLimitActive;
                    public bool SuddenDeathActive;
                    public int TimeLimit;

                    /// <summary>
                    /// Fills the Data fields from gameInfo.TimeLimit. SuddenDeathActive is taken
                    /// from SuddenDeathEnabled.
                    /// </summary>
                    public Data(SFD.GameInfo gameInfo)
                    {
                        this.TimeLimitActive = gameInfo.TimeLimit.Active;
                        this.SuddenDeathActive = gameInfo.TimeLimit.SuddenDeathEnabled;
                        this.TimeLimit = gameInfo.TimeLimit.TimeLimit;
                    }
                }
            }

            public static class ShuffleTeamInfo
            {
                /// <summary>
                /// Sets the shuffle state in place: two bools (active, queued) and then two Int32
                /// values (interval, fights left), in the same order as Write.
                /// </summary>
                public static void Read(SFD.GameInfo gameInfo, Lidgren.Network.NetIncomingMessage netIncomingMessage)
                {
                    gameInfo.ShuffleTeams.Active = netIncomingMessage.ReadBoolean();
                    gameInfo.ShuffleTeams.ShuffleQueued = netIncomingMessage.ReadBoolean();
                    gameInfo.ShuffleTeams.Interval = netIncomingMessage.ReadInt32();
                    gameInfo.ShuffleTeams.IntervalFightsLeft = netIncomingMessage.ReadInt32();
                }

                public static Lidgren.Network.NetOutgoingMessage Write(ref Data dataToWrite, Lidgren.Network.NetOutgoingMessage netOutgoingMessage)
                {
                    WriteDataType(MessageType.GameInfo_ShuffleTeamInfo, netOutgoingMessage);
                    netOutgoingMessage.Write(dataToWrite.ShuffleTeamActive);
                    netOutgoingMessage.Write(dataToWrite.ShuffleQueued);
                    netOutgoingMessage.Write(dataToWrite.ShuffleTeamsInterval);
                    netOutgoingMessage.Write(dataToWrite.ShuffleTeamsIntervalFightsLeft);
                    return netOutgoingMessage;
                }

                public static NET_DELIVERY Delivery = new NET_DELIVERY(Lidgren.Network.NetDeliveryMethod.ReliableOrdered, 31);

                public struct Data
                {
                    public bool ShuffleTeamActive;
                    public bool ShuffleQueued;
                    public int ShuffleTeamsInterval;
                    public int ShuffleTeamsIntervalFightsLeft;

                    /// <summary>
                    /// Captures the current shuffle settings so that Write can send them.
                    /// </summary>
                    public Data(SFD.GameInfo gameInfo)
                    {
                        this.ShuffleTeamActive = gameInfo.ShuffleTeams.Active;
                        this.ShuffleQueued = gameInfo.ShuffleTeams.ShuffleQueued;
                        this.ShuffleTeamsInterval = gameInfo.ShuffleTeams.Interval;
                        this.ShuffleTeamsIntervalFightsLeft = gameInfo.ShuffleTeams.IntervalFightsLeft;
                    }
                }
            }
        }
    }
}
