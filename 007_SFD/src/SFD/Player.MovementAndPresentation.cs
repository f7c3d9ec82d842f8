/*
 * Drives the player's movement actions (falling, rolling, jumping, diving, cover and throwing
 * mode) and the presentation that draws the player, their name plate and their off-screen arrow.
 * The movement methods change the Box2D body's velocity and position, set the player's state flags
 * and TimeSequence timers, and most of them raise ImportantUpdate and force a client movement
 * state. Jump and Dive call UpdateAirControlVelocity first, so the velocity of the surface the
 * player stood on carries into the air through AirControlBaseVelocity. InitPlayerPresentation
 * builds the chain of sub-animation players and the Equipment, so it must run before ApplyProfile
 * or any drawing. RemovePlayerPresentation disposes them and sets them to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SFD.Effects;
using SFD.Tiles;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using System.Linq.Expressions;
using SFD.Code;
using SFD.Weapons;
using SFD.Projectiles;
using Box2D.XNA;
using SFDGameScriptInterface;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using SFD.States;
using Color = Microsoft.Xna.Framework.Color;

namespace SFD
{
    public partial class Player
    {
        /// <summary>
        /// Simulates a fall using the given velocity.
        /// </summary>
        /// <param name="velocity"></param>
        public void SimulateFallWithSpeed(Vector2 velocity)
        {
            // Does nothing while RocketRideProjectileWorldID is positive or once the player is
            // removed. Otherwise the body's velocity becomes the stored air-control base plus the
            // given velocity, so any base velocity that was kept still applies.
            if (RocketRideProjectileWorldID > 0) return;
            if (IsRemoved) return;
            WorldBody.SetLinearVelocity(AirControlBaseVelocity + velocity);
            // Every grounded, climbing, rolling, diving and crouching flag is cleared and only the
            // airborne flags are set. The melee hit timer and stagger are reset so they don't
            // carry into the fall.
            CurrentAction = PlayerAction.Disabled;
            FullLanding = false;
            Climbing = false;
            Rolling = false;
            Diving = false;
            Crouching = false;
            LayingOnGround = false;
            StandingOnGround = false;
            Falling = true;
            InAir = true;
            TimeSequence.TimeMeleeHit = 0;
            MeleeHit = false;
            Staggering = false;
            // Clearing this marks that the player has not touched the ground since becoming
            // airborne, the same as Dive does.
            m_haveTouchedGroundSinceLastInAir = false;

            ForceClientMovementState(3);
        }
        public void RecoveryRoll()
        {
            // The action is reset to Idle first, so Roll's kick check finds nothing to cancel.
            // Then the player rolls with the recovery flag set.
            CurrentAction = PlayerAction.Idle;
            Roll(true);
        }

        /// <summary>
        /// Make the player roll.
        /// </summary>
        public void Roll(bool isRecoveryRoll = false)
        {
            // Forces client movement state 20 before any flag changes. Dive forces the same value.
            ForceClientMovementState(20);
            Diving = false;
            RollLockMovement = true;
            // Any burst fire is stopped. The 8 energy is drained through DrainEnergy, so the
            // infinite-energy cheat skips it; otherwise the recharge cooldown restarts.
            WeaponAbortBurstMode();
            Statisticts.m_TotalRolls++;
            DrainEnergy(8); 
            TakingCover = false;
            Sprinting = false;
            Falling = false;
            Rolling = true;
            // Only a kick in progress is sent to Idle here. Melee is ended separately by
            // AbortMelee just below.
            if (CurrentAction == PlayerAction.Kick)
            {
                CurrentAction = PlayerAction.Idle;
            }
            AbortMelee();
            // A recovery roll also forces state 40 on both client and server and zeroes the
            // forced-crouch and lay-on-ground timers, so neither timer keeps acting once the roll
            // starts.
            if (isRecoveryRoll)
            {
                ForceClientMovementState(40);
                ForceServerMovementState(40);
                LayingOnGround = false;
                TimeSequence.TimeForceCrouchDuringRiseTimer = 0;
                TimeSequence.TimeForceLayOnGroundTimer = 0;
            }
            // This is set after the recovery branch so that the client sync below can choose
            // between RecoveryRoll and Roll from it.
            RecoveryRolling = isRecoveryRoll;
            ImportantUpdate = true;
            // The two owner checks are exclusive, so exactly one branch runs: a non-client lowers
            // the fire rank, and a client reports the roll through SyncClientAction instead.
            if (GameOwner != GameOwnerEnum.Client)
            {
                LowerFireRank();
            }
            if (GameOwner == GameOwnerEnum.Client)
            {
                SyncClientAction(RecoveryRolling ? ClientActionType.RecoveryRoll : ClientActionType.Roll);
            }
        }

        /// <summary>
        /// Enter throwing mode.
        /// </summary>
        public void EnterThrowingMode()
        {
            //Make sure the weapon is drawn
            RedrawWeaponItem(CurrentWeaponDrawn);
            // The cooldown set to K_DROP_HOLD_TIME and the cleared queue flag keep a queued toggle
            // from firing right after this one.
            InThrowingMode = true;
            TimeSequence.TimeToggleThrowingModeCooldown = K_DROP_HOLD_TIME;
            ThrowingModeToggleQueued = false;
            ImportantUpdate = true;
        }

        /// <summary>
        /// Exit throwing mode.
        /// </summary>
        public void ExitThrowingMode()
        {
            //Make sure the weapon is drawn
            RedrawWeaponItem(CurrentWeaponDrawn);
            // Uses the same cooldown and queue reset as EnterThrowingMode.
            TimeSequence.TimeToggleThrowingModeCooldown = K_DROP_HOLD_TIME;
            ThrowingModeToggleQueued = false;
            ImportantUpdate = true;
        }

        /// <summary>
        /// Let go of the ladder and/or ledge.
        /// </summary>
        public void DropLadderAndLedge()
        {
            // A ledge grab is let go by disabling grabbing on the current ledges and clearing the
            // grab. In any other case, such as on a ladder, the player jumps with power 0.5. Jump
            // counts that as a climb drop, because it is not above 1.
            if (LedgeGrabbing)
            {
                LedgeGrabDisableGrabbingCurrentLedges();
                ClearLedgeGrab();
            }
            else
            {
                Jump(0.5f);
            }
            ImportantUpdate = true;

            // Movement state 5 is forced on the client in both branches.
            ForceClientMovementState(5);
        }

        /// <summary>
        /// Make the player jump with a velocity of Player.JUMP_POWER.
        /// </summary>
        public void Jump() { Jump(Player.JUMP_POWER, false); }

        /// <summary>
        /// Make the player jump with teh velocity of jumppower.
        /// </summary>
        /// <param name="jumpPower"></param>
        public void Jump(float jumpPower, bool keepRolling=false)
        {
            // While ledge grabbing, the body is first moved along X by the negated grab direction,
            // converted from world to Box2D units. For example, a grab direction of 1 moves it one
            // world unit toward negative X.
            if (LedgeGrabbing)
            {
                float diff = -LedgeGrabData.GrabDirectionX;
                WorldBody.SetTransform(WorldBody.GetPosition() + new Vector2(Converter.WorldToBox2D(diff), 0), 0);
            }

            // The grab is then cleared, together with the set of ledges disabled for grabbing.
            // After any jump, ledges that DropLadderAndLedge disabled can be grabbed again.
            ClearLedgeGrab();
            LedgeGrabClearDisabledGrabbingLedges();

            //Check for ceiling that may disrupt jumping
            CheckForceKneel(GetGravityLineNormal());
            // When CheckForceKneel sets ForceKneel, the jump is cancelled before any energy,
            // statistics, timer or velocity changes.
            if (ForceKneel) return;

            //Save previous velocity as airmovement velocity that the player again should travel at
            UpdateAirControlVelocity();

            //Only a real jump counts; a low jump power is used when dropping from a ladder
            if (jumpPower > 1f)
            {
                // Statistics, client sync, the jump timer and energy use happen only for a real
                // jump. A sprint jump drains 10 energy, otherwise 5. A JumpKick or JumpAttack in
                // progress returns to idle.
                Statisticts.m_TotalJumps++;
                if (GameOwner == GameOwnerEnum.Client) SyncClientAction(ClientActionType.Jump);

                m_timeSinceLastJump = 0;
                DrainEnergy(Sprinting ? 10 : 5);
                if (CurrentAction == PlayerAction.JumpKick | CurrentAction == PlayerAction.JumpAttack)
                {
                    CurrentActionToIdle();
                }
            }
            else
            {
                // Low-power jumps, such as DropLadderAndLedge's 0.5, raise the climb drop count
                // instead.
                IncreaseClimbDropCount();
            }
            TakingCover = false;
            // Both down-through-cloud timers are zeroed. Sprinting stops unless it can still be
            // activated.
            TimeSequence.TimeDisableDownThroughCloud = 0;
            TimeSequence.TimeTriggerDownThroughCloudsDelay = 0;
            if (!CanActivateSprint()) Sprinting = false;

            TimeSequence.TimeJumpTimeout = ENERGY_RECHARGE_COOLDOWN; //Set ENERGY_RECHARGE_COOLDOWN
            TimeSequence.TimeTriggerJump = 0;
            // Jumping while climbing starts CLIMB_JUMP_COOLDOWN. This check must come before
            // Climbing is cleared further down.
            if (Climbing)
            {
                TimeSequence.TimeClimbJumpCooldown = CLIMB_JUMP_COOLDOWN;
            }

            StandingOnGround = false;
            InAir = true;

            // The circle fixture's friction is set to zero while airborne.
            m_playerFixtureCircle.SetFriction(0.0f);

            //Stop rolling and diving
            if (!keepRolling)
            {
                // Unless keepRolling is set, a roll or dive that ends in a jump starts a stunt
                // cooldown of POST_FIRE_RELOAD_COOLDOWN minus the roll time, counting at most
                // AUTO_RELOAD_COOLDOWN of it, so a longer roll shortens the cooldown up to that
                // limit. Diving and Climbing are cleared in every case.
                if (Rolling | Diving)
                {
                    TimeSequence.TimeStuntCooldown = POST_FIRE_RELOAD_COOLDOWN - Math.Min(RollTime, AUTO_RELOAD_COOLDOWN);
                }
                Rolling = false;
            }

            Diving = false;
            Climbing = false;

            // The vertical base is damped toward zero by 0.35 and stored. The new velocity takes
            // the body's current X speed plus the base X, and the damped base Y plus jumpPower.
            // For example, a base of (2, 0) with a body X speed of 3 gives (5, jumpPower),
            // provided the damped Y is 0.
            AirControlBaseVelocity = new Vector2(AirControlBaseVelocity.X, SFDMath.DampenTowardsZero(AirControlBaseVelocity.Y, 0.35f));
            Vector2 new_velocity = new Vector2(AirControlBaseVelocity.X + WorldBody.GetLinearVelocity().X, AirControlBaseVelocity.Y + jumpPower);
            WorldBody.SetLinearVelocity(new_velocity);

            ImportantUpdate = true;
        }

        /// <summary>
        /// Update the base velocity of air control to standing on velocity, frozen platform velocity or previous air control
        /// velocity.
        /// </summary>
        internal void UpdateAirControlVelocity()
        {
            //Don't apply standing on velocity etc. when kicking
            if (CurrentAction != PlayerAction.Kick)
            {
                // While kicking, the previous base is left unchanged. Otherwise the base is the
                // velocity of the body stood on, or zero when on the ground with no such body.
                // When neither holds, for example already in the air, the earlier base is kept.
                if (StandingOnBody != null)
                {
                    AirControlBaseVelocity = StandingOnBody.GetLinearVelocity();

                    //Circle bodies: mostly use the velocity at the player's position
                    if (StandingOnBody.GetFixtureList().ShapeType == ShapeType.Circle)
                    {
                        // For a circle body, the base blends 20% of its linear velocity with 80%
                        // of the velocity of its surface at the player's position, which includes
                        // its spin. For example, a linear (1, 0) and a point velocity of (3, 0)
                        // give (0.2 + 2.4, 0) = (2.6, 0).
                        AirControlBaseVelocity = AirControlBaseVelocity * 0.2f + StandingOnBody.GetLinearVelocityFromWorldPoint(WorldBody.GetPosition()) * 0.8f;
                    }
                }
                else if (StandingOnGround)
                {
                    AirControlBaseVelocity = Vector2.Zero;
                }

                //Clear base velocity while disabled in air
                if (CurrentAction == PlayerAction.Disabled && InAir)
                {
                    // This is checked after the body branch, so a disabled airborne player, as
                    // left by SimulateFallWithSpeed, ends with a zero base even while
                    // StandingOnBody is still set.
                    AirControlBaseVelocity = Vector2.Zero;
                }
            }
        }

        /// <summary>
        /// Make the player dive.
        /// </summary>
        public void Dive()
        {
            // Like Roll, it forces state 20. Like a jump, it refreshes the air-control base before
            // draining 10 energy.
            ForceClientMovementState(20);
            Statisticts.m_TotalDives++;
            UpdateAirControlVelocity();
            DrainEnergy(10);
            TimeSequence.TimeTriggerJump = 0;
            StandingOnGround = false;
            InAir = true;
            Diving = true;
            // The body is moved +0.15 on Y, the same axis that jump power is added to, before its
            // velocity is set. The new velocity is the base plus the current X speed and an upward
            // 5, so a base of (1, 0) and an X speed of 4 give (5, 5).
            Vector2 new_position = WorldBody.GetPosition();
            new_position.Y += 0.15f;
            WorldBody.SetTransform(new_position, 0);
            Vector2 new_velocity = AirControlBaseVelocity + new Vector2(WorldBody.GetLinearVelocity().X, 5.0f);
            WorldBody.SetLinearVelocity(new_velocity);
            ImportantUpdate = true;
            m_haveTouchedGroundSinceLastInAir = false;
            if (GameOwner == GameOwnerEnum.Client) SyncClientAction(ClientActionType.Dive);
        }

        /// <summary>
        /// Each energy use restarts the recharge cooldown and subtracts the amount from Energy.
        /// With Cheat.InfiniteEnergy set, neither the cooldown nor the value changes.
        /// </summary>
        private void DrainEnergy(float energyAmount)
        {
            if (!Cheat.InfiniteEnergy) //Infinite energy cheat
            {
                TimeSequence.TimeEnergyRechargeCooldown = ENERGY_RECHARGE_COOLDOWN;
                Energy.CurrentValue -= energyAmount;
            }
        }

        /// <summary>
        /// Taking cover during hip fire ends it at once: HipFireEndTimer is set to
        /// MULTIPLE_ANTI_KICKING_TIME, the action goes to Idle and state 3 is forced. From any
        /// other action only TakingCover is set. A repeated call while already in cover skips the
        /// hip-fire reset.
        /// </summary>
        public void TakeCover()
        {
            if (!TakingCover && CurrentAction == PlayerAction.HipFire)
            {
                FireSequence.HipFireEndTimer = MULTIPLE_ANTI_KICKING_TIME;
                CurrentAction = PlayerAction.Idle;
                ForceClientMovementState(3);
            }
            TakingCover = true;
        }

        /// <summary>
        /// Performs the same hip-fire reset as TakeCover, but only while virtual key 4 is not held,
        /// and it does not set TakingCover.
        /// </summary>
        internal void AllowInstantCoverFromHipFire()
        {
            if (CurrentAction == PlayerAction.HipFire && !VirtualKeyboard.PressingKey(4, false))
            {
                FireSequence.HipFireEndTimer = MULTIPLE_ANTI_KICKING_TIME;
                CurrentAction = PlayerAction.Idle;
                ForceClientMovementState(3);
            }
        }

        /// <summary>
        /// Is the player currently flashing?
        /// </summary>
        public bool Flash { get; set; }

        /// <summary>
        /// Gray is the neutral tint. The flash colour is returned only while Flash is on and the
        /// flash timer is in its negative phase.
        /// </summary>
        internal Color DrawColor
        {
            get
            {
                if (!Flash || m_currentFlashTime > 0)
                {
                    return Color.Gray;
                }
                else
                {
                    return Constants.COLORS.PLAYER_FLASH_LIGHT;
                }
            }
        }

        /// <summary>
        /// m_currentFlashTime switches between two phases. It counts down from FLASH_TIME_LIGHT to
        /// below zero, then jumps to -FLASH_TIME_CHARGE and counts up to zero, where it resets to
        /// FLASH_TIME_LIGHT. For example, 10 with ms 16 gives -6, which is replaced by
        /// -FLASH_TIME_CHARGE, so the overshoot is dropped.
        /// </summary>
        private void UpdateFlash(float ms)
        {
            if (m_currentFlashTime >= 0)
            {
                m_currentFlashTime -= ms;
                if (m_currentFlashTime < 0)
                {
                    m_currentFlashTime = -FLASH_TIME_CHARGE;
                }
            }
            else
            {
                m_currentFlashTime += ms;
                if (m_currentFlashTime >= 0)
                {
                    m_currentFlashTime = FLASH_TIME_LIGHT;
                }
            }
        }

        /// <summary>
        /// Get and set the measurements of the set player as Vector2.
        /// </summary>
        public Vector2 Position { get; set; }

        /// <summary>
        /// Get and set the Rotations value of the player in radians.
        /// </summary>
        public float Rotation { get; set; }

        /// <summary>
        /// Get and set the direction of the player's rotation.
        /// </summary>
        public float RotationDirection { get; set; }

        /// <summary>
        /// Get and set the previous falling rotations.
        /// </summary>
        public float LastFallingRotation { get; set; }

        /// <summary>
        /// Return and set the Equipment. Keeps track of the setting, coloring and rest of the player's items.
        /// (If null was assigned to profile, then the player will be invsibile in game.)
        /// </summary>
        public Equipment Equipment { get; set; }

        /// <summary>
        /// Set by SetName and by ApplyProfile; both re-measure m_nameTextSize for the name plate.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the shake values for the given player.
        /// </summary>
        public ShakeValues Shake { get; private set; }

        /// <summary>
        /// With no preference given, the default is the opposite of the facing direction,
        /// overridden by the pre-physics X velocity when it is beyond ±0.1. The result follows the
        /// target speed, or the current velocity when the target's X is within 0.1 of zero. It
        /// falls back to the preference only when that X is also within ±0.1. For example, facing 1
        /// at rest gives -1, while a target X of 2 gives 1.
        /// </summary>
        internal void UpdateRotationDirection(int prefferedRotationDirection=0)
        {
            if (prefferedRotationDirection == 0)
            {
                prefferedRotationDirection = -LastDirectionX;
                if (PreBox2DLinearVelocity.X > 0.1f)
                {
                    prefferedRotationDirection = 1;
                }
                else if (PreBox2DLinearVelocity.X < -0.1f)
                {
                    prefferedRotationDirection = -1;
                }
            }
            Vector2 vel = CurrentTargetSpeed;
            if (Math.Abs(vel.X) < 0.1f) //When close to 0 take the current speed
            {
                vel = CurrentVelocity;
            }
            RotationDirection = vel.X > 0.1f ? 1 : (vel.X < -0.1f ? -1 : prefferedRotationDirection);
        }

        /// <summary>
        /// Get and set the slowmotion factor for the given player. Recommended to be 1.
        /// </summary>
        public float SlowmotionFactor { get; set; }

        /// <summary>
        /// Get and set the slowmotion factor for projectiles fired by the given player. Recommended to be 1.
        /// </summary>
        public float SlowmotionProjectileFactor { get; set; }

        /// <summary>
        /// Sets the name of the given player.
        /// </summary>
        /// <param name="name"></param>
        public void SetName(string name)
        {
            // The name is measured with m_font so that DrawPlates can centre it on half of
            // m_nameTextSize.
            Name = name;
            m_nameTextSize = Constants.MeasureString(m_font, Name);
        }

        /// <summary>
        /// Returns the given username of the player object.
        /// </summary>
        /// <returns></returns>
        public string GetUserName() { return Name; }

        /// <summary>
        /// Represents an event that gets raised when a subanimation player gets an event
        /// in the animations.
        /// </summary>
        internal event SubAnimationFrameEvent SecondSubAnimationFrameEvent;

        /// <summary>
        /// Get the animation direction as visualized to the users. Different for cover.
        /// </summary>
        public int LastDirectionXVisual
        {
            get
            {
                //Cover for visual use only.
                if (m_currentAnimation == Animation.Cover)
                {
                    // Draw flips the direction by the same rule while the cover animation plays.
                    return -LastDirectionX;
                }
                return LastDirectionX;
            }
        }

        /// <summary>
        /// Get and set the current animation direction.
        /// </summary>
        public int LastDirectionXAnimation { get; private set; }

        /// <summary>
        /// Returns and sets the direction(x) in wich the player currently looks. Valid values: -1 and 1.
        /// </summary>
        public int LastDirectionX
        {
            get
            {
                return m_lastDirectionX;
            }
            set
            {
                // Any value other than 1 or -1 throws. Setting the current value again does
                // nothing.
                if (value != 1 && value != -1)
                {
                    throw new Exception("LastDirectionX can only be 1 or -1");
                }
                if (m_lastDirectionX != value)
                {
                    m_lastDirectionX = value;
                    if (CurrentAction == PlayerAction.ManualAim) //Flip the axis of the weapon when turning.
                    {
                        //Reset trigger
                        AimSpeed = 0;

                        //Keep the extreme aim angle while its aim key is held
                        if (AimAngle == MAX_AIM_ANGLE)
                        {
                            // When the angle is at MAX_AIM_ANGLE and virtual key 1 is held (or
                            // always on the server), the angle is kept and the rest of the turn
                            // handling is skipped. MIN_AIM_ANGLE with key 0 works the same way.
                            if (VirtualKeyboard.PressingKey(1, false) || GameOwner == GameOwnerEnum.Server)
                            {
                                AimAngle = MAX_AIM_ANGLE;
                                return;
                            }
                        }
                        else if (AimAngle == MIN_AIM_ANGLE)
                        {
                            if (VirtualKeyboard.PressingKey(0, false) || GameOwner == GameOwnerEnum.Server)
                            {
                                AimAngle = MIN_AIM_ANGLE;
                                return;
                            }
                        }

                        //Reset aimangle
                        AimAngle = 0;
                        // Any other angle returns to 0 and the manual aim start is checked again.
                        // If ManualAimStart is then set, the animation is hard-reset.
                        CheckManualAimStart(PlayerAction.ManualAim);

                        if (ManualAimStart)
                        {
                            ForceHardAnimationReset(false);
                        }
                    }
                    else if (CurrentAction == PlayerAction.MeleeAttack1 || CurrentAction == PlayerAction.MeleeAttack2 || CurrentAction == PlayerAction.MeleeAttack3 || CurrentAction == PlayerAction.Kick || CurrentAction == PlayerAction.Block || CurrentAction == PlayerAction.DrawWeapon || CurrentAction == PlayerAction.ManualAim)
                    {
                        // For melee, kick, block and weapon-draw actions, turning only raises
                        // ImportantUpdate. For any other action the new direction is just stored.
                        ImportantUpdate = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns all sub animations associated with this player
        /// </summary>
        public SubAnimationPlayer[] GetSubAnimations() {
            // Returns the array field itself, so it is null after RemovePlayerPresentation.
            return m_subAnimations;
        }

        /// <summary>
        /// Initialize player animation presentation.
        /// </summary>
        public void InitPlayerPresentation(GameSFD game)
        {
            // Builds four sub-animation players. Each of the first three is linked to the next one
            // and to a single shared tail player with index -1; the last is not linked to the
            // tail. Draw, DrawOnScreen and the marker lookups all start at index 0.
            m_subAnimations = new SubAnimationPlayer[4];
            m_tailSubAnimation = new SubAnimationPlayer(game, -1);
            m_tailSubAnimation.SetAnimation(Animations.Data.GetAnimation("TailIdle"));
            for (int i = 0; i < m_subAnimations.Length; i++)
            {
                m_subAnimations[i] = new SubAnimationPlayer(game, i);
            }
            for (int i = 0; i < m_subAnimations.Length - 1; i++)
            {
                m_subAnimations[i].SetSubAnimationPlayer(m_subAnimations[i + 1]);
                m_subAnimations[i].SetTailSubAnimationPlayer(m_tailSubAnimation);
            }
            for (int i = 0; i < m_subAnimations.Length; i++)
            {
                // Every sub-animation starts on BaseIdle, and the tail starts on TailIdle.
                m_subAnimations[i].SetAnimation(Animations.Data.GetAnimation("BaseIdle"));
            }
            // Equipment is created here, so ApplyProfile and drawing depend on this method running
            // first. Setting LastDirectionX to 1 goes through the validating setter.
            m_subAnimationsLength = 4;
            Equipment = new Equipment();
            m_currentAnimation = Animation.None;
            m_currentAnimationPlayerAction = PlayerAction.Idle;
            LastDirectionX = 1;

            // Only sub-animations 0 and 1 forward their frame events, and both forward to
            // SecondSubAnimationFrameEvent.
            m_subAnimations[0].SubAnimationFrameEvent += new SubAnimationFrameEvent(SubAnimation0FrameEvent);
            m_subAnimations[1].SubAnimationFrameEvent += new SubAnimationFrameEvent(SubAnimation1FrameEvent);
        }

        /// <summary>
        /// Remove player animation presentation.
        /// </summary>
        public void RemovePlayerPresentation()
        {
            // Unsubscribes, then disposes every sub-animation and the tail, then sets the arrays
            // and Equipment to null. It must follow InitPlayerPresentation and run only once,
            // because it dereferences those arrays.
            m_subAnimations[0].SubAnimationFrameEvent -= SubAnimation0FrameEvent;
            m_subAnimations[1].SubAnimationFrameEvent -= SubAnimation1FrameEvent;
            foreach (SubAnimationPlayer subAnimation in m_subAnimations)
            {
                subAnimation.Dispose();
            }
            m_tailSubAnimation.Dispose();
            m_tailSubAnimation = null;
            m_subAnimations = null;
            Equipment = null;
        }

        private void SubAnimation0FrameEvent(AnimationEvent animationEvent, int subAnimation)
        {
            // With no subscriber the frame event is dropped. Otherwise it is passed on with the
            // index of the sub-animation that raised it, and SubAnimation1FrameEvent below does
            // the same.
            if (SecondSubAnimationFrameEvent != null)
            {
                SecondSubAnimationFrameEvent(animationEvent, subAnimation);
            }
        }
        private void SubAnimation1FrameEvent(AnimationEvent animationEvent, int subAnimation)
        {
            if (SecondSubAnimationFrameEvent != null)
            {
                SecondSubAnimationFrameEvent(animationEvent, subAnimation);
            }
        }

        /// <summary>
        /// Gets whether or not there is a current profile in use. If not, the player will be invisible in other words.
        /// </summary>
        public bool IsNullProfile {
            get
            {
                return m_currentProfile == null;
            }
        }

        /// <summary>
        /// Return the gender of the player
        /// </summary>
        public GenderType Gender {
            get
            {
                // With no profile, Male is returned as the default.
                if (m_currentProfile == null) return GenderType.Male;
                return m_currentProfile.Gender;
            }
        }

        /// <summary>
        /// Apply the given profile to the player presentation.
        /// Give null arguments to make the player invisble.
        /// </summary>
        /// <param name="profile">The profile with all the categories to apply to the player.</param>
        /// <param name="setName">Whether to reset the username of the player or use the previous one.</param>
        public void ApplyProfile(Profile profile, bool setName = true)
        {
            // A null profile unequips all nine slots, but only if a profile was set before.
            // m_currentProfile becomes null, which makes IsNullProfile true and stops Draw and
            // DrawOnScreen from drawing anything.
            if (profile == null) //Make invisible!
            {
                if (m_currentProfile != null)
                {
                    for (int i = 0; i < 9; i++)
                    {
                        Equipment.Unequip(i);
                    }
                    m_currentProfile = null;
                }
                // CheckBurnedProfile runs on both the null and the non-null path.
                CheckBurnedProfile();
                return;
            }

            m_currentProfile = profile;

            if (setName)
            {
                // With setName, the profile is validated and its name replaces the player's.
                // Without it the old name stays, but it is re-measured in both cases.
                m_currentProfile.ValidateProfileIntegrity(true);
                Name = m_currentProfile.Name;
            }

            m_nameTextSize = Constants.MeasureString(m_font, Name);

            // All nine slots are synced: filled slots are equipped and empty ones unequipped, and
            // each slot's colours are set even when the slot is empty. Equip is given only the
            // item, with no slot index.
            for (int i = 0; i < 9; i++)
            {
                if (m_currentProfile.EquippedItems[i] != null)
                {
                    Equipment.Equip(m_currentProfile.EquippedItems[i]);
                }
                else
                {
                    Equipment.Unequip(i);
                }
                Equipment.SetItemColors(i, m_currentProfile.EquippedItemsColors[i]);
            }
            CheckBurnedProfile();
        }

        /// <summary>
        /// Retrieve the current profile (null if invisible)
        /// </summary>
        public Profile GetProfile()
        {
            return m_currentProfile;
        }

        /// <summary>
        /// Changes the player's current subanimation on index subindex
        /// </summary>
        /// <param name="subIndex"></param>
        /// <param name="animation"></param>
        public void SetSubAnimation(int subIndex, AnimationData animation) { m_subAnimations[subIndex].SetAnimation(animation); }

        /// <summary>
        /// Retrieves all markers associated with this itemmarkerpartid from all subanimations (sorted
        /// from the base to the end)
        /// </summary>
        /// <param name="itemPartID"></param>
        /// <returns></returns>
        public List<AnimationPartData> GetSubItemMarkerInfo(int itemPartID) {
            // The search starts at sub-animation 0, which is linked to the later ones. The
            // capacity of 3 is only a starting size, and the list grows if more markers are found.
            List<AnimationPartData> partData = new List<AnimationPartData>(3);
            m_subAnimations[0].FindSubItemMarkerInfo(itemPartID, partData);
            return partData;
        }

        /// <summary>
        /// Returns the first marker found, with its local position and rotation. When nothing is
        /// found it returns null, with localPosition (1, 1), rotation 0, and foundInSubAnim as the
        /// search left it.
        /// </summary>
        public AnimationPartData GetSubItemMarkerInfo(int itemPartID, out Vector2 localPosition, out float partRotation, out int foundInSubAnim)
        {
            foundInSubAnim = -1;
            AnimationPartData data = m_subAnimations[0].FindSubItemMarkerInfo(itemPartID, 0, out foundInSubAnim);
            if (data != null)
            {
                localPosition = new Vector2(data.X, data.Y);
                partRotation = data.Rotation;
                return data;
            }
            else
            {
                localPosition = Vector2.One;
                partRotation = 0f;
                return null;
            }
        }

        /// <summary>
        /// Draws the player presentation using the given spritebatch.
        /// </summary>
        /// <param name="spriteBatch"></param>
        /// <param name="fillColor"></param>
        /// <param name="ms"></param>
        public void Draw(SpriteBatch spriteBatch, Color fillColor, float ms)
        {
            // Nothing is drawn for a null profile. When a body exists, Position is first refreshed
            // from Box2D and then shaken. The shake timer runs on ms divided by the slow-motion
            // modifier.
            if (!IsNullProfile)
            {
                if (WorldBody != null) UpdatePlayerPositionToBox2DPosition(ms);
                Vector2 drawPosition = Position;

                Shake.UpdateShake(ms / GameWorld.SlowmotionHandler.SlowmotionModifier);
                drawPosition = Shake.ApplyShake(drawPosition);

                // A player held by another player is drawn 2 units further along Y. That offset is
                // rotated by the catching player's negated DiveRotation, so at rotation 0 it stays
                // (0, 2).
                if (CaughtByPlayer != null)
                {
                    Vector2 offset = new Vector2(0, 2);
                    SFDMath.RotatePosition(ref offset, -CaughtByPlayer.DiveRotation, out offset);
                    drawPosition += offset;
                }

                // Cover flips the drawn direction, as LastDirectionXVisual does, and climbing
                // always draws facing 1. The drawn rotation adds the base sub-animation's own
                // rotation to the player's.
                int dirx = (m_currentAnimation == Animation.Cover) ? -LastDirectionX : LastDirectionX;
                if (Climbing) dirx = 1;

                m_subAnimations[0].Draw(spriteBatch, drawPosition, dirx, Rotation + m_subAnimations[0].Rotation, Equipment, fillColor);
            }
        }

        public void DrawOnScreen(SpriteBatch spriteBatch, Vector2 position, float rotation, float scale, Color fillColor)
        {
            // This overload draws facing 1.
            DrawOnScreen(spriteBatch, position, rotation, scale, 1, fillColor);
        }

        public void DrawOnScreen(SpriteBatch spriteBatch, Vector2 position, float rotation, float scale, int direction, Color fillColor)
        {
            if (!IsNullProfile)
            {
                // Unlike Draw, it uses the caller's screen position, rotation, scale and
                // direction, with no physics sync, shake or cover flip.
                m_subAnimations[0].DrawOnScreen(spriteBatch, position, rotation + m_subAnimations[0].Rotation, scale, direction, Equipment, fillColor);
            }
        }

        /// <summary>
        /// Draws the player arrows with a transgression to the other side.
        /// </summary>
        /// <param name="boundsArrows"></param>
        public void DrawDistanceArrow(Area boundsArrows)
        {
            // Distance is measured from 8 units along Y from Position. Nothing is drawn until that
            // point is more than 10 units from the bounds edge. The shown number is that distance
            // divided by ENERGY_BLOCK_AMOUNT and rounded.
            Vector2 pos = Position + new Vector2(0, 8);

            float dangerDistance = boundsArrows.GetDistanceFromEdge(pos);
            if (dangerDistance > 10)
            {
                int danger = (int)Math.Round(dangerDistance / ENERGY_BLOCK_AMOUNT);

                int directionX = 0;
                int directionY = 0;
                // directionX is 1 past Right and -1 past Left. directionY is 1 past Top and -1
                // past Bottom, so Top is the larger Y here. When both are zero the point is inside
                // the bounds and nothing is drawn.
                if (boundsArrows.Right < pos.X) directionX = 1;
                else if (boundsArrows.Left > pos.X) directionX = -1;

                if (boundsArrows.Top < pos.Y) directionY = 1;
                else if (boundsArrows.Bottom > pos.Y) directionY = -1;
                if (directionX != 0 || directionY != 0)
                {

                    // The point is clamped onto the bounds and converted to screen space. It is
                    // then shifted by half the arrow size plus 5 per axis, against directionX on X
                    // and along directionY on Y.
                    Vector2 clampPos = pos;
                    if (clampPos.X > boundsArrows.Right) clampPos.X = boundsArrows.Right;
                    else if (clampPos.X < boundsArrows.Left) clampPos.X = boundsArrows.Left;
                    if (clampPos.Y > boundsArrows.Top) clampPos.Y = boundsArrows.Top;
                    else if (clampPos.Y < boundsArrows.Bottom) clampPos.Y = boundsArrows.Bottom;

                    clampPos = Camera.ConvertWorldToScreen(clampPos);
                    clampPos.X -= directionX * (Constants.DistanceArrow.Width + 10) / 2;
                    clampPos.Y += directionY * (Constants.DistanceArrow.Height + 10) / 2;
                    Texture2D distanceArrow = null;
                    float angle = 0;
                    // Diagonal cases use the DistanceArrowD texture and straight cases use
                    // DistanceArrow. Each direction gets one of 0, π, MIN_AIM_ANGLE or
                    // MAX_AIM_ANGLE, so (1, 1) uses MIN_AIM_ANGLE and (-1, 0) uses π.
                    if (directionX != 0 && directionY != 0)
                    {
                        distanceArrow = Constants.DistanceArrowD;
                        if (directionX == 1)
                        {
                            if (directionY == 1) angle = MIN_AIM_ANGLE;
                            else if (directionY == -1) angle = 0;
                        }
                        else
                        {
                            if (directionY == 1) angle = (float)Math.PI;
                            else if (directionY == -1) angle = MAX_AIM_ANGLE;
                        }
                    }
                    else
                    {
                        distanceArrow = Constants.DistanceArrow;
                        if (directionX == 1) angle = 0;
                        else if (directionX == -1) angle = (float)Math.PI;
                        else if (directionY == 1) angle = MIN_AIM_ANGLE;
                        else if (directionY == -1) angle = MAX_AIM_ANGLE;
                    }
                    Vector2 arrowOrigin = new Vector2(distanceArrow.Width / 2f, distanceArrow.Height / 2f);
                    // The arrow scales with half the camera zoom but never below 1, so zoom 4
                    // gives 2 and zoom 1 gives 1. It is drawn centred on its middle.
                    float arrowScale = Math.Max(Camera.Zoom * 0.5f, 1);
                    m_spriteBatch.Draw(distanceArrow, clampPos, null, Color.Gray, angle, arrowOrigin, arrowScale, SpriteEffects.None, 0);

                    //Name
                    clampPos.X -= directionX * (Constants.DistanceArrow.Width + 10) * (arrowScale);
                    clampPos.Y += directionY * (Constants.DistanceArrow.Height + 10) * (arrowScale);
                    string danageString = string.Format("{0} ({1})", Name, danger);
                    if (Constants.Font1Outline != null)
                    {
                        Texture2D arrowTeamIcon = null;
                        switch (CurrentTeam)
                        {
                            case Team.Team1: arrowTeamIcon = Constants.TeamIcon1; break;
                            case Team.Team2: arrowTeamIcon = Constants.TeamIcon2; break;
                            case Team.Team3: arrowTeamIcon = Constants.TeamIcon3; break;
                            case Team.Team4: arrowTeamIcon = Constants.TeamIcon4; break;
                        }

                        // The label is kept inside the horizontal screen span of the bounds. For
                        // team players that span is narrowed by the icon width plus 4, and for a
                        // purely horizontal arrow by one arrow width on each side. One third of
                        // the text width times the scale serves as the label's half-width for this
                        // clamp.
                        var nameTextSize = Constants.MeasureString(Constants.Font1Outline, danageString);
                        float boundsLeft = Camera.ConvertWorldToScreenX(boundsArrows.Left);
                        float boundsRight = Camera.ConvertWorldToScreenX(boundsArrows.Right);
                        if (CurrentTeam != Team.Independent)
                        {
                            boundsLeft += (arrowTeamIcon.Width + 4) * arrowScale;
                        }
                        if (directionY == 0)
                        {
                            boundsRight -= distanceArrow.Width;
                            boundsLeft += distanceArrow.Width;
                        }
                        if (clampPos.X + (nameTextSize.X / 3) * arrowScale > boundsRight)
                        {
                            clampPos.X = boundsRight - (nameTextSize.X / 3) * arrowScale;
                        }
                        if (clampPos.X - (nameTextSize.X / 3) * arrowScale < boundsLeft)
                        {
                            clampPos.X = boundsLeft + (nameTextSize.X / 3) * arrowScale;
                        }
                        // The team icon is placed to the left of the text's scaled half-width and
                        // drawn at layer depth 1.
                        float teamIconPosX = clampPos.X - nameTextSize.X * 0.5f * (arrowScale * 0.5f);

                        Constants.DrawString(m_spriteBatch, Constants.Font1Outline, danageString, clampPos, CurrentTeamColor, 0, nameTextSize * 0.5f, arrowScale * 0.5f, SpriteEffects.None, 0);

                        if (arrowTeamIcon != null)
                        {
                            m_spriteBatch.Draw(arrowTeamIcon, new Vector2(teamIconPosX - arrowTeamIcon.Width * arrowScale, clampPos.Y - nameTextSize.Y / 4 * arrowScale), null, Color.Gray, 0, Vector2.Zero, arrowScale, SpriteEffects.None, 1);
                        }
                    }
                }
            }
        }

        public void DrawPlates(float ms)
        {
            // Plates use the same scale rule as the distance arrow. The name, team icon and chat
            // icon are drawn only while the player is alive.
            float zoom = MathHelper.Max(Camera.Zoom * 0.5f, 1f);
            if (!IsDead)
            {
                // The name is centred 34 units along Y from Position, at half the plate scale. The
                // team icon sits to its left, offset by a quarter of the measured text size times
                // zoom.
                Vector2 nameTextPosition = Position + new Vector2(0, 34); ;
                nameTextPosition = Camera.ConvertWorldToScreen(nameTextPosition);
                Constants.DrawString(m_spriteBatch, Constants.Font1Outline, Name, nameTextPosition, CurrentTeamColor, 0, m_nameTextSize * 0.5f, zoom * 0.5f, SpriteEffects.None, 0);

                Texture2D teamIcon = null;
                switch (CurrentTeam)
                {
                    case Team.Independent: teamIcon = Constants.TeamIcon0; break;
                    case Team.Team1: teamIcon = Constants.TeamIcon1; break;
                    case Team.Team2: teamIcon = Constants.TeamIcon2; break;
                    case Team.Team3: teamIcon = Constants.TeamIcon3; break;
                    case Team.Team4: teamIcon = Constants.TeamIcon4; break;
                }
                if (teamIcon != null)
                {
                    m_spriteBatch.Draw(teamIcon, new Vector2(nameTextPosition.X - (m_nameTextSize.X / 4) * zoom - teamIcon.Width * zoom, nameTextPosition.Y - (m_nameTextSize.Y / 4) * zoom), null, Color.Gray, 0, Vector2.Zero, zoom, SpriteEffects.None, 1);
                }

                //Chat Icon
                if (ChatActive)
                {
                    // The chat icon cycles through four 12×12 frames spaced 13 pixels apart. The
                    // timer only adds ms until it passes 250, then moves one frame and subtracts
                    // 250, so it advances at most one frame per call.
                    if (m_chatIconTimer > 250f)
                    {
                        m_chatIconFrame = (m_chatIconFrame + 1) % 4;
                        m_chatIconTimer -= 250f;
                    }
                    else
                    {
                        m_chatIconTimer += ms;
                    }

                    m_spriteBatch.Draw(Constants.ChatIcon, new Vector2(nameTextPosition.X + ((m_nameTextSize.X / 4) * zoom), nameTextPosition.Y - (m_nameTextSize.Y / 4) * zoom), new Rectangle(1 + (m_chatIconFrame * 13), 1, 12, 12), ColorCorrection.FromXNAToCustom(Constants.COLORS.CHAT_ICON), 0, Vector2.Zero, zoom, SpriteEffects.None, 1);
                }
            }

            //Bars
            if ((Health.TimeSinceLastModified < 2000 || Energy.TimeSinceLastModified < 2000) && !IsDead && RocketRideProjectileWorldID == 0)
            {
                // The bars are centred 28 units along Y and are 32 by 2 times the plate scale, so
                // a scale of 2 gives a 64 by 4 rectangle.
                Vector2 healthBarPosition = Camera.ConvertWorldToScreen(Position + new Vector2(0, 28));
                float width = 32 * zoom;
                float height = 2 * zoom;
                Rectangle barRect = new Rectangle((int)(healthBarPosition.X - width / 2), (int)(healthBarPosition.Y - height / 2), (int)width, (int)height);
                // Four black copies, offset by ±offset on both axes and twice the bar height tall,
                // outline the health bar and the energy bar drawn directly under it.
                float offset = Math.Max(1, Camera.Zoom * 0.5f);
                for (float i = -offset; i <= offset; i += offset * 2)
                {
                    for (float j = -offset; j <= offset; j += offset * 2)
                    {
                        Rectangle outlineRect = new Rectangle(barRect.X + (int)i, barRect.Y + (int)j, barRect.Width, (int)(barRect.Height * 2));
                        m_spriteBatch.Draw(Constants.WhitePixel, outlineRect, Color.Black);
                    }
                }

                // Each bar draws a dark background at full width, then a fill at the width times
                // Fullness, truncated to an int. For example, 64 px at 0.5 gives 32.
                m_spriteBatch.Draw(Constants.WhitePixel, barRect, new Color(64, 64, 64));

                Color barColor = Constants.COLORS.LIFE_BAR;

                // The health fill turns white for the first 50 ms after a change.
                if (Health.TimeSinceLastModified <= 50f) barColor = Color.White;

                int barWidth = barRect.Width;
                barRect.Width = (int)(barWidth * Health.Fullness);
                m_spriteBatch.Draw(Constants.WhitePixel, barRect, ColorCorrection.FromXNAToCustom(barColor));

                // The energy bar reuses the rectangle moved down by one bar height, with its width
                // restored before the background is drawn.
                barRect.Y += barRect.Height;


                barRect.Width = barWidth;
                m_spriteBatch.Draw(Constants.WhitePixel, barRect, new Color(64, 64, 64));
                barRect.Width = (int)(barWidth * Energy.Fullness);
                m_spriteBatch.Draw(Constants.WhitePixel, barRect, ColorCorrection.FromXNAToCustom(Constants.COLORS.ENERGY_BAR));
            }
        }
    }
}
