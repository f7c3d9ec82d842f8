/*
 * Simulates fire as point nodes sorted into a sparse grid of 2.56-unit squares, along with the
 * objects whose fire values are being tracked, and turns contact with those nodes into fire damage
 * and ignition. AddFireNode and AddFireNodes create nodes and activate the square each falls in,
 * and StartTrackFireValues registers an object with its square. Each Update call then moves
 * tracked objects between squares and ages and moves nodes. It sticks flying nodes to blocking
 * fixtures found by at most one Box2D AABB query per active square, and collects per-object damage
 * rates in a dictionary rebuilt on every call. Fire damage and destruction are applied only when
 * the game owner is not Client, while effects are played only when it is not Server, and IDs of
 * removed nodes and untracked objects gather in two sets exposed for sync.
 */
using System;
using System.Collections.Generic;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD;
using SFD.Effects;

namespace SFD.Fire
{
    /// <summary>
    /// Owns all fire state for one GameWorld. Squares are created lazily and stay in m_fireSquares
    /// until Dispose, while m_activeFireSquares holds only those with IsActive set, which are the
    /// only squares Update visits.
    /// </summary>
    public class FireGrid
    {
        /// <summary>
        /// Scratch list refilled for each square in Update with the nodes that have no owner body
        /// after moving, so the blockFire tests look only at nodes still in flight; nodes are taken
        /// out of it as they attach.
        /// </summary>
        private List<FireNode> m_flyingFireNodes = new List<FireNode>(64);

        /// <summary>
        /// IDs of nodes that expired, fell below the world bounds or were merged; Update clears it
        /// at its start except on the server, where nothing in this class clears it.
        /// </summary>
        private HashSet<int> m_removedFireNodes;
        public HashSet<int> SyncRemovedFireNodes { get { return m_removedFireNodes; } }

        /// <summary>
        /// IDs of objects passed to StopTrackFireValues, cleared under the same rule as
        /// m_removedFireNodes.
        /// </summary>
        private HashSet<int> m_removedFireObjects;
        public HashSet<int> SyncRemovedFireObjects { get { return m_removedFireObjects; } }

        /// <summary>
        /// Every live node by FireID; the Dictionary.Add in AddFireNode throws on a repeated ID,
        /// and each removal path in Update also adds the ID to m_removedFireNodes.
        /// </summary>
        private Dictionary<int, FireNode> m_activeFireNodes;
        public Dictionary<int, FireNode> ActiveFireNodes { get { return m_activeFireNodes; } }

        private GameWorld m_gameWorld;

        /// <summary>
        /// Squares keyed by x * 100000 + y of their grid cell, e.g. cell (1, -1) gives key 99999.
        /// </summary>
        private Dictionary<int, FireSquare> m_fireSquares;
        private List<FireSquare> m_activeFireSquares;
        public List<FireSquare> ActiveFireSquares { get { return m_activeFireSquares; } }
        public Dictionary<int, FireSquare> FireSquares { get { return m_fireSquares; } }

        /// <summary>
        /// Per-query scratch lists: fixtures whose filter has blockFire, which catch flying nodes,
        /// and fixtures whose object can burn or take fire damage, which are tested for damage.
        /// </summary>
        private List<Fixture> m_checkBlockFireFixtures;
        private List<Fixture> m_checkFlammableFireFixtures;

        /// <summary>
        /// Objects whose fire values Update advances; each is also mapped in
        /// m_trackingObjectsFireSquare to the key of the square it was last placed in and listed in
        /// that square's TrackingObjects.
        /// </summary>
        private HashSet<ObjectData> m_trackingObjects;
        public HashSet<ObjectData> TrackingObjects { get { return m_trackingObjects; } }

        private Dictionary<ObjectData, int> m_trackingObjectsFireSquare;

        /// <summary>
        /// Per-object damage and ignite rates gathered during one Update, cleared at its start and
        /// applied multiplied by ms at its end. An object present here during a call counts as
        /// exposed and skips the cool-down logic.
        /// </summary>
        private Dictionary<ObjectData, FireNode.DamageValues> m_objectsToBurnWithFireNode;

        /// <summary>
        /// Source of IDs for nodes created through the four-argument AddFireNode.
        /// </summary>
        private IDCounter m_fireCounter;

        /// <summary>
        /// Only allocates empty collections; no square is active until a node is added or an object
        /// is tracked.
        /// </summary>
        public FireGrid(GameWorld gameWorld)
        {
            m_gameWorld = gameWorld;

            m_fireSquares = new Dictionary<int, FireSquare>();
            m_activeFireSquares = new List<FireSquare>(16);
            m_checkBlockFireFixtures = new List<Fixture>(64);
            m_checkFlammableFireFixtures = new List<Fixture>(64);

            m_trackingObjects = new HashSet<ObjectData>();
            m_trackingObjectsFireSquare = new Dictionary<ObjectData, int>();
            m_objectsToBurnWithFireNode = new Dictionary<ObjectData, FireNode.DamageValues>();

            m_fireCounter = new IDCounter(gameWorld.GameOwner);

            m_activeFireNodes = new Dictionary<int, FireNode>();
            m_removedFireNodes = new HashSet<int>();
            m_removedFireObjects = new HashSet<int>();
        }

        ~FireGrid()
        {
        }

