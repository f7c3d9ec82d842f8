using System.Linq;

using Microsoft.Xna.Framework;
using Box2D.XNA;

using SFD.States;
using SFD.Effects;
using SFD.Weapons;
using SFD.Tiles;
using SFD.Projectiles;
using SFD.Materials;

namespace SFD
{
    /// <summary>
    /// Player class
    /// </summary>
    public partial class Player
    {
        /// <summary>
        /// Contains values used for the time sequence of a player.
        /// </summary>
        public class TimeSequenceValues
        {
            /// <summary>The time it takes for the player to be able to perform the crawl roll action again.</summary>
            public const float TIMEC_TRIGGER_SPRINT_DELAY = 180;

            /// <summary>The time it takes for the player to be able to stop sprinting.</summary>
            public const float TIMEC_TRIGGER_STOP_SPRINT_DELAY = 100;

            /// <summary>The time it takes for the player to be able to jump again, this DOES NOT define how long a player can hold the jump key.</summary>
            public const float TIMEC_TRIGGER_JUMP_DELAY = 65;

            /// <summary>The time it takes for the internal jump counter to be kept before nulling out. This does not need to be as long as TRIGGER_JUMP_DELAY, and shouldn't be the same, therefore the player can be above the ground and still jump.</summary>
            public const float TIMEC_JUMP_TIMEOUT = 100;

            /// <summary>The time it takes for the player to rise from LAY_ON_GROUND before he can crouch.</summary>
            public const float TIMEC_LAY_ON_GROUND = 250;

            /// <summary>The time it takes for the player to rise from LAY_ON_GROUND.</summary>
            public const float TIMEC_RAISE = 100;

            /// <summary>The time it takes for the player to be able to trigger the down through clouds action again.</summary>
            public const float TIMEC_TRIGGER_DOWN_THROUGH_CLOUDS_DELAY = 200;
            
            /// <summary>The time to disable the cloud ground collision when the player is down through clouding.</summary>
            public const float TIMEC_DISABLE_DOWN_THROUGH_CLOUD = 250;

            /// <summary>The time it takes for the player to trigger the check before a new cover action can happen.</summary>
            public const float TIMEC_TRIGGER_COVER_CHECK_DELAY = 50;

            /// <summary>The time before a player can automatically grab an item automatically.</summary>
            public const float TIMEC_AUTOMATIC_GRAB_ITEM_DELAY = 60;

            /// <summary>The time it takes for the player to be able to swap a weapon.</summary>
            public const float TIMEC_SWAP_WEAPON_DELAY = 150;

            /// <summary>
            /// The time it takes for the player to do a much slower landing.
            /// </summary>
            public const float TIMEC_FULL_LANDING = 350;

            /// <summary>
            /// The time it takes for the player to do a much slower landing while jumping normally.
            /// </summary>
            public const float TIMEC_FULL_LANDING_JUMPING = 600;

            /// <summary>
            /// The time it takes for the player to be able to perform an action after dropping from a climbing surface
            /// </summary>
            public const float TIMEC_CLIMBING_DROP = 300;

            /// <summary>
            /// The time it takes for the player to be able to perform any action after a throwing mode toggle
            /// </summary>
            public const float TIMEC_TOGGLE_THROWING_MODE = 400;

            /// <summary>
            /// The time after the player has held the key for manual aim that manual aim should start
            /// </summary>
            public const float TIMEC_MANUAL_AIM_AIR_DELAY = 500;

            /// <summary>
            /// The time it takes for the player to be able to perform other actions after a melee hit 1
            /// </summary>
            public const float TIMEC_DISABLE_ACTIONS_AFTER_MELEE_HIT_1 = 80;
            /// <summary>
            /// The time it takes for the player to be able to perform other actions after a melee hit 2
            /// </summary>
            public const float TIMEC_DISABLE_ACTIONS_AFTER_MELEE_HIT_2 = 145;
            /// <summary>
            /// The time it takes for the player to be able to perform other actions after a melee hit 3
            /// </summary>
            public const float TIMEC_DISABLE_ACTIONS_AFTER_MELEE_HIT_3 = 210;

