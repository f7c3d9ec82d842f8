using System;
using Microsoft.Xna.Framework;
using Box2D.XNA;
using SFD.Weapons;

namespace SFD
{
    public partial class Player
    {
        #region AABB boxes

        /// <summary>
        /// Gets the aabb box which can be used when checking for specialkick friendly StaticX fixtures
        /// </summary>
        public void GetAABBSpecialKickFriendlyBox(out AABB aabb)
        {
            //Using Whole box for potential X shape kicking friendly check
            GetAABBWhole(out aabb);

            //When in cover, extend upwards
            if (IsInCoverPosition())
            {
                // In cover the whole-body box usually comes from GetAABBWhole's cover branch,
                // where the top sits 8 world units above the body. This adds 2 more world units on
                // top.
                aabb.upperBound.Y += Converter.ConvertWorldToBox2D(2f);
            }

            //Narrow the box horizontally
            aabb.lowerBound.X += Converter.ConvertWorldToBox2D(CLIMB_SPEED_HORIZONTAL);
            // Both sides move in by the same amount, so the box stays centred on the body and
            // loses twice the converted CLIMB_SPEED_HORIZONTAL in width.
            aabb.upperBound.X -= Converter.ConvertWorldToBox2D(CLIMB_SPEED_HORIZONTAL);
        }

        /// <summary>
        /// Gets the aabb box which can be used during melee detection
        /// </summary>
        public void GetAABBWholeMeleeHitbox(out AABB aabb)
        {
            GetAABBWhole(out aabb);
            // These offsets are already in Box2D units, with no conversion. Each side loses 0.04,
            // so the width shrinks by 0.08.
            aabb.lowerBound.X += 0.04f;
            aabb.upperBound.X -= 0.04f;
        }

        /// <summary>
        /// Gets the aabb box which can be used during missile bullet hit detection
        /// </summary>
        public void GetAABBMissileHitbox(out AABB aabb)
        {
            // The missile box is the whole-body box grown by 0.12 on top and 0.04 on each side, in
            // Box2D units. This is the opposite of the melee box, which is trimmed.
            GetAABBWhole(out aabb);
            aabb.upperBound.Y += 0.12f;
            aabb.upperBound.X += 0.04f;
            aabb.lowerBound.X -= 0.04f;
        }

        /// <summary>
        /// Gets the aabb box which can be used when checking for collision with the player's whole body
        /// </summary>
        public void GetAABBWhole(out AABB aabb)
        {
            // Despite its name, topFactor is the horizontal half-width. bottomFactor is the depth
            // below the body and blockHeightFactor the height above it, all in world units.
            // Standing default: ±5 wide, from 5 below to 15 above, so the box is 10 by 20.
            Vector2 playerPosition = WorldBody.GetPosition();

            //Initialize factors
            float topFactor = 5.0f;
            float blockHeightFactor = 15f;
            float bottomFactor = 5.0f;

            //Special rocket ride dimensions
            if (RocketRideProjectileWorldID > 0)
            {
                // Rocket ride returns early with an 8 by 8 square centred on the body, so none of
                // the posture branches below can change it.
                topFactor = 4f;
                bottomFactor = 4f;
                blockHeightFactor = 4f;
                aabb.lowerBound = playerPosition - Converter.WorldToBox2D(new Vector2(topFactor, bottomFactor));
                aabb.upperBound = playerPosition + Converter.WorldToBox2D(new Vector2(topFactor, blockHeightFactor));
                return;
            }

            //Special situation
            if (Crouching == true || Rolling == true)
            {
                // The branches are exclusive and tested in order. Crouch or roll wins over dive or
                // laying down, which wins over falling, which wins over cover. Here the top drops
                // to 10 above the body and the rest keeps the default.
                blockHeightFactor = 10f;
            }
            else if (Diving == true || LayingOnGround == true)
            {
                blockHeightFactor = 4f;
                // Diving or laying down gives a wide, flat box: ±7.5 across, 5 below and 4 above.
                topFactor = 7.5f;
            }
            else if (Falling == true)
            {
                bottomFactor = 7f;
                blockHeightFactor = 7f;
                // Falling gives ±6 across, 7 below and 7 above. The box is centred vertically on
                // the body instead of raised.
                topFactor = 6f;
            }
            else if (IsInCoverPosition())
            {
                // Cover lowers only the top, to 8 above the body.
                blockHeightFactor = 8;
            }

            aabb.lowerBound = playerPosition - Converter.WorldToBox2D(new Vector2(topFactor, bottomFactor));
            aabb.upperBound = playerPosition + Converter.WorldToBox2D(new Vector2(topFactor, blockHeightFactor));
        }

