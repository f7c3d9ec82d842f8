/*
 * Chooses and drives the player's body animation from its movement and action state, and handles
 * what must happen when the current action changes. UpdateAnimation reads flags such as ground
 * contact, falling, diving, climbing and the current action, and picks a single Animation value.
 * SetAnimation maps that value onto up to two sub-animations: index 0 for the lower or full body,
 * index 1 for the upper body. It decides which frames to reset, keep or refresh, and applies any
 * upper-body override. ProgressAnimation then advances the first m_subAnimationsLength
 * sub-animations and the dive tilt, and the CurrentAction setter runs cleanup and setup each time
 * the action changes.
 */
using System;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using SFD.Effects;
using SFD.Objects;
using SFD.Projectiles;
using SFD.Weapons;

namespace SFD
{
	public partial class Player
	{
        /// <summary>
        /// Updates the player animation
        /// </summary>
        public void UpdateAnimation()
        {
            // A removed player keeps its last pose; no rotation, animation choice or
            // LastDirectionXAnimation update happens.
            if (this.IsRemoved)
            {
                return;
            }
            // Handles an upper-body sub-animation that has stopped, for actions that need it to
            // keep running. During DrawWeapon it is always restarted. On the server a melee
            // attack's upper body is restarted only when the animation is not frozen on that same
            // action and has not reached its last frame, so a finished swing stays on its final
            // frame.
            if (m_subAnimations[1].IsStopped)
            {
                if (CurrentAction == PlayerAction.DrawWeapon)
                {
                    m_subAnimations[1].Play();
                }
                if (GameOwner == GameOwnerEnum.Server)
                {
                    if (FreezeAnimationOnAction != CurrentAction && (CurrentAction == PlayerAction.MeleeAttack1 || CurrentAction == PlayerAction.MeleeAttack2 || CurrentAction == PlayerAction.MeleeAttack3) && !m_subAnimations[1].IsLastFrame())
                    {
                        m_subAnimations[1].Play();
                    }
                }
            }
            // A positive RocketRideProjectileWorldID puts the player in rocket-ride mode. Body
            // rotation and dive tilt are zeroed and only the lower sub-animation is tilted. The
            // early return skips every other animation choice and also leaves
            // LastDirectionXAnimation unchanged for this update.
            if (RocketRideProjectileWorldID > 0)
            {
                this.Rotation = 0f;
                this.DiveRotation = 0f;
                this.SetAnimation(Animation.RocketRide);
                if (this.RocketRideProjectile == null)
                {
                    this.m_subAnimations[0].Rotation = 0f;
                }
                else
                {
                    // Tilts to the projectile's direction with Y negated. Direction (1,-1) gives
                    // atan2(1,1) = π/4. When X is negative, π is added, so (-1,0) gives
                    // atan2(0,-1)+π = 2π, the same angle as a rightward 0, and (-1,-1) gives
                    // 3π/4+π = 7π/4.
                    if (this.RocketRideProjectile.Direction.X >= 0f)
                    {
                        this.m_subAnimations[0].Rotation = (float)Math.Atan2((double)(-(double)this.RocketRideProjectile.Direction.Y), (double)this.RocketRideProjectile.Direction.X);
                    }
                    else
                    {
                        this.m_subAnimations[0].Rotation = 3.1415927f + (float)Math.Atan2((double)(-(double)this.RocketRideProjectile.Direction.Y), (double)this.RocketRideProjectile.Direction.X);
                    }
                }
                return;
            }
            else
            {
                // Only sets the rotations of the two sub-animations; the animation itself is
                // chosen below. Manual aim tilts the upper body by the aim angle, diving tilts the
                // whole body by the dive tilt, and a player caught by a diver copies that diver's
                // tilt.
                if (CurrentAction == PlayerAction.ManualAim)
                {
                    m_subAnimations[0].Rotation = 0f;
                    // An upper-body override that asks for a rotation reset keeps the upper body
                    // level even while aiming.
                    if (AnimationUpperOverride != null && AnimationUpperOverride.ResetRotation())
                    {
                        m_subAnimations[1].Rotation = 0f;
                    }
                    else
                    {
                        // The aim angle is mirrored for facing: with AimAngle 0.5, facing right
                        // (1) gives 0.5, and any other direction gives -0.5.
                        m_subAnimations[1].Rotation = (LastDirectionX == 1 ? AimAngle : (-AimAngle));
                    }
                }
                else if (Diving)
                {
                    m_subAnimations[0].Rotation = DiveRotation;
                    m_subAnimations[1].Rotation = 0f;
                } 
                else if (CaughtByPlayer != null)
                {
                    m_subAnimations[0].Rotation = CaughtByPlayer.DiveRotation;
                    m_subAnimations[1].Rotation = 0f;
                }
                else
                {
                    m_subAnimations[0].Rotation = 0f;
                    m_subAnimations[1].Rotation = 0f;
                }
            }

            // Picks the animation by priority: the first condition that holds wins. Being caught
            // in a dive outranks landing, knockdown and falling, and those outrank every
            // action-based choice further down.
            if (CaughtByPlayerID != 0)
            {
                SetAnimation(Animation.CaughtInDive);
            }
            else if (FullLanding && StandingOnGround)
            {
                SetAnimation(Animation.FullLanding);
            }
            else if (DeathKneeling)
            {
                SetAnimation(Animation.DeathKneel);
            }
            else if (LayingOnGround)
            {
                //Solve if the player is laying on his front (F) or back (B)
                int CompleteTurns = (int)(LastFallingRotation / 6.2831855f);
                // Reduces LastFallingRotation to the remainder after whole 2π turns (truncated
                // toward zero, so the sign is kept), adds 0.01, and mirrors it by the visual
                // facing. For example, 7.0 facing 1 gives 1 turn and 7.0-6.283+0.01 = 0.727, which
                // lands in [0, π], so the player lies on the front. -2.0 facing 1 gives -1.99,
                // which is neither ≤ -π nor ≥ 0, so the player lies on the back. 1.0 facing -1
                // gives -1.01, also the back.
                float CalcRotation = LastFallingRotation - CompleteTurns * 6.2831855f + 0.01f;
                CalcRotation *= LastDirectionXVisual;
                if (CalcRotation <= -3.1415927f || CalcRotation >= 0 && CalcRotation <= 3.1415927f)
                {
                    SetAnimation(Animation.LayOnGroundF);
                }
                else
                {
                    SetAnimation(Animation.LayOnGroundB);
                }
            }
            else if (Falling)
            {
                //Drop rotation to closest fitting angle
                if (m_currentAnimation == Animation.LayOnGroundB)
                {
                    if (LastDirectionXAnimation == -1) Rotation = MAX_AIM_ANGLE;
                    else Rotation = MIN_AIM_ANGLE;
                    LastFallingRotation = Rotation;
                    UpdateRotationDirection(0);
                }
                else if (m_currentAnimation == Animation.LayOnGroundF)
                {
                    if (LastDirectionXAnimation == -1) Rotation = MIN_AIM_ANGLE;
                    else Rotation = MAX_AIM_ANGLE;
                    LastFallingRotation = Rotation;
                    UpdateRotationDirection(0);
                }
                else if (m_currentAnimation == Animation.DeathKneel)
                {
                    // The death-kneel starting tilt is ±0.3926991 (π/8): negative when the
                    // previous facing was -1, positive otherwise.
                    if (LastDirectionXAnimation == -1) Rotation = -0.3926991f;
                    else Rotation = 0.3926991f;

                    LastFallingRotation = Rotation;
                    UpdateRotationDirection(LastDirectionXAnimation);
                }
                // The fall animation itself is chosen in SetAnimation from the horizontal
                // velocity, front or back.
                this.SetAnimation(Animation.Falling);
            }
            else if (CurrentAction == PlayerAction.Kick)
            {
                this.SetAnimation(Animation.Kick);
            }
            else if (CurrentAction == PlayerAction.JumpKick)
            {
                this.SetAnimation(Animation.JumpKick);
            }
            else if (CurrentAction == PlayerAction.JumpAttack)
            {
                this.SetAnimation(Animation.JumpAttack);
            }
            else if (this.Staggering)
            {
                this.SetAnimation(Animation.Stagger);
            }
            else if (this.Diving)
            {
                this.SetAnimation(Animation.Dive);
            }
            else if (this.Rolling)
            {
                this.SetAnimation(Animation.Roll);
            }
            else if (this.Crouching)
            {
                this.SetAnimation(Animation.Crouch);
            }
            else if (this.Climbing)
            {
                // A ClimbingDirection of -1 slides down the ladder. Climbing up, or any non-idle
                // movement, plays the climb animation. Otherwise the climb animation is held still
                // with StopAnimation, so a player resting on a ladder freezes mid-pose.
                if (this.ClimbingDirection == -1)
                {
                    this.SetAnimation(Animation.LadderSlide);
                }
                else if (this.ClimbingDirection == 1 || this.Movement != PlayerMovement.Idle)
                {
                    this.SetAnimation(Animation.LadderClimb);
                    // PlayAnimation and StopAnimation come after SetAnimation so they act on the
                    // sub-animations it just installed and on its new m_subAnimationsLength.
                    this.PlayAnimation();
                }
                else
                {
                    this.SetAnimation(Animation.LadderClimb);
                    this.StopAnimation();
                }
            }
            else if (CurrentAction == PlayerAction.ManualAim)
            {
                this.SetAnimation(Animation.Aiming);
            }
            else if (this.LedgeGrabbing)
            {
                if (this.LedgeGrabbingTurn)
                {
                    this.SetAnimation(Animation.LedgeGrabTurn);
                }
                else
                {
                    this.SetAnimation(Animation.LedgeGrab);
                }
            }
            else if (!this.StandingOnGround)
            {
                // A melee attack in mid-air shows Idle here; the swing itself plays on the upper
                // sub-animation that SetAnimation installs for Idle.
                if (CurrentAction == PlayerAction.MeleeAttack1 || CurrentAction == PlayerAction.MeleeAttack2 || CurrentAction == PlayerAction.MeleeAttack3)
                {
                    SetAnimation(Animation.Idle);
                }
                else if ((this.WorldBody.GetLinearVelocity().Y > 0f & this.m_currentAnimation == Animation.Jump) || this.WorldBody.GetLinearVelocity().Y > 3f)
                {
                    this.SetAnimation(Animation.Jump);
                }
                else
                {
                    this.SetAnimation(Animation.JumpFalling);
                }
            }
            else if (this.Movement != PlayerMovement.Idle)
            {
                // Reached only on the ground with non-idle movement. Because the Movement getter
                // reports a direction while rolling on the ground or diving, those states would
                // count as moving here, although Rolling and Diving are caught earlier in the
                // chain.
                if (this.Sprinting)
                {
                    this.SetAnimation(Animation.Sprint);
                }
                else if (this.Walking)
                {
                    this.SetAnimation(Animation.Walk);
                }
                else
                {
                    this.SetAnimation(Animation.Run);
                }
            }
            else if (CurrentAction == PlayerAction.ThrowThrowing)
            {
                SetAnimation(Animation.Idle);
            }
            else if (TakingCover)
            {
                // In cover, hip fire without a charging throw shows the aiming animation with no
                // start phase, since ManualAimStart is cleared before SetAnimation reads it. Any
                // other action in cover shows the crouched cover pose.
                if (CurrentAction == PlayerAction.HipFire && !ThrowCharging)
                {
                    ManualAimStart = false;
                    SetAnimation(Animation.Aiming);
                }
                else
                {
                    SetAnimation(Animation.Cover);
                }
            }
            else if (this.MeleeHit)
            {
                this.SetAnimation(Animation.Idle);
            }
            else if (this.CurrentAction != PlayerAction.Disabled)
            {
                this.SetAnimation(Animation.Idle);
            }
            else
            {
                this.SetAnimation(Animation.Idle);
            }
            // Records this update's facing. The Falling branch above reads LastDirectionXAnimation
            // on the next update, so it sees the facing that was used when the previous pose was
            // chosen.
            this.LastDirectionXAnimation = this.LastDirectionX;
        }

