/*
 * Gates trigger execution per sender, owns the fire grid, applies fire messages received from the
 * network, collects physics impulses to decide when objects gib, tests points against water zones,
 * holds player updates that arrive before their player exists, and computes the camera area.
 * Trigger senders stay recorded as active, and a repeat from the same sender is queued once. Fire
 * removal IDs are remembered so that later fire updates cannot bring those nodes back.
 * RegisterImpulsePoint gathers contact impulses during the physics step, and HandleImpulsePoints
 * drains and evaluates them afterwards. Player item and metadata updates for unknown players wait
 * until CheckQueuedPlayerUpdates replays them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SFD.Objects;
using SFD.Tiles;
using SFD.Materials;
using SFD.Code;
using SFD.Weapons;
using SFD.States;
using SFD.Fire;
using SFD.Projectiles;
using SFD.Effects;
using SFD.Gibbing;

using Microsoft.Xna.Framework.Media;

namespace SFD
{
    /// <summary>
    /// Represents the physical game world.
    /// </summary>
    public partial class GameWorld
    {
        /// <summary>
        /// Returns true only when the trigger is enabled and this sender is not already recorded as
        /// active for it, and records the sender as active in that case. A repeat from an active
        /// sender is queued instead, at most once per sender, and returns false. A disabled trigger
        /// returns false and records nothing.
        /// </summary>
        internal bool CheckTriggerExecution(ObjectTriggerBase trigger, SFDGameScriptInterface.BaseObject sender) {
            if (!trigger.IsEnabled) { return false; }

            // The same variable holds first the active set and then the queued set, so each branch
            // below works on whichever set was found last.
            HashSet<SFDGameScriptInterface.BaseObject> senders = null;
            if (m_activatedTriggers.TryGetValue(trigger.ObjectID, out senders)) {
                if (senders.Contains(sender)) {
                    //Already an active trigger for this sender, queue one...
                    if (m_queuedTriggersWithSenders.TryGetValue(trigger.ObjectID, out senders)) {
                        // A sender already waiting in the queue is not queued again, so duplicate
                        // activations collapse into one pending execution.
                        if (senders.Contains(sender)) {
                            //Already queued
                            return false;
                        } else {
                            senders.Add(sender);
                        }
                    } else {
                        //A queued one does not exist, create one
                        senders = new HashSet<SFDGameScriptInterface.BaseObject>();
                        senders.Add(sender);
                        m_queuedTriggersWithSenders.Add(trigger.ObjectID, senders);
                    }
                    // The queue keeps pairs in arrival order, while the dictionary set only
                    // answers whether a sender is already waiting for this trigger ID.
                    m_queuedTriggers.Enqueue(new Pair<ObjectTriggerBase, SFDGameScriptInterface.BaseObject>(trigger, sender));
                    return false;
                } else {
                    //Just add it
                    senders.Add(sender);
                }
            } else {
                //Create a new activated object
                senders = new HashSet<SFDGameScriptInterface.BaseObject>();
                senders.Add(sender);
                m_activatedTriggers.Add(trigger.ObjectID, senders);
            }
            // Reached after the sender was added to an existing or newly created active set, which
            // means the caller may execute the trigger now.
            return true;
        }


        /// <summary>
        /// Gets or sets the FireGrid
        /// </summary>
        public FireGrid FireGrid { get; set; }

        /// <summary>
        /// Creates a new FireGrid instance
        /// </summary>
        private void CreateFireGrid()
        {
            FireGrid = new FireGrid(this);
        }

        /// <summary>
        /// Disposes the FireGrid, and removes it for this GameWorld instance
        /// </summary>
        private void DisposeFireGrid()
        {
            //Dispose
            if (FireGrid != null)
            {
                // The grid is disposed before the reference is cleared, and the two fire ID lists
                // are cleared and dropped with it.
                FireGrid.Dispose();
                FireGrid = null;
            }

            // Removed fire IDs and created fire IDs are kept beside the grid and are released
            // together with it.
            if (m_createdFireNodes != null)
            {
                m_createdFireNodes.Clear();
                m_createdFireNodes = null;
            }

            if (m_removedFireNodes != null)
            {
                m_removedFireNodes.Clear();
                m_removedFireNodes = null;
            }
        }

        /// <summary>
        /// Updates the fires
        /// </summary>
        /// <param name="ms"></param>
        private void UpdateFireGrid(float ms)
        {
            // There is no null check, so this must only run between CreateFireGrid and
            // DisposeFireGrid.
            FireGrid.Update(ms);
        }
        
        /// <summary>
        /// Updates an object's fire status
        /// </summary>
        /// <param name="data"></param>
        public void HandleFireObjectUpdate(ref NetMessage.FireObjectUpdate.Data data)
        {
            ObjectData od;
            // Each entry copies the ignition, smoke and burn values onto the object with that ID.
            // IDs with no object in this world are skipped without error.
            for (int i = 0; i < data.FireObjectValues.Count; i++)
            {
                NetMessage.FireObjectUpdate.FireValues fv = data.FireObjectValues[i];
                od = GetObjectDataByID(fv.ObjectID);
                if (od != null)
                {
                    od.Fire.IgnitionValue = fv.IgnitionValue;
                    od.Fire.SmokeTime = fv.SmokeTime;
                    od.Fire.BurnTime = fv.BurnTime;
                    // Starts tracking fire values only after all three values have been written,
                    // so tracking begins from the received state.
                    od.StartTrackingFireValues();
                }
            }
        }

        /// <summary>
        /// Destroys demands from clients
        /// </summary>
        /// <param name="data"></param>
        public void HandleFireRemoveUpdate(ref NetMessage.FireRemoveUpdate.Data data)
        {
            FireNode fn = null;
            int fireID = 0;
            // Each removed fire ID is recorded first, even when no such node exists yet.
            // HandleFireUpdate checks this list and will not create a node whose removal arrived
            // before its creation.
            for (int i = 0; i < data.RemovedFireNodes.Count; i++)
            {
                fireID = data.RemovedFireNodes[i];
                if (!m_removedFireNodes.Contains(fireID))
                {
                    m_removedFireNodes.Add(fireID);
                }
                // Only nodes still active are taken out of the active lookup, out of their fire
                // square, and flagged as removed.
                if (FireGrid.ActiveFireNodes.ContainsKey(fireID))
                {
                    fn = FireGrid.ActiveFireNodes[fireID];

                    FireGrid.ActiveFireNodes.Remove(fn.FireID);

                    // The square index is the position divided by 2.56 and truncated, minus one
                    // when the coordinate is negative. For example X = 5.2 gives (int)2.03 = 2,
                    // and X = -1.0 gives 0 - 1 = -1. The key packs both indices, so fsx = 2 and
                    // fsy = -1 give 200000 - 1 = 199999.
                    int fsx = (int)(fn.Position.X / 2.56f) - (fn.Position.X < 0 ? 1 : 0);
                    int fsy = (int)(fn.Position.Y / 2.56f) - (fn.Position.Y < 0 ? 1 : 0);
                    int key = fsx * 100000 + fsy;

                    FireSquare fnsq = FireGrid.FireSquares[key];
                    fnsq.FireNodes.Remove(fn);

                    fn.Removed = true;

                    // A square is dropped from the active list only when it holds no fire nodes,
                    // no tracking objects and no transition nodes.
                    if (fnsq.FireNodes.Count <= 0 && fnsq.TrackingObjects.Count <= 0 && fnsq.TransitionFireNodes.Count <= 0)
                    {
                        fnsq.IsActive = false;
                        FireGrid.ActiveFireSquares.Remove(fnsq);
                    }
                }
            }

            // Despite its name, fireID here holds an object ID. Zeroing the burn, ignition and
            // smoke values puts out the fire on that object.
            for (int i = 0; i < data.RemovedFireObjects.Count; i++)
            {
                fireID = data.RemovedFireObjects[i];
                ObjectData od = GetObjectDataByID(fireID);
                if (od != null)
                {
                    od.Fire.BurnTime = 0;
                    od.Fire.IgnitionValue = 0;
                    od.Fire.SmokeTime = 0;
                }
            }
        }

        /// <summary>
        /// Recieve updates from server
        /// </summary>
        /// <param name="data"></param>
        public void HandleFireUpdate(ref NetMessage.FireUpdate.Data[] data, int count)
        {
            //Update existing
            FireNode fn = null;
            NetMessage.FireUpdate.Data d = null;
            BodyData bd = null;
            for (int i = 0; i < count; i++)
            {
                d = data[i];
                // An unknown ID is created from the message unless it was already reported as
                // removed. A known ID is updated only if this message is newer than the last one
                // applied.
                if (!FireGrid.ActiveFireNodes.ContainsKey(d.FireID))
                {
                    if (!m_removedFireNodes.Contains(d.FireID))
                    {
                        // The node is created with the ID sent in the message, so later messages
                        // and removals find it under the same key.
                        fn = FireGrid.AddFireNode(Vector2.Zero, d.Position, d.StartPosition, d.Velocity, d.Type, d.FireID);
                        fn.PlayerOwnerId = d.PlayerOwnerId;
                        // New IDs are recorded in the created list, which DisposeFireGrid clears
                        // along with the grid.
                        m_createdFireNodes.Add(fn.FireID);

                        // A new flamethrower node with an owner shows that player's firing recoil
                        // and adds the player once to the bring-to-front list.
                        if (fn.PlayerOwnerId != 0 && fn.Type == FireNodeTypeEnum.Flamethrower)
                        {
                            //Show recoil
                            Player p = GetPlayer(fn.PlayerOwnerId);
                            if (p != null)
                            {
                                p.ShowRangedWeaponFireRecoil();

                                if (!this.BringPlayerToFront.Contains(p))
                                {
                                    BringPlayerToFront.Add(p);
                                }
                            }
                        }
                    }
                    else
                    {
                        fn = null;
                    }
                }
                else
                {
                    fn = FireGrid.ActiveFireNodes[d.FireID];
                    // Older or out-of-order messages set fn to null, so the block below skips them
                    // and the node keeps its newer state.
                    if (!fn.MessageIsNewer(d.MessageCount, true))
                    {
                        fn = null;
                    }
                }
                

                if (fn != null)
                {
                    //Calcluate old fire square
                    int fsx = (int)(fn.Position.X / 2.56f) - (fn.Position.X < 0 ? 1 : 0);
                    int fsy = (int)(fn.Position.Y / 2.56f) - (fn.Position.Y < 0 ? 1 : 0);
                    int key = fsx * 100000 + fsy;
                    FireSquare oldFs = FireGrid.FireSquares[key];

                    fn.SlowingDown = d.SlowingDown;
                    fn.StartPosition = d.StartPosition;
                    fn.Velocity = d.Velocity;
                    fn.CheckTunneling = false;
                    fn.PlayerOwnerId = d.PlayerOwnerId;
                    fn.IgnoreBodyId = d.IgnoreBodyId;
                    fn.Lifetime = d.Lifetime - 250; //Adjust lifetime for some lag
                    fn.MessageCountReceive = d.MessageCount;

                    // An owner body ID of zero means the node is not attached, so no lookup is
                    // made.
                    if (d.OwnerBodyID != 0)
                    {
                        bd = GetBodyDataByID(d.OwnerBodyID);
                    }
                    else
                    {
                        bd = null;
                    }

                    if (bd != null)
                    {
                        fn.OwnerObject = bd.Object;
                        fn.OwnerBody = bd.Owner;
                        fn.OwnerBodyPosition = d.Position;
                        // For an attached node the message position is a point local to the owner
                        // body, and the world position is derived from the body's current
                        // transform. Otherwise the message position is used as the world position.
                        fn.Position = fn.OwnerBody.GetWorldPoint(fn.OwnerBodyPosition);
                    }
                    else
                    {
                        fn.OwnerObject = null;
                        fn.OwnerBody = null;
                        fn.Position = d.Position;
                    }
                    fn.OwnerBodyLocalNormal = d.OwnerBodyLocalNormal;

                    // The ignore timer restarts only when the cloud value changes, so repeated
                    // identical messages do not reset it.
                    if (fn.CloudsToIgnore != d.CloudsToIgnore)
                    {
                        fn.CloudsToIgnore = d.CloudsToIgnore;
                        fn.CloudsToIgnoreTime = 0.0f;
                    }

                    // The square key is computed again from the new world position, using the same
                    // rule as for the old square.
                    fsx = (int)(fn.Position.X / 2.56f) - (fn.Position.X < 0 ? 1 : 0);
                    fsy = (int)(fn.Position.Y / 2.56f) - (fn.Position.Y < 0 ? 1 : 0);
                    key = fsx * 100000 + fsy;

                    FireSquare newFs = null;
                    // A square the node moves into is created on demand.
                    if (!FireGrid.FireSquares.ContainsKey(key))
                    {
                        FireGrid.FireSquares.Add(key, new FireSquare(this, fsx, fsy));
                    }

                    newFs = FireGrid.FireSquares[key];
                    // Moving between squares removes the node from the old square, deactivates
                    // that square if it is now empty, and activates the new square if it was
                    // inactive.
                    if (oldFs != newFs)
                    {
                        //Remove it from the olf fire square and move it
                        oldFs.FireNodes.Remove(fn);

                        if (oldFs.FireNodes.Count <= 0 && oldFs.TrackingObjects.Count <= 0 && oldFs.TransitionFireNodes.Count <= 0)
                        {
                            oldFs.IsActive = false;
                            FireGrid.ActiveFireSquares.Remove(oldFs);
                        }
                        newFs.FireNodes.Add(fn);

                        if (!newFs.IsActive)
                        {
                            newFs.IsActive = true;
                            FireGrid.ActiveFireSquares.Add(newFs);
                        }
                    }
                }
            }
        }

        private void InitializeGibbingData()
        {
            // Containers come from a pool and are tracked both in a list for ordered draining and
            // in a dictionary for finding one per object.
            m_objectImpulsePointsPool = new GenericClassPool<ObjectImpulsePoints>(ObjectImpulsePoints.CreateNew);
            m_objectImpulsePointsList = new List<ObjectImpulsePoints>(128);
            m_objectImpulsePointsDictionary = new Dictionary<ObjectData, ObjectImpulsePoints>(128);
            m_gibbingObjectGroups = new ObjectGibbGroups();
        }

        private void DisposeGibbingData()
        {
            // Pool, list, dictionary and gib groups are each released only if present, so a second
            // call does nothing.
            if (m_gibbingObjectGroups != null)
            {
                m_gibbingObjectGroups.Dispose();
                m_gibbingObjectGroups = null;
            }

            if (m_objectImpulsePointsPool != null)
            {
                m_objectImpulsePointsPool.Clear();
                m_objectImpulsePointsPool = null;
            }

            if (m_objectImpulsePointsList != null)
            {
                // The impulse point list inside each pending container is cleared and dropped
                // before the outer list is cleared.
                for (int i = 0; i < m_objectImpulsePointsList.Count; i++)
                {
                    m_objectImpulsePointsList[i].ImpulsePoints.Clear();
                    m_objectImpulsePointsList[i].ImpulsePoints = null;
                }
                m_objectImpulsePointsList.Clear();
                m_objectImpulsePointsList = null;
            }

            if (m_objectImpulsePointsDictionary != null)
            {
                m_objectImpulsePointsDictionary.Clear();
                m_objectImpulsePointsDictionary = null;
            }
        }

        /// <summary>
        /// Registerd impulse points for supported objects. Zero impluse values are ignored.
        /// Call handle to let the world process all impulses points without damaging objects.
        /// </summary>
        /// <param name="od"></param>
        /// <param name="fixture"></param>
        /// <param name="otherOd"></param>
        /// <param name="otherFixture"></param>
        /// <param name="worldNormal"></param>
        /// <param name="worldPoint"></param>
        /// <param name="impulse"></param>
        public void RegisterImpulsePoint(ObjectData od, Fixture fixture, ObjectData otherOd, Fixture otherFixture, Vector2 worldNormal, Vector2 worldPoint, float impulse)
        {
            // Zero and negative impulses are ignored and register nothing.
            if (impulse <= 0) { return; }

            // Net scaling is 2.25 times the slow-motion modifier, with a floor of 0.005. For
            // example an impulse of 1 with modifier 1 becomes 1 × 4.5 × 0.5 = 2.25, and a tiny
            // impulse is raised to 0.005.
            impulse *= m_gibbingImpulseSlowmotionModifier * 4.5f;
            impulse *= 0.5f;
            if (impulse < 0.005f) 
            {
                impulse = 0.005f; 
            }

            ObjectImpulsePoints ip = null;
            Body body = fixture.GetBody();

            Vector2 localPoint = Vector2.Zero;
            Vector2 localNormal = Vector2.Zero;


            //For now we only support the Object1, because there is only one gibb statistic per unit now
            if (od.Tile.GibPreassureSpike > 0.0f || od.Tile.GibPreassureTotal > 0.0f)
            {
                localPoint = body.GetLocalPoint(worldPoint);
                localNormal = body.GetLocalVector(worldNormal);

                // Each object gets one container per frame, taken from the pool the first time an
                // impulse for it arrives this frame. Later impulses in the same frame are appended
                // to it.
                if (m_objectImpulsePointsDictionary.ContainsKey(od))
                {
                    ip = m_objectImpulsePointsDictionary[od];
                }
                else
                {
                    ip = m_objectImpulsePointsPool.GetFreeItem();

                    m_objectImpulsePointsDictionary.Add(od, ip);
                    m_objectImpulsePointsList.Add(ip); 

                    ip.ObjectData = od;
                    ip.Body = body;
                }

                // The point keeps world and body-local copies of the contact point and normal. The
                // local normals are what HandleImpulsePoints compares between points.
                ImpulsePoint impulsePoint = new ImpulsePoint();
                impulsePoint.Clear();
                impulsePoint.OtherObject = otherOd;
                impulsePoint.OtherFixture = otherFixture;
                impulsePoint.Fixture = fixture;
                impulsePoint.Impulse = impulse;
                impulsePoint.WorldNormal = worldNormal;
                impulsePoint.WorldPoint = worldPoint;
                impulsePoint.LocalNormal = localNormal;
                impulsePoint.LocalPoint = localPoint;
                ip.ImpulsePoints.Add(impulsePoint);
            }

            // Welded sub-bodies get half of the scaled impulse, so the 2.25 example gives 1.125 to
            // each part.
            impulse *= 0.5f;
            
            //Also do this for all body parts (not the base one)
            //For now we only support the Object1, because there is only one gibb statistic per unit now
            List<Body> subParts = body.GetConnectedWeldedBodies();
            if (subParts != null)
            {
                for (int i = 0; i < subParts.Count; i++)
                {
                    body = subParts[i];
                    fixture = body.GetFixtureList();
                    if (fixture != null)
                    {
                        od = ObjectData.Read(fixture);
                        if (od.Tile.GibPreassureSpike > 0.0f || od.Tile.GibPreassureTotal > 0.0f)
                        {
                            if (m_objectImpulsePointsDictionary.ContainsKey(od))
                            {
                                ip = m_objectImpulsePointsDictionary[od];
                            }
                            else
                            {
                                ip = m_objectImpulsePointsPool.GetFreeItem();

                                m_objectImpulsePointsDictionary.Add(od, ip);
                                m_objectImpulsePointsList.Add(ip);

                                ip.ObjectData = od;
                                ip.Body = body;
                            }

                            worldPoint = body.GetPosition();
                            localPoint = body.GetLocalPoint(worldPoint);
                            localNormal = body.GetLocalVector(worldNormal);

                            ImpulsePoint impulsePoint = new ImpulsePoint();
                            impulsePoint.Clear();
                            impulsePoint.OtherObject = od;
                            impulsePoint.OtherFixture = otherFixture;
                            impulsePoint.Fixture = fixture;
                            impulsePoint.Impulse = impulse;
                            impulsePoint.WorldNormal = worldNormal;
                            impulsePoint.WorldPoint = worldPoint;
                            impulsePoint.LocalNormal = localNormal;
                            impulsePoint.LocalPoint = localPoint;
                            ip.ImpulsePoints.Add(impulsePoint);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles all registered impulse points and damages objects.
        /// Note: This sould be called after the b2dworld has been stepped.
        /// </summary>
        public void HandleImpulsePoints()
        {
            // The frame counter stamps pressure history in AddGibbFramePressure, so it must
            // advance exactly once per call.
            m_gibbingCurrentFrameCounter++;

            ObjectImpulsePoints ip = null;
            m_gibbingObjectGroups.Clear();
            // Iterating backwards lets RemoveAt drop the current entry without shifting the
            // entries still to visit.
            for (int i = m_objectImpulsePointsList.Count - 1; i >= 0; i--)
            {
                ip = m_objectImpulsePointsList[i];

                HandleImpulsePoints(ip.ObjectData, ip.Body, ip.ImpulsePoints);

                ip.ImpulsePoints.Clear();
                // The emptied container goes back to the pool and leaves the dictionary and the
                // list, so the next frame starts with no pending impulses.
                m_objectImpulsePointsPool.FlagFreeItem(m_objectImpulsePointsList[i]);
                m_objectImpulsePointsDictionary.Remove(m_objectImpulsePointsList[i].ObjectData);
                m_objectImpulsePointsList.RemoveAt(i);
            }

            // Objects marked for gibbing above are only collected in groups while the list is
            // drained. The groups are processed here, once all objects have been evaluated.
            m_gibbingObjectGroups.HandleGibbGroups();
        }
        
        private void HandleImpulsePoints(ObjectData objectData, Body body, List<ImpulsePoint> impulsePoints)
        {
            // Spike pressure and total pressure are summed from one force per other fixture, kept
            // in m_gibForces as the largest force seen for that fixture.
            float mostSpikePressure = 0.0f;            
            float totalPressure = 0.0f;
            float forceImpulse = 0.0f;
            // This flag only changes in the player branch, so for other objects every force counts
            // toward the spike sum.
            bool countImpulseForSpikeTotal = true;
            bool hasHighImpactImpulses = false;

            Vector2 localNormal1;
            Vector2 localNormal2;
            float dotResult = 0.0f;

            m_gibForces.Clear();

            // A grounded player gets an extra point worth 80 kg pushing against the ground. A
            // force from above can then pair with it as an opposing normal, so a crushing hit or
            // fall counts as pressure.
            if (objectData.IsPlayer && impulsePoints.Count > 0)
            {
                //Add at least some pressure (ground pressure)
                //This ensures a fall will destroy
                Player player = (Player)objectData.InternalData;
                if (!player.IsRemoved && player.StandingOnBody != null && player.StandingOnGround)
                {
                    Vector2 localNormal = Vector2.UnitY;
                    Box2D.XNA.Fixture groundFixture = null;
                    
                    if (!player.Contacts.GetWalkNormal(ref player.CurrentSpeed, out localNormal, out groundFixture))
                    {
                        localNormal = Vector2.UnitY;                        
                        groundFixture = player.StandingOnBody.GetFixtureList();
                    }

                    ImpulsePoint impulsePoint = new ImpulsePoint();
                    impulsePoint.Clear();                    
                    impulsePoint.Fixture = player.GetFixtureCircle();
                    // The walk normal from the player's contacts is used when available. Otherwise
                    // the normal is straight up and the fixture is the first one of the body being
                    // stood on.
                    impulsePoint.Impulse = Converter.ConvertMassKGToBox2D(80);
                    impulsePoint.OtherFixture = groundFixture;
                    impulsePoint.OtherObject = ObjectData.Read(groundFixture);
                    impulsePoint.WorldPoint = player.WorldBody.GetPosition();
                    impulsePoint.LocalPoint = Vector2.Zero;
                    impulsePoint.LocalNormal = localNormal;
                    impulsePoint.WorldNormal = localNormal;
                    impulsePoints.Add(impulsePoint);
                }
            }

            // The loops run up to the current count, so the added ground point takes part in
            // pairing.
            for (int a = 0; a < impulsePoints.Count; a++)
            {
                ImpulsePoint impulsePoint1 = impulsePoints[a];
                localNormal1 = impulsePoint1.LocalNormal;
                
                // One-way tiles count every impulse directly, with no need for an opposing point,
                // and the dot value is fixed at -1.
                if (objectData.Tile.GibPreassureEnableOneWay)
                {
                    dotResult = -1;
                    forceImpulse = impulsePoint1.Impulse;
                    // A repeat hit from the same fixture replaces its earlier force with the
                    // larger value. For example forces 3 then 5 leave 5 in both sums, not 8.
                    if (m_gibForces.ContainsKey(impulsePoint1.OtherFixture))
                    {
                        forceImpulse = Math.Max(forceImpulse, m_gibForces[impulsePoint1.OtherFixture]);

                        //Remove the old impluse
                        totalPressure -= m_gibForces[impulsePoint1.OtherFixture];
                        totalPressure += forceImpulse;

                        mostSpikePressure -= m_gibForces[impulsePoint1.OtherFixture];
                        mostSpikePressure += forceImpulse;

                        m_gibForces[impulsePoint1.OtherFixture] = forceImpulse;
                    }
                    else
                    {
                        totalPressure += forceImpulse;
                        mostSpikePressure += forceImpulse;
                        m_gibForces.Add(impulsePoint1.OtherFixture, forceImpulse);
                    }
                }
                else
                {
                    // Every later point is paired with the current one. Only pairs whose local
                    // normals point against each other squeeze the object.
                    for (int b = a + 1; b < impulsePoints.Count; b++)
                    {
                        ImpulsePoint impulsePoint2 = impulsePoints[b];
                        localNormal2 = impulsePoint2.LocalNormal;

                        // Pairs where both other bodies are static are skipped, so resting between
                        // two pieces of static level geometry builds no pressure.
                        if (impulsePoint1.OtherFixture.GetBody().GetType() != BodyType.Static ||
                            impulsePoint2.OtherFixture.GetBody().GetType() != BodyType.Static)
                        {
                            // A negative dot product means the normals oppose. For example the
                            // normals (0,1) and (0,-1) give -1, the strongest squeeze.
                            dotResult = Vector2.Dot(localNormal1, localNormal2);
                            if (dotResult < 0)
                            {
                                if (objectData.IsPlayer)
                                {
                                    //For players it must be the center circle of the player
                                    if (impulsePoint1.Fixture.TileFixtureIndex != 0 || dotResult >= -0.3f)
                                    {
                                        continue;
                                    }

                                    // With the dot forced to -1, the full average impulse is used
                                    // whatever the angle.
                                    dotResult = -1; //Make friction results undirectional

                                    List<Body> bodyParts = impulsePoint1.OtherFixture.GetBody().GetConnectedWeldedBodies();
                                    Body mainPartBody = impulsePoint1.OtherFixture.GetBody();
                                    float mass = mainPartBody.GetMass();
                                    if (bodyParts != null)
                                    {
                                        for (int i = 0; i < bodyParts.Count; i++) { mass += bodyParts[i].GetMass(); }
                                    }

                                    // Mass includes every body welded to the other body. Lighter
                                    // objects still add to total pressure but not to spike
                                    // pressure, and one heavy object marks the frame as high
                                    // impact.
                                    countImpulseForSpikeTotal = Converter.ConvertMassBox2DToKG(mass) >= 99.0f; //Only take objects with a minimum mass into account for spike pressures.

                                    hasHighImpactImpulses |= countImpulseForSpikeTotal;

                                    // A dynamic object flagged to instagib players destroys the
                                    // player only when its normal points more than 0.6 along -Y in
                                    // the player's local frame. The normal must face the player
                                    // rather than land from above.
                                    if (impulsePoint1.OtherObject.InstaGibPlayer && mainPartBody.GetType() == BodyType.Dynamic && dotResult < -0.3f)
                                    {
                                        //If the player is supposed to get instagibbed we hit with a slightly higher force than expected.
                                        //If drops something on us we do need to ignore it, so it must be more 'in our face' than falling stuff.
                                        //The Y axis of the player is flipped so up is actually in the negative direction
                                        float dotNormalDown = Vector2.Dot(impulsePoint1.LocalNormal, -Vector2.UnitY);
                                        if (dotNormalDown > 0.6f)
                                        {
                                            objectData.Destroy();
                                        }
                                    }
                                }

                                // This is the mean of the two impulses scaled by the opposition.
                                // For example impulses 2 and 4 with dot -0.5 give (2 + 1) × 0.5 =
                                // 1.5.
                                forceImpulse = (impulsePoint1.Impulse + (impulsePoint2.Impulse - impulsePoint1.Impulse) * 0.5f) * -dotResult;
                                // As in the one-way branch, the larger force is kept per fixture
                                // and the sums swap the old value for the new one. Spike pressure
                                // is adjusted only for heavy enough objects.
                                if (m_gibForces.ContainsKey(impulsePoint1.OtherFixture))
                                {
                                    forceImpulse = Math.Max(forceImpulse, m_gibForces[impulsePoint1.OtherFixture]);

                                    //Remove the old impluse
                                    totalPressure -= m_gibForces[impulsePoint1.OtherFixture];
                                    totalPressure += forceImpulse;

                                    if (countImpulseForSpikeTotal)
                                    {
                                        mostSpikePressure -= m_gibForces[impulsePoint1.OtherFixture];
                                        mostSpikePressure += forceImpulse;
                                    }

                                    m_gibForces[impulsePoint1.OtherFixture] = forceImpulse;
                                }
                                else
                                {
                                    totalPressure += forceImpulse;
                                    if (countImpulseForSpikeTotal)
                                    {
                                        mostSpikePressure += forceImpulse;
                                    }
                                    m_gibForces.Add(impulsePoint1.OtherFixture, forceImpulse);
                                }
                            }
                        }
                    }
                }
            }

            //Handle total
            objectData.AddGibbFramePressure(totalPressure, m_gibbingCurrentFrameCounter);

            //Handle spike pressure on object
            if (objectData.Tile.GibPreassureSpike > 0 && mostSpikePressure > objectData.Tile.GibPreassureSpike)
            {
                // Spike gibbing takes precedence. Total pressure gibbing is checked only when the
                // spike test fails and compares the object's minimal recorded frame pressure, not
                // this frame's sum.
                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, String.Format("Gib.SPIKE on object {0}", objectData.ObjectID));
                m_gibbingObjectGroups.AddGibbObject(objectData, body, totalPressure, impulsePoints);
            }
            else if (    objectData.Tile.GibPreassureTotal > 0.0f 
                     && objectData.MinimalGibbPressure > objectData.Tile.GibPreassureTotal)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, String.Format("Gib.Preassure on object {0}", objectData.ObjectID));
                m_gibbingObjectGroups.AddGibbObject(objectData, body, totalPressure, impulsePoints);
            }

            //High impact hit detection (50% of total gibbing required)
            if (objectData.IsPlayer)
            {
                // Players can also gib from repeated heavy hits: a high impact pair this frame
                // plus recorded recent pressure above half the total threshold in kg. This can add
                // the same object to the groups a second time.
                if (hasHighImpactImpulses && objectData.MinimalGibbPressureLast12Frames > 0 &&
                    Converter.ConvertMassBox2DToKG(objectData.MinimalGibbPressureLast12Frames) > Converter.ConvertMassBox2DToKG(objectData.Tile.GibPreassureTotal) * 0.5f)
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Information, String.Format("Gib.Preassure last 20 frames on player {0}", objectData.ObjectID));
                    m_gibbingObjectGroups.AddGibbObject(objectData, body, totalPressure, impulsePoints);
                }
            }
        }

        #region WaterZones

        /// <summary>
        /// Gets or sets the water zones
        /// </summary>
        internal List<ObjectData> WaterZones { get; set; }
        /// <summary>
        /// Determines if the point is inside a waterzone
        /// </summary>
        /// <param name="box2DPoint"></param>
        /// <returns></returns>
        internal bool TestInsideWaterZone(Vector2 box2DPoint)
        {
            // Disposed zones are skipped, and only the fixture returned by GetFixtureList is
            // tested against the point, which is in Box2D units.
            foreach (ObjectData od in WaterZones)
            {
                if (!od.IsDisposed && od.Body.GetFixtureList().TestPoint(box2DPoint))
                { return true; }
            }
            return false;
        }

        #endregion

        #region Players

        internal void UpdatePlayerReceiveItem(int playerID, NetMessage.PlayerReceiveItem.Data itemData)
        {
            // Items for a player that does not exist yet are queued in arrival order and replayed
            // by CheckQueuedPlayerUpdates.
            Player p = GetPlayer(playerID);
            if (p != null)
            {
                p.ReceiveItem(itemData);
            }
            else
            {
                Queue<NetMessage.PlayerReceiveItem.Data> q = null;
                if (!m_queuedPlayerReceiveItemUpdates.TryGetValue(playerID, out q))
                { 
                    q = new Queue<NetMessage.PlayerReceiveItem.Data>();
                    m_queuedPlayerReceiveItemUpdates.Add(playerID, q);
                }
                q.Enqueue(itemData);
            }
        }

        internal void UpdatePlayerMetaData(NetMessage.PlayerUpdateMetaData.Data data)
        {
            // Unlike items, only the latest metadata is kept for an absent player. A newer message
            // replaces the queued one.
            Player p = GetPlayer(data.PlayerID);
            if (p != null)
            {
                p.UpdatePlayerMetaData(data);
            }
            else
            {
                if (m_queuedPlayerMetaDataUpdates.ContainsKey(data.PlayerID))
                {
                    m_queuedPlayerMetaDataUpdates[data.PlayerID] = data;
                }
                else
                {
                    m_queuedPlayerMetaDataUpdates.Add(data.PlayerID, data);
                }
            }
        }

        internal void CheckQueuedPlayerUpdates(Player player)
        {
            // Must be called once the player exists. Queued items are delivered in order, then the
            // queue entry is removed so they are not delivered again.
            int playerID = player.GetID();
            Queue<NetMessage.PlayerReceiveItem.Data> q = null;
            if (m_queuedPlayerReceiveItemUpdates.TryGetValue(playerID, out q))
            {
                while (q.Count > 0)
                {
                    player.ReceiveItem(q.Dequeue());
                }

                m_queuedPlayerReceiveItemUpdates.Remove(playerID);
            }

            //meta data updates
            if (m_queuedPlayerMetaDataUpdates.ContainsKey(playerID))
            {
                // The stored metadata message is applied once and then discarded.
                player.UpdatePlayerMetaData(m_queuedPlayerMetaDataUpdates[playerID]);
                m_queuedPlayerMetaDataUpdates.Remove(playerID);
            }
        }

        #endregion

        #region Camera

        /// <summary>
        /// Gets the current list of camerafocus objects
        /// </summary>
        internal List<ObjectData> CameraFocusObjects { get; private set; }

        /// <summary>
        /// Gets the current list of camerafocus points
        /// </summary>
        internal List<Tuple<Vector2, float>> CameraFocusPoints { get; private set; }

        /// <summary>
        /// Adds a new camera focus point
        /// </summary>
        /// <param name="worldPoint"></param>
        /// <param name="time"></param>
        internal void AddCameraFocusPoint(Vector2 worldPoint, float time) { CameraFocusPoints.Add(new Tuple<Vector2, float>(worldPoint, time)); }

        /// <summary>
        /// Adds a new camera focus object
        /// </summary>
        /// <param name="od"></param>
        public void AddCameraFocus(ObjectData od)
        {
            // Null and duplicate objects are ignored, but the server sync runs on every call.
            if (od != null && !CameraFocusObjects.Contains(od))
            { 
                CameraFocusObjects.Add(od);
            }
            SyncCameraFocusObjects();
        }

        /// <summary>
        /// Removes a camera focus object
        /// </summary>
        /// <param name="od"></param>
        public void RemoveCameraFocus(ObjectData od)
        {
            // Removing an object not in the list changes nothing, yet still triggers a sync.
            if (CameraFocusObjects.Contains(od))
            { 
                CameraFocusObjects.Remove(od);
            }
            SyncCameraFocusObjects();
        }

        /// <summary>
        /// Clears the current camerafocus
        /// </summary>
        public void ClearAllCameraFocus() 
        {
            CameraFocusObjects.Clear();
            SyncCameraFocusObjects();
        }

        /// <summary>
        /// Synchronizes camera focus objects
        /// </summary>
        private void SyncCameraFocusObjects()
        {
            // Only the server pushes focus changes through the object world data. On other owners
            // the list changes only locally.
            if (this.GameOwner == GameOwnerEnum.Server)
            {
                this.m_objectWorldData.SyncCameraFocusObjects();
            }
        }

        /// <summary>
        /// Updates the cameradata if needed. Call once per frame.
        /// </summary>
        public void CalculateCameraArea()
        {
            // Elapsed time uses the wall clock between calls, so a long pause between frames
            // produces one large step.
            float ms = (float)(DateTime.Now - m_lastCalculatedCameraAreaTime).TotalMilliseconds;
            // Before the first call the stored time is DateTime.MinValue, which would give a huge
            // interval, so it is replaced by zero.
            if (m_lastCalculatedCameraAreaTime == DateTime.MinValue)
            { 
                //First time, do not calculcate ms between
                ms = 0;
            }

            // Only the dynamic mode uses the elapsed time. Any mode value not listed here falls
            // through without changing the camera area.
            switch (m_cameraMode)
            {
                case CameraMode.Dynamic:
                    CalculateCameraAreaDynamic(ms);
                    break;
                case CameraMode.LockedOnPlayer:
                    CalculateCameraAreaLockedOnPlayer();
                    break;
                case CameraMode.Static:
                    CalculateCameraAreaStatic();
                    break;
            }

            // The time is stored after the calculation, so the next call measures from the end of
            // this one.
            m_lastCalculatedCameraAreaTime = DateTime.Now;
        }

        /// <summary>
        /// Updates the CameraArea. This is used when calculating the camera area dynamically.
        /// The AABB is extended in the direction the body is moving.
        /// </summary>
        /// <param name="aabb"></param>
        private void CalculateCameraAreaDynamicAdjustObjectAABB(ref AABB aabb, Body worldBody)
        {
            // A null body leaves the box unchanged. Otherwise the box grows ahead of the motion by
            // 0.4 of the velocity on each axis.
            if (worldBody != null)
            {
                Vector2 v = worldBody.GetLinearVelocity();
                // Moving right raises the upper X bound, and moving left lowers the lower X bound.
                // For example a velocity of -5 lowers it by 2.
                if (v.X > 0)
                {
                    aabb.upperBound.X += v.X * 0.4f;
                }
                else
                {
                    aabb.lowerBound.X += v.X * 0.4f;
                }

                // Only speeds beyond a dead zone change Y. Upward 13 gives (13 - 8) × 0.4 = 2, and
                // downward -11 gives (-11 + 6) × 0.4 = -2. Speeds from -6 to 8 leave Y unchanged.
                if (v.Y > 0)
                {
                    //We're in the air and moving up
                    aabb.upperBound.Y += (Math.Max((v.Y - 8) * 0.4f, 0.0f));
                }
                else
                {
                    //We're in the air and moving down
                    aabb.lowerBound.Y += (Math.Min((v.Y + 6) * 0.4f, 0.0f));
                }

            }
        }

        private void CalculateCameraAreaDynamicAdjustAABBInsideCameraBounds(ref AABB aabb)
        {
            // The world camera bounds are converted to Box2D units so they can be compared with
            // the box.
            Vector2 minCamBoundsB2D = Converter.ConvertWorldToBox2D(BoundsCamera.BottomLeft);
            Vector2 maxCamBoundsB2D = Converter.ConvertWorldToBox2D(BoundsCamera.TopRight);

            // Each bound is clamped on its own into the camera range, so a box fully outside
            // collapses onto the nearest edge. For example both X bounds below the minimum both
            // become the minimum.
            if (aabb.lowerBound.X < minCamBoundsB2D.X) { aabb.lowerBound.X = minCamBoundsB2D.X; }
            if (aabb.upperBound.X < minCamBoundsB2D.X) { aabb.upperBound.X = minCamBoundsB2D.X; }
            if (aabb.lowerBound.X > maxCamBoundsB2D.X) { aabb.lowerBound.X = maxCamBoundsB2D.X; }
            if (aabb.upperBound.X > maxCamBoundsB2D.X) { aabb.upperBound.X = maxCamBoundsB2D.X; }

            // The Y bounds are clamped the same way, with BottomLeft giving the minimum and
            // TopRight the maximum.
            if (aabb.lowerBound.Y < minCamBoundsB2D.Y) { aabb.lowerBound.Y = minCamBoundsB2D.Y; }
            if (aabb.upperBound.Y < minCamBoundsB2D.Y) { aabb.upperBound.Y = minCamBoundsB2D.Y; }
            if (aabb.lowerBound.Y > maxCamBoundsB2D.Y) { aabb.lowerBound.Y = maxCamBoundsB2D.Y; }
            if (aabb.upperBound.Y > maxCamBoundsB2D.Y) { aabb.upperBound.Y = maxCamBoundsB2D.Y; }
        }

        #endregion
    }
}