        /// <summary>
        /// Registers an object so Update follows it across squares and burns or cools it; the
        /// object must have a Body. A second call for an object already in the set adds nothing to
        /// any square, since the Contains check guards the Dictionary.Add below, which would throw
        /// on a duplicate.
        /// </summary>
        public void StartTrackFireValues( ObjectData od )
        {
            if ( !od.TrackingFireValues )
            {
                od.TrackingFireValues = true;
                if ( m_gameWorld.GameOwner != GameOwnerEnum.Server )
                {
                    EffectHandler.PlayEffect( "FLST", od.GetWorldCenterPosition(), od.GameWorld, new object[] { od.ObjectID });
                }
            }
            
            if ( !m_trackingObjects.Contains( od ))
            {
                m_trackingObjects.Add( od );

                // The cell index truncates toward zero and then subtracts 1 for negative
                // coordinates: X = 3.0 gives 1.17, so 1, while X = -1.0 gives -0.39, truncated to
                // 0, then -1.
                int x = (int)( od.Body.GetPosition().X / 2.56f ) - ( od.Body.GetPosition().X < 0 ? 1 : 0 );
                int y = (int)( od.Body.GetPosition().Y / 2.56f ) - ( od.Body.GetPosition().Y < 0 ? 1 : 0 );
                int keyValue = x * 100000 + y;

                // Squares are created on first use and kept afterwards.
                if ( !m_fireSquares.ContainsKey( keyValue )) m_fireSquares.Add( keyValue, new FireSquare( m_gameWorld, x, y ));
                FireSquare fs = m_fireSquares[ keyValue ];

                fs.TrackingObjects.Add( od );
                m_trackingObjectsFireSquare.Add( od, keyValue );

                // Activating puts the square into the list Update iterates, even if it has no fire
                // nodes yet.
                if ( !fs.IsActive )
                {
                    fs.IsActive = true;
                    m_activeFireSquares.Add( fs );
                }
            }
        }

        /// <summary>
        /// Reverses StartTrackFireValues. The object must be tracked, because the indexer on
        /// m_trackingObjectsFireSquare throws KeyNotFoundException otherwise. Update calls this
        /// only after its loops over m_trackingObjects end, since removing from the HashSet inside
        /// a foreach over it would throw.
        /// </summary>
        public void StopTrackFireValues(ObjectData od)
        {
            od.TrackingFireValues = false;

            m_trackingObjects.Remove( od );

            int key = m_trackingObjectsFireSquare[ od ];

            FireSquare fs = m_fireSquares[ key ];

            fs.TrackingObjects.Remove( od );
            m_trackingObjectsFireSquare.Remove( od );

            // A square stays active while it holds nodes, tracked objects or nodes waiting to
            // enter it, and is dropped from the active list only when all three are empty.
            if (fs.FireNodes.Count <= 0 && fs.TrackingObjects.Count <= 0 && fs.TransitionFireNodes.Count <= 0 )
            {
                fs.IsActive = false;
                m_activeFireSquares.Remove( fs );
            }

            // The ID is queued for sync whether or not the object was disposed.
            SyncRemovedFireObjects.Add(od.ObjectID);
        }

