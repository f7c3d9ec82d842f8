/*
 * Extends the player with throwing, speed and weapon-state logic on top of the Box2D world. A
 * throw runs in order: BeginChargeThrow sets ThrowCharging and the deadline timer, BeginThrow
 * switches to the throw action, then the parameterless ReleaseThrow either asks the thrown weapon
 * to react (client) or calls the full ReleaseThrow overload with GetThrowLocation and
 * GetThrowVector. DropThrowable and ThrowDeadlineOver use the same overload in drop mode.
 * m_throwMustStandStill and m_throwFullyPerformed carry state between these calls. The file also
 * holds the weapon-drawn setters that keep Equipment in sync, kick eligibility checks, and small
 * containers for fire timers, impacts, melee hits, ledge grabs and nearby bodies.
 */
#pragma warning disable 649

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Weapons;
using SFD.Objects;
using Box2D.XNA;
using XNATexture2D = Microsoft.Xna.Framework.Graphics.Texture2D;

namespace SFD
{
    public partial class Player
    {
        #region // VARIABLY:Class Variables
        /// <summary>Returns the center of the kick</summary>
        public Vector2 GetKickCenter()
        {
            // Offsets the body position forward by 4.6 world units in the facing direction (the
            // sign of LastDirectionX) and by 3 world units on Y. Both are converted to Box2D
            // scale, so for a player facing left the X offset is -4.6 world units.
            return WorldBody.GetPosition() + new Vector2(LastDirectionX * Converter.WorldToBox2D(4.6f), Converter.WorldToBox2D(3));
        }

        public Rectangle GetWorldArea()
        {
            // Builds a 20x40 box centred horizontally on Position.X, with its top at Position.Y +
            // 30. The int casts truncate toward zero, so any fractional part of the position is
            // lost.
            return new Rectangle((int)Position.X - 10, (int)Position.Y + 30, 20, 40);
        }

        public int GetID()
        {
            // A player without ObjectData reports id 0. ReleaseThrow puts this id into server
            // messages.
            if (ObjectData == null)
            {
                return 0;
            }

            return ObjectData.ObjectID;
        }

        /// <summary>Returns the player's current top speed</summary>
        public float GetTopSpeed()
        {
            // The checks run in order and the first match wins. A staggering player who is also
            // sprinting gets stagger speed, and ledge grabbing beats every other state. Every
            // non-zero result is scaled by SlowmotionFactor.
            if (LedgeGrabbing)
            {
                return 0;
            }
            else if ((FullLanding & StandingOnGround) | LayingOnGround)
            {
                return 0;
            }
            else if (DeathKneeling)
            {
                return 0;
            }
            else if (Staggering)
            {
                return (STAGGER_SPEED * SlowmotionFactor);
            }
            else if (Rolling)
            {
                return (ROLL_SPEED * SlowmotionFactor);
            }
            else if ((Sprinting|Diving) == true)
            {
                // Sprinting and diving share the literal 3.5 rather than a named constant.
                return (3.5f * SlowmotionFactor);
            }
            else if (Climbing)
            {
                return (CLIMB_SPEED_HORIZONTAL * SlowmotionFactor);
            }
            else if (InAir)
            {
                // This branch comes before the melee-movement check, so a player in the air keeps
                // walk or run speed even during a melee sequence.
                if (Walking) return (WALK_SPEED * SlowmotionFactor);
                return (RUN_SPEED * SlowmotionFactor);   
            }
            else if(TimeSequence.MeleeMovement)
            {
                return (1f * SlowmotionFactor);
            }
            else if (Walking)
            {
                return (WALK_SPEED * SlowmotionFactor);
            }
            else
            {
                return (RUN_SPEED * SlowmotionFactor);
            }
        }

        /// <summary>
        /// Both offsets are static, so every Player shares them. They are in world units, with X as
        /// the forward distance before mirroring. GetThrowLocation converts them to Box2D scale.
        /// </summary>
        internal static Vector2 THROW_DEFAULT_OFFSET = new Vector2(4, 14.5f);
        internal static Vector2 THROW_DROP_OFFSET = new Vector2(-3, 5);
        private static XNATexture2D m_textureCrosshair = null;