        /// <summary>
        /// Gets the aabb box which can be used when checking for collision with the player's feet
        /// </summary>
        public void GetAABBFeet(out AABB aabb)
        {
            // This delegates to the static overload, which lets callers test a feet box at a
            // position other than the body's current one.
            GetAABBFeet(out aabb, WorldBody.GetPosition());
        }

        /// <summary>
        /// Gets the aabb box which can be used when checking for collision with the player's feet
        /// </summary>
        public static void GetAABBFeet(out AABB aabb, Vector2 playerBodyPosition)
        {
            // Let b be 4 world units in Box2D units. The box is ±0.6b wide and ±0.3b tall, then
            // shifted down by b. Relative to the body it spans x −0.6b..0.6b and y −1.3b..−0.7b.
            float blockWidthFactor = Converter.WorldToBox2D(4f);
            aabb.lowerBound = playerBodyPosition - new Vector2(blockWidthFactor * 0.6f, blockWidthFactor * 0.3f);
            aabb.upperBound = playerBodyPosition + new Vector2(blockWidthFactor * 0.6f, blockWidthFactor * 0.3f);

            aabb.lowerBound.Y -= blockWidthFactor;
            aabb.upperBound.Y -= blockWidthFactor;
        }

        /// <summary>
        /// Returns the aabb box which can be used when checking for ledge grab shapes
        /// </summary>
        public void GetAABBLedgeGrab(out AABB aabb, Vector2 worldBodyPosition, int direction)
        {
            float blockWidthFactor = Converter.WorldToBox2D(6f);
            float leniencyX = Converter.WorldToBox2D(2.2f);
            float blockHeightFactor = Converter.WorldToBox2D(5.2f);
            // The box is centred 6 world units to the side given by direction, expected to be ±1.
            // It is ±2.2 wide and ±5.2 tall, then raised by 0.32 Box2D units. A direction of 0
            // would centre it on the body.
            aabb.lowerBound = worldBodyPosition + new Vector2(blockWidthFactor * direction - leniencyX, -blockHeightFactor);
            aabb.upperBound = worldBodyPosition + new Vector2(blockWidthFactor * direction + leniencyX, blockHeightFactor);

            //Move it up a bit
            aabb.upperBound.Y += 0.32f;
            aabb.lowerBound.Y += 0.32f;
        }

        /// <summary>
        /// Gets the aabb box which can be used when checking for collision with the player's front face via direction
        /// </summary>
        public void GetAABBDirection(out AABB aabb, int direction)
        {
            //Initialize factors
            float bottomLevel = WALL_THRESHOLD;
            // All three factors are multiples of wallDivingDepth, which is 4.5 world units.
            // bottomLevel gives the depth below the body, blockHeightFactor the height above it,
            // and blockWidthFactor how far the box is pushed sideways.
            float blockHeightFactor = 2.6f;
            float blockWidthFactor = 1f;

            //Special situation
            if (Crouching == true || Rolling == true)
            {
                blockHeightFactor = 2f;
            }
            // This is a separate if, not an else-if. A player who is both crouching and diving
            // ends up with the diving values.
            if (Diving == true || LayingOnGround == true)
            {
                blockHeightFactor = 0.8f;
                bottomLevel = 0.3f;
                blockWidthFactor = STAGGER_SPEED;
            }

            float wallDivingDepth = Converter.WorldToBox2D(4.5f);
            aabb.lowerBound = WorldBody.GetPosition() - new Vector2(wallDivingDepth * 0.6f, wallDivingDepth * bottomLevel);
            // With the default width factor 1 the box is pushed a full wallDivingDepth forward.
            // For direction 1 it then spans 0.4 to 1.6 depths in front of the body centre.
            aabb.upperBound = WorldBody.GetPosition() + new Vector2(wallDivingDepth * 0.6f, wallDivingDepth * blockHeightFactor);

            //Add the player width to the side in question
            aabb.lowerBound.X += wallDivingDepth * direction * blockWidthFactor;
            aabb.upperBound.X += wallDivingDepth * direction * blockWidthFactor;
        }