        /// <summary>
        /// Progresses the animation
        /// </summary>
        /// <param name="ms">Time in ms</param>
        public void ProgressAnimation(double ms)
        {
            // DiveRotation grows toward the facing side at DIVE_ROTATION_SPEED per ms and is
            // clamped at π/3 in that direction. Only the facing side is clamped, so a tilt past
            // -π/3 while facing right is brought back gradually by later updates rather than
            // clamped at once.
            this.DiveRotation += Player.DIVE_ROTATION_SPEED * (float)ms * (float)this.LastDirectionX;
            if (this.LastDirectionX == 1)
            {
                if ((double)this.DiveRotation > Math.PI / 3.0)
                {
                    this.DiveRotation = (float)(Math.PI / 3.0);
                }
            }
            else if ((double)this.DiveRotation < -Math.PI / 3.0)
            {
                this.DiveRotation = (float)(-Math.PI / 3.0);
            }
            short subAnimationIndex;
            // Only the first m_subAnimationsLength sub-animations advance. When a full-body
            // animation sets the length to 1, the upper sub-animation keeps whatever frame it had.
            for (subAnimationIndex = 0; subAnimationIndex < this.m_subAnimationsLength; subAnimationIndex += 1)
            {
                this.m_subAnimations[(int)subAnimationIndex].Update(ms);
            }
        }