            /// <summary>
            /// Cooldowns here are in the same units as the ms passed to Update, so 425 is 425 ms of
            /// game time.
            /// </summary>
            public const float TIMEC_THROW_COOLDOWN = 425;

            public const float TIMEC_STUNT_COOLDOWN = 500;

            /// <summary>
            /// The extra penalty equals TIMEC_STUNT_COOLDOWN (500); changing the stunt cooldown
            /// changes this too.
            /// </summary>
            public const float TIMEC_STUNT_COOLDOWN_EXTRA_WALL_DIVING_PENALTY = TimeSequenceValues.TIMEC_STUNT_COOLDOWN;

            /// <summary>
            /// The stunt jump cooldown of 1000 is twice the plain stunt cooldown.
            /// </summary>
            public const float TIMEC_STUNT_JUMP_COOLDOWN = 1000;

            /// <summary>
            /// Set to true if the server overrode the current block cooldown
            /// </summary>
            internal bool SyncServerTimeBlockCooldown = false;

            /// <summary>
            /// Owning player. Update reads its state every frame and writes FullLanding,
            /// CurrentAction and Sprinting back to it.
            /// </summary>
            private Player m_player;

            /// <summary>
            /// Holds 30 entries, all 0 after construction.
            /// </summary>
            public int[] QueuedKeys { get; set; }

            /// <summary>
            /// Overwrites, rather than extends, the roll and draw-weapon lockouts for the given
            /// melee step. Hit 1 gives 80, hit 2 gives 145, and hit 3 or a jump attack gives 210.
            /// Any other action falls back to the hit-1 value of 80.
            /// </summary>
            public void DisableActionsAfterMelee(PlayerAction currentMeleeAction)
            {
                switch (currentMeleeAction)
                {
                    case PlayerAction.MeleeAttack1:
                        this.TimeDisableRoll = TimeSequenceValues.TIMEC_DISABLE_ACTIONS_AFTER_MELEE_HIT_1;
                        this.TimeDisableDrawWeapon = TimeSequenceValues.TIMEC_DISABLE_ACTIONS_AFTER_MELEE_HIT_1;
                        break;
                    case PlayerAction.MeleeAttack2:
                        this.TimeDisableRoll = TimeSequenceValues.TIMEC_DISABLE_ACTIONS_AFTER_MELEE_HIT_2;
                        this.TimeDisableDrawWeapon = TimeSequenceValues.TIMEC_DISABLE_ACTIONS_AFTER_MELEE_HIT_2;
                        break;
                    case PlayerAction.MeleeAttack3:
                    case PlayerAction.JumpAttack:
                        this.TimeDisableRoll = TimeSequenceValues.TIMEC_DISABLE_ACTIONS_AFTER_MELEE_HIT_3;
                        this.TimeDisableDrawWeapon = TimeSequenceValues.TIMEC_DISABLE_ACTIONS_AFTER_MELEE_HIT_3;
                        break;
                    default:
                        this.TimeDisableRoll = TimeSequenceValues.TIMEC_DISABLE_ACTIONS_AFTER_MELEE_HIT_1;
                        this.TimeDisableDrawWeapon = TimeSequenceValues.TIMEC_DISABLE_ACTIONS_AFTER_MELEE_HIT_1;
                        break;
                }
            }

            /// <summary>
            /// Gets or sets the time until the player should perform the manual aim action (like holding down the key during that interval triggers manual aim instead of hip fire)
            /// @Note: This needs to be different to Sprint and StopSprint and therefore can't be the same timer
            /// </summary>
            public float TimeManualAimAirDelay { get; set; }

            /// <summary>Gets or sets the time until the crawl roll can be triggered again.</summary>
            public float TimeTriggerSprint { get; set; }

            /// <summary>Gets or sets the time until the player can cancel the sprint after it has been running.</summary>
            public float TimeTriggerStopSprint { get; set; }

            /// <summary>Gets or sets the time until the jump can be triggered again.</summary>
            public float TimeTriggerJump { get; set; }

            /// <summary>Gets or sets the time until the jump timeout has been reached. The player can still jump until it has reached 0.</summary>
            public float TimeJumpTimeout { get; set; }