        /// <summary>
        /// Chooses a throw spawn point and uses ray casts so the point does not land inside nearby
        /// solid geometry. The weapon's own offset is used if one is equipped, otherwise the
        /// default offset. The drop offset replaces either one when isDrop is true.
        /// </summary>
        public Vector2 GetThrowLocation(bool isDrop)
        {
            Vector2 offsetRelative;
            if(CurrentThrownWeapon != null)
            {
                offsetRelative = CurrentThrownWeapon.Properties.ThrowLocationOffset;
            }
            else
            {
                offsetRelative = THROW_DEFAULT_OFFSET;
            }

            if(isDrop)
            {
                offsetRelative = THROW_DROP_OFFSET;
            }

            // Adjustments for throwing mode and crouching. For example, the default offset (4,
            // 14.5) in throwing mode while crouching becomes (3, 5.5). A plain crouch turns it
            // into (3, 9.5).
            if (InThrowingMode)
            {
                offsetRelative.Y -= 6;
                if (Crouching)
                {
                    offsetRelative.Y -= 3;
                    offsetRelative.X -= 1;
                }
            }
            else if (Crouching)
            {
                offsetRelative.Y -= 5;
                offsetRelative.X -= 1;
            }

            // Only non-positive aim angles on a real throw change the horizontal scale. Both
            // branches work out to factor = 1 + AimAngle / (MAX_AIM_ANGLE / 2). An angle of 0
            // gives 1, -MAX/2 gives 0, and -MAX gives -1, which moves the point behind the player.
            // Positive angles and drops keep a factor of 1.
            float factor = 1;
            if (AimAngle <= 0 && !isDrop)
            {
                if (AimAngle > -MAX_AIM_ANGLE / 2.0)
                {
                    factor = (AimAngle + MAX_AIM_ANGLE / 2.0f) / (MAX_AIM_ANGLE / 2.0f);
                }
                else
                {
                    factor = (AimAngle + MAX_AIM_ANGLE / 2.0f) / (MAX_AIM_ANGLE / 2.0f);
                }
            }

            // Mirrors the point by facing direction after scaling. An offset X of 4 with factor
            // 0.5 while facing left becomes -2.
            offsetRelative.X *= LastDirectionX * factor;

            // All geometry from here on is in Box2D units. end is the desired spawn point before
            // any collision check.
            Vector2 center = WorldBody.GetPosition();
            Vector2 end = center + Converter.ConvertWorldToBox2D(offsetRelative);
            
            bool midHit = false;
            bool sideHit = false;

            // The path is tested as an L shape: a vertical ray from the body centre to the target
            // height, then a horizontal ray from there to the target.
            RayCastInput rciMid = new RayCastInput { maxFraction = 1, p1 = new Vector2(center.X, center.Y), p2 = new Vector2(center.X, end.Y) };
            RayCastInput rciSide = new RayCastInput { maxFraction = 1, p1 = new Vector2(center.X, end.Y), p2 = new Vector2(end.X, end.Y) };
            // Extends the side ray 3 world units past the target. Obstacles just beyond the spawn
            // point are then detected, and a spawn with no hit ends up at this extended point.
            rciSide.p2 += Vector2.Normalize(rciSide.p2 - rciSide.p1) * Converter.WorldToBox2D(3);

            // A fraction of 1 means the full ray length. Each ray's fraction only ever shrinks
            // toward its nearest hit.
            float minFractionMid = rciMid.maxFraction;
            float minFractionSide = rciSide.maxFraction;
            
            AABB queryAABB = default(AABB);
            // The query box spans the body centre to the original target, with a small 0.01
            // margin.
            AABB.Create(ref queryAABB, center, end, 0.01f);

            // Box2D calls this for each fixture whose bounds overlap the query box. Returning true
            // keeps the query going, so every candidate is examined.
            GameWorld.GetActiveWorld.QueryAABB(fixture =>
            {
                // Sensors and fixtures without user data are ignored, because ObjectData.Read
                // needs that data.
                if((fixture != null) && !fixture.IsSensor() && fixture.GetUserData() != null)
                {
                    Filter fixtureFilter;
                    fixture.GetFilterData(out fixtureFilter);

                    // Only fixtures the player itself would collide with, according to
                    // m_playerFilterCollision, can block the spawn point.
                    if (Settings.b2ShouldCollide(m_playerFilterCollision, fixtureFilter))
                    {
                        ObjectData od = ObjectData.Read(fixture);
                        // Other players never block a throw; only world objects do.
                        if (!od.IsPlayer)
                        {
                            RayCastOutput data;
                            // Both rays are tested against every fixture, and each keeps the
                            // smallest fraction seen, which is the closest hit along that ray.
                            if(fixture.RayCast(out data, ref rciMid))
                            {
                                midHit = true;
                                if(minFractionMid > data.fraction)
                                {
                                    minFractionMid = data.fraction;
                                }
                            }

                            if (fixture.RayCast(out data, ref rciSide))
                            {
                                sideHit = true;
                                if (minFractionSide > data.fraction)
                                {
                                    minFractionSide = data.fraction;
                                }
                            }
                        }
                    }
                }
                return true;
            },
            ref queryAABB);

            // A hit on the vertical ray takes priority. The result is then placed along the
            // vertical path and any side result is discarded. Without a vertical hit, the side ray
            // is used whether or not it hit.
            RayCastInput rci  = midHit ? rciMid : rciSide;
            float minFraction = midHit ? minFractionMid : minFractionSide;

            Vector2 direction = Vector2.Normalize(rci.p2 - rci.p1);

            // The fractions never exceed 1, and Math.Min keeps the point within the ray segment.
            // With no hit at all, the result is the end of the extended side ray.
            end = rci.GetHitPosition(Math.Min(minFraction, 1));

            // After a hit, the point is pulled back 3 world units along the ray toward the player
            // so the spawned body does not start inside the obstacle.
            if(sideHit || midHit)
            {
                end -= direction * Converter.WorldToBox2D(3);
            }

            return Converter.ConvertBox2DToWorld(end);
        }

        /// <summary>
        /// Builds the initial linear velocity of a thrown object in world units. The result is a
        /// rotated unit vector scaled by throw power, plus an upward boost, then mirrored to the
        /// facing direction.
        /// </summary>
        public Vector2 GetThrowVector()
        {
            float clampedAngle = AimAngle;
            // The aim angle counts only when the throw began from manual aim, which BeginThrow
            // records. Hip-fire throws always go straight forward and rely on extraUp for their
            // arc.
            if (!m_throwMustStandStill)
            {
                clampedAngle = 0;
            }

            float aimFactor = Math.Abs(clampedAngle) / MAX_AIM_ANGLE;
            Vector2 directionVector = Vector2.UnitX;
            // Rotates the unit X vector by the negated aim angle to point it along the aim.
            SFDMath.RotatePosition(ref directionVector, -clampedAngle, out directionVector);
            
            // The base power of 9 varies by ±5%, giving a range of 8.55 to 9.45.
            float throwPower = 9 * Constants.RANDOM.NextFloat(0.95f, 1.05f);
            float extraUp = InThrowingMode ? THROW_DEFAULT_EXTRA_UP_POWER_THROWING_MODE : 3.5f;
            // A thrown weapon outside throwing mode replaces both values with its own properties.
            // The random jitter then does not apply.
            if (CurrentThrownWeapon != null && !InThrowingMode)
            {
                throwPower = CurrentThrownWeapon.Properties.ThrowPower;
                extraUp = CurrentThrownWeapon.Properties.ThrowExtraUp;
            }

            // Example: angle 0, power 9, extraUp 3.5, facing left gives (-9, 3.5). The mirroring
            // happens after extraUp is added, so the vertical part never flips.
            directionVector *= throwPower;
            directionVector.Y += extraUp;
            directionVector.X *= LastDirectionX;

            return directionVector;
        }

