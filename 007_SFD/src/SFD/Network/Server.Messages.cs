/*
 * Sends server state to clients. SendMessage casts the untyped data to the data of each message
 * type, writes it into a fresh message from the Lidgren server and hands it to Send, which targets
 * one connection or broadcasts to all but an excluded one. The slot and user sync methods reuse
 * the same Send, and ResyncConnections prunes dead game connections before resyncing everything.
 * Each sender returns quietly when m_server is null. The callbacks at the end run world updates in
 * timed batches under the server update lock, or shut the server down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Lidgren.Network;

namespace SFD
{
    public partial class Server : ClientServerBase
    {
        #region Send message

        /// <summary>
        /// Writes the data of the given message type and sends it to all connections, all but one (exceptConnection) or one (singleTarget)
        /// </summary>
        public void SendMessage(MessageType messageType, object data, NetConnection exceptConnection = null, NetConnection singleTarget = null)
        {
            // Copied into a local once, so the null check and every CreateMessage below use the
            // same server reference.
            NetServer server = m_server;
            if (server == null)
            {
                return;
            }

            // The caller must pass data of the type its case casts to; a wrong type throws
            // InvalidCastException, and an unlisted message type is logged and throws
            // NotSupportedException.
            switch (messageType)
            {
                // Both chat variants are written with the same ChatMessage writer and delivery.
                case MessageType.ChatMessage:
                case MessageType.ChatMessageSuppressDSForm:
                    {
                        NetMessage.ChatMessage.Data chatData = (NetMessage.ChatMessage.Data)data;
                        Send(NetMessage.ChatMessage.Write(ref chatData, server.CreateMessage()), NetMessage.ChatMessage.Delivery, exceptConnection, singleTarget);
                    }
                    break;
                case MessageType.Signal:
                    {
                        NetMessage.Signal.Data signalData = (NetMessage.Signal.Data)data;
                        Send(NetMessage.Signal.Write(ref signalData, server.CreateMessage()), NetMessage.Signal.Delivery, exceptConnection, singleTarget);
                    }
                    break;
                case MessageType.Sound:
                    {
                        NetMessage.Sound.Data soundData = (NetMessage.Sound.Data)data;
                        Send(NetMessage.Sound.Write(ref soundData, server.CreateMessage()), NetMessage.Sound.Delivery, exceptConnection, singleTarget);
                    }
                    break;
                case MessageType.Effect:
                    {
                        NetMessage.Effect.Data effectData = (NetMessage.Effect.Data)data;
                        Send(NetMessage.Effect.Write(ref effectData, server.CreateMessage()), NetMessage.Effect.Delivery, exceptConnection, singleTarget);
                    }
                    break;
                case MessageType.PopupMessage:
                    {
                        NetMessage.PopupMessage.Data popupData = (NetMessage.PopupMessage.Data)data;
                        Send(NetMessage.PopupMessage.Write(ref popupData, server.CreateMessage()), NetMessage.PopupMessage.Delivery, exceptConnection, singleTarget);
                    }
                    break;
                case MessageType.PlayerReceiveItem:
                    {
                        NetMessage.PlayerReceiveItem.Data itemData = (NetMessage.PlayerReceiveItem.Data)data;
                        Send(NetMessage.PlayerReceiveItem.Write(ref itemData, server.CreateMessage()), NetMessage.PlayerReceiveItem.Delivery, exceptConnection, singleTarget);
                    }
                    break;
                case MessageType.ClientUserIdentifiers:
                    {
                        // Here data is a bare int array, which is wrapped into the message data
                        // rather than passed ready-made.
                        NetMessage.ClientUserIdentifiers.Data identifiersData = new NetMessage.ClientUserIdentifiers.Data((int[])data);
                        Send(NetMessage.ClientUserIdentifiers.Write(ref identifiersData, server.CreateMessage()), NetMessage.ClientUserIdentifiers.Delivery, exceptConnection, singleTarget);
                    }
                    break;
                case MessageType.GameWorldInformation:
                    {
                        // Built from the GameWorld itself, and sent with the ObjectLoadPacket
                        // delivery settings.
                        NetMessage.GameWorldInformation.Data worldData = new NetMessage.GameWorldInformation.Data((GameWorld)data);
                        Send(NetMessage.GameWorldInformation.Write(ref worldData, server.CreateMessage()), NetMessage.ObjectLoadPacket.Delivery, exceptConnection, singleTarget);
                    }
                    break;
                case MessageType.LoadProgress:
                    {
                        NetMessage.LoadProgress.Data loadData = (NetMessage.LoadProgress.Data)data;
                        Send(NetMessage.LoadProgress.Write(ref loadData, server.CreateMessage()), NetMessage.LoadProgress.Delivery, exceptConnection, singleTarget);
                    }
                    break;
                case MessageType.GameTimers:
                    {
                        // Only the timer values are sent; the dictionary keys are dropped and the
                        // list follows the dictionary's enumeration order.
                        NetMessage.GameTimerUpdate.TimersInfo.Data timersData = new NetMessage.GameTimerUpdate.TimersInfo.Data(new List<GameWorld.GameTimer>(((Dictionary<int, GameWorld.GameTimer>)data).Values));
                        Send(NetMessage.GameTimerUpdate.TimersInfo.Write(ref timersData, server.CreateMessage()), NetMessage.GameTimerUpdate.TimersInfo.Delivery, exceptConnection, singleTarget);
                    }
                    break;
                case MessageType.GameVote:
                    {
                        // ItemA is the vote and ItemB a flag, both passed straight into the vote
                        // data.
                        Pair<GameVote, bool> vote = (Pair<GameVote, bool>)data;
                        NetMessage.GameInfo.GameVoteInfo.Data voteData = new NetMessage.GameInfo.GameVoteInfo.Data(vote.ItemA, vote.ItemB);
                        Send(NetMessage.GameInfo.GameVoteInfo.Write(ref voteData, server.CreateMessage()), NetMessage.GameInfo.GameVoteInfo.Delivery, exceptConnection, singleTarget);
                    }
                    break;
                case MessageType.NewObjectData:
                    {
                        // Splits the list over as many messages as needed: each Write packs
                        // objects from startIndex and reports through endIndex where the next
                        // message must start. An empty list sends nothing.
                        List<NewObjectData> newObjects = (List<NewObjectData>)data;
                        int startIndex = 0;
                        while (startIndex < newObjects.Count)
                        {
                            int endIndex;
                            NetOutgoingMessage message = NetMessage.ObjectCreatePacket.Write(newObjects, startIndex, out endIndex, server.CreateMessage());
                            Send(message, NetMessage.ObjectCreatePacket.Delivery, exceptConnection, singleTarget);
                            startIndex = endIndex;
                        }
                    }
                    break;
                default:
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Server: SendMessage of unhandled message type '" + messageType.ToString() + "'");
                    throw new NotSupportedException("Error: Server can't send message of type '" + messageType.ToString() + "'");
            }
        }

        private void Send(NetOutgoingMessage message, NetMessage.NET_DELIVERY delivery, NetConnection exceptConnection, NetConnection singleTarget)
        {
            // A single target takes precedence and exceptConnection is then ignored; otherwise the
            // message goes to all connections except exceptConnection.
            if (singleTarget != null)
            {
                singleTarget.SendMessage(message, delivery.Method, delivery.Channel);
            }
            else
            {
                m_server.SendToAll(message, exceptConnection, delivery.Method, delivery.Channel);
            }
        }

        #endregion

        #region Sync game slots and users

        /// <summary>
        /// Sends one slot's state; the data is built from the whole slot array plus this slot's
        /// index, so GameSlotIndex must be a valid index into GameInfo.GameSlots. A null slot or a
        /// stopped server sends nothing.
        /// </summary>
        internal void SyncGameSlotInfo(GameSlot gameSlot, NetConnection singleTarget = null)
        {
            if (gameSlot == null || m_server == null)
            {
                return;
            }
            NetMessage.GameInfo.GameSlotUpdate.DataWrite message = new NetMessage.GameInfo.GameSlotUpdate.DataWrite(this.GameInfo.GameSlots, gameSlot.GameSlotIndex);
            NetOutgoingMessage om = NetMessage.GameInfo.GameSlotUpdate.Write(ref message, m_server.CreateMessage());
            Send(om, NetMessage.GameInfo.GameSlotUpdate.Delivery, null, singleTarget);
        }

        /// <summary>
        /// Sends each slot in its own message, to one connection or to everyone when singleTarget
        /// is null.
        /// </summary>
        internal void SyncGameSlotsInfo(NetConnection singleTarget = null)
        {
            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server.SyncGameSlotsInfo()");
            for (int i = 0; i < this.GameInfo.GameSlots.Length; i++)
            {
                SyncGameSlotInfo(this.GameInfo.GameSlots[i], singleTarget);
            }
        }

        /// <summary>
        /// Sends all current users in multi mode, working on an array copy of GameUsers.
        /// </summary>
        internal void SyncGameUsersInfo(NetConnection singleTarget = null)
        {
            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server.SyncGameUsersInfo()");
            SyncGameUsersInfo(singleTarget, this.GameInfo.GameUsers.ToArray(), true);
        }

        /// <summary>
        /// Sends the users in packages of at most four full users each
        /// </summary>
        internal void SyncGameUsersInfo(NetConnection singleTarget, GameUser[] gameUsers, bool multiMode)
        {
            if (m_server == null || gameUsers.Length == 0)
            {
                return;
            }
            // Example: 10 users give three messages covering indexes 0-3, 4-7 and 8-9; endIndex is
            // exclusive and clamped to the array length.
            for (int startIndex = 0; startIndex < gameUsers.Length; startIndex += 4)
            {
                int endIndex = Math.Min(startIndex + 4, gameUsers.Length);
                NetMessage.GameInfo.GameUserUpdate.Data message = new NetMessage.GameInfo.GameUserUpdate.Data(gameUsers, multiMode, startIndex, endIndex);
                NetOutgoingMessage om = NetMessage.GameInfo.GameUserUpdate.Write(ref message, m_server.CreateMessage());
                Send(om, NetMessage.GameInfo.GameUserUpdate.Delivery, null, singleTarget);
            }
        }

        /// <summary>
        /// Drops the game connections whose network connection is gone and resends slots and users to everyone
        /// </summary>
        internal void ResyncConnections()
        {
            // Without a server every tag counts as gone, so all game connections are disposed.
            List<NetConnection> connections = m_server != null ? m_server.Connections : new List<NetConnection>();
            // Walks from the end, so if disposing removes the tag from the list, the entries not
            // yet visited keep their indexes.
            for (int i = m_activeGameConnectionTags.Count - 1; i >= 0; i--)
            {
                GameConnectionTag gct = m_activeGameConnectionTags[i];
                // A tag is dropped when it has no connection, when its connection is no longer
                // among the server's connections, or when that connection reports Disconnected.
                if (gct.NetConnection == null || !connections.Contains(gct.NetConnection) || gct.NetConnection.Status == NetConnectionStatus.Disconnected)
                {
                    DisposeGameConnection(gct);
                }
            }
            // Broadcasts to every remaining connection after pruning, slots first, then users.
            SyncGameSlotsInfo(null);
            SyncGameUsersInfo(null);
        }

        #endregion

        #region Update thread callbacks

        /// <summary>
        /// This server as its base, for the calls written against the base
        /// </summary>
        private Server ClientServerBase { get { return this; } }

        /// <summary>
        /// Calls updateRun iterations times while holding ServerUpdateLockObject, passing
        /// chunkSizeTime and time each call; the flags mark the last and the first call. Example:
        /// iterations 3 gives flags (false, true), (false, false), (true, false). Returns the wall
        /// time of the whole batch in whole milliseconds as a float; with iterations below 1 no
        /// update runs.
        /// </summary>
        private float cz(int iterations, float chunkSizeTime, float time)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            lock (ServerUpdateLockObject)
            {
                for (int i = 1; i <= iterations; i++)
                {
                    updateRun(chunkSizeTime, time, i == iterations, i == 1);
                }
            }
            stopwatch.Stop();
            return (float)stopwatch.ElapsedMilliseconds;
        }

        /// <summary>
        /// Ignores its argument and shuts the server down.
        /// </summary>
        private void da(object obj)
        {
            this.Shutdown();
        }

        #endregion
    }
}