            /// <summary>
            /// Gets or sets the time the player is forced to crouch while rising.
            /// </summary>
            public float TimeForceCrouchDuringRiseTimer { get; set; }

            /// <summary>
            /// Gets or sets the time until the player can lay on the ground.
            /// </summary>
            public float TimeForceLayOnGroundTimer { get; set; }

            /// <summary>
            /// Gets or sets the time until the player can do a melee hit.
            /// </summary>
            public float TimeMeleeHit { get; set; }

            /// <summary>
            /// Gets or sets the time until melee wont move the player.
            /// </summary>
            public float TimeMeleeMovement { get; set; }

            /// <summary>
            /// Gets or sets the time until the player can draw a weapon after a sprint attack.
            /// </summary>
            public float TimeDisableDrawWeapon { get; set; }

            /// <summary>
            /// Gets or sets the time until the player can sheathe (draw) a weapon.
            /// </summary>
            public float TimeDisableSheatheWeapon { get; set; }

            /// <summary>
            /// Gets or sets the time until the player can crawl roll.
            /// </summary>
            public float TimeDisableRoll { get; set; }

            /// <summary>
            /// Gets or sets the time until the player can stop blocking and move normally again.
            /// </summary>
            public float TimeBlock { get; set; }

            /// <summary>
            /// Gets or sets the time until the player can move normally again.
            /// </summary>
            public float TimeDazed { get; set; }

            /// <summary>
            /// Gets or sets the time until the player is stable again.
            /// </summary>
            public float TimeStagger { get; set; }

            /// <summary>
            /// Gets or sets the time until a player can trigger crouchWhenClimbingUp. This is needed for a player not to be able to suddenly crouch the air after a small jump.
            /// </summary>
            public float TimeTriggerDownThroughCloudsDelay { get; set; }

            /// <summary>
            /// Gets or sets the time until a player can stop triggering downThroughClouds.
            /// </summary>
            public float TimeDisableDownThroughCloud { get; set; }

            /// <summary>
            /// Gets or sets the time until the player can stop down through clouding while climbing.
            /// </summary>
            public float TimeDisableDownThroughCloudWhileClimbing { get; set; }

            /// <summary>
            /// Gets or sets the time until the next cover check can be triggered.
            /// </summary>
            public float TimeTriggerCoverCheck { get; set; }

            /// <summary>
            /// Gets or sets the time between a player can grab an item automatically again.
            /// </summary>
            public float TimeAutomaticGrabItemDelay { get; set; }

            /// <summary>
            /// Gets or sets the climb and jump cooldown. Prevents the player from triggering another climb after landing from jumping off the climb.
            /// </summary>
            public float TimeClimbJumpCooldown { get; set; }

            /// <summary>
            /// Gets or sets the climbing cooldown (prevents the player from climbing down instantly after climbing up, or similar).
            /// </summary>
            public float TimeClimbingCooldown { get; set; }

            /// <summary>
            /// The amount of time the player cannot throw.
            /// </summary>
            public float TimeThrowCooldown { get; set; }
            /// <summary>
            /// Pinned at full while diving or rolling, and frozen while blocking.
            /// </summary>
            public float TimeStuntCooldown { get; set; }
            /// <summary>
            /// Counts down only when not blocking, not diving or rolling, and after
            /// TimeStuntCooldown has dropped below zero.
            /// </summary>
            public float TimeWallDiveCooldown { get; set; }
            /// <summary>
            /// Decrements every frame, including while blocking.
            /// </summary>
            public float TimeBlockCooldown { get; set; }
            public float TimePostDropClimbAttackCooldown { get; set; }
            /// <summary>
            /// Counts down only while the player is not blocking.
            /// </summary>
            public float TimeEnergyRechargeCooldown { get; set; }
            /// <summary>
            /// Held at 50 while airborne off climbs and ledges, and counts down once on the ground,
            /// climbing or ledge grabbing.
            /// </summary>
            public float TimeEnergyRechargeCooldownAfterLanding { get; set; }
            /// <summary>
            /// Gets or sets the time to play and do a full landing until the player is finally in idle and can do actions normally. (Used when falling below a certain speed, and no other actions has been detected)
            /// </summary>
            public float TimeFullLanding { get; set; }
            /// <summary>
            /// Gets or sets the time until the toggling throwing mode timer is done
            /// </summary>
            public float TimeToggleThrowingModeCooldown { get; set; }