        /// <summary>Returns the player's speed while pushing</summary>
        public float GetSpeedPushing()
        {
            // Pushing speed is half of run speed, scaled by slow motion like every other speed
            // here.
            return (RUN_SPEED * 0.5f) * SlowmotionFactor;
        }

        public WeaponItemType CurrentWeaponDrawn 
        {
            get
            {
                return m_currentWeaponDrawn;
            }
            set
            {
                // changed is captured before the field is overwritten, so the aim reset below
                // fires only on a real change.
                bool changed = ( m_currentWeaponDrawn != value);
                m_currentWeaponDrawn = value;

                // Compares against Equipment rather than the old field value, so a mismatch with
                // Equipment triggers the reset and the sync even when the field already held this
                // value. Reloading is always cancelled. Animation reset is skipped while rolling:
                // holstering (NONE) gets a hard reset, any other weapon a soft one.
                if (Equipment.WeaponDrawn != m_currentWeaponDrawn)
                {
                    CancelReloading();
                    if (!Rolling)
                    {
                        if (m_currentWeaponDrawn == WeaponItemType.NONE)
                        {
                            ForceHardAnimationReset(false);
                        }
                        else
                        {
                            ForceSoftAnimationReset();
                        }
                    }
                    Equipment.WeaponDrawn = m_currentWeaponDrawn;
                }

                // Switching to melee or to no weapon zeroes the aim angle and leaves manual aim
                // for idle, because aiming applies only to other weapon types.
                if (changed)
                {
                    if (m_currentWeaponDrawn == WeaponItemType.Melee || m_currentWeaponDrawn == WeaponItemType.NONE)
                    {
                        AimAngle = 0;
                        if (this.CurrentAction == PlayerAction.ManualAim)
                        {
                            this.CurrentAction = PlayerAction.Idle;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// The makeshift melee weapon, when present, is what gets shown, even if a regular melee
        /// weapon is also equipped.
        /// </summary>
        public MWeapon CurrentVisualMeleeWeapon
        {
            get
            {
                if (m_currentMeleeMakeshiftWeapon == null)
                {
                    return m_currentMeleeWeapon;
                }
                else
                {
                    return m_currentMeleeMakeshiftWeapon;
                }
            }
        }
        public MWeapon CurrentMeleeMakeshiftWeapon
        {
            get
            {
                return m_currentMeleeMakeshiftWeapon;
            }

            set
            {
                // Acts only on a real change and mirrors the value into Equipment. Losing the
                // makeshift weapon while melee is drawn holsters it through CurrentWeaponDrawn,
                // whose setter resets animation and aim.
                if(m_currentMeleeMakeshiftWeapon != value)
                {
                    m_currentMeleeMakeshiftWeapon = value;
                    Equipment.MeleeMakeshiftWeapon = m_currentMeleeMakeshiftWeapon;
                    if (m_currentMeleeMakeshiftWeapon == null && this.CurrentWeaponDrawn == WeaponItemType.Melee)
                    {
                        this.CurrentWeaponDrawn = WeaponItemType.NONE;
                    }
                }
            }
        }

        public Vector2 CurrentVelocity
        {
            get
            {
                // Gives a zero velocity instead of failing when the player has no physics body.
                if (WorldBody != null)
                {
                    return WorldBody.GetLinearVelocity();
                }
                return Vector2.Zero;
            }
        }

        public float MinimumMeleeHitFrameTime
        {
            get
            {
                return m_minimumMleeHitFrameTime;
            }
            set
            {
                m_minimumMleeHitFrameTime = value;
            }
        }

        public BarMeter Health
        {
            get
            {
                // m_bars uses fixed slots: 0 for health, 1 for energy, 2 for armor. These setters
                // replace the whole meter object, not just its value.
                return m_bars[0];
            }
            set
            {
                m_bars[0] = value;
            }
        }

        public BarMeter Energy
        {
            get
            {
                return m_bars[1];
            }
            set
            {
                m_bars[1] = value;
            }
        }

        /// <summary>
        /// Applies only decreases relative to the last value the client reported, not relative to
        /// current energy. Example: last 50, then 40 sets energy to 40. A later 60 is not applied
        /// but becomes the new reference, so a following 55 is applied.
        /// </summary>
        internal void SetEnergyFromClient(float value)
        {
            if (value < m_lastClientEnergy)
            {
                Energy.CurrentValue = value;
            }
            m_lastClientEnergy = value;
        }

        public BarMeter Armor
        {
            get
            {
                return m_bars[2];
            }
            set
            {
                m_bars[2] = value;
            }
        }

        public RWeapon GetCurrentRangedWeaponInUse()
        {
            // Only rifles and handguns count as ranged. Any other drawn type gives null.
            if (this.CurrentWeaponDrawn == WeaponItemType.Rifle)
            {
                return this.CurrentRifleWeapon;
            }
            else if (this.CurrentWeaponDrawn == WeaponItemType.Handgun)
            {
                return this.CurrentHandgunWeapon;
            }
            return null;
        }

        public TWeapon GetCurrentThrownWeaponInUse()
        {
            // Gives the thrown weapon only while it is drawn, otherwise null.
            if (this.CurrentWeaponDrawn == WeaponItemType.Thrown)
            {
                return this.CurrentThrownWeapon;
            }
            return null;
        }

        /// <summary>
        /// Fist and foot weapons are static and shared by every player.
        /// </summary>
        private static MWeapon m_meleeFists = null;
        private static MWeapon m_meleeFeet = null;

        /// <summary>
        /// Whenever melee is not drawn, attacks use fists. With melee drawn, the makeshift weapon
        /// comes first, then the regular melee weapon, and fists if neither exists.
        /// </summary>
        public MWeapon GetCurrentMeleeWeaponInUse()
        {
            if (this.CurrentWeaponDrawn != WeaponItemType.Melee )
            {
                return m_meleeFists;
            }
            else
            {
                if(CurrentMeleeMakeshiftWeapon != null)
                {
                    return CurrentMeleeMakeshiftWeapon;
                }
                else if(CurrentMeleeWeapon != null)
                {
                    return CurrentMeleeWeapon;
                }
                return m_meleeFists;
            }
        }

        #endregion

        #region // VARIABLY: Animations

        /// <summary>
        /// True if the player must stand still while weapon actions in progress ( throwing, aiming )
        /// </summary>
        public bool MustStandStill
        {
            // Being in the air always allows movement. On the ground, blocking, manual aim, melee
            // attacks, kicks, forced lie or crouch timers, and throws started from manual aim all
            // pin the player in place.
            get
            {
                if (InAir == true)
                {
                    return false;
                }
                bool mustStandStill = 
                    this.CurrentAction == PlayerAction.Block ||
                    this.CurrentAction == PlayerAction.ManualAim ||
                    this.CurrentAction == PlayerAction.MeleeAttack1 ||
                    this.CurrentAction == PlayerAction.MeleeAttack2 ||
                    this.CurrentAction == PlayerAction.MeleeAttack3 ||
                    this.CurrentAction == PlayerAction.Kick ||
                    (this.CurrentAction == PlayerAction.ThrowThrowing && m_throwMustStandStill) ||
                    this.TimeSequence.TimeForceLayOnGroundTimer > 0 ||
                    this.TimeSequence.TimeForceCrouchDuringRiseTimer > 0;

                return mustStandStill;
            }
        }

        #endregion

        #region // VARIABLY: LongTimeStates
        public partial class FireSequenceValues
        {
            /// <summary>
            /// Delay values for the fire sequence timers. Reset seeds MinimumManualAimTime from
            /// MANUAL_AIM_END_DELAY.
            /// </summary>
            public const float HIP_FIRE_END_DELAY = 300f;
            public const float MANUAL_AIM_END_DELAY = 250f;
            public const float MIN_AUTO_FIRE_DELAY = 200f;
            public const float HIP_FIRE_ACTIVATE_DELAY = 150f;
            public const float FIRE_KICK_DELAY = 500;
            public const float KICK_COOLDOWN = 550;
            public const float JUMP_KICK_COOLDOWN = 700;
            public const float KICK_COOLDOWN_BORDER = 800;

            /// <summary>
            /// Back-reference used by PerformingPostFire to read the player's upper-body animation
            /// override. Dispose clears it.
            /// </summary>
            private Player m_player;

            public float HipFireEndTimer { get; set; }
            public float MinimumManualAimTime { get; set; }
            public float HipFireAimTime { get; set; }
            public float MinAutoFireTimer { get; set; }
            public float HipFireActivateTimer { get; set; }
            public bool CanShootInHipFire { get; set; }
            public float FireKickDelayTimer { get; set; }
            public float KickCooldownTimer { get; set; }

            public float LastGameElapsedTimeFired { get; set; }

            public bool PerformPostFireAction { get; set; }

            /// <summary>
            /// True while the pre-post-fire cooldown is still running, or while an upper-body
            /// animation override reports itself as the PostFire source.
            /// </summary>
            public bool PerformingPostFire
            {
                get
                {
                    // If weapon during postfire cd...
                    if (WeaponBeforePostFireCooldown > 0)
                    {
                        return true;
                    }
                    //Check PostFire upper override
                    if(m_player.AnimationUpperOverride != null && m_player.AnimationUpperOverride.OverrideUpperAnimationSource() == IPlayerUpperAnimationSourceEnum.PostFire)
                    {
                        return true;
                    }
                    return false;
                }
            }

            public float WeaponBeforePostFireCooldown { get; set; }
            public short WeaponBeforePostFireCooldownID { get; set; }
            public float WeaponAfterPostFireCooldown { get; set; }
            public float WeaponReloadCooldown { get; set; }
            public float ThrowableDeadlineTimer { get; set; }
            public float WeaponBurstCooldown { get; set; }
            public bool WeaponBurstMode { get; set; }
            public int WeaponBurstRoundsToFireLeft { get; set; }

            /// <summary>
            /// Covers only the before and after post-fire cooldowns. Reload and burst cooldowns do
            /// not count.
            /// </summary>
            public bool WeaponOnCooldown
            {
                get
                {
                    return this.WeaponBeforePostFireCooldown > 0 || this.WeaponAfterPostFireCooldown > 0;
                }
            }

            /// <summary>
            /// Every timer starts at zero, including MinimumManualAimTime, which Reset later sets
            /// to MANUAL_AIM_END_DELAY instead.
            /// </summary>
            public FireSequenceValues(Player player)
            {
                m_player = player;
                this.HipFireActivateTimer = 0;
                this.MinAutoFireTimer = 0;
                this.HipFireEndTimer = 0;
                this.CanShootInHipFire = false;
                this.WeaponBeforePostFireCooldown = 0;
                this.WeaponAfterPostFireCooldown = 0;
                this.WeaponReloadCooldown = 0;
                this.MinimumManualAimTime = 0;
                this.ThrowableDeadlineTimer = 0;
                this.PerformPostFireAction = false;
                this.HipFireAimTime = 0;
                FireKickDelayTimer = 0;
                KickCooldownTimer = 0;
            }

            public void Dispose()
            {
                m_player = null;
            }

            /// <summary>
            /// Restores only the hip-fire and manual-aim timers. Post-fire, reload, burst, kick and
            /// throwable deadline values keep their current state.
            /// </summary>
            public void Reset()
            {
                this.MinimumManualAimTime = MANUAL_AIM_END_DELAY;
                this.HipFireActivateTimer = 0;
                this.MinAutoFireTimer = 0;
                this.HipFireEndTimer = 0;
                this.HipFireAimTime = 0;
                this.CanShootInHipFire = false;
            }
        }
        #endregion
        #region // VARIABLY: Durability

        #region // VARIABLY: Durability Data
        /// <summary>
        /// Records one impact between the player and an object: the object's health before and
        /// after, damage dealt to each side, and the player's velocity and Box2D position after the
        /// hit. IsNew starts true for each instance, and Timestamp and LifeTimeLeft track its age.
        /// </summary>
        public class ObjectImpactData
        {
            public bool IsNew = true;

            public int ObjectID;
            public ObjectData ObjectData;
            public float ObjectHealthBefore;
            public float ObjectHealthAfter;
            public float ObjectDamage;
            public float PlayerDamage;

            public Vector2 PlayerVelocityAfter = Vector2.Zero;
            public Vector2 PlayerBox2DPosition = Vector2.Zero;
            public float Timestamp;
            public float LifeTimeLeft;
        }
        
        #endregion
        #endregion

        /// <summary>
        /// Holds an optional aim target position and a movement direction. PositionEnabled says
        /// whether the target applies.
        /// </summary>
        internal class ManualAimTargetPosition
        {
            internal bool PositionEnabled { get; set; }
            internal Vector2 TargetPosition { get; set; }
            internal Vector2 MovementDirection { get; set; }
        }

        #region // VARIABLY: HitBox System

        /// <summary>
        /// One candidate hit from a melee check, with the fraction along the tested ray, the hit
        /// position, the fixture and its object. Fraction defaults to 1, the far end. The
        /// three-argument constructor chains in a fraction of 1. No constructor sets Angle, so it
        /// starts at 0.
        /// </summary>
        private class HitObjectInMelee
        {
            public float Fraction;
            public Vector2 HitPos;
            public Fixture Fixture;
            public ObjectData ObjectData;
            public float Angle;

            public HitObjectInMelee()
            {
                this.Fraction = 1;
                this.HitPos = Vector2.Zero;
                this.Fixture = null;
                this.ObjectData = null;
            }

            public HitObjectInMelee(ObjectData od, Fixture fixture, Vector2 hitPos)
                : this(1f, hitPos, fixture, od)
            {
            }

            public HitObjectInMelee(float fraction, Vector2 hitPos, Fixture fixture, ObjectData od)
            {
                this.Fraction = fraction;
                this.HitPos = hitPos;
                this.Fixture = fixture;
                this.ObjectData = od;
            }
        }

        #endregion
        #region // VARIABLY: Climbing Sequence

        /// <summary>
        /// Pairs a fixture with one of its vertices, by index and by world position, for ledge-grab
        /// checks.
        /// </summary>
        private class LedgeGrabFixtureCheck
        {
            public Fixture Fixture;
            public int VerticeIndex;
            public Vector2 VerticeWorldPoint;

            public LedgeGrabFixtureCheck(Fixture fixture, int verticeIndex, Vector2 verticeWorldPoint)
            {
                this.Fixture = fixture;
                this.VerticeIndex = verticeIndex;
                this.VerticeWorldPoint = verticeWorldPoint;
            }
        }

        #endregion
        #region // VARIABLY: Body Position

        /// <summary>
        /// A container handling the relative physical positions of bodies alongside the player
        /// </summary>
        public struct RelativeBodyData
        {
            /// <summary>
            /// The four directions are fields, so Clear on each one changes this instance's own
            /// copy in place.
            /// </summary>
            public RelativeBodyPosition Down;
            public RelativeBodyPosition Up;
            public RelativeBodyPosition Left;
            public RelativeBodyPosition Right;

            /// <summary>
            /// Resets all bodies
            /// </summary>
            public void Clear()
            {
                this.Down.Clear();
                this.Up.Clear();
                this.Left.Clear();
                this.Right.Clear();
            }

            /// <summary>
            /// Container class for saving relative positional data for bodies alongside the player.
            /// </summary>
            /// <remarks>Values assume the Player is at one end, with the ray going outwards to the body</remarks>
            public struct RelativeBodyPosition
            {
                /// <summary>
                /// Clear sets Fraction back to 1, the value for nothing found within range.
                /// </summary>
                public Body   Body;
                public Fixture Fixture;
                /// <summary>
                /// Measures the distance between the player and the body. Value goes from 0(at the player) to 1(at its maximum range).
                /// </summary>
                public float Fraction;

                /// <summary>
                /// Resets all data for this body.
                /// </summary>
                public void Clear()
                {
                    this.Body = null;
                    this.Fixture = null;
                    this.Fraction = 1;
                }
            }
        }
        #endregion
        #region // FUNCTION: Throwing

        #region // FUNCTION: Begin Throw

        /// <summary>
        /// Begins a full throw. The throw action needs to be fully performed before it is released(neccessary if thrown weapon).
        /// </summary>
        public void BeginThrow()
        {
            // The throw pins the player and uses the aim angle only if it started from manual aim.
            // GetThrowVector and MustStandStill both read this flag.
            this.m_throwMustStandStill = (this.CurrentAction == PlayerAction.ManualAim);
            // Until ReleaseThrow sets this back to true, DropThrowable can still drop the
            // throwable mid-throw.
            this.m_throwFullyPerformed = false;
            this.CurrentAction = PlayerAction.ThrowThrowing;
            this.ImportantUpdate = true;
        }
        #endregion
        #region // FUNCTION: Throw Deadline Over

        /// <summary>
        /// Called when the throw deadline is over. The thrown weapon decides whether it gets dropped.
        /// </summary>
        public void ThrowDeadlineOver()
        {
            // The thrown weapon's OnDeadline fills args.Action. Drop spawns the throwable with
            // zero velocity through DropThrowable, and any other value only logs a warning.
            // Without a thrown weapon, nothing happens.
            if (this.CurrentThrownWeapon != null)
            {
                var args = new TWeaponOnDeadlineArgs(this, this.CurrentThrownWeapon);
                this.CurrentThrownWeapon.OnDeadline(args);
                switch (args.Action)
                {
                    case TWeaponDeadlineAction.Nothing:
                        break;
                    case TWeaponDeadlineAction.Drop:
                        this.DropThrowable(Vector2.Zero);
                        break;
                    default:
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "Player.ThrowDeadlineOver() does not implement case for action " + args.Action.ToString());
                        break;
                }
            }
        }
        #endregion

        public bool ThrowableIsActivated
        {
            get
            {
                // True from the start of charging until the throw action ends. DropThrowable and
                // ReleaseThrow read this to decide how the object spawns.
                return this.ThrowCharging || this.CurrentAction == PlayerAction.ThrowThrowing;
            }
        }
        #region // FUNCTION: Drop Throwable

        /// <summary>
        /// Drops a currently charged throwable weapon at the player's feet. Only applicable for ThrownWeapon.
        /// </summary>
        /// <returns>The object that has been dropped or null when dropping isn't possible.</returns>
        public ObjectData DropThrowable(Vector2 velocity)
        {
            // A drop needs the thrown weapon drawn and one of three states: manual aim, a full
            // landing, or an activated throw not yet released. It spawns at the drop offset with
            // random spin between -3 and 3, then clears charging and returns to idle. Any other
            // case returns null.
            if (this.CurrentWeaponDrawn == WeaponItemType.Thrown)
            {
                if ((CurrentAction == PlayerAction.ManualAim || FullLanding || (!m_throwFullyPerformed && this.ThrowableIsActivated)))
                {
                    var ret = ReleaseThrow(this.GetThrowLocation(true), velocity, Constants.RANDOM.NextFloat(-3, 3), false);
                    this.ThrowCharging = false;
                    this.CurrentAction = PlayerAction.Idle;
                    return ret;
                }
            }
            return null;
        }
        #endregion
        #region // FUNCTION: Begin ChargeThrow

        /// <summary>
        /// Function: Begin Charge Throw
        /// 
        /// Begins to charge a thrown weapon.
        /// </summary>
        public void BeginChargeThrow()
        {
            // Ignored while the throw cooldown runs, which ReleaseThrow sets to 425. Idle turns
            // into hip fire and manual aim stays as it is. Other actions are left unchanged, but
            // charging still starts. Sprinting is cancelled only on the ground.
            if (this.TimeSequence.ThrowOnCooldown == false)
            {
                switch (this.CurrentAction)
                {
                    case PlayerAction.Idle:
                        if (this.InAir == false)
                        {
                            this.Sprinting = false;
                        }
                        this.CurrentAction = PlayerAction.HipFire;
                        break;
                    case PlayerAction.ManualAim:
                        if (this.InAir == false)
                        {
                            this.Sprinting = false;
                        }
                        break;
                }

                this.ThrowCharging = true;
                
                // Throwing mode gets no deadline. A thrown weapon takes its own deadline timer. A
                // null weapon only logs a warning and leaves the previous timer value.
                if(InThrowingMode)
                {
                    this.FireSequence.ThrowableDeadlineTimer = 0;
                }
                else if(CurrentThrownWeapon != null)
                {
                    this.FireSequence.ThrowableDeadlineTimer = CurrentThrownWeapon.Properties.ThrowDeadlineTimer;
                }
                else
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "Player.BeginChargeThrow() with null ThrownWeapon");
                }
                this.m_throwFullyPerformed = false;
            }
        }
        #endregion
        #region // FUNCTION: ReleaseThrow

        /// <summary>
        /// Called when the player releases a charged throw either in manual- or hip-fire mode.
        /// </summary>
        public void ReleaseThrow()
        {
            // The throw sound plays only for throwing mode and only on non-server owners.
            if (InThrowingMode && GameOwner != GameOwnerEnum.Server)
            {
				SoundHandler.PlaySound("Throw", Position, this.GameWorld);
			}

            // A client spawns nothing here. In throwing mode it stops after the sound; otherwise
            // it lets the weapon react through OnThrow with no object and a zero deadline. Server
            // and local owners spawn through the full overload.
            if (GameOwner == GameOwnerEnum.Client)
            {
                if (InThrowingMode)
                {
                    return;
                }
                if (CurrentThrownWeapon != null)
                {
                    var args = new TWeaponOnThrowArgs(this, CurrentThrownWeapon, null, 0, ThrowableIsActivated);
                    CurrentThrownWeapon.OnThrow(args);
                }
            }
            else
            {
                // Spin runs against the facing direction with a magnitude of 1.5 to 2. Facing
                // right gives -1.5 to -2, and throwing mode multiplies that to -21 to -28.
                var velX = -((float)this.LastDirectionX) * Constants.RANDOM.NextFloat(1.5f, 2f);
                if (InThrowingMode)
                {
                    velX *= 14;
                }
                ReleaseThrow(
                    GetThrowLocation(false),
                    GetThrowVector(),
                    velX,
                    true);
            }
        }

        /// <summary>
        /// Only non-client owners register missiles, and only for tiles that can be missiles; this
        /// player is passed as the thrower. With ignoreOverlappingPlayers set, any other player
        /// whose bounds overlap the object at spawn is ignored. The hit cooldown is then reset, and
        /// teammates are ignored.
        /// </summary>
        private void AddMissileObjectAndIgnoreTeammates(ObjectData od, ObjectMissileStatus status, bool ignoreOverlappingPlayers)
        {
            if (GameOwner != GameOwnerEnum.Client && od.Tile.CanBeMissile)
            {
                od.GameWorld.AddMissileObject(od, status, this);

                if (od.MissileData != null)
                {
                    if (ignoreOverlappingPlayers)
                    {
                        //First stage: Ignore all players that overlap with the weapon at creation
                        AABB aabb;
                        aabb = default(AABB); od.Body.GetAABB(ref aabb);

                        for (int i = 0; i < GameWorld.Players.Count; i++)
                        {
                            Player player = GameWorld.Players[i];
                            if (player != this)
                            {
                                AABB playerAABB;
                                player.GetAABBWhole(out playerAABB);
                                if (playerAABB.Overlap(ref aabb))
                                {
                                    od.MissileData.IgnorePlayer(player);
                                }
                            }
                        }
                    }

                    od.MissileData.ResetHitCooldown();
                    //Secondary stage: Ignore all teammates
                    for (int i = 0; i < GameWorld.Players.Count; i++)
                    {
                        Player player = GameWorld.Players[i];
                        // The teammate test checks overlap with the thrower's own bounds, not the
                        // missile's. Teammates standing clear of the thrower can still be hit.
                        if (player != this && InSameTeam(player) && CheckPlayerOverlapAABBWhole(player))
                        {
                            od.MissileData.IgnorePlayer(player);
                        }
                    }
                }
            }
        }

        internal bool CheckPlayerOverlapAABBWhole(Player otherPlayer)
        {
            // A player never counts as overlapping itself. Otherwise the test compares both
            // players' whole-body AABBs.
            if (this == otherPlayer)
            {
                return false;
            }

            AABB aabb1;
            AABB aabb2;
            this.GetAABBWhole(out aabb1);
            otherPlayer.GetAABBWhole(out aabb2);
            return AABB.TestOverlap(ref aabb1, ref aabb2);
        }

        /// <summary>
        /// Spawns or releases the thrown object and returns its ObjectData, or null. In throwing
        /// mode the drawn item is dropped and launched. Otherwise a new object is created from the
        /// thrown weapon's properties. Both paths set a 425 throw cooldown, clear the deadline
        /// timer and mark the throw as fully performed.
        /// </summary>
        public ObjectData ReleaseThrow(Vector2 throwLocation, Vector2 throwLinearVelocity, float angularVelocity, bool isThrowTOrDropF)
        {
            ObjectData ret = null;
            if (InThrowingMode == true)
            {
                // Turns the velocity direction into a body angle and adds π when facing left.
                // Velocity (-9, 3.5) facing left gives atan2 ≈ 2.77, plus π ≈ 5.91, which equals
                // -0.37. That mirrors the +0.37 of a right-facing throw.
                float angle = (float)Math.Atan2(throwLinearVelocity.Y, throwLinearVelocity.X) + (LastDirectionX == 1 ? 0 : (float)Math.PI);

                ObjectWeaponItem wepItem = this.DropWeaponItem(this.CurrentWeaponDrawn, LastDirectionX, Vector2.Zero, true, Vector2.Zero, true);
                if (wepItem != null)
                {
                    wepItem.Body.SetTransform(Converter.WorldToBox2D(throwLocation), angle);
                    // Adds AirControlBaseVelocity, so the item also inherits the player's base
                    // air-control movement.
                    wepItem.Body.SetLinearVelocity(throwLinearVelocity + AirControlBaseVelocity);
                    wepItem.Body.SetAngularVelocity(angularVelocity);

                    this.TimeSequence.TimeThrowCooldown = 425f;
                    AddMissileObjectAndIgnoreTeammates(wepItem, ObjectMissileStatus.Thrown, false);

                    WeaponItem wep = wepItem.GetWeaponItem();
                    switch (wep.Type)
                    {
                        case WeaponItemType.Handgun:
                            wep.RWeaponData.OnThrowWeaponItem(this, wepItem);
                            break;
                        case WeaponItemType.Melee:
                            wep.MWeaponData.OnThrowWeaponItem(this, wepItem);
                            break;
                        case WeaponItemType.Powerup:
                            wep.PItemData.OnThrowWeaponItem(this, wepItem);
                            break;
                        case WeaponItemType.Rifle:
                            wep.RWeaponData.OnThrowWeaponItem(this, wepItem);
                            break;
                        case WeaponItemType.Thrown:
                            wep.TWeaponData.OnThrowWeaponItem(this, wepItem);
                            break;
                    }
                }
                ret = wepItem;
                // Throwing mode ends here even when DropWeaponItem returned null and nothing was
                // launched.
                InThrowingMode = false;
            }
            else if(this.CurrentThrownWeapon != null)
            {
                
                // A throw, or any activated throwable, spawns the live throw object
                // (ThrowObjectID). Only a drop of a throwable that is not activated spawns the
                // pickup model (ModelID) instead.
                bool isTile = isThrowTOrDropF || ThrowableIsActivated;
                string objID = this.CurrentThrownWeapon.Properties.ThrowObjectID;
                if (!isTile)
                {
                    objID = this.CurrentThrownWeapon.Properties.ModelID;
                }

                // The new object gets a fresh id, the facing direction as a short, and the given
                // velocities.
                var spawnInfo = new SpawnObjectInformation(GameWorld.IDCounter.NextObjectData(objID), throwLocation, 0f, (short)LastDirectionX, throwLinearVelocity, angularVelocity);

                // The spawned body is told to ignore the body of the player's current cover
                // object.
                if(this.CoverObject != null && this.CoverObject.Body != null)
                {
                    spawnInfo.IgnoreBodyID = this.CoverObject.Body.BodyID;
                }

                Body bodyToThrow = null;
                if(isTile)
                {
                    bodyToThrow = m_gameWorld.CreateTile(spawnInfo);
                }
                else
                {
                    bodyToThrow = m_gameWorld.CreateWeaponItem(spawnInfo, false, true, true);
                }

                ObjectData objectDataToThrow = ObjectData.Read(bodyToThrow);

                ret = objectDataToThrow;

                // The args carry the remaining deadline timer, so the weapon sees how long
                // charging left before release.
                var args = new TWeaponOnThrowArgs(this, this.CurrentThrownWeapon, objectDataToThrow, this.FireSequence.ThrowableDeadlineTimer, isTile);

                this.TimeSequence.TimeThrowCooldown = 425f;
                // A throw calls OnThrow and registers a Thrown missile. A drop calls OnDrop and
                // registers a Dropped missile. This path calls AddMissileObject directly, without
                // the teammate-ignore helper.
                if (isThrowTOrDropF)
                {
                    CurrentThrownWeapon.OnThrow(args);
                    if (objectDataToThrow.Tile.CanBeMissile)
                    {
                        GameWorld.AddMissileObject(objectDataToThrow, ObjectMissileStatus.Thrown, this);
                    }
                }
                else
                {
                    CurrentThrownWeapon.OnDrop(args);
                    if (objectDataToThrow.Tile.CanBeMissile)
                    {
                        GameWorld.AddMissileObject(objectDataToThrow, ObjectMissileStatus.Dropped, this);
                    }
                }

                // The stack shrinks only off-client and without infinite ammo. Clients learn the
                // new count from the server message below.
                if (this.GameOwner != GameOwnerEnum.Client && !Cheat.InfiniteAmmo)
                {
                    this.CurrentThrownWeapon.NumberOfThrowablesLeft -= 1;
                }

                // A spawned pickup carries a copy of the weapon with a count of 1, so picking it
                // up gives one throwable whatever the thrower had left.
                if (isTile == false)
                {
                    TWeapon newWeapon = (TWeapon)this.CurrentThrownWeapon.Copy();
                    newWeapon.NumberOfThrowablesLeft = 1;

                    objectDataToThrow.InternalData = new WeaponItem(WeaponItemType.Thrown, newWeapon);
                }

                // The server sends either the updated weapon or an empty thrown slot, unequipping
                // it locally in the empty case. Other owners unequip locally once the count
                // reaches zero or below.
                if (GameOwner == GameOwnerEnum.Server)
                {
                    NetMessage.PlayerReceiveItem.Data msg;
                    if(this.CurrentThrownWeapon.NumberOfThrowablesLeft > 0)
                    {
                        msg = new NetMessage.PlayerReceiveItem.Data(this.GetID(), CurrentThrownWeapon);
                    }
                    else
                    {
                       msg = new NetMessage.PlayerReceiveItem.Data(this.GetID(), WeaponItemType.Thrown, false, MeleeWeaponBroken);
                       UnequipWeaponItem(WeaponItemType.Thrown, true);
                    }
                    m_game.Server.SendMessage(MessageType.PlayerReceiveItem, msg);
                }
                else if(this.CurrentThrownWeapon.NumberOfThrowablesLeft <= 0)
                {
                    UnequipWeaponItem(WeaponItemType.Thrown, true);
                }
            }
			FireSequence.ThrowableDeadlineTimer = 0;
            m_throwFullyPerformed = true;

            return ret;
        }
        #endregion
        #endregion
        #region // FUNCTION: Manual States

        #region // FUNCTION: Calculate Melee HitBoxes

        /// <summary>
        /// Starts from the filter's kickable flag. For the body the player stands on, the
        /// kickableTop flag is used instead. Objects already hit in this kick are excluded. A match
        /// also needs a static body that is not being terminated, and it must be destructible or
        /// collide with the player's filter.
        /// </summary>
        bool IsKickableFixture(Fixture fixture)
        {
            ObjectData od = ObjectData.Read(fixture);
            Filter filter;
            fixture.GetFilterData(out filter);
            bool hit = filter.kickable;

            if (hit)
            {
                if (od.Body == this.StandingOnBody)
                {
                    hit = filter.kickableTop;
                }
            }
            if (m_recentlyHitObjectsInKick.ContainsKey(od.ObjectID))
            {
                hit = false; //If object has been recently hit, don't allow a hit.
            }

            if (hit && !od.TerminationInitiated && od.Body.GetType() == BodyType.Static)
            {
                if(od.Destructable)
                {
                    return true;
                }
                else
                {
                    Filter bodyFilter;
                    fixture.GetFilterData(out bodyFilter);
                    bool collides = Settings.b2ShouldCollide(m_playerFilterCollision, bodyFilter);
                    if (collides)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Applies the same rules as IsKickableFixture to the other player's circle fixture and
        /// ObjectData. Here bodyFilter is read from that same fixture, so it equals filter.
        /// </summary>
        bool IsKickablePlayer(Player player)
        {
            ObjectData od = player.ObjectData;
            Filter filter;
            Fixture fixture = player.GetFixtureCircle();
            fixture.GetFilterData(out filter);
            bool hit = filter.kickable;
            if (hit)
            {
                if (od.Body == this.StandingOnBody)
                {
                    hit = filter.kickableTop;
                }
            }
            if (m_recentlyHitObjectsInKick.ContainsKey(od.ObjectID))
            {
                hit = false; //If object has been recently hit, don't allow a hit.
            }
            if (hit && !od.TerminationInitiated && od.Body.GetType() == BodyType.Static)
            {
                if (od.Destructable)
                {
                    return true;
                }
                else
                {
                    Filter bodyFilter;
                    fixture.GetFilterData(out bodyFilter);
                    bool collides = Settings.b2ShouldCollide(m_playerFilterCollision, bodyFilter);
                    if (collides)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false for every player, so no player counts as immune.
        /// </summary>
        static bool IsPlayerImmuneToKick(Player player)
        {
            return false;
        }
        #endregion
        #region // FUNCTION: Drop Item

        /// <summary>
        /// Static disarm power with both components set to 1.75, shared by every player.
        /// </summary>
        private static Vector2 DISARM_POWER = new Vector2(1.75f);
        #endregion
        #endregion
    }
}