        /// <summary>
        /// Sets the animation
        /// </summary>
        /// <param name="animation">The animation</param>
        /// <param name="animationPlayerMode">The current animation action</param>
        public void SetAnimation(Animation animation, PlayerAction animationPlayerMode)
        {
            // These equipment flags are refreshed on every call, even when the animation does not
            // change. Weapons auto-sheathe only for sprinting, rolling, diving, being caught in a
            // dive, ladder movement and ledge grabs.
            Equipment.AutoSheatheWeapons = animation == Animation.Sprint || animation == Animation.Roll || animation == Animation.CaughtInDive || animation == Animation.Dive || animation == Animation.LadderClimb || animation == Animation.LadderSlide || animation == Animation.LedgeGrab || animation == Animation.LedgeGrabTurn;
            Equipment.RenderMainInOffhand = InThrowingMode;
            Equipment.InThrowingMode = InThrowingMode;
            // The sub-animations are rebuilt only when one of these has changed since the last
            // rebuild: the animation, the action passed in, or the identity of the upper-body
            // override (a reference comparison). A pending soft update also forces a rebuild.
            // Otherwise the call only refreshes the equipment flags above.
            if (this.m_currentAnimation != animation || this.m_softUpdate || m_currentAnimationPlayerAction != animationPlayerMode || (object)m_animationUpperOverrideLastValue != (object)m_animationUpperOverride)
            {
                // Decides between a full frame reset and a soft refresh. A changed animation, a
                // Roll, or a weapon draw cancels any soft update. Re-entering Jump or JumpFalling
                // with an unchanged animation requests the partial refresh keyed by
                // m_softUpdatePart = 1.
                if (this.m_currentAnimation != animation)
                {
                    this.m_softUpdate = false;
                }
                else if (this.m_currentAnimation == Animation.Jump || this.m_currentAnimation == Animation.JumpFalling)
                {
                    this.m_softUpdatePart = 1;
                }
                else if (animation == Animation.Roll)
                {
                    this.m_softUpdate = false;
                }
                else if (this.CurrentAction == PlayerAction.DrawWeapon)
                {
                    this.m_softUpdate = false;
                }
                bool keepUpperAnimationFrame = false;
                bool animationChanged = this.m_currentAnimation != animation;
                bool continueUpperAnimation;
                // The upper-body frame may be kept only when the action is unchanged, no hard
                // reset is forced, and the melee weapon has not broken. For the unchanged action,
                // it is kept for MeleeAttack1, MeleeAttack2, MeleeAttack3, Block, ThrowThrowing
                // and DrawWeapon, and not kept for any other action.
                if (!m_forceHardAubAnimationReset && !this.MeleeWeaponBroken && this.m_currentAnimationPlayerAction == animationPlayerMode)
                {
                    switch (animationPlayerMode)
                    {
                        default:
                            // MeleeAttack1 has an empty body so it falls through to
                            // continueUpperAnimation = true, the same as MeleeAttack2,
                            // MeleeAttack3 and Block.
                            if (animationPlayerMode == PlayerAction.MeleeAttack1){}
                            else if (animationPlayerMode != PlayerAction.MeleeAttack2 && animationPlayerMode != PlayerAction.MeleeAttack3 && animationPlayerMode != PlayerAction.Block)
                            {
                                continueUpperAnimation = animationPlayerMode == PlayerAction.ThrowThrowing;
                                break;
                            }

                            continueUpperAnimation = true;
                            break;

                        case PlayerAction.DrawWeapon:
                            continueUpperAnimation = true;
                            break;
                    }
                }
                else
                {
                    continueUpperAnimation = false;
                }
                keepUpperAnimationFrame = continueUpperAnimation;
                // The forced-reset request is used once and cleared on every rebuild.
                this.m_forceHardAubAnimationReset = false;
                // On the first rebuild, when no animation has been set yet, the existing
                // sub-animations are put back to frame 0 silently. The loop uses the sub-animation
                // count from before the switch below, and it skips the upper one if its frame is
                // to be kept.
                if (this.m_currentAnimation == Animation.NONE)
                {
                    for (short i = 0; i < this.m_subAnimationsLength; i += 1)
                    {
                        if (i != 1 || !keepUpperAnimationFrame)
                        {
                            m_subAnimations[i].SetFrame(0, false);
                        }
                    }
                }
                this.m_currentAnimation = animation;
                bool freezeAnimation = false;
                // A freeze request lasts as long as the current action matches it; the animation
                // is then stopped at the end of this call. Once the action differs, the request is
                // dropped and every active sub-animation is resumed.
                if (this.FreezeAnimationOnAction != PlayerAction.None)
                {
                    if (this.CurrentAction == this.FreezeAnimationOnAction)
                    {
                        freezeAnimation = true;
                    }
                    else
                    {
                        this.FreezeAnimationOnAction = PlayerAction.None;
                        this.PlayAnimation();
                    }
                }
                // MeleeWeaponBroken was already read above for this call, so a broken weapon still
                // forces a hard upper reset before the flag is cleared on the action change.
                if (this.m_currentAnimationPlayerAction != animationPlayerMode)
                {
                    this.MeleeWeaponBroken = false;
                }
                this.m_currentAnimationPlayerAction = animationPlayerMode;
                // With an override active, keeping the upper frame depends only on the override
                // being the same instance as at the last rebuild; the action rule above no longer
                // applies.
                if (this.AnimationUpperOverride != null)
                {
                    keepUpperAnimationFrame = (object)this.m_animationUpperOverrideLastValue == (object)this.m_animationUpperOverride;
                }
                // Kick, JumpKick, JumpAttack and Roll clear resetLowerFrame. Their lower body then
                // keeps its frame when the rebuild comes from an action change alone, and restarts
                // only when the animation itself changes.
                bool resetLowerFrame = true;
                // Each case sets the lower sub-animation, the upper one when the body is split,
                // and m_subAnimationsLength: 2 for split animations, 1 for full-body ones, and 0
                // for any unlisted value such as NONE, in which case nothing is updated, played or
                // reset afterwards.
                switch (this.m_currentAnimation)
                {
                    case Animation.Idle:
                        this.m_subAnimations[0].SetAnimation(Animations.Data.GetAnimation(this.GetAnimIdleLower()));
                        this.m_subAnimations[1].SetAnimation(Animations.Data.GetAnimation(this.GetAnimIdleUpper()));
                        this.m_subAnimationsLength = 2;
                        break;
                    case Animation.Sprint:
                        this.m_subAnimations[0].SetAnimation(Animations.Data.GetAnimation("BaseSprint"));
                        this.m_subAnimations[1].SetAnimation(Animations.Data.GetAnimation("UpperSprint"));
                        this.m_subAnimationsLength = 2;
                        break;
                    case Animation.Stagger:
                        this.m_subAnimations[0].SetAnimation(Animations.Data.GetAnimation("BaseStagger"));
                        this.m_subAnimations[1].SetAnimation(Animations.Data.GetAnimation(this.GetAnimStaggerUpper()));
                        this.m_subAnimationsLength = 2;
                        break;
                    case Animation.Run:
                        this.m_subAnimations[0].SetAnimation(Animations.Data.GetAnimation("BaseRun"));
                        this.m_subAnimations[1].SetAnimation(Animations.Data.GetAnimation(this.GetAnimRunUpper()));
                        this.m_subAnimationsLength = 2;
                        break;
                    case Animation.Walk:
                        this.m_subAnimations[0].SetAnimation(Animations.Data.GetAnimation("BaseWalk"));
                        this.m_subAnimations[1].SetAnimation(Animations.Data.GetAnimation(this.GetAnimWalkUpper()));
                        this.m_subAnimationsLength = 2;
                        break;
                    case Animation.Kick:
                        this.m_subAnimations[0].SetAnimation(Animations.Data.GetAnimation("BaseKick"));
                        this.m_subAnimations[1].SetAnimation(Animations.Data.GetAnimation(this.GetAnimKickUpper()));
                        this.m_subAnimationsLength = 2;
                        resetLowerFrame = false;
                        break;
                    case Animation.LedgeGrab:
                        this.m_subAnimations[0].SetAnimation(Animations.Data.GetAnimation("FullLedgeGrab"));
                        this.m_subAnimationsLength = 1;
                        break;
                    case Animation.LedgeGrabTurn:
                        this.m_subAnimations[0].SetAnimation(Animations.Data.GetAnimation("FullLedgeGrabTurn"));
                        this.m_subAnimationsLength = 1;
                        break;
                    case Animation.JumpFalling:
                        this.m_subAnimations[0].SetAnimation(Animations.Data.GetAnimation("BaseJumpFalling"));
                        this.m_subAnimations[1].SetAnimation(Animations.Data.GetAnimation(this.GetAnimJumpUpper(true)));
                        this.m_subAnimationsLength = 2;
                        break;
                    case Animation.Jump:
                        this.m_subAnimations[0].SetAnimation(Animations.Data.GetAnimation("BaseJump"));
                        this.m_subAnimations[1].SetAnimation(Animations.Data.GetAnimation(this.GetAnimJumpUpper(false)));
                        this.m_subAnimationsLength = 2;
                        break;
                    case Animation.JumpKick:
                        this.m_subAnimations[0].SetAnimation(Animations.Data.GetAnimation("BaseJumpKick"));
                        this.m_subAnimations[1].SetAnimation(Animations.Data.GetAnimation(this.GetAnimJumpKickUpper()));
                        this.m_subAnimationsLength = 2;
                        resetLowerFrame = false;
                        break;
                    case Animation.JumpAttack:
                        this.m_subAnimations[0].SetAnimation(Animations.Data.GetAnimation(this.GetAnimJumpAttack(false)));
                        this.m_subAnimationsLength = 1;
                        resetLowerFrame = false;
                        break;
                    case Animation.Crouch:
                    case Animation.Cover:
                        this.m_subAnimations[0].SetAnimation(Animations.Data.GetAnimation("BaseCrouch"));
                        this.m_subAnimations[1].SetAnimation(Animations.Data.GetAnimation(this.GetAnimIdleUpper()));
                        this.m_subAnimationsLength = 2;
                        break;
                    case Animation.Dive:
                        this.m_subAnimations[0].SetAnimation(Animations.Data.GetAnimation("FullDive"));
                        // Dive, death kneel and being caught in a dive restart at frame 0 at once,
                        // in addition to the frame handling below.
                        this.m_subAnimations[0].SetFrame(0);
                        this.m_subAnimationsLength = 1;
                        break;
                    case Animation.DeathKneel:
                        this.m_subAnimations[0].SetAnimation(Animations.Data.GetAnimation(this.GetAnimDeathKneel()));
                        this.m_subAnimations[0].SetFrame(0);
                        this.m_subAnimationsLength = 1;
                        break;
                    case Animation.CaughtInDive:
                        this.m_subAnimations[0].SetAnimation(Animations.Data.GetAnimation("FullFallF"));
                        this.m_subAnimations[0].SetFrame(0);
                        this.m_subAnimationsLength = 1;
                        break;
                    case Animation.Roll:
                        this.m_subAnimations[0].SetAnimation(Animations.Data.GetAnimation("FullRoll"));
                        this.m_subAnimations[1].SetAnimation(Animations.Data.GetAnimation(this.GetAnimJumpUpper(false)));
                        this.m_subAnimationsLength = 2;
                        resetLowerFrame = false;
                        break;
                    case Animation.FullLanding:
                        this.m_subAnimations[0].SetAnimation(Animations.Data.GetAnimation(this.GetAnimFullLanding()));
                        this.m_subAnimationsLength = 1;
                        break;
                    case Animation.RocketRide:
                        this.m_subAnimations[0].SetAnimation(Animations.Data.GetAnimation("FullRocketRide"));
                        this.m_subAnimationsLength = 1;
                        break;
                    case Animation.LadderClimb:
                        this.m_subAnimations[0].SetAnimation(Animations.Data.GetAnimation("FullLadderClimb"));
                        this.m_subAnimationsLength = 1;
                        break;
                    case Animation.LadderSlide:
                        this.m_subAnimations[0].SetAnimation(Animations.Data.GetAnimation("FullLadderSlide"));
                        this.m_subAnimationsLength = 1;
                        break;
                    case Animation.Aiming:
                        // With an override, aiming falls back to the idle lower and upper names.
                        // Otherwise the base depends on whether a thrown weapon is drawn or the
                        // player is in throwing mode. The upper name starts from a default per
                        // weapon type and is replaced by the drawn weapon's own manual-aim or
                        // aim-start animation when that weapon object exists.
                        if (this.AnimationUpperOverride != null)
                        {
                            this.m_subAnimations[0].SetAnimation(Animations.Data.GetAnimation(this.GetAnimIdleLower()));
                            this.m_subAnimations[1].SetAnimation(Animations.Data.GetAnimation(this.GetAnimIdleUpper()));
                            this.m_subAnimationsLength = 2;
                        }
                        else
                        {
                            if (CurrentWeaponDrawn == WeaponItemType.Thrown || this.InThrowingMode)
                            {
                                this.m_subAnimations[0].SetAnimation(Animations.Data.GetAnimation("ManualAimBaseThrown"));
                            }
                            else
                            {
                                this.m_subAnimations[0].SetAnimation(Animations.Data.GetAnimation("ManualAimBase"));
                            }
                            string manualAimAnimation = "";
                            if (this.InThrowingMode)
                            {
                                // Throwing mode takes its names from ThrowingModeVisuals and skips
                                // the per-weapon choice entirely.
                                manualAimAnimation = (this.ManualAimStart ? ThrowingModeVisuals.AnimManualAimStart : ThrowingModeVisuals.AnimManualAim);
                            }
                            else
                            {
                                manualAimAnimation = "ManualAimHandgun";
                                if (this.CurrentWeaponDrawn == WeaponItemType.Rifle)
                                {
                                    manualAimAnimation = "ManualAimRifle";
                                }
                                if (this.CurrentWeaponDrawn == WeaponItemType.Thrown)
                                {
                                    manualAimAnimation = "ManualAimThrown";
                                }
                                switch (this.CurrentWeaponDrawn)
                                {
                                    case WeaponItemType.Rifle:
                                        if (this.CurrentRifleWeapon != null)
                                        {
                                            if (this.ManualAimStart)
                                            {
                                                manualAimAnimation = this.CurrentRifleWeapon.Visuals.AnimManualAimStart;
                                            }
                                            else
                                            {
                                                manualAimAnimation = this.CurrentRifleWeapon.Visuals.AnimManualAim;
                                            }
                                        }
                                        break;
                                    case WeaponItemType.Handgun:
                                        if (this.CurrentHandgunWeapon != null)
                                        {
                                            if (this.ManualAimStart)
                                            {
                                                manualAimAnimation = this.CurrentHandgunWeapon.Visuals.AnimManualAimStart;
                                            }
                                            else
                                            {
                                                manualAimAnimation = this.CurrentHandgunWeapon.Visuals.AnimManualAim;
                                            }
                                        }
                                        break;
                                    case WeaponItemType.Thrown:
                                        if (this.CurrentThrownWeapon != null)
                                        {
                                            if (this.ManualAimStart)
                                            {
                                                manualAimAnimation = this.CurrentThrownWeapon.Visuals.AnimManualAimStart;
                                            }
                                            else
                                            {
                                                manualAimAnimation = this.CurrentThrownWeapon.Visuals.AnimManualAim;
                                            }
                                        }
                                        break;
                                }
                            }
                            this.m_subAnimations[1].SetAnimation(Animations.Data.GetAnimation(manualAimAnimation));
                            this.m_subAnimationsLength = 2;
                        }
                        break;
                    case Animation.Falling:
                    {
                        // The fall is shown from the back when the horizontal velocity is non-zero
                        // and its sign differs from the facing. For example, velocity -2 while
                        // facing 1 gives FullFallB. NaN or infinite velocity counts as 0, and so
                        // does a stopped body, which gives the front. Without a WorldBody the
                        // assumed velocity of 1 gives the front when facing 1 and the back when
                        // facing -1.
                        string fallAnimation = "FullFallF";
                        float velocityX = 1f;
                        if (this.WorldBody != null)
                        {
                            velocityX = this.WorldBody.GetLinearVelocity().X;
                            if (float.IsNaN(velocityX) || float.IsInfinity(velocityX))
                            {
                                velocityX = 0f;
                            }
                        }
                        if (velocityX != 0f && Math.Sign(velocityX) != this.LastDirectionX)
                        {
                            fallAnimation = "FullFallB";
                        }
                        this.m_subAnimations[0].SetAnimation(Animations.Data.GetAnimation(fallAnimation));
                        this.m_subAnimationsLength = 1;
                        break;
                    }
                    case Animation.LayOnGroundF:
                        this.m_subAnimations[0].SetAnimation(Animations.Data.GetAnimation("FullKnockdownF"));
                        this.m_subAnimationsLength = 1;
                        break;
                    case Animation.LayOnGroundB:
                        this.m_subAnimations[0].SetAnimation(Animations.Data.GetAnimation("FullKnockdownB"));
                        this.m_subAnimationsLength = 1;
                        break;
                    default:
                        this.m_subAnimationsLength = 0;
                        break;
                }
                if (this.AnimationUpperOverride != null)
                {
                    // A non-empty lower-body name from the override replaces whatever lower
                    // animation the switch installed.
                    string lowerOverrideAnimation = this.AnimationUpperOverride.OverrideLowerAnimation();
                    if (!string.IsNullOrEmpty(lowerOverrideAnimation))
                    {
                        this.m_subAnimations[0].SetAnimation(Animations.Data.GetAnimation(lowerOverrideAnimation));
                    }
                    // If the upper sub-animation now holds the override's animation and is active
                    // (length at least 2), any frame saved while waiting is restored without
                    // events and the saved value is reset to -1. With no saved frame, it restarts
                    // at 0 unless the frame is being kept.
                    if (this.AnimationUpperOverride.OverrideUpperAnimation() == this.m_subAnimations[1].GetAnimation().Name && this.m_subAnimationsLength >= 2)
                    {
                        if (this.m_animationUpperOverrideLastWaitFrame != -1)
                        {
                            this.m_subAnimations[1].SetFrameSilent(this.m_animationUpperOverrideLastWaitFrame);
                            this.m_animationUpperOverrideLastWaitFrame = -1;
                        }
                        else if (!keepUpperAnimationFrame)
                        {
                            this.m_subAnimations[1].SetFrame(0);
                        }
                    }
                    else if (this.AnimationUpperOverride.OverrideUpperAnimationType() == IPlayerUpperAnimationTypeEnum.WaitToContinue)
                    {
                        if (this.m_animationUpperOverrideLastWaitFrame == -1)
                        {
                            this.m_animationUpperOverrideLastWaitFrame = this.m_subAnimations[1].GetCurrentFrameIndex();
                        }
                    }
                    else
                    {
                        // Any other mismatch aborts the override. The property is cleared before
                        // the callback runs, so the callback sees no active override and may
                        // install a new one without it being overwritten here.
                        IPlayerUpperAnimationOverride animationUpperOverride = this.AnimationUpperOverride;
                        this.AnimationUpperOverride = null;
                        animationUpperOverride.OverrideUpperAnimationAborted(this, this.m_currentAnimation);
                    }
                }
                // Partial refresh: with m_softUpdatePart 1, the pass for index 0 restarts
                // sub-animation 1 at frame 0 instead of refreshing index 0. Every other index
                // allowed by the kept-upper rule gets SetUpdatedFrame. The part is then reset to
                // -1.
                if (this.m_softUpdatePart != -1)
                {
                    for (short j = 0; j < this.m_subAnimationsLength; j += 1)
                    {
                        if (j != 1 || !keepUpperAnimationFrame)
                        {
                            if (j == this.m_softUpdatePart - 1)
                            {
                                this.m_subAnimations[(int)this.m_softUpdatePart].SetFrame(0);
                            }
                            else
                            {
                                this.m_subAnimations[(int)j].SetUpdatedFrame();
                            }
                        }
                    }
                    this.m_softUpdatePart = -1;
                }
                else if (!this.m_softUpdate)
                {
                    for (short k = 0; k < this.m_subAnimationsLength; k += 1)
                    {
                        if (k != 1 || !keepUpperAnimationFrame)
                        {
                            if (k != 0 || resetLowerFrame || animationChanged)
                            {
                                this.m_subAnimations[(int)k].SetFrame(0);
                            }
                        }
                    }
                }
                else
                {
                    // Soft refresh: SetUpdatedFrame is used instead of a restart, again skipping a
                    // kept upper body.
                    for (int l = 0; l < (int)this.m_subAnimationsLength; l += 1)
                    {
                        if (l != 1 || !keepUpperAnimationFrame)
                        {
                            this.m_subAnimations[l].SetUpdatedFrame();
                        }
                    }
                }
                // An active override always has its upper sub-animation playing after a rebuild.
                // The freeze check runs after this, so a frozen action still ends stopped.
                if (this.AnimationUpperOverride != null)
                {
                    this.m_subAnimations[1].Play();
                }
                if (freezeAnimation)
                {
                    this.StopAnimation();
                }
                // Remembers which override instance this rebuild applied; the change check at the
                // top of the method compares against it. The soft flag is consumed here.
                this.m_animationUpperOverrideLastValue = this.AnimationUpperOverride;
                this.m_softUpdate = false;
            }
        }

