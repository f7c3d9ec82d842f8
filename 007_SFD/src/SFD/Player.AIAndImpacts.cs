/*
 * Drives bot and scripted movement through forced virtual key updates, keeps short-lived impact
 * records so that fall damage can be shared among nearby hits, and holds a grabbing player on a
 * possibly moving ledge. RegisterObjectImpact adds impact records. UpdateRegisteredObjectImpacts
 * ages them and passes each new batch to RegisterFallDamageAmongExistingImpacts.
 * HandleRegisteredObjectImpacts resolves broken objects, and ClearNewRegisteredObjectImpacts rolls
 * back unprocessed ones. On the server, ReceivedClientObjectImpact replays impacts that a local
 * client reported. UpdateAI runs UpdateAutoRunToPosition first, so a bot that is running to a
 * position skips its own logic that tick.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SFDGameScriptInterface;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using WeaponItemType = SFD.Weapons.WeaponItemType;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Input;
using Box2D.XNA;
using SFD.Weapons;
using SFD.Projectiles;
using Microsoft.Xna.Framework.Graphics;
using SFD.Code;
using SFD.Effects;

namespace SFD
{
    public partial class Player
    {
        private const float K_DROP_HOLD_TIME = 400f;

        /// <summary>
        /// Backing flag for IsBot; it is set only through SetIsBot, which, unlike SetBotType, does
        /// not call SyncPlayerMetaData.
        /// </summary>
        private bool m_isBot;
        /// <summary>
        /// Stored bot kind; BotType reports it only while m_isBot is set and reports Fake
        /// otherwise.
        /// </summary>
        private SFDGameScriptInterface.BotType m_botType;
        /// <summary>
        /// Countdown in milliseconds between the Robot bot's key 4 toggles; it is reset to 200, or
        /// to 600 when the current action is MeleeAttack2.
        /// </summary>
        private float m_bot_actionDelay;
        /// <summary>
        /// Counts consecutive ledge-grab updates in which a contact blocked the pull toward the
        /// grab point; reaching 8 drops the grab, and any unblocked or close-enough update resets
        /// it to 0.
        /// </summary>
        private short m_dropLedgeGrabFrames;
        private System.Collections.Generic.HashSet<Box2D.XNA.Fixture> m_disabledFixturesForLedgeGrab;
        private ObjectData m_coverObject;
        private double m_pressTimeKeyInput_K_DROP;
        private bool m_trackTimeKeyInput_K_DROP;
        /// <summary>
        /// Target for automatic horizontal running; UpdateAutoRunToPosition reads its WorldLocation
        /// X, FacingDirection and Enabled flag, and clears Enabled on arrival.
        /// </summary>
        private Player.PlayerRunToPositionData RunToPositionData;
        private double m_lastHandledQueuedKeys;
        private bool m_reloadPrepared;
        private float m_reloadCooldown;
        private BaseEffect m_fireBigEffect;

        /// <summary>
        /// Zeroed on both axes on every update while ledge grabbing, so no walking or falling speed
        /// carries over into the hang.
        /// </summary>
        public Vector2 CurrentSpeed;
        public Vector2 CurrentTargetSpeed;
        /// <summary>
        /// Set to the ledge body's velocity at the grab point while hanging, so the player keeps
        /// the motion of a moving ledge.
        /// </summary>
        public Vector2 AirControlBaseVelocity;

        private Team m_currentTeam;

        public bool DisableJumpWhileHoldingUpKey = false;
        public bool DisableFireWhileHoldingAttackKey = false;

        public const float BODY_CIRCLE_RADIUS_WORLD = 4f;
        public const float BODY_CIRCLE_RADIUS_BOX2D = 0.16f;
        public const float VALID_FEET_CONTACT_TRESHOLD = 0.38f;

        private int m_userIdentifier;
        private GameSFD m_game;
        private GameWorld m_gameWorld;
        private Box2D.XNA.Fixture m_playerFixturePolygon;
        /// <summary>
        /// During ledge grabbing its filter is read so that contacts with bodies on its ignore list
        /// cannot end the grab.
        /// </summary>
        private Box2D.XNA.Fixture m_playerFixtureCircle;
        private Box2D.XNA.Filter m_playerFilterCollision;
        private Box2D.XNA.Filter m_playerFilterNoCollision;
        private Microsoft.Xna.Framework.Graphics.SpriteFont m_font;
        private GameUser m_gameUserCache;

        private const float MANUAL_AIM_SLOW_MODIFIER = 0.5f;
        private const float OVERKILL_DAMAGE_AMOUNT = 150f;
        private const float AUTO_SOLVE_STUCK_IN_GROUND_CONTACT_TIME = 0.5f;

        public const float FIRE_RANK1_TRESHOLD = 22f;
        public const float FIRE_RANK2_TRESHOLD = 46f;

        internal const float JUMP_POWER = 7.55f;
        internal const float DIVE_POWER = 5f;
        internal const float WALK_SPEED = 1.25f;
        internal const float RUN_SPEED = 2.25f;
        internal const float ROLL_SPEED = 2.5f;
        internal const float STAGGER_SPEED = 1.7f;
        internal const float SPRINT_SPEED = 3.5f;
        internal const float MELEE_MOVEMENT_SPEED = 1f;
        internal const float TRIGGER_FULL_LAND_VELOCITY = -11f;
        internal const float TRIGGER_FULL_LAND_KNOCKDOWN_VELOCITY = -13.3f;
        internal const float PLAYER_PLAYER_COLLISION_VELOCITY = 23.1f;
        internal const float PLAYER_PLAYER_COLLISION_FALL_VELOCITY = 10.64f;
        internal const float KICK_POWER = 1f;
        private const float ACCELERATION_PER_MS = 0.02805f;
        private const float JUMP_DAMPENING_Y_VELOCITY = 0.35f;

        internal const float ENERGY_MELEE = 5f;
        private const float ENERGY_BLOCK_AMOUNT = 12f;
        private const float ENERGY_TOTAL_SPRINT_TIME = 3400f;
        private const float ENERGY_RECHARGE_IDLE_TIME = 1700f;
        private const float ENERGY_RECHARGE_RUN_TIME = 3570f;
        private const float ENERGY_DIVE_AMOUNT = 10f;
        private const float ENERGY_ROLL_AMOUNT = 8f;
        private const float ENERGY_JUMP_AMOUNT = 5f;
        private const float ENERGY_SPRINT_JUMP_AMOUNT = 10f;
        private const float ENERGY_REQUIRED_TO_ACTIVE_SPRINT = 0.1f;
        private const float ENERGY_RECHARGE_COOLDOWN = 100f;
        private const float CLIMB_JUMP_COOLDOWN = 800f;
        private const float CLIMB_SPEED_UP = 2f;
        private const float CLIMB_JUMP_SPEED_TOLERANCE = 2f;
        private const float CLIMB_SPEED_DOWN_SLIDE_START = -1.7f;
        private const float CLIMB_SPEED_DOWN_SLIDE_MAX = -7.5f;
        private const float CLIMB_SPEED_DOWN_SLIDE_GRAVITY = -0.02f;
        private const float CLIMB_SPEED_DOWN_SLIDE_BREAK = 0.1f;
        private const float CLIMB_SPEED_HORIZONTAL = 1.5f;

        private const float HIP_FIRE_BODY_RECOIL_DISTANCE = 0.1f;
        private const float RELATIVE_SPEED_THRESHOLD = 3f;
        private const float DIVE_START_ROTATION = 0.35f;
        private const float DIVE_ROTATION_SPEED = 0.00085000007f;

        internal const float AIM_SPEED_INCREASE = 0.00034f;
        internal const float AIM_SPEED_START = 0.0055f;
        internal const float MAX_AIM_SPEED = 0.136f;
        /// <summary>
        /// Together with MAX_AIM_ANGLE this is ±π/2, so the aim range spans a half turn.
        /// </summary>
        internal const float MIN_AIM_ANGLE = -1.5707964f;
        internal const float MAX_AIM_ANGLE = 1.5707964f;
        internal const float AIM_STEP = 0.006f;

        internal const float THROW_DEFAULT_POWER = 9f;
        internal const float THROW_DEFAULT_EXTRA_UP_POWER = 3.5f;
        internal const float THROW_DEFAULT_EXTRA_UP_POWER_THROWING_MODE = 2.8f;

        public const float KICK_PLAYER_DAMAGE = 3f;
        public const float KICK_OBJECT_IMPACT_DAMAGE = 5f;
        public const float DIVE_OBJECT_IMPACT_DAMAGE = 5f;

        internal const float WALL_THRESHOLD = 0.65f;
        private const float AUTO_RELOAD_COOLDOWN = 500f;
        private const float POST_FIRE_RELOAD_COOLDOWN = 1000f;
        private const float EXPLOSION_RESISTANCE_MODIFIER = 0.5f;
        private const float MULTIPLE_ANTI_KICKING_TIME = 300f;

        public const int SUB_ANIMATIONS = 4;
        public const float OWN_SLOWMOTION_FACTOR = 0.75f;
        public const float OWN_SLOWMOTION_PROJECTILE_FACTOR = 0.5f;
        private const float MELEE_1_COOLDOWN = 450f;
        internal const byte WALL_DIVING_COUNT_MAX_VALUE = 7;
        internal const byte CLIMB_DROP_COUNT_MAX_VALUE = 3;

        private bool m_isDisposed;
        private bool m_gibNextUpdate;
        private bool m_explodeNextUpdate;
        private float m_ignoreStandingOnBodyVelocityTimer;
        private bool m_canLedgeGrabBeforeBox2DStep;
        private float m_currentActionTimeBeforeBox2DAction;
        private bool m_disableRectTemporarily;
        private List<Projectile> m_projectileMissed;
        private bool m_abortReloading;
        private GenericClassPool<NetMessage.ProjectileUpdate.Data> m_writeProjUpdateDataPool;
        private RWeapon.BeforeCreateProjectileArgs m_BeforeCreateProjectileArgs;
        private bool m_checkDeathLedgeAfterBounce;
        private float m_checkDeathLedgeLastTimestamp;

        internal ushort ForceClientMovementStateIgnored;
        internal ushort ForceServerMovementStateIgnored;

        private bool m_prevStateFullLandingOnGround;
        private bool[] m_prevStatesOnUpdate;
        private float m_lastStuckInFallingTime;
        private float m_nextMolotovSpawnTime;

        private int m_repositionToCloudCounterOldCounter;
        private int m_repositionToCloudCounter;

        private Box2D.XNA.Fixture m_climbLastLadderCloud;
        private Box2D.XNA.Fixture m_climbLastLadderTop;
        private Box2D.XNA.Fixture m_climbLastLadderBot;

        private WorldContactListener m_worldContactListener;
        private Box2D.XNA.RayCastInput[] m_rayCastInputs;

        private bool m_checkThrowableDisarmIsQueued;
        private bool m_checkThrowableDisarmThrowableIsActivated;
        private float m_overkillDamageTaken;
        private float m_lastLowerFireRankGameTime;
        private float m_closestActivateableObjectCacheTime;
        private ObjectData m_closestActivateableObjectCacheObject;
        private float m_timeSinceLastJump;
        private float m_currentFlashTime;
        private SubAnimationFrameEvent m_subAnimationFrameEvent;
        private int m_lastDirectionX;
        private SubAnimationPlayer m_tailSubAnimation;
        private SubAnimationPlayer[] m_subAnimations;
        private short m_subAnimationsLength;
        private Animation m_currentAnimation;
        private PlayerAction m_currentAnimationPlayerAction;
        private int m_chatIconFrame;
        private float m_chatIconTimer;
        private bool m_forceHardAubAnimationReset;
        private bool m_softUpdate;
        private IPlayerUpperAnimationOverride m_animationUpperOverride;
        private IPlayerUpperAnimationOverride m_animationUpperOverrideLastValue;

        private PlayerMovement m_movement;
        private bool m_clientMustInitiateMovement;

        private float m_meleeHit1Delay;
        private float m_meleeHit1Cooldown;
        internal float PreparingHipFire;
        private bool m_isBackToHipFire;
        private PlayerAction m_currentAction;
        private bool StandingOnGroundBox2DStep;

        //Bot AI
        public void UpdateAutoRunToPosition()
        {
            // A human player with input enabled cancels any pending run-to, so scripted running
            // never competes with live input; bots keep the run-to even when input is enabled.
            if (!IsBot && this.IsInputEnabled)
            {
                this.RunToPositionData.Enabled = false;
            }
            // Movement is only along X and stops within 8 world units. For example, target X 100
            // at X 80 gives distance 20, so key 2 is released and key 3 pressed; target X 95 at X
            // 90 gives 5 and ends the run.
            if (this.RunToPositionData.Enabled)
            {
                float distanceX = this.RunToPositionData.WorldLocation.X - this.Position.X;
                if (System.Math.Abs(distanceX) > 8f)
                {
                    // Key 2 is pressed for a target on the negative X side and key 3 for the
                    // positive side; the opposite key is released first so both are never held
                    // together.
                    if (distanceX < 0f)
                    {
                        this.HandlePlayerKeyUpdate(3, false, Player.PlayerInputType.Forced, false);
                        this.HandlePlayerKeyUpdate(2, true, Player.PlayerInputType.Forced, false);
                    }
                    else
                    {
                        this.HandlePlayerKeyUpdate(2, false, Player.PlayerInputType.Forced, false);
                        this.HandlePlayerKeyUpdate(3, true, Player.PlayerInputType.Forced, false);
                    }
                    // Sprinting is forced off on every update while moving, so run-to always
                    // approaches without sprinting.
                    this.Sprinting = false;
                }
                else
                {
                    this.HandlePlayerKeyUpdate(2, false, Player.PlayerInputType.Forced, false);
                    this.HandlePlayerKeyUpdate(3, false, Player.PlayerInputType.Forced, false);
                    // On arrival the facing comes from the data: a FacingDirection of 1 gives 1,
                    // and any other value gives -1.
                    this.LastDirectionX = ((this.RunToPositionData.FacingDirection != 1) ? -1 : 1);
                    this.RunToPositionData.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Run-to-position goes first and, while it stays enabled, blocks the bot logic below, so
        /// scripted movement overrides a bot's own choices. totalMs is subtracted from
        /// m_bot_actionDelay, so it acts as elapsed milliseconds.
        /// </summary>
        public void UpdateAI(float totalMs)
        {
            if (this.GameOwner == GameOwnerEnum.Client)
            {
                throw new Exception("Client musn't call UpdateAI");
            }
            this.UpdateAutoRunToPosition();
            if (this.IsBot && !this.RunToPositionData.Enabled)
            {
                // A removed or dead bot runs neither branch below, so its virtual keys are left as
                // they were.
                if (!this.IsRemoved && !this.IsDead)
                {
                    // Only the Robot type gets behaviour here; every other bot type falls through
                    // to ReleaseAllVirtualKeys and stands idle.
                    if (this.BotType == SFDGameScriptInterface.BotType.Robot)
                    {
                        Player player = null;
                        float closestDistanceX = 0f;
                        // Picks the living non-bot player nearest by horizontal distance only,
                        // ignoring height; on a tie the earlier player in the list is kept,
                        // because the comparison is strict.
                        for (int i = 0; i < this.GameWorld.Players.Count; i++)
                        {
                            if (!this.GameWorld.Players[i].IsBot && !this.GameWorld.Players[i].IsDead)
                            {
                                float distanceX = this.GameWorld.Players[i].Position.X - this.Position.X;
                                if (player == null || System.Math.Abs(distanceX) < System.Math.Abs(closestDistanceX))
                                {
                                    player = this.GameWorld.Players[i];
                                    closestDistanceX = distanceX;
                                }
                            }
                        }
                        if (player != null)
                        {
                            // Beyond 16 units the bot walks toward the target. Within 16 it first
                            // turns if the target is more than 4 units behind its facing;
                            // otherwise it stands and acts. For example, a target at -10 while
                            // facing 1 presses key 2 and returns.
                            if (closestDistanceX < -16f)
                            {
                                this.HandlePlayerKeyUpdate(3, false, Player.PlayerInputType.Forced, false);
                                this.HandlePlayerKeyUpdate(2, true, Player.PlayerInputType.Forced, false);
                            }
                            else if (closestDistanceX > 16f)
                            {
                                this.HandlePlayerKeyUpdate(2, false, Player.PlayerInputType.Forced, false);
                                this.HandlePlayerKeyUpdate(3, true, Player.PlayerInputType.Forced, false);
                            }
                            else if (closestDistanceX < -4f && this.LastDirectionX == 1)
                            {
                                // Returns early so only this key changes; Sprinting is not reset
                                // on this tick.
                                this.HandlePlayerKeyUpdate(2, true, Player.PlayerInputType.Forced, false);
                                return;
                            }
                            else if (closestDistanceX > 4f && this.LastDirectionX == -1)
                            {
                                this.HandlePlayerKeyUpdate(3, true, Player.PlayerInputType.Forced, false);
                                return;
                            }
                            else
                            {
                                this.HandlePlayerKeyUpdate(2, false, Player.PlayerInputType.Forced, false);
                                this.HandlePlayerKeyUpdate(3, false, Player.PlayerInputType.Forced, false);
                                // While standing in range, the bot toggles key 4 each time the
                                // delay runs out, pressing it on one expiry and releasing it on
                                // the next.
                                this.m_bot_actionDelay -= totalMs;
                                if (this.m_bot_actionDelay <= 0f)
                                {
                                    if (this.VirtualKeyboard.PressingKey(4, false))
                                    {
                                        this.HandlePlayerKeyUpdate(4, false, Player.PlayerInputType.Forced, false);
                                    }
                                    else
                                    {
                                        this.HandlePlayerKeyUpdate(4, true, Player.PlayerInputType.Forced, false);
                                    }
                                    // Toggles are 200 ms apart normally and 600 ms apart when the
                                    // current action is MeleeAttack2.
                                    this.m_bot_actionDelay = 200f;
                                    if (this.CurrentAction == PlayerAction.MeleeAttack2)
                                    {
                                        this.m_bot_actionDelay = 600f;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With no living non-bot target, all three keys the Robot uses are
                            // released.
                            this.HandlePlayerKeyUpdate(2, false, Player.PlayerInputType.Forced, false);
                            this.HandlePlayerKeyUpdate(3, false, Player.PlayerInputType.Forced, false);
                            this.HandlePlayerKeyUpdate(4, false, Player.PlayerInputType.Forced, false);
                        }
                        this.Sprinting = false;
                        return;
                    }
                    // Every non-Robot bot gets all virtual keys released each tick.
                    this.ReleaseAllVirtualKeys();
                }
            }
        }

        public bool IsBot
        {
            get
            {
                return this.m_isBot;
            }
        }

        public void SetIsBot(bool value)
        {
            this.m_isBot = value;
        }

        public SFDGameScriptInterface.BotType BotType
        {
            get
            {
                // Non-bots always report Fake, whatever m_botType holds, so a type set on a human
                // only shows after SetIsBot(true).
                if (!this.IsBot)
                {
                    return SFDGameScriptInterface.BotType.Fake;
                }
                return this.m_botType;
            }
        }

        public void SetBotType(SFDGameScriptInterface.BotType botType)
        {
            // SyncPlayerMetaData runs only on an actual change, so repeated calls with the same
            // type do nothing.
            if (this.m_botType != botType)
            {
                this.m_botType = botType;
                this.SyncPlayerMetaData();
            }
        }

        /// <summary>
        /// Undoes the predicted object damage of unprocessed impacts by restoring each one's
        /// pre-impact health, then empties the whole list, new and old records alike. On a client,
        /// clearIgnoredBodiesFromImpacts also lifts the body ignore for those objects.
        /// </summary>
        private void ClearNewRegisteredObjectImpacts(bool clearIgnoredBodiesFromImpacts = false)
        {
            if (this.m_registeredObjectImpacts.Count > 0)
            {
                Player.ObjectImpactData objectImpactData = null;
                for (int i = this.m_registeredObjectImpacts.Count - 1; i >= 0; i--)
                {
                    objectImpactData = this.m_registeredObjectImpacts[i];
                    if (objectImpactData.IsNew)
                    {
                        objectImpactData.ObjectData.Health.CurrentValue = objectImpactData.ObjectHealthBefore;
                        if (this.GameOwner == GameOwnerEnum.Client && clearIgnoredBodiesFromImpacts)
                        {
                            this.StopIgnoreBodyID(objectImpactData.ObjectData.BodyID);
                        }
                    }
                }
                this.m_registeredObjectImpacts.Clear();
            }
        }

        /// <summary>
        /// On non-client owners, destroys each impacted object whose health is empty and that is
        /// not already terminating. The player then gets the post-impact velocity of the last such
        /// record in list order. Clients skip the destroy but still take that velocity, so local
        /// motion stays in step.
        /// </summary>
        private void HandleRegisteredObjectImpacts()
        {
            if (this.m_registeredObjectImpacts.Count > 0)
            {
                Player.ObjectImpactData objectImpactData = null;
                Microsoft.Xna.Framework.Vector2? velocityAfterImpact = null;
                for (int i = 0; i < this.m_registeredObjectImpacts.Count; i++)
                {
                    objectImpactData = this.m_registeredObjectImpacts[i];
                    if (!objectImpactData.ObjectData.IsDisposed && objectImpactData.ObjectData.Health.IsEmpty && !objectImpactData.ObjectData.TerminationInitiated)
                    {
                        if (this.GameOwner != GameOwnerEnum.Client)
                        {
                            objectImpactData.ObjectData.Destroy();
                        }
                        velocityAfterImpact = new Microsoft.Xna.Framework.Vector2?(objectImpactData.PlayerVelocityAfter);
                    }
                }
                // Velocity changes only when at least one object broke; a hit that leaves every
                // object standing keeps the physics result.
                if (!this.IsRemoved && velocityAfterImpact != null)
                {
                    this.WorldBody.SetLinearVelocity(velocityAfterImpact.Value);
                }
            }
        }

        /// <summary>
        /// Ages every record by ms and drops disposed or expired ones. Records seen for the first
        /// time are flagged as old and batched, so each impact enters fall-damage sharing exactly
        /// once.
        /// </summary>
        private void UpdateRegisteredObjectImpacts(float ms)
        {
            if (this.m_registeredObjectImpacts.Count > 0)
            {
                float maxPlayerDamage = 0f;
                System.Collections.Generic.List<Player.ObjectImpactData> newImpacts = null;
                Player.ObjectImpactData objectImpactData = null;
                Microsoft.Xna.Framework.Vector2 impactBox2DPosition = Vector2.Zero;
                // Backward iteration keeps RemoveAt from skipping elements; a new record that
                // expires in the same pass is still counted in the batch.
                for (int i = this.m_registeredObjectImpacts.Count - 1; i >= 0; i--)
                {
                    objectImpactData = this.m_registeredObjectImpacts[i];
                    if (objectImpactData.IsNew)
                    {
                        objectImpactData.IsNew = false;
                        if (newImpacts == null)
                        {
                            newImpacts = new System.Collections.Generic.List<Player.ObjectImpactData>();
                        }
                        newImpacts.Add(objectImpactData);
                        // The batch uses the largest player damage, not the sum, and the averaged
                        // position. For example, new impacts at (1,2) and (3,4) with damages 6 and
                        // 9 register 9 at (2,3).
                        maxPlayerDamage = System.Math.Max(maxPlayerDamage, objectImpactData.PlayerDamage);
                        impactBox2DPosition += objectImpactData.PlayerBox2DPosition;
                    }
                    objectImpactData.LifeTimeLeft -= ms;
                    if (objectImpactData.ObjectData.IsDisposed || objectImpactData.LifeTimeLeft <= 0f)
                    {
                        this.m_registeredObjectImpacts.RemoveAt(i);
                    }
                }
                if (newImpacts != null)
                {
                    impactBox2DPosition /= (float)newImpacts.Count;
                    this.RegisterFallDamageAmongExistingImpacts(maxPlayerDamage, impactBox2DPosition, newImpacts);
                }
            }
        }

        /// <summary>
        /// Charges fall damage only beyond what nearby earlier impacts already recorded, so hitting
        /// several objects in one fall does not stack damage. Non-local clients stop here. A local
        /// client reports the new impacts to the server and continues, but only non-client owners
        /// apply the damage.
        /// </summary>
        private void RegisterFallDamageAmongExistingImpacts(float playerFallDamage, Microsoft.Xna.Framework.Vector2 fallDamageBox2DPosition, System.Collections.Generic.List<Player.ObjectImpactData> newImpacts)
        {
            if (this.GameOwner == GameOwnerEnum.Client)
            {
                if (!this.IsLocal)
                {
                    return;
                }
                NetMessage.SyncPlayerObjectImpact.Data data = default(NetMessage.SyncPlayerObjectImpact.Data);
                data.PlayerID = this.GetID();
                data.ObjectImpacts = newImpacts;
                this.m_game.Client.SendMessage(MessageType.SyncPlayerObjectImpact, data);
            }
            float fallDamageToTake = playerFallDamage;
            // Records in newImpacts take the full damage. Earlier records within
            // FALL_DAMAGE_TRESHOLD_RADIUS of the batch position are raised to it. For example,
            // damage 20 near a record holding 12 raises it to 20 and leaves 8 to take; a nearby
            // record already at 25 makes it 0.
            for (int i = 0; i < this.m_registeredObjectImpacts.Count; i++)
            {
                Player.ObjectImpactData objectImpactData = this.m_registeredObjectImpacts[i];
                // When newImpacts is null, every record counts as an earlier impact.
                if (newImpacts == null || !newImpacts.Contains(objectImpactData))
                {
                    if (SFDMath.CalcSafeLength(objectImpactData.PlayerBox2DPosition - fallDamageBox2DPosition) <= this.FALL_DAMAGE_TRESHOLD_RADIUS)
                    {
                        float additionalDamage = playerFallDamage - objectImpactData.PlayerDamage;
                        if (additionalDamage > 0f)
                        {
                            objectImpactData.PlayerDamage += additionalDamage;
                            // With several nearby records the smallest excess wins, so the player
                            // takes at most what the best-covered earlier impact has not already
                            // charged.
                            fallDamageToTake = System.Math.Min(additionalDamage, fallDamageToTake);
                        }
                        else
                        {
                            fallDamageToTake = 0f;
                        }
                    }
                }
                else
                {
                    objectImpactData.PlayerDamage = playerFallDamage;
                }
            }
            if (fallDamageToTake > 0f)
            {
                if (this.GameOwner != GameOwnerEnum.Client)
                {
                    this.TakeFallDamage(fallDamageToTake);
                }
                // Any remaining fall damage, even when a client only predicts it, blocks
                // recovering from the fall.
                this.CanRecoverFromFall = false;
            }
        }

        /// <summary>
        /// Server replay of impacts sent in a SyncPlayerObjectImpact message, matched by object ID
        /// against the server's own records. Unknown ones are adopted and applied in full, and
        /// known ones add only damage beyond what was already applied. The batch then goes through
        /// RegisterFallDamageAmongExistingImpacts.
        /// </summary>
        public void ReceivedClientObjectImpact(System.Collections.Generic.List<Player.ObjectImpactData> clientObjectImpactDatas)
        {
            if (this.GameOwner != GameOwnerEnum.Server)
            {
                throw new System.Exception("Only the server is allowed to call Player.ReceivedClientObjectImpact()");
            }
            System.Collections.Generic.List<Player.ObjectImpactData> newImpacts = null;
            int impactCount = 0;
            Microsoft.Xna.Framework.Vector2 impactBox2DPosition = Vector2.Zero;
            float maxPlayerDamage = 0f;
            for (int i = 0; i < clientObjectImpactDatas.Count; i++)
            {
                Player.ObjectImpactData objectImpactData = clientObjectImpactDatas[i];
                // The client's own view that the object broke, used below to finish off an object
                // the server left with little health.
                bool objectDestroyed = objectImpactData.ObjectHealthAfter <= 0f;
                Player.ObjectImpactData objectImpact = this.GetObjectImpact(objectImpactData.ObjectID);
                if (objectImpact == null)
                {
                    objectImpact = objectImpactData;
                    // The client's record object is adopted, with its ObjectData resolved locally
                    // by ID; reports for missing or disposed objects are dropped.
                    objectImpact.ObjectData = this.GameWorld.GetObjectDataByID(objectImpact.ObjectID);
                    if (objectImpact.ObjectData != null && !objectImpact.ObjectData.IsDisposed)
                    {
                        if (!objectImpact.ObjectData.IsPlayer)
                        {
                            if (newImpacts == null)
                            {
                                newImpacts = new System.Collections.Generic.List<Player.ObjectImpactData>();
                            }
                            newImpacts.Add(objectImpact);
                            impactCount++;
                            impactBox2DPosition += objectImpact.PlayerBox2DPosition;
                            maxPlayerDamage = System.Math.Max(objectImpact.PlayerDamage, maxPlayerDamage);
                            objectImpact.IsNew = false;
                            objectImpact.Timestamp = this.GameWorld.ElapsedTotalTime;
                            // Lifetime is twice the average round trip plus 200 ms, capped at 500
                            // ms. For example, a 100 ms round trip gives 400 ms, while 200 ms
                            // gives 600, clipped to 500.
                            objectImpact.LifeTimeLeft = System.Math.Min(this.GetAverageRoundtripTime() * 2f + 200f, 500f);
                            // Server-side health before and after replace the client's values, so
                            // later rollbacks and checks use server state.
                            objectImpact.ObjectHealthBefore = objectImpact.ObjectData.Health.CurrentValue;
                            objectImpact.ObjectData.TakePlayerImpactDamage(objectImpact.ObjectDamage);
                            objectImpact.ObjectHealthAfter = objectImpact.ObjectData.Health.CurrentValue;
                            if (objectImpact.ObjectData.Health.CurrentValue <= 0f)
                            {
                                objectImpact.ObjectData.Destroy();
                                this.WorldBody.SetLinearVelocity(objectImpact.PlayerVelocityAfter);
                            }
                            else if (objectDestroyed)
                            {
                                if (objectImpact.ObjectData.Health.CurrentValue <= 5f)
                                {
                                    objectImpact.ObjectData.TakePlayerImpactDamage(5f);
                                }
                                if (objectImpact.ObjectData.Health.CurrentValue <= 0f)
                                {
                                    objectImpact.ObjectData.Destroy();
                                    this.WorldBody.SetLinearVelocity(objectImpact.PlayerVelocityAfter);
                                }
                            }
                            // The post-impact velocity is applied whether or not the object broke,
                            // and the record is stored so later reports for this ID take the
                            // existing-record path.
                            this.WorldBody.SetLinearVelocity(objectImpact.PlayerVelocityAfter);
                            this.m_registeredObjectImpacts.Add(objectImpact);
                        }
                        else
                        {
                            if (newImpacts == null)
                            {
                                newImpacts = new System.Collections.Generic.List<Player.ObjectImpactData>();
                            }
                            newImpacts.Add(objectImpact);
                            impactCount++;
                            impactBox2DPosition += objectImpact.PlayerBox2DPosition;
                            maxPlayerDamage = System.Math.Max(objectImpact.PlayerDamage, maxPlayerDamage);
                            objectImpact.IsNew = false;
                            objectImpact.Timestamp = this.GameWorld.ElapsedTotalTime;
                            objectImpact.LifeTimeLeft = System.Math.Min(this.GetAverageRoundtripTime() * 2f + 200f, 500f);
                            // For player impacts, RegisterPlayerImpact stores the other player's
                            // velocity X and Y in the health fields, so they are read back here as
                            // that player's fall velocity.
                            Microsoft.Xna.Framework.Vector2 fallSpeed = new Microsoft.Xna.Framework.Vector2(objectImpact.ObjectHealthBefore, objectImpact.ObjectHealthAfter);
                            this.WorldBody.SetLinearVelocity(objectImpact.PlayerVelocityAfter);
                            // The other player is knocked into a fall at that velocity and takes
                            // the reported player damage.
                            Player player = (Player)objectImpact.ObjectData.InternalData;
                            player.FallWithSpeed(fallSpeed);
                            player.TakeFallDamage(objectImpact.PlayerDamage);
                        }
                    }
                }
                else if (!objectImpact.ObjectData.IsDisposed)
                {
                    if (!objectImpact.ObjectData.IsPlayer)
                    {
                        impactCount++;
                        impactBox2DPosition += objectImpact.PlayerBox2DPosition;
                        maxPlayerDamage = System.Math.Max(maxPlayerDamage, objectImpact.PlayerDamage);
                        // Only the excess over the damage already applied is dealt: stored 10 and
                        // reported 15 deals 5. A report of 10 or less deals nothing but still
                        // counts toward fall-damage sharing.
                        float additionalObjectDamage = objectImpactData.ObjectDamage - objectImpact.ObjectDamage;
                        if (additionalObjectDamage > 0f)
                        {
                            objectImpact.ObjectDamage += additionalObjectDamage;
                            objectImpact.ObjectData.TakePlayerImpactDamage(additionalObjectDamage);
                            objectImpact.ObjectHealthAfter = objectImpact.ObjectData.Health.CurrentValue;
                            if (objectImpact.ObjectData.Health.CurrentValue <= 0f)
                            {
                                objectImpact.ObjectData.Destroy();
                                this.WorldBody.SetLinearVelocity(objectImpact.PlayerVelocityAfter);
                            }
                            else if (objectDestroyed)
                            {
                                if (objectImpact.ObjectData.Health.CurrentValue <= 5f)
                                {
                                    objectImpact.ObjectData.TakePlayerImpactDamage(5f);
                                }
                                if (objectImpact.ObjectData.Health.CurrentValue <= 0f)
                                {
                                    objectImpact.ObjectData.Destroy();
                                    this.WorldBody.SetLinearVelocity(objectImpact.PlayerVelocityAfter);
                                }
                            }
                        }
                    }
                    else
                    {
                        impactCount++;
                        impactBox2DPosition += objectImpact.PlayerBox2DPosition;
                        maxPlayerDamage = System.Math.Max(maxPlayerDamage, objectImpact.PlayerDamage);
                    }
                }
            }
            // maxPlayerDamage can only be positive after at least one counted impact, so
            // impactCount is never zero in this division.
            if (maxPlayerDamage > 0f)
            {
                impactBox2DPosition /= (float)impactCount;
                this.RegisterFallDamageAmongExistingImpacts(maxPlayerDamage, impactBox2DPosition, newImpacts);
            }
        }

        /// <summary>
        /// Reuses the object-impact record for a player hit: no object damage, and the other
        /// player's post-impact velocity packed into the two health fields, which
        /// ReceivedClientObjectImpact unpacks as a fall velocity.
        /// </summary>
        public void RegisterPlayerImpact(Player otherPlayer, float playerDamage, Microsoft.Xna.Framework.Vector2 otherPlrLinearVelocityAfter, Microsoft.Xna.Framework.Vector2 plrLinearVelocityAfter, Microsoft.Xna.Framework.Vector2 plrBox2DPosition)
        {
            this.RegisterObjectImpact(otherPlayer.ObjectData, 0f, otherPlrLinearVelocityAfter.X, otherPlrLinearVelocityAfter.Y, playerDamage, plrLinearVelocityAfter, plrBox2DPosition);
        }

        /// <summary>
        /// Keeps only the first impact per object ID: while a record for that object lives, further
        /// calls are ignored, so repeated contact frames cannot register more damage. New records
        /// start flagged IsNew so that UpdateRegisteredObjectImpacts batches them.
        /// </summary>
        public void RegisterObjectImpact(ObjectData otherObject, float objectDamage, float objectHealthBeforeImpact, float objectHealthAfterImpact, float playerDamage, Microsoft.Xna.Framework.Vector2 plrLinearVelocityAfter, Microsoft.Xna.Framework.Vector2 plrBox2DPosition)
        {
            Player.ObjectImpactData objectImpact = this.GetObjectImpact(otherObject.ObjectID);
            if (objectImpact == null)
            {
                objectImpact = new Player.ObjectImpactData();
                objectImpact.IsNew = true;
                objectImpact.Timestamp = this.GameWorld.ElapsedTotalTime;
                // Same lifetime rule the server uses: twice the average round trip plus 200 ms, at
                // most 500 ms.
                objectImpact.LifeTimeLeft = System.Math.Min(this.GetAverageRoundtripTime() * 2f + 200f, 500f);
                objectImpact.ObjectID = otherObject.ObjectID;
                objectImpact.ObjectData = otherObject;
                objectImpact.ObjectHealthAfter = objectHealthAfterImpact;
                objectImpact.ObjectHealthBefore = objectHealthBeforeImpact;
                objectImpact.ObjectDamage = objectDamage;
                objectImpact.PlayerDamage = playerDamage;
                objectImpact.PlayerVelocityAfter = plrLinearVelocityAfter;
                objectImpact.PlayerBox2DPosition = plrBox2DPosition;
                this.m_registeredObjectImpacts.Add(objectImpact);
            }
        }

        /// <summary>
        /// Linear search that returns the first record with the ID, or null when none matches or
        /// the list is empty.
        /// </summary>
        public Player.ObjectImpactData GetObjectImpact(int objectID)
        {
            if (this.m_registeredObjectImpacts.Count > 0)
            {
                for (int i = 0; i < this.m_registeredObjectImpacts.Count; i++)
                {
                    if (this.m_registeredObjectImpacts[i].ObjectID == objectID)
                    {
                        return this.m_registeredObjectImpacts[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Keeps a ledge-grabbing player pinned to the grabbed vertex of a possibly moving body by
        /// steering velocity toward the grab point each update. Only a non-client owner or the
        /// local client may end the grab; remote client copies never clear it here.
        /// </summary>
        private void UpdateLedgeGrabPosition(bool allowSnapToPosition, Microsoft.Xna.Framework.Vector2 gravityLineNormal)
        {
            if (this.LedgeGrabbing && !this.IsRemoved)
            {
                // A disposed ledge object or standing on ground ends the grab for the owner; other
                // copies simply skip this update.
                if (this.LedgeGrabData.ObjectData.IsDisposed || this.StandingOnGround)
                {
                    if (this.GameOwner != GameOwnerEnum.Client || this.IsLocal)
                    {
                        this.ClearLedgeGrab();
                    }
                    return;
                }
                if (this.GameOwner != GameOwnerEnum.Client || this.IsLocal)
                {
                    PlayerContact contact = null;
                    int bodyID = 0;
                    Box2D.XNA.Filter circleFilter;
                    this.m_playerFixtureCircle.GetFilterData(out circleFilter);
                    // A circle contact whose normal aligns with gravityLineNormal by more than
                    // 0.73 ends the grab, unless its body is on the circle fixture's ignore list.
                    for (int i = 0; i < this.Contacts.ContactsCount; i++)
                    {
                        contact = this.Contacts.Contacts[i];
                        bodyID = contact.Fixture.GetBody().BodyID;
                        if (circleFilter.bodyIDToIgnore == null || !circleFilter.bodyIDToIgnore.ContainsKey(bodyID))
                        {
                            if (contact.IsCircle && Vector2.Dot(gravityLineNormal, contact.N) > 0.73f)
                            {
                                this.ClearLedgeGrab();
                                return;
                            }
                        }
                    }
                }
                this.CurrentSpeed.X = 0f;
                this.CurrentSpeed.Y = 0f;
                // The grab point lies 5 world units opposite the facing and 4 units down from the
                // vertex. The offset is converted to Box2D units and rotated by the ledge angle.
                Vector2 grabOffset = this.GetLedgeGrabOffset();
                grabOffset = Converter.WorldToBox2D(grabOffset);
                float grabAngle = this.GetLedgeGrabAngle();
                SFDMath.RotatePosition(ref grabOffset, grabAngle, out grabOffset);
                Vector2 ledgeVelocity = this.LedgeGrabData.Body.GetLinearVelocityFromLocalPoint(this.LedgeGrabData.LocalVertexPoint);
                Vector2 toGrabPosition = this.LedgeGrabData.WorldVertexPoint + grabOffset - this.WorldBody.GetPosition();
                float distance = toGrabPosition.Length();
                // When snapping is allowed and the body is more than 0.04 Box2D units off, it is
                // teleported. Otherwise, a gap larger than 4 world units while touching something
                // checks whether any contact normal points against the pull.
                if (allowSnapToPosition && distance > 0.04)
                {
                    this.WorldBody.SetTransform(this.WorldBody.GetPosition() + toGrabPosition, 0f);
                }
                else if (this.Contacts.ContactsCount > 0 && distance > Converter.WorldToBox2D(4f))
                {
                    bool blocked = false;
                    Vector2 direction = Vector2.Normalize(toGrabPosition);
                    for (int i = 0; i < this.Contacts.ContactsCount; i++)
                    {
                        if (Vector2.Dot(this.Contacts.Contacts[i].N, direction) < 0f)
                        {
                            blocked = true;
                            break;
                        }
                    }
                    if (blocked)
                    {
                        this.m_dropLedgeGrabFrames++;
                        // Eight consecutive blocked updates drop the grab, so a player wedged
                        // against geometry lets go instead of pulling forever.
                        if (this.m_dropLedgeGrabFrames >= 8)
                        {
                            this.ClearLedgeGrab();
                            return;
                        }
                    }
                    else
                    {
                        this.m_dropLedgeGrabFrames = 0;
                    }
                }
                else
                {
                    this.m_dropLedgeGrabFrames = 0;
                }
                // Velocity matches the ledge's own motion plus a correction of ten times the
                // remaining gap; for example, a gap of 0.05 adds 0.5 along it.
                this.WorldBody.SetLinearVelocity(ledgeVelocity + toGrabPosition * 10f);
                this.AirControlBaseVelocity = ledgeVelocity;
                Vector2 grabDirection = new Vector2((float)System.Math.Cos((double)grabAngle), (float)System.Math.Sin((double)grabAngle));
                float gravityDot = Vector2.Dot(gravityLineNormal, grabDirection);
                // If the grab direction tilts too close to the gravity line, the owner releases
                // the grab, and remote copies skip the force below.
                if (System.Math.Abs(gravityDot) > 0.73f)
                {
                    if (this.GameOwner != GameOwnerEnum.Client || this.IsLocal)
                    {
                        this.ClearLedgeGrab();
                        return;
                    }
                }
                else
                {
                    // The ledge body is pushed along gravityLineNormal at the player's position
                    // with ten times the lighter of the two masses; for example, masses 2 and 0.5
                    // give a force of 5.
                    float force = System.Math.Min(this.WorldBody.GetMass() * 10f, this.LedgeGrabData.Body.GetMass() * 10f);
                    this.LedgeGrabData.Body.ApplyForce(gravityLineNormal * force, this.WorldBody.GetPosition());
                }
            }
        }

        /// <summary>
        /// Turns the grabbed vertex normal, rotated by the ledge body's angle, into an angle with
        /// Atan2, then subtracts π when facing 1. Without a fixture shape the normal is UnitX, and
        /// without a body no rotation is applied. For example, a normal of (1,0) gives 0, or -π
        /// when facing 1.
        /// </summary>
        private float GetLedgeGrabAngle()
        {
            Vector2 normal = (this.LedgeGrabData.FixtureShape != null) ? this.LedgeGrabData.FixtureShape.GetNormalsForVertex((int)this.LedgeGrabData.VertexIndex)[(int)this.LedgeGrabData.VertexNormalIndex] : Vector2.UnitX;
            SFDMath.RotatePosition(ref normal, (this.LedgeGrabData.Body != null) ? this.LedgeGrabData.Body.GetAngle() : 0f, out normal);
            float angle = (float)System.Math.Atan2((double)normal.Y, (double)normal.X);
            if (this.LastDirectionX == 1)
            {
                angle -= 3.1415927f;
            }
            return angle;
        }

        /// <summary>
        /// Facing 1 gives (-5,-4) and facing -1 gives (5,-4), so the grab point always sits behind
        /// the facing and below the vertex.
        /// </summary>
        private Vector2 GetLedgeGrabOffset()
        {
            return new Vector2(-(float)this.LastDirectionX * 5f, -4f);
        }

        private bool m_haveTouchedGroundSinceLastInAir;
        private bool m_havePerformedJumpAttack;
        private byte m_wallDivingCount;
        private byte m_climbDropCount;
        private float m_rollTime;
        private bool ExitingThrowingMode;
        private bool m_staggeringExtendedCheckPerformed;
        private bool m_climbingClient;
        private float m_chatActiveTime;
        private bool m_meleeWeaponBroken;
        private bool[] m_states;

        private int m_lastCaughtByPlayerId;
        private Player m_lastCaughtByPlayer;

        private int m_lastRocketRideProjectileWorldId;
        private SFD.Projectiles.Projectile m_lastRocketRideProjectile;

        private Player.FireSequenceValues m_fireSequence;
        private bool m_autoReloadWeapon;
        private Player.TimeSequenceValues m_timeSequence;

        private SFD.Weapons.RWeapon m_currentHandgunWeapon;
        private SFD.Weapons.RWeapon m_currentRifleWeapon;
        private SFD.Weapons.TWeapon m_currentThrownWeapon;
        private SFD.Weapons.MWeapon m_currentMeleeWeapon;
        private SFD.Weapons.PItem m_currentPowerupItem;

        /// <summary>
        /// Records which weapon category is drawn, as a WeaponItemType value rather than a
        /// reference to one of the weapon fields above.
        /// </summary>
        private WeaponItemType m_currentWeaponDrawn;
        private MWeapon m_currentMeleeMakeshiftWeapon;

        private float m_minimumMleeHitFrameTime;
        private BarMeter[] m_bars;

        private bool m_throwFullyPerformed;
        private bool m_throwMustStandStill;
    }
}