        /// <summary>
        /// Gets the bullet deflect aabb box 
        /// </summary>
        public void GetAABBBulletDeflect(out AABB aabb)
        {
            int direction = LastDirectionX;
            float yHalfDepth = 14f;

            //Factors for more accurate bullet deflect
            if (Crouching == true)
            {
                yHalfDepth = 9f;
            }

            //Initialize as player front block
            aabb.lowerBound = WorldBody.GetPosition() - new Vector2(0.06f, 0.08f);
            // All values are raw Box2D units. The box is ±0.06 wide, 0.08 below the body, and 0.56
            // above it standing or 0.36 crouching. It is then shifted 0.2 toward LastDirectionX,
            // so for direction 1 it spans x 0.14..0.26.
            aabb.upperBound = WorldBody.GetPosition() + new Vector2(0.06f, 0.04f * yHalfDepth);

            //Add the player width to the side in question
            aabb.lowerBound.X += 0.04f * direction * 5f;
            aabb.upperBound.X += 0.04f * direction * 5f;
        }

        /// <summary>
        /// Gets the bullet deflect aabb box that "collects" bullets flying towards a player when he's attacking
        /// This is the same as before, but with an extension in front of the attack range
        /// </summary>
        public void GetAABBBulletDeflectOnAttack(out AABB aabb)
        {
            int direction = LastDirectionX;
            //Add Extra distance to cover the attack range of the melee weapon
            float xHalfDepth = Converter.WorldToBox2D(GetCurrentMeleeWeaponInUse().Properties.Range - 4f);
            float yHalfDepth = 14f;
            if (Crouching == true)
            {
                yHalfDepth = 9f;
            }

            //Initialize as the standard bullet deflect area
            aabb.lowerBound = WorldBody.GetPosition() - new Vector2(0.06f, 0.08f);
            aabb.upperBound = WorldBody.GetPosition() + new Vector2(0.06f, 0.04f * yHalfDepth);

            //Add the player width to the side in question
            aabb.lowerBound.X += 0.04f * direction * 5f;
            aabb.upperBound.X += 0.04f * direction * 5f;

            //In front of player
            if (direction == -1)
            {
                // Only a direction of −1 extends left. Any other value, 0 included, extends the
                // right edge.
                aabb.lowerBound.X -= xHalfDepth;
            }
            else
            {
                aabb.upperBound.X += xHalfDepth;
            }
        }

        /// <summary>
        /// Gets the aabb box which can be used during kick detection
        /// </summary>
        public void GetAABBKick(out AABB aabb)
        {
            float radius = Converter.WorldToBox2D(4f);
            Vector2 center = GetKickCenter();

            // The radius is 4 world units. Half-width is (r + 0.07) × 1.2. The box reaches r +
            // 0.25 below the kick centre but only r above it, so it hangs 0.25 lower than it
            // rises.
            aabb.lowerBound = center - new Vector2((radius + 0.07f) * 1.2f, radius + 0.25f);
            aabb.upperBound = center + new Vector2((radius + 0.07f) * 1.2f, radius);
        }

