/*
 * Decides whether an incoming message applies to the local game. A message tagged with another
 * game number is still accepted if its type appears in a fixed allow list.
 */
using Microsoft.Xna.Framework;
using Lidgren.Network;

namespace SFD
{
    public static partial class NetMessage
    {
        public struct MessageData
        {
            public MessageType MessageType;
            public int GameNumber;
            public MessageData(MessageType msgType, int gameNr)
            {
                MessageType = msgType;
                GameNumber = gameNr;
            }

            /// <summary>
            /// Types accepted whatever game number they carry; a type missing from this list is
            /// rejected once the game numbers differ.
            /// </summary>
            private static MessageType[] VALID_MESSAGES = new MessageType[]{
                MessageType.ChatMessage,
                MessageType.GameInfo_GameSlotChange,
                MessageType.GameInfo_GameSlotUpdate,
                MessageType.GameInfo_GameUserUpdate,
                MessageType.GameInfo_GameUserRemove,
                MessageType.GameInfo_GameUserPing,
                MessageType.GameInfo_MiscHostOptions,
                MessageType.GameInfo_MapRotation,
                MessageType.GameInfo_ShuffleTeamInfo,
                MessageType.GameInfo_TimeLimitInfo,
                MessageType.GameInfo_KickAFKInfo,
                MessageType.GameInfo_MaxPingInfo,
                MessageType.ClientUserIdentifiers,
                MessageType.LobbySettingsChange,
                MessageType.MultiPacket,
                MessageType.None,
                MessageType.Ping,
                MessageType.Signal,
                MessageType.LoadProgress,
                MessageType.ServerPerformance
            };

            /// <summary>
            /// A matching game number is checked first; otherwise a linear scan of the list
            /// decides. Example: GameNumber 3 against local 4 returns true for Ping, but false for
            /// Effect, which is not listed.
            /// </summary>
            public bool IsValid(int localGameNumber)
            {
                if (GameNumber == localGameNumber)
                    return true;

                for (int i = 0; i < VALID_MESSAGES.Length; i++)
                {
                    if (MessageType == VALID_MESSAGES[i])
                        return true;
                }
                return false;
            }
        }
    }
}