        /// <summary>
        /// Stops the animation
        /// </summary>
        public void StopAnimation()
        {
            // Only the active sub-animations, up to m_subAnimationsLength, are stopped; inactive
            // ones keep their state.
            for (short i = 0; i < this.m_subAnimationsLength; i += 1)
            {
                this.m_subAnimations[(int)i].Stop();
            }
        }

        /// <summary>
        /// Plays the animation
        /// </summary>
        public void PlayAnimation()
        {
            // Resumes every active sub-animation. SetAnimation calls this when a freeze request is
            // dropped.
            for (short i = 0; i < this.m_subAnimationsLength; i += 1)
            {
                this.m_subAnimations[(int)i].Play();
            }
        }

        /// <summary>
        /// Plays the specified sub animation
        /// </summary>
        /// <param name="subAnimation">The animation index</param>
        public void PlayAnimation(int subAnimation)
        {
            // An index outside the active range, including the upper index while a full-body
            // animation is active, is ignored.
            if (subAnimation >= 0 && subAnimation < (int)this.m_subAnimationsLength)
            {
                this.m_subAnimations[subAnimation].Play();
            }
        }

        /// <summary>
        /// Plays the specified sub animation
        /// </summary>
        /// <param name="startFrame">The start frame</param>
        /// <param name="subAnimation">The animation index</param>
        public void PlayAnimation(int startFrame, int subAnimation)
        {
            // The start frame comes before the sub-animation index in this overload; the same
            // bounds rule applies.
            if (subAnimation >= 0 && subAnimation < (int)this.m_subAnimationsLength)
            {
                this.m_subAnimations[subAnimation].Play(startFrame);
            }
        }