        /// <summary>
        /// Gets the aabb box which can be used during JumpAttack melee detection
        /// </summary>
        public void GetAABBJumpAttack(out AABB aabb)
        {
            // CLIMB_SPEED_HORIZONTAL and ENERGY_BLOCK_AMOUNT serve here as world-unit sizes. The
            // width is the weapon range minus the first; the half-height is the second.
            float blockWidthFactor = Converter.WorldToBox2D(GetCurrentMeleeWeaponInUse().Properties.Range - CLIMB_SPEED_HORIZONTAL);
            float blockHeightFactor = Converter.WorldToBox2D(ENERGY_BLOCK_AMOUNT);
            aabb.lowerBound = WorldBody.GetPosition() - new Vector2(blockWidthFactor, blockHeightFactor);
            aabb.upperBound = WorldBody.GetPosition() + new Vector2(blockWidthFactor, blockHeightFactor);
            // Shifting by the half-width puts the back edge on the body centre. The box then
            // covers 0 to twice the half-width in front, before being raised 5 world units.
            aabb.lowerBound.X += blockWidthFactor * LastDirectionX;
            aabb.upperBound.X += blockWidthFactor * LastDirectionX;

            //Move the box up a little
            blockHeightFactor = Converter.WorldToBox2D(5f);
            aabb.lowerBound.Y += blockHeightFactor;
            aabb.upperBound.Y += blockHeightFactor;
        }

        /// <summary>
        /// Gets the aabb box which can be used during melee detection
        /// </summary>
        public void GetAABBMelee(out AABB aabb)
        {
            // Jump attacks and both kick actions use their own boxes and return before the weapon
            // range is read.
            if (CurrentAction == PlayerAction.JumpAttack)
            {
                GetAABBJumpAttack(out aabb);
                return;
            }
            else if (CurrentAction == PlayerAction.JumpKick || CurrentAction == PlayerAction.Kick)
            {
                GetAABBKick(out aabb);
                return;
            }

            // The box spans from the body centre to 2 × Range in front. For example, a Range of 10
            // gives 0..20 world units.
            float blockWidthFactor = Converter.WorldToBox2D(GetCurrentMeleeWeaponInUse().Properties.Range); 
            float blockHeightFactor = Converter.WorldToBox2D(4f); //Strict height detection
            aabb.lowerBound = WorldBody.GetPosition() - new Vector2(blockWidthFactor, blockHeightFactor);
            aabb.upperBound = WorldBody.GetPosition() + new Vector2(blockWidthFactor, blockHeightFactor);
            aabb.lowerBound.X += blockWidthFactor * LastDirectionX;
            aabb.upperBound.X += blockWidthFactor * LastDirectionX;
            // The box is raised 9 world units when standing and 6 when crouching, so crouched
            // swings hit lower.
            blockHeightFactor = Converter.WorldToBox2D(6f + (Crouching == false ?  3f : 0f)); //Move the box up a little
            aabb.lowerBound.Y += blockHeightFactor;
            aabb.upperBound.Y += blockHeightFactor;
        }
        #endregion

        #region Synchronous properies

        /// <summary>
        /// Determines if the palyer can be dive kicked by another player
        /// </summary>
        public bool CanBeCaughtByDive()
        {
            // A disabled, crouching player is rejected before the general rule.
            if (CurrentAction == PlayerAction.Disabled && Crouching)
            {
                return false;
            }
            // A RocketRideProjectileWorldID above 0 means riding a rocket, the same test
            // GetAABBWhole uses.
            return CaughtByPlayerID == 0 && !Diving && !LayingOnGround && !IsRemoved && RocketRideProjectileWorldID <= 0;
        }

        /// <summary>
        /// Determines if the player can currently fire his weapon if he has any
        /// </summary>
        public bool CanFireWeapon()
        {
            if (InThrowingMode == true)
            {
                return false;
            }
            // && binds tighter than ||. The weapon is ready if either the normal cooldowns are all
            // clear, or burst mode is on and the burst cooldown is strictly below 0. The remaining
            // conditions are then ANDed onto that result.
            return ((FireSequence.WeaponReloadCooldown <= 0f && !FireSequence.WeaponOnCooldown && FireSequence.MinAutoFireTimer <= 0f 
                || FireSequence.WeaponBurstMode && FireSequence.WeaponBurstCooldown < 0) && 
                !Reloading && CurrentAction != PlayerAction.DrawWeapon && (!ManualAimStart || CurrentAction != PlayerAction.ManualAim));
        }