            /// <summary>
            /// Milliseconds of game time spent airborne in the current jump or fall; 0 while on the
            /// ground.
            /// </summary>
            public float TimeInAir { get; set; }
            /// <summary>
            /// Decays toward 0 in Update and is never negative after a decay step.
            /// </summary>
            public float CurrentKnockbackForce { get; set; }

            /// <summary>
            /// Energy recharge waits for both the general cooldown and the after-landing cooldown,
            /// so recharge resumes only when both have expired.
            /// </summary>
            public bool EnergyRechargeOnCooldown
            {
                get
                {
                    return TimeEnergyRechargeCooldown > 0 || TimeEnergyRechargeCooldownAfterLanding > 0;
                }
            }

            /// <summary>
            /// Gets a value indicating whether block is on cooldown.
            /// </summary>
            public bool BlockOnCooldown
            {
                get
                {
                    return this.TimeBlockCooldown > 0;
                }
            }

            /// <summary>
            /// Gets a value indicating whether stunt is on cooldown.
            /// </summary>
            public bool StuntOnCooldown
            {
                get
                {
                    return this.TimeStuntCooldown > 0;
                }
            }

            /// <summary>
            /// Gets a value indicating whether wall diving is on cooldown.
            /// </summary>
            public bool WallDivingOnCooldown
            {
                get
                {
                    return this.TimeWallDiveCooldown > 0;
                }
            }

            /// <summary>
            /// Gets a value indicating whether the player is on throw cooldown.
            /// </summary>
            public bool ThrowOnCooldown
            {
                get
                {
                    return this.TimeThrowCooldown > 0;
                }
            }

            /// <summary>
            /// Gets a value indicating whether the player is on climb and jump cooldown.
            /// </summary>
            public bool ClimbJumpOnCooldown
            {
                get
                {
                    return this.TimeClimbJumpCooldown > 0;
                }
            }

            /// <summary>
            /// Gets a value indicating whether the player is on climbing jump cooldown.
            /// </summary>
            public bool ClimbingOnCooldown
            {
                get
                {
                    return this.TimeClimbingCooldown > 0;
                }
            }

            /// <summary>
            /// Shortcut for returning whether the player should have ignored cloud collision.
            /// </summary>
            public bool DisableCloudCollision
            {
                get
                {
                    // Cloud collision stays off while either the drop-through timer or the
                    // climbing drop-through timer is still running.
                    return this.TimeDisableDownThroughCloud > 0 || this.TimeDisableDownThroughCloudWhileClimbing > 0;
                }
            }

            /// <summary>
            /// Gets a value indicating whether the player is dazed.
            /// </summary>
            public bool Dazed
            {
                get
                {
                    return this.TimeDazed > 0;
                }
            }

            /// <summary>
            /// Gets a value indicating whether the player is staggering.
            /// </summary>
            public bool Staggering
            {
                get
                {
                    return this.TimeStagger > 0;
                }
            }

            /// <summary>
            /// Gets a value indicating whether the melee hit timer is running.
            /// </summary>
            public bool MeleeHit
            {
                get
                {
                    return this.TimeMeleeHit > 0;
                }
            }

            /// <summary>
            /// Gets a value indicating whether melee blocks player movement.
            /// </summary>
            public bool MeleeMovement
            {
                get
                {
                    return this.TimeMeleeMovement > 0;
                }
            }

            /// <summary>
            /// Gets a value indicating whether the crawl roll is disabled.
            /// </summary>
            public bool RollDisabled
            {
                get
                {
                    return this.TimeDisableRoll > 0;
                }
            }

            /// <summary>
            /// Gets a value indicating whether the player is allowed to draw a weapon.
            /// </summary>
            public bool DrawWeaponDisabled
            {
                get
                {
                    return this.TimeDisableDrawWeapon > 0;
                }
            }