        /// <summary>
        /// Gets or sets if the player must call update
        /// </summary>
        public bool ImportantUpdate { get; set; }

        /// <summary>
        /// Gets or sets the movement
        /// </summary>
        public PlayerMovement Movement
        {
            // While rolling on the ground or diving, movement is reported from the facing (Right
            // for 1, Left otherwise) regardless of the stored value. Setting the property only
            // changes the stored value.
            get
            {
                if ((this.Rolling & this.StandingOnGround) || this.Diving)
                {
                    return (this.LastDirectionX == 1) ? PlayerMovement.Right : PlayerMovement.Left;
                }
                return this.m_movement;
            }
            set
            {
                this.m_movement = value;
            }
        }

        /// <summary>
        /// Gets the time since the current action started
        /// </summary>
        public float CurrentActionTime { get; private set; }

        /// <summary>
        /// Set to true by the CurrentAction setter when entering MeleeAttack1, Kick, or Block while
        /// standing on the ground.
        /// </summary>
        private void ClientMustInitiateMovement(bool value)
        {
            this.m_clientMustInitiateMovement = value;
        }

        /// <summary>
        /// Gets or sets if the deflect bullet first frame window is active
        /// </summary>
        internal bool DeflectBulletFirstBlockFrameWindow { get; set; }