        /// <summary>
        /// Determines if the player can currently reload his weapon if it has one
        /// </summary>
        public bool CanReload()
        {
            if (InThrowingMode == true)
            {
                return false;
            }
            // Burst mode always blocks reloading, before any weapon type check.
            if (FireSequence.WeaponBurstMode)
            {
                return false;
            }
            // Only handguns and rifles can reload.
            if (!(CurrentWeaponDrawn == WeaponItemType.Handgun || CurrentWeaponDrawn == WeaponItemType.Rifle) ||
                Reloading || CurrentAction == PlayerAction.Disabled || CurrentAction == PlayerAction.DrawWeapon || 
                FireSequence.PerformingPostFire || LedgeGrabbing)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines if the player can activate sprint
        /// </summary>
        public bool CanActivateSprint()
        {
            // Sprinting is blocked until HipFireEndTimer has reached MULTIPLE_ANTI_KICKING_TIME.
            if (FireSequence.WeaponOnCooldown || FireSequence.HipFireEndTimer < MULTIPLE_ANTI_KICKING_TIME || Reloading || Walking)
            {
                return false;
            }

            // Energy must be strictly above 0.1 fullness. At exactly 0.1, sprint is refused.
            return CurrentAction == PlayerAction.Idle && StandingOnGround && !Rolling && !Diving && !Dazed && !ForceKneel && !Climbing && !LedgeGrabbing && !ThrowCharging && Energy.Fullness > 0.1f;
        }

        /// <summary>
        /// Determines if a player can currently do a death kneel
        /// </summary>
        public bool CanDeathKneel()
        {
            if (this.LayingOnGround || this.InAir)
            {
                return false;
            }
            return true;
        }
           
        /// <summary>
        /// Determines if a player can currently undergo staggers
        /// </summary>
        public bool CanStagger()
        {
            // A death-kneeling player cannot be staggered.
            if (LayingOnGround || InAir || DeathKneeling)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Determines if the player can aim his weapon
        /// </summary>
        public bool CanAim()
        {
            if (!StandingOnGround || Diving || Rolling || Reloading || FireSequence.WeaponReloadCooldown > 0)
            {
                return false;
            }
            
            //Should only enter aiming when standing stable on something
            if (m_haveTouchedGroundSinceLastInAir == false || StandingOnGroundBox2DStep == false)
            {
                return false;
            }

            if (CurrentAction == PlayerAction.HipFire || CurrentAction == PlayerAction.Idle)
            {
                // In throwing mode any drawn item can be aimed from Idle or HipFire.
                if (this.InThrowingMode)
                { 
                    return true;
                }
                if (CurrentWeaponDrawn == WeaponItemType.Rifle || CurrentWeaponDrawn == WeaponItemType.Handgun)
                {
                    return true;
                }
            }
            // An active throw charge allows aiming whatever the current action. Otherwise a thrown
            // weapon needs Idle or HipFire and no throw cooldown.
            if (ThrowCharging || ((CurrentAction == PlayerAction.HipFire || CurrentAction == PlayerAction.Idle) && !TimeSequence.ThrowOnCooldown && CurrentWeaponDrawn == WeaponItemType.Thrown))
            {
                return true;
            }
            
            //Not a valid action
            return false;
        }

        /// <summary>
        /// Determines if the player can recharge their energy.
        /// </summary>
        public bool CanRechargeEnergy()
        {
            // Being airborne blocks recharging only when the player is not climbing or ledge
            // grabbing. Full energy also stops it.
            if (Disabled || (InAir && !Climbing && !LedgeGrabbing) || Rolling || Diving || CurrentAction == PlayerAction.Block || TimeSequence.EnergyRechargeOnCooldown || Energy.IsFull || PerformingMelee)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the amount of energy to recharge per millisecond depending on the current situation
        /// </summary>
        public float GetRechargeEnergyPerMs()
        {
            float totalTimeNecessary = ENERGY_RECHARGE_IDLE_TIME;

            // Any movement or activity switches to the run recharge time.
            if (Movement != PlayerMovement.None || Climbing || LedgeGrabbing || Dazed || PerformingMelee || CurrentAction == PlayerAction.ManualAim || CurrentAction == PlayerAction.HipFire)
            {
                totalTimeNecessary = ENERGY_RECHARGE_RUN_TIME;
            }

            // The rate is the full bar divided by the time it takes, so the time constants are in
            // milliseconds. For example, a MaxValue of 100 over 2000 ms recharges 0.05 per ms.
            return Energy.MaxValue / totalTimeNecessary;
        }

        /// <summary>
        /// Determines if the player can start charging a thrown throwable item
        /// </summary>
        public bool CanStartThrowCharge()
        {
            // Either throwing mode or a drawn thrown weapon is required.
            if (ThrowableIsActivated || Falling || (!InThrowingMode && CurrentWeaponDrawn != WeaponItemType.Thrown) || Diving || Rolling)
            {
                return false;
            }

            if (TimeSequence.ThrowOnCooldown)
            {
                return false;
            }

            // ManualAim and Idle are the only actions that allow starting a charge.
            if (CurrentAction == PlayerAction.ManualAim)
            {
                return true;
            }
            else if (CurrentAction != PlayerAction.Idle)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines if the player can cover/crouch
        /// </summary>
        public bool CanCrouch()
        {
            // Any movement input blocks crouching, as does an active cover or a missing landing
            // since the last airborne phase.
            if (TakingCover || !StandingOnGround || m_haveTouchedGroundSinceLastInAir == false || CurrentAction == PlayerAction.Disabled ||
                Staggering || Movement != PlayerMovement.None)
            {
                return false;
            }

            // Holding DOWN while drawing a weapon does not crouch.
            if (CurrentAction == PlayerAction.ManualAim || (CurrentAction == PlayerAction.DrawWeapon && VirtualKeyboard.PressingKey(VirtualKey.DOWN)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines if the player can currently be hit by melee
        /// </summary>
        public bool CanBeHitByMelee()
        {
            // This is unconditional. Every player reports as hittable by melee.
            return true;
        }
        #endregion

        #region Asynchronous properties

        /// <summary>
        /// Determines if this character can block
        /// </summary>
        public bool CanBlock()
        {
            if (TimeSequence.BlockOnCooldown || InThrowingMode)
            {
                return false;
            }
            if (CurrentAction == PlayerAction.Idle && !Diving && !Rolling)
            {
                // Blocking needs empty hands or a melee weapon, and only from Idle.
                if (CurrentWeaponDrawn != WeaponItemType.NONE && CurrentWeaponDrawn != WeaponItemType.Melee)
                {
                    return false;
                }
                return !Climbing && !ThrowCharging;
            }
            return false;
        }

        /// <summary>
        /// Determines if this character can currently kick
        /// </summary>
        public bool CanKick(float timeOffset = 0)
        {
            // Check Action
            bool actionValid = (CurrentAction == PlayerAction.Idle || (CurrentAction == PlayerAction.HipFire && ThrowableIsActivated)) &&
                               // Is next kick not on cooldown
                               FireSequence.KickCooldownTimer <= CLIMB_JUMP_COOLDOWN + timeOffset &&
                               // Can kick?
                               !Diving && !Rolling && !Falling && !Climbing && this.PreparingHipFire <= 0.0f && this.FireSequence.FireKickDelayTimer <= timeOffset && !TimeSequence.PostDropClimbAttackCooldown;

            // timeOffset loosens both the kick cooldown threshold and the fire-kick delay
            // threshold. A positive value asks whether a kick would be allowed that much later;
            // with 0, KickCooldownTimer only has to drop to CLIMB_JUMP_COOLDOWN.
            return actionValid;
        }

        /// <summary>
        /// Determines if this character can climb
        /// </summary>
        public bool CanClimb()
        {
            // Check Action
            if (MustStandStill || this.ForceKneel || this.Dazed || this.Diving || this.Rolling || this.Disabled || LedgeGrabbing ||
                 CurrentAction == PlayerAction.ManualAim || CurrentAction == PlayerAction.ThrowThrowing || ThrowCharging || TimeSequence.PostDropClimbAttackCooldown)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Determines if this character can climb upwards
        /// </summary>
        public bool CanClimbUp()
        {
            // The user only has to be in the proper ladder
            return m_climbLastLadderTop != null || (m_climbLastLadderCloud != null && m_climbLastLadderBot != null);
        }

        /// <summary>
        /// Determines if this character can currently jump
        /// </summary>
        public bool CanJump()
        {
            if (!StandingOnGround && !Dazed)
            {
                return false;
            }

            if (MustStandStill || ForceKneel || Dazed || DisableJumpWhileHoldingUpKey ||
                (CurrentAction == PlayerAction.Disabled) || 
                (CurrentAction == PlayerAction.DrawWeapon && this.VirtualKeyboard.PressingKey(VirtualKey.DOWN)))
            {
                return false;
            }

            if (TryingToAim || RecoveryRolling)
            {
                return false;
            }

            // Even when every other check passes, a jump needs a ground touch since the last
            // airborne phase.
            return m_haveTouchedGroundSinceLastInAir;
        }

        /// <summary>
        /// Determines if the player can currently do a recovery roll
        /// </summary>
        public bool CanRecoveryRoll()
        {
            return CanRecoverFromFall && LayingOnGround && CanRoll();
        }

        /// <summary>
        /// Determines if this character can currently roll
        /// </summary>
        public bool CanRoll()
        {
            if (InAir || TimeSequence.RollDisabled || ThrowCharging || CurrentAction == PlayerAction.ThrowThrowing
                || CurrentAction == PlayerAction.ManualAim || TimeSequence.StuntOnCooldown || LedgeGrabbing)
            {
                return false;
            }

            // A roll requires not sprinting while a dive requires sprinting, so at most one of
            // CanRoll and CanDive is true.
            return m_haveTouchedGroundSinceLastInAir && StandingOnGround && !Rolling && !Diving && !Sprinting && !Dazed && !Climbing;
        }

        /// <summary>
        /// Determines if this character can currently dive
        /// </summary>
        public bool CanDive()
        {
            if (InAir || TimeSequence.StuntOnCooldown || TimeSequence.WallDivingOnCooldown || LedgeGrabbing)
            {
                return false;
            }
            
            bool canDive = this.m_haveTouchedGroundSinceLastInAir &&
                          this.StandingOnGround && !Rolling && !Diving && Sprinting &&
                          !Dazed && !Climbing;
            // Diving also has its own wall-dive cooldown, on top of the stunt cooldown it shares
            // with rolling.
            return canDive;
        }

        /// <summary>
        /// Determines if the player can create throwing mode action
        /// </summary>
        public bool CanQueueThrowingMode()
        {
            // Only handguns, melee weapons, rifles and thrown items can queue throwing mode. Every
            // other type returns false.
            if (CurrentWeaponDrawn == WeaponItemType.NONE)
            {
                return false;
            }
            else if (CurrentWeaponDrawn == WeaponItemType.Handgun || CurrentWeaponDrawn == WeaponItemType.Melee || CurrentWeaponDrawn == WeaponItemType.Rifle ||
                     CurrentWeaponDrawn == WeaponItemType.Thrown)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines if the player can enter throwing mode
        /// </summary>
        public bool CanEnterThrowingMode()
        {
            if (CurrentWeaponDrawn == WeaponItemType.NONE || TimeSequence.ToggleThrowingModeCooldown || Rolling || Climbing || LedgeGrabbing || Diving ||
                ThrowCharging)
            {
                return false;
            }

            if (CurrentWeaponDrawn == WeaponItemType.Handgun || CurrentWeaponDrawn == WeaponItemType.Melee || CurrentWeaponDrawn == WeaponItemType.Rifle ||
                CurrentWeaponDrawn == WeaponItemType.Thrown)
            {
                if (TimeSequence.DrawWeaponDisabled || ThrowCharging)
                {
                    return false;
                }
                switch (CurrentAction)
                {
                    case PlayerAction.Idle:
                    case PlayerAction.ManualAim:
                        return true;
                    case PlayerAction.HipFire:
                        // From HipFire, entering throwing mode is allowed only when the fire
                        // sequence reports that hip-fire shooting is possible.
                        return FireSequence.CanShootInHipFire;
                    default:
                        return false;
                }
            }
            return false;
        }
        #endregion
    }
}