        /// <summary>
        /// Advances the fire simulation by ms, the elapsed time in the same units as the 5000 and
        /// 1000 lifetime limits. The phases run in a fixed order. Tracked objects are re-sorted
        /// into squares first, so each square's query sees them in their current cell. Squares are
        /// processed next, and cool-down and damage are applied last, using what the square pass
        /// collected.
        /// </summary>
        public void Update( float ms )
        {
            float timeStep = ms;
            FireSquare fromSquare = null;
            FireSquare toSquare = null;
            FireNode fireNode = null;
            // Rates are gathered per call; any tracked object not in this dictionary at the end is
            // handled as not currently exposed.
            m_objectsToBurnWithFireNode.Clear();

            // Outside the server the sync sets are emptied at every call; on the server they keep
            // growing here.
            if (m_gameWorld.GameOwner != GameOwnerEnum.Server)
            {
                this.SyncRemovedFireNodes.Clear();
                this.SyncRemovedFireObjects.Clear();
            }

            
            // Disposed objects are only collected during the loop, because StopTrackFireValues
            // removes from m_trackingObjects and changing the set inside the foreach would throw.
            // The list is created lazily and reused by the burning phase at the end.
            List<ObjectData> removeStopTrackFireValues = null;
            //===== 1. UPDATE TRACKING OBJECTS ==============================================
            foreach ( ObjectData od in m_trackingObjects )
            {
                if (od.IsDisposed)
                {
                    if (removeStopTrackFireValues == null) removeStopTrackFireValues = new List<ObjectData>();
                    removeStopTrackFireValues.Add( od );
                }
                else
                {
                    // Every tracked object has an entry here, since StartTrackFireValues adds one
                    // together with the set entry.
                    int key = m_trackingObjectsFireSquare[ od ];
                    fromSquare = m_fireSquares[ key ];

                    // Same cell rounding as StartTrackFireValues.
                    int newx = (int)( od.Body.GetPosition().X / 2.56f ) - ( od.Body.GetPosition().X < 0 ? 1 : 0 );
                    int newy = (int)( od.Body.GetPosition().Y / 2.56f ) - ( od.Body.GetPosition().Y < 0 ? 1 : 0 );

                    // On a cell change the object joins the new square before leaving the old one,
                    // and the old square is deactivated only if nothing at all remains in it.
                    if (newx != fromSquare.KeyX || newy != fromSquare.KeyY)
                    {
                        int newKey = newx * 100000 + newy;

                        if ( !m_fireSquares.ContainsKey( newKey ))
                        {
                            m_fireSquares.Add( newKey, new FireSquare( m_gameWorld, newx, newy ));
                        }

                        toSquare = m_fireSquares[ newKey ];

                        toSquare.TrackingObjects.Add( od );

                        if ( !toSquare.IsActive )
                        {
                            toSquare.IsActive = true;
                            m_activeFireSquares.Add( toSquare );
                        }

                        // The stored key must follow the object, or StopTrackFireValues would look
                        // in the wrong square.
                        m_trackingObjectsFireSquare[ od ] = newKey;

                        fromSquare.TrackingObjects.Remove( od );
                        if ( fromSquare.FireNodes.Count <= 0 && fromSquare.TrackingObjects.Count <= 0 && fromSquare.TransitionFireNodes.Count <= 0 )
                        {
                            fromSquare.IsActive = false;
                            m_activeFireSquares.Remove( fromSquare );
                        }
                    }
                }
            }
            if (removeStopTrackFireValues != null)
            {
                for (int i = 0; i < removeStopTrackFireValues.Count; i++)
                {
                    StopTrackFireValues(removeStopTrackFireValues[i]);
                }
                removeStopTrackFireValues.Clear();
            }
            //===============================================================================

            //===== 2. UPDATE FIRE SQUARES ==================================================
            float blockFireCheckY = Converter.ConvertWorldToBox2D(m_gameWorld.BoundsWorld.Bottom);
            // blockFireCheckY, just above, is the bottom of the world bounds in Box2D units; nodes
            // below it are dropped in the tunnel phase. The loop reads Count on each pass, so
            // squares appended during it are processed in this same call. Each RemoveAt on the
            // active list is paired with squareIndex-- so the next square is not skipped.
            for ( int squareIndex = 0; squareIndex < m_activeFireSquares.Count; squareIndex++ )
            {
                fromSquare = m_activeFireSquares[ squareIndex ];

                // Add nodes that transitioned between squares into the regular fire node list
                if ( fromSquare.TransitionFireNodes.Count > 0 )
                {
                    // Merging before aging means a node that moved into a square later in the
                    // active list is stepped a second time within the same call, while one that
                    // moved into an earlier square waits for the next call.
                    fromSquare.FireNodes.AddRange( fromSquare.TransitionFireNodes );
                    fromSquare.TransitionFireNodes.Clear();
                }

                //====== FIRENODES =============================================================
                m_flyingFireNodes.Clear();

                // Starts as a default box and is set from the node at j == 0; with no nodes, the
                // burning tracked objects below seed it instead.
                AABB combinedAABB = new AABB();

                // Loop through and update fire nodes and collect flying nodes
                for ( int j = 0; j < fromSquare.FireNodes.Count; j++ )
                {
                    fireNode = fromSquare.FireNodes[ j ];

                    // Lifetime grows by the step on every call; above 5000 the node is removed,
                    // and above 1000 its IgnoreBodyId is cleared.
                    fireNode.Lifetime += timeStep;

                    if (fireNode.CloudsToIgnoreTime > 0)
                    {
                        // Counts down the window opened when a node passes through a cloud,
                        // floored at 0.
                        fireNode.CloudsToIgnoreTime -= timeStep;
                        if (fireNode.CloudsToIgnoreTime < 0) fireNode.CloudsToIgnoreTime = 0;
                    }

                    // Expiry takes the node out of the active map and its square, queues its ID
                    // for sync and sets Removed, while j-- keeps the index on the node that moved
                    // into the freed slot. If the square is left empty it is deactivated, but
                    // processing of this square continues.
                    if ( fireNode.Lifetime > 5000 )
                    {
                        m_activeFireNodes.Remove( fireNode.FireID );
                        fromSquare.FireNodes.RemoveAt( j );

                        m_removedFireNodes.Add( fireNode.FireID );

                        fireNode.Removed = true;

                        j--;

                        if ( fromSquare.FireNodes.Count <= 0 && fromSquare.TrackingObjects.Count <= 0 )
                        {
                            fromSquare.IsActive = false;
                            m_activeFireSquares.RemoveAt( squareIndex );
                            squareIndex--;
                        }
                        continue;
                    }
                    else
                    {
                        if ( fireNode.Lifetime > 1000 )
                        {
                            // After 1000 the node no longer skips the body whose ID is stored in
                            // IgnoreBodyId.
                            fireNode.IgnoreBodyId = 0;
                        }

                        // Track node on body
                        if ( fireNode.OwnerBody != null )
                        {
                            // If the owner is gone the node becomes a flying Default node again
                            // and goes through the flying branch below in the same step.
                            if ( fireNode.OwnerObject.IsDisposed )
                            {
                                fireNode.OwnerBody = null;
                                fireNode.OwnerObject = null;
                                fireNode.SlowingDown = false;
                                fireNode.Type = FireNodeTypeEnum.Default;
                            }
                            else
                            {
                                // An attached node is carried by its body, taking its position
                                // from the stored local point and its velocity from the body's
                                // velocity at that point. The owner is registered with this node's
                                // values only if no other node registered it this call, so the
                                // first attached node met wins.
                                fireNode.LastPosition = fireNode.Position;
                                fireNode.Position = fireNode.OwnerBody.GetWorldPoint( fireNode.OwnerBodyPosition );
                                fireNode.Velocity = fireNode.OwnerBody.GetLinearVelocityFromLocalPoint( fireNode.OwnerBodyPosition );

                                if ( !m_objectsToBurnWithFireNode.ContainsKey( fireNode.OwnerObject ) )
                                {
                                    m_objectsToBurnWithFireNode.Add( fireNode.OwnerObject, new FireNode.DamageValues( fireNode ) );
                                }
                            }
                        }

                        // Update flying nodes
                        if ( fireNode.OwnerBody == null )
                        {
                            // Damping is scaled so a 41.666 step applies SlowFactor once. With
                            // SlowFactor.X = 0.9, a 20.833 step gives factor 0.5 and multiplier
                            // 0.95, while an 83.33 step gives 0.8, which Math.Max raises to 0.9,
                            // so one call never damps below SlowFactor.
                            float progressFactor = timeStep / 41.666f;
                            float slowFactorX = (float)Math.Max(fireNode.SlowFactor.X, 1 - (1 - fireNode.SlowFactor.X) * progressFactor);
                            fireNode.Velocity.X *= slowFactorX;

                            // Slowing nodes are damped on both axes and feel no gravity; once
                            // speed drops to 2 or below they switch to Default and start falling.
                            if (fireNode.SlowingDown)
                            {
                                float slowFactorY = (float)Math.Max(fireNode.SlowFactor.Y, 1 - (1 - fireNode.SlowFactor.Y) * progressFactor);
                                fireNode.Velocity.Y *= slowFactorY;
                                if ( fireNode.Velocity.Length() <= 2)
                                {
                                    fireNode.SlowingDown = false;
                                    fireNode.Type = FireNodeTypeEnum.Default;
                                }
                            }
                            else
                            {
                                // Gravity grows with the step: a 16 step lowers Velocity.Y by
                                // 0.16.
                                fireNode.Velocity.Y -= 0.01f * timeStep;
                            }

                            // Velocity is scaled by 0.001 of the step, so 5 per second over a 16
                            // step moves 0.08. LastPosition keeps the start of the segment that
                            // the raycasts below test.
                            fireNode.LastPosition = fireNode.Position;
                            fireNode.Position += fireNode.Velocity * timeStep * 0.001f;
                            m_flyingFireNodes.Add( fireNode );
                        }
                        
                        // Combine the Box2d AABB's of all the nodes
                        if (j == 0)
                        {
                            // The box covers both the old and new point of every node, attached or
                            // flying, so the query finds fixtures crossed during the step.
                            combinedAABB.lowerBound.X = (float)Math.Min(fireNode.Position.X, fireNode.LastPosition.X);
                            combinedAABB.lowerBound.Y = (float)Math.Min(fireNode.Position.Y, fireNode.LastPosition.Y);
                            combinedAABB.upperBound.X = (float)Math.Max(fireNode.Position.X, fireNode.LastPosition.X);
                            combinedAABB.upperBound.Y = (float)Math.Max(fireNode.Position.Y, fireNode.LastPosition.Y);
                        }
                        else
                        {
                            combinedAABB.lowerBound.X = (float)Math.Min(combinedAABB.lowerBound.X, (float)Math.Min(fireNode.Position.X, fireNode.LastPosition.X));
                            combinedAABB.lowerBound.Y = (float)Math.Min(combinedAABB.lowerBound.Y, (float)Math.Min(fireNode.Position.Y, fireNode.LastPosition.Y));
                            combinedAABB.upperBound.X = (float)Math.Max(combinedAABB.upperBound.X, (float)Math.Max(fireNode.Position.X, fireNode.LastPosition.X));
                            combinedAABB.upperBound.Y = (float)Math.Max(combinedAABB.upperBound.Y, (float)Math.Max(fireNode.Position.Y, fireNode.LastPosition.Y));
                        }
                    }
                }
                //===============================================================================

                //====== QUERY AABB =============================================================
                bool first = true;

                // Combine tracking object AABB's with the combined fire node AABB
                for ( int j = 0; j < fromSquare.TrackingObjects.Count; j++ )
                {
                    ObjectData od = fromSquare.TrackingObjects[ j ];

                    // Only burning objects widen the box, so the query also finds fixtures they
                    // can spread to.
                    if (od.Fire.IsBurning)
                    {
                        // With no nodes, the first burning object's box seeds combinedAABB, since
                        // combining into the default box at the origin would stretch the result
                        // toward it.
                        if ( first && fromSquare.FireNodes.Count == 0 )
                        {
                            od.Body.GetAABB( ref combinedAABB );
                            first = false;
                        }
                        else
                        {
                            AABB objectAABB = new AABB(); //Use local variable!
                            od.Body.GetAABB(ref objectAABB);
                            combinedAABB.Combine( ref combinedAABB, ref objectAABB );
                        }
                    }
                }

                // The world is queried only when something here can spread fire, and the 0.2
                // growth matches the 0.2 margins used by the tests below.
                if ( fromSquare.FireNodes.Count > 0 || fromSquare.CheckContainsBurningTrackingObject() )
                {
                    combinedAABB.Grow( 0.2f );
                    m_checkBlockFireFixtures.Clear();
                    m_checkFlammableFireFixtures.Clear();

                    Filter fixtureFilter;
                    ObjectData od = null;
                    // The callback sorts each non-sensor fixture that has user data into the two
                    // scratch lists, and a fixture can land in both; returning true lets Box2D
                    // keep reporting every overlapping fixture.
                    m_gameWorld.GetActiveWorld.QueryAABB( ( Fixture queryFixture ) =>
                    {
                        //We don't want sensors
						if (queryFixture.GetUserData() != null && !queryFixture.IsSensor())
						{
                            //Check block fire
                            queryFixture.GetFilterData(out fixtureFilter); //Use local variable!
                            if (fixtureFilter.blockFire)
                            {
                                m_checkBlockFireFixtures.Add( queryFixture );
                            }

							//Check flammable fire
							od = ObjectData.Read( queryFixture );
							// An object qualifies if it can either burn or take fire damage; the
							// node test below accepts both kinds, while spreading from burning
							// objects needs both flags.
							if ( od.CanTakeFireDamage || od.CanBurn )
							{
								m_checkFlammableFireFixtures.Add( queryFixture );
							}
						}
						return true; // Continue collecting fixtures
                    }, ref combinedAABB );

                    Fixture fixture = null;
                    // Attaching only concerns flying nodes; without any, the blockFire list goes
                    // unused in this pass.
                    if ( m_flyingFireNodes.Count > 0 )
                    {
                        bool isIntersecting = false;
                        bool raycastHit = false;
                        RayCastInput raycastInput = new RayCastInput();
                        raycastInput.maxFraction = 1.0f;

                        // Check intersection between fire node path and blockFire fixtures
                        for ( int j = 0; j < m_checkBlockFireFixtures.Count; j++ )
                        {
                            // Fixtures form the outer loop, so when a node crosses several
                            // blockers, the first fixture in query order that hits it takes it,
                            // and later fixtures no longer see it.
                            fixture = m_checkBlockFireFixtures[ j ];

                            for ( int i = 0; i < m_flyingFireNodes.Count; i++ )
                            {
                                fireNode = m_flyingFireNodes[ i ];

                                // This class sets IgnoreBodyId only to 0, at creation and after
                                // 1000 of lifetime.
                                if ( fireNode.IgnoreBodyId == fixture.GetBody().BodyID ) continue;

                                // Nodes on their first step test the whole path from
                                // TunnelingPosition, so the cheap end-point box test with a 0.2
                                // margin is applied only to the others.
                                if ( !fireNode.CheckTunneling )
                                {
                                    AABB fixtureAABB;
                                    fixture.GetAABB(out fixtureAABB);
                                    if (!fixtureAABB.Contains(ref fireNode.Position, 0.2f)) //Use local variable!
                                    {
                                        continue;
                                    }
                                }
                                
                                // Clouds work one way: a node still slowing down or inside its
                                // ignore window passes, and so does any node moving along the
                                // cloud's world normal. With normal (0, 1), velocity (0, -3) gives
                                // a dot product of -1 and is tested, while (0, 3) gives 1 and
                                // passes. A zero velocity normalizes to NaN, so UnitY is used
                                // instead.
                                if ( fixture.IsCloud())
								{
                                    if ( fireNode.SlowingDown || fireNode.CloudsToIgnoreTime > 0 )
                                    {
                                        continue;
                                    }

                                    Vector2 fixtureNormal = fixture.GetCloudWorldNormal();
                                    
                                    Vector2 directionNormalized = Vector2.Normalize(fireNode.Velocity);
                                    if (!MathUtils.IsValid(directionNormalized)) directionNormalized = Vector2.UnitY;
                                    
                                    if (Vector2.Dot(fixtureNormal, directionNormalized) > 0)
                                    {
                                        continue;
                                    }
								}

                                // The ray runs from the node's previous point, or from its tunnel
                                // check point on the first step, to its current point.
                                raycastInput.p1 = fireNode.CheckTunneling ? fireNode.TunnelingPosition : fireNode.LastPosition;
                                raycastInput.p2 = fireNode.Position;

                                // Containment is tested separately so a node already inside a
                                // shape still attaches when the ray reports no hit.
                                isIntersecting = fixture.TestPoint( fireNode.Position );

                                // For a node already inside, p1 is moved one unit back along its
                                // velocity relative to the body, so the ray can enter the shape
                                // from outside and report a surface normal. A zero relative
                                // velocity normalizes to NaN, and p1 is then left unchanged.
                                if ( isIntersecting && !fireNode.CheckTunneling )
                                {
                                    Vector2 direction = fireNode.Velocity - fixture.GetBody().GetLinearVelocityFromWorldPoint( fireNode.Position );
                                    direction.Normalize();

                                    if (MathUtils.IsValid(direction)) raycastInput.p1 = raycastInput.p2 - direction;
                                }

                                raycastHit = fixture.RayCast( out RayCastOutput raycastOutput, ref raycastInput );

                                // A hit or containment attaches the node, unless this is a cloud
                                // and the node has cloud passes left. In that case one pass is
                                // used up and a 30 window opens, during which the cloud branch
                                // above skips the node.
                                if ( raycastHit || isIntersecting )
                                {
                                    if ( fireNode.CloudsToIgnore > 0 && fixture.IsCloud() )
                                    {
                                        fireNode.CloudsToIgnore--;
                                        fireNode.CloudsToIgnoreTime = 30f;
                                        continue;
                                    }
                                    fireNode.OwnerBody = fixture.GetBody();
                                    fireNode.OwnerObject = ObjectData.Read( fixture );
                                    // The attach point is stored in body-local coordinates so the
                                    // node rides along on later steps; without a ray hit, the
                                    // current position and a UnitY normal are used.
                                    fireNode.OwnerBodyPosition = raycastHit ? fireNode.OwnerBody.GetLocalPoint( raycastInput.GetHitPosition( raycastOutput.fraction )) : fireNode.OwnerBody.GetLocalPoint( fireNode.Position );
                                    fireNode.OwnerBodyLocalNormal = raycastHit ? raycastOutput.normal : Vector2.UnitY;

                                    fireNode.SlowingDown = false;
                                    fireNode.Type = FireNodeTypeEnum.Default;

                                    // Removed here from the flying list only, and i-- keeps the
                                    // index on the next flying node.
                                    m_flyingFireNodes.RemoveAt( i ); i--;

                                    // Outside the client, a node accepted by CheckMergeFireNode is
                                    // retired from the active map and queued for sync.
                                    if ( m_gameWorld.GameOwner != GameOwnerEnum.Client && fromSquare.CheckMergeFireNode( fireNode ) )
                                    {
                                        m_activeFireNodes.Remove( fireNode.FireID );
                                        m_removedFireNodes.Add( fireNode.FireID );
                                        fireNode.Removed = true;
                                    }
                                }
                            }
                        }
                    }

                    // Loop through possible fire causing fixtures
                    if ( m_gameWorld.GameOwner != GameOwnerEnum.Client )
                    {
                        // Check if fire nodes are near burnable objects
                        if ( fromSquare.FireNodes.Count > 0 )
                        {
                            // Every node in the square, attached or flying, is tested against
                            // every flammable fixture, first with a 0.2 box test and then by
                            // distance from the shape's edge in body-local space.
                            for ( int j = 0; j < m_checkFlammableFireFixtures.Count; j++ )
                            {
                                fixture = m_checkFlammableFireFixtures[ j ];

                                od = ObjectData.Read( fixture );

                                for ( int i = 0; i < fromSquare.FireNodes.Count; i++ )
                                {
                                    fireNode = fromSquare.FireNodes[ i ];

                                    AABB fixtureAABB;
                                    fixture.GetAABB(out fixtureAABB);
                                    if (!fixtureAABB.Contains(ref fireNode.Position, 0.2f)) continue; //Use local variable!

                                    // If the object already has values this call, the node is used
                                    // only when HasLowerValues reports true for it.
                                    if ( m_objectsToBurnWithFireNode.ContainsKey( od ))
                                    {
                                        FireNode.DamageValues dv = m_objectsToBurnWithFireNode[ od ];
                                        if ( !dv.HasLowerValues( fireNode ) ) continue;
                                    }

                                    // A node younger than 500 with a PlayerOwnerId matching the
                                    // player it touches is skipped; the random offset AddFireNode
                                    // adds to Lifetime shortens this window.
                                    if ( !(fireNode.Lifetime < 500 && fireNode.PlayerOwnerId != 0 && od.IsPlayer && ((Player)od.InternalData).GetID() == fireNode.PlayerOwnerId ) )
                                    {
                                        Vector2 localPoint = fixture.GetBody().GetLocalPoint( fireNode.Position );
                                        float distanceFromEdge = fixture.GetShape().ComputeDistanceToEdge( localPoint );

                                        // Within 0.2 of the edge, the object is added with this
                                        // node's values, or SetMaxValues merges them into its
                                        // existing entry.
                                        if ( distanceFromEdge <= 0.2f )
                                        {
                                            if ( !m_objectsToBurnWithFireNode.ContainsKey( od ))
                                            {
                                                m_objectsToBurnWithFireNode.Add( od, new FireNode.DamageValues( fireNode ));
                                            }
                                            else
                                            {
                                                FireNode.DamageValues dv = m_objectsToBurnWithFireNode[ od ];
                                                dv.SetMaxValues( fireNode );
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Check if tracked objects are near burnable objects
                        if ( fromSquare.TrackingObjects.Count > 0 )
                        {
                            // Spreading compares every fixture of each burning tracked object with
                            // each flammable fixture using Box2D's GJK distance at the bodies'
                            // current transforms.
                            ObjectData object1 = null;
                            Body body1 = null;
                            Body body2 = null;
                            DistanceInput distanceInput = new DistanceInput();

                            for ( int i = 0; i < fromSquare.TrackingObjects.Count; i++ )
                            {
                                object1 = fromSquare.TrackingObjects[ i ];

                                if ( !object1.Fire.IsBurning ) continue;

                                for ( int j = 0; j < m_checkFlammableFireFixtures.Count; j++ )
                                {
                                    fixture = m_checkFlammableFireFixtures[ j ];

                                    od = ObjectData.Read( fixture );

                                    // Check to spread fire
                                    if ( od.CanBurn && od.CanTakeFireDamage )
                                    {
                                        // An object that already has values is tested only if
                                        // HasLowerValues reports them below the spread values 0.02
                                        // and 0.01.
                                        if ( m_objectsToBurnWithFireNode.ContainsKey( od ))
                                        {
                                            if ( !m_objectsToBurnWithFireNode[ od ].HasLowerValues( 0.02f, 0.01f )) continue;
                                        }

                                        body2 = fixture.GetBody();
                                        body1 = object1.Body;

                                        for (Fixture f1 = body1.GetFixtureList(); f1 != null; f1 = f1.GetNext())
                                        {
                                            body1.GetTransform(out var transform); //Use local variable!
                                            distanceInput.transformA = transform;
                                            distanceInput.proxyA.Set( f1.GetShape() );

                                            body2.GetTransform(out transform); //Use local variable!
                                            distanceInput.transformB = transform;
                                            distanceInput.proxyB.Set( fixture.GetShape() );

                                            Distance.ComputeDistance(out var output, out var simplexCache, ref distanceInput); //Use local variable!

                                            // Within 0.2 the target gets the fixed spread values
                                            // 0.02 and 0.01, and the break stops testing further
                                            // fixtures of the burning body against this target.
                                            if ( output.distance <= 0.2f )
                                            {
                                                if ( !m_objectsToBurnWithFireNode.ContainsKey( od ))
                                                {
                                                    m_objectsToBurnWithFireNode.Add( od, new FireNode.DamageValues( 0.02f, 0.01f ));
                                                }
                                                else
                                                {
                                                    FireNode.DamageValues dv = m_objectsToBurnWithFireNode[ od ];
                                                    dv.SetMaxValues( 0.02f, 0.01f );
                                                }

                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                //===============================================================================

                //====== RESOLVE TUNNELS ========================================================
                for ( int i = 0; i < fromSquare.FireNodes.Count; i++ )
                {
                    // CheckTunneling is cleared for every node still listed, so the path from the
                    // tunnel check point is tested only on a node's first step.
                    fireNode = fromSquare.FireNodes[ i ];
                    fireNode.CheckTunneling = false;

                    // A node below the bottom of the world bounds is retired the same way as an
                    // expired one.
                    if ( fireNode.Position.Y < blockFireCheckY )
                    {
                        m_activeFireNodes.Remove( fireNode.FireID );
                        fromSquare.FireNodes.RemoveAt( i );

                        m_removedFireNodes.Add( fireNode.FireID );
                        fireNode.Removed = true;

                        i--;

                        if ( fromSquare.FireNodes.Count <= 0 && fromSquare.TrackingObjects.Count <= 0 )
                        {
                            fromSquare.IsActive = false;
                            m_activeFireSquares.RemoveAt( squareIndex );
                            squareIndex--;
                        }
                        continue;
                    }

                    // Check node for moving out of square
                    int newx = (int)( fireNode.Position.X / 2.56f ) - ( fireNode.Position.X < 0 ? 1 : 0 );
                    // Same cell rounding as for tracked objects.
                    int newy = (int)( fireNode.Position.Y / 2.56f ) - ( fireNode.Position.Y < 0 ? 1 : 0 );

                    if (newx != fromSquare.KeyX || newy != fromSquare.KeyY)
                    {
                        int newKey = newx * 100000 + newy;

                        if ( !m_fireSquares.ContainsKey( newKey ))
                        {
                            m_fireSquares.Add( newKey, new FireSquare( m_gameWorld, newx, newy ));
                        }

                        toSquare = m_fireSquares[ newKey ];

                        // The node goes into the target's transition list rather than its node
                        // list, and is merged when that square is next processed.
                        toSquare.TransitionFireNodes.Add( fireNode );

                        if ( !toSquare.IsActive )
                        {
                            toSquare.IsActive = true;
                            m_activeFireSquares.Add( toSquare );
                        }

                        fromSquare.FireNodes.RemoveAt( i );
                        i--;

                        if ( fromSquare.FireNodes.Count <= 0 && fromSquare.TrackingObjects.Count <= 0 )
                        {
                            fromSquare.IsActive = false;
                            m_activeFireSquares.RemoveAt( squareIndex ); squareIndex--;
                        }
                        continue;
                    }
                }
                //===============================================================================
            }
            //===============================================================================

            //====== START/STOP OBJECTS BURNING =============================================
            if ( m_trackingObjects.Count > 0 )
            {
                // Only objects not exposed during this call run the cool-down; exposed ones are
                // handled by the damage loop further down.
                foreach ( ObjectData od in m_trackingObjects )
                {
                    // Object should not be on fire at this time, check burntime and damage
                    if ( !m_objectsToBurnWithFireNode.ContainsKey( od ) )
                    {
                        // Disposed objects are queued for StopTrackFireValues, as in phase 1.
                        if (od.IsDisposed)
                        {
                            if (removeStopTrackFireValues == null) removeStopTrackFireValues = new List<ObjectData>();
                            removeStopTrackFireValues.Add( od );
                        }
                        else if ( od.Fire.BurnTime > 0 )
                        {
                            // A burning object takes 0.01 fire damage per unit of ms, so 0.16 for
                            // a 16 step, and only outside the client.
                            if ( m_gameWorld.GameOwner != GameOwnerEnum.Client )
                            {
                                od.TakeFireDamage( 0.01f * ms, 0 );
                            }

                            // BurnTime counts down only for objects lacking CanTakeFireDamage or
                            // CanBurn; objects with both flags keep their BurnTime here.
                            bool skipUpdateBurntime = ( od.CanTakeFireDamage && od.CanBurn );
                            if ( !skipUpdateBurntime )
                            {
                                od.Fire.BurnTime -= ms;
                            }

                            if ( od.Fire.BurnTime <= 0 )
                            {
                                od.Fire.BurnTime = 0;
                                // When burning ends, IgnitionValue is set one below the material's
                                // fire threshold minus one decay step. With threshold T and a 16
                                // step it becomes T - 1 - 0.32, and the branch below then lowers
                                // it by 0.32 per such step.
                                od.Fire.IgnitionValue = od.Tile.Material.Resistance.Fire.Threshold - 1f - 0.02f * ms;
                            }

                            // Destruction from burn damage happens outside the client only.
                            if ( m_gameWorld.GameOwner != GameOwnerEnum.Client && od.Health.CurrentValue <= 0 )
                            {
                                od.Destroy();
                            }
                        }
                        else
                        {
                            // A non-burning object lets ignition decay by 0.02 per unit of ms and
                            // smoke by ms, both floored at 0; once both reach 0 it is queued for
                            // StopTrackFireValues.
                            if ( od.Fire.IgnitionValue > 0 )
                            {
                                od.Fire.IgnitionValue -= 0.02f * ms;
                                if ( od.Fire.IgnitionValue < 0 ) od.Fire.IgnitionValue = 0;
                            }

                            if (od.Fire.SmokeTime > 0)
                            {
                                od.Fire.SmokeTime -= ms;
                                if (od.Fire.SmokeTime < 0) od.Fire.SmokeTime = 0;
                            }

                            // Object is on fire through other means and firenode is no longer in the area, stop
                            if ( od.Fire.SmokeTime <= 0 && od.Fire.IgnitionValue <= 0)
                            {
                                if (removeStopTrackFireValues == null) removeStopTrackFireValues = new List<ObjectData>();
                                removeStopTrackFireValues.Add( od );
                            }
                        }
                    }
                }
                
                // Deferred for the same reason as in phase 1; the list was cleared there, so it
                // holds only entries from this loop.
                if (removeStopTrackFireValues != null)
                {
                    for (int i = 0; i < removeStopTrackFireValues.Count; ++i)
                    {
                        StopTrackFireValues(removeStopTrackFireValues[i]);
                    }
                    removeStopTrackFireValues.Clear();
                }

            }

            // Create fire on objects with burnable fixtures near firenodes
            if ( m_gameWorld.GameOwner != GameOwnerEnum.Client )
            {
                // Each exposed object receives its rates times ms, e.g. damage 0.02 over a 16 step
                // gives 0.32. An object that gained ignition starts tracking so later calls burn
                // or cool it, and one at zero health is destroyed.
                if ( m_objectsToBurnWithFireNode.Keys.Count > 0)
                {
                    foreach ( KeyValuePair<ObjectData, FireNode.DamageValues> pair in m_objectsToBurnWithFireNode )
                    {
                        ObjectData od = pair.Key;
                        od.TakeFireDamage( pair.Value.Damage * ms, pair.Value.IgniteValue * ms );

                        if ( od.Fire.IgnitionValue > 0 && !od.TrackingFireValues )
                        {
                            od.StartTrackingFireValues();
                        }

                        if ( od.Health.CurrentValue <= 0 )
                        {
                            od.Destroy();
                        }
                    }
                }
            }
            //===============================================================================
        }

        /// <summary>
        /// Adds no extra velocity.
        /// </summary>
        public void AddFireNodes( Vector2 position, float velocity, float randomVelocity, int nodes, FireNodeTypeEnum type )
        {
            AddFireNodes( position, velocity, randomVelocity, nodes, type, Vector2.Zero );
        }

        /// <summary>
        /// Spawns nodes evenly around a full circle, since PI / (nodes / 2) * i equals 2 * PI * i /
        /// nodes; with 4 nodes the angles are 0, 90, 180 and 270 degrees. Each speed is velocity
        /// plus a random part up to randomVelocity, and up to 0.5 more is subtracted from Y. With
        /// nodes at 0 nothing is created.
        /// </summary>
        public void AddFireNodes( Vector2 position, float velocity, float randomVelocity, int nodes, FireNodeTypeEnum type, Vector2 extraVelocity )
        {
            for ( int i = 0; i < nodes; i++ )
            {
                float rad = (((float)Math.PI / ((float)nodes / 2)) * i);
                float speed = velocity + Constants.RANDOM.NextFloat() * randomVelocity;
                Vector2 v = new Vector2((float)Math.Cos(rad) * speed, (float)Math.Sin(rad) * speed - (Constants.RANDOM.NextFloat() * 0.5f));

                // Each node starts 0.16 out along its direction while its tunnel check begins at
                // the shared centre, so its first-step ray catches blockers between the centre and
                // the spawn point. extraVelocity is added afterwards and does not change that
                // offset.
                FireNode f = AddFireNode( position, position + Vector2.Normalize( v ) * 0.16f, v, type );
                f.Velocity += extraVelocity;
            }
        }

        /// <summary>
        /// Gives the node a fresh ID from the counter and uses its position as the start position.
        /// </summary>
        public FireNode AddFireNode(Vector2 tunnelCheckPosition, Vector2 position, Vector2 velocity, FireNodeTypeEnum type)
        {
            return this.AddFireNode(tunnelCheckPosition, position, position, velocity, type, this.m_fireCounter.NextID());
        }

        /// <summary>
        /// Places the node in the square containing position, activating that square, and registers
        /// it under fireID; the Dictionary.Add below throws if fireID is already active.
        /// </summary>
        public FireNode AddFireNode( Vector2 tunnelCheckPosition, Vector2 position, Vector2 startPosition, Vector2 velocity, FireNodeTypeEnum type, int fireID )
        {
            FireSquare fs = null;

            int x = (int)( position.X / 2.56f ) - ( position.X < 0 ? 1 : 0 );
            int y = (int)( position.Y / 2.56f ) - ( position.Y < 0 ? 1 : 0 );

            int keyValue = x * 100000 + y;
            
            if ( !m_fireSquares.ContainsKey( keyValue )) m_fireSquares[ keyValue ] = new FireSquare( m_gameWorld, x, y );
            fs = m_fireSquares[ keyValue ];
            
            if ( !fs.IsActive )
            {
                fs.IsActive = true;
                m_activeFireSquares.Add( fs );
            }

            // New nodes start slowing down with the tunneling check on, so their first step tests
            // the path from tunnelCheckPosition and they are damped instead of falling.
            FireNode fireNode = new FireNode();
            fireNode.RandomizeCloudFallthrough();

            fireNode.FireID = fireID;
            fireNode.SlowingDown = true;
            fireNode.Type = type;
            fireNode.Position = position;
            fireNode.LastPosition = position;
            fireNode.TunnelingPosition = tunnelCheckPosition;
            fireNode.StartPosition = startPosition;
            fireNode.CheckTunneling = true;
            fireNode.Velocity = velocity;

            // Increase lifetime (time where fire is off existence)
            fireNode.Lifetime += Constants.RANDOM.NextFloat() * 400f;

            // The random offset above brings each node up to 400 closer to the 5000 limit, so
            // nodes from one burst expire at different times.
            fireNode.IgnoreBodyId = 0;
            fireNode.Removed = false;
            fireNode.LastUpdateServerIndex = 0;
            
            fs.FireNodes.Add( fireNode );

            // Registered by ID so sync and the removal paths in Update can find the node.
            m_activeFireNodes.Add(fireNode.FireID, fireNode);

            if ( m_gameWorld.GameOwner != GameOwnerEnum.Server )
            {
                EffectHandler.PlayEffect( "FND", Vector2.Zero, m_gameWorld, new object[] { fireNode.FireID } );
            }

            return fireNode;
        }

        /// <summary>
        /// Disposes the squares, the flying scratch nodes and the active nodes, then empties and
        /// releases every collection; since all fields end up null, the instance cannot be used
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            m_gameWorld = null;

            foreach ( KeyValuePair<int, FireSquare> pair in m_fireSquares )
            {
                pair.Value.Dispose();
            }

            foreach ( FireNode fireNode in m_flyingFireNodes )
            {
                fireNode.Dispose();
            }

            foreach ( KeyValuePair<int, FireNode> pair in m_activeFireNodes )
            {
                pair.Value.Dispose();
            }

            m_flyingFireNodes.Clear();
            m_flyingFireNodes = null;
            
            m_fireSquares.Clear();
            m_fireSquares = null;

            m_activeFireSquares.Clear();
            m_activeFireSquares = null;

            m_fireCounter = null;

            m_removedFireNodes.Clear();
            m_removedFireNodes = null;

            m_removedFireObjects.Clear();
            m_removedFireObjects = null;

            m_activeFireNodes.Clear();
            m_activeFireNodes = null;

            m_trackingObjects.Clear();
            m_trackingObjects = null;

            m_trackingObjectsFireSquare.Clear();
            m_trackingObjectsFireSquare = null;

            m_objectsToBurnWithFireNode.Clear();
            m_objectsToBurnWithFireNode = null;
        }
    }
}