            /// <summary>
            /// Gets a value indicating whether the player is allowed to sheathe a weapon.
            /// </summary>
            public bool SheatheWeaponDisabled
            {
                get
                {
                    return this.TimeDisableSheatheWeapon > 0;
                }
            }

            public bool ForceCrouchDuringRise
            {
                get
                {
                    return this.TimeForceCrouchDuringRiseTimer > 0;
                }
            }

            public bool ForceLayOnGround
            {
                get
                {
                    return this.TimeForceLayOnGroundTimer > 0;
                }
            }

            public bool ToggleThrowingModeCooldown
            {
                get
                {
                    return this.TimeToggleThrowingModeCooldown > 0;
                }
            }

            public bool PostDropClimbAttackCooldown
            {
                get
                {
                    return this.TimePostDropClimbAttackCooldown > 0;
                }
            }

            /// <summary>
            /// The automatic grab delay starts at a random value between 0 and
            /// TIMEC_TRIGGER_COVER_CHECK_DELAY (50). Players created on the same frame therefore do
            /// not all reach zero together. Every other timer starts at 0, that is, expired.
            /// </summary>
            public TimeSequenceValues(Player player)
            {
                //Set timer to a start position before it's triggering
                this.TimeAutomaticGrabItemDelay = Constants.RANDOM.NextFloat(0, Player.TimeSequenceValues.TIMEC_TRIGGER_COVER_CHECK_DELAY);
                m_player = player;
                this.QueuedKeys = new int[30];
                for (int i = 0; i < this.QueuedKeys.Length; i++)
                {
                    this.QueuedKeys[i] = 0;
                }
            }

            /// <summary>
            /// After this, Update dereferences a null m_player and throws. It must not be called on
            /// a disposed instance.
            /// </summary>
            public void Dispose()
            {
                m_player = null;
            }

