/*
 * Runs the server's per-frame work and the outgoing state sync that keeps clients in step with the
 * authoritative game world. Update runs the main-thread side: it advances game info, runs queued
 * cross-thread events and drives online services. updateThreadRun is the dedicated simulation
 * loop. It steps GameWorld, broadcasts a time stamp once per second and paces itself with short
 * sleeps. The Send*StatusUpdates methods take an UpdateType: OnlyRequired sends just flagged or
 * new changes, while Full also spreads periodic refreshes of fire, projectiles and bodies over
 * several calls. Several m_write* buffers are reused across calls, so these senders must not run
 * at the same time.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Box2D.XNA;
using Lidgren.Network;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Forms;
using SFD.States;
using SFD.Tiles;
using SFD.Projectiles;
using SFD.Objects;
using SFD.Effects;
using SFD.Weapons;

namespace SFD
{
    public partial class Server : ClientServerBase
    {
        /// <summary>
        /// Main-thread tick: advances game info, flushes pending colour changes, drains the event
        /// queue, then handles online services when the server is public and open to joins.
        /// </summary>
        public void Update(double elapsedGameTime)
        {
            // GameInfo.Update runs under ServerUpdateLockObject so it cannot interleave with other
            // code that takes the same lock.
            lock (ServerUpdateLockObject)
                GameInfo.Update((float)elapsedGameTime);
            GameWorld.UpdatePendingColorUpdates(GameWorld);

            // Each queued event runs once and is removed from the queue, so events queued while
            // draining also run in this same pass.
            while (ClientServerBase.updateEventsQueue.Count > 0)
            {
                try
                {
                    UpdateEventData updateEvent = ClientServerBase.updateEventsQueue.Dequeue();
                    // The event is called with the object it was queued with; the object may be
                    // null, as with the shutdown event queued by updateThreadRun.
                    updateEvent.UpdateEvent(updateEvent.Object);
                    // Subtracting the delegate from itself leaves the field null, so the dequeued
                    // entry keeps no reference to its handler.
                    updateEvent.UpdateEvent -= updateEvent.UpdateEvent;
                }
                catch (Exception ex)
                {
                    Program.ShowError(ex, "Error: Bad server event invoke\r\n" + ex.ToString());
                    // Returning here also skips the online-service step, and any events still
                    // queued wait for the next Update call.
                    return;
                }
            }

            // In the DSHome state the tick ends after event processing, so online services are not
            // updated.
            if (m_game.CurrentState == SFD.States.State.DSHome)
            {
                return;
            }

            if (GameInfo.PublicGame && Running && AllowJoin)
            {
                UpdateOnlineServices(elapsedGameTime);
            }
        }

        /// <summary>
        /// Sends fire state in up to four parts. OnlyRequired and Full send the removal lists and
        /// any never-sent fire nodes. Full also sends object fire values on every fourth call and a
        /// round-robin slice of all active nodes on every second call. m_writeFireNodeSentIndex
        /// rises on each call and acts as the stamp for this pass.
        /// </summary>
        private void SendFireStatusUpdates(UpdateType updateType)
        {
            try
            {
                // The new index stamps every node sent during this call, so
                // SendFireNodeStatusUpdate skips a node already sent earlier in the same call.
                m_writeFireNodeSentIndex++;

                if (updateType == UpdateType.OnlyRequired || updateType == UpdateType.Full)
                {
                    // Removals are sent only when at least one node or object list is non-empty.
                    // Both lists are cleared after sending, so each removal goes out once.
                    if (GameWorld.FireGrid.SyncRemovedFireNodes.Count > 0 || GameWorld.FireGrid.SyncRemovedFireObjects.Count > 0)
                    {
                        // The removal message data is built once and kept, then cleared and
                        // refilled on later calls.
                        if (m_writeFireRemoveData == null)
                        {
                            m_writeFireRemoveData = new NetMessage.FireRemoveUpdate.Data();
                        }
                        m_writeFireRemoveData.RemovedFireNodes.Clear();
                        m_writeFireRemoveData.RemovedFireObjects.Clear();

                        m_writeFireRemoveData.RemovedFireNodes.AddRange(GameWorld.FireGrid.SyncRemovedFireNodes);
                        m_writeFireRemoveData.RemovedFireObjects.AddRange(GameWorld.FireGrid.SyncRemovedFireObjects);

                        NetOutgoingMessage msg = NetMessage.FireRemoveUpdate.Write(ref m_writeFireRemoveData, m_server.CreateMessage());
                        m_server.SendToAll(msg, null, NetMessage.FireRemoveUpdate.DeliveryUpdate.Method, NetMessage.FireRemoveUpdate.DeliveryUpdate.Channel);

                        GameWorld.FireGrid.SyncRemovedFireNodes.Clear();
                        GameWorld.FireGrid.SyncRemovedFireObjects.Clear();
                    }

                    // onlyNew = true sends only nodes whose LastUpdateServerIndex is still 0,
                    // which are nodes that have never been synced.
                    SendFireNodeStatusUpdate(m_writeFireNodeSentIndex, true);
                }

                if (updateType == UpdateType.Full)
                {
                    // The counter cycles 1, 2, 3, 0, so the object fire values go out on one Full
                    // call in four, and only when tracked objects exist.
                    m_writeFireObjectDataDelay = ((m_writeFireObjectDataDelay + 1) % 4);
                    if (GameWorld.FireGrid.TrackingObjects.Count > 0 && m_writeFireObjectDataDelay == 0)
                    {
                        if (m_writeFireObjectData == null)
                        {
                            m_writeFireObjectData = new NetMessage.FireObjectUpdate.Data();
                        }
                        m_writeFireObjectData.FireObjectValues.Clear();

                        foreach (ObjectData objData in GameWorld.FireGrid.TrackingObjects)
                        {
                            // Objects with ObjectID 0 or below are left out, so the message may
                            // end up empty, and it is then not sent.
                            if (objData.ObjectID > 0)
                            {
                                m_writeFireObjectData.FireObjectValues.Add(new NetMessage.FireObjectUpdate.FireValues(objData.ObjectID, objData.Fire.IgnitionValue, objData.Fire.SmokeTime, objData.Fire.BurnTime));
                            }
                        }

                        if (m_writeFireObjectData.FireObjectValues.Count > 0)
                        {
                            NetOutgoingMessage netWriteObjectValues = NetMessage.FireObjectUpdate.Write(ref m_writeFireObjectData, m_server.CreateMessage());
                            m_server.SendToAll(netWriteObjectValues, null, NetMessage.FireObjectUpdate.DeliveryUpdate.Method, NetMessage.FireObjectUpdate.DeliveryUpdate.Channel);
                        }
                    }

                    // This counter cycles 1, 0, so the round-robin refresh of all active fire
                    // nodes runs on every second Full call.
                    m_writeFireNodeDataDelay = ((m_writeFireNodeDataDelay + 1) % 2);
                    if (m_writeFireNodeDataDelay == 0)
                    {
                        SendFireNodeStatusUpdate(m_writeFireNodeSentIndex, false);
                    }
                }
            }
            catch (Exception ex)
            {
                m_game.ShowError("Error: Server failed to send fire status updates\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Packs fire nodes into FireUpdate messages of at most 40 entries each. With onlyNew it
        /// walks every active square and sends every never-synced node, which can take many
        /// packets. Without it, the walk starts at the saved square offset and stops after the
        /// square that fills the first packet. Over later calls the refresh therefore rotates
        /// through all squares.
        /// </summary>
        private void SendFireNodeStatusUpdate(int fireNodeServerUpdateIndex, bool onlyNew)
        {
            List<Fire.FireSquare> activeList = GameWorld.FireGrid.ActiveFireSquares;

            Fire.FireSquare fs = null;
            Fire.FireNode fn = null;

            int count = 0;

            // This limits the rotating refresh to one full packet per call; the onlyNew pass
            // ignores it.
            int maxPackets = 1;

            int syncStartIndex = 0;
            // If the list has shrunk below the saved offset, the rotation starts again at square
            // 0.
            if (onlyNew == false)
            {
                if (m_writeFireNodeDataIndexUpdateOffset >= activeList.Count)
                {
                    m_writeFireNodeDataIndexUpdateOffset = 0;
                }
                syncStartIndex = m_writeFireNodeDataIndexUpdateOffset;
            }

            // Trace with 5 active squares and an offset of 3: squares 3 and 4 are visited and the
            // offset moves to 5. On the next call 5 >= 5 resets it to 0.
            for (int j = syncStartIndex; j < activeList.Count; j++)
            {
                if (onlyNew == false)
                {
                    if (m_writeFireNodeDataIndexUpdateOffset >= activeList.Count)
                    {
                        m_writeFireNodeDataIndexUpdateOffset = 0;
                    }
                    else
                    {
                        m_writeFireNodeDataIndexUpdateOffset++;
                    }
                }
                fs = activeList[j];

                for (int i = 0; i < fs.FireNodes.Count; i++)
                {
                    fn = fs.FireNodes[i];
                    // A node is picked when either this is a full refresh, or this is the new-only
                    // pass and the node has never been stamped.
                    if (onlyNew == false || fn.LastUpdateServerIndex == 0)
                    {
                        // Skipping nodes stamped with the current index stops the full refresh
                        // from resending nodes that the new-only pass already sent in this call.
                        if (fn.LastUpdateServerIndex != fireNodeServerUpdateIndex)
                        {
                            // Slots in m_writeFireUpdateData are allocated lazily and reused.
                            // Because count resets at 40, the array needs at least 40 slots.
                            if (m_writeFireUpdateData[count] == null)
                            {
                                m_writeFireUpdateData[count] = new NetMessage.FireUpdate.Data(fn, fn.MessageCountSend);
                            }
                            else
                            {
                                m_writeFireUpdateData[count].SetData(fn, fn.MessageCountSend);
                            }

                            fn.LastUpdateServerIndex = fireNodeServerUpdateIndex;
                            count++;

                            int maxFirePerPacket = 40;
                            // A full packet is flushed at once and the slot counter restarts at 0.
                            // Later nodes then overwrite slots from the start, which is safe
                            // because that data is already written.
                            if (count == maxFirePerPacket)
                            {
                                NetOutgoingMessage netWrite = NetMessage.FireUpdate.Write(ref m_writeFireUpdateData, count, m_server.CreateMessage());
                                m_server.SendToAll(netWrite, null, NetMessage.FireUpdate.DeliveryUpdate.Method, NetMessage.FireUpdate.DeliveryUpdate.Channel);
                                count = 0;
                                maxPackets--;
                            }
                        }
                    }
                }

                // The check runs only after a whole square is done, so a square can push more than
                // 40 nodes into the next partial packet before the break.
                if (maxPackets <= 0 && onlyNew == false)
                {
                    break;
                }
            }

            // Any partial packet left over, whether from the break or the end of the list, is sent
            // here.
            if (count > 0)
            {
                NetOutgoingMessage netWrite = NetMessage.FireUpdate.Write(ref m_writeFireUpdateData, count, m_server.CreateMessage());
                m_server.SendToAll(netWrite, null, NetMessage.FireUpdate.DeliveryUpdate.Method, NetMessage.FireUpdate.DeliveryUpdate.Channel);
            }
        }

        /// <summary>
        /// Sends projectile state in packets of 20. A Full call sends every other block of 20,
        /// alternating between the even and odd blocks. An OnlyRequired call sends just projectiles
        /// flagged ImportantUpdate and clears their flag. Either way, removed projectiles are then
        /// sent as removal entries on their own delivery method and channel.
        /// </summary>
        private void SendProjectileStatusUpdates(UpdateType updateType)
        {
            try
            {
                if (updateType == UpdateType.Full)
                {
                    // Trace with 45 projectiles: when the toggle is 0 the blocks start at 0 and 40
                    // (40 % 20... 45 % 20 = 5 entries in the last one); when it is 1 only the
                    // block at 20 goes out. So each projectile is refreshed every second Full
                    // call.
                    m_netProjStart = ((m_netProjStart + 1) % 2);
                    for (int i = m_netProjStart * 20; i < GameWorld.Projectiles.Count; i += 20 * 2)
                    {
                        int count = 20;
                        if (i + count > GameWorld.Projectiles.Count)
                        {
                            // Because i is always a multiple of 20, Count % 20 equals the number
                            // of entries left in this final short block.
                            count = GameWorld.Projectiles.Count % count;
                        }

                        for (int k = 0; k < count; k++)
                        {
                            Projectile p = GameWorld.Projectiles[i + k];
                            if (m_writeProjUpdateData[k] == null)
                            {
                                m_writeProjUpdateData[k] = new NetMessage.ProjectileUpdate.Data(p, p.MessageCountSend);
                            }
                            else
                            {
                                m_writeProjUpdateData[k].SetData(p, p.MessageCountSend);
                            }
                        }
                        NetOutgoingMessage netWrite = NetMessage.ProjectileUpdate.Write(ref m_writeProjUpdateData, count, m_server.CreateMessage());
                        m_server.SendToAll(netWrite, null, NetMessage.ProjectileUpdate.DeliveryUpdate.Method, NetMessage.ProjectileUpdate.DeliveryUpdate.Channel);
                    }
                }
                else if (updateType == UpdateType.OnlyRequired)
                {
                    int count = 0;
                    for (int i = 0; i < GameWorld.Projectiles.Count; i++)
                    {
                        Projectile p = GameWorld.Projectiles[i];
                        // Clearing the flag as soon as the projectile is packed means each
                        // important change is sent once, unless it is flagged again.
                        if (p.ImportantUpdate == true)
                        {
                            p.ImportantUpdate = false;

                            if (m_writeProjUpdateData[count] == null)
                            {
                                m_writeProjUpdateData[count] = new NetMessage.ProjectileUpdate.Data(p, p.MessageCountSend);
                            }
                            else
                            {
                                m_writeProjUpdateData[count].SetData(p, p.MessageCountSend);
                            }
                            count++;
                            if (count >= 20)
                            {
                                NetOutgoingMessage netWrite = NetMessage.ProjectileUpdate.Write(ref m_writeProjUpdateData, count, m_server.CreateMessage());
                                m_server.SendToAll(netWrite, null, NetMessage.ProjectileUpdate.DeliveryUpdate.Method, NetMessage.ProjectileUpdate.DeliveryUpdate.Channel);
                                count = 0;
                            }
                        }
                    }

                    if (count > 0)
                    {
                        NetOutgoingMessage netWrite = NetMessage.ProjectileUpdate.Write(ref m_writeProjUpdateData, count, m_server.CreateMessage());
                        m_server.SendToAll(netWrite, null, NetMessage.ProjectileUpdate.DeliveryUpdate.Method, NetMessage.ProjectileUpdate.DeliveryUpdate.Channel);
                        count = 0;
                    }
                }

                // Removed projectiles are sent in blocks of 20 on every call, with no type check.
                // The true argument marks each entry as a removal. Nothing here clears
                // RemovedProjectiles.
                for (int i = 0; i < GameWorld.RemovedProjectiles.Count; i += 20)
                {
                    int count = 20;
                    if (i + count > GameWorld.RemovedProjectiles.Count)
                    {
                        count = GameWorld.RemovedProjectiles.Count % count;
                    }

                    for (int k = 0; k < count; k++)
                    {
                        Projectile p = GameWorld.RemovedProjectiles[i + k];
                        if (m_writeProjUpdateData[k] == null)
                        {
                            m_writeProjUpdateData[k] = new NetMessage.ProjectileUpdate.Data(p, p.MessageCountSend, true);
                        }
                        else
                        {
                            m_writeProjUpdateData[k].SetData(p, p.MessageCountSend, true);
                        }
                    }

                    NetOutgoingMessage netWrite = NetMessage.ProjectileUpdate.Write(ref m_writeProjUpdateData, count, m_server.CreateMessage());
                    m_server.SendToAll(netWrite, null, NetMessage.ProjectileUpdate.DeliveryRemoval.Method, NetMessage.ProjectileUpdate.DeliveryRemoval.Channel);
                }
            }
            catch (Exception ex)
            {
                m_game.ShowError("Error: Server failed to send projectile status updates\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Sends player world state in packets of 8 players: every player on a Full update,
        /// otherwise only players flagged ImportantUpdate. Each entry carries the player's own send
        /// count and the server's current movement count for that user.
        /// </summary>
        private void SendPlayerStatusUpdates(UpdateType updateType)
        {
            try
            {
                int count = 0;
                for (int i = 0; i < GameWorld.Players.Count; i++)
                {
                    Player p = GameWorld.Players[i];
                    if (updateType == UpdateType.Full || p.ImportantUpdate == true)
                    {
                        // The per-user movement counter entry is created first, so the
                        // GetMessageCount call below has an entry to read.
                        ClientMovementMasterCounts.EnsureExist(p.UserIdentifier);
                        if (m_writePlayerWorldUpdateData[count] == null)
                        {
                            m_writePlayerWorldUpdateData[count] = new NetMessage.PlayerServerWorldUpdate.Data();
                        }
                        m_writePlayerWorldUpdateData[count].SetDataFromServer(p, p.ObjectData.MessageCountSend, ClientMovementMasterCounts.GetMessageCount(p.UserIdentifier));
                        count++;

                        if (count >= 8)
                        {
                            NetOutgoingMessage netWrite = NetMessage.PlayerServerWorldUpdate.Write(ref m_writePlayerWorldUpdateData, count, m_server.CreateMessage());
                            // With Lidgren's WriteRangedInteger(min, max, value), this writes the
                            // value 0 in a range from 0 to a random upper bound. The trailing
                            // field's bit width therefore changes from packet to packet.
                            netWrite.WriteRangedInteger(0, Constants.RANDOM.Next(1, Int32.MaxValue - 1), 0);
                            m_server.SendToAll(netWrite, null, NetMessage.PlayerServerWorldUpdate.Delivery.Method, NetMessage.PlayerServerWorldUpdate.Delivery.Channel);
                            count = 0;
                        }
                        // The flag is cleared even on Full updates, because a full send covers the
                        // pending important change too.
                        p.ImportantUpdate = false;
                    }
                }

                if (count > 0)
                {
                    NetOutgoingMessage netWrite = NetMessage.PlayerServerWorldUpdate.Write(ref m_writePlayerWorldUpdateData, count, m_server.CreateMessage());
                    netWrite.WriteRangedInteger(0, Constants.RANDOM.Next(1, Int32.MaxValue - 1), 0);
                    m_server.SendToAll(netWrite, null, NetMessage.PlayerServerWorldUpdate.Delivery.Method, NetMessage.PlayerServerWorldUpdate.Delivery.Channel);
                }
            }
            catch (Exception ex)
            {
                m_game.ShowError("Error: Server failed to send player status updates\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Adds slowmotion state to the world's shared multi-packet rather than sending a separate
        /// message. It does this on a Full update when slowmotions are active and the delay has run
        /// out, on OnlyRequired when the handler is flagged, or whenever the multi-packet already
        /// has content and still has room.
        /// </summary>
        private void SendSlowmotionStatusUpdates(UpdateType updateType)
        {
            if ((updateType == UpdateType.Full && m_slowmotionSendDelay <= 0 && GameWorld.SlowmotionHandler.GetSlowmotions().Count > 0) ||
                (updateType == UpdateType.OnlyRequired && GameWorld.SlowmotionHandler.ImportantUpdate == true) ||
                (!GameWorld.IsMultiPacketEmpty() && !GameWorld.IsMultiPacketFull()))
            {
                NetOutgoingMessage netWrite = GameWorld.GetMultiPacket();
                NetMessage.SlowmotionUpdate.Data data = new NetMessage.SlowmotionUpdate.Data(GameWorld.SlowmotionHandler, GameWorld.SlowmotionHandler.MessageCountSend);
                NetMessage.SlowmotionUpdate.Write(ref data, netWrite);
                GameWorld.SlowmotionHandler.ImportantUpdate = false;
                // The delay is set to 15 and then drops by one on every call, so periodic Full
                // resends come at most once per 15 calls. The counter keeps falling below 0 while
                // nothing is sent.
                m_slowmotionSendDelay = 15;
            }
            m_slowmotionSendDelay--;
        }

        /// <summary>
        /// Body of the server update thread. It loops until the game closes, an error is shown, the
        /// thread reference is cleared, or GameSFD.LastUpdateNetTime has not moved for 30 seconds
        /// of NetTime. An explicit terminate request returns quietly. Any other loop exit shuts
        /// down control and, if the server still exists, queues a shutdown event for Update to run
        /// on the main thread.
        /// </summary>
        private void updateThreadRun()
        {
            try
            {
                m_updateValues.Reset();
                while (GameSFD.Closing == false && GameSFD.IsErrorShown == false && m_updateThread != null && NetTime.Now - GameSFD.LastUpdateNetTime < 30d)
                {
                    if (m_updateThreadTerminate)
                    {
                        ConsoleOutput.ShowMessage(ConsoleOutputType.GameStatus, "Server: Closing updateThreadRun thread");
                        return;
                    }

                    m_slowUpdateStopwatch.Stop();
                    // The time is kept as whole milliseconds in a float. The elapsed time is
                    // measured against UpdateThreadTimeLastValue, which this loop does not set
                    // itself.
                    m_updateValues.UpdateThreadTime = (float)Math.Round(NetTime.Now * 1000d);
                    float elapsedTimeMS = m_updateValues.UpdateThreadTime - m_updateValues.UpdateThreadTimeLastValue;
                    updateTimeSync(m_updateValues.UpdateThreadTime);
                    // The world only steps while in Game or DSHome, with no loading screen and no
                    // map load in progress. Otherwise the update values are reset, so no timing
                    // builds up during loading.
                    if ((m_game.CurrentState == SFD.States.State.Game || m_game.CurrentState == State.DSHome) && !m_game.LoadingState.Active && !Loading)
                    {
                        GameWorld.UpdateGameWorld(elapsedTimeMS, m_updateValues, new GameWorld.UpdateGameWorldRun(cz));
                    }
                    else
                    {
                        m_updateValues.Reset();
                    }
                    m_upsUpdate.Update();
                    updateThreadRunSleepTime();
                }
                ControlShutdown();

                if (m_server != null)
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Update-thread unresponsive. Auto-shutdown");
                    // Shutdown work is handed to the main thread through the event queue, which
                    // Update drains on its next call.
                    ClientServerBase.updateEventsQueue.Enqueue(new UpdateEventData(new UpdateEvent(da), null));
                }
            }
            catch (Exception ex)
            {
                // A ThreadAbortException counts as a normal stop and is only logged, while any
                // other exception is reported as a failure.
                if (ex is System.Threading.ThreadAbortException)
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Closing updateThread");
                    return;
                }
                Program.ShowError(ex, "Error: Server update thread failure");
            }
        }

        /// <summary>
        /// Broadcasts the server timestamp when at least 1000 ms have passed since the last sync.
        /// The send queue is flushed right away so the timestamp leaves with as little local delay
        /// as possible.
        /// </summary>
        private void updateTimeSync(float msSinceGameStart)
        {
            if (m_lastUpdateTimeSyncTime + 1000f <= msSinceGameStart)
            {
                NetMessage.ServerTimeSync.Data dataTimeSync = new NetMessage.ServerTimeSync.Data();
                dataTimeSync.ServerTimestamp = msSinceGameStart;
                NetOutgoingMessage netWrite = NetMessage.ServerTimeSync.Write(ref dataTimeSync, m_server.CreateMessage());
                m_server.SendToAll(netWrite, null, NetMessage.ServerTimeSync.Delivery.Method, NetMessage.ServerTimeSync.Delivery.Channel);
                m_server.FlushSendQueue();
                m_lastUpdateTimeSyncTime = msSinceGameStart;
            }
        }

        /// <summary>
        /// Sleeps for roughly what remains of a 10 ms frame after the last iteration's cost. Trace:
        /// an iteration time of 2.5 ms gives 400 states per second, an operation time of floor(2.5)
        /// = 2 ms, a sleep of 10 - 2 = 8, and then 7 because values above 6 lose 1 ms.
        /// </summary>
        private void updateThreadRunSleepTime()
        {
            float statesPerSecond = 1000f / m_updateValues.CurrentUpdateIterationTime;
            // When one state or fewer runs per second, the iteration cost is taken as 1000 ms,
            // which makes the sleep the 1 ms minimum.
            int operationTimeMS = (statesPerSecond > 1) ? (int)Math.Floor(1000f / statesPerSecond) : 1000;
            int sleepTime = Math.Max(10 - operationTimeMS, 1);

            if (sleepTime > 6)
            {
                sleepTime--;
            }

            Thread.Sleep(sleepTime);

            // When both the measured UPS and the last iteration's rate are above 120, one more
            // millisecond of sleep is added to slow the loop.
            if (m_upsUpdate.UPS > 120 && statesPerSecond > 120)
            {
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Broadcasts objects spawned since the last call as one NewObjectData message, then marks
        /// them handled so they are not sent again.
        /// </summary>
        private void SendSpawnInformation(UpdateType updateType)
        {
            try
            {
                if (GameWorld.NewObjectsCollection.NewObjects.Count > 0)
                {
                    SendMessage(MessageType.NewObjectData, GameWorld.NewObjectsCollection.NewObjects);
                    GameWorld.NewObjectsCollection.NewObjectsHandled();
                }
            }
            catch (Exception ex)
            {
                m_game.ShowError("Error: Server failed to send spawn information\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Starts a map vote at most once per world number. It waits until the round has run 10
        /// seconds or ended. The vote only goes ahead when map rotation is active, this is the last
        /// fight of the interval and a map order exists.
        /// </summary>
        private void CheckMapVote()
        {
            if (m_checkMapVoteLastGameWorldNr != GameWorld.WorldNr)
            {
                if (GameWorld.ElapsedTotalTime > 10000f || GameWorld.GameOverData.IsOver)
                {
                    // The world number is recorded before the rotation checks, so a world that
                    // fails them does not trigger a check again.
                    m_checkMapVoteLastGameWorldNr = GameWorld.WorldNr;
                    if (GameInfo.MapRotation.Active && GameInfo.MapRotation.IntervalFightsLeft == 1 && GameInfo.MapRotation.MapOrder != null)
                    {
                        // Takes up to four maps from the current order position and moves the
                        // position forward by four. Past the end it wraps to 0 and shuffles the
                        // order again, so the next vote draws from a new sequence.
                        List<MapInfo> maps = GameInfo.MapRotation.GetMaps(GameInfo.MapRotation.CurrentMapOrderIndex, 4);

                        GameInfo.MapRotation.CurrentMapOrderIndex += 4;
                        if (GameInfo.MapRotation.CurrentMapOrderIndex >= GameInfo.MapRotation.MapOrder.Count)
                        {
                            GameInfo.MapRotation.CurrentMapOrderIndex = 0;
                            GameInfo.MapRotation.RandomizeMapOrder();
                        }

                        GameVote vote = new GameVoteMap(GameVote.GetNextVoteID(), maps);
                        // Only connections whose first game user is allowed to vote count as
                        // eligible voters; other connections are left out.
                        vote.ValidRemoteUniqueIdentifiers.UnionWith(GetConnectedUniqueIdentifiers(x => x.GameConnectionTag() != null && x.GameConnectionTag().FirstGameUser != null && x.GameConnectionTag().FirstGameUser.CanVote));
                        GameInfo.VoteInfo.AddVote(vote);
                        SendMessage(MessageType.GameVote, new Pair<GameVote, bool>(vote, false));
                    }
                }
            }
        }

        /// <summary>
        /// Runs one world step and, on the last step of a frame, does the end-of-step checks:
        /// game-over timing scaled by the slowmotion modifier, the map vote check, and a map
        /// restart once game-over time or votes are done.
        /// </summary>
        private void UpdateWorld(float ms, float totalMs, bool isLast, bool isFirst)
        {
            try
            {
                GameWorld.Update(ms, totalMs, isLast, isFirst);
            }
            catch (Exception ex)
            {
                m_game.ShowError("Error: Server failed to update world\r\n" + ex.ToString());
                // A failed world step skips the game-over, vote and restart checks for this call.
                return;
            }

            if (isLast == false)
            {
                return;
            }

            GameWorld.UpdateGameOver(totalMs * GameWorld.SlowmotionHandler.SlowmotionModifier);

            CheckMapVote();

            if (GameWorld.GameOverData.GameOverTimeOrVotesDone)
            {
                InitiateMapRestart(2);
            }
        }

        /// <summary>
        /// Sends position updates for bodies in blocks of 40 list entries. Bodies already in
        /// _sendObjectStatusHandledBodies are skipped, and so are player-owned objects, so a sent
        /// block can hold fewer than 40 entries. Joint-connected dynamic bodies are nested inside
        /// their parent's entry and marked handled so they are not sent again as separate entries.
        /// </summary>
        private void SendObjectStatusUpdatesForBodies(List<BodyData> listBodies)
        {
            for (int i = 0; i < listBodies.Count; i += 40)
            {
                int count = 40;
                if (i + count > listBodies.Count)
                {
                    count = listBodies.Count % count;
                }

                int sendCount = 0;
                for (int k = 0; k < count; k++)
                {
                    int objIndex = i + k;

                    BodyData data = listBodies[objIndex];
                    if ((object)data == null)
                    {
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "SendObjectStatusUpdates. (11) BodyData IS NULL");
                    }

                    Body body = data.Owner;
                    if (body == null)
                    {
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "SendObjectStatusUpdates. (1) BodyData.Owner IS NULL");
                    }

                    bool forceSendToClients = false;
                    // A body enters the handled set only when it is sent, so duplicates in the
                    // list and bodies already nested under another parent are skipped.
                    if (_sendObjectStatusHandledBodies.Contains(body) == false)
                    {
                        if (data.Object == null)
                        {
                            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "SendObjectStatusUpdates. (2) BodyData.Object IS NULL");
                        }

                        if (!data.Object.IsPlayer)
                        {
                            forceSendToClients = true;
                        }
                    }

                    if (forceSendToClients)
                    {
                        _sendObjectStatusHandledBodies.Add(body);

                        if (data.Object.IsDisposed)
                        {
                            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "SendObjectStatusUpdates. (3) BodyData.Object IS DISPOSED");
                        }

                        float healthValue = data.Object.Health.CurrentValue;

                        if (m_writeObjPosUpdateData[sendCount] == null)
                        {
                            m_writeObjPosUpdateData[sendCount] = new NetMessage.ObjectPositionUpdate.Data();
                        }
                        m_writeObjPosUpdateData[sendCount].SetData(
                            data.BodyID, data.MessageCountSend, data.MoveSequence, 
                            body.GetPosition(), body.GetLinearVelocity(), body.GetAngle(), body.GetAngularVelocity(), body.IsAwake(), body.GetType() == BodyType.Dynamic, 
                            healthValue, data.Object.IgnoreKickVelocityForPlayerID, data.Object.FaceDirection);

                        // The nested count is reset first because the data slot is reused, and a
                        // stale count would resend the previous parent's children.
                        m_writeObjPosUpdateData[sendCount].ConnectedObjectsPosDataCount = 0;
                        // The handled set is passed in, so bodies already sent are not returned as
                        // connected bodies again.
                        List<Body> connectedToParent = body.GetConnectedJointBodies(BodyType.Dynamic, 3, 14, _sendObjectStatusHandledBodies, null, true);
                        if (connectedToParent != null && connectedToParent.Count > 0)
                        {
                            m_writeObjPosUpdateData[sendCount].ConnectedObjectsPosDataCount = connectedToParent.Count;
                            // The nested array is created once per slot and then reused, with
                            // ConnectedObjectsPosDataCount marking how many entries are valid.
                            if (m_writeObjPosUpdateData[sendCount].ConnectedObjectsPosData == null)
                            {
                                m_writeObjPosUpdateData[sendCount].CreateConnectedObjectsArray();
                            }
                            for (int j = 0; j < connectedToParent.Count; j++)
                            {
                                Body animalBody = connectedToParent[j];
                                BodyData animalBodyData = BodyData.Read(animalBody);
                                _sendObjectStatusHandledBodies.Add(animalBody);
                                if (animalBodyData.Object == null)
                                {
                                    ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "SendObjectStatusUpdates. (4) BodyData.Object IS NULL");
                                }
                                if (animalBodyData.Object.IsDisposed)
                                {
                                    ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "SendObjectStatusUpdates. (5) BodyData.Object IS DISPOSED");
                                }

                                healthValue = animalBodyData.Object.Health.CurrentValue;

                                if (m_writeObjPosUpdateData[sendCount].ConnectedObjectsPosData[j] == null)
                                {
                                    m_writeObjPosUpdateData[sendCount].ConnectedObjectsPosData[j] = new NetMessage.ObjectPositionUpdate.Data();
                                }
                                m_writeObjPosUpdateData[sendCount].ConnectedObjectsPosData[j].SetData(
                                    animalBodyData.BodyID, animalBodyData.MessageCountSend, animalBodyData.MoveSequence, 
                                    animalBody.GetPosition(), animalBody.GetLinearVelocity(), animalBody.GetAngle(), animalBody.GetAngularVelocity(), animalBody.IsAwake(), animalBody.GetType() == BodyType.Dynamic,
                                    healthValue, animalBodyData.Object.IgnoreKickVelocityForPlayerID, animalBodyData.Object.FaceDirection);
                            }
                        }

                        sendCount++;
                    }
                }

                // The message starts with the Box2DEntities type marker, followed by the position
                // entries.
                if (sendCount > 0)
                {
                    NetOutgoingMessage msg = m_server.CreateMessage();
                    NetMessage.WriteDataType(MessageType.Box2DEntities, msg);

                    NetMessage.ObjectPositionUpdate.Write(ref m_writeObjPosUpdateData, sendCount, msg);
                    m_server.SendToAll(msg, null, NetMessage.ObjectPositionUpdate.Delivery.Method, NetMessage.ObjectPositionUpdate.Delivery.Channel);
                }
            }
        }

        /// <summary>
        /// Sends forced position updates first, on every call. On Full updates it then sends the
        /// regular BodiesToSync list, and after that the synced position updates on their own
        /// delivery method and channel. Forced and synced lists are cleared after sending, while
        /// BodiesToSync is left as it is.
        /// </summary>
        private void SendObjectStatusUpdates(UpdateType updateType)
        {
            if (GameWorld == null)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "SendObjectStatusUpdates. (6) GameWorld IS NULL");
            }

            if (GameWorld.ObjectForcedPositionUpdates.Count > 0)
            {
                // The handled set is cleared before the forced pass but not after it. Bodies sent
                // as forced updates are therefore skipped in the BodiesToSync pass of the same
                // call.
                _sendObjectStatusHandledBodies.Clear();
                SendObjectStatusUpdatesForBodies(GameWorld.ObjectForcedPositionUpdates);
                GameWorld.ObjectForcedPositionUpdates.Clear();
            }
            else
            {
                _sendObjectStatusHandledBodies.Clear();
            }

            if (updateType == UpdateType.OnlyRequired)
            {
                return;
            }
            List<BodyData> listBodies = GameWorld.BodiesToSync;
            SendObjectStatusUpdatesForBodies(listBodies);

            // The set is cleared again here, though the synced pass below does not read it.
            _sendObjectStatusHandledBodies.Clear();
            listBodies = null;

            // Synced updates go to every listed body, players included, in blocks of 40 with no
            // nested bodies. The health of a disposed object is sent as 0.
            if (GameWorld.ObjectSyncedPositionUpdates.Count > 0)
            {
                for (int i = 0; i < GameWorld.ObjectSyncedPositionUpdates.Count; i += 40)
                {
                    int count = 40;
                    if (i + count > GameWorld.ObjectSyncedPositionUpdates.Count)
                    {
                        count = GameWorld.ObjectSyncedPositionUpdates.Count % count;
                    }

                    int sendCount = 0;
                    for (int k = 0; k < count; k++)
                    {
                        int objIndex = i + k;

                        BodyData data = GameWorld.ObjectSyncedPositionUpdates[objIndex];
                        if ((object)data == null)
                        {
                            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "SendObjectStatusUpdates. (8) BodyData IS NULL");
                        }
                        Body body = data.Owner;
                        if (body == null)
                        {
                            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "SendObjectStatusUpdates. (9) BodyData.Owner IS NULL");
                        }

                        if (data.Object == null)
                        {
                            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "SendObjectStatusUpdates. (10) BodyData.Object IS NULL");
                        }
                        if (m_writeObjPosUpdateData[sendCount] == null)
                        {
                            m_writeObjPosUpdateData[sendCount] = new NetMessage.ObjectPositionUpdate.Data();
                        }
                        m_writeObjPosUpdateData[sendCount].SetData(
                            data.BodyID, data.MessageCountSend, data.MoveSequence, 
                            body.GetPosition(), body.GetLinearVelocity(), body.GetAngle(), body.GetAngularVelocity(), body.IsAwake(), body.GetType() == BodyType.Dynamic,
                            data.Object.IsDisposed ? 0f : data.Object.Health.CurrentValue, data.Object.IgnoreKickVelocityForPlayerID, data.Object.FaceDirection);

                        m_writeObjPosUpdateData[sendCount].ConnectedObjectsPosDataCount = 0;

                        sendCount++;
                    }

                    if (sendCount > 0)
                    {
                        NetOutgoingMessage msg = m_server.CreateMessage();
                        NetMessage.WriteDataType(MessageType.Box2DEntities, msg);

                        NetMessage.ObjectPositionUpdate.Write(ref m_writeObjPosUpdateData, sendCount, msg);
                        m_server.SendToAll(msg, null, NetMessage.ObjectPositionUpdate.SyncedDelivery.Method, NetMessage.ObjectPositionUpdate.SyncedDelivery.Channel);
                    }
                }
                GameWorld.ObjectSyncedPositionUpdates.Clear();
            }
        }

        /// <summary>
        /// Sets the map to load next and announces it in chat. Unless told not to, it deletes any
        /// active map votes and adjusts map rotation. If a vote was removed, the rotation's
        /// interval fights left is set to 1; if not, it goes up by one. The map info is then synced
        /// to clients.
        /// </summary>
        public void QueueMapInfo(MapInfo newMap, bool suspendCurrentMapVote = true)
        {
            QueuedMapInfo = newMap;
            if (suspendCurrentMapVote)
            {
                bool foundMapVote = false;
                // The loop runs backwards, so deleting a vote does not shift the entries still to
                // be checked.
                for (int i = GameInfo.VoteInfo.ActiveVotes.Count - 1; i >= 0; i--)
                {
                    if (GameInfo.VoteInfo.ActiveVotes[i].VoteType == GameVote.Type.MapVote)
                    {
                        foundMapVote = true;
                        GameInfo.VoteInfo.DeleteVote(GameInfo.VoteInfo.ActiveVotes[i]);
                    }
                }

                if (GameInfo.MapRotation.Active)
                {
                    if (foundMapVote)
                    {
                        GameInfo.MapRotation.IntervalFightsLeft = 1;
                    }
                    else
                    {
                        GameInfo.MapRotation.IntervalFightsLeft += 1;
                    }
                    SyncGameMapInfo(null);
                }
            }
            SendMessage(MessageType.ChatMessage, new NetMessage.ChatMessage.Data("Next map: '" + newMap.Name + "'", Color.ForestGreen));
        }

        /// <summary>
        /// Returns the remote unique identifiers of connections that pass the optional selector, or
        /// of all connections if no selector is given. Returns an empty array when there is no
        /// server.
        /// </summary>
        private long[] GetConnectedUniqueIdentifiers(Func<NetConnection, bool> selector = null)
        {
            if (this.m_server != null)
            {
                if (selector != null)
                {
                    return (from x in this.m_server.Connections where selector(x) select x.RemoteUniqueIdentifier).ToArray<long>();
                }
                return (from x in this.m_server.Connections select x.RemoteUniqueIdentifier).ToArray<long>();
            }
            return new long[0];
        }

        /// <summary>
        /// Removes the user from each active vote, passing GameInfo along to the vote's own
        /// RemoveUser.
        /// </summary>
        private void RemoveUserFromVotes(long userID)
        {
            for (int i = 0; i < GameInfo.VoteInfo.ActiveVotes.Count; i++)
            {
                GameInfo.VoteInfo.ActiveVotes[i].RemoveUser(GameInfo, userID);
            }
        }
    }
}
