/*
 * Encodes a signal message as a 5-bit type followed by a payload whose shape depends on that type,
 * and decodes it the same way. Data pairs the type with an untyped Object. That Object is a Guid
 * for the two load signals, a GameOverResultUpdate for the game-over signal and its update, an int
 * for begin-fetching and data-packet requests, a Pair of ints for the numbered packet request, and
 * null for every other type. Read and Write must follow the same switch so that each side reads
 * exactly the fields the other wrote.
 */
namespace SFD
{
    public static partial class NetMessage
    {
        public static class Signal
        {
            /// <summary>
            /// The values are sparse and are sent as a ranged integer 0..31, so any new value must
            /// stay at or below 31.
            /// </summary>
            public enum Type
            {
                FightSignal = 1,
                LoadSignal = 3,
                LoadSignalSpectatorMode = 5,
                LoadSpectatorMode = 6,
                ReadySignal = 7,
                ReadySignalSpectatorMode = 9,
                GameOverSignal = 11,
                GameOverReadySignal = 14,
                GameOverUpdateSignal = 15,
                LoadBeginFetchingDataSignal = 16,
                LoadRequestDataPacketSignal = 19,
                LoadRequestDataPacketNrSignal = 18,
                ChatMessageRejectedAsSpam = 20,
            }

            public struct Data
            {
                public Type Signal;
                /// <summary>
                /// Its runtime type must match what Write casts to for this Signal, or the cast
                /// throws.
                /// </summary>
                public object Object;
                public Data(Type signal, object obj)
                {
                    this.Signal = signal;
                    this.Object = obj;
                }
            }

            public static Data Read(Lidgren.Network.NetIncomingMessage netIncomingMessage)
            {
                Data data = new Data();
                // The cast does not check the value, so an integer that is no defined Type falls
                // to default and leaves Object null.
                data.Signal = (Type)netIncomingMessage.ReadRangedInteger(0, 31);

                switch (data.Signal)
                {
                    //Object[Guid]
                    case Type.LoadSignal:
                    case Type.LoadSignalSpectatorMode:
                        // These 16 bytes follow the Guid.ToByteArray layout that Write sends.
                        data.Object = new System.Guid(netIncomingMessage.ReadBytes(16));
                        break;

                    //Object[GameOverResultUpdate, XNA]
                    case Type.GameOverSignal:
                    case Type.GameOverUpdateSignal:
                        {
                            // The result is built with GameOwnerEnum.Server as its owner, whoever
                            // sent the message.
                            GameWorld.GameOverResultUpdate gameOverResultUpdate = new GameWorld.GameOverResultUpdate(new SFD.GameWorld.GameOverResultData(SFD.GameOwnerEnum.Server));
                            // Vote counts use 5 bits for the range 0..20, so only values in that
                            // range are carried.
                            gameOverResultUpdate.GameOverResult.GameOverMaxVotes = netIncomingMessage.ReadRangedInteger(0, 20);
                            gameOverResultUpdate.GameOverResult.GameOverVotes = netIncomingMessage.ReadRangedInteger(0, 20);
                            gameOverResultUpdate.GameOverResult.GameOverTimeLeft = netIncomingMessage.ReadInt32();
                            gameOverResultUpdate.GameOverResult.IsOver = netIncomingMessage.ReadBoolean();
                            gameOverResultUpdate.GameOverResult.GameOverGibOnTimesUp = netIncomingMessage.ReadBoolean();
                            gameOverResultUpdate.GameOverResult.GameOverTimeOrVotesDone = netIncomingMessage.ReadBoolean();
                            gameOverResultUpdate.GameOverResult.Reason = (GameWorld.GameOverReason)netIncomingMessage.ReadRangedInteger(0, 7); //7 = 111 in binary
                            gameOverResultUpdate.GameOverResult.Team = (Team)netIncomingMessage.ReadRangedInteger(0, 7);
                            gameOverResultUpdate.GameOverResult.GameOverTextType = (SFD.GameWorld.GameOverTextType)netIncomingMessage.ReadRangedInteger(0, 7);
                            // At most 31 winning user ids fit the 5-bit count.
                            int userIdCount = netIncomingMessage.ReadRangedInteger(0, 31);
                            for (int k = 0; k < userIdCount; k++)
                            {
                                gameOverResultUpdate.GameOverResult.WinningUserIdentifiers.Add(netIncomingMessage.ReadInt32());
                            }
                            gameOverResultUpdate.GameOverResult.Text = netIncomingMessage.ReadString();
                            data.Object = gameOverResultUpdate;
                        }
                        break;

                    case Type.LoadBeginFetchingDataSignal:
                    case Type.LoadRequestDataPacketSignal:
                        data.Object = netIncomingMessage.ReadInt32();
                        break;

                    case Type.LoadRequestDataPacketNrSignal:
                        // The order matters: the first int becomes ItemA and the second ItemB,
                        // matching Write.
                        int requestedPacketNr = netIncomingMessage.ReadInt32();
                        int pairItemB = netIncomingMessage.ReadInt32();
                        data.Object = new Pair<int, int>(requestedPacketNr, pairItemB);
                        break;

                    // FightSignal, LoadSpectatorMode, ReadySignal, ReadySignalSpectatorMode,
                    // GameOverReadySignal and ChatMessageRejectedAsSpam carry no payload, so
                    // Object stays null.
                    default:
                        break;
                }

                return data;
            }

