/*
 * Handles a player's physical contact with the world: a dive that can catch or knock down other
 * players and shove blocking objects, the filter that decides whether a fixture counts as solid
 * (including the special rules for cloud fixtures), ladder climbing, and forced kneeling under low
 * overhead. CheckDiveCollision and CheckForceKneel both reuse the shared m_rayCastInputs array, so
 * each overwrites the rays the other set. CheckCollisionFixture is the common gate that dive,
 * kneel and other queries call, and it updates m_repositionToCloudCounter as a side effect.
 * CheckClimbing clears and then refills m_climbLastLadderTop/Bot/Cloud and m_climbTopNormal, which
 * CheckClimbJump and UpdateClimbVelocity read afterwards, so climbing velocity centres on the
 * ladder found by the latest check.
 */
using Box2D.XNA;
using Microsoft.Xna.Framework;
using SFD.Effects;
using SFD.States;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SFD
{
    /// <summary>
    /// Describes the Player Action which takes place in a Game World
    /// </summary>
    public partial class Player
    {
        /// <summary>
        /// Checks for a Dive Collision
        /// </summary>
        /// <returns></returns>
        public bool CheckDiveCollision()
        {
            // The box GetAABBDirection builds for the current facing direction is used twice
            // below: as the region queried for blocking objects and as the source of both
            // horizontal ray endpoints.
            AABB container;
            GetAABBDirection(out container, this.LastDirectionX);

            // Catching is attempted only while this player holds no one (HoldingPlayerID 0) and is
            // not a client; a client still runs the object checks further down.
            if (HoldingPlayerID == 0 && this.GameOwner != GameOwnerEnum.Client)
            {
                for (int i = 0; i < this.m_gameWorld.Players.Count; i++)
                {
                    Player player = this.m_gameWorld.Players[i];
                    // Skips this player and the player it last dropped, so a just-released player
                    // is not grabbed again by the same dive.
                    if (player != this && player.GetID() != LastDroppedPlayerID)
                    {
                        if (player.CanBeCaughtByDive()) //Is able to catch
                        {
                            // Reach is tested before the attack-window test, so a player out of
                            // reach can neither be caught nor counter this dive with a melee hit.
                            if (!PlayerWithinDiveReach(player)) //Early continue to be safe with next player
                            {
                                continue;
                            }

                            // Counter case: the target is inside its dive-attack frame window,
                            // faces the opposite way (different LastDirectionX) and is not a
                            // teammate, so this diver takes the melee hit and the loop ends
                            // without a catch.
                            if (player.IsInDiveAttackFrameWindow && player.LastDirectionX != this.LastDirectionX && !player.InSameTeam(this)) //If target in attack frame facing this player, hit with melee instead
                            {
                                HitByMelee(player);
                                break;
                            }

                            //Catch target
                            SoundHandler.PlaySound("PlayerDiveCatch", this.Position, this.GameWorld);
                            // Disarming runs before the target is set to Disabled, while its
                            // throwable state is still intact.
                            player.CheckThrowableDisarm();
                            player.CurrentAction = PlayerAction.Disabled;
                            // The caught player is turned to face the catcher, e.g. a diver moving
                            // right (1) leaves the target facing left (-1).
                            player.LastDirectionX = -this.LastDirectionX;
                            // CaughtByPlayerID on the target and HoldingPlayerID on this player
                            // together form the link between the two; both are set in this block.
                            player.CaughtByPlayerID = GetID();
                            // Movement flags are cleared one by one so the caught player is not
                            // left falling, rolling, crouching, lying or climbing in any mode.
                            player.Falling = false;
                            player.FullLanding = false;
                            player.TimeSequence.TimeJumpTimeout = 0f;
                            player.TimeSequence.TimeTriggerJump = 0f;
                            player.Rolling = false;
                            player.Crouching = false; //Not uncrouch functions in multi, do it manually
                            player.LayingOnGround = false;
                            player.Climbing = false; //Not stop climbing functions in multi, do it manually
                            this.HoldingPlayerID = player.GetID();
                            // The caught player is positioned at once instead of waiting for the
                            // next update.
                            UpdateCaughtPlayerPosition(player, false);
                            //Fix rare deadlock with caught players
                            player.UpdateResyncBox2DContacts();
                            // Both players changed state, so both are flagged with
                            // ImportantUpdate.
                            this.ImportantUpdate = true;
                            player.ImportantUpdate = true;
                            break;
                        }
                        else
                        {
                            // A player that cannot be caught but is itself diving and within reach
                            // collides head-on: both players fall and the loop stops.
                            if (player.Diving && PlayerWithinDiveReach(player))
                            {
                                SoundHandler.PlaySound("PlayerDiveCatch", this.Position, this.GameWorld);
                                player.Fall();
                                this.Fall();
                                break;
                            }
                        }
                    }
                }
            }

            // Becomes true when a world object blocks the dive at body height; the feet check
            // below may clear it again.
            bool queryResult = false;
            // Ray 0 runs along the upperBound.Y edge and ray 1 along the lowerBound.Y edge, both
            // from upperBound.X toward lowerBound.X by default.
            m_rayCastInputs[0].p1 = new Vector2(container.upperBound.X, container.upperBound.Y);
            m_rayCastInputs[0].p2 = new Vector2(container.lowerBound.X, container.upperBound.Y);
            m_rayCastInputs[1].p1 = new Vector2(container.upperBound.X, container.lowerBound.Y);
            m_rayCastInputs[1].p2 = new Vector2(container.lowerBound.X, container.lowerBound.Y);
            // Facing right (1) swaps the X ends so both rays run from lowerBound.X to
            // upperBound.X, i.e. in the facing direction.
            if (this.LastDirectionX == 1)
            {
                m_rayCastInputs[0].p1.X = container.lowerBound.X;
                m_rayCastInputs[0].p2.X = container.upperBound.X;
                m_rayCastInputs[1].p1.X = container.lowerBound.X;
                m_rayCastInputs[1].p2.X = container.upperBound.X;
            }
            // Objects that will be pushed and damaged if the dive turns out to be blocked.
            List<ObjectData> objectsToAffect = new List<ObjectData>();
            bool isBackmostHitTinyPriorized = false;
            // Returning false from the callback ends the query, so it stops at the first fixture
            // that either ray hits.
            this.WorldBody.GetWorld().QueryAABB(fixture =>
            {
                ObjectData objectData;
                // The shared collision gate drops sensors, players and filtered-out fixtures; for
                // BreakOnDive objects it may destroy them and report no collision.
                if (CheckCollisionFixture(fixture, true, out objectData))
                {
                    RayCastOutput rayCastOutput;
                    bool isHit0 = fixture.RayCast(out rayCastOutput, ref this.m_rayCastInputs[0]);
                    bool isHit1 = fixture.RayCast(out rayCastOutput, ref this.m_rayCastInputs[1]);
                    if (isHit0 || isHit1)
                    {
                        // Set when one fixture is crossed by both rays; it then picks the shorter
                        // 4.5 feet extension below instead of 12.5, and once true it stays true.
                        isBackmostHitTinyPriorized = (isHit0 && isHit1) ? true : isBackmostHitTinyPriorized;
                        if (!objectsToAffect.Contains(objectData))
                        {
                            objectsToAffect.Add(objectData);
                        }
                        queryResult = true;
                        return false;
                    }
                }
                return true;
            }, ref container);
            if (queryResult)
            {
                this.GetAABBFeet(out container);
                // The feet box is stretched 12.5 world units lower when only one ray hit, or 4.5
                // when both did; any solid fixture in that range means the player has footing and
                // the dive is not treated as blocked.
                container.lowerBound.Y -= Converter.WorldToBox2D(!isBackmostHitTinyPriorized ? 12.5f : 4.5f);
                this.WorldBody.GetWorld().QueryAABB(fixture =>
                {
                    ObjectData objectData;
                    if (CheckCollisionFixture(fixture, false, out objectData))
                    {
                        queryResult = false; //Properly has feet, no curb to mount...
                        return false;
                    }
                    return true;
                }, ref container);
            }
            if (queryResult)
            {
                for (int i = 0; i < objectsToAffect.Count; i++)
                {
                    ObjectData objectData = objectsToAffect[i];
                    // The pushing mass is the smallest of the object's mass, the player's mass and
                    // 30 kg in Box2D units, so a light object is pushed with its own mass and a
                    // heavy one with at most the player's or the cap.
                    float mass = Math.Min(Math.Min(objectData.Body.GetMass(), this.WorldBody.GetMass()), Converter.ConvertMassKGToBox2D(30f));
                    // Impulse is 4·mass in the facing direction and 2·mass along +Y, applied one
                    // Box2D unit ahead of the player's body position at body height.
                    objectData.Body.ApplyLinearImpulse(new Vector2(this.LastDirectionX * 4f * mass, mass * 2f), new Vector2(this.WorldBody.GetPosition().X + this.LastDirectionX, this.WorldBody.GetPosition().Y));
                    // Damage is applied only on a non-client owner; clients apply the impulse
                    // alone.
                    if (objectData.Destructable && objectData.GameOwner != GameOwnerEnum.Client)
                    {
                        // Each blocked dive deals 5 impact damage, and the object is destroyed
                        // once its health fullness reaches 0 or below.
                        objectData.TakeImpactDamage(5f);
                        if (objectData.Health.Fullness <= 0f)
                        {
                            objectData.Destroy();
                        }
                    }
                }
            }
            // True means an object blocked the dive at body height and there was no footing under
            // the feet.
            return queryResult;
        }

        /// <summary>
        /// Checks if the fixture collides correctly
        /// </summary>
        /// <param name="fixture"></param>
        /// <param name="ignoreClouds"></param>
        /// <param name="objectData"></param>
        /// <param name="compensationDistance"></param>
        /// <returns></returns>
        public bool CheckCollisionFixture(Fixture fixture, bool ignoreClouds, out ObjectData objectData, float compensationDistance = 0f)
        {
            // objectData starts null, so callers get null for fixtures rejected at the first test.
            objectData = null;
            // Null fixtures, fixtures without user data and sensors never collide.
            if (fixture == null || fixture.GetUserData() == null || fixture.IsSensor()) return false;
            // The user data is cast directly, so a fixture whose user data is not ObjectData
            // throws InvalidCastException here.
            objectData = (ObjectData)fixture.GetUserData();
            // Players never count as solid here, though objectData is already set for the caller.
            if (objectData.IsPlayer) return false;

            Filter fixtureFilter;
            fixture.GetFilterData(out fixtureFilter);
            // The base result is the Box2D filter test between the player's collision filter and
            // the fixture's filter.
            bool result = Settings.b2ShouldCollide(this.m_playerFilterCollision, fixtureFilter);
            if (result)
            {
                // Cloud fixtures get their own tests in this order: contacts on the player body, a
                // position test for clouds not in contact, standing on the cloud or a neighbour,
                // and finally a high-speed approach test; any passing test returns true.
                if (fixture.IsCloud())
                {
                    Vector2 cloudWorldNormal = fixture.GetCloudWorldNormal();
                    bool hitCloudNeighbour = false;
                    // Walks every contact edge on the player's body, looking for contacts with
                    // this cloud's body or its neighbours.
                    ContactEdge contactEdge = this.WorldBody.GetContactList();
                    while (contactEdge != null)
                    {
                        // Records any contact with the cloud's own body, whatever its flags, so
                        // the fallback position test at the end runs only for clouds with no such
                        // contact.
                        if (contactEdge.Other == fixture.GetBody())
                        {
                            hitCloudNeighbour = true;
                        }
                        if (!contactEdge.Contact.BeginFlag) //Don't do this if contact is registered incorrectly
                        {
                            // Neighbouring clouds, as reported by the world contact listener,
                            // count the same as the tested cloud.
                            if (contactEdge.Other == fixture.GetBody() || m_worldContactListener.CheckCloudNeighbours(fixture, contactEdge.Other.GetFixtureList()))
                            {
                                if (!contactEdge.Contact.IsTouching()) //Early test to check if fixture is in disabled state, then contact is touching false but the contact list is still in an enabled state...(Removing this test will cause several bugs including clouds)
                                {
                                    // A non-touching contact falls back to the geometric position
                                    // test.
                                    if (CheckCollisionFixtureCloudPosition(fixture, cloudWorldNormal, compensationDistance))
                                    {
                                        this.m_repositionToCloudCounter = 0;
                                        return true;
                                    }
                                }
                                else if (contactEdge.Contact.LastContactEnabledFlag) //Extra test to check relative velocity speed to cloud true(This is to allow standing start standing on moving objects)
                                {
                                    // For an enabled touching contact, the relative velocity is
                                    // projected onto the cloud normal; a component of 1 or less
                                    // counts as resting, so players standing on moving objects
                                    // keep colliding.
                                    Vector2 relativeVelocity = this.WorldBody.GetLinearVelocity() - fixture.GetBody().GetLinearVelocityFromWorldPoint(this.WorldBody.GetPosition());
                                    SFDMath.ProjectUonV(ref relativeVelocity, ref cloudWorldNormal, out relativeVelocity);
                                    if (relativeVelocity.Length() > 1f) //Check if the relative velocity is significant
                                    {
                                        relativeVelocity.Normalize();
                                        float relativeVelocityDotNormal = Vector2.Dot(cloudWorldNormal, relativeVelocity);
                                        // Example: normal (0,1) and projected velocity (0,-3) give
                                        // length 3 and dot -1, so it collides; (0,3) gives dot 1
                                        // and the player passes through.
                                        if (relativeVelocityDotNormal < 0.1f)
                                        {
                                            // Each successful cloud collision resets the
                                            // reposition counter; only the standing-on path below
                                            // increments it.
                                            this.m_repositionToCloudCounter = 0;
                                            return true;
                                        }
                                    }
                                    else
                                    {
                                        this.m_repositionToCloudCounter = 0;
                                        return true;
                                    }
                                }
                            }
                        }
                        contactEdge = contactEdge.Next;
                    }
                    // Runs only when no contact with this cloud's body was found in the list
                    // above.
                    if (!hitCloudNeighbour)
                    {
                        //Extra test in case of new cloud. Cloud might not be registered as a neighbour
                        if (CheckCollisionFixtureCloudPosition(fixture, cloudWorldNormal, compensationDistance))
                        {
                            this.m_repositionToCloudCounter = 0;
                            return true;
                        }
                    }
                    //Oneway stall prevention
                    if (this.StandingOnBody != null)
                    {
                        // The standing fixture is the tested fixture if it is on the body being
                        // stood on, otherwise the first cloud fixture of that body.
                        Fixture fixtureStandingOn = null;
                        if (fixture.GetBody() == this.StandingOnBody)
                        {
                            fixtureStandingOn = fixture;
                        }
                        else
                        {
                            Fixture standingOnFixture = this.StandingOnBody.GetFixtureList();
                            while (standingOnFixture != null)
                            {
                                if (standingOnFixture.IsCloud())
                                {
                                    fixtureStandingOn = standingOnFixture;
                                    break;
                                }
                                standingOnFixture = standingOnFixture.GetNext();
                            }
                        }
                        // Standing on this cloud or a neighbour of it counts as a collision and is
                        // the one path that increments m_repositionToCloudCounter.
                        if (fixtureStandingOn != null && (fixtureStandingOn == fixture || m_worldContactListener.CheckCloudNeighbours(fixture, fixtureStandingOn)))
                        {
                            this.m_repositionToCloudCounter++;
                            return true;
                        }
                    }
                    else
                    {
                        // Without anything under the player, only a fast approach counts: a
                        // relative speed along the normal above 6 moving against or across the
                        // normal (dot below 0.1).
                        Vector2 relativeVelocity = this.WorldBody.GetLinearVelocity() - fixture.GetBody().GetLinearVelocityFromWorldPoint(this.WorldBody.GetPosition());
                        SFDMath.ProjectUonV(ref relativeVelocity, ref cloudWorldNormal, out relativeVelocity);
                        if (relativeVelocity.Length() > 6f) //Check if the relative velocity is significant while high
                        {
                            relativeVelocity.Normalize();
                            float relativeVelocityDotNormal = Vector2.Dot(cloudWorldNormal, relativeVelocity);
                            if (relativeVelocityDotNormal < 0.1f)
                            {
                                this.m_repositionToCloudCounter = 0;
                                return true;
                            }
                        }
                    }
                    // A cloud that fails every test above is passed through.
                    return false;
                }
                else
                {
                    // A diving player breaks BreakOnDive objects; the test runs on a non-client
                    // owner or on the local player.
                    if (this.Diving && objectData.BreakOnDive && (this.GameOwner != GameOwnerEnum.Client || this.IsLocal))
                    {
                        // Direction of motion relative to the object; equal velocities give a zero
                        // vector whose normalisation is caught by the validity check.
                        Vector2 diveDirection = this.WorldBody.GetLinearVelocity() - objectData.Body.GetLinearVelocity();
                        diveDirection.Normalize(); //Careful, grid hit can occur very close to player, cause NaN
                        if (MathUtils.IsValid(diveDirection))
                        {
                            // The hit direction is measured from a point two circle radii behind
                            // the player, so an object already overlapping the player still lies
                            // ahead of that point.
                            Vector2 hitDirection = objectData.Body.GetPosition() - (this.WorldBody.GetPosition() - diveDirection * BODY_CIRCLE_RADIUS_BOX2D * 2f); //Expand collision to not appear inside object
                            hitDirection.Normalize();
                            if (MathUtils.IsValid(hitDirection))
                            {
                                // A dot above 0.1 means the object lies roughly in the direction
                                // of relative motion.
                                if (Vector2.Dot(hitDirection, diveDirection) > 0.1f)
                                {
                                    // While ScanningRelativeBody is set nothing is destroyed or
                                    // ignored, but the object still does not collide.
                                    if (!this.ScanningRelativeBody)
                                    {
                                        if (this.GameOwner != GameOwnerEnum.Client)
                                        {
                                            objectData.Destroy();
                                        }
                                        // The body is ignored for 250 so the player passes through
                                        // while the object is removed.
                                        this.StartIgnoreBodyID(fixture.GetBody().BodyID, 250f); //Relative body is recreated when velocity speed is low
                                    }
                                    // A broken or breakable object ahead of the dive never blocks
                                    // it.
                                    return false;
                                }
                            }
                        }
                    }
                    // Non-cloud fixtures otherwise keep the plain filter result.
                    return result;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true when the relative velocity along worldNormal is at most speedTreshold, or
        /// above it but pointing against or across the normal (dot below 0.1); e.g. with threshold
        /// 2 a speed of 5 straight along the normal returns false.
        /// </summary>
        internal bool CheckRelativeVelocitySpeedOnFixturePositive(Fixture fixture, Vector2 worldNormal, float speedTreshold = 2f)
        {
            Vector2 relativeVelocity = this.WorldBody.GetLinearVelocity() - fixture.GetBody().GetLinearVelocityFromWorldPoint(this.WorldBody.GetPosition());
            SFDMath.ProjectUonV(ref relativeVelocity, ref worldNormal, out relativeVelocity);
            if (relativeVelocity.Length() > speedTreshold) //Check if the relative velocity is significant
            {
                relativeVelocity.Normalize();
                float relativeVelocityDotNormal = Vector2.Dot(worldNormal, relativeVelocity);
                if (relativeVelocityDotNormal < 0.1f)
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Passes when the player lies on the normal side of the cloud, allowing for an offset, and
        /// is not moving away along the normal faster than 1.
        /// </summary>
        private bool CheckCollisionFixtureCloudPosition(Fixture fixture, Vector2 cloudWorldNormal, float compensationDistance)
        {
            bool result = false; //Assume false
            //Compensate test for relative body position
            Vector2 relativePos = this.WorldBody.GetPosition() - cloudWorldNormal * Converter.WorldToBox2D(4f - compensationDistance) - fixture.GetCloudWorldPoint();
            // Only the component along the normal matters, so horizontal distance from the cloud
            // point is ignored.
            SFDMath.ProjectUonV(ref relativePos, ref cloudWorldNormal, out relativePos);
            relativePos.Normalize();
            // A zero projection, with the shifted point exactly on the cloud line, cannot be
            // normalised and is treated as passing.
            if (MathUtils.IsValid(relativePos))
            {
                float relativePosDotNormal = Vector2.Dot(relativePos, cloudWorldNormal);
                if (relativePosDotNormal >= 0f)
                {
                    result = true;
                }
            }
            else
            {
                result = true;
            }
            if (result)
            {
                result = false;
                //Extra test for relative speed against cloud
                Vector2 relativeVelocity = this.WorldBody.GetLinearVelocity() - fixture.GetBody().GetLinearVelocityFromWorldPoint(this.WorldBody.GetPosition());
                SFDMath.ProjectUonV(ref relativeVelocity, ref cloudWorldNormal, out relativeVelocity);
                if (relativeVelocity.Length() > 1f) //Check if the relative velocity is significant
                {
                    relativeVelocity.Normalize();
                    float relativeVelocityDotNormal = Vector2.Dot(fixture.GetCloudWorldNormal(), relativeVelocity);
                    if (relativeVelocityDotNormal < 0.1f)
                    {
                        result = true;
                    }
                }
                else
                {
                    result = true;
                }
                if (result)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Check if the climb jump go's through
        /// </summary>
        public void CheckClimbJump()
        {
            // Re-runs the climb check with up intent so the ladder fixtures and m_climbTopNormal
            // are fresh before deciding.
            if (this.Climbing)
            {
                this.CheckClimbing(1);
                if (this.Climbing)
                {
                    // Jumps off only when up is blocked and the top normal's |Y| exceeds its X
                    // component, e.g. normal (0,1) jumps while (1,0) does not.
                    if (!this.CanClimbUp() && Math.Abs(this.m_climbTopNormal.Y) > this.m_climbTopNormal.X)
                    {
                        this.Jump();
                    }
                }
            }
        }

        /// <summary>
        /// CLimb downwards
        /// </summary>
        public void CheckClimbDown()
        {
            // Runs only when the player is not moving or is in the air.
            if (this.Movement == MovementType.NoMovement || this.InAir)
            {
                // When Down is not pressed, a down climb check is made that is always allowed to
                // enter climbing.
                if (!this.VirtualKeyboard.PressingKey(StateVirtualKeyboard.ControlKey.Down, false))
                {
                    this.CheckClimbing(-1, true);
                }
            }
        }

        /// <summary>
        /// Checks if the player can climb
        /// </summary>
        /// <param name="climbDirection"></param>
        public void CheckClimbing(int climbDirection)
        {
            // Entry is allowed for any non-down intent, or for down intent in the air, so pressing
            // down on the ground cannot start a climb through this overload.
            this.CheckClimbing(climbDirection, (climbDirection != -1) || this.InAir);
        }

        /// <summary>
        /// Checks if the player can climb. The last variable defines if it is allowed to enter
        /// </summary>
        /// <param name="climbDirection">The direction the player intends to go. 1 positive, -1 negative, 0 no intention of moving</param>
        /// <param name="allowedToEnterClimb">Describes if the player is allowed to enter climbing mode</param>
        public void CheckClimbing(int climbDirection, bool allowedToEnterClimb)
        {
            // Cleared on every call; an early return leaves them null, and UpdateClimbVelocity
            // then skips ladder centring.
            m_climbLastLadderTop = null;
            m_climbLastLadderBot = null;
            m_climbLastLadderCloud = null;

            // A player not yet climbing needs entry permission, a non-zero intent and no climbing
            // cooldown; a climbing player skips these tests.
            if (this.Climbing == false)
            {
                if (!allowedToEnterClimb)
                {
                    return;
                }
                if (climbDirection == 0)
                {
                    return;
                }
                if (this.TimeSequence.ClimbingOnCooldown)
                {
                    return;
                }
            }

            // Losing the ability to climb ends climbing and clears the direction immediately.
            if (!this.CanClimb())
            {
                this.Climbing = false;
                ClimbingDirection = 0;
                return;
            }

            if (!this.Climbing && this.WorldBody.GetLinearVelocity().Y > 2f) //Early test to allow easier initial climb entry from low falling speeds
            {
                return;
            }

            // Probe points: ptop is 8 world units along +Y from the body, pbot the body position
            // itself.
            Vector2 ptop = this.WorldBody.GetPosition() + Converter.ConvertWorldToBox2D(new Vector2(0f, 8f));
            Vector2 pbot = this.WorldBody.GetPosition();
            Vector2 pcloud = Vector2.Zero;
            // Inner horizontal ray offset is 4 world units and the vertical offset is 5 (6 − 1).
            float rayOffsetHoriInner = Converter.ConvertWorldToBox2D(4f);
            float rayOffsetver = Converter.ConvertWorldToBox2D(6f - 1f);
            Vector2 ptopl = ptop + new Vector2(-rayOffsetHoriInner, 0f);
            Vector2 ptopr = ptop + new Vector2(rayOffsetHoriInner, 0f);
            Vector2 pbotl = pbot + new Vector2(-rayOffsetHoriInner, -rayOffsetver);
            Vector2 pbotr = pbot + new Vector2(rayOffsetHoriInner, -rayOffsetver);
            RayCastInput rayCiCl = new RayCastInput() { maxFraction = 1f, p1 = ptopl, p2 = pbotl };
            RayCastInput rayCiCm = new RayCastInput() { maxFraction = 1f, p1 = ptopl, p2 = pbotl };
            RayCastInput rayCiCr = new RayCastInput() { maxFraction = 1f, p1 = ptopr, p2 = ptopl };
            float minFraction = 1f;
            // Ray from the top probe to the bottom probe, used to find the nearest ladder surface
            // normal.
            RayCastInput rayCi = new RayCastInput() { maxFraction = 1f, p1 = ptop, p2 = pbot };
            AABB container;
            this.GetAABBWhole(out container);
            // The query box is the whole-body box grown by 2 world units, so ladders slightly
            // beside the body are found.
            container.Grow(Converter.ConvertWorldToBox2D(2f));
            // The first query finds the first non-sensor cloud that any of the three short rays
            // crosses; setting m_climbLastLadderCloud also makes later callbacks skip work.
            this.GameWorld.GetActiveWorld.QueryAABB(fixture =>
            {
                if ((fixture.GetUserData() != null) && !fixture.IsSensor() && this.m_climbLastLadderCloud == null)
                {
                    if (fixture.IsCloud())
                    {
                        RayCastOutput rayOut;
                        if (fixture.RayCast(out rayOut, ref rayCiCl) || fixture.RayCast(out rayOut, ref rayCiCr) || fixture.RayCast(out rayOut, ref rayCiCm))
                        {
                            this.m_climbLastLadderCloud = fixture;
                            // pcloud keeps pbot's X; its Y applies the hit fraction to rayCiCl's
                            // vertical span and then drops 1 world unit below that.
                            pcloud = new Vector2(pbot.X, rayCiCl.p1.Y + rayOut.fraction * (rayCiCl.p2.Y - rayCiCl.p1.Y) - Converter.ConvertWorldToBox2D(1f));
                            return false;
                        }
                    }
                }
                return true;
            }, ref container);
            if (this.m_climbLastLadderCloud != null) //Avoid norm result when normal climbing
            {
                // Unless the player stands on the ground with up intent, the bottom probe is
                // lowered to pcloud when it is higher, so ladder tests at the feet run below the
                // cloud.
                if (!this.StandingOnGround || climbDirection != 1)
                {
                    if (pbot.Y > pcloud.Y)
                    {
                        pbot.Y = pcloud.Y;
                    }
                }
            }
            bool ladderOverlapCloud = false;
            // The second query visits every fixture: ladders containing ptop or pbot are recorded,
            // any ladder containing pcloud marks the overlap, and the ray hit with the smallest
            // fraction gives m_climbTopNormal, ties going to the later fixture.
            this.GameWorld.GetActiveWorld.QueryAABB(fixture =>
            {
                if ((fixture.GetUserData() != null) && !fixture.IsSensor())
                {
                    ObjectData objectData = ObjectData.Read(fixture);
                    if (objectData.Tile.IsLadder)
                    {
                        if (fixture.TestPoint(ptop))
                        {
                            this.m_climbLastLadderTop = fixture;
                        }
                        if (fixture.TestPoint(pbot))
                        {
                            this.m_climbLastLadderBot = fixture;
                        }
                        if (!ladderOverlapCloud && this.m_climbLastLadderCloud != null && fixture.TestPoint(pcloud))
                        {
                            ladderOverlapCloud = true;
                        }
                        RayCastOutput rayOut;
                        if (fixture.RayCast(out rayOut, ref rayCi))
                        {
                            if (rayOut.fraction <= minFraction)
                            {
                                minFraction = rayOut.fraction;
                                this.m_climbTopNormal = rayOut.normal;
                            }
                        }
                    }
                }
                return true;
            }, ref container);

            // Each clause below ends or refuses climbing; the unnamed fifth clause keeps a
            // grounded player without up intent standing on a ladder bottom that does not overlap
            // a cloud.
            if (
                (this.m_climbLastLadderTop == null && this.m_climbLastLadderBot == null) || //Not on touching a ladder whatsoever
                (!this.Climbing && ladderOverlapCloud && this.TryingToAim) || //Try to check if the player is on backgrounding cloud but merely standing, could reduce possible loop behavior
                (!this.Climbing && this.m_climbLastLadderTop == null && climbDirection == 1 && this.WorldBody.GetLinearVelocity().Y < 0f) || //Trying to climb from above
                (
                this.StandingOnGround &&
                climbDirection == -1 &&
                this.m_climbLastLadderBot == null) || //No intention of climbing down and not standing on ladder
                (
                this.StandingOnGround &&
                climbDirection != 1 &&
                this.m_climbLastLadderBot != null &&
                !ladderOverlapCloud
                ) ||
                (this.StandingOnGround && climbDirection == -1 && this.Crouching) ||
                (this.InAir && ladderOverlapCloud && climbDirection == 1 && this.m_climbLastLadderBot != null && this.m_climbLastLadderTop == null && !this.Climbing) //Hack fix climb down on cloud
                   )
            {
                // Leaving an active climb with up intent, or with down intent on a ladder bottom
                // over a cloud, lands the player standing on top.
                if (this.Climbing)
                {
                    this.ImportantUpdate = true;
                    if (climbDirection == 1 || (climbDirection == -1 && this.m_climbLastLadderBot != null && ladderOverlapCloud)) //If intending to go up stand on the top of cloud (Or a positive down intention on normal top ladders)
                    {
                        this.StandingOnGround = true;
                        this.InAir = false;
                    }
                    this.TimeSequence.TimeClimbJumpCooldown = 0f;
                    // Contacts are resynced after the standing state changes so Box2D contact
                    // flags match the new state.
                    this.UpdateResyncBox2DContacts();
                }
                // The down-through-cloud timer and slide speed are reset on every exit, climbing
                // or not.
                this.TimeSequence.TimeDisableDownThroughCloudWhileClimbing = 0f;
                ClimbDownCurrentSpeed = CLIMB_SPEED_DOWN_SLIDE_START;
                this.Climbing = false;
                return;
            }


            if (!this.Climbing)
            {
                if ((TimeSequence.TimeDisableDownThroughCloud > 0f) && this.m_climbLastLadderBot == null) //Special case to allow climb up from down through clouds
                {
                    return;
                }
                // At a ladder whose cloud overlaps but no ladder at the top probe, entry needs a
                // velocity relative to any body stood on that is above TRIGGER_FULL_LAND_VELOCITY.
                if (ladderOverlapCloud && this.m_climbLastLadderTop == null)
                {
                    // Velocity is scaled by VelocityNetworkFactor and made relative to the body
                    // stood on, so a moving platform does not trigger entry by itself.
                    Vector2 myVelocity = this.WorldBody.GetLinearVelocity() * this.VelocityNetworkFactor;
                    if (this.StandingOnBody != null)
                    {
                        myVelocity -= this.StandingOnBody.GetLinearVelocityFromWorldPoint(this.WorldBody.GetPosition());
                    }
                    if (myVelocity.Y <= TRIGGER_FULL_LAND_VELOCITY)
                    {
                        return;
                    }
                }
                this.ImportantUpdate = true;
                // Entering a climb from the ground turns the player airborne and ends cover.
                if (this.StandingOnGround)
                {
                    this.StandingOnGround = false;
                    this.InAir = true;
                    this.TakingCover = false;
                }
                if (!ladderOverlapCloud)
                {
                    // The smaller of CLIMB_SPEED_DOWN_SLIDE_START and the current Y velocity is
                    // taken, so a faster downward fall carries into the climb.
                    this.ClimbDownCurrentSpeed = CLIMB_SPEED_DOWN_SLIDE_START < this.WorldBody.GetLinearVelocity().Y ? CLIMB_SPEED_DOWN_SLIDE_START : this.WorldBody.GetLinearVelocity().Y; //Handle going from falling speed to climbing by initiating climbing with last velocity speed
                }
                else
                {
                    this.ClimbDownCurrentSpeed = CLIMB_SPEED_DOWN_SLIDE_START; //No special if on cloud
                }
                if (ladderOverlapCloud && climbDirection == -1)
                {
                    // Down intent over a cloud disables dropping through the cloud for 250 while
                    // the climb starts.
                    TimeSequence.TimeDisableDownThroughCloudWhileClimbing = 250f;
                }
                // Horizontal momentum is cleared so the climb starts without sideways drift.
                this.AirControlBaseVelocity = Vector2.Zero;
                this.CurrentSpeed.X = 0f;
            }
            else if (this.m_climbLastLadderBot != null)
            {
                if (ladderOverlapCloud && this.StandingOnGround)
                {
                    //Don't grab ladder cloud when potentially intending to drop down
                    if (climbDirection == -1)
                    {
                        // While climbing, standing on a ladder bottom over a cloud with Down held,
                        // climbing ends so the player can drop through.
                        if (this.VirtualKeyboard.PressingKey(StateVirtualKeyboard.ControlKey.Down, false))
                        {
                            this.Climbing = false;
                            ClimbingDirection = 0;
                            return;
                        }
                        else
                        {
                            //This allow to climb down after dropping
                            TimeSequence.TimeDisableDownThroughCloudWhileClimbing = 250f;
                        }
                    }
                }
            }

            // Every path that reaches here starts or continues climbing: bursts and firing are
            // stopped and aiming actions are reset to Idle.
            this.WeaponAbortBurstMode();
            this.StandingOnGround = false;
            this.InAir = true;
            this.Sprinting = false;
            this.Climbing = true;
            this.FireSequence.Reset();
            if (this.CurrentAction == PlayerAction.HipFire || this.CurrentAction == PlayerAction.ManualAim)
            {
                this.CurrentAction = PlayerAction.Idle;
            }
            // A change of direction resets the slide speed with the same rule as entry and flags
            // an important update.
            if (ClimbingDirection != climbDirection)
            {
                if (!ladderOverlapCloud)
                {
                    this.ClimbDownCurrentSpeed = CLIMB_SPEED_DOWN_SLIDE_START < this.WorldBody.GetLinearVelocity().Y ? CLIMB_SPEED_DOWN_SLIDE_START : this.WorldBody.GetLinearVelocity().Y; //Handle going from falling speed to climbing by initiating climbing with last velocity speed
                }
                else
                {
                    this.ClimbDownCurrentSpeed = CLIMB_SPEED_DOWN_SLIDE_START; //No special if on cloud
                }
                this.ImportantUpdate = true;
            }
            ClimbingDirection = climbDirection;
            // Up intent with no room above becomes direction 0, so the player holds position.
            if (ClimbingDirection == 1 && !CanClimbUp())
            {
                ClimbingDirection = 0;
            }
        }

        /// <summary>
        /// Vertical climbing speed for the owning or local player; UpdateClimbVelocity raises,
        /// clamps and applies it, and resets it to CLIMB_SPEED_DOWN_SLIDE_START whenever the player
        /// is not climbing.
        /// </summary>
        public float ClimbDownCurrentSpeed { get; set; }

        /// <summary>
        /// Updates the velocity of the player while climbing
        /// </summary>
        /// <param name="ms"></param>
        private void UpdateClimbVelocity(float ms)
        {
            // Remote players on a client are driven from their current body velocity instead of
            // ClimbDownCurrentSpeed.
            if (this.GameOwner == GameOwnerEnum.Client && (!this.IsLocal))
            {
                if (this.Climbing)
                {
                    Vector2 myVelocity = this.WorldBody.GetLinearVelocity();
                    bool changedY = false;
                    if (this.ClimbingDirection == 1)
                    {
                        if (myVelocity.Y < CLIMB_SPEED_DOWN_SLIDE_START)
                        {
                            changedY = true;
                            // Up climbing raises Y velocity by 0.1 per ms (1.6 at 16 ms) until
                            // CLIMB_SPEED_DOWN_SLIDE_START, after which Y is fixed at 2.
                            myVelocity.Y += 0.1f * ms;
                        }
                        else
                        {
                            myVelocity.Y = 2f;
                        }
                    }
                    else if (this.ClimbingDirection == -1)
                    {
                        changedY = true;
                        // Down climbing adds slide gravity per ms and never lets Y drop below
                        // CLIMB_SPEED_DOWN_SLIDE_MAX.
                        myVelocity.Y += CLIMB_SPEED_DOWN_SLIDE_GRAVITY * ms;
                        if (myVelocity.Y < CLIMB_SPEED_DOWN_SLIDE_MAX)
                        {
                            myVelocity.Y = CLIMB_SPEED_DOWN_SLIDE_MAX;
                        }
                    }
                    else
                    {
                        // With no direction, Y rises by 0.1 per ms toward zero and is capped at 0,
                        // so the player settles rather than drifting up.
                        if (myVelocity.Y < CLIMB_SPEED_DOWN_SLIDE_START)
                        {
                            changedY = true;
                            myVelocity.Y += 0.1f * ms;
                        }
                        if (myVelocity.Y > 0f)
                        {
                            changedY = false;
                            myVelocity.Y = 0f;
                        }
                    }
                    this.WorldBody.SetLinearVelocity(new Vector2(myVelocity.X, myVelocity.Y));
                }
            }
            else
            {
                if (this.Climbing)
                {
                    if (this.ClimbingDirection == 1)
                    {
                        if (this.ClimbDownCurrentSpeed < CLIMB_SPEED_DOWN_SLIDE_START)
                        {
                            this.ClimbDownCurrentSpeed += 0.1f * ms;
                            this.WorldBody.SetLinearVelocity(new Vector2(this.WorldBody.GetLinearVelocity().X, this.ClimbDownCurrentSpeed));
                        }
                        else
                        {
                            this.WorldBody.SetLinearVelocity(new Vector2(this.WorldBody.GetLinearVelocity().X, 2f));
                        }
                    }
                    else if (this.ClimbingDirection == -1)
                    {
                        // The target X is the top ladder's body X, else the bottom ladder's, else
                        // the current X (no centring).
                        Vector2 pos = this.WorldBody.GetPosition();
                        if (this.m_climbLastLadderTop != null && this.m_climbLastLadderTop.GetBody() != null)
                        {
                            pos.X = this.m_climbLastLadderTop.GetBody().GetPosition().X;
                        }
                        else if (this.m_climbLastLadderBot != null && this.m_climbLastLadderBot.GetBody() != null)
                        {
                            pos.X = this.m_climbLastLadderBot.GetBody().GetPosition().X;
                        }
                        Vector2 bodyOffset = pos - this.WorldBody.GetPosition(); //Faint force to keep player centered on ladder
                        this.ClimbDownCurrentSpeed += CLIMB_SPEED_DOWN_SLIDE_GRAVITY * ms;
                        if (this.ClimbDownCurrentSpeed < CLIMB_SPEED_DOWN_SLIDE_MAX)
                        {
                            this.ClimbDownCurrentSpeed = CLIMB_SPEED_DOWN_SLIDE_MAX;
                        }
                        // Offsets under 0.05 replace the X velocity with the offset itself; larger
                        // ones add the offset to the existing X velocity.
                        if (Math.Abs(bodyOffset.X) < 0.05f)
                        {
                            this.WorldBody.SetLinearVelocity(new Vector2(bodyOffset.X, this.ClimbDownCurrentSpeed));
                        }
                        else
                        {
                            this.WorldBody.SetLinearVelocity(new Vector2(this.WorldBody.GetLinearVelocity().X + bodyOffset.X, this.ClimbDownCurrentSpeed));
                        }

                        // On a non-client owner, a player sliding down knocks off climbing players
                        // below it within 10 world units horizontally and 16 vertically.
                        if (this.GameOwner != GameOwnerEnum.Client)
                        {
                            for (int i = 0; i < this.GameWorld.Players.Count; i++)
                            {
                                Player player = this.GameWorld.Players[i];
                                if (player != this && player.Climbing)
                                {
                                    if (Math.Abs(player.ObjectData.GetWorldPosition().X - this.ObjectData.GetWorldPosition().X) <= 10f && player.ObjectData.GetWorldPosition().Y < this.ObjectData.GetWorldPosition().Y)
                                    {
                                        if (Math.Abs(player.ObjectData.GetWorldPosition().Y - this.ObjectData.GetWorldPosition().Y) <= 16f)
                                        {
                                            player.Fall();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Idle on the ladder: the stored speed rises 0.1 per ms and is capped at
                        // 0, then applied as Y velocity.
                        if (this.ClimbDownCurrentSpeed < CLIMB_SPEED_DOWN_SLIDE_START)
                        {
                            this.ClimbDownCurrentSpeed += 0.1f * ms;
                            if (this.ClimbDownCurrentSpeed > 0f)
                            {
                                this.ClimbDownCurrentSpeed = 0f;
                            }
                            this.WorldBody.SetLinearVelocity(new Vector2(this.WorldBody.GetLinearVelocity().X, this.ClimbDownCurrentSpeed));
                        }
                        else
                        {
                            this.WorldBody.SetLinearVelocity(new Vector2(this.WorldBody.GetLinearVelocity().X, 0f));
                        }
                    }
                }
                else
                {
                    this.ClimbDownCurrentSpeed = CLIMB_SPEED_DOWN_SLIDE_START;
                }
            }
        }

        /// <summary>
        /// Checks if force kneel should be set
        /// </summary>
        /// <param name="gravityLine"></param>
        private void CheckForceKneel(Vector2 gravityLine)
        {
            // Force-kneel is only evaluated on the ground; in the air it is cleared.
            if (this.StandingOnGround)
            {
                bool doForceKneel = false;
                AABB container = default(AABB);
                RayCastOutput rayCo;
                ObjectData od;
                float vOffset = Converter.ConvertWorldToBox2D(2.4f);
                float height = Converter.ConvertWorldToBox2D(ENERGY_BLOCK_AMOUNT);
                Vector2 horUnitLine = gravityLine;
                // horUnitLine is gravityLine rotated 90° counter-clockwise, the sideways axis for
                // the probes.
                SFDMath.RotateVector90CCW(ref gravityLine, out horUnitLine);
                // Rays 0 and 1 run from 2.4 world units either side of the body a distance
                // ENERGY_BLOCK_AMOUNT against gravityLine.
                this.m_rayCastInputs[0].p1 = this.WorldBody.Position + horUnitLine * vOffset;
                this.m_rayCastInputs[0].p2 = this.WorldBody.Position + horUnitLine * vOffset - gravityLine * height;
                this.m_rayCastInputs[1].p1 = this.WorldBody.Position - horUnitLine * vOffset;
                this.m_rayCastInputs[1].p2 = this.WorldBody.Position - horUnitLine * vOffset - gravityLine * height;
                vOffset = Converter.ConvertWorldToBox2D(3.5f);
                height = Converter.ConvertWorldToBox2D(13.1f);
                // Ray 2 runs sideways from −3.5 to +3.5 world units at 13.1 units against
                // gravityLine, the overhead level tested for low ceilings; ray 3 is its reverse.
                this.m_rayCastInputs[2].p1 = this.WorldBody.GetPosition() - horUnitLine * vOffset - gravityLine * height;
                this.m_rayCastInputs[2].p2 = this.WorldBody.GetPosition() + horUnitLine * vOffset - gravityLine * height;
                this.m_rayCastInputs[3].p1 = this.m_rayCastInputs[2].p2;
                this.m_rayCastInputs[3].p2 = this.m_rayCastInputs[2].p1;
                AABB.Create(
                    ref container,
                    this.WorldBody.Position + horUnitLine * vOffset - gravityLine * height,
                    this.WorldBody.GetPosition() - horUnitLine * vOffset, 0.05f);
                // The player's own circle and polygon fixtures are excluded so the body never
                // forces its own kneel.
                Fixture plrCircle = this.GetFixtureCircle();
                Fixture plrRectangle = this.GetFixturePolygon();
                Vector2 hitPoint = Vector2.Zero;
                bool isHit = false;
                Filter fixtureFilter;

                this.WorldBody.GetWorld().QueryAABB(delegate(Fixture fixture)
                {
                    if (((fixture.GetUserData() != null) & !fixture.IsSensor()) && ((fixture != plrCircle) & (fixture != plrRectangle)))
                    {
                        fixture.GetFilterData(out fixtureFilter);
                        if (!Settings.b2ShouldCollide(this.m_playerFilterCollision, fixtureFilter))
                        {
                            return true;
                        }
                        isHit = false;
                        // The loop tests only ray 2.
                        for (int i = 2; i < 3; i++)
                        {
                            // A fixture counts as hit when it contains either ray end or the ray
                            // crosses it.
                            if (fixture.TestPoint(this.m_rayCastInputs[i].p1))
                            {
                                isHit = true;
                                hitPoint = this.m_rayCastInputs[i].p1;
                            }
                            else if (fixture.TestPoint(this.m_rayCastInputs[i].p2))
                            {
                                isHit = true;
                                hitPoint = this.m_rayCastInputs[i].p1;
                            }
                            else if (fixture.RayCast(out rayCo, ref this.m_rayCastInputs[i]))
                            {
                                isHit = true;
                                hitPoint = this.m_rayCastInputs[i].GetHitPosition(rayCo.fraction);
                            }
                            if (isHit)
                            {
                                if (i < 2)
                                {
                                    if (this.CheckCollisionFixture(fixture, false, out od))
                                    {
                                        doForceKneel = true;
                                        return false;
                                    }
                                }
                                else
                                {
                                    // Velocity of the hit fixture relative to the player at the
                                    // hit point.
                                    Vector2 relativeVelocity = fixture.GetBody().GetLinearVelocityFromWorldPoint(hitPoint) - this.WorldBody.GetLinearVelocity();
                                    if (MathUtils.IsValid(relativeVelocity) && relativeVelocity.Length() > 1f) //Check if the relative velocity is significant
                                    {
                                        SFDMath.ProjectUonV(ref relativeVelocity, ref gravityLine, out relativeVelocity);
                                        relativeVelocity.Normalize();
                                        // With relative speed above 1, the kneel is forced only
                                        // when the object moves along gravityLine, toward the
                                        // player from the overhead ray, or when the projection is
                                        // zero.
                                        if ((!MathUtils.IsValid(relativeVelocity)) || Vector2.Dot(gravityLine, relativeVelocity) > 0)
                                        {
                                            if (this.CheckCollisionFixture(fixture, false, out od))
                                            {
                                                doForceKneel = true;
                                                return false;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A slow or invalid relative velocity forces the kneel
                                        // whenever the fixture passes the collision gate.
                                        if (this.CheckCollisionFixture(fixture, false, out od))
                                        {
                                            doForceKneel = true;
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    return true;
                }, ref container);
                // ForceKneel is set to the query result, so it is cleared when nothing overhead
                // qualifies.
                this.ForceKneel = doForceKneel;
            }
            else
            {
                this.ForceKneel = false;
            }
        }

        /// <summary>
        /// Gets the world contact listener
        /// </summary>
        internal WorldContactListener WorldContactListener
        {
            // Exposes the listener whose CheckCloudNeighbours the cloud tests rely on.
            get { return this.m_worldContactListener; }
        }

        /// <summary>
        /// Returns false only when the velocity component along the gravity line normal exceeds 0.5
        /// and points against that normal; e.g. normal (0,1) and velocity (0,-2) give false,
        /// (0,0.3) gives true.
        /// </summary>
        private bool FallingTowardsGround(Vector2 relativVelocity)
        {
            Vector2 gravityLineNormal = this.GetGravityLineNormal();
            SFDMath.ProjectUonV(ref relativVelocity, ref gravityLineNormal, out relativVelocity);
            if (relativVelocity.Length() > .5f)
            {
                Vector2 project = Vector2.Normalize(relativVelocity);
                if (Vector2.Dot(gravityLineNormal, project) < 0) { return false; }
            }
            return true;
        }
    }
}
