/*
 * A sensor zone that, when not in edit mode and not running as a client, removes or destroys
 * objects that enter it. SensorBeginContact queues the ObjectData of each fixture it touches, and
 * UpdateObjectBeforeBox2DStep adds players with a positive RocketRideProjectileWorldID whose
 * bounding box overlaps the zone. The same update then drains the queue. With cleanGib set,
 * entries are removed outright, and the gib sound plays for players. Otherwise a player's ride
 * projectile is dealt with first and the object is destroyed. The queue is the only state shared
 * between the contact callback and the update, and Dispose clears it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Box2D.XNA;

using SFD.Objects;

namespace SFD.Objects
{
    public class ObjectGibZone : ObjectTransparent
    {
        /// <summary>
        /// Filled by contact callbacks and the rocket-rider check, then emptied in full on each
        /// pre-step update.
        /// </summary>
        private Queue<ObjectData> m_beginOverlapObjects = new Queue<ObjectData>();
        /// <summary>
        /// Chooses the branch in the update: Remove when true, Destroy when false.
        /// </summary>
        private bool m_cleanGib;

        public ObjectGibZone(ObjectDataStartParams startParams, bool cleanGib = false) : base(startParams, 0.5f)
        {
            m_cleanGib = cleanGib;
        }

        /// <summary>
        /// Called upon after the object self and other objects have been successfully created (eg. linking and mount points, etc)
        /// </summary>
        public override void Initialize()
        {
            // The zone is visible only in the editor.
            DoDraw = this.GameWorld.EditMode;

            // Updates are enabled only in play mode and off the client, so only that side
            // processes the queue.
            if (this.GameWorld.EditMode == false && GameOwner != GameOwnerEnum.Client)
            {
                EnableUpdateObject();
                m_beginOverlapObjects = new Queue<ObjectData>();
            }
        }

        public override void AfterResizeFixture()
        {
            // Making the fixture a sensor lets objects pass through and only raises contact
            // callbacks.
            Body.GetFixtureList().SetSensor(true);
        }

        public override void SensorBeginContact(Contact contact, Fixture fixture, Fixture otherFixture)
        {
            // Clients ignore contacts, matching the update being disabled there.
            if (GameOwner != GameOwnerEnum.Client)
            {
                if (otherFixture != null && otherFixture.GetUserData() != null)
                {
                    var objectData = ObjectData.Read(otherFixture);
                    if (objectData != null)
                    {
                        // The queue is recreated lazily because Dispose sets it to null.
                        if (m_beginOverlapObjects == null)
                        {
                            m_beginOverlapObjects = new Queue<ObjectData>();
                        }
                        m_beginOverlapObjects.Enqueue(objectData);
                    }
                }
            }
        }

        public override void UpdateObjectBeforeBox2DStep(float timestep)
        {
            if (GameOwner != GameOwnerEnum.Client)
            {
                // The zone's AABB is fetched at most once per update, and only when at least one
                // player has a positive RocketRideProjectileWorldID.
                AABB box2dAABB = new AABB();
                bool box2dAABBSet = false;

                foreach (SFD.Player player in this.GameWorld.Players)
                {
                    if (player.RocketRideProjectileWorldID > 0)
                    {
                        if (box2dAABBSet == false)
                        {
                            this.Body.GetFixtureList().GetAABB(out box2dAABB);
                            box2dAABBSet = true;
                        }

                        AABB playerAreaBox2D;
                        player.GetAABBWhole(out playerAreaBox2D);
                        // An overlap of the two bounding boxes is enough to queue the player here.
                        if (AABB.TestOverlap(ref playerAreaBox2D, ref box2dAABB)) //Was close enough for this to be worth a box2d test?
                        {
                            m_beginOverlapObjects.Enqueue(player.ObjectData);
                        }
                    }
                }

                if (m_beginOverlapObjects.Count > 0)
                {
                    while (m_beginOverlapObjects.Count > 0)
                    {
                        ObjectData objectData = m_beginOverlapObjects.Dequeue();
                        // Entries already terminating or disposed are skipped.
                        if (objectData.TerminationInitiated == false && objectData.IsDisposed == false)
                        {
                            if (m_cleanGib)
                            {
                                if (objectData.IsPlayer)
                                {
                                    Player player = (Player)objectData.InternalData;

                                    if (player != null && player.RocketRideProjectile != null)
                                    {
                                        // The ride projectile is removed before the player.
                                        player.RocketRideProjectile.Remove();
                                    }

                                    player.Remove();
                                }
                                else
                                {
                                    objectData.Remove();
                                }

                                if(objectData.IsPlayer)
                                { 
                                    // The gib sound plays only for players; other removed objects
                                    // are silent.
                                    SoundHandler.PlaySound("PlayerGib", this.GameWorld);
                                }
                            }
                            else
                            {
                                if (objectData.IsPlayer)
                                {
                                    Player player = (Player)objectData.InternalData;

                                    if (player != null && player.RocketRideProjectile != null)
                                    {
                                        SFD.Projectiles.Projectile proj = player.RocketRideProjectile;

                                        // A bazooka projectile explodes before it is removed, and
                                        // any other projectile type is only removed.
                                        if (proj != null && proj is SFD.Projectiles.ProjectileBazooka)
                                        {
                                            ((SFD.Projectiles.ProjectileBazooka)proj).GoKaboomy();
                                        }

                                        proj.Remove();
                                    }
                                }

                                // Every non-clean entry is destroyed, including players.
                                objectData.Destroy();
                            }
                        }
                    }
                }
            }
        }

        public override void Dispose()
        {
            // The queue is released only on the first Dispose, and the base Dispose runs every
            // time.
            if (IsDisposed == false)
            {
                if (m_beginOverlapObjects != null)
                {
                    m_beginOverlapObjects.Clear();
                    m_beginOverlapObjects = null;
                }
            }
            base.Dispose();
        }
    }
}