        /// <summary>
        /// Gets or sets the current deflect bullet frame window timer
        /// </summary>
        public float DeflectBulletFrameWindowTime { get; set; }

        /// <summary>
        /// Gets or sets if the deflect bullet first attack frame window is active
        /// </summary>
        internal bool DeflectBulletFirstAttackFrameWindow { get; set; }

        /// <summary>
        /// Gets if the player is in the deflect bullet frame window
        /// </summary>
        public bool IsInDeflectBulletFrameWindow
        {
            // Requires a running timer and a melee swing or jump attack; a jump kick is not enough
            // to deflect bullets.
            get
            {
                return this.DeflectBulletFrameWindowTime > 0.0 && (this.CurrentAction == PlayerAction.MeleeAttack1 || this.CurrentAction == PlayerAction.MeleeAttack2 || this.CurrentAction == PlayerAction.MeleeAttack3 || this.CurrentAction == PlayerAction.JumpAttack);
            }
        }

        /// <summary>
        /// Gets if the player is in the deflect missile frame window
        /// </summary>
        public bool IsInDeflectMissileFrameWindow
        {
            // Uses the same timer as the bullet window, but a jump kick also counts, so a jump
            // kick can deflect missiles but not bullets.
            get
            {
                return this.DeflectBulletFrameWindowTime > 0.0 && (this.CurrentAction == PlayerAction.MeleeAttack1 || this.CurrentAction == PlayerAction.MeleeAttack2 || this.CurrentAction == PlayerAction.MeleeAttack3 || this.CurrentAction == PlayerAction.JumpAttack || this.CurrentAction == PlayerAction.JumpKick);
            }
        }

        /// <summary>
        /// Gets or sets the diving attack frame window timer
        /// </summary>
        public float DiveAttackFrameWindowTime { get; set; }