            /// <summary>
            /// Writes the type tag and the signal, then the payload for that signal. The struct is
            /// passed by ref and is not modified.
            /// </summary>
            public static Lidgren.Network.NetOutgoingMessage Write(ref Data messageToWrite, Lidgren.Network.NetOutgoingMessage netOutgoingMessage)
            {
                NetMessage.WriteDataType(MessageType.Signal, netOutgoingMessage);
                netOutgoingMessage.WriteRangedInteger(0, 31, (int)messageToWrite.Signal);

                switch (messageToWrite.Signal)
                {
                    //Object[Guid]
                    case Type.LoadSignal:
                    case Type.LoadSignalSpectatorMode:
                        {
                            // Unboxing a null or non-Guid Object throws here.
                            System.Guid guid = (System.Guid)messageToWrite.Object;
                            netOutgoingMessage.Write(guid.ToByteArray());
                        }
                        break;

                    //Object[GameOverResultUpdate, XNA]
                    case Type.GameOverSignal:
                    case Type.GameOverUpdateSignal:
                        {
                            GameWorld.GameOverResultUpdate gameOverResultUpdate = (GameWorld.GameOverResultUpdate)messageToWrite.Object;
                            netOutgoingMessage.WriteRangedInteger(0, 20, gameOverResultUpdate.GameOverResult.GameOverMaxVotes);
                            netOutgoingMessage.WriteRangedInteger(0, 20, gameOverResultUpdate.GameOverResult.GameOverVotes);
                            netOutgoingMessage.Write(gameOverResultUpdate.GameOverResult.GameOverTimeLeft);
                            netOutgoingMessage.Write(gameOverResultUpdate.GameOverResult.IsOver);
                            netOutgoingMessage.Write(gameOverResultUpdate.GameOverResult.GameOverGibOnTimesUp);
                            netOutgoingMessage.Write(gameOverResultUpdate.GameOverResult.GameOverTimeOrVotesDone);
                            netOutgoingMessage.WriteRangedInteger(0, 7, (int)gameOverResultUpdate.GameOverResult.Reason); //7 = 111 in binary
                            netOutgoingMessage.WriteRangedInteger(0, 7, (int)gameOverResultUpdate.GameOverResult.Team);
                            netOutgoingMessage.WriteRangedInteger(0, 7, (int)gameOverResultUpdate.GameOverResult.GameOverTextType);
                            // The count is written before the ids. A list with more than 31
                            // entries does not fit the 0..31 range that Read expects.
                            netOutgoingMessage.WriteRangedInteger(0, 31, gameOverResultUpdate.GameOverResult.WinningUserIdentifiers.Count);
                            foreach (int userId in gameOverResultUpdate.GameOverResult.WinningUserIdentifiers)
                            {
                                netOutgoingMessage.Write(userId);
                            }
                            netOutgoingMessage.Write(gameOverResultUpdate.GameOverResult.Text);
                        }
                        break;

                    case Type.LoadBeginFetchingDataSignal:
                    case Type.LoadRequestDataPacketSignal:
                        // For these two signals, Object must be a boxed int.
                        netOutgoingMessage.Write((int)messageToWrite.Object);
                        break;

                    case Type.LoadRequestDataPacketNrSignal:
                        Pair<int, int> pair = (Pair<int, int>)messageToWrite.Object;
                        netOutgoingMessage.Write(pair.ItemA);
                        netOutgoingMessage.Write(pair.ItemB);
                        break;

                    default:
                        break;
                }

                return netOutgoingMessage;
            }

            /// <summary>
            /// Signals are reliable and ordered on channel 31, so they arrive once and in send
            /// order on that channel, unlike the unreliable channel-0 updates.
            /// </summary>
            public static NetMessage.NET_DELIVERY Delivery = new NetMessage.NET_DELIVERY(Lidgren.Network.NetDeliveryMethod.ReliableOrdered, 31);
        }
    }
}
