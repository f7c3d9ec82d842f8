/*
 * Runs a player's per-frame update and the landing, knockdown, stuck-fall and stagger transitions
 * that hang off it. Update advances timers, durability, bars and the fire and time sequences, then
 * splits by GameOwner. On a client, only the local player runs input-driven logic and remote
 * players copy the stagger state. When the owner is not a client, it runs weapon queues, throwing
 * mode, item pickup and the resolution of every disabled sub-state. CheckLandingSequence turns
 * ground contact into PerformFullLand, PerformFullLandKnockdown or a soft landing. A knockdown
 * arms CheckDeathLedgeAfterBounce, which Update calls every frame. All these methods share the
 * flags InAir, StandingOnGround, LayingOnGround, Falling and CurrentAction, and they raise the
 * movement counters through ForceServerMovementState and ForceClientMovementState whenever a
 * timing change must be revalidated.
 */
using System;
using SFD.Effects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Box2D.XNA;
using SFD.Weapons;
using SFD.Tiles;
using SFD.Projectiles;

namespace SFD
{
    public partial class Player
    {
        /// <summary>
        /// Moves CurrentSpeed.X toward CurrentTargetSpeed.X by ACCELERATION_PER_MS per
        /// slowmotion-scaled millisecond. The step is doubled while the current speed still points
        /// the opposite way, and it is clamped so the target is never overshot. Example: speed -2
        /// toward target 3 takes double steps until the speed crosses zero, then single steps until
        /// it reaches exactly 3.
        /// </summary>
        private void UpdateAcceleration(float ms)
        {
            // A dive keeps its own horizontal speed, so acceleration is skipped entirely and
            // CurrentSpeed is left untouched.
            if (Diving)
            {
                return;
            }
            // Setting the speed to zero makes the stop immediate rather than a deceleration;
            // CurrentTargetSpeed is left as it is.
            if ((FullLanding && StandingOnGround) || LayingOnGround)
            {
                //No moving while knocked down or falling
                CurrentSpeed.X = 0f;
                return;
            }

            ms *= SlowmotionFactor;

            // When the difference is exactly zero the target has been reached and nothing changes
            // this frame.
            float speedDiff = CurrentTargetSpeed.X - CurrentSpeed.X;
            if (speedDiff != 0f)
            {
                if (speedDiff > 0f)
                {
                    //Switching direction accelerates twice as fast
                    if (CurrentSpeed.X < 0)
                    {
                        CurrentSpeed.X += ACCELERATION_PER_MS * ms * 2f;
                    }
                    else
                    {
                        CurrentSpeed.X += ACCELERATION_PER_MS * ms;
                    }

                    // The clamp stops overshoot: with target 3, speed 2.9 and a step of 0.5 the
                    // sum would be 3.4, so the speed is set to exactly 3.
                    if (CurrentSpeed.X > CurrentTargetSpeed.X)
                    {
                        CurrentSpeed.X = CurrentTargetSpeed.X;
                    }
                }
                else
                {
                    // This mirrors the branch above for a target to the left: steps are doubled
                    // while the player is still moving right, and the speed is clamped from below.
                    if (CurrentSpeed.X > 0)
                    {
                        CurrentSpeed.X -= ACCELERATION_PER_MS * ms * 2f;
                    }
                    else
                    {
                        CurrentSpeed.X -= ACCELERATION_PER_MS * ms;
                    }

                    if (CurrentSpeed.X < CurrentTargetSpeed.X)
                    {
                        CurrentSpeed.X = CurrentTargetSpeed.X;
                    }
                }
            }
        }

        /// <summary>
        /// Puts a player who has landed hard into the disabled full-landing state. A pending jump
        /// attack or jump kick that never connected in the air gets its hit performed now. The
        /// landing timer is then set, and the movement counters are raised once on entry.
        /// </summary>
        public void PerformFullLand()
        {
            // The value is read before any flag changes, so the counters at the end are raised
            // only when FullLandingOnGround was false on entry, not on repeated calls.
            bool wasntFullLanding = !this.FullLandingOnGround;

            FullLanding = true;
            // The throwable disarm check runs only when GameOwner is not Client.
            if (GameOwner != GameOwnerEnum.Client)
            {
                if(this.ThrowableIsActivated)
                {
                    this.CheckThrowableDisarm();
                }
            }

            // m_havePerformedJumpAttack is set when the air hit already happened, and it blocks a
            // second hit on landing; otherwise the attack or kick lands its hit here.
            if (CurrentAction == PlayerAction.JumpAttack & !m_havePerformedJumpAttack)
            {
                PerformMeleeHit();
            }

            if (CurrentAction == PlayerAction.JumpKick & !m_havePerformedJumpAttack)
            {
                PerformKickHit();
            }

            // A jump kick keeps the player down longer: TimeFullLanding is 600, against 350 for
            // every other action.
            if (CurrentAction == PlayerAction.JumpKick)
            {
                TimeSequence.TimeFullLanding = 600f;
            }
            else
            {
                TimeSequence.TimeFullLanding = 350f;
            }

            // Disabled blocks normal actions. ImportantUpdate is raised in the same way the
            // Force…MovementState helpers raise it when state must reach peers.
            CurrentAction = PlayerAction.Disabled;
            ImportantUpdate = true;

            // Both counters are raised by 4. Each helper acts only on its own side (server, or
            // local player on a client), so calling both is harmless on either.
            if (wasntFullLanding)
            {
                ForceServerMovementState(4);
                ForceClientMovementState(4);
            }
        }

        /// <summary>
        /// Lays the player flat on the ground. It clears full landing, forces Disabled, sets
        /// LayingOnGround and StandingOnGround, and clears Falling and InAir. It also starts the
        /// shake, idles the movement and arms the post-bounce ledge check. Timers and counters are
        /// started only on the first transition into lying down.
        /// </summary>
        public void PerformFullLandKnockdown()
        {
            // Captured before LayingOnGround is set, so the counters below are raised only on the
            // transition into lying down.
            bool wasNotLayingOnGround = !this.LayingOnGround;

            if (GameOwner != GameOwnerEnum.Client)
            {
                if (this.ThrowableIsActivated)
                {
                    this.CheckThrowableDisarm();
                }
            }

            FullLanding = false;
            TimeSequence.TimeFullLanding = 0f;
            CurrentAction = PlayerAction.Disabled;
            ImportantUpdate = true;

            // The forced lay timer starts at 250 only when the player is newly knocked down, so a
            // repeat call while already down does not restart it.
            if (!this.LayingOnGround)
            {
                TimeSequence.TimeForceLayOnGroundTimer = 250f;
            }
            LayingOnGround = true;
            Falling = false;
            InAir = false;
            StandingOnGround = true;

            if (wasNotLayingOnGround)
            {
                ForceServerMovementState(10);
                ForceClientMovementState(10);
            }

            // LowerFireRank runs only when GameOwner is not Client.
            if (GameOwner != GameOwnerEnum.Client)
            {
                this.LowerFireRank();
            }
            // For a dead body, cloud drop-through is disabled for 250, and the drop-through
            // trigger delay and the jump trigger timer are cleared.
            if (this.IsDead)
            {
                TimeSequence.TimeDisableDownThroughCloud = 250f;
                TimeSequence.TimeTriggerDownThroughCloudsDelay = 0f;
                TimeSequence.TimeTriggerJump = 0f;
            }

            Shake.Start(OVERKILL_DAMAGE_AMOUNT);

            Movement = PlayerMovement.Idle;

            // Arms CheckDeathLedgeAfterBounce; that method clears the flag the first time it reads
            // it.
            m_checkDeathLedgeAfterBounce = true;
        }

