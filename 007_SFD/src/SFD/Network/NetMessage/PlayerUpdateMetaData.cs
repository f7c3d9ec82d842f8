/*
 * Sends a player's identity and lobby metadata: sequence number, player ID, user identifier,
 * profile, name, team, bot flag and bot type. The Data constructor gathers these from a Player.
 * Write emits the PlayerUpdateMetaData tag and then the fields, handing the profile to
 * PlayerProfileMessage.Write. Read decodes them in the same order after the tag is consumed, using
 * PlayerProfileMessage.Read for the profile.
 */
using Lidgren.Network;
using SFDGameScriptInterface;

namespace SFD
{
    public static partial class NetMessage
    { 
        public static partial class PlayerUpdateMetaData
        {
            public struct Data
            {
                public int SequenceNr; //Used when in lobby to distinguish between newly updated info and older data that arrived too late
                public int PlayerID;
                public int UserIdentifier;
                public Profile Profile;
                public string Name;
                public Team Team;
                public bool IsBot;
                public BotType BotType;

                /// <summary>
                /// All eight fields are copied from the Player when the Data is built, including
                /// the sequence number the caller supplies.
                /// </summary>
                public Data(Player player, int sequenceNr)
                {
                    this.SequenceNr = sequenceNr;
                    this.PlayerID = player.GetID();
                    this.UserIdentifier = player.UserIdentifier;
                    this.Profile = player.GetProfile();
                    this.Name = player.Name;
                    this.Team = player.CurrentTeam;
                    this.IsBot = player.IsBot;
                    this.BotType = player.BotType;
                }
            }

            public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.ReliableOrdered, 31);

            public static NetMessage.PlayerUpdateMetaData.Data Read(NetIncomingMessage netIncomingMessage)
            {
                NetMessage.PlayerUpdateMetaData.Data data = new NetMessage.PlayerUpdateMetaData.Data();

                data.SequenceNr = netIncomingMessage.ReadInt32();
                data.PlayerID = netIncomingMessage.ReadInt32();
                data.UserIdentifier = netIncomingMessage.ReadInt32();
                // The profile sits between the user identifier and the name, so
                // PlayerProfileMessage's read and write must consume exactly the same bits for the
                // later fields to line up.
                data.Profile = NetMessage.PlayerProfileMessage.Read(netIncomingMessage);
                data.Name = netIncomingMessage.ReadString();
                // Team and bot type each use the 4 bits of a 0 to 15 range, so their enum values
                // must stay within that range.
                data.Team = (Team)netIncomingMessage.ReadRangedInteger(0, 15);
                data.IsBot = netIncomingMessage.ReadBoolean();
                data.BotType = (BotType)netIncomingMessage.ReadRangedInteger(0, 15);

                return data;
            }

            public static NetOutgoingMessage Write(ref NetMessage.PlayerUpdateMetaData.Data messageToWrite, NetOutgoingMessage netOutgoingMessage)
            {
                NetMessage.WriteDataType(MessageType.PlayerUpdateMetaData, netOutgoingMessage);

                netOutgoingMessage.Write(messageToWrite.SequenceNr);
                netOutgoingMessage.Write(messageToWrite.PlayerID);
                netOutgoingMessage.Write(messageToWrite.UserIdentifier);
                NetMessage.PlayerProfileMessage.Write(messageToWrite.Profile, netOutgoingMessage);
                netOutgoingMessage.Write(messageToWrite.Name);
                netOutgoingMessage.WriteRangedInteger(0, 15, (int)messageToWrite.Team);
                netOutgoingMessage.Write(messageToWrite.IsBot);
                netOutgoingMessage.WriteRangedInteger(0, 15, (int)messageToWrite.BotType);
                return netOutgoingMessage;
            }
        }
    }
}