        /// <summary>
        /// Gets if the player is in the diving attack frame window
        /// </summary>
        public bool IsInDiveAttackFrameWindow
        {
            // Same action set as the bullet window, but driven by its own dive-attack timer.
            get
            {
                return this.DiveAttackFrameWindowTime > 0.0 && (this.CurrentAction == PlayerAction.MeleeAttack1 || this.CurrentAction == PlayerAction.MeleeAttack2 || this.CurrentAction == PlayerAction.MeleeAttack3 || this.CurrentAction == PlayerAction.JumpAttack);
            }
        }

        /// <summary>
        /// Gets or sets the current action
        /// </summary>
        public PlayerAction CurrentAction
        {
            get
            {
                return this.m_currentAction;
            }

            set
            {
                // Assigning the current value does nothing. Everything below runs once per real
                // change, in order: cleanup for the old action, then assignment, then shared
                // checks, then setup for the new action. Each case in the final switch returns.
                if (m_currentAction != value)
                {
                    // Leaving DrawWeapon while an exit from throwing mode is pending completes
                    // that exit by clearing both throwing flags.
                    if (m_currentAction == PlayerAction.DrawWeapon && InThrowingMode && ExitingThrowingMode)
                    {
                        InThrowingMode = false;
                        ExitingThrowingMode = false;
                    }
                    PreparingHipFire = 0f;
                    // Block forces client-initiated movement only when the player is standing on
                    // the ground.
                    if (value == PlayerAction.MeleeAttack1 || value == PlayerAction.Kick || (value == PlayerAction.Block && StandingOnGround))
                    {
                        this.ClientMustInitiateMovement(true);
                    }
                    this.CurrentActionTime = 0f;
                    this.MeleeWeaponBroken = false;
                    PlayerAction prevAction = this.m_currentAction;
                    // Cleanup runs while m_currentAction still holds the old action, so code
                    // called from here sees the old state.
                    switch (prevAction)
                    {
                        case PlayerAction.ManualAim:
                            this.AbortManualAim();
                            break;
                        case PlayerAction.Disabled:
                            // Leaving Disabled ends a pending full landing early and resets its
                            // timer.
                            if (FullLanding)
                            {
                                TimeSequence.TimeFullLanding = 0;
                                FullLanding = false;
                                ImportantUpdate = true;
                            }
                            break;
                    }
                    this.m_currentAction = value;
                    // A queued automatic weapon drop happens on the first action change outside a
                    // client and is then cleared, so it runs once.
                    if (GameOwner != GameOwnerEnum.Client && AutoDropWeapon != WeaponItemType.NONE)
                    {
                        DropWeaponItem(AutoDropWeapon, true);
                        AutoDropWeapon = WeaponItemType.NONE;
                    }
                    // Cover is kept only for Idle, DrawWeapon, ManualAim, HipFire and
                    // ThrowThrowing; any other new action leaves cover.
                    if (TakingCover && m_currentAction != PlayerAction.Idle && m_currentAction != PlayerAction.DrawWeapon && m_currentAction != PlayerAction.ManualAim && m_currentAction != PlayerAction.HipFire && m_currentAction != PlayerAction.ThrowThrowing)
                    {
                        this.TakingCover = false;
                    }
                    if (this.m_currentAction != PlayerAction.HipFire && this.m_currentAction != PlayerAction.ManualAim)
                    {
                        this.WeaponAbortBurstMode();
                    }
                    switch (this.m_currentAction)
                    {
                        case PlayerAction.MeleeAttack1:
                            // A melee swing started while the previous cooldown is still running
                            // is delayed by the remaining cooldown, and the animation is frozen on
                            // MeleeAttack1 until the action changes. SetAnimation stops it, and
                            // UpdateAnimation on the server will not restart it while the freeze
                            // matches. The cooldown then restarts at full length.
                            if (this.m_meleeHit1Cooldown > 0f)
                            {
                                this.m_meleeHit1Delay = this.m_meleeHit1Cooldown;
                                this.FreezeAnimationOnAction = PlayerAction.MeleeAttack1;
                            }
                            this.m_meleeHit1Cooldown = MELEE_1_COOLDOWN;
                            return;

                        case PlayerAction.Block:
                            this.GameWorld.BringPlayerToFront.Add(this);
                            return;

                        case PlayerAction.ThrowThrowing:
                            this.ThrowCharging = false;
                            return;

                        case PlayerAction.Disabled:
                            this.ClearLedgeGrab();
                            this.ThrowCharging = false;
                            return;

                        case PlayerAction.HipFire:
                        case PlayerAction.ManualAim:
                            // Sprinting stops only on the ground. ResetAimAngle zeros the aim once
                            // and is then cleared. Only ManualAim, not HipFire, cancels crouching.
                            if (!this.InAir)
                            {
                                this.Sprinting = false;
                            }
                            if (this.ResetAimAngle)
                            {
                                this.AimAngle = 0f;
                                this.ResetAimAngle = false;
                            }
                            if (value == PlayerAction.ManualAim)
                            {
                                this.Crouching = false;
                            }
                            // Returning to hip fire keeps the fire sequence and skips the
                            // aim-start sound.
                            if (!this.m_isBackToHipFire)
                            {
                                this.FireSequence.Reset();
                            }
                            // Called with the previous action so that switching from hip fire to
                            // manual aim skips the aim-start phase.
                            this.CheckManualAimStart(prevAction);
                            if (GameOwner != GameOwnerEnum.Server)
                            {
                                this.AimSpeed = 0f;
                                if (!this.m_isBackToHipFire)
                                {
                                    this.PlayAimStartSoundForCurrentWeapon(prevAction);
                                }
                                // Runs after m_currentAction holds the new value, so HipFire gets
                                // the fixed hip-fire recoil.
                                this.InitRecoilDistance();
                            }
                            this.ImportantUpdate = true;
                            return;

                        case PlayerAction.DrawWeapon:
                            this.FireSequence.Reset();
                            // Sprinting is stopped everywhere except on clients' copies of remote
                            // players.
                            if (GameOwner != GameOwnerEnum.Client || IsLocal)
                            {
                                this.Sprinting = false;
                            }
                            this.ImportantUpdate = true;
                            return;

                        case PlayerAction.JumpAttack:
                            // JumpAttack and JumpKick arm FullLanding with a fresh timer.
                            // UpdateAnimation shows the landing once the player stands on the
                            // ground, and setting InAir to false returns these actions to idle
                            // outside clients.
                            this.FullLanding = true;
                            this.TimeSequence.TimeFullLanding = 0f;
                            return;

                        case PlayerAction.JumpKick:
                            this.FullLanding = true;
                            this.TimeSequence.TimeFullLanding = 0f;
                            return;

                        case PlayerAction.Kick:
                            // The ignore timer lasts at least 350, or the average round trip plus
                            // ENERGY_RECHARGE_COOLDOWN if that is larger. Offline the round trip
                            // is 0, so the result is the larger of 350 and that constant alone.
                            this.m_ignoreStandingOnBodyVelocityTimer = Math.Max(350f, this.GetAverageRoundtripTime() + ENERGY_RECHARGE_COOLDOWN);
                            return;
                    }
                }
            }
        }