        /// <summary>
        /// After a knockdown, checks whether a dead body that hit the ground fast lies near a death
        /// ledge, and pushes it over with Fall or SimulateFall. The velocity sample is refreshed on
        /// every call, even when the check is not armed, so lastSpeedY always holds the pre-Box2D Y
        /// velocity from the previous call.
        /// </summary>
        internal void CheckDeathLedgeAfterBounce()
        {
            if (this.IsRemoved)
            {
                return;
            }

            // lastSpeedY is read before the sample is overwritten; refreshing it ahead of the
            // armed test keeps the one-call lag on every call.
            float lastSpeedY = m_checkDeathLedgeLastBox2DVelocity.Y;
            m_checkDeathLedgeLastBox2DVelocity = this.PreBox2DLinearVelocity;

            if (!m_checkDeathLedgeAfterBounce)
            {
                return;
            }
            // The flag is cleared as soon as it is read, so each knockdown gets exactly one check
            // whatever the outcome.
            m_checkDeathLedgeAfterBounce = false;

            // Continues only for a dead player on the ground with empty health, a previous Y
            // velocity of -5 or below, and at least MULTIPLE_ANTI_KICKING_TIME since the last
            // push. Example: lastSpeedY -3 returns here, while -8 goes on.
            if (InAir || !Health.IsEmpty || !this.IsDead || lastSpeedY > -5f || (this.GameWorld.ElapsedTotalTime - m_checkDeathLedgeLastTimestamp) < MULTIPLE_ANTI_KICKING_TIME)
            {
                return;
            }
            // The timestamp is taken before the cloud and ledge tests, so even a check that finds
            // nothing starts the cooldown.
            m_checkDeathLedgeLastTimestamp = this.GameWorld.ElapsedTotalTime;

            Vector2 normal;
            Fixture fixture;
            // Standing on a cloud fixture cancels the push.
            if (Contacts.GetWalkNormal(ref this.CurrentSpeed, out normal, out fixture) && fixture.IsCloud())
            {
                return;
            }

            // The facing direction is tried first. When CheckDeathLedge returns -1 for that side,
            // the opposite side is tried with dirX flipped.
            float dirX = this.LastDirectionX;
            float distance = this.CheckDeathLedge(dirX, 28f, Player.DeathType.Fall);
            if (distance == -1)
            {
                dirX = (dirX * -1f);
                distance = this.CheckDeathLedge(dirX, 28f, Player.DeathType.Fall);
            }

            // A positive distance means a ledge was found, and the horizontal push grows with it
            // while Y stays at 3.5. Example: distance 1 gives force.X = dirX, distance 16 gives
            // dirX × 3, and distance 32 gives dirX × 5. A distance of exactly 0 gives no push.
            if (distance > 0.0f)
            {
                // ListenForEffects runs here for every owner, not only off the server as in
                // Update, and before the fall changes the states it compares.
                this.ListenForEffects();
                Vector2 force = new Vector2(dirX, 3.5f);
                if (distance < 2f)
                {
                    force.X = dirX;
                }
                else
                {
                    force.X = dirX * (1 + (distance / 16f) * 2f);
                }

                // A remote player on a client only simulates the fall; the server or the local
                // owner calls the real Fall.
                if (GameOwner == GameOwnerEnum.Client && !this.IsLocal)
                {
                    this.SimulateFall(force);
                }
                else
                {
                    this.Fall(force);
                }
            }
        }

