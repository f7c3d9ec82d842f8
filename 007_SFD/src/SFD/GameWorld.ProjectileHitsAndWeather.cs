/*
 * Advances projectiles each frame, sweeps them against walls and players, and runs general ray
 * casts that first check a short segment behind the start. It also batches changed object
 * properties into network messages and rebuilds weather strip heights from static physics bodies.
 * UpdateAllProjectiles moves queued projectiles into the active list, updates them, counts down
 * each player's deflect window, and then drops removed projectiles when this instance is not a
 * client. CheckProjectileTunneling relies on CheckProjectileHit, which returns hits sorted nearest
 * first. For weather, WeatherEnabledUpdated replaces the Weather object and then calls
 * WeatherUpdateWholeCollision, which calls WeatherSetCollisionAgainstBody once per static body;
 * WeatherRemoveObject recomputes the strips beneath one removed object.
 */
using Box2D.XNA;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using SFD;
using SFD.Projectiles;
using SFDGameScriptInterface;
using BodyType = Box2D.XNA.BodyType;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using System;
using System.Collections.Generic;

namespace SFD
{
    /// <summary>
    /// Contains information related to the game world such as camera, weather conditions etc.
    /// </summary>
    public partial class GameWorld
    {
        #region Projectiles

        /// <summary>
        /// Updates all active projectiles in the current world
        /// </summary>
        /// <param name="ms">Elapsed time since last processed frame</param>
        /// <param name="isFirst">Is this the first update of this frame? The first update, one or none could execute per frame, and clears previously removed/ignored projectiles.</param>
        public void UpdateAllProjectiles(float ms, bool isFirst)
        {
            // Projectiles queued in NewProjectiles join the active list only on the first update
            // of a frame, so later updates in the same frame run only the projectiles that were
            // already active.
            if (isFirst)
            {
                try
                {
                    if (this.NewProjectiles.Count > 0)
                    {
                        this.Projectiles.AddRange(NewProjectiles);
                        this.NewProjectiles.Clear();
                    }
                }
                catch (Exception ex)
                {
                    // Returning here skips the whole update for this call, including the player
                    // deflect window countdown and the removal step.
                    m_game.ShowError("Error: GameWorld.Projectiles.UpdateAllProjectiles() preparation failed\r\n" + ex.ToString());
                    return;
                }
            }

            //Calculate from milliseconds to seconds!
            float seconds = ms / 1000;

            try
            {
                // Runs from the last index to the first, so removing the current entry or a later
                // one from Projectiles during UpdateProjectile leaves the indices still to be
                // visited valid.
                for (int i = this.Projectiles.Count - 1; i >= 0; i--)
                {
                    this.UpdateProjectile(this.Projectiles[i], seconds);
                }

                for (int i = 0; i < this.Players.Count; i++)
                {
                    // The deflect window counts down in milliseconds (ms, not seconds). For
                    // example, 50 minus a 16.67 ms step leaves 33.33. The first-attack flag is
                    // cleared on every update, so it lasts at most one update after being set.
                    this.Players[i].DeflectBulletFrameWindowTime -= ms;
                    this.Players[i].DeflectBulletFirstAttackFrameWindow = false;
                }
            }
            catch (Exception ex)
            {
                m_game.ShowError("Error: GameWorld.Projectiles.UpdateAllProjectiles() main update failed\r\n" + ex.ToString());
                return;
            }

            // Only non-client instances take projectiles out of the active list.
            // RemovedProjectiles is not cleared here, so its entries are looked up again on every
            // call; an entry already gone just makes List.Remove return false.
            if (this.GameOwner != GameOwnerEnum.Client)
            {
                try
                {
                    foreach (Projectile p in this.RemovedProjectiles)
                    {
                        this.Projectiles.Remove(p);
                    }
                }
                catch (Exception ex)
                {
                    m_game.ShowError("Error: GameWorld.Projectiles.UpdateAllProjectiles() projectile removal failed\r\n" + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Performs continuous collision detection against all active projectiles to prevent tunneling
        /// </summary>
        public void CheckProjectileTunneling(Projectile projectile)
        {
            // The sweep runs from TunnelingPosition to the current Position, both converted to
            // Box2D units, and maxFraction 1 covers the whole segment.
            RayCastInput rci;
            rci.maxFraction = 1;
            rci.p1 = Converter.WorldToBox2D(projectile.TunnelingPosition);
            rci.p2 = Converter.WorldToBox2D(projectile.Position);

            // Only the environment is tested here, with the overlapping-fixture option off.
            // Players are handled in the branch below, and only when no wall was hit.
            List<KeyValuePair<RayCastOutput, Fixture>> hits = this.CheckProjectileHit(projectile, ref rci, true, false /* Has overlapping fixture bug */, false);

            if (hits.Count > 0)
            {
                // Hits come back sorted nearest first, so hits[0] is the closest wall. Backing off
                // by 0.0001 keeps the projectile just in front of it. For example, fraction 0.6
                // becomes 0.5999, giving pos = 0.4001*p1 + 0.5999*p2.
                float minFraction = hits[0].Key.fraction - 0.0001f;
                Vector2 pos = (1 - minFraction) * rci.p1 + minFraction * rci.p2;

                // The interpolated point is in Box2D units and is converted back to world units
                // before it is stored.
                projectile.Position = Converter.Box2DToWorld(pos);
            }
            else if (projectile.PlayerOwnerID != 0)
            {
                //Player collision performed after wall collision to preserve performance
                float minFraction = 1f;

                AABB aabb;
                RayCastOutput rco;
                bool playerCollision;

                // Skips removed players and the owner. A player also counts only if the ray meets
                // their whole-body box, they are not on the owner's team, and TestProjectileHit
                // accepts the projectile.
                foreach (Player player in this.Players)
                {
                    if (!player.IsRemoved && projectile.PlayerOwnerID != player.GetID())
                    {
                        player.GetAABBWhole(out aabb);

                        // Players whose whole-body box already holds the projectile's current
                        // position are left out of this check.
                        if (!aabb.Contains(ref rci.p2))
                        {
                            rco = new RayCastOutput();
                            playerCollision = aabb.RayCast(ref rco, ref rci, true);

                            if (playerCollision && !projectile.PlayerOwner.InSameTeam(player) && player.TestProjectileHit(projectile))
                            {
                                // The fraction is fixed at 0.5 rather than taken from rco. For
                                // example, a 10-unit sweep puts the projectile 5 units along it,
                                // whichever qualifying player was met.
                                minFraction = 0.5f;
                            }
                        }
                    }
                }

                // With no qualifying player, minFraction stays 1, so pos equals p2 and Position is
                // set back to its own value after a round trip through both unit conversions.
                Vector2 pos = (1 - minFraction) * rci.p1 + minFraction * rci.p2;

                projectile.Position = Converter.Box2DToWorld(pos);
            }
        }

        /// <summary>
        /// Checks what bodies (i.e. walls, objects or players) that are hit by a rayCast input (and a projectile circle radius of specified position)
        /// </summary>
        /// <param name="projectile">The projectile that is checking the hits (Types are ignored related to projectiles in projectile callbacks, such as TranquilizerDartProjectileInstance)</param>
        /// <param name="rayCastInput">The rayCast input to check projectiles, objects and players with</param>
        /// <param name="environmentCollision">Should objects and fixtures be collision checked?</param>
        /// <param name="playerCollision">Should players be collision checked?</param>
        /// <param name="includeOverlappingFixture">Includes an overlapping fixture at rayCastInput.p1 (p1 is always the starting position and p2 the final position). NOTE: Causes FPS drops when used regularly</param>        
        private List<KeyValuePair<RayCastOutput, Fixture>> CheckProjectileHit(Projectile projectile, ref RayCastInput rayCastInput, bool environmentCollision, bool playerCollision, bool includeOverlappingFixture)
        {
            // Holds (ray output, fixture) pairs and is sorted by fraction before it is returned.
            // The 10 is only the starting capacity.
            List<KeyValuePair<RayCastOutput, Fixture>> hits = new List<KeyValuePair<RayCastOutput, Fixture>>(10);
            // The ref parameter is copied into a local because a C# lambda cannot capture a ref
            // parameter. _rco is shared by both passes and is overwritten by every ray cast.
            RayCastInput _rci = rayCastInput;
            RayCastOutput _rco = new RayCastOutput();

            AABB aabb = new AABB();
            // The query box is built from the two ray endpoints with a 0.005 margin argument. Both
            // the fixture query and the player overlap test below use it.
            Box2D.XNA.AABB.Create(ref aabb, _rci.p1, _rci.p2, 0.005f);

            if (environmentCollision)
            {
                //Physical world collision (cached)
                this.b2_world_active.QueryAABB((/*REF*/fixture) =>
                {
                    // Fixtures without user data are ignored, because ObjectData.Read needs it.
                    if (fixture != null /* May have been destroyed */ && fixture.GetUserData() != null)
                    {
                        ObjectData data = ObjectData.Read(fixture);
                        // The projectile decides whether this object can be hit. Player fixtures
                        // are excluded from this pass because players are tested separately, and
                        // the object whose ID is in ObjectIDToIgnore is skipped.
                        if (projectile.CheckProjectileHit(data, fixture))
                        {
                            if (!data.IsPlayer && projectile.ObjectIDToIgnore != data.ObjectID)
                            {
                                // The query can report the same fixture more than once, so the
                                // loop below compares fixtures by reference and keeps only the
                                // first ray hit for each.
                                if (fixture.RayCast(out _rco, ref _rci))
                                {
                                    bool add = true;
                                    foreach (KeyValuePair<RayCastOutput, Fixture> hit in hits)
                                    {
                                        //Ignore if the fixture has been added previously through its multiple bodies
                                        if (hit.Value == fixture)
                                        {
                                            add = false;
                                            break;
                                        }
                                    }
                                    if (add)
                                    {
                                        hits.Add(new KeyValuePair<RayCastOutput, Fixture>(_rco, fixture));
                                    }
                                }
                                else if(includeOverlappingFixture && fixture.TestPoint(_rci.p1))
                                {
                                    // This branch handles a fixture that the ray does not cross
                                    // but that contains the start point p1, and only when
                                    // includeOverlappingFixture is set. It is deduplicated the
                                    // same way as above.
                                    bool add = true;
                                    foreach (KeyValuePair<RayCastOutput, Fixture> hit in hits)
                                    {
                                        //Ignore if the fixture has been added previously through its multiple bodies
                                        if (hit.Value == fixture)
                                        {
                                            add = false;
                                            break;
                                        }
                                    }
                                    if (add)
                                    {
                                        RayCastOutput result = new RayCastOutput();
                                        // A fraction of 0 sorts the overlapped fixture ahead of
                                        // every crossed one, and a zero normal marks that there is
                                        // no surface direction for it.
                                        result.fraction = 0f;
                                        result.normal = Vector2.Zero;
                                        hits.Add(new KeyValuePair<RayCastOutput, Fixture>(result, fixture));
                                    }
                                }
                            }
                        }
                    }
                    // Returning true keeps the query going, so every fixture touching the box is
                    // considered.
                    return true;
                },/*REF*/ ref aabb);
            }

            if (playerCollision)
            {
                //Player collision (dynamic)
                foreach (Player other in this.Players)
                {
                    if (!other.IsRemoved)
                    {
                        // The shooter is exempt only while DistanceTraveled is 24 or less. After
                        // that, every non-removed player, the owner included, is tested.
                        if (projectile.DistanceTraveled > 24f || projectile.PlayerOwnerID != other.GetID())
                        {
                            AABB playerAABB;
                            other.GetAABBWhole(out playerAABB);
                            // The whole-body box is shifted back by the value from
                            // CalcServerPositionDifference before any test, so both the overlap
                            // check and the ray cast use the shifted box.
                            Vector2 correction = other.CalcServerPositionDifference();
                            playerAABB.lowerBound -= correction;
                            playerAABB.upperBound -= correction;

                            // The cheap box overlap test with the query box comes before the ray
                            // cast against the player's box.
                            if (Box2D.XNA.AABB.TestOverlap(ref playerAABB, ref aabb))
                            {
                                // The includeOverlappingFixture flag is also passed to the box ray
                                // cast, so one flag controls both passes.
                                bool result = playerAABB.RayCast(ref _rco, ref _rci, includeOverlappingFixture); //true, one point overlap bullet tunneling bug
                                if (result)
                                {
                                    if (other.TestProjectileHit(projectile))
                                    {
                                        // A player hit is recorded under the first fixture in the
                                        // player body's fixture list, together with the box ray
                                        // output.
                                        hits.Add(new KeyValuePair<RayCastOutput, Fixture>(_rco, other.WorldBody.GetFixtureList()));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //Sort by closest fraction first
            hits.Sort((KeyValuePair<RayCastOutput, Fixture> p1, KeyValuePair<RayCastOutput, Fixture> p2) =>
            {
                // Sorts ascending by fraction, so index 0 is nearest p1. List.Sort is not stable,
                // so hits with equal fractions may come in any order.
                float f = p1.Key.fraction;
                return f.CompareTo(p2.Key.fraction);
            });

            return hits;            
        }

        /// <summary>
        /// First checks a segment from tunnelingDistance behind the start up to the start, and
        /// stops with a zero-length result if anything blocks it. Otherwise it returns the nearest
        /// hit along the forward ray among world fixtures and player boxes. Distances are scaled by
        /// direction, so they are in world units only when direction has unit length.
        /// </summary>
        public RayCastResult RayCast(Vector2 startPosition, Vector2 direction, float tunnelingDistance, float maxDistance, RayCastFixtureCheck fixtureCheck, RayCastPlayerCheck playerCheck)
        {
            // The defaults describe a full-length miss. Each field is overwritten only when a hit
            // is found.
            RayCastResult result;
            result.StartPosition = startPosition;
            result.EndPosition = startPosition + direction * maxDistance;
            result.TotalDistance = maxDistance;
            result.Direction = direction;
            result.Fraction = 1;
            result.TunnelCollision = false;
            result.EndFixture = null;

            //Converted (parsed) positions
            Vector2 start = Converter.ConvertWorldToBox2D(startPosition);
            // The forward end point is computed in Box2D units from the converted start and
            // distance.
            Vector2 end = start + direction * Converter.ConvertWorldToBox2D(maxDistance);
            // The tunneling point lies behind the start. For example, with start (0,0), direction
            // (1,0) and tunnelingDistance d, it is d Box2D-converted units back along -x.
            Vector2 tunneling = start - direction * Converter.ConvertWorldToBox2D(tunnelingDistance);

            float minFraction = 1;
            // Makes sure each player is ray-tested at most once across the three passes below.
            HashSet<Player> checkedPlayers = new HashSet<Player>();
            bool tunnelCollision = false;

            AABB aabb = new AABB();
            // The query box covers only the backward tunneling segment, with a 0.01 margin
            // argument.
            Box2D.XNA.AABB.Create(ref aabb, start, tunneling, 0.01f);

            /* Tunneling collision detection (overlapping if-structure) check */

            RayCastInput rciFixtureCheck = new RayCastInput();

            // rci is the backward segment, from the tunneling point to the start. rciFixtureCheck
            // is the forward segment, used for player boxes in the later passes.
            RayCastInput rci = new RayCastInput();
            RayCastOutput rco = new RayCastOutput();

            rci.p1 = tunneling;
            rci.p2 = start;
            rci.maxFraction = 1;

            rciFixtureCheck.p1 = start;
            rciFixtureCheck.p2 = end;
            rciFixtureCheck.maxFraction = 1;

            // Returning false from this callback ends the query at the first qualifying blocker.
            this.GetActiveWorld.QueryAABB((/*REF*/fixture) =>
            {
                // Sensors and fixtures without user data never block, in this pass or the next.
                if (fixture != null /* May have been destroyed */ && fixture.GetUserData() != null && !fixture.IsSensor())
                {
                    ObjectData data = ObjectData.Read(fixture);
                    if (data.IsPlayer)
                    {
                        Player player = (Player)data.InternalData;
                        if (!checkedPlayers.Contains(player))
                        {
                            AABB playerAABB;
                            player.GetAABBWhole(out playerAABB);

                            // A player blocks if their whole-body box contains the start (rci.p2)
                            // or if the backward segment crosses the box.
                            if(playerAABB.Contains(ref rci.p2) || playerAABB.RayCast(out rco, ref rci))
                            {
                                // A player only goes into checkedPlayers after passing
                                // playerCheck. A player rejected here can still be tested by the
                                // later passes.
                                if (playerCheck(player))
                                {
                                    //Add even if whole player doesn't have a result to ensure that he is not checked twice
                                    checkedPlayers.Add(player);
                                    tunnelCollision = true;
                                    result.EndFixture = fixture;
                                    return false;
                                }
                            }
                        }
                    }
                    else if (fixtureCheck(fixture))
                    {
                        // A fixture passed by fixtureCheck blocks if it contains the start point
                        // or if it crosses the backward segment.
                        if(fixture.TestPoint(rci.p2))
                        {
                            tunnelCollision = true;
                            result.EndFixture = fixture;
                            return false;
                        }
                        else if(fixture.RayCast(out rco, ref rci))
                        {
                            tunnelCollision = true;
                            result.EndFixture = fixture;
                            return false;
                        }
                    }
                }
                return true;
            },/*REF*/ ref aabb);

            // A tunnel hit gives a zero-length result at the start position, with Fraction 0 and
            // EndFixture set to the blocker.
            if(tunnelCollision)
            {
                result.TunnelCollision = true;
                result.TotalDistance = 0;
                result.EndPosition = result.StartPosition;
                result.Fraction = 0;
                return result;
            }

            /* Environment + player final collision detection (ray casting) */

            this.GetActiveWorld.RayCast((fixture, point, normal, fraction) =>
            {
                // Box2D callback return values: -1 ignores the fixture, a fraction clips the ray
                // to that point so only closer hits follow, and 1 continues without clipping.
                if (fixture != null /* May have been destroyed */ && fixture.GetUserData() != null && !fixture.IsSensor())
                {
                    ObjectData data = ObjectData.Read(fixture);
                    if (data.IsPlayer)
                    {
                        Player player = (Player)data.InternalData;
                        // HashSet.Add returns false for a player already seen, so the whole-body
                        // test runs once per player, whichever of their fixtures is reached first.
                        if (checkedPlayers.Add(player))
                        {
                            AABB playerAABB;
                            player.GetAABBWhole(out playerAABB);

                            // For players, the fraction comes from the whole-body box along the
                            // forward ray, not from the reported fixture, and that box fraction is
                            // what clips the world ray.
                            if (playerAABB.RayCast(out rco, ref rciFixtureCheck))
                            {
                                if (playerCheck(player))
                                {
                                    if (minFraction > rco.fraction)
                                    {
                                        result.EndFixture = fixture;
                                        minFraction = rco.fraction;
                                    }
                                    return rco.fraction;
                                }
                            }
                        }
                        // Ignored: a player fixture whose player was already checked, whose box is
                        // missed, or who fails playerCheck.
                        return -1;
                    }
                    else if (fixtureCheck(fixture))
                    {
                        if (minFraction > fraction)
                        {
                            result.EndFixture = fixture;
                            minFraction = fraction;
                        }
                        return fraction;
                    }
                    // A fixture rejected by fixtureCheck neither records a hit nor shortens the
                    // ray.
                    return 1f;
                }
                return -1;
            },start, end);

            //For any player not checked by the two previous collision detections
            for(int i = 0; i < this.Players.Count; ++i)
            {
                // Tests players whose fixtures the world ray never reached against their
                // whole-body box, keeping any nearer hit. For these players, EndFixture is the
                // player's polygon fixture.
                Player player = this.Players[i];
                if (checkedPlayers.Add(player))
                {
                    AABB playerAABB;
                    player.GetAABBWhole(out playerAABB);

                    if(playerAABB.RayCast(out rco, ref rciFixtureCheck))
                    {
                        if(playerCheck(player))
                        {
                            if (minFraction > rco.fraction)
                            {
                                result.EndFixture = player.GetFixturePolygon();
                                minFraction = rco.fraction;
                            }
                        }
                    }
                }
            }
            
            // For example, maxDistance 100 and minFraction 0.25 put EndPosition 25 units along
            // direction. TotalDistance keeps maxDistance even when something was hit.
            result.Fraction = minFraction;
            result.EndPosition = startPosition + direction * maxDistance * minFraction;
            return result;
        }

        #endregion
        #region Object Properties

        /// <summary>
        /// Changed properties waiting for SendObjectPropertyValues. The auto-property is null until
        /// something assigns it.
        /// </summary>
        public List<ObjectPropertyInstance> ObjectPropertyValuesToSend { get; set; }

        /// <summary>
        /// Splits the queue by sync type, sends each group as one batched message, and then empties
        /// the queue.
        /// </summary>
        public void SendObjectPropertyValues()
        {
            if (this.ObjectPropertyValuesToSend.Count > 0)
            {
                List<ObjectPropertyInstance> propsTCP = new List<ObjectPropertyInstance>();
                List<ObjectPropertyInstance> propsUDP = new List<ObjectPropertyInstance>();
                foreach (ObjectPropertyInstance propSend in this.ObjectPropertyValuesToSend)
                {
                    // Only SyncedTCP goes to the reliable batch. Every other sync type goes to the
                    // UDP batch.
                    if (propSend.Base.SyncType == ObjectPropertySyncType.SyncedTCP)
                    {
                        propsTCP.Add(propSend);
                    }
                    else
                    {
                        propsUDP.Add(propSend);
                    }
                }

                //Send TCP messages first
                if (propsTCP.Count > 0)
                {
                    NetMessage.ObjectProperty.Data[] data = new NetMessage.ObjectProperty.Data[propsTCP.Count];
                    for(int i = 0; i < data.Length; ++i)
                    {
                        // Each entry is written with its own MessageCountSend value.
                        data[i] = new NetMessage.ObjectProperty.Data(propsTCP[i], propsTCP[i].MessageCountSend);
                    }

                    // The TCP batch goes into a new server message and is sent to every connection
                    // at once, with no connection excluded. This requires m_game.Server to be set.
                    NetOutgoingMessage msg = NetMessage.ObjectProperty.Write(ref data, this.m_game.Server.NetServer.CreateMessage());
                    this.m_game.Server.NetServer.SendToAll(msg, null, NetMessage.ObjectProperty.DeliveryTCP.Method, NetMessage.ObjectProperty.DeliveryTCP.Channel);
                }

                if (propsUDP.Count > 0)
                {
                    NetMessage.ObjectProperty.Data[] data = new NetMessage.ObjectProperty.Data[propsUDP.Count];
                    for (int i = 0; i < data.Length; ++i)
                    {
                        data[i] = new NetMessage.ObjectProperty.Data(propsUDP[i], propsUDP[i].MessageCountSend);
                    }
                    
                    // The UDP batch is written into the message returned by GetMultiPacket instead
                    // of being sent here.
                    NetMessage.ObjectProperty.Write(ref data, this.GetMultiPacket());
                }

                // The queue is cleared only after both batches have been written.
                this.ObjectPropertyValuesToSend.Clear();
            }
        }

        public void AddObjectPropertyValueToSend(ObjectPropertyInstance propertyChanged)
        {
            // Removing before adding keeps at most one entry per instance and moves a property
            // that changes again to the end of the send order.
            this.ObjectPropertyValuesToSend.Remove(propertyChanged);
            this.ObjectPropertyValuesToSend.Add(propertyChanged);
        }

        /// <summary>
        /// Updates the weather type of the current world to match its value
        /// </summary>
        public void WeatherEnabledUpdated()
        {
            // The field is set to null before Dispose, so the world no longer refers to the old
            // weather while it is being torn down.
            if (this.Weather != null)
            {
                SFD.Weather.Weather weatherToDispose = this.Weather;
                this.Weather = null;
                weatherToDispose.Dispose();
                weatherToDispose = null;
            }

            SFD.Weather.Weather newWeather = null;
            // With ENABLE_WEATHER off, or with no matching name, Weather stays null and every
            // weather method below does nothing.
            if (Constants.ENABLE_WEATHER)
            {
                // The World_Weather property is compared with each enum member's name by exact
                // string match, and the first match creates the weather.
                string worldWeather = (string)PropertiesWorld.Get(ObjectPropertyID.World_Weather).Value;
                foreach (SFD.Weather.WeatherTypeEnum weatherType in EnumUtil.GetValues<SFD.Weather.WeatherTypeEnum>())
                {
                    if (weatherType.ToString() == worldWeather)
                    {
                        newWeather = SFD.Weather.WeatherCreate.CreateNewWeather(weatherType);
                        break;
                    }
                }
            }

            if (newWeather != null)
            {
                newWeather.SetGameWorld(this);
                this.Weather = newWeather;
                // Strip heights are rebuilt from every static body only after the new weather has
                // been attached to this world.
                this.WeatherUpdateWholeCollision();
            }
        }

        public void WeatherRemoveObject(ObjectData od)
        {
            // Only objects whose tile is on main layer 1 are handled, and the body of the first
            // owner fixture gives the area.
            if (this.Weather != null && od.Tile.MainLayer == 1)
            {
                Body body = od.Owners[0].GetBody();
                AABB aabb = new AABB();
                body.GetAABB(ref aabb);
                // The bottom of the box is moved down to the world's lower bound, so the strip
                // rays reach every surface beneath the removed object.
                aabb.lowerBound.Y = Converter.ConvertWorldToBox2D(this.BoundsWorld.Bottom);

                float left = Converter.ConvertBox2DToWorld(aabb.lowerBound.X);
                float right = Converter.ConvertBox2DToWorld(aabb.upperBound.X);
                // Objects with either horizontal edge more than 4000 world units from zero are
                // skipped.
                if (Math.Abs(left) > 4000f || Math.Abs(right) > 4000f) return;

                // Snaps the edges to whole strips. With strip size 8, left 13 becomes 8 and right
                // 27 becomes (3+1)*8 = 32, which gives (32-8)/8 = 3 strips. The (int) cast
                // truncates toward zero.
                int sourceHorPos = (int)(left / this.Weather.GetStripWorldSize) * this.Weather.GetStripWorldSize; //go to lower complete x pos
                int sourceEndHorPos = ((int)(right / this.Weather.GetStripWorldSize) + 1) * this.Weather.GetStripWorldSize; //go to upper complete x pos

                RayCastInput[] rayCastInputs = new RayCastInput[(sourceEndHorPos - sourceHorPos) / this.Weather.GetStripWorldSize];
                // Each tuple holds whether there was a hit, the fraction, the normal and the
                // fixture. sourceHits tracks the removed object's own fixtures, and hits tracks
                // the nearest other weather-stopping fixture.
                ValueTuple<bool, float, Vector2, Fixture>[] hits = new ValueTuple<bool, float, Vector2, Fixture>[rayCastInputs.Length];
                ValueTuple<bool, float, Vector2, Fixture>[] sourceHits = new ValueTuple<bool, float, Vector2, Fixture>[rayCastInputs.Length];
                float box2dStripSize = Converter.ConvertWorldToBox2D(this.Weather.GetStripWorldSize);
                for (int i = 0; i < rayCastInputs.Length; i++)
                {
                    // Each ray runs down the centre of its strip, from the box top to the lowered
                    // bottom. In the example above, the centres fall at world x 12, 20 and 28.
                    float x = Converter.ConvertWorldToBox2D(sourceHorPos) + (box2dStripSize / 2) + i * box2dStripSize;
                    rayCastInputs[i].maxFraction = 1;
                    rayCastInputs[i].p1 = new Vector2(x, aabb.upperBound.Y);
                    rayCastInputs[i].p2 = new Vector2(x, aabb.lowerBound.Y);
                    hits[i] = new ValueTuple<bool, float, Vector2, Fixture>(false, 1, Vector2.Zero, null);
                    sourceHits[i] = new ValueTuple<bool, float, Vector2, Fixture>(false, 1, Vector2.Zero, null);
                }

                //Physical world collision (cached)
                body.GetWorld().QueryAABB((/*REF*/fixture) =>
                {
                    // Only static, non-sensor, non-cloud fixtures with user data and nonzero
                    // category bits take part.
                    if (fixture != null /* May have been destroyed */ && fixture.GetUserData() != null && fixture.GetBody().GetType() == BodyType.Static && !fixture.IsSensor() && !fixture.IsCloud())
                    {
                        Filter collisionFilter;
                        fixture.GetFilterData(out collisionFilter);
                        if (collisionFilter.categoryBits > 0)
                        {
                            bool sameOwner = false;
                            // Compares by reference with the removed object's owner fixtures, to
                            // tell its surfaces apart from the rest of the world.
                            foreach (Fixture fixtureFromSource in od.Owners)
                            {
                                if (fixture == fixtureFromSource)
                                {
                                    sameOwner = true;
                                    break;
                                }
                            }

                            for (int i = 0; i < rayCastInputs.Length; i++)
                            {
                                RayCastOutput rco;
                                if (fixture.RayCast(out rco, ref rayCastInputs[i]))
                                {
                                    if (sameOwner)
                                    {
                                        //It's from same owner, store it and continue.
                                        if (rco.fraction < sourceHits[i].Item2)
                                        {
                                            sourceHits[i].Item1 = true;
                                            sourceHits[i].Item2 = rco.fraction; //set weather height to this value
                                            sourceHits[i].Item3 = rco.normal; //get normal from the wall!
                                            sourceHits[i].Item4 = fixture;
                                        }
                                    }
                                    else
                                    {
                                        ObjectData data = ObjectData.Read(fixture);
                                        // Other fixtures count only if their tile has WeatherStop
                                        // set.
                                        if (data != null && data.Tile != null && data.Tile.WeatherStop)
                                        {
                                            if (rco.fraction < hits[i].Item2)
                                            {
                                                hits[i].Item1 = true;
                                                hits[i].Item2 = rco.fraction; //set weather height to this value
                                                hits[i].Item3 = rco.normal; //get normal from the wall!
                                                hits[i].Item4 = fixture;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    return true;
                },/*REF*/ ref aabb);

                //Check all strips
                for (int i = 0; i < rayCastInputs.Length; i++)
                {
                    // Only strips that cross the removed object are touched. The strip gets either
                    // the nearest other weather-stopping surface (Y, normal and data) or a
                    // removal, and in both cases it is given the removed object's hit point and
                    // the 2f argument.
                    if (sourceHits[i].Item1)
                    {
                        Vector2 pos = Converter.ConvertBox2DToWorld(rayCastInputs[i].GetHitPosition(sourceHits[i].Item2));
                        if (hits[i].Item1)
                        {
                            //World hit, use normal
                            ObjectData testData = ObjectData.Read(hits[i].Item4);
                            this.Weather.SetWorldHeightIfFromSource(pos.X, pos.Y, Converter.ConvertBox2DToWorld(rayCastInputs[i].GetHitPosition(hits[i].Item2).Y),
                                2f, hits[i].Item3, testData);
                        }
                        else
                        {
                            //No world hit, set weather based on block
                            this.Weather.RemoveWorldHeightIfFromSource(pos.X, pos.Y, 2f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the weather (strips heights) by performing collision checks for all bodies in the physical world
        /// </summary>
        public void WeatherUpdateWholeCollision()
        {
            if (this.Weather != null)
            {
                Body body = this.b2_world_active.GetBodyList();
                // Walks the active world's linked list of bodies and passes every static body that
                // has user data.
                while (body != null)
                {
                    if (body != null /* May have been destroyed */ && body.GetUserData() != null && body.GetType() == BodyType.Static)
                    {
                        this.WeatherSetCollisionAgainstBody(body);
                    }

                    body = body.GetNext();
                }
            }
        }

        /// <summary>
        /// Updates the weather (strips heights) by performing collision checks for the specified body
        /// </summary>
        /// <param name="body">The body (static body) to check collision with</param>
        public void WeatherSetCollisionAgainstBody(Body body)
        {
            // Non-static bodies are ignored, so only static bodies contribute heights.
            if (this.Weather != null && body.GetType() == BodyType.Static)
            {
                //Convert AABB to x strips
                AABB aabb = new AABB();
                body.GetAABB(ref aabb);
                // Growing the box by 0.1 lets the strips reach a little beyond the body's edges.
                aabb.Grow(0.1f);

                float left = Converter.ConvertBox2DToWorld(aabb.lowerBound.X);
                float right = Converter.ConvertBox2DToWorld(aabb.upperBound.X);

                int sourceHorPos = (int)(left / this.Weather.GetStripWorldSize) * this.Weather.GetStripWorldSize; //go to lower complete x pos
                int sourceEndHorPos = ((int)(right / this.Weather.GetStripWorldSize) + 1) * this.Weather.GetStripWorldSize; //go to upper complete x pos

                RayCastInput[] rayCastInputs = new RayCastInput[(sourceEndHorPos - sourceHorPos) / this.Weather.GetStripWorldSize];
                RayCastInput[] rayCastInputsTmp = new RayCastInput[2];
                rayCastInputsTmp[0] = new RayCastInput();
                rayCastInputsTmp[0].maxFraction = 1;

                rayCastInputsTmp[1] = new RayCastInput();
                rayCastInputsTmp[1].maxFraction = 1;

                ValueTuple<bool, float, Vector2, Fixture>[] hits = new ValueTuple<bool, float, Vector2, Fixture>[rayCastInputs.Length];

                float box2dStripSize = Converter.ConvertWorldToBox2D(this.Weather.GetStripWorldSize);
                for (int i = 0; i < rayCastInputs.Length; i++)
                {
                    // Uses the same strip-centre layout as WeatherRemoveObject, with rays running
                    // from the grown box's top to its bottom.
                    float x = Converter.ConvertWorldToBox2D(sourceHorPos) + (box2dStripSize / 2) + i * box2dStripSize;
                    rayCastInputs[i].maxFraction = 1;
                    rayCastInputs[i].p1 = new Vector2(x, aabb.upperBound.Y);
                    rayCastInputs[i].p2 = new Vector2(x, aabb.lowerBound.Y);
                    hits[i] = new ValueTuple<bool, float, Vector2, Fixture>(false, 1, Vector2.Zero, null);
                }

                // Only this body's own fixtures are tested, not the rest of the world.
                Fixture fixture = body.GetFixtureList();
                while (fixture != null)
                {
                    if (fixture != null /* May have been destroyed */ && fixture.GetUserData() != null && fixture.GetBody().GetType() == BodyType.Static && !fixture.IsSensor() && !fixture.IsCloud())
                    {
                        Filter collisionFilter;
                        fixture.GetFilterData(out collisionFilter);
                        if (collisionFilter.categoryBits > 0)
                        {
                            ObjectData data = ObjectData.Read(fixture);
                            if (data != null && data.Tile != null && data.Tile.WeatherStop)
                            {
                                for (int i = 0; i < rayCastInputs.Length; i++)
                                {
                                    RayCastOutput rco;
                                    if (fixture.RayCast(out rco, ref rayCastInputs[i]))
                                    {
                                        // Keeps the hit closest to the top of the box for each
                                        // strip, across all of the body's weather-stopping
                                        // fixtures.
                                        if (rco.fraction < hits[i].Item2)
                                        {
                                            hits[i].Item1 = true;
                                            hits[i].Item2 = rco.fraction; //set weather height to this value
                                            hits[i].Item3 = rco.normal; //get normal from the wall!
                                            hits[i].Item4 = fixture;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    fixture = fixture.GetNext();
                }

                //Check all strips
                for (int i = 0; i < rayCastInputs.Length; i++)
                {
                    //World hit, use normal
                    if (hits[i].Item1)
                    {
                        Vector2 pos = Converter.ConvertBox2DToWorld(rayCastInputs[i].GetHitPosition(hits[i].Item2));
                        ObjectData testData = ObjectData.Read(hits[i].Item4);
                        // Strips without a hit are left untouched, so this call can only set
                        // heights and never clear them.
                        this.Weather.SetWorldHeight(pos.X, pos.Y, true, hits[i].Item3, testData);
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether or not the specified positions are comparable through the x-axis (projectile only)
        /// </summary>
        /// <param name="plrPos1">Player one position</param>
        /// <param name="plrPos2">Player two position</param>
        /// <param name="collisionFilter">The collision category and collision mask to occupy</param>
        [Obsolete("TODO: Replace - Use Player.Contacts information isntead")]
        private bool CompareFeetPositions(Vector2 plrPos1, Vector2 plrPos2, /*REF*/ ref Filter collisionFilter)
        {
            // Builds a feet box at each given position.
            AABB aabb1;
            Player.GetAABBFeet(out aabb1, plrPos1);

            AABB aabb2;
            Player.GetAABBFeet(out aabb2, plrPos2);

            bool[] left = new bool[2];
            bool[] right = new bool[2];

            CompareFeetPositionsCheck(ref aabb1, collisionFilter, out left[0], out right[0]);
            CompareFeetPositionsCheck(ref aabb2, collisionFilter, out left[1], out right[1]);

            // True when, at each position, the left and right feet rays agree (both supported or
            // both unsupported). The two positions are not compared with each other.
            return left[0] == right[0] && left[1] == right[1];
        }

        /// <summary>
        /// (Projectile only) Performs a feet string collision check
        /// </summary>
        /// <param name="aabb">The AABB to check</param>
        /// <param name="collisionFilter">The collision filter</param>
        /// <param name="leftSupport">The string result from the feet (left direction)</param>
        /// <param name="rightSupport">The string result from the feet (right direction)</param>
        private void CompareFeetPositionsCheck(ref AABB aabb, Filter collisionFilter, /*OUTPUT*/ out bool leftSupport, /*OUTPUT*/ out bool rightSupport)
        {
            bool lSupport = false;
            bool rSupport = false;
            
            // Two vertical rays run down the feet box's left and right edges, from its top to 0.08
            // below its bottom.
            RayCastInput[] rayCastInputs = new RayCastInput[2];
            for (int i = 0; i < 2; i++)
            {
                rayCastInputs[i] = new RayCastInput();
                rayCastInputs[i].maxFraction = 1.0f;
            }
            rayCastInputs[0].p1 = new Vector2(aabb.lowerBound.X, aabb.upperBound.Y);
            rayCastInputs[0].p2 = new Vector2(aabb.lowerBound.X, aabb.lowerBound.Y - 0.08f);
            rayCastInputs[1].p1 = new Vector2(aabb.upperBound.X, aabb.upperBound.Y);
            rayCastInputs[1].p2 = new Vector2(aabb.upperBound.X, aabb.lowerBound.Y - 0.08f);

            // Player fixtures, sensors and fixtures without user data are skipped. The remaining
            // fixtures count only if b2ShouldCollide passes for the given filter and the fixture's
            // own filter.
            this.b2_world_active.QueryAABB((fixture) =>
                {
                    if (!fixture.IsSensor() && fixture.GetUserData() != null)
                    {
                        ObjectData data = ObjectData.Read(fixture);
                        if (!data.IsPlayer)
                        {
                            Filter collisionFilter2;
                            fixture.GetFilterData(out collisionFilter2);
                            bool collide = Box2D.XNA.Settings.b2ShouldCollide(collisionFilter, collisionFilter2);
                            if (collide)
                            {
                                RayCastOutput rco;
                                if (!lSupport && fixture.RayCast(out rco, ref rayCastInputs[0]))
                                {
                                    lSupport = true;
                                }
                                if (!rSupport && fixture.RayCast(out rco, ref rayCastInputs[1]))
                                {
                                    rSupport = true;
                                }
                                if (lSupport && rSupport) return false; //no need to continue if both feet are supported
                            }
                        }
                    }
                    return true;
                }, ref aabb);

            leftSupport = lSupport;
            rightSupport = rSupport;
        }

        /// <summary>
        /// Orders hit pairs by ascending fraction, the same rule as the sort at the end of
        /// CheckProjectileHit.
        /// </summary>
        private static int CompareHitFractions(KeyValuePair<RayCastOutput, Fixture> p1, KeyValuePair<RayCastOutput, Fixture> p2)
        {
            float f = p1.Key.fraction;
            return f.CompareTo(p2.Key.fraction);
        }


        #endregion
        /// <summary>
        /// C# source that opens the SFDScript namespace, defines a static SFD.Game accessor and
        /// starts a GameScript class derived from GameScriptInterface. The class and namespace are
        /// left open after the constructor, so any text appended after it must close them.
        /// </summary>
        private static string m_scriptHeader = 
@"using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using SFDGameScriptInterface;

namespace SFDScript
{

    public static class SFD
    {
        public static IGame Game
        {
            get
            {
                // GameScriptInterface.Game acts like a singleton
                return GameScriptInterface.Game;
            }
        }
    }
    
    public class GameScript : GameScriptInterface
    {
        // SFDScript.GameScript
        public GameScript(IGame game) : base(game)
        {
        }
";

        /// <summary>
        /// Static, so a single counter is shared by every GameWorld instance.
        /// </summary>
        private static int m_uniqueExtensionScriptInstanceNamePostfix = 0;

        /// <summary>
        /// These edit copy buffers are static, so their contents are shared by every GameWorld
        /// instance rather than held per world.
        /// </summary>
        private static List<Vector2> EditCopyOffsetPositions = new List<Vector2>();
        private static ushort EditCopyObjectsInEditGroupID = 0;
        private static List<object[]> EditCopyObjects = new List<object[]>();

        private static object m_loadResource = new object();
        private static int m_uniqueGameWorldID = 0;
        /// <summary>
        /// Static, so the camera mode is shared by every world. It starts as Static.
        /// </summary>
        private static CameraMode m_cameraMode = CameraMode.Static;

        /// <summary>
        /// Wraps an ObjectData. Properties throws if Object is null, and Dispose disposes the
        /// object and sets it to null, so a second Dispose does nothing.
        /// </summary>
        internal class SFDLayerTag : IDisposable
        {
            public ObjectData Object { get; set; }
            public ObjectProperties Properties { get { return this.Object.Properties; } }

            public SFDLayerTag() { }

            /// <summary>
            /// Destructor.
            /// </summary>
            ~SFDLayerTag() { }

            public void Dispose()
            {
                if (this.Object != null)
                {
                    this.Object.Dispose();
                    this.Object = null;
                }
            }
        }

        internal class SFDLayerFarBGTag : SFDLayerTag
        {
            public float FarBackgroundMovementFactor { get; set; }
            public bool FarBackgroundBorderEnabled { get; set; }
            public int FarBackgroundBorderPosition { get; set; }

            /// <summary>
            /// By default the movement factor is 1 and the border is off at position 0.
            /// </summary>
            public SFDLayerFarBGTag()
            {
                FarBackgroundMovementFactor = 1.0f;
                this.FarBackgroundBorderEnabled = false;
                this.FarBackgroundBorderPosition = 0;
            }
        }

        /// <summary>
        /// Pairs a callback with the unique ID of its script instance and the elapsed total time it
        /// was created with. Active starts out true.
        /// </summary>
        private class ScriptCallbackEvent
        {
            public string ScriptInstanceUniqueID;
            public SFDGameScriptInterface.Events.CallbackDelegate Func;
            public float LastElapsedTotalTime;
            public bool Active;

            public ScriptCallbackEvent(string scriptInstanceUniqueID, SFDGameScriptInterface.Events.CallbackDelegate func, float lastElapsedTotalTime)
            {
                this.ScriptInstanceUniqueID = scriptInstanceUniqueID;
                this.Func = func;
                this.LastElapsedTotalTime = lastElapsedTotalTime;
                this.Active = true;
            }
        }

        private class ScriptCallbackEvent_Update : ScriptCallbackEvent
        {
            public SFDGameScriptInterface.Events.UpdateCallback Func;
            public UInt16 Interval;

            /// <summary>
            /// The delegate is stored twice: in the base Func through the base constructor, and in
            /// this class's own Func, which hides the base one. Interval is a UInt16 copied once
            /// here, so later changes to func.Interval are not seen.
            /// </summary>
            public ScriptCallbackEvent_Update(string scriptInstanceUniqueID, SFDGameScriptInterface.Events.UpdateCallback func, float lastElapsedTotalTime) : base(scriptInstanceUniqueID, func, lastElapsedTotalTime)
            {
                this.Func = func;
                this.Interval = func.Interval;
            }
        }

        private class ScriptCallbackEvent_PlayerDeath : ScriptCallbackEvent
        {
            public SFDGameScriptInterface.Events.PlayerDeathCallback Func;

            /// <summary>
            /// As with the update callback, the typed delegate is kept in a Func field that hides
            /// the base field, and both hold the same delegate.
            /// </summary>
            public ScriptCallbackEvent_PlayerDeath(string scriptInstanceUniqueID, SFDGameScriptInterface.Events.PlayerDeathCallback func, float lastElapsedTotalTime) : base(scriptInstanceUniqueID, func, lastElapsedTotalTime)
            {
                this.Func = func;
            }
        }
    }
}