        /// <summary>
        /// Aborts the manual aim (and hip fire action) and resets all weapon fire sequence information
        /// </summary>
        private void AbortManualAim()
        {
            // Clears the override, the minimum manual-aim time, the aim-start phase, and the
            // queued-key entry at index 5.
            this.AbortAnimationOverride();
            this.FireSequence.MinimumManualAimTime = 0f;
            this.ManualAimStart = false;
            this.TimeSequence.QueuedKeys[5] = 0;
        }

        /// <summary>
        /// Plays the aim start sound for the current weapon
        /// </summary>
        private void PlayAimStartSoundForCurrentWeapon(PlayerAction prevAction)
        {
            // Defaults to PistolAim. A thrown weapon uses its own sound ID when it has one, except
            // that a throw still charging from a Kick passes "NONE". Other weapons use the ranged
            // weapon's sound ID when it is set.
            string AimStartSoundID = "PistolAim";
            if (this.CurrentWeaponDrawn == WeaponItemType.Thrown)
            {
                if (ThrowCharging && prevAction == PlayerAction.Kick)
                {
                    AimStartSoundID = "NONE";
                }
                else
                {
                    TWeapon TWeapon = GetCurrentThrownWeaponInUse();
                    if (TWeapon != null && !string.IsNullOrEmpty(TWeapon.Properties.AimStartSoundID))
                    {
                        AimStartSoundID = TWeapon.Properties.AimStartSoundID;
                    }
                }
            }
            else
            {
                RWeapon RWeapon = GetCurrentRangedWeaponInUse();
                if (RWeapon != null && !string.IsNullOrEmpty(RWeapon.Properties.AimStartSoundID))
                {
                    AimStartSoundID = RWeapon.Properties.AimStartSoundID;
                }
            }
            SoundHandler.PlaySound(AimStartSoundID, Position, this.GameWorld);
        }

        /// <summary>
        /// Inits the recoil distance
        /// </summary>
        private void InitRecoilDistance()
        {
            // Hip fire uses a fixed 0.1. Otherwise the ranged weapon's visual recoil distance is
            // used, or 0.5 when no ranged weapon is in use.
            if (this.m_currentAction == PlayerAction.HipFire)
            {
                this.m_subAnimations[1].RecoilDistance = 0.1f;
                return;
            }
            RWeapon rangedWeaponWithAmmo = this.GetCurrentRangedWeaponInUse();
            this.m_subAnimations[1].RecoilDistance = ((rangedWeaponWithAmmo == null) ? 0.5f : rangedWeaponWithAmmo.Visuals.RecoilDistance);
        }

        public float GetAverageRoundtripTime()
        {
            // A client returns its own connection's average. A server returns the player's
            // connection average scaled by POST_FIRE_RELOAD_COOLDOWN. Any other owner, or a server
            // with no connection tag or connection, returns 0.
            if (GameOwner == GameOwnerEnum.Client)
            {
                return m_game.Client.GetAverageRoundtripTime();
            }
            if (GameOwner == GameOwnerEnum.Server)
            {
                GameConnectionTag gameTag = GetGameConnectionTag();
                if (gameTag != null && gameTag.NetConnection != null)
                {
                    return gameTag.NetConnection.AverageRoundtripTime * POST_FIRE_RELOAD_COOLDOWN;
                }
            }
            return 0f;
        }

        public float GetAverageLatencyTime()
        {
            // Half the round trip: a round trip of 120 gives 60, and 0 offline.
            return GetAverageRoundtripTime() * 0.5f;
        }

        /// <summary>
        /// Checks if the weapon needs to play the aim start animation
        /// </summary>
        /// <param name="prevAction">The previous state</param>
        private void CheckManualAimStart(PlayerAction prevAction)
        {
            // An active override never uses the aim-start phase. Coming from hip fire clears it.
            // From any other action it is set when the ranged or thrown weapon in use defines an
            // aim-start animation; otherwise ManualAimStart keeps its previous value.
            if (this.AnimationUpperOverride != null)
            {
                this.ManualAimStart = false;
                return;
            }
            TWeapon TWeapon = this.GetCurrentThrownWeaponInUse();
            RWeapon RWeapon = this.GetCurrentRangedWeaponInUse();
            if (prevAction != PlayerAction.HipFire)
            {
                if ((RWeapon != null && !string.IsNullOrEmpty(RWeapon.Visuals.AnimManualAimStart)) || (TWeapon != null && !string.IsNullOrEmpty(TWeapon.Visuals.AnimManualAimStart)))
                {
                    this.ManualAimStart = true;
                    return;
                }
            }
            else
            {
                this.ManualAimStart = false;
            }
        }

        /// <summary>
        /// Gets or sets if the player is standing on the ground
        /// </summary>
        public bool StandingOnGround
        {
            // Stored in slot 0 of m_states. Clearing it also clears StandingOnGroundBox2DStep,
            // while setting it to true leaves that flag alone.
            get
            {
                return this.m_states[0];
            }
            set
            {
                this.m_states[0] = value;
                if (!value)
                {
                    this.StandingOnGroundBox2DStep = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets if the player is in air
        /// </summary>
        public bool InAir
        {
            get
            {
                return this.m_states[1];
            }
            set
            {
                // Only a change to true resets the jump-attack flag and clears contact times.
                // Every true assignment, even a repeated one, clears the touched-ground marker.
                // Every false assignment outside a client ends a JumpKick or JumpAttack by
                // returning to idle, even if InAir was already false.
                if (this.m_states[1] != value)
                {
                    this.m_states[1] = value;
                    if (value)
                    {
                        this.m_havePerformedJumpAttack = false;
                        this.Contacts.ClearContactTimes();
                    }
                }
                if (value)
                {
                    this.m_haveTouchedGroundSinceLastInAir = false;
                }
                if ((this.CurrentAction == PlayerAction.JumpKick || this.CurrentAction == PlayerAction.JumpAttack) && !value && GameOwner != GameOwnerEnum.Client)
                {
                    this.CurrentActionToIdle();
                }
            }
        }
    }
}