        /// <summary>
        /// Decides what touching ground means for the current state. A dive becomes a roll, a roll
        /// is left alone, a fall either knocks the player down or nudges them off the surface, and
        /// sprinting stops when energy or a weapon action forbids it. A full landing flagged in the
        /// air becomes a full land, a knockdown or a soft landing. Remote players on a client skip
        /// all of this.
        /// </summary>
        public void CheckLandingSequence()
        {
            if (GameOwner == GameOwnerEnum.Client && !IsLocal)
            {
                return;
            }
            // HaveTouchedGroundSinceLastInAir limits this block to a real ground touch after being
            // airborne.
            if (StandingOnGround && HaveTouchedGroundSinceLastInAir)
            {
                this.LedgeGrabClearDisabledGrabbingLedges();
                if (Diving)
                {
                    //Roll during diving handles everything
                    Roll(false);
                    return;
                }
                else if (Rolling)
                {
                    return;
                }
                else if (Falling)
                {
                    // A player still Falling once the minimum contact time of 0.5 is exceeded is
                    // treated as stuck and knocked down.
                    if (Contacts.CheckMinimumContactTimeExceeds(0.5f))
                    {
                        //Stuck
                        ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, String.Format("{0}: Falling on ground auto solve stuck. PerformFullLandKnockdown() to resolve.", this.GameOwner));
                        this.PerformFullLandKnockdown();
                    }
                    else
                    {
                        //Still falling
                        RefilterContacts = true;

                        // The nudge is enabled by default with direction UnitY, so when no walk
                        // normal is found the player is moved along +Y.
                        bool fix = true;
                        Vector2 fixerDirection = Vector2.UnitY;
                        Vector2 normal;
                        Fixture fixture;
                        if (Contacts.GetWalkNormal(ref CurrentSpeed, out normal, out fixture))
                        {
                            // A dot product below -0.98 means the surface normal points almost
                            // straight against GetGravityLineNormal, which this method also uses
                            // as down. The surface therefore lies squarely under the fall, and the
                            // player is knocked down instead of nudged.
                            if (Vector2.Dot(normal, GetGravityLineNormal()) < -0.98f)
                            {
                                //Falling down in normal direction. Perform full land.
                                ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, String.Format("{0}: Falling on ground. PerformFullLandKnockdown() to resolve.", this.GameOwner));
                                PerformFullLandKnockdown();
                                fix = false;
                            }
                            else
                            {
                                fixerDirection = normal;
                            }
                        }

                        if (fix)
                        {
                            //Falling towards normal or normal unknown => Fix to continue falling normally
                            ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, String.Format("{0}: Falling on ground. Repositioning player above ground level to resolve.", this.GameOwner));

                            // The body moves 0.04 along the chosen direction, scaled by the
                            // slowmotion modifier, then gets a force of 0.2 along only the
                            // horizontal part, because Y is zeroed first. Example: normal (0.6,
                            // 0.8) with modifier 1 shifts the body by (0.024, 0.032) and pushes
                            // with (0.12, 0).
                            this.WorldBody.SetTransform(this.WorldBody.GetPosition() + fixerDirection * 0.04f * this.GameWorld.SlowmotionHandler.SlowmotionModifier, this.WorldBody.GetAngle());
                            fixerDirection.Y = 0.0f;
                            this.WorldBody.ApplyForce(fixerDirection * 0.2f * this.GameWorld.SlowmotionHandler.SlowmotionModifier, this.WorldBody.GetPosition());
                        }
                    }
                    // Returning here keeps a player who was falling out of the in-air landing
                    // logic below for this frame.
                    return;
                }
                else if (Sprinting)
                {
                    // Sprinting ends on empty energy, while reloading, or while drawing a weapon,
                    // hip firing or manually aiming.
                    if ((Energy.Fullness <= 0f || Reloading || CurrentAction == PlayerAction.DrawWeapon || CurrentAction == PlayerAction.HipFire || CurrentAction == PlayerAction.ManualAim))
                    {
                        Sprinting = false;
                    }
                }
            }

            // InAir still being true while StandingOnGround is set marks the first frame of
            // contact, and a FullLanding flagged in the air is settled here.
            if (StandingOnGround && InAir)
            {
                if (FullLanding && !LayingOnGround)
                {
                    //Full land unless standing on a body that moves slowly relative to the player
                    bool fullLand = true;
                    // On a body, a full land happens only if the player was already Disabled, or
                    // if the body's velocity at the player, taken relative to the player and
                    // projected on the gravity line, is longer than 5.5. Example: relative (8, 3)
                    // with gravity normal (0, -1) projects to (0, 3), length 3, so the landing is
                    // soft.
                    if (StandingOnBody != null)
                    {
                        fullLand = false;
                        if (CurrentAction == PlayerAction.Disabled)
                        {
                            fullLand = true;
                        }
                        else
                        {
                            Vector2 cloudForce = StandingOnBody.GetLinearVelocityFromWorldPoint(WorldBody.GetPosition());
                            cloudForce -= WorldBody.GetAverageLinearVelocity();

                            Vector2 down = GetGravityLineNormal();
                            SFDMath.ProjectUonV(ref cloudForce, ref down, out cloudForce);
                            if (cloudForce.Length() > 5.5f)
                            {
                                fullLand = true;
                            }
                        }
                    }

                    // Falling takes priority over the platform test: a falling player is always
                    // knocked down.
                    if (Falling)
                    {
                        PerformFullLandKnockdown();
                        return;
                    }

                    if (fullLand)
                    {
                        PerformFullLand();
                        return;
                    }
                    else
                    {
                        // Soft landing: full landing is cancelled, and a jump attack, jump kick or
                        // Disabled goes back to idle before the client counter is raised by 1.
                        FullLanding = false;
                        ImportantUpdate = true;

                        if (CurrentAction == PlayerAction.JumpAttack || CurrentAction == PlayerAction.JumpKick || CurrentAction == PlayerAction.Disabled)
                        {
                            this.CurrentActionToIdle();
                        }
                        ForceClientMovementState();
                    }
                }
            }
        }

        /// <summary>
        /// Ensures timing sequence is sent to clients
        /// </summary>
        internal void ForceClientMovementState(ushort increaseCount = 1)
        {
            // Acts only for the local player on a client, and not while
            // ForceClientMovementStateIgnored is non-zero. increaseCount lets callers raise the
            // receive count by more than one, such as 20 when a stagger ends.
            if (this.GameOwner == GameOwnerEnum.Client && this.IsLocal && this.ForceClientMovementStateIgnored == 0)
            {
                this.ClientDataNetMessageCount.IncreaseMessageCountReceive(increaseCount);
                this.ImportantUpdate = true;
            }
        }

        /// <summary>
        /// Ensures timing sequence is validated in server update check.
        /// </summary>
        internal void ForceServerMovementState(ushort increaseCount = 1)
        {
            // The server counterpart, keyed by UserIdentifier in the server's
            // ClientMovementMasterCounts and suppressed while ForceServerMovementStateIgnored is
            // non-zero.
            if (this.GameOwner == GameOwnerEnum.Server && this.ForceServerMovementStateIgnored == 0)
            {
                GameSFD.Handle.Server.ClientMovementMasterCounts.IncreaseSequenceCount(UserIdentifier, increaseCount);
                this.ImportantUpdate = true;
            }
        }

        /// <summary>
        /// Ensures that the current position and next sample are also incremented.
        /// </summary>
        internal void ForceServerPositionState()
        {
            // The move sequence is raised only on the server, and only while ObjectData exists and
            // is not disposed. The velocity network factor is reset to 1 on every owner unless the
            // player is removed.
            if (this.GameOwner == GameOwnerEnum.Server)
            {
                if (this.ObjectData != null && !this.ObjectData.IsDisposed)
                {
                    this.ObjectData.BodyData.IncreaseMoveSequence();
                }
            }
            if (!this.IsRemoved)
            {
                this.WorldBody.VelocityNetworkFactor = 1.0f;
            }
        }

        /// <summary>
        /// Sets a new worldposition.
        /// </summary>
        internal void SetNewWorldPosition(Vector2 worldPosition)
        {
            // Converts from world to Box2D units, then moves the body while keeping its angle.
            // m_preBox2DPosition is set to the same point, and the body's queued position update
            // is removed from GameWorld.
            Vector2 newPositionBox2D = Converter.ConvertWorldToBox2D(worldPosition);
            if (this.WorldBody != null)
            {
                this.WorldBody.SetTransform(newPositionBox2D, this.WorldBody.GetAngle());
                this.m_preBox2DPosition = newPositionBox2D;

                this.GameWorld.RemovePositionUpdate(this.WorldBody);
            }

            // Runs even when there is no WorldBody, so the server move sequence still advances.
            this.ForceServerPositionState();
        }

        /// <summary>
        /// Plays one-shot effects on the rising edge of two states by comparing each with the value
        /// stored on the previous call. Each stored value is refreshed right after its test, so
        /// each edge fires once.
        /// </summary>
        private void ListenForEffects()
        {
            //Knockdown
            if (!m_prevStatesOnUpdate[8] & m_states[8])
            {
                EffectHandler.PlayEffect("H_T", this.PreWorld2DPosition, this.GameWorld);
                EffectHandler.PlayEffect("Smack", this.PreWorld2DPosition, this.GameWorld);
                SoundHandler.PlaySound("PlayerLandKnockdown", this.PreWorld2DPosition, 1f, this.GameWorld);
            }
            m_prevStatesOnUpdate[8] = m_states[8];

            //Landing from full landing
            if (!m_prevStateFullLandingOnGround & this.FullLandingOnGround)
            {
                EffectHandler.PlayEffect("H_T", this.PreWorld2DPosition, this.GameWorld);
                SoundHandler.PlaySound("", this.PreWorld2DPosition, 1f, this.GameWorld);
            }
            m_prevStateFullLandingOnGround = this.FullLandingOnGround;
        }

        /// <summary>
        /// Detects a player who stays Falling without moving. After more than 250 accumulated ms it
        /// clears every posture state, sets InAir and Idle, and moves the player 8 along +Y. Still
        /// time grows by ms and drains at half rate once the player moves. Example: 200 ms still
        /// and then 100 ms moving leaves 150, after which another 101 ms still triggers the move.
        /// </summary>
        private void CheckResolveStuckInFalling(float ms)
        {
            // Distance is measured from the anchor set when stillness began, since the anchor only
            // updates in the else branch. Slow creep therefore adds up until it leaves the 0.001
            // squared radius.
            if (this.Falling && Vector2.DistanceSquared(m_lastStuckInFallingPos, this.Position) < 0.001f)
            {
                m_lastStuckInFallingTime += ms;
                if (m_lastStuckInFallingTime > 250f)
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, "Player stuck in Falling resolved");
                    this.DeathKneeling = false;
                    this.Staggering = false;
                    this.Climbing = false;
                    this.Rolling = false;
                    this.Diving = false;
                    this.Crouching = false;
                    this.LayingOnGround = false;
                    this.StandingOnGround = false;
                    this.DeathKneeling = false;
                    this.Falling = false;
                    this.InAir = true;

                    this.TimeSequence.TimeMeleeHit = 0f;
                    this.MeleeHit = false;
                    this.Staggering = false;
                    this.m_haveTouchedGroundSinceLastInAir = false;
                    this.RefilterContacts = true;
                    this.CurrentAction = PlayerAction.Idle;

                    //Enforce update
                    this.SetNewWorldPosition(this.Position + new Vector2(0, 8f));
                    // The server movement counter is raised by 25 after the position is set, and
                    // ForceServerPositionState has already run inside SetNewWorldPosition.
                    this.ForceServerMovementState(25);
                    // The timer restarts from zero, so another trigger needs more than 250 further
                    // still ms.
                    m_lastStuckInFallingTime = 0;
                }
            }
            else
            {
                m_lastStuckInFallingPos = this.Position;
                if (m_lastStuckInFallingTime > 0.0f)
                {
                    m_lastStuckInFallingTime = Math.Max(m_lastStuckInFallingTime - ms * 0.5f, 0.0f);
                }
            }
        }

        /// <summary>
        /// Keeps GameWorld.MyLocalPlayerOne pointing at the player of local user index 0. Virtual
        /// keys are released whenever the slot changes hands: when this player takes it over, or
        /// when it loses it because its user is missing, not local, or not index 0.
        /// </summary>
        private void CheckIfThisIsMyLocalPlayer()
        {
            var gameUser = this.GetGameUser();
            if (gameUser != null)
            {
                if (gameUser.IsLocal && gameUser.LocalUserIndex == 0)
                {
                    if (this.GameWorld.MyLocalPlayerOne != this)
                    {
                        this.ReleaseAllVirtualKeys();
                    }
                    this.GameWorld.MyLocalPlayerOne = this;
                }
                else if (this.GameWorld.MyLocalPlayerOne == this && (!gameUser.IsLocal || gameUser.LocalUserIndex != 0))
                {
                    //User has no right to be here! Send to oblivion!
                    this.ReleaseAllVirtualKeys();
                    this.GameWorld.MyLocalPlayerOne = null;
                }
            }
            else if (this.GameWorld.MyLocalPlayerOne == this)
            {
                this.ReleaseAllVirtualKeys();
                this.GameWorld.MyLocalPlayerOne = null;
            }
        }

        /// <summary>
        /// Per-frame player update. PreparingHipFire is reduced by ms before ms is scaled by
        /// SlowmotionFactor, and realMs drives the jump timer, the shake and the AFK time. A
        /// removed player only counts RemovedTime, and a rocket ride only refreshes filters and
        /// animation. Otherwise timers and sequences tick, the client or non-client branch runs,
        /// and animation comes last. Any exception is rethrown wrapped with a message.
        /// </summary>
        public void Update(float ms, float realMs)
        {
            try
            {
                m_timeSinceLastJump += realMs;
                this.PreparingHipFire -= ms;
                ms *= SlowmotionFactor;

                // The local-player slot is tracked only when GameOwner is not Server.
                if (GameOwner != GameOwnerEnum.Server)
                {
                    CheckIfThisIsMyLocalPlayer();
                }

                Shake.UpdateTotalTime(realMs);
                Health.Update(ms);

                CurrentActionTime += ms;

                this.DiveAttackFrameWindowTime -= ms;

                if (GameOwner != GameOwnerEnum.Client)
                {
                    this.CheckResolveStuckInFalling(ms);
                }

                // Flash switches off once the world's elapsed time passes the startup flash time.
                if (Flash && this.GameWorld.ElapsedTotalTime > this.GameWorld.GetStartupPlayerFlashTime())
                {
                    Flash = false;
                }

                // A dead player counts DeadTime except while riding a rocket, and is forced down
                // unless already Disabled: a real Fall off the client, a simulated one on it. This
                // runs before the IsRemoved return.
                if (IsDead)
                {
                    if (this.RocketRideProjectileWorldID <= 0)
                    {
                        DeadTime += ms;
                    }
                    if (CurrentAction != PlayerAction.Disabled)
                    {
                        if (GameOwner != GameOwnerEnum.Client)
                        {
                            Fall();    //Dead -> fall on ground without delay (immediately)
                        }
                        else
                        {
                            this.SimulateFall();
                        }
                    }
                }
                // A removed player stops here after counting RemovedTime, and every later update
                // is skipped.
                if (IsRemoved)
                {
                    this.RemovedTime += ms;
                    return;
                }

                // Gibbing takes precedence over exploding. On explode, the explosion is triggered
                // at the current position before the gib. Each flag is consumed once used.
                if (m_gibNextUpdate)
                {
                    this.Gib();
                    m_gibNextUpdate = false;
                }
                else if (m_explodeNextUpdate)
                {
                    this.GameWorld.TriggerExplosion(this.Position, ENERGY_RECHARGE_COOLDOWN, true); //Player died on fire.
                    m_explodeNextUpdate = false;
                    this.Gib();
                }

                if (this.CurrentMeleeMakeshiftWeapon != null)
                {
                    //Update not in sheathed, as might be inUse when sheathed.
                    this.CurrentMeleeMakeshiftWeapon.Durability.Update(ms);
                }

                if (this.CurrentMeleeWeapon != null)
                {
                    //Update not in sheathed, as might be inUse when sheathed.
                    this.CurrentMeleeWeapon.Durability.Update(ms);
                }

                UpdateAntiKicking();

                if (GameOwner != GameOwnerEnum.Server)
                {
                    ListenForEffects();
                }
                else
                {
                    //Kick player for being AFK (Should only be done on host.)
                    if (!IsDead && IsInputEnabled && !IsBot)
                    {
                        GameUser gameUser = GetGameUser();
                        if (gameUser != null && !gameUser.AFKHasMadeAction && !gameUser.IsHost && !gameUser.IsBot)
                        {
                            gameUser.AFKTotalTime += realMs;
                            // AFK time is kept in ms and compared in seconds: with a limit of 60,
                            // the kick fires once AFKTotalTime passes 60000. The kick is sent as a
                            // server command, and the rest of the update is skipped only when a
                            // server exists.
                            if (Constants.HOST_GAME_KICK_AFK_ENABLED && gameUser.AFKTotalTime * 0.001f > Constants.HOST_GAME_KICK_AFK_TIME_VALUE)
                            {
                                if (GameSFD.Handle.Server != null)
                                {
                                    GameSFD.Handle.Server.RunServerCommand("/KICK_AFK_TIME " + gameUser.UserIdentifier.ToString());
                                    return;
                                }
                            }
                        }
                    }
                }

                if (Rolling)
                {
                    //For rolling anti kicking
                    m_rollTime += ms;
                }

                UpdateRegisteredObjectImpacts(ms);
                UpdateIgnoredBodyIDs(ms);

                // Called every frame so the velocity sample it keeps stays one frame old, even
                // when no knockdown has armed it.
                CheckDeathLedgeAfterBounce();

                m_ignoreStandingOnBodyVelocityTimer -= ms;

                // During a rocket ride, both fixtures get the no-collision filter with cloud
                // collision disabled, the polygon fixture is marked disabled, and only the
                // animation advances.
                if (this.RocketRideProjectileWorldID > 0)
                {
                    //Silence cloud ignore reset
                    m_playerFilterNoCollision.disableCloudCollision = true;
                    m_playerFixtureCircle.SetFilterData(ref m_playerFilterNoCollision);
                    m_playerFixturePolygon.SetFilterData(ref m_playerFilterNoCollision);
                    m_polygonFixtureEnabled = false;

                    //Do regular updates
                    UpdateAnimation();
                    ProgressAnimation(ms);

                    //Rest of update is not available while riding the bombs
                    return;
                }
                else if (!this.LayingOnGround && !this.Falling && !this.CanRecoverFromFall && this.CurrentAction != PlayerAction.Disabled)
                {
                    this.CanRecoverFromFall = true;
                }

                UpdateIgnoreObjectsImpacts(ms);
                CheckQueuedDive();
                UpdateBars(ms);
                if (Flash)
                {
                    UpdateFlash(ms);
                }
                m_chatActiveTime += ms;

                // While this player holds another, it is added to the world's BringPlayerToFront
                // list every frame.
                if (HoldingPlayerID != 0)
                {
                    m_gameWorld.BringPlayerToFront.Add(this);

                }
                // The fire and time sequences tick before acceleration and the state checks below,
                // which read their timers (DisableCloudCollision, TimeBlock, Staggering) in the
                // same frame.
                FireSequence.Update(ms, realMs);
                TimeSequence.Update(ms, realMs);


                UpdateAcceleration(ms);

                // Running means a non-zero Movement while standing on the ground, neither
                // sprinting nor walking, and not Disabled.
                Running = ((int)Movement != 0 && this.StandingOnGround && !Sprinting && !Walking && this.CurrentAction != PlayerAction.Disabled);

                if (GameOwner == GameOwnerEnum.Client)
                {
                    CloudsDisabled = TimeSequence.DisableCloudCollision;
                }

                UpdateMDelay(ms);
                // Aim turns at a rate halfway between scaled time and time divided by the
                // slowmotion modifier. Example: ms 8 with modifier 0.5 gives 4 + 4 / 0.5 = 12.
                UpdateAimAngle(ms * 0.5f + (ms * 0.5f) / this.GameWorld.SlowmotionHandler.SlowmotionModifier);
                UpdateClimbVelocity(ms);
                UpdatePlayerPositionToBox2DPosition(0f);
                CheckFireBigEffect();
                CheckMeleeGroundToAir(false);

                // Client branch: the local player runs input-driven ledge turning, climbing, dive
                // collision, block and cover checks, while remote players only follow the stagger
                // state.
                if (GameOwner == GameOwnerEnum.Client)
                {
                    this.UpdateSnapManualAimToPositionClient();

                    if (this.IsLocal)
                    {
                        // LedgeGrabbingTurn is true only while the key toward the ledge grab
                        // direction is held; && binds tighter than ||, so each side pairs a
                        // direction with its key.
                        if (LedgeGrabData.GrabDirectionX == 1 && this.VirtualKeyboard.PressingKey(VirtualKey.MOVERIGHT) || LedgeGrabData.GrabDirectionX == -1 && this.VirtualKeyboard.PressingKey(VirtualKey.MOVELEFT))
                        {
                            LedgeGrabbingTurn = true;
                        }
                        else
                        {
                            LedgeGrabbingTurn = false;
                        }

                        //Apply gravity to player while standing on a body
                        if (this.StandingOnBody != null)
                        {
                            this.StandingOnBody.ApplyForce(this.GetGravityLineNormal() * this.WorldBody.GetMass(), this.WorldBody.GetPosition());
                        }

                        this.CloudsDisabled = this.TimeSequence.DisableCloudCollision;

                        // On the ground, the manual-aim air delay is reset to AUTO_RELOAD_COOLDOWN
                        // every frame.
                        if (!InAir)
                        {
                            this.TimeSequence.TimeManualAimAirDelay = AUTO_RELOAD_COOLDOWN;
                        }

                        CheckClimbing(WantedClimbingDirection);

                        if (CurrentAction == PlayerAction.Disabled && Staggering)
                        {
                            UpdateStaggering();
                        }

                        // The dive collision check runs only while Diving and not Idle while
                        // laying on the ground. On a hit, the grabbed player is dropped, diving
                        // ends, and the body keeps its X velocity with Y set to 1.
                        if (CurrentAction != PlayerAction.Idle || this.LayingOnGround == false)
                        {
                            if (!InAir || Diving)
                            {
                                if (Diving)
                                {
                                    if (HoldingPlayerID != 0)
                                    {
                                        UpdateCaughtPlayerPosition(m_gameWorld.GetPlayer(HoldingPlayerID), false);
                                    }
                                    if (CheckDiveCollision())
                                    {
                                        DropGrabbedPlayer(null, true);
                                        Diving = false;
                                        InAir = true;
                                        WorldBody.SetLinearVelocity(new Vector2(WorldBody.GetLinearVelocity().X, 1f));
                                    }
                                }
                            }
                        }

                        //slowmotion fix
                        if (CurrentAction == PlayerAction.Block)
                        {
                            // A block ends when TimeBlock runs out, and the client receive counter
                            // is raised by 3 for the change.
                            if (TimeSequence.TimeBlock <= 0f)
                            {
                                CurrentAction = PlayerAction.Idle;
                                this.ForceClientMovementState(3);
                            }
                        }

                        // Cover is rechecked each time the 50 timer runs out, or at once when no
                        // cover object is known.
                        if (TakingCover && (m_coverObject == null || TimeSequence.TimeTriggerCoverCheck <= 0f))
                        {
                            TakingCover = CheckCanTakeCover(LastDirectionX);
                            TimeSequence.TimeTriggerCoverCheck = 50f;
                        }
                    }
                    else
                    {
                        // A remote staggering player copies TimeSequence.Staggering. When it ends,
                        // both speeds are zeroed and the player idles; otherwise Movement points
                        // opposite LastDirectionX, so 1 gives -1.
                        if (Staggering && !IsDead)
                        {
                            //For update from server and not local
                            Staggering = TimeSequence.Staggering;
                            if (!Staggering)
                            {
                                Movement = PlayerMovement.Idle;
                                CurrentAction = PlayerAction.Idle;
                                CurrentTargetSpeed.X = 0;
                                CurrentSpeed.X = 0;
                            }
                            else
                            {
                                Movement = (PlayerMovement)(LastDirectionX == 1 ? -1 : 1);
                            }
                        }
                    }
                }

                if (GameOwner != GameOwnerEnum.Server)
                {
                    this.CheckSpawnMolotovEffect(ms);
                }
                // Non-client branch: burst fire, inferno damage, queued weapon actions, throwing
                // mode, reloading, item pickup and the repair of disabled states.
                if (GameOwner != GameOwnerEnum.Client)
                {
                    this.CheckBurstFireWeapon();

                    if (this.BurningInferno)
                    {
                        // Inferno burning deals 0.02 fire damage per scaled ms, so a 16 ms frame
                        // deals 0.32.
                        this.TakeFireDamage(0.01f * ms * 2f);
                    }

                    if (LedgeGrabData.GrabDirectionX == 1 && this.VirtualKeyboard.PressingKey(VirtualKey.MOVERIGHT) || LedgeGrabData.GrabDirectionX == -1 && this.VirtualKeyboard.PressingKey(VirtualKey.MOVELEFT))
                    {
                        LedgeGrabbingTurn = true;
                    }
                    else
                    {
                        LedgeGrabbingTurn = false;
                    }

                    //Apply gravity to player while standing on a body
                    if (this.StandingOnBody != null)
                    {
                        this.StandingOnBody.ApplyForce(this.GetGravityLineNormal() * this.WorldBody.GetMass(), this.WorldBody.GetPosition());
                    }

                    // Queued actions run in order: sheathe, auto reload, then either a queued
                    // weapon item or a throwing-mode toggle, never both in one frame. A queued
                    // melee item is activated with false as the second argument, and any other
                    // item with true.
                    if (CurrentWeaponSheatheQueued)
                    {
                        this.SheatheCurrentWeapon(false);
                    }
                    if (AutoReloadWeapon)
                    {
                        this.StartReloadWeapon();
                    }
                    //Wanting to use weapon items?
                    if (CurrentWeaponQueued != WeaponItemType.NONE)
                    {
                        ActivateWeaponItem(CurrentWeaponQueued, CurrentWeaponQueued != WeaponItemType.Melee);
                    }
                    else if (ThrowingModeToggleQueued)
                    {
                        if (InThrowingMode && CanExitThrowingMode())
                        {
                            ExitThrowingMode();
                        }
                        else if (!InThrowingMode && CanEnterThrowingMode())
                        {
                            EnterThrowingMode();
                        }
                    }

                    CloudsDisabled = TimeSequence.DisableCloudCollision;
                    UpdateReloading(ms);
                    Dazed = TimeSequence.Dazed;
                    CheckClimbing(WantedClimbingDirection);

                    if (CurrentAction != PlayerAction.Disabled)
                    {
                        // Automatic item pickup runs at most once per 60 of timer, and never while
                        // Disabled.
                        if (TimeSequence.TimeAutomaticGrabItemDelay <= 0f)
                        {
                            AutomaticGrabWeaponItems();
                            TimeSequence.TimeAutomaticGrabItemDelay = 60f;
                        }
                    }

                    if (!InAir)
                    {
                        this.TimeSequence.TimeManualAimAirDelay = AUTO_RELOAD_COOLDOWN;
                    }

                    //Update disabled logic
                    if (CurrentAction == PlayerAction.Disabled)
                    {
                        // A Disabled player resolves one sub-state per frame in priority order:
                        // staggering, melee hit, crouching, laying on ground, then a catch-all for
                        // a disabled player that is not falling.
                        if (Staggering)
                        {
                            UpdateStaggering();
                        }
                        else if (MeleeHit)
                        {
                            //Wait here due to delayed prevMeleeVelocity push
                            if (!TimeSequence.MeleeHit)
                            {
                                MeleeHit = false;
                                CurrentAction = PlayerAction.Idle;
                            }
                        }
                        else if (Crouching)
                        {
                            // Leaving the ground from a rise crouch flips LastDirectionX (1
                            // becomes -1, anything else becomes 1) before calling Fall.
                            if (InAir)
                            {
                                //Returned from rise crouch and fell
                                LastDirectionX = (sbyte)(LastDirectionX == 1 ? -1 : 1);
                                Fall();
                            }
                            else if (!TimeSequence.ForceCrouchDuringRise)
                            {
                                Crouching = false;
                                CurrentAction = PlayerAction.Idle;
                            }
                        }
                        else if (LayingOnGround)
                        {
                            if (InAir)
                            {
                                // Leaving the ground while laying on it also flips LastDirectionX
                                // before Fall.
                                LastDirectionX = (sbyte)(LastDirectionX == 1 ? -1 : 1);
                                Fall();
                            }
                            else if (IsDead)
                            {
                                // A dead player on the ground drops all weapons when this
                                // per-frame counter reaches zero. The counter counts update calls,
                                // not ms, and does nothing once already zero.
                                if (m_dropAllWeaponsUpdateDelay > 0)
                                {
                                    m_dropAllWeaponsUpdateDelay--;
                                    if (m_dropAllWeaponsUpdateDelay <= 0)
                                    {
                                        this.DropAllWeapons();
                                    }
                                }
                            }
                            else if (!TimeSequence.ForceLayOnGround)
                            {
                                // Getting up after ForceLayOnGround ends passes through a forced
                                // crouch timed by ENERGY_RECHARGE_COOLDOWN, which the crouch
                                // branch above later releases.
                                TimeSequence.TimeForceCrouchDuringRiseTimer = ENERGY_RECHARGE_COOLDOWN;
                                Crouching = true;
                                LayingOnGround = false;
                            }
                        }
                        else if (!Falling)
                        {
                            // Being caught by another player counts as a valid disabled state, and
                            // nothing is changed except Falling.
                            if (this.CaughtByPlayerID != 0)
                            {
                                Falling = false;
                            }
                            else if (!FullLanding)
                            {
                                // A death kneel is left alone unless the player is airborne, where
                                // it becomes a fall. A Disabled player in none of the known states
                                // is logged and returned to Idle.
                                if (DeathKneeling)
                                {
                                    if (InAir)
                                    {
                                        Fall();
                                    }
                                }
                                else
                                {
                                    ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "Player disabled but not in any disabled state: status (" + m_states.ToString() + ")");
                                    CurrentAction = PlayerAction.Idle;
                                }
                            }
                        }
                    }

                    if (CurrentAction == PlayerAction.Idle && LayingOnGround)
                    {
                        //Idle and falling on ground should not be possible.
                        ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, "Resolving invalid player Idle+LayingOnGround combination");
                        // Clearing the force-lay timer along with the flag stops the lay state
                        // from being reapplied from TimeSequence.
                        TimeSequence.TimeForceLayOnGroundTimer = 0;
                        LayingOnGround = false;
                    }
                    else
                    {
                        // The same dive collision handling as in the local client branch, run here
                        // for the non-client owner.
                        if (!InAir || Diving)
                        {
                            if (Diving)
                            {
                                if (HoldingPlayerID != 0)
                                {
                                    UpdateCaughtPlayerPosition(m_gameWorld.GetPlayer(HoldingPlayerID), false);
                                }
                                if (CheckDiveCollision())
                                {
                                    DropGrabbedPlayer(null, true);
                                    Diving = false;
                                    InAir = true;
                                    WorldBody.SetLinearVelocity(new Vector2(WorldBody.GetLinearVelocity().X, 1f));
                                }
                            }
                        }
                    }

                    // As on the client, a block ends when TimeBlock runs out, but no client
                    // counter is raised here.
                    if (CurrentAction == PlayerAction.Block)
                    {
                        if (TimeSequence.TimeBlock <= 0f)   //slowmotion fix
                        {
                            CurrentAction = PlayerAction.Idle;
                        }
                    }

                    // Unlike the client branch, cover is rechecked here only when the 50 timer
                    // runs out.
                    if (TakingCover && TimeSequence.TimeTriggerCoverCheck <= 0f)
                    {
                        TakingCover = CheckCanTakeCover(LastDirectionX);
                        TimeSequence.TimeTriggerCoverCheck = 50f;
                    }
                }

                // Animation is chosen and advanced last, after every state change of this frame.
                UpdateAnimation();
                ProgressAnimation(ms);
            }
            catch (Exception e)
            {
                //Something failed for player update
                throw new Exception("Error: Failed to update player \r\n" + e.ToString());
            }
        }

        /// <summary>
        /// Check melee attack state and change it to the air attack given the current context. (LocalPlayer authorative)
        /// </summary>
        internal void CheckMeleeGroundToAir(bool force = false)
        {
            // Runs when GameOwner is not Client or the player is local. A ground swing or kick
            // turns into its airborne version when in air and any of these holds: force is set,
            // more than 250 in air, under 200 since the last jump, moving, or clouds disabled with
            // over 50 in air. Example: 300 in air converts, while standing still 100 after takeoff
            // with clouds enabled does not.
            if(this.GameOwner != GameOwnerEnum.Client || this.IsLocal)
            {
                //Determines if we want to change the melee attack from ground to air.
                if (!IsDead && (CurrentAction == PlayerAction.MeleeAttack1 || CurrentAction == PlayerAction.MeleeAttack2 || CurrentAction == PlayerAction.MeleeAttack3))
                {
                    if (InAir && (force || TimeSequence.TimeInAir > 250f || m_timeSinceLastJump < 200f || Movement != PlayerMovement.Idle || (CloudsDisabled && TimeSequence.TimeInAir > 50f)))
                    {
                        // When the hit frame was already reached, the pending hit is cleared.
                        // m_havePerformedJumpAttack is set unless the world still holds a pending
                        // hit for this player, so PerformFullLand will not hit again; otherwise
                        // the flag is cleared so the hit lands on touchdown.
                        bool hasPerformedMeleeHit = PerformedMeleeHitFrame();
                        JumpAttack(true);
                        InAir = true;
                        StandingOnGround = false;
                        if (hasPerformedMeleeHit)
                        {
                            //Do not perform hit - clear meleehitframe
                            if (!this.GameWorld.MeleePendingPlayerHit(this))
                            {
                                m_havePerformedJumpAttack = true;
                            }
                            SetMeleeHitFrame(false);
                        }
                        else
                        {
                            m_havePerformedJumpAttack = false;
                        }
                        m_haveTouchedGroundSinceLastInAir = false;
                        ImportantUpdate = true;
                    }
                }
                // The same conversion from Kick to JumpKick, using the kick hit frame and
                // KickPendingPlayerHit.
                if (!IsDead && this.CurrentAction == PlayerAction.Kick && InAir && (force || TimeSequence.TimeInAir > 250f || m_timeSinceLastJump < 200f || Movement != PlayerMovement.Idle || (CloudsDisabled && TimeSequence.TimeInAir > 50f)))
                {
                    bool hasPerformedKickHit = PerformedKickHitFrame();
                    JumpKick();
                    InAir = true;
                    StandingOnGround = false;
                    if (hasPerformedKickHit)
                    {
                        //Do not perform hit - clear meleehitframe
                        if (!this.GameWorld.KickPendingPlayerHit(this))
                        {
                            m_havePerformedJumpAttack = true;
                        }
                        SetKickHitFrame(false);
                    }
                    else
                    {
                        m_havePerformedJumpAttack = false;
                    }
                    m_haveTouchedGroundSinceLastInAir = false;
                    ImportantUpdate = true;
                }
            }
        }

        //////////////////////////////
        // Melee movement penalties
        //////////////////////////////
        /// <summary>
        /// Reduces the melee1 movement penalty delay and handles the cooldown afterwards.
        /// </summary>
        private void UpdateMDelay(float ms)
        {
            // While m_meleeHit1Delay runs, no time reaches the cooldown. When the delay expires,
            // the leftover ms start MELEE_1_COOLDOWN in the same frame. Example: delay 5 and ms 16
            // give delay -11, so ms1 is 11 and the cooldown becomes MELEE_1_COOLDOWN - 11.
            float ms1 = ms;

            //Melee1 cooldown stop movement while swinging hammer
            if (m_meleeHit1Delay > 0f)
            {
                m_meleeHit1Delay -= ms1;
                if (m_meleeHit1Delay <= 0f)
                {
                    ms1 = -m_meleeHit1Delay;
                    m_meleeHit1Delay = 0f;
                    m_meleeHit1Cooldown = MELEE_1_COOLDOWN;
                    // The animation is unfrozen only if the player is still in MeleeAttack1 when
                    // the delay ends.
                    if (this.CurrentAction == PlayerAction.MeleeAttack1)
                    {
                        UnfreezeAnimationOnAction();
                    }

                }
                else
                {
                    ms1 = 0f;
                }
            }
            if (m_meleeHit1Cooldown > 0f)
            {
                m_meleeHit1Cooldown -= ms1;
                if (m_meleeHit1Cooldown <= 0f)
                {
                    m_meleeHit1Cooldown = 0f;
                }
            }
        }

        /// <summary>
        /// Handles staggering...
        /// </summary>
        private void UpdateStaggering()
        {
            // Checks contacts on the side the stagger moves toward: left when LastDirectionX is 1,
            // right when it is -1. A contact without user data, or a breakable with BreakOnStagger
            // (destroyed here), sets stopStaggering; a contact whose user data is not
            // BreakOnStagger does not.
            if ((this.LastDirectionX == 1 && Contacts.LeftCollisionContactsCount > 0)
                || (this.LastDirectionX == -1 && Contacts.RightCollisionContactsCount > 0))
            {
                //Destroy breakables and check if we should stop staggering
                bool stopStaggering = false;
                ObjectData breakable = null;
                PlayerContact contact = null;
                PlayerContact[] contactList = null;
                int contactListCount = 0;
                if (this.LastDirectionX == 1)
                {
                    contactList = Contacts.LeftCollisionContacts;
                    contactListCount = Contacts.LeftCollisionContactsCount;
                }
                else
                {
                    contactList = Contacts.RightCollisionContacts;
                    contactListCount = Contacts.RightCollisionContactsCount;
                }

                for (int i = 0; i < contactListCount; i++)
                {
                    contact = contactList[i];
                    if (contact.Fixture != null)
                    {
                        if (contact.Fixture.GetUserData() == null)
                        {
                            stopStaggering = true;
                        }
                        else
                        {
                            breakable = ObjectData.Read(contact.Fixture);
                            if (breakable.BreakOnStagger)
                            {
                                breakable.Destroy();
                                stopStaggering = true;
                            }
                        }
                    }
                }

                // When no contact set stopStaggering, a living player has TimeStagger zeroed once
                // CurrentActionTime reaches ENERGY_RECHARGE_COOLDOWN, and a dead one off the
                // client starts a death kneel and returns.
                if (!stopStaggering)
                {
                    if (!IsDead)
                    {
                        if (CurrentActionTime >= ENERGY_RECHARGE_COOLDOWN)
                        {
                            TimeSequence.TimeStagger = 0f;
                        }
                    }
                    else
                    {
                        if (this.GameOwner != GameOwnerEnum.Client)
                        {
                            this.StartDeathKneel();
                            return;
                        }
                    }
                }
            }

            // Staggering is re-read from TimeSequence except for a dead player on a client, which
            // keeps its current flag.
            if (GameOwner != GameOwnerEnum.Client || !IsDead)
            {
                this.Staggering = TimeSequence.Staggering;
            }

            // Staggering while LayingOnGround is cleared only off the client, by zeroing the timer
            // and the flag.
            if (this.LayingOnGround && GameOwner != GameOwnerEnum.Client)
            {
                //Idle and falling on ground should not be possible.
                ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, "Resolving invalid player Stagger+LayingOnGround combination");
                TimeSequence.TimeStagger = 0f;
                Staggering = false;
                ImportantUpdate = true;
            }
            else if (!Staggering)
            {
                if (IsDead)
                {
                    // A dead player whose stagger ended gets one extended ledge check, 52 away
                    // toward -LastDirectionX, guarded by m_staggeringExtendedCheckPerformed. A
                    // found ledge restarts staggering for a time derived from the distance, at
                    // least 250. Example: distance 32 gives 32 × 0.03125 = 1, so
                    // POST_FIRE_RELOAD_COOLDOWN - 350, floored at 250. Otherwise the body falls
                    // with force (-LastDirectionX, 3).
                    float timeToStaggerWhenKnockback = 0f;
                    if (!m_staggeringExtendedCheckPerformed)
                    {
                        m_staggeringExtendedCheckPerformed = true;
                        timeToStaggerWhenKnockback = CheckDeathLedge(-LastDirectionX, 52, DeathType.Stagger);
                    }
                    if (timeToStaggerWhenKnockback > 0)
                    {
                        this.StartStaggering(Math.Max(timeToStaggerWhenKnockback * 0.03125f * POST_FIRE_RELOAD_COOLDOWN - 350f, 250f));
                        m_staggeringExtendedCheckPerformed = true;
                    }
                    else
                    {
                        Movement = PlayerMovement.Idle;
                        CurrentAction = PlayerAction.Idle;
                        this.ImportantUpdate = true;
                        this.Fall(new Vector2(-LastDirectionX, 3f));
                    }
                }
                else
                {
                    // A living player leaving the stagger idles, and on a client the receive
                    // counter is raised by 20.
                    if (GameOwner == GameOwnerEnum.Client)
                    {
                        ForceClientMovementState(20);
                    }
                    Movement = PlayerMovement.Idle;
                    CurrentAction = PlayerAction.Idle;
                    this.ImportantUpdate = true;
                }
            }
            else
            {
                // While still staggering, an airborne player falls with force (0, 3); otherwise
                // Movement keeps pointing opposite LastDirectionX.
                if (InAir)
                {
                    Fall(new Vector2(0f, 3f));
                }
                else
                {
                    Movement = (PlayerMovement)(LastDirectionX == 1 ? -1 : 1);
                }
            }
        }
    }
}
