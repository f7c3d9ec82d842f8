/*
 * Runs the per-frame object work of the game world: melee and kick hit checks, the batching of
 * network messages, removal of terminated objects, the deferred list of objects that get per-frame
 * updates, trigger activation at startup, portal teleports, and applying networked position
 * updates. Each list is filled by Add methods during the frame and drained by its Handle or Update
 * method, which snapshots the count first so entries added while draining wait for the next pass.
 * Position updates are collected per body in a dictionary, and only the newest one for each body
 * is applied. Players' received positions are then corrected against nearby tiles by ray casts
 * before the body is snapped or steered toward the server state.
 */
using Box2D.XNA;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Effects;
using SFD.Objects;
using SFD.Weather;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SFD
{	
	public partial class GameWorld
	{   
        /// <summary>
        /// This function update the players melee and kick attacks
        /// </summary>
        public void MeleeKickUpdate()
        {
            {
                #region Update Kicks
                // Kick hits are resolved only once per update for every player queued this frame,
                // and the queue is emptied afterwards whatever happened.
                if (m_kickPlayersList.Count > 0)
                {
                    //Only shuffle when necessary
                    if (m_kickPlayersList.Count > 1)
                    {
                        //We want to update the kicks in random ordered on who gets the KO in two player KO situations
                        //So we make this collection and clear the list
                        List<Player> playerTempList = new List<Player>();
                        // The copy lets the original list be rebuilt in a new order without
                        // reading and writing the same list.
                        playerTempList.AddRange(m_kickPlayersList);
                        m_kickPlayersList.Clear();

                        //Now we randomly add elements back into the list
                        for (int i = playerTempList.Count - 1; i >= 0; i--)
                        {
                            // Each pass takes one random remaining entry, so after Count passes
                            // the temp list is empty and every player was moved exactly once,
                            // giving a uniform shuffle. Example: [A,B,C] with r=1, then 0, then 0
                            // gives [B,A,C].
                            int r = Constants.RANDOM.Next(0, playerTempList.Count);
                            m_kickPlayersList.Add(playerTempList[r]);
                            playerTempList.RemoveAt(r);
                        }
                    }

                    //Now use the randomly sorted or low amount kick list
                    for (int i = m_kickPlayersList.Count - 1; i >= 0; i--)
                    {
                        // Iterates from the end, so the last shuffled player is the first to hit.
                        Player p = m_kickPlayersList[i];
                        // Players that are removed, or disabled while not fully landed, are
                        // skipped; kicks are never resolved on a client, only on the server or a
                        // local game.
                        if (!(p.IsRemoved || (p.Disabled && !p.FullLandingOnGround)) && GameOwner != GameOwnerEnum.Client)
                        {
                            // Runs the kick hit test for this player against the world; the order
                            // set by the shuffle decides who lands the hit first.
                            p.HitObjectsInKick();
                        }
                    }

                    //Empty for next update
                    m_kickPlayersList.Clear();
                }
                #endregion
                #region Update Melees
                // Same shuffle as for kicks, applied to the melee queue.
                if (m_meleePlayersList.Count > 0)
                {
                    //Only shuffle when necessary
                    if (m_meleePlayersList.Count > 1)
                    {
                        //We want to update the melees in random ordered on who gets the KO in two player KO situations
                        //So we make this collection and clear the list
                        List<Player> playerTempList = new List<Player>();
                        // Same copy-then-rebuild step as for kicks.
                        playerTempList.AddRange(m_meleePlayersList);
                        m_meleePlayersList.Clear();

                        //Now we randomly add elements back into the list
                        for (int i = playerTempList.Count - 1; i >= 0; i--)
                        {
                            // Picks a random remaining player each pass, as in the kick shuffle.
                            int r = Constants.RANDOM.Next(0, playerTempList.Count);
                            m_meleePlayersList.Add(playerTempList[r]);
                            playerTempList.RemoveAt(r);
                        }
                    }

                    //Now use the randomly sorted or low amount melee list
                    for (int i = m_meleePlayersList.Count - 1; i >= 0; i--)
                    {
                        // Unlike kicks, melee runs on clients too; the bool passed to
                        // HitObjectsInMelee tells it the call is on a client.
                        Player p = m_meleePlayersList[i];
                        if (!(p.IsRemoved || (p.Disabled && !p.FullLandingOnGround)))
                        {
                            // A false result from HitObjectsInMelee means the attack continues its
                            // movement timing instead of stopping there.
                            if (!p.HitObjectsInMelee(GameOwner == GameOwnerEnum.Client))
                            {
                                //Continue the movement sequence if nothing was K.O
                                if (p.CurrentAction == PlayerAction.MeleeAttack3)
                                {
                                    // The third melee attack gets a movement time of 135, any
                                    // other attack a time of 1.
                                    p.TimeSequence.TimeMeleeMovement = 135f;
                                }
                                else
                                {
                                    // Every other melee action gets a movement time of 1.
                                    p.TimeSequence.TimeMeleeMovement = 1.0f;
                                }
                            }
                        }
                    }
                    // The queue is emptied so each queued attack is resolved only once.
                    m_meleePlayersList.Clear();

                }
                #endregion
            }
        }

        /// <summary>
        /// Starts a new empty batch message from whichever peer this world runs as; for a GameOwner
        /// that is neither server nor client the current message is kept.
        /// </summary>
        public void ClearMultiPacket()
        {
            if (GameOwner == GameOwnerEnum.Server)
            {
                // On the server the message comes from the NetServer, so it can later go out with
                // SendToAll.
                this.m_multiPacket = m_game.Server.NetServer.CreateMessage();
            }
            else if (GameOwner == GameOwnerEnum.Client)
            {
                // On a client the message comes from the NetClient, so it can later be sent to the
                // server.
                this.m_multiPacket = m_game.Client.NetClient.CreateMessage();
            }
        }

        /// <summary>
        /// Empty means no header has been written yet; GetMultiPacket writes the header only in
        /// that state.
        /// </summary>
        public bool IsMultiPacketEmpty()
        {
            return m_multiPacket.LengthBits == 0;
        }

        /// <summary>
        /// 160 bytes is the size over which GetMultiPacket sends the batch before handing it out
        /// again.
        /// </summary>
        public bool IsMultiPacketFull()
        {
            return m_multiPacket.LengthBytes > 160;
        }

        /// <summary>
        /// Returns the shared batch message for a caller to append to. An oversized batch is sent
        /// first, and a fresh one gets the MultiPacket type header, so every batch starts with that
        /// header.
        /// </summary>
        public NetOutgoingMessage GetMultiPacket()
        {
            // Example: at 170 bytes the batch is sent and replaced by an empty message, which then
            // gets its header below.
            if (m_multiPacket.LengthBytes > 160)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "MultiPacket is over 160 bytes, sending!");
                // SendMultiPacket writes the closing marker, sends the batch and swaps in a new
                // empty message.
                this.SendMultiPacket();
            }

            // Only an empty message gets the header, so later calls append after the existing data
            // instead of writing a second header.
            if (m_multiPacket.LengthBits == 0)
            {
                NetMessage.WriteDataType(MessageType.MultiPacket, m_multiPacket);
            }

            // Callers write straight into this instance; it stays current until SendMultiPacket or
            // ClearMultiPacket replaces it.
            return this.m_multiPacket;
        }

        /// <summary>
        /// An empty batch is never sent. A non-empty one gets a closing MessageType.None marker so
        /// the reader knows where the packed messages end.
        /// </summary>
        public void SendMultiPacket()
        {
            if (m_multiPacket.LengthBits > 0)
            {
                // The closing marker goes after the last packed message.
                NetMessage.WriteDataType(MessageType.None, m_multiPacket);

                if (GameOwner == GameOwnerEnum.Server)
                {
                    // The batch is sent unreliably to every connected client, so a lost batch is
                    // not resent.
                    m_game.Server.NetServer.SendToAll(this.m_multiPacket, NetDeliveryMethod.Unreliable);
                    // A new message replaces the sent one so later writes start a new batch.
                    m_multiPacket = m_game.Server.NetServer.CreateMessage();
                }
                else if (GameOwner == GameOwnerEnum.Client)
                {
                    // On a client the batch is sent unreliably to the server.
                    m_game.Client.NetClient.SendMessage(this.m_multiPacket, NetDeliveryMethod.Unreliable);
                    // Starts the next batch for the client.
                    m_multiPacket = m_game.Client.NetClient.CreateMessage();
                }
            }
        }

        /// <summary>
        /// Objects waiting to be torn down by HandleObjectCleanCycle.
        /// </summary>
        List<ObjectData> ObjectCleanUpdates { get; set; }
        /// <summary>
        /// Queues an object for the next clean cycle; an object already in the queue (compared with
        /// ==) is not added twice.
        /// </summary>
        public void AddCleanObject(ObjectData objectData)
        {
            // Linear scan for a duplicate before adding.
            for (int i = 0; i < ObjectCleanUpdates.Count; i++)
            {
                if (ObjectCleanUpdates[i] == objectData)
                {
                    // Already queued, so nothing changes.
                    return;
                }
            }
            // Appended at the end, so an object queued while a clean cycle runs lies past that
            // cycle's snapshot and is handled in the next one.
            ObjectCleanUpdates.Add(objectData);
        }

        /// <summary>
        /// Tears down every queued object whose termination was started, in a fixed order: detach
        /// the group, notify clients, stop updates, run the destroy callbacks, remove it, drop its
        /// weather, wake bodies nearby, then dispose.
        /// </summary>
        public void HandleObjectCleanCycle()
        {
            if (ObjectCleanUpdates.Count > 0)
            {
                // The count is taken before the loop so objects queued by the callbacks below are
                // kept for the next cycle.
                int countTerminateAll = this.ObjectCleanUpdates.Count;

                // Walks backward through the snapshot; the list is not changed inside the loop.
                for (int i = countTerminateAll - 1; i >= 0; i--)
                {
                    // Entries whose termination was not started are skipped here, yet still
                    // dropped by the RemoveRange below.
                    ObjectData data = this.ObjectCleanUpdates[i];
                    if (data.TerminationInitiated)
                    {
                        //Clear references from connected objects
                        data.SetGroupID(0);

                        //Send a destroyobject message on the server if the object is not static
                        if (GameOwner == GameOwnerEnum.Server && data.ObjectID > 0)
                        {
                            //Tell all clients this object was destroyed or removed
                            NewObjectData objData = new NewObjectData(data.DestructionInitiated ? NewObjectType.DestroyObject : NewObjectType.RemoveObject);
                            // The message carries only the object ID; objects with ID 0 or less
                            // never get one.
                            objData.Write(data.ObjectID);
                            // The message goes into the new-objects collection, which carries
                            // object messages to clients.
                            this.NewObjectsCollection.AddNewObject(objData);
                        }

                        //Disable here so we don't get updates when it has been removed
                        data.DisableUpdateObject();

                        //Call destruction functions that have higher impact
                        if (data.DestructionInitiated && data.DoDestroyObject) //Object may have been set not to spawn debris, which will prevent OnDestroyObject and OnDestroyGenericCheck from being called
                        {
                            // Runs before OnRemoveObject, while the object is still in the world.
                            data.OnDestroyObject();
                            // Runs only together with OnDestroyObject, under the same condition.
                            data.OnDestroyGenericCheck();
                        }

                        //Call the method that removes an object from the world
                        data.OnRemoveObject();

                        //Remove weather from removed objects
                        if (this.Weather != null)
                        {
                            // Runs only when the world has weather.
                            this.WeatherRemoveObject(data);
                        }

                        //Wake pass top blocks
                        if (data.Owners != null)
                        {
                            // Each fixture's bounds and collision filter are used to wake bodies
                            // overlapping that area, so bodies resting on the removed object can
                            // react.
                            foreach (Fixture fix in data.Owners)
                            {
                                AABB aabb;
                                // The bounding box is the area searched for bodies to wake.
                                fix.GetAABB(out aabb);

                                Filter filter;
                                // The filter is passed along with the area to WakeBodies.
                                fix.GetFilterData(out filter);

                                // Wakes bodies in the active Box2D world within the fixture's
                                // bounding box.
                                this.b2_world_active.WakeBodies(ref aabb, ref filter);
                            }
                        }

                        //Removes references to the object, for GC
                        data.Dispose();
                    }
                }
                // Drops the snapshot range, including entries skipped as not terminated; anything
                // added during the loop stays queued.
                this.ObjectCleanUpdates.RemoveRange(0, countTerminateAll);

                //Clean up references to removed standing bodies
                foreach (Player player in this.Players)
                {
                    // A body with no fixtures left is taken as removed, so the player's reference
                    // to it is cleared.
                    if (player.StandingOnBody != null && player.StandingOnBody.GetFixtureList() == null)
                    {
                        // Clears the stale reference so the player no longer points at the removed
                        // body.
                        player.StandingOnBody = null;
                    }
                }
            }
        }

        /// <summary>
        /// Objects that get UpdateObject and UpdateObjectBeforeBox2DStep calls each frame.
        /// </summary>
        List<ObjectData> ObjectUpdateCycleUpdates { get; set; }
        /// <summary>
        /// Pending removals, applied at the start of HandleObjectUpdateCycle.
        /// </summary>
        List<ObjectData> ObjectUpdateCycleUpdatesToRemove { get; set; }
        /// <summary>
        /// Pending additions, applied right after the removals.
        /// </summary>
        List<ObjectData> ObjectUpdateCycleUpdatesToAdd { get; set; }
        /// <summary>
        /// Queues an object to start updating. If a removal is pending for it, the two cancel and
        /// nothing is queued. Example: Remove then Add in one frame leaves the object where it was.
        /// </summary>
        public void AddUpdateObject(ObjectData objectData)
        {
            // List.Remove returns true when a pending removal was found and dropped.
            if (!this.ObjectUpdateCycleUpdatesToRemove.Remove(objectData)) //This insures that we don't add objects to remove that are already in this object update list
            {
                // Keeps the pending addition list free of duplicates.
                if (!this.ObjectUpdateCycleUpdatesToAdd.Contains(objectData))
                {
                    // The object joins the update list when the next HandleObjectUpdateCycle runs.
                    this.ObjectUpdateCycleUpdatesToAdd.Add(objectData);
                }
            }
        }
        /// <summary>
        /// Queues an object to stop updating. If an addition is pending for it, the two cancel.
        /// Example: Add then Remove in one frame never puts the object into the update list.
        /// </summary>
        public void RemoveUpdateObject(ObjectData objectData)
        {
            // A successful removal here means the object never reached the update list.
            if (!this.ObjectUpdateCycleUpdatesToAdd.Remove(objectData)) //This insures that we don't add objects to remove that arent present in the ObjectUpdateCycleUpdates anyway
            {
                // Keeps the pending removal list free of duplicates.
                if (!this.ObjectUpdateCycleUpdatesToRemove.Contains(objectData))
                {
                    // The object leaves the update list at the next HandleObjectUpdateCycle.
                    this.ObjectUpdateCycleUpdatesToRemove.Add(objectData);
                }
            }
        }

        /// <summary>
        /// Applies pending removals and then pending additions to the update list, then calls
        /// UpdateObject(ms) on every listed object whose DoUpdateObject is set.
        /// </summary>
        public void HandleObjectUpdateCycle(float ms)
        {
            //Delayed removal because we can't modify we're parsing over in the update method
            if (this.ObjectUpdateCycleUpdatesToRemove.Count > 0)
            {
                // Removes one matching entry from the update list for each pending removal.
                for (int i = 0; i < this.ObjectUpdateCycleUpdatesToRemove.Count; i++)
                {
                    // Only the first matching entry is taken out.
                    this.ObjectUpdateCycleUpdates.Remove(this.ObjectUpdateCycleUpdatesToRemove[i]);
                }
                // Cleared only after all removals are applied.
                this.ObjectUpdateCycleUpdatesToRemove.Clear();
            }

            //Delayed addition because we can't modify we're parsing over in the update method
            if (this.ObjectUpdateCycleUpdatesToAdd.Count > 0)
            {
                // Appends each pending addition to the end of the update list.
                for (int i = 0; i < this.ObjectUpdateCycleUpdatesToAdd.Count; i++)
                {
                    // Objects added here get their first update in this same call.
                    this.ObjectUpdateCycleUpdates.Add(this.ObjectUpdateCycleUpdatesToAdd[i]);
                }
                // Cleared after all additions are applied.
                this.ObjectUpdateCycleUpdatesToAdd.Clear();
            }

            // The count is read once; changes made during updates go to the pending lists, not to
            // this list.
            int count = this.ObjectUpdateCycleUpdates.Count;
            // Updates run in list order.
            for (int i = 0; i < count; i++)
            {
                // Objects whose DoUpdateObject is off, such as after DisableUpdateObject in the
                // clean cycle, stay listed but are skipped.
                if (this.ObjectUpdateCycleUpdates[i].DoUpdateObject)
                {
                    // The elapsed milliseconds are passed on unchanged.
                    this.ObjectUpdateCycleUpdates[i].UpdateObject(ms);
                }
            }
        }

        /// <summary>
        /// Runs the pre-physics hook on the same list, without applying pending changes, so objects
        /// queued since the last HandleObjectUpdateCycle are not included yet.
        /// </summary>
        public void UpdateObjectBeforeBox2DStep(float timestep)
        {
            // Count taken once, as in HandleObjectUpdateCycle.
            int count = this.ObjectUpdateCycleUpdates.Count;
            // Same list order as the main update.
            for (int i = 0; i < count; i++)
            {
                // Same DoUpdateObject check as the main update.
                if (this.ObjectUpdateCycleUpdates[i].DoUpdateObject)
                {
                    // Passes the physics time step through to the object.
                    this.ObjectUpdateCycleUpdates[i].UpdateObjectBeforeBox2DStep(timestep);
                }
            }
        }

        /// <summary>
        /// Fires every queued trigger whose ActivateOnStartup is set, then drops the processed
        /// entries.
        /// </summary>
        public void HandleCheckActivateOnStartupObjects()
        {
            // Snapshot of the count, so entries queued while triggers fire wait for the next call.
            int countCheckActivateOnStartupObjects = this.CheckActivateOnStartupObjects.Count;
            if (countCheckActivateOnStartupObjects > 0)
            {
                // Processes only the snapshot range.
                for (int i = 0; i < countCheckActivateOnStartupObjects; i++)
                {
                    // Entries that are already terminating or disposed are ignored.
                    ObjectData data = this.CheckActivateOnStartupObjects[i];
                    // Only live objects can fire.
                    if (!data.TerminationInitiated && !data.IsDisposed)
                    {
                        // Only trigger objects can activate on startup; other object types are
                        // dropped without action.
                        if (data is ObjectTriggerBase)
                        {
                            // The cast is safe after the type check above.
                            ObjectTriggerBase trigger = (ObjectTriggerBase)data;
                            // Triggers without ActivateOnStartup are dropped without firing.
                            if (trigger.ActivateOnStartup)
                            {
                                // TriggerNode is called with null as its argument.
                                trigger.TriggerNode(null);
                            }
                        }
                    }
                }
                // Removes the processed front of the list, keeping anything appended meanwhile.
                this.CheckActivateOnStartupObjects.RemoveRange(0, countCheckActivateOnStartupObjects);
            }
        }

        // General Portal support
        internal List<GameWorldPortal> Portals { get; set; }
        /// <summary>
        /// Objects that are tested against the portals each update; only the server or a local game
        /// moves them.
        /// </summary>
        internal List<ObjectData> PortalsObjectsToKeepTrackOf { get; set; }

        /// <summary>
        /// Moves players and tracked objects through portals. Each one is checked against the
        /// portals in order and moved by at most one portal per call.
        /// </summary>
        public void UpdatePortals()
        {
            // For each player active in the world, see if the player should actually enter or
            // exit a portal right now. Then resolve that action.
            foreach (Player player in Players)
            {
                // Outside the server, every player that is not removed is checked; on the server
                // only bots, disabled players or diving players are.
                if (!player.IsRemoved && (player.GameOwner != GameOwnerEnum.Server || player.IsBot || player.CurrentAction == PlayerAction.Disabled || player.Diving))
                {
                    // Players owned by a client are handled only when they are local and either
                    // riding a rocket or not disabled.
                    if (player.GameOwner != GameOwnerEnum.Client || ((player.RocketRideProjectileWorldID != 0 || player.CurrentAction != PlayerAction.Disabled) && player.IsLocal))
                    {
                        // For each portal in the world, see if the player's position and
                        // velocity fits with any portal source (enter) area
                        foreach (GameWorldPortal portal in Portals)
                        {
                            // A portal is used only when both source and destination have a body
                            // and a shape; the non-short-circuit & evaluates all four checks.
                            if (portal.Source.GetBody() != null &
                                portal.Destination.GetBody() != null &
                                portal.Source.GetShape() != null &
                                portal.Destination.GetShape() != null)
                            {
                                // Velocity relative to the source body, so a moving portal does
                                // not count as the player moving.
                                Vector2 diff = (player.WorldBody.GetLinearVelocity() - portal.Source.GetBody().GetLinearVelocity());

                                // Moving right means relative X speed above 0.4, or, with no
                                // rocket, right movement input, or, when riding a rocket, rocket
                                // direction X above 0.1.
                                bool moveRight = diff.X > 0.4f || (player.RocketRideProjectile == null ? player.Movement == PlayerMovement.Right : player.RocketRideProjectile.Direction.X > 0.1f);
                                // Mirror of moveRight for leftward motion, with the same
                                // thresholds.
                                bool moveLeft = diff.X < -0.4f || (player.RocketRideProjectile == null ? player.Movement == PlayerMovement.Left : player.RocketRideProjectile.Direction.X < -0.1f);

                                // The player must be moving in the portal's enter direction.
                                if ((portal.EnterDirection == PlayerMovement.Right && moveRight) || (portal.EnterDirection == PlayerMovement.Left && moveLeft))
                                {
                                    // The point tested is the player position moved 0.1 along Y.
                                    if (portal.Source.TestPoint(player.WorldBody.GetPosition() + new Vector2(0, 0.1f)))
                                    {
                                        // Offset of the player from the source center, reused at
                                        // the destination.
                                        Vector2 vec2 = player.WorldBody.GetPosition() - portal.Source.GetBody().GetPosition();
                                        // When enter and exit directions differ, the offset is
                                        // kept as is; when they match, its X is mirrored. Example:
                                        // 0.3 right of the source with both directions Right puts
                                        // the player 0.3 left of the destination.
                                        if (portal.EnterDirection != portal.ExitDirection)
                                        {
                                            // Places the player at the destination center plus the
                                            // unchanged offset, with angle 0.
                                            player.WorldBody.SetTransform(portal.Destination.GetBody().GetPosition() + vec2, 0);
                                            // FlipMovement gets the exit direction, a flag that is
                                            // true on this branch, and the velocity of the
                                            // destination relative to the source.
                                            player.FlipMovement(portal.ExitDirection, true, portal.Destination.GetBody().GetLinearVelocity() - portal.Source.GetBody().GetLinearVelocity());
                                        }
                                        else
                                        {
                                            // Mirrors the horizontal offset for the same-direction
                                            // case.
                                            vec2.X = vec2.X * -1f;
                                            // Places the player at the destination center plus the
                                            // mirrored offset.
                                            player.WorldBody.SetTransform(portal.Destination.GetBody().GetPosition() + vec2, 0);
                                            // Same call as above, with the flag false for
                                            // same-direction portals.
                                            player.FlipMovement(portal.ExitDirection, false, portal.Destination.GetBody().GetLinearVelocity() - portal.Source.GetBody().GetLinearVelocity());
                                        }
                                        // Flags the player for an important update after the
                                        // teleport.
                                        player.ImportantUpdate = true;
                                        
                                        // Also move the rocket if the player is riding one
                                        if (player.RocketRideProjectile != null)
                                        {
                                            // The rocket is placed at the player's new position,
                                            // converted from Box2D to world units.
                                            player.RocketRideProjectile.Position = Converter.ConvertBox2DToWorld(player.WorldBody.GetPosition());
                                            // The rocket's X velocity is negated only when enter
                                            // and exit directions differ, matching the player's
                                            // flip.
                                            if (portal.EnterDirection != portal.ExitDirection)
                                            {
                                                // Multiplying by (-1, 1) negates X and keeps Y.
                                                player.RocketRideProjectile.Velocity = player.RocketRideProjectile.Velocity * new Vector2(-1, 1);
                                            }
                                            // Flags the rocket for an important update as well.
                                            player.RocketRideProjectile.ImportantUpdate = true;
                                        }

                                        // Done moving player, exit to next player.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Only the server tracks objects changing portals right now
            // This conditional needs update if changed.
            if (GameOwner == GameOwnerEnum.Client)
                return;

            // For each object registered for portal updates, see if it fits the portal
            // criteria to enter a portal. Then resolve that action.
            foreach (ObjectData objectData in this.PortalsObjectsToKeepTrackOf)
            {
                // For each portal in the world, see if the object's position and velocity
                // fits with the portal's source (enter) area
                foreach (GameWorldPortal portal in Portals)
                {
                    // Same body and shape checks as for players.
                    if (portal.Source.GetBody() != null &
                        portal.Destination.GetBody() != null &
                        portal.Source.GetShape() != null &
                        portal.Destination.GetShape() != null)
                    {
                        // Objects need X velocity beyond 0.1 in the enter direction; unlike
                        // players, input and portal velocity are not used.
                        if ((portal.EnterDirection == PlayerMovement.Right && objectData.Body.GetLinearVelocity().X > 0.1f) ||
                            (portal.EnterDirection == PlayerMovement.Left && objectData.Body.GetLinearVelocity().X < -0.1f))
                        {
                            // Tests the object's exact position, without the vertical nudge used
                            // for players.
                            if (portal.Source.TestPoint(objectData.Body.GetPosition()))
                            {
                                // Offset from the source center, handled like the player offset.
                                Vector2 vec2 = objectData.Body.GetPosition() - portal.Source.GetBody().GetPosition();
                                if (portal.EnterDirection != portal.ExitDirection)
                                {
                                    // Different directions: the offset is kept, then X velocity
                                    // and angular velocity are negated.
                                    objectData.Body.SetTransform(portal.Destination.GetBody().GetPosition() + vec2, 0);
                                    // Negates X velocity and keeps Y.
                                    objectData.Body.SetLinearVelocity(objectData.Body.GetLinearVelocity() * new Vector2(-1f, 1f));
                                    // The spin is reversed to match the reversed horizontal
                                    // motion.
                                    objectData.Body.SetAngularVelocity(-objectData.Body.GetAngularVelocity());
                                }
                                else
                                {
                                    // Same directions: the offset X is mirrored and velocities are
                                    // kept. Example: offset (0.5, 0.2) becomes (-0.5, 0.2).
                                    vec2.X = vec2.X * -1;
                                    // Places the object at the destination center plus the
                                    // mirrored offset, with angle 0.
                                    objectData.Body.SetTransform(portal.Destination.GetBody().GetPosition() + vec2, 0);
                                }

                                // The server queues a forced position update for the moved object.
                                if (GameOwner == GameOwnerEnum.Server)
                                {
                                    // Queued once per body; AddForcedPositionUpdate ignores
                                    // duplicates.
                                    this.AddForcedPositionUpdate(objectData.BodyData);
                                }

                                // Done editing object, exit to next object.
                                break;
                            }
                        }
                    }
                }
            }
        }

        //Positional updates
        internal List<BodyData> ObjectSyncedPositionUpdates { get; private set; }
        /// <summary>
        /// Bodies queued by AddForcedPositionUpdate; AddSyncedPositionUpdate fills
        /// ObjectSyncedPositionUpdates the same way.
        /// </summary>
        internal List<BodyData> ObjectForcedPositionUpdates { get; private set; }

        /// <summary>
        /// Server-only; any other GameOwner throws at once.
        /// </summary>
        public void AddForcedPositionUpdate(BodyData bd)
        {
            // The check runs before the list is touched, so a client call changes nothing.
            if (GameOwner != GameOwnerEnum.Server) { throw new Exception("GameWorld.AddForcedPositionUpdate is Server Only"); }

            //Add if it does not already exist.
            if (!this.ObjectForcedPositionUpdates.Contains(bd))
            {
                // A linear Contains keeps the list free of duplicates.
                this.ObjectForcedPositionUpdates.Add(bd);
            }
        }

        /// <summary>
        /// Same server-only, duplicate-free rule as AddForcedPositionUpdate, for the synced list.
        /// </summary>
        public void AddSyncedPositionUpdate(BodyData bd)
        {
            // Throws on anything but the server.
            if (GameOwner != GameOwnerEnum.Server) { throw new Exception("GameWorld.AddSyncedPositionUpdate is Server Only"); }

            //Add if it does not already exist.
            if (!this.ObjectSyncedPositionUpdates.Contains(bd))
            {
                // Added only if not already present.
                this.ObjectSyncedPositionUpdates.Add(bd);
            }
        }

        /// <summary>
        /// Pending received position updates, at most one per body, applied by
        /// HandlePositionUpdates.
        /// </summary>
        internal Dictionary<Body, ObjectPositionUpdateInfo> ObjectPositionUpdates { get; private set; }
        /// <summary>
        /// A newer update for the same body replaces the queued one, and the replaced data is
        /// flagged free. Example: two updates for one body in a frame leave only the second.
        /// </summary>
        public void AddPositionUpdate(ObjectPositionUpdateInfo data)
        {
            if (this.ObjectPositionUpdates.ContainsKey(data.body))
            {
                // The old data is flagged free before it is overwritten.
                this.ObjectPositionUpdates[data.body].posData.FlagAsFree();
                // The dictionary slot now holds the newer update.
                this.ObjectPositionUpdates[data.body] = data;
            }
            else
            {
                // First update for this body this frame.
                this.ObjectPositionUpdates.Add(data.body, data);
            }
        }

        /// <summary>
        /// Drops any queued update for the body; a missing key changes nothing.
        /// </summary>
        public void RemovePositionUpdate(Body body)
        {
            // The key check makes a missing body a no-op.
            if (this.ObjectPositionUpdates.ContainsKey(body))
            {
                // Removes the body's queued update.
                this.ObjectPositionUpdates.Remove(body);
            }
        }

        /// <summary>
        /// Applies every queued update, flags each one free afterwards, clears the queue, and then
        /// runs one player sync check if any update asked for it.
        /// </summary>
        void HandlePositionUpdates()
        {
            if (this.ObjectPositionUpdates.Count > 0)
            {
                // Each entry is applied with its own body and data.
                foreach (KeyValuePair<Body, ObjectPositionUpdateInfo> pair in this.ObjectPositionUpdates)
                {
                    // Applies the stored data to its body.
                    this.UpdateObjectPosition(pair.Value.body, pair.Value.posData);
                    // Flagged free only after the data is applied.
                    pair.Value.posData.FlagAsFree();
                }
                // Clearing after the loop avoids changing the dictionary while enumerating it.
                this.ObjectPositionUpdates.Clear();

                //Do sync logic for player one (to avoid using it also for spectating etc)
                if (m_positionUpdatePlayerSyncTransformData.DoSync)
                {
                    // The check is skipped when there is no local player one.
                    if (MyLocalPlayerOne != null)
                    {
                        // Uses the sync data saved by the last update that asked for a sync.
                        UpdateObjectPositionCheckDoSyncPlayerTransform(MyLocalPlayerOne, ref m_positionUpdatePlayerSyncTransformData);
                    }
                    // Reset even when there is no local player, so a stale request is not run
                    // later.
                    m_positionUpdatePlayerSyncTransformData.DoSync = false;
                }
            }
        }

        /// <summary>
        /// Makes a local body follow received position data, either by snapping it to the server
        /// state or by steering its velocity toward it, depending on how far apart the two are.
        /// Connected objects in the data are updated by calling this method again.
        /// </summary>
        public void UpdateObjectPosition(Body body, NetMessage.ObjectPositionUpdate.Data posData)
        {
            if (body != null)
            {
                // A body with no user data is treated as removed, so the update is dropped with a
                // warning.
                if (body.GetUserData() == null)
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "GameWorld.UpdateObjectPosition: Body got null UserData in UpdateObjectPosition, something is removed");
                    return;
                }

                // BodyData read from the body gives access to its game object.
                BodyData bodyData = BodyData.Read(body);
                // tasActive comes from MoveSequenceTAS for the received move sequence; it turns
                // off the clipping fix and the player sync checks below.
                bool tasActive = bodyData.MoveSequenceTAS(posData.MoveSequence);

                // realPosition starts at the received position and can be adjusted before use.
                Vector2 realPosition = posData.Position;
                // Players get the tile and ground corrections before the diff is computed.
                if (bodyData.IsPlayer && !tasActive) { this.CheckPlayerRelativePositionClipping(bodyData, posData, ref realPosition); }

                BodyDataTransformInfo status = new BodyDataTransformInfo();
                // The diffs between the body and the received state are worked out here.
                status.SetData(body, posData, realPosition);

                Player player = null;
                if (bodyData.IsPlayer)
                {
                    // For players, the game object's internal data is the Player.
                    player = (Player)bodyData.Object.InternalData;

                    //Hotfix for player glitching with walls when climbing still
                    if ((player.Climbing && player.ClimbingDirection == 0 && player.Movement == PlayerMovement.None && posData.Velocity.LengthSquared() < 0.001f) || tasActive)
                    {
                        // Snaps straight to the position with angle 0, skipping the diff rules
                        // below.
                        body.SetTransform(realPosition, 0);
                        // While TAS is active the body is left awake.
                        if (!tasActive)
                        {
                            //Reset wake to match the server, will fix clipping issues in CTF spawn and similar
                            body.SetAwake(false);
                        }
                        // Nothing else is applied to a still climber or a TAS body.
                        return;
                    }

                    // Same movement on both ends lowers both diffs by 4 world units converted to
                    // Box2D, so small gaps are not corrected.
                    if (posData.PlayerSameMovement)
                    {
                        // Both diffs shrink by the converted 4 units.
                        status.PositionDiffLength -= (Converter.ConvertWorldToBox2D(4f));
                        // The velocity diff shrinks by the same amount.
                        status.VelocityDiffLength -= (Converter.ConvertWorldToBox2D(4f));
                    }
                    else if (player.Movement == PlayerMovement.None)
                    {
                        // With no local movement both diffs grow by the same amount, making a full
                        // resync more likely.
                        status.PositionDiffLength += (Converter.ConvertWorldToBox2D(4f));
                        // The velocity diff grows by the same amount.
                        status.VelocityDiffLength += (Converter.ConvertWorldToBox2D(4f));
                    }
                }
                else
                {
                    // Non-players copy health, the kick-ignore player ID and face direction from
                    // the server.
                    bodyData.Object.Health.CurrentValue = posData.ObjectHP;
                    // Copies the player ID whose kick velocity is ignored.
                    bodyData.Object.IgnoreKickVelocityForPlayerID = posData.IgnoreKickVelocityForPlayerID;
                    // Copies the facing direction.
                    bodyData.Object.FaceDirection = posData.FaceDirection;
                    // The body type follows the received dynamic flag.
                    if (posData.IsDynamic && body.GetType() != BodyType.Dynamic)
                    {
                        // Becomes dynamic to match the server.
                        body.SetType(BodyType.Dynamic);
                        bodyData.Object.CheckDrawFlag(); //Object could have been hidden as static, update that through CheckDraw()
                    }
                    else if (!posData.IsDynamic && body.GetType() != BodyType.Static)
                    {
                        // Becomes static to match the server.
                        body.SetType(BodyType.Static);
                        bodyData.Object.CheckDrawFlag(); //Object could have been hidden as static, update that through CheckDraw()
                    }
                }

                //Do not update networked dynamic objects that are sleeping.
                if (!posData.Awake)
                {
                    // A sleeping update is applied only if the local body is awake, more than 0.01
                    // away, or turned more than 0.01 either way; otherwise nothing changes.
                    if (body.IsAwake() | status.PositionDiffLength > 0.01f | status.AngleDiff > 0.01f | status.AngleDiff < -0.01f)
                    {
                        // Snaps to the received pose and clears all motion.
                        body.SetTransform(realPosition, posData.Angle);
                        body.SetAngularVelocity(0f);
                        body.SetLinearVelocity(Vector2.Zero);
                        // Put to sleep to match the server.
                        body.SetAwake(false);
                        // Any earlier velocity scaling is reset.
                        body.VelocityNetworkFactor = 1f;

                        // Sync checks are skipped while TAS is active.
                        if (!tasActive)
                        {
                            PlayerSyncTransformData syncInfo;
                            // The out value says whether the local player needs a transform sync.
                            this.UpdateObjectPositionCheckPlayerSyncTransform(body, MyLocalPlayerOne, ref status, out syncInfo);
                            // The sync is stored for HandlePositionUpdates to run after all
                            // updates.
                            if (syncInfo.DoSync)
                            {
                                // A later update in the same batch can overwrite this.
                                this.m_positionUpdatePlayerSyncTransformData = syncInfo;
                            }
                        }
                    }
                }
                else
                {
                    // Reset first; only the soft-correction branch below may change it.
                    body.VelocityNetworkFactor = 1f;

                    //If the local movement is out of force and difference, just resync completely
                    if (status.PositionDiffLength > Converter.WorldToBox2D(6f) ||
                        status.VelocityDiffLength > 4 ||
                        ((status.VelocityDiffLength < 0.1f && status.AngularVelocityDiff < 0.05f) && status.PositionDiffLength > 0.01f) ||
                        status.AngleDiff > 0.3f ||
                        status.AngleDiff < -0.3f)
                    {
                        // Full resync: position, angle and both velocities are copied.
                        body.SetTransform(realPosition, posData.Angle);
                        // Copies the received linear velocity.
                        body.SetLinearVelocity(posData.Velocity);
                        // Copies the received angular velocity.
                        body.SetAngularVelocity(posData.AngularVelocity);

                        // Same sync check as in the sleeping branch.
                        if (!tasActive)
                        {
                            PlayerSyncTransformData syncInfo;
                            // Fills syncInfo for the local player.
                            this.UpdateObjectPositionCheckPlayerSyncTransform(body, MyLocalPlayerOne, ref status, out syncInfo);
                            // A sync is stored only when the check asks for it.
                            if (syncInfo.DoSync)
                            {
                                // Saved for HandlePositionUpdates.
                                this.m_positionUpdatePlayerSyncTransformData = syncInfo;
                            }
                        }
                    }
                    else if (status.PositionDiffLength > 0.01f) //Apply physics update to keep the objects moving in-sync
                    {
                        // Soft correction: the received velocity plus four times the gap. Example:
                        // velocity (1,0) and gap (0.02,0) give (1.08,0).
                        body.SetLinearVelocity(posData.Velocity + status.PositionDiff * 4);
                        // The angle gap is closed the same way with factor 4.
                        body.SetAngularVelocity(posData.AngularVelocity + status.AngleDiff * 4);

                        //This will adjust the networked state steps on clients (used by objects standing on the body)
                        if (bodyData.IsPlayer && status.PositionDiffLength > 0.04f)
                        {
                            // Factor is received speed over the corrected local speed. Example: 1
                            // / 1.08 is about 0.93.
                            float factor = SFDMath.CalcSafeLength(posData.Velocity) / SFDMath.CalcSafeLength(body.GetLinearVelocity());
                            // Clamped between 0.3 and 2.
                            factor = Math.Max(0.3f, factor);
                            // Upper bound of 2.
                            factor = Math.Min(2.0f, factor);
                            // Used as the body's networked velocity factor.
                            body.VelocityNetworkFactor = factor;
                        }
                    }

                    // Players store the velocity left after this correction.
                    if (player != null)
                    {
                        // Saved as the player's pre-step velocity.
                        player.PreBox2DLinearVelocity = body.GetLinearVelocity();
                    }
                }

                if (!posData.IsDynamic)
                {
                    // Static objects update their draw flag every time.
                    bodyData.Object.CheckDrawFlag(); //Object could be static and hidden, update that through CheckDraw()
                }

                //handle connected objects position update
                if (posData.ConnectedObjectsPosDataCount > 0 && posData.ConnectedObjectsPosData != null)
                {
                    // Walks only the declared count of connected entries.
                    for (int i = 0; i < posData.ConnectedObjectsPosDataCount; i++)
                    {
                        // Each connected entry has its own ID and data.
                        NetMessage.ObjectPositionUpdate.Data connectedData = posData.ConnectedObjectsPosData[i];
                        // Connected bodies are looked up by ID; missing ones are skipped.
                        BodyData connected = this.GetBodyDataByID(connectedData.ID);

                        // Only data newer than the last message applied to that body is used.
                        if (connected != null && connected.MessageIsNewer(connectedData.MessageCount, true))
                        {
                            // Same method for the connected body, so its own connected objects are
                            // handled too.
                            this.UpdateObjectPosition(connected.Owner, connectedData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adjusts a player's received position against the ground and the tiles around it listed
        /// in the relative data. A BodyID of 0 in a direction means there is nothing to check
        /// there.
        /// </summary>
        private void CheckPlayerRelativePositionClipping(BodyData playerBodyData, NetMessage.ObjectPositionUpdate.Data posData, ref Vector2 realPosition)
        {
            // The player and its body are read from the body data.
            Player localPlayer = (Player)playerBodyData.Object.InternalData;
            Body localPlayerBody = playerBodyData.Owner;

            //Handle DOWN ground object relative movement
            if (posData.RelativePositionData.Down.BodyID != 0)
            {
                // The ground body the server saw the player standing on.
                BodyData groundBodyData = this.GetBodyDataByID(posData.RelativePositionData.Down.BodyID);
                // If the ground body is gone locally, the received position is dropped and the
                // player keeps its local position.
                if (groundBodyData == null ||
                    groundBodyData.Owner == null ||
                    groundBodyData.Object == null ||
                    groundBodyData.Object.IsDisposed)
                {
                    // Keeps the local body position.
                    realPosition = localPlayerBody.GetPosition();
                }
                else
                {
                    // Uses the local ground angle unless it differs from the sent one by more than
                    // pi/4 radians.
                    float groundBodyAngle = groundBodyData.Owner.GetAngle();
                    // Absolute angle difference in radians.
                    float angleDiff = Math.Abs(groundBodyData.Owner.GetAngle() - posData.RelativePositionData.Down.BodyAngle);
                    if (angleDiff > 0.7853982f)
                    {
                        // Falls back to the angle that was sent.
                        groundBodyAngle = posData.RelativePositionData.Down.BodyAngle;
                    }
                    // The stored offset from the ground is rotated by the chosen angle, in place.
                    SFDMath.RotatePosition(ref posData.RelativePositionData.Down.Position, groundBodyAngle, out posData.RelativePositionData.Down.Position);

                    Vector2 lastRealPosition = realPosition;
                    // Anchor point: ground position plus the rotated offset.
                    Vector2 groundBodyPosition = groundBodyData.Owner.GetPosition() + posData.RelativePositionData.Down.Position;
                    // Fraction blends between anchor and received position. Example: anchor (2,1),
                    // received (2.5,1), fraction 0.5 gives (2.25,1).
                    realPosition = groundBodyPosition + (lastRealPosition - groundBodyPosition) * posData.RelativePositionData.Down.Fraction;

                    //Do not apply fix on x-axis when we ignore ground body velocity, only on stationary objects
                    if (localPlayer.CheckIgnoreStandingOnBodyVelocity(groundBodyData.Object))
                    {
                        // Keeps the received X and corrects only Y.
                        realPosition.X = lastRealPosition.X;
                    }
                }
                // Then clamps the result against the ground tile by ray cast.
                this.CheckPlayerRelativePositionClippingDirection(ref realPosition, ref posData.RelativePositionData.Down, CheckRelativePositionClippingDirectionEnum.Down);
            }

            //Handle UP ground object relative movement
            if (posData.RelativePositionData.Up.BodyID != 0)
            {
                // Clamps against the tile above.
                this.CheckPlayerRelativePositionClippingDirection(ref realPosition, ref posData.RelativePositionData.Up, CheckRelativePositionClippingDirectionEnum.Up);
            }

            //Handle LEFT ground object relative movement
            if (posData.RelativePositionData.Left.BodyID != 0)
            {
                // Clamps against the tile on the left.
                this.CheckPlayerRelativePositionClippingDirection(ref realPosition, ref posData.RelativePositionData.Left, CheckRelativePositionClippingDirectionEnum.Left);
            }

            //Handle RIGHT ground object relative movement
            if (posData.RelativePositionData.Right.BodyID != 0)
            {
                // Clamps against the tile on the right.
                this.CheckPlayerRelativePositionClippingDirection(ref realPosition, ref posData.RelativePositionData.Right, CheckRelativePositionClippingDirectionEnum.Right);
            }
        }

        /// <summary>
        /// Looks up the tile body by ID and clamps only if it and its object still exist and are
        /// not disposed.
        /// </summary>
        private void CheckPlayerRelativePositionClippingDirection(
            ref Vector2 realPosition,
            ref NetMessage.ObjectPositionUpdate.Data.RelativeData relativePositionData,
            CheckRelativePositionClippingDirectionEnum checkRelativePositionClippingDirection)
        {
            // A missing tile leaves the position unchanged.
            BodyData tileBodyData = this.GetBodyDataByID(relativePositionData.BodyID);
            if (tileBodyData != null &&
                tileBodyData.Owner != null &&
                tileBodyData.Object != null &&
                !tileBodyData.Object.IsDisposed)
            {
                // The actual clamp against the tile's body.
                this.CheckRelativePositionClipping(ref realPosition, tileBodyData.Owner, ref relativePositionData, checkRelativePositionClippingDirection);
            }
        }

        /// <summary>
        /// Casts a ray through the position along the chosen direction against one fixture and
        /// pushes the position out to 0.16 from the hit point if it lies past it.
        /// </summary>
        private void CheckRelativePositionClipping(
            ref Vector2 realPosition,
            Body body,
            ref NetMessage.ObjectPositionUpdate.Data.RelativeData relativePositionData,
            CheckRelativePositionClippingDirectionEnum checkRelativePositionClippingDirection)
        {
            // The fixture is picked by the index that was sent; a missing fixture changes nothing.
            Fixture f = body.GetFixtureByIndex(relativePositionData.TileFixtureIndex);
            if (f != null)
            {
                RayCastInput ray = new RayCastInput();
                // The full length of the ray segment is searched.
                ray.maxFraction = 1f;

                RayCastOutput rco;
                Vector2 rayDir = Vector2.Zero;
                switch (checkRelativePositionClippingDirection)
                {
                    // Down points along negative Y.
                    case CheckRelativePositionClippingDirectionEnum.Down: rayDir = -Vector2.UnitY; break;
                    case CheckRelativePositionClippingDirectionEnum.Up: rayDir = Vector2.UnitY; break;
                    case CheckRelativePositionClippingDirectionEnum.Left: rayDir = -Vector2.UnitX; break;
                    case CheckRelativePositionClippingDirectionEnum.Right: rayDir = Vector2.UnitX; break;
                }

                // The ray is turned by how far the body has rotated since the data was sent.
                float angleDiff = body.GetAngle() - relativePositionData.BodyAngle;
                SFDMath.RotatePosition(ref rayDir, angleDiff, out rayDir);

                // The segment runs 4 units each side of the position (0.04 * 100), starting on the
                // side opposite the direction.
                ray.p1 = realPosition - rayDir * 0.04f * 100f;
                ray.p2 = realPosition + rayDir * 0.04f * 100f;
                // No hit leaves the position unchanged.
                if (f.RayCast(out rco, ref ray))
                {
                    // Hit point on the fixture.
                    Vector2 rayPos = ray.GetHitPosition(rco.fraction);

                    switch (checkRelativePositionClippingDirection)
                    {
                        case GameWorld.CheckRelativePositionClippingDirectionEnum.Down:
                            // Example: a hit at Y=1.0 sets the limit to 1.16, so Y=1.1 becomes
                            // 1.16.
                            rayPos.Y += 0.16f;
                            // Only positions below the limit are moved.
                            if (realPosition.Y < rayPos.Y)
                            {
                                realPosition.Y = rayPos.Y;
                            }
                            break;
                        case GameWorld.CheckRelativePositionClippingDirectionEnum.Up:
                            // The ceiling limit is 0.16 below the hit.
                            rayPos.Y -= 0.16f;
                            // Only positions above the limit are moved down.
                            if (realPosition.Y > rayPos.Y)
                            {
                                realPosition.Y = rayPos.Y;
                            }
                            break;
                        case CheckRelativePositionClippingDirectionEnum.Left:
                            // Limit is 0.16 to the right of a left wall hit.
                            rayPos.X += 0.16f;
                            // Only positions left of the limit are moved.
                            if (realPosition.X < rayPos.X)
                            {
                                realPosition.X = rayPos.X;
                            }
                            break;
                        case CheckRelativePositionClippingDirectionEnum.Right:
                            // Limit is 0.16 to the left of a right wall hit.
                            rayPos.X -= 0.16f;
                            // Only positions right of the limit are moved.
                            if (realPosition.X > rayPos.X)
                            {
                                realPosition.X = rayPos.X;
                            }
                            break;
                    }
                }
            }
        }
    }
}
