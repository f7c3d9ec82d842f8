/*
 * Extends Player with fire damage and the death sequence it can start, mirroring of motion through
 * portals, and timed ignoring of colliding bodies and object impacts. It also scans for nearby
 * bodies and usable objects and resolves melee and kick hits, syncing them between client and
 * server. Several kinds of state persist between calls: the ignore lists m_ignoredBodyIDs and
 * m_tempIgnoreObjectImpacts, the kick history m_recentlyHitObjectsInKick, and the usable-object
 * cache. Timed entries count down only when UpdateIgnoredBodyIDs, UpdateIgnoreObjectsImpacts and
 * UpdateAntiKicking run with the elapsed milliseconds or world time. HitObjectsInKick feeds both
 * the kick history and the impact ignore list, and HandleClientAction replays hits that a local
 * client reported through SyncClientAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SFD.Effects;
using SFD.Materials;
using SFD.Projectiles;
using SFD.Weapons;
using SFD.States;
using SFD.MenuControls;

namespace SFD
{
    public partial class Player
    {
        /// <summary>
        /// Runs in two stages: a living player loses health and may die, then a dead player,
        /// whether killed here or earlier, catches fire once. This second stage means fire reaching
        /// an existing corpse still burns it.
        /// </summary>
        public void TakeFireDamage(float damage)
        {
            if (!IsDead)
            {
                // With the cheat active, health and statistics stay untouched, but the fullness
                // check below still runs.
                if (!Cheat.InfiniteLife)
                {
                    this.Health.CurrentValue -= damage;
                    Statisticts.m_TotalFireDamageTaken += damage;
                }
                // IsDead is set first thing in this branch, so later calls skip the death sequence
                // and go straight to the burn check.
                if (this.Health.Fullness <= 0f)
                {
                    this.IsDead = true;
                    this.ForceServerMovementState(40);
                    this.ForceServerPositionState();
                    this.ActivatePlayerDeathSlowmotion();
                    this.CheckThrowableDisarm();
                    // When CheckRocketRideDeath returns true, no fall or kneel is chosen here.
                    bool rocketRideDeath = this.CheckRocketRideDeath();
                    if (!rocketRideDeath)
                    {
                        // A sprinting player always falls; otherwise GetDeathType picks between
                        // kneeling and falling in prioritized order.
                        if (this.Sprinting)
                        {
                            this.Fall();
                        }
                        else
                        {
                            Player.DeathType deathType = this.GetDeathType(Player.DeathType.DeathKneel | Player.DeathType.Fall, Player.DeathTypeOrder.Prioritized);
                            if (deathType == Player.DeathType.DeathKneel)
                            {
                                this.StartDeathKneel();
                            }
                            else
                            {
                                this.Fall();
                            }
                        }
                    }
                    // NextDouble is uniform in [0, 1), so a scream plays on about 1 in 100 deaths.
                    if (Constants.RANDOM.NextDouble() <= 0.01f)
                    {
                        this.PlayScream();
                    }
                    this.RunOnDeathPlayerTriggers();
                }
            }
            // The Burned flag makes the burn effect and sound play at most once per player. A
            // damage of zero or less never sets it.
            if (this.IsDead && !this.Burned && damage > 0f)
            {
                this.Burned = true;
                // A kneeling or staggering player keeps that animation; anyone else is knocked
                // down with a small upward push of (0, 3).
                if (!this.DeathKneeling && !this.Staggering)
                {
                    this.Fall(new Vector2(0f, 3f));
                }
                EffectHandler.PlayEffect("PLRB", this.Position, this.GameWorld);
                SoundHandler.PlaySound("Flamethrower", this.Position, this.GameWorld);
            }
        }

        /// <summary>
        /// Does nothing unless portalFlip is true. It mirrors every stored horizontal speed and the
        /// dive rotation, then sets facing and body velocity for the exit direction.
        /// </summary>
        public void FlipMovement(PlayerMovement newMovement, bool portalFlip, Vector2 portalTargetBaseVelocityChange)
        {
            if (portalFlip)
            {
                this.CurrentSpeed.X = this.CurrentSpeed.X * -1f;
                this.CurrentTargetSpeed.X = this.CurrentTargetSpeed.X * -1f;
                this.DiveRotation = -this.DiveRotation;
                this.AirControlBaseVelocity.X = this.AirControlBaseVelocity.X * -1f;
                this.VirtualKeyboard.FlipMovement(newMovement);
                if (newMovement == PlayerMovement.Left)
                {
                    // A Disabled player, such as one riding a rocket, takes no facing from input,
                    // so its facing is mirrored instead.
                    if (this.CurrentAction != PlayerAction.Disabled)
                    {
                        this.LastDirectionX = -1;
                    }
                    else
                    {
                        this.LastDirectionX = -this.LastDirectionX;
                    }
                    // The magnitude of horizontal velocity is kept and its sign forced to the new
                    // direction. For example, an X velocity of 4 exiting Left becomes -4, then
                    // portalTargetBaseVelocityChange is added.
                    float velocityX = this.WorldBody.GetLinearVelocity().X;
                    this.WorldBody.SetLinearVelocity(portalTargetBaseVelocityChange + new Vector2((velocityX > 0f) ? (-velocityX) : velocityX, this.WorldBody.GetLinearVelocity().Y));
                }
                else if (newMovement == PlayerMovement.Right)
                {
                    if (this.CurrentAction != PlayerAction.Disabled)
                    {
                        this.LastDirectionX = 1;
                    }
                    else
                    {
                        this.LastDirectionX = -this.LastDirectionX;
                    }
                    float velocityX = this.WorldBody.GetLinearVelocity().X;
                    this.WorldBody.SetLinearVelocity(portalTargetBaseVelocityChange + new Vector2((velocityX > 0f) ? velocityX : (-velocityX), this.WorldBody.GetLinearVelocity().Y));
                }
                // Only a player already moving has Movement replaced, so a standing player stays
                // at None.
                if (this.Movement != PlayerMovement.None)
                {
                    this.Movement = newMovement;
                }
                // A local client marks its virtual keyboard for resending so the server also sees
                // the flipped input.
                if (this.IsLocal && this.GameOwner == GameOwnerEnum.Client && this.m_game.Client != null)
                {
                    this.m_game.Client.m_mustSendVirtualKeyboard = true;
                }
            }
        }

        /// <summary>
        /// Refreshes game-over state first, so the slowmotion and camera effect play only when this
        /// death ends the match.
        /// </summary>
        public void ActivatePlayerDeathSlowmotion()
        {
            this.GameWorld.UpdateGameOverData(false);
            if (this.GameWorld.GameOverData.IsOver)
            {
                this.GameWorld.SlowmotionHandler.AddSlowmotion(new Slowmotion(100f, 2000f, 1000f, 0.2f, 0));
                EffectHandler.PlayEffect("CAM_S", this.Position, this.GameWorld, new object[]
                {
                    0.5f,
                    200f,
                    false
                });
            }
        }

        /// <summary>
        /// Adds the body to the fixture filter's ignore set and starts a timer that
        /// UpdateIgnoredBodyIDs counts down.
        /// </summary>
        public void StartIgnoreBodyID(int bodyID, float ms)
        {
            Filter filterData;
            this.m_playerFixtureCircle.GetFilterData(out filterData);
            // The ignore dictionary is created on first use, and the changed filter is written
            // back through SetFilterData.
            if (filterData.bodyIDToIgnore == null)
            {
                filterData.bodyIDToIgnore = new Dictionary<int, ushort>();
            }
            if (!filterData.bodyIDToIgnore.ContainsKey(bodyID))
            {
                filterData.bodyIDToIgnore.Add(bodyID, 1);
            }
            this.m_playerFixtureCircle.SetFilterData(ref filterData);
            // An existing timer is only ever lengthened. With 200 ms left, a call with 150 keeps
            // 200, while a call with 500 sets 500.
            if (this.m_ignoredBodyIDs.ContainsKey(bodyID))
            {
                if (this.m_ignoredBodyIDs[bodyID] >= ms)
                {
                    return;
                }
                this.m_ignoredBodyIDs[bodyID] = ms;
                return;
            }
            else
            {
                this.m_ignoredBodyIDs.Add(bodyID, ms);
            }
        }

        /// <summary>
        /// The filter is written back only when the ID was actually in it; the timer entry is
        /// dropped either way.
        /// </summary>
        private void StopIgnoreBodyID(int bodyID)
        {
            Filter filterData;
            this.m_playerFixtureCircle.GetFilterData(out filterData);
            if (filterData.bodyIDToIgnore != null && filterData.bodyIDToIgnore.ContainsKey(bodyID))
            {
                filterData.bodyIDToIgnore.Remove(bodyID);
                this.m_playerFixtureCircle.SetFilterData(ref filterData);
            }
            if (this.m_ignoredBodyIDs.ContainsKey(bodyID))
            {
                this.m_ignoredBodyIDs.Remove(bodyID);
            }
        }

        private void UpdateIgnoredBodyIDs(float ms)
        {
            if (this.m_ignoredBodyIDs.Count > 0)
            {
                // Iterates over a copy of the keys because the loop writes values and
                // StopIgnoreBodyID removes entries, either of which would invalidate an enumerator
                // over the live dictionary.
                List<int> bodyIDs = new List<int>(this.m_ignoredBodyIDs.Keys);
                foreach (int bodyID in bodyIDs)
                {
                    // For example, a 300 ms timer updated with 16 ms per frame reaches -4 on the
                    // 19th call and is then cleared.
                    this.m_ignoredBodyIDs[bodyID] -= ms;
                    if (this.m_ignoredBodyIDs[bodyID] <= 0f)
                    {
                        this.StopIgnoreBodyID(bodyID);
                    }
                }
            }
        }

        /// <summary>
        /// Records a pending laser upgrade that is applied by CheckLazerUpgradeQueued.
        /// </summary>
        internal bool LazerUpgradeQueued
        {
            get;
            set;
        }

        /// <summary>
        /// Applies the pending upgrade only to a weapon with LazerUpgrade at 0. For a null or
        /// already upgraded weapon, the flag stays set for a later call.
        /// </summary>
        internal void CheckLazerUpgradeQueued(RWeapon rw)
        {
            if (rw != null)
            {
                if (rw.LazerUpgrade == 0 && this.LazerUpgradeQueued)
                {
                    rw.LazerUpgrade = 1;
                    this.SyncLazerUpgrade(rw);
                    this.LazerUpgradeQueued = false;
                }
            }
        }

        /// <summary>
        /// Only the server sends anything; on a client this does nothing. The server reports the
        /// upgrade as an item received from grabbing weapon ammo.
        /// </summary>
        internal void SyncLazerUpgrade(RWeapon rw)
        {
            if (this.GameOwner == GameOwnerEnum.Server)
            {
                GameSFD.Handle.Server.SendMessage(MessageType.PlayerReceiveItem, new NetMessage.PlayerReceiveItem.Data(this.GetID(), rw, NetMessage.PlayerReceiveItem.ReceiveSourceType.GrabWeaponAmmo));
            }
        }

        /// <summary>
        /// Casts four rays of the length used by GetRelativeBody, down, up, left and right, and
        /// fills the matching slot of data with each result. A removed player gets data left in its
        /// cleared state.
        /// </summary>
        internal void GetRelativeBodyData(out Player.RelativeBodyData data)
        {
            data = default(Player.RelativeBodyData);
            data.Clear();
            if (!this.IsRemoved)
            {
                Body body = null;
                Fixture playerTile = null;
                float fraction = 99f;
                // Down is -UnitY, so Box2D positive Y points up here.
                this.GetRelativeBody(out body, out playerTile, out fraction, -Vector2.UnitY);
                data.Down.Body = body;
                data.Down.Fixture = playerTile;
                data.Down.Fraction = fraction;
                this.GetRelativeBody(out body, out playerTile, out fraction, Vector2.UnitY);
                data.Up.Body = body;
                data.Up.Fixture = playerTile;
                data.Up.Fraction = fraction;
                this.GetRelativeBody(out body, out playerTile, out fraction, -Vector2.UnitX);
                data.Left.Body = body;
                data.Left.Fixture = playerTile;
                data.Left.Fraction = fraction;
                this.GetRelativeBody(out body, out playerTile, out fraction, Vector2.UnitX);
                data.Right.Body = body;
                data.Right.Fixture = playerTile;
                data.Right.Fraction = fraction;
            }
        }

        /// <summary>
        /// Is true only while the ray cast in GetRelativeBody runs, so code reached during that
        /// cast can tell it is part of this scan.
        /// </summary>
        internal bool ScanningRelativeBody
        {
            get;
            private set;
        }

        /// <summary>
        /// Finds the nearest solid, non-sensor fixture with user data that the player's collision
        /// filter would collide with, within 36 world units along direction. It reports the body,
        /// the fixture and the hit fraction, or null with fraction 1 when nothing qualifies. Tile
        /// fixtures with index 255 are skipped.
        /// </summary>
        internal void GetRelativeBody(out Body body, out Fixture fixture, out float fraction, Vector2 direction)
        {
            Filter playerFilter = this.CollisionFilter;
            Body minBody = null;
            Fixture minFixture = null;
            float minFraction = 1f;
            Filter testFixtureFilter;
            Vector2 rayStart = this.WorldBody.GetPosition();
            Vector2 rayEnd = this.WorldBody.GetPosition() + direction * Converter.ConvertWorldToBox2D(36f);
            float minFract = 0.11111111f;
            this.ScanningRelativeBody = true;
            // Box2D may report hits in any order. Returning a fraction clips the ray to it, and
            // returning 1 leaves the ray as it is, so accepted hits shrink the search to the
            // nearest one.
            this.GameWorld.GetActiveWorld.RayCast(delegate(Fixture testFixture, Vector2 point, Vector2 normal, float rayFraction)
            {
                if (rayFraction < minFraction)
                {
                    if (testFixture != null && testFixture.GetUserData() != null && !testFixture.IsSensor() && testFixture.TileFixtureIndex != 255)
                    {
                        testFixture.GetFilterData(out testFixtureFilter);
                        if (Settings.b2ShouldCollide(playerFilter, testFixtureFilter))
                        {
                            minBody = testFixture.GetBody();
                            minFixture = testFixture;
                            minFraction = rayFraction;
                        }
                        // A fixture that fails the collide test still returns the current minimum,
                        // which keeps the ray's existing clip.
                        return minFraction;
                    }
                    else
                    {
                        return 1f;
                    }
                }
                else
                {
                    return 1f;
                }
            }, rayStart, rayEnd);
            this.ScanningRelativeBody = false;
            // The fraction is clamped to at least 1/9. A hit at 0.05 is reported as 0.111, which
            // is 4 of the 36 world units.
            if (minFraction < minFract)
            {
                minFraction = minFract;
            }
            if (minBody != null)
            {
                body = minBody;
                fixture = minFixture;
                fraction = minFraction;
                return;
            }
            body = null;
            fixture = null;
            fraction = 1f;
            return;
        }

        /// <summary>
        /// Acts only in manual aim. Exactly one of the aim keys held aims that way, while both or
        /// neither held stops aiming.
        /// </summary>
        public void HandleKeyTime()
        {
            if (this.CurrentAction == PlayerAction.ManualAim)
            {
                bool pressingAimUp = this.VirtualKeyboard.PressingKey(VirtualKey.AimUp, false);
                bool pressingAimDown = this.VirtualKeyboard.PressingKey(VirtualKey.AimDown, false);
                if (pressingAimUp ^ pressingAimDown)
                {
                    if (pressingAimUp)
                    {
                        this.AimUp();
                    }
                    else
                    {
                        this.AimDown();
                    }
                }
                else
                {
                    this.AimStop();
                }
            }
        }

        /// <summary>
        /// Puts the player onto a rocket. It drops grabs, throwables and the drawn weapon toward
        /// the rocket's heading, refills health and energy to 100, and clears every movement state.
        /// A heading with X of 0 or less counts as left (-1).
        /// </summary>
        public void BeginRocketRide(ProjectileBazooka projectileBazooka)
        {
            this.CheckThrowableDisarm();
            this.DropGrabbedPlayer(null, false);
            this.DropCaughtByPlayer();
            this.DropWeaponItem(this.CurrentWeaponDrawn, ((projectileBazooka.Direction.X > 0f) ? 1 : -1), new Vector2(1.75f), true);
            this.InThrowingMode = false;
            this.Health.CurrentValue = 100f;
            this.Energy.CurrentValue = 100f;
            this.CurrentAction = PlayerAction.Disabled;
            this.InAir = true;
            this.TakingCover = false;
            this.Sprinting = false;
            this.Rolling = false;
            this.Diving = false;
            this.Falling = false;
            this.LayingOnGround = false;
            this.DeathKneeling = false;
            this.Climbing = false;
            this.StandingOnGround = false;
            this.FullLanding = false;
            this.Rotation = 0f;
            this.DiveRotation = 0f;
            Shake.Start(150f);
        }

        public void AutomaticGrabWeaponItems()
        {
        }

        /// <summary>
        /// Returns the nearest usable object whose own ActivateRange covers the player, or null.
        /// With cacheTime above 0, results are reused until the cache timer runs out.
        /// </summary>
        internal ObjectData GetClosestActivateableObject(bool activateableFlag, bool activateableHighlightFlag, float cacheTime, float elapsedTime)
        {
            if (this.IsRemoved)
            {
                return null;
            }
            if (this.IsDead)
            {
                return null;
            }
            // The cache timer is checked before it is decremented. With cacheTime 100 and 16 ms
            // frames, seven calls reuse the result (100 down to 4) before the timer falls to -12
            // and the next call rescans.
            if (cacheTime > 0f && this.m_closestActivateableObjectCacheTime > 0f)
            {
                this.m_closestActivateableObjectCacheTime -= elapsedTime;
                // A cached object that has started terminating or is disposed yields null until
                // the next rescan.
                if (this.m_closestActivateableObjectCacheObject != null && !this.m_closestActivateableObjectCacheObject.TerminationInitiated && !this.m_closestActivateableObjectCacheObject.IsDisposed)
                {
                    return this.m_closestActivateableObjectCacheObject;
                }
                return null;
            }
            else
            {
                ObjectData objectData = null;
                ObjectData closest = null;
                float closestDist = 999f;
                AABB aabb;
                this.GetAABBWhole(out aabb);
                // Searches the player's whole AABB grown by 2. The range check below is what
                // actually limits distance.
                aabb.Grow(2f);
                this.WorldBody.GetWorld().QueryAABB(delegate(Fixture fixture)
                {
                    if (fixture != null && fixture.GetUserData() != null && !fixture.IsSensor())
                    {
                        objectData = ObjectData.Read(fixture);
                        if (!objectData.TerminationInitiated)
                        {
                            // activateableFlag admits objects that can be used, and
                            // activateableHighlightFlag admits objects that only highlight.
                            if ((objectData.Activateable && activateableFlag) || (objectData.ActivateableHighlightning && activateableHighlightFlag))
                            {
                                if (objectData.MissileData != null)
                                {
                                    Vector2 relativeVelocity = objectData.Body.GetLinearVelocity() - this.WorldBody.GetLinearVelocity();
                                    // Objects moving with a missile more than 4 units per second
                                    // faster or slower than the player are passed over.
                                    if (SFDMath.CalcSafeLength(relativeVelocity) > 4f)
                                    {
                                        return true;
                                    }
                                }
                                float distance = Vector2.Distance(objectData.Body.GetPosition(), this.WorldBody.GetPosition());
                                if (distance < closestDist)
                                {
                                    closestDist = distance;
                                    closest = objectData;
                                }
                            }
                        }
                    }
                    return true;
                }, ref aabb);
                // The cache timer and the cached object are refreshed on every scan, including a
                // scan that finds nothing.
                this.m_closestActivateableObjectCacheTime = cacheTime;
                // Only the single nearest candidate is checked against its range. If it is out of
                // range, the result is null even when a farther object would be in range.
                if (closest != null && closestDist <= Converter.WorldToBox2D(closest.ActivateRange))
                {
                    this.m_closestActivateableObjectCacheObject = closest;
                    return closest;
                }
                this.m_closestActivateableObjectCacheObject = null;
                return null;
            }
        }

        public void ActivateObject()
        {
            // A cacheTime of 0 forces a fresh scan and also leaves the cache timer at 0, so the
            // next cached lookup rescans too.
            ObjectData closestActivateableObject = this.GetClosestActivateableObject(true, false, 0f, 0f);
            if (closestActivateableObject != null)
            {
                closestActivateableObject.Activate(this.ObjectData);
            }
        }

        /// <summary>
        /// On a client, only the local player proceeds, and a jump attack there is reported to the
        /// server. The hit is then registered with the world, 5 energy is drained, and actions stay
        /// blocked after the melee.
        /// </summary>
        private void PerformMeleeHit()
        {
            if (this.GameOwner == GameOwnerEnum.Client)
            {
                if (!this.IsLocal)
                {
                    return;
                }
                if (this.CurrentAction == PlayerAction.JumpAttack)
                {
                    this.SyncClientAction(ClientActionType.JumpAttackHit);
                }
            }
            this.m_gameWorld.MeleeAddPlayerHit(this);
            this.DrainEnergy(5f);
            this.TimeSequence.DisableActionsAfterMelee(this.CurrentAction);
        }

        /// <summary>
        /// Follows the same client rule as PerformMeleeHit. It adds 700 ms of kick cooldown for a
        /// jump kick and 550 ms for any other kick.
        /// </summary>
        private void PerformKickHit()
        {
            if (this.GameOwner == GameOwnerEnum.Client)
            {
                if (!this.IsLocal)
                {
                    return;
                }
                if (this.CurrentAction == PlayerAction.JumpKick)
                {
                    this.SyncClientAction(ClientActionType.JumpKickHit);
                }
            }
            this.m_gameWorld.KickAddPlayerHit(this);
            if (this.CurrentAction == PlayerAction.JumpKick)
            {
                this.FireSequence.KickCooldownTimer += 700f;
            }
            else
            {
                this.FireSequence.KickCooldownTimer += 550f;
            }
            this.DrainEnergy(5f);
        }

        /// <summary>
        /// Reached only from the client-owned branches of PerformMeleeHit and PerformKickHit, which
        /// send through m_game.Client.
        /// </summary>
        private void SyncClientAction(ClientActionType action)
        {
            NetMessage.ClientAction.Data data = default(NetMessage.ClientAction.Data);
            data.PlayerID = this.GetID();
            data.Action = action;
            this.m_game.Client.SendMessage(MessageType.ClientAction, data);
        }

        /// <summary>
        /// Applies an action reported by a client. Hits are refused while the player is in the same
        /// attack, aiming, falling or lying down, or after a jump attack was already performed.
        /// Dive and roll actions must pass their Can checks before they run and the movement state
        /// is forced.
        /// </summary>
        internal void HandleClientAction(ClientActionType action)
        {
            switch (action)
            {
                case ClientActionType.JumpAttackHit:
                    if (this.CurrentAction == PlayerAction.JumpAttack || this.CurrentAction == PlayerAction.HipFire || this.CurrentAction == PlayerAction.ManualAim || this.Falling || this.LayingOnGround || this.m_havePerformedJumpAttack)
                    {
                        return;
                    }
                    this.PerformMeleeHit();
                    break;

                case ClientActionType.JumpKickHit:
                    if (this.CurrentAction == PlayerAction.JumpKick || this.CurrentAction == PlayerAction.HipFire || this.CurrentAction == PlayerAction.ManualAim || this.Falling || this.LayingOnGround || this.m_havePerformedJumpAttack)
                    {
                        return;
                    }
                    this.PerformKickHit();
                    break;

                // A jump only updates statistics and the jump timer; the jump itself is not
                // replayed.
                case ClientActionType.Jump:
                    Statisticts.m_TotalJumps++;
                    this.m_timeSinceLastJump = 0f;
                    break;

                case ClientActionType.Dive:
                    if (!this.CanDive())
                    {
                        return;
                    }
                    this.Dive();
                    this.ForceServerMovementState(5);
                    break;

                case ClientActionType.Roll:
                    if (!this.CanRoll())
                    {
                        return;
                    }
                    this.Roll(false);
                    this.ForceServerMovementState(5);
                    break;

                case ClientActionType.RecoveryRoll:
                    if (!this.CanRecoveryRoll())
                    {
                        return;
                    }
                    this.RecoveryRoll();
                    this.ForceServerMovementState(5);
                    break;
            }
        }

        /// <summary>
        /// Unless forced, starts only from Idle with at most 800 ms of kick cooldown, then adds
        /// 700. A cooldown of 500 becomes 1200, which blocks another attempt until it is back down
        /// to 800.
        /// </summary>
        public void JumpAttack(bool forceState = false)
        {
            if (forceState || (this.CurrentAction == PlayerAction.Idle && this.FireSequence.KickCooldownTimer <= 800f))
            {
                this.Sprinting = false;
                this.CurrentAction = PlayerAction.JumpAttack;
                this.FireSequence.KickCooldownTimer += 700f;
                this.MinimumMeleeHitFrameTime = 85f;
                this.ImportantUpdate = true;
                this.ForceClientMovementState(10);
            }
        }

        /// <summary>
        /// Starts unconditionally. A grounded player gets an extra forced movement sync, and a
        /// client freezes its animation on this action.
        /// </summary>
        public void MeleeAttack1()
        {
            this.CurrentAction = PlayerAction.MeleeAttack1;
            this.Sprinting = false;
            this.ForceClientMovementState(2);
            if (this.StandingOnGround)
            {
                this.ForceServerMovementState(5);
                this.ForceClientMovementState(6);
            }
            this.MinimumMeleeHitFrameTime = 85f;
            this.ImportantUpdate = true;
            if (this.GameOwner == GameOwnerEnum.Client)
            {
                this.FreezeAnimationOnAction = this.CurrentAction;
            }
        }

        /// <summary>
        /// Matches by reference against every entry, whatever time is left on it, so duplicates for
        /// one object are harmless.
        /// </summary>
        public bool CanIgnoreObjectImpact(ObjectData od)
        {
            if (this.m_tempIgnoreObjectImpacts.Count > 0)
            {
                for (int i = 0; i < this.m_tempIgnoreObjectImpacts.Count; i++)
                {
                    if (this.m_tempIgnoreObjectImpacts[i].ItemA == od)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void UpdateIgnoreObjectsImpacts(float ms)
        {
            // Walks backwards so RemoveAt does not shift unvisited entries.
            for (int i = this.m_tempIgnoreObjectImpacts.Count - 1; i >= 0; i--)
            {
                this.m_tempIgnoreObjectImpacts[i].ItemB -= ms;
                if (this.m_tempIgnoreObjectImpacts[i].ItemB <= 0f)
                {
                    this.m_tempIgnoreObjectImpacts.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Adds an entry only when the object moves with the player to within 3 units per second.
        /// The entry lasts max(round trip + 100, 300) ms, so a 150 ms round trip gives 300 and a
        /// 400 ms round trip gives 500.
        /// </summary>
        private void AddIgnoreObjectsImpacts(ObjectData od, Fixture fixture)
        {
            Vector2 linearVelocity = this.WorldBody.GetLinearVelocity();
            Vector2 objectLinearVelocity = fixture.GetBody().GetLinearVelocity();
            if ((linearVelocity - objectLinearVelocity).Length() < 3f)
            {
                this.m_tempIgnoreObjectImpacts.Add(new Pair<ObjectData, float>(od, Math.Max(this.GetAverageRoundtripTime() + 100f, 300f)));
            }
        }

        /// <summary>
        /// Drops kick records older than 300 ms of world time. Keys are collected first because
        /// removal during enumeration would invalidate the loop.
        /// </summary>
        private void UpdateAntiKicking()
        {
            List<int> expiredObjectIDs = null;
            foreach (KeyValuePair<int, float> recentHit in this.m_recentlyHitObjectsInKick)
            {
                if (recentHit.Value <= this.GameWorld.ElapsedTotalTime - 300f)
                {
                    if (expiredObjectIDs == null)
                    {
                        expiredObjectIDs = new List<int>();
                    }
                    expiredObjectIDs.Add(recentHit.Key);
                }
            }
            if (expiredObjectIDs != null)
            {
                foreach (int objectID in expiredObjectIDs)
                {
                    this.m_recentlyHitObjectsInKick.Remove(objectID);
                }
            }
        }

        /// <summary>
        /// Resolves one kick and returns whether anything was struck. In the air it runs only once
        /// until m_havePerformedJumpAttack is cleared elsewhere. A ray along the facing direction
        /// hits the first valid fixture, then a box query strikes every other object in the kick
        /// box not kicked in the last 300 ms.
        /// </summary>
        public bool HitObjectsInKick()
        {
            if (this.InAir && this.m_havePerformedJumpAttack)
            {
                return false;
            }
            this.m_havePerformedJumpAttack = true;
            this.DeflectBulletFrameWindowTime = 100f;
            this.DeflectBulletFirstAttackFrameWindow = true;
            AABB kickAABB;
            this.GetAABBKick(out kickAABB);
            bool result = false;
            RayCastInput rciDynamic = default(RayCastInput);
            RayCastInput rciStatic1 = default(RayCastInput);
            RayCastInput rciStatic2 = default(RayCastInput);
            RayCastInput rciStatic3 = default(RayCastInput);
            RayCastOutput rayCastOutput = default(RayCastOutput);
            rciDynamic.p1 = kickAABB.GetCenter();
            // The ray runs at the box's centre height from its back edge to its front edge; facing
            // right (1) means from lowerBound.X to upperBound.X.
            rciDynamic.p1.X = ((this.LastDirectionX == 1) ? kickAABB.lowerBound.X : kickAABB.upperBound.X);
            rciDynamic.p2 = kickAABB.GetCenter();
            rciDynamic.p2.X = ((this.LastDirectionX != 1) ? kickAABB.lowerBound.X : kickAABB.upperBound.X);
            rciDynamic.maxFraction = 1f;
            Vector2 kickDirection = Vector2.UnitX * (float)this.LastDirectionX;
            rciStatic1.p1 = rciDynamic.p1;
            rciStatic2.p1 = rciDynamic.p1;
            rciStatic3.p1 = rciDynamic.p1;
            rciStatic1.maxFraction = 1f;
            rciStatic2.maxFraction = 1f;
            rciStatic3.maxFraction = 1f;
            rciStatic1.p2 = rciDynamic.p2;
            rciStatic1.p2.Y = kickAABB.lowerBound.Y;
            rciStatic2.p2 = rciDynamic.p2;
            rciStatic3.p2 = rciDynamic.p2;
            rciStatic3.p2.Y = kickAABB.upperBound.Y;
            if (this.StandingOnGround)
            {
                // While grounded, the standing-on-body velocity is ignored for at least 350 ms or
                // the round trip plus 100.
                this.m_ignoreStandingOnBodyVelocityTimer = Math.Max(350f, this.GetAverageRoundtripTime() + 100f);
            }
            GameWorld.RayCastResult rayCastResult = default(GameWorld.RayCastResult);
            rayCastResult = this.GameWorld.RayCast(Converter.ConvertBox2DToWorld(rciDynamic.p1), kickDirection, 0f, Converter.ConvertBox2DToWorld(kickAABB.upperBound.X - kickAABB.lowerBound.X), new GameWorld.RayCastFixtureCheck(this.KickRayCastFixtureCheck), new GameWorld.RayCastPlayerCheck(this.KickRayCastPlayerCheck));
            if (rayCastResult.EndFixture != null)
            {
                ObjectData objectData = ObjectData.Read(rayCastResult.EndFixture);
                // Recording the ray's target here makes the box query below skip it, so one kick
                // never strikes the same object twice.
                this.m_recentlyHitObjectsInKick[objectData.ObjectID] = this.GameWorld.ElapsedTotalTime;
                if (objectData.Destructable)
                {
                    this.AddIgnoreObjectsImpacts(objectData, rayCastResult.EndFixture);
                    // The ray target takes the current melee weapon's damage, and only
                    // destructible objects receive hit events.
                    PlayerBeforeHitEventArgs e = new PlayerBeforeHitEventArgs(PlayerHitAction.Kick, rayCastResult.EndFixture, rayCastResult.EndPosition, this.GetCurrentMeleeWeaponInUse().Properties.Damage);
                    objectData.BeforePlayerMeleeHit(this, e);
                    if (!e.Cancel)
                    {
                        PlayerHitEventArgs playerHitEventArgs = new PlayerHitEventArgs(PlayerHitAction.Kick, rayCastResult.EndFixture, rayCastResult.EndPosition, this.GetCurrentMeleeWeaponInUse().Properties.Damage);
                        objectData.PlayerMeleeHit(this, playerHitEventArgs);
                        if (playerHitEventArgs.HitSomething)
                        {
                            this.GameWorld.TrackKickedObject(this, objectData);
                        }
                        result |= playerHitEventArgs.HitSomething;
                    }
                }
                Material.HandleMeleeVsObject(Player.m_meleeFeet.Properties.WeaponMaterial, objectData, rayCastResult.EndFixture, PlayerHitAction.Kick, rayCastResult.EndPosition, this.GameWorld);
                // Any fixture the ray reaches makes the result true, even one that is not
                // destructible.
                result = true;
            }
            Dictionary<ObjectData, Player.HitObjectInMelee> hitObjects = new Dictionary<ObjectData, Player.HitObjectInMelee>();
            this.WorldBody.GetWorld().QueryAABB(delegate(Fixture testFixture)
            {
                if (testFixture != null && testFixture.GetUserData() != null && !testFixture.IsSensor() && testFixture.GetBody() != this.WorldBody)
                {
                    ObjectData testObjectData = ObjectData.Read(testFixture);
                    // Skipped are objects already collected in this query and objects kicked
                    // within the last 300 ms.
                    if (!hitObjects.ContainsKey(testObjectData) && !this.m_recentlyHitObjectsInKick.ContainsKey(testObjectData.ObjectID))
                    {
                        float angle = Vector2.UnitX.Angle(Converter.ConvertBox2DToWorld(testFixture.GetBody().GetWorldCenter() - this.WorldBody.GetWorldCenter()));
                        hitObjects.Add(testObjectData, new Player.HitObjectInMelee
                        {
                            Fixture = testFixture,
                            ObjectData = testObjectData,
                            HitPos = testFixture.GetBody().GetPosition(),
                            Angle = angle
                        });
                    }
                }
                return true;
            }, ref kickAABB);
            foreach (KeyValuePair<ObjectData, Player.HitObjectInMelee> hitObject in hitObjects)
            {
                Vector2 hitPosition = Converter.ConvertBox2DToWorld(hitObject.Value.HitPos);
                Fixture fixture = hitObject.Value.Fixture;
                ObjectData hitObjectData = hitObject.Value.ObjectData;
                this.m_recentlyHitObjectsInKick.Add(hitObjectData.ObjectID, this.GameWorld.ElapsedTotalTime);
                if (hitObjectData.IsPlayer)
                {
                    Player player = (Player)hitObjectData.InternalData;
                    // Living teammates are never kicked, but dead ones are.
                    if (!player.IsDead && this.InSameTeam(player))
                    {
                        continue;
                    }
                    AABB friendlyBox;
                    player.GetAABBSpecialKickFriendlyBox(out friendlyBox);
                    // Another player is struck only when the kick box overlaps that player's
                    // special kick box.
                    if (!AABB.TestOverlap(ref kickAABB, ref friendlyBox))
                    {
                        continue;
                    }
                }
                this.AddIgnoreObjectsImpacts(hitObjectData, fixture);
                // Objects found by the box query take a fixed damage of 5, unlike the weapon
                // damage used for the ray target.
                PlayerBeforeHitEventArgs beforeHitEventArgs = new PlayerBeforeHitEventArgs(PlayerHitAction.Kick, fixture, hitPosition, 5f);
                hitObjectData.BeforePlayerMeleeHit(this, beforeHitEventArgs);
                if (!beforeHitEventArgs.Cancel)
                {
                    PlayerHitEventArgs hitEventArgs = new PlayerHitEventArgs(PlayerHitAction.Kick, fixture, hitPosition, 5f);
                    hitObjectData.PlayerMeleeHit(this, hitEventArgs);
                    if (hitEventArgs.HitSomething)
                    {
                        // On the server, a struck object gets a forced position update. It is then
                        // tracked as kicked and turned into a dropped missile that ignores
                        // teammates.
                        if (hitObjectData.GameOwner == GameOwnerEnum.Server)
                        {
                            hitObjectData.GameWorld.AddForcedPositionUpdate(hitObjectData.BodyData);
                        }
                        this.GameWorld.TrackKickedObject(this, hitObjectData);
                        this.AddMissileObjectAndIgnoreTeammates(hitObjectData, ObjectMissileStatus.Dropped, true);
                    }
                    Material.HandleMeleeVsObject(Player.m_meleeFeet.Properties.WeaponMaterial, hitObjectData, fixture, PlayerHitAction.Kick, hitPosition, this.GameWorld);
                    result = (result | hitEventArgs.HitSomething);
                }
            }
            hitObjects.Clear();
            hitObjects = null;
            return result;
        }
    }
}