            /// <summary>
            /// Timers are never clamped here, so most of them drift below zero. Every check in this
            /// class uses &gt; 0, so any value at or below zero counts as expired. Setting a timer
            /// to a constant restarts it from that value whatever it held. TimeTriggerSprint,
            /// TimeTriggerJump, TimeTriggerCoverCheck and TimeManualAimAirDelay count down with
            /// realMs; all other timers use ms.
            /// </summary>
            public void Update(float ms, float realMs)
            {
                this.TimeTriggerSprint -= realMs;
                this.TimeTriggerJump -= realMs;
                this.TimeTriggerCoverCheck -= realMs;
                this.TimeForceCrouchDuringRiseTimer -= ms;
                this.TimeForceLayOnGroundTimer -= ms;
                this.TimeMeleeHit -= ms;
                this.TimeBlockCooldown -= ms;
                this.TimeBlock -= ms;
                this.TimeDazed -= ms;
                this.TimeJumpTimeout -= ms;
                this.TimeStagger -= ms;
                this.TimeTriggerDownThroughCloudsDelay -= ms;
                this.TimeDisableDownThroughCloud -= ms;
                this.TimeDisableDownThroughCloudWhileClimbing -= ms;
                this.TimeAutomaticGrabItemDelay -= ms;
                this.TimeMeleeMovement -= ms;
                this.TimeClimbJumpCooldown -= ms;
                this.TimeClimbingCooldown -= ms;
                this.TimeDisableRoll -= ms;
                this.TimeThrowCooldown -= ms;
                this.TimeToggleThrowingModeCooldown -= ms;
                this.TimePostDropClimbAttackCooldown -= ms;

                // While airborne and not climbing or ledge grabbing, the after-landing recharge
                // cooldown is held at TIMEC_TRIGGER_COVER_CHECK_DELAY (50). It only starts
                // counting down on landing, so recharge waits at least 50 after touching down.
                if (m_player.InAir && !m_player.Climbing && !m_player.LedgeGrabbing)
                {
                    this.TimeEnergyRechargeCooldownAfterLanding = TIMEC_TRIGGER_COVER_CHECK_DELAY;
                }
                else
                {
                    this.TimeEnergyRechargeCooldownAfterLanding -= ms;
                }

                // While blocking, the stunt, wall dive and energy recharge cooldowns are frozen.
                // They resume from the same value when the block ends.
                if (m_player.CurrentAction != PlayerAction.Block)
                {
                    // While diving or rolling the stunt cooldown is not decremented here, and the
                    // reset further down holds it at TIMEC_STUNT_COOLDOWN. The full 500 therefore
                    // only starts counting down once the dive or roll has ended.
                    if (!(m_player.Diving | m_player.Rolling))
                    {
                        //Subtract when not triggering action

                        this.TimeStuntCooldown -= ms;
                        // The wall dive cooldown only counts down once the stunt cooldown has run
                        // out. A wall dive cooldown of 300 set together with a fresh stunt
                        // cooldown of 500 clears about 800 after the stunt ends, not 300.
                        if (this.TimeStuntCooldown < 0)
                        {
                            this.TimeWallDiveCooldown -= ms;
                        }
                    }
                    
                    this.TimeEnergyRechargeCooldown -= ms;
                }

                this.TimeDisableDrawWeapon -= ms;
                this.TimeDisableSheatheWeapon -= ms;
                if (m_player.Diving | m_player.Rolling)
                {
                    //Set values equals to cooldown time
                    //This element must go after subtract to give it at least one frame

                    this.TimeStuntCooldown = Player.TimeSequenceValues.TIMEC_STUNT_COOLDOWN;
                }

                // TimeInAir accumulates game time for as long as the player is airborne and drops
                // straight to 0 on any frame on the ground.
                if (m_player.InAir)
                {
                    this.TimeInAir += ms;
                }
                else
                {
                    this.TimeInAir = 0;
                }

                // Only a non-client owner ends a full landing, and only once the player stands on
                // ground it has touched since last being airborne. If the timer is already spent,
                // the flag is cleared without touching CurrentAction. If it runs out in this
                // frame, the player is also put back to Idle and ImportantUpdate is set.
                if (m_player.GameOwner != GameOwnerEnum.Client && m_player.FullLanding && m_player.StandingOnGround && m_player.HaveTouchedGroundSinceLastInAir)
                {
                    if (this.TimeFullLanding <= 0)
                    {
                        m_player.FullLanding = false;
                    }
                    else
                    {
                        this.TimeFullLanding -= ms;
                        if (this.TimeFullLanding <= 0)
                        {
                            m_player.FullLanding = false;
                            m_player.CurrentAction = PlayerAction.Idle;
                            m_player.ImportantUpdate = true;
                        }
                    }
                }

                // Knockback decays at 0.025 per ms, that is 25 per second. A force of 10 reaches
                // zero after 400 ms, and it is clamped so it never goes negative.
                if (this.CurrentKnockbackForce > 0)
                {
                    this.CurrentKnockbackForce -= ms * 0.025f;
                    if (this.CurrentKnockbackForce < 0)
                    {
                        this.CurrentKnockbackForce = 0;
                    }
                }

                // This timer is decremented only while positive, so it stops just at or below
                // zero. Expiry cancels ManualAim only if the player is in the air on that frame;
                // expiring on the ground leaves the action unchanged.
                if (this.TimeManualAimAirDelay > 0)
                {
                    this.TimeManualAimAirDelay -= realMs;
                    if (m_player.InAir)
                    {
                        if (this.TimeManualAimAirDelay <= 0)
                        {
                            if (m_player.CurrentAction == PlayerAction.ManualAim)
                            {
                                m_player.CurrentAction = PlayerAction.Idle;
                            }
                        }
                    }
                }

                // Stopping the sprint is driven only by a non-client owner or by the local player.
                // On expiry the timer is clamped to 0 so the > 0 check stays false, and sprinting
                // ends.
                if ((m_player.GameOwner != GameOwnerEnum.Client || m_player.IsLocal))
                {
                    //Sprint stop is different from the one in crawl roll
                    if (this.TimeTriggerStopSprint > 0)
                    {
                        this.TimeTriggerStopSprint -= ms;
                        if (this.TimeTriggerStopSprint <= 0)
                        {
                            this.TimeTriggerStopSprint = 0;
                            m_player.Sprinting = false;
                        }
                    }
                }
            }
        }
    }
}
