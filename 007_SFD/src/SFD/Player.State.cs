using System;
using System.Linq;
using System.Linq.Expressions;
using SFD.Tiles;
using Lidgren.Network;
using SFD.Objects;
using SFD.Weapons;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace SFD
{
    #region Player
    public partial class Player
    {
        /// <summary>
        /// While a throw is charging, the player returns to HipFire rather than Idle.
        /// m_isBackToHipFire is true only for the duration of that assignment.
        /// </summary>
        private void CurrentActionToIdle()
        {
            if(this.ThrowCharging)
            {
                this.m_isBackToHipFire = true;
                this.CurrentAction = PlayerAction.HipFire;
                this.m_isBackToHipFire = false;
            }
            else
            {
                this.CurrentAction = PlayerAction.Idle;
            }
        }

        /// <summary>
        /// Returns true if player has touched the ground since being in the air
        /// </summary>
        internal bool HaveTouchedGroundSinceLastInAir { get { return m_haveTouchedGroundSinceLastInAir; } }

        /// <summary>
        /// Returns true if a jump attack/jumpkick has been executed in the air
        /// </summary>
        internal bool HavePerformedJumpAttack { get { return m_havePerformedJumpAttack; } }

        #region State Properties

        /// <summary>
        /// Player is running
        /// </summary>
        public bool Running
        {
            get
            {
                return m_states[2];
            }

            set
            {
                m_states[2] = value;
            }
        }

        /// <summary>
        /// Player is running fast
        /// </summary>
        public bool Sprinting
        {
            get
            {
                return m_states[3];
            }

            set
            {
                m_states[3] = value;
                // Every assignment of true aborts melee, even when the player is already
                // sprinting.
                if (value == true)
                {
                    AbortMelee();
                }
            }
        }

        /// <summary>
        /// Player is falling (due to knockdown from an attack, getting shot, or walking off a ledge for example)
        /// </summary>
        public bool Falling
        {
            get
            {
                return m_states[4];
            }
            set
            {
                // Only a change has an effect. Starting to fall records the rotation at that
                // moment and ends a death kneel.
                if (m_states[4] != value)
                {
                    m_states[4] = value;
                    if (value)
                    {
                        this.LastFallingRotation = Rotation;
                        this.DeathKneeling = false;
                    }
                }
            }
        }

        /// <summary>
        /// Player is crouching
        /// </summary>
        public bool Crouching
        {
            get
            {
                return m_states[5];
            }
            set
            {
                m_states[5] = value;
            }
        }

        /// <summary>
        /// Player is recovery-rolling
        /// </summary>
        public bool RecoveryRolling
        {
            get
            {
                return m_states[30];
            }

            set
            {
                m_states[30] = value;
            }
        }

        public void SetWallDivingCount(byte value)
        {
            // Accepts any higher value, or one at least 2 below the current count, and ignores a
            // value exactly 1 below. The counter wraps from 7 to 0, so a wrap arrives as a large
            // drop and is taken. Example: at 5, an incoming 4 is ignored, while 6 or 0 is applied.
            // The byte subtraction is done in int, so it cannot wrap.
            if ((this.m_wallDivingCount < value) || ((this.m_wallDivingCount - value) >= 2)) //Shouldn't jump too far
            {
                this.m_wallDivingCount = value;
                this.TimeSequence.TimeWallDiveCooldown = AUTO_RELOAD_COOLDOWN;
            }
        }

        public void IncreaseWallDivingCount()
        {
            // Counts 0 to 7 and then wraps. Every step restarts the wall-dive cooldown, including
            // the step that wraps back to 0.
            this.m_wallDivingCount++;
            this.TimeSequence.TimeWallDiveCooldown = AUTO_RELOAD_COOLDOWN;

            if (this.m_wallDivingCount > 7)
            {
                this.m_wallDivingCount = 0;
            }
        }

        public byte GetWallDivingCount()
        {
            return this.m_wallDivingCount;
        }

        public void SetClimbDropCount(byte value)
        {
            // Same rule as SetWallDivingCount, for a counter that wraps from 3 to 0. Example: at
            // 3, an incoming 2 is ignored and 0 is applied. An accepted value also restarts both
            // climbing cooldowns and flags an important update.
            if ((this.m_climbDropCount < value) || ((this.m_climbDropCount - value) >= 2))
            {
                this.m_climbDropCount = value;
                this.TimeSequence.TimeClimbingCooldown = MULTIPLE_ANTI_KICKING_TIME;
                this.TimeSequence.TimePostDropClimbAttackCooldown = 200;
                ImportantUpdate = true;
            }
        }

        public void IncreaseClimbDropCount()
        {
            // Counts 0 to 3 and then wraps. Every step restarts both climbing cooldowns.
            this.m_climbDropCount++;
            this.TimeSequence.TimeClimbingCooldown = MULTIPLE_ANTI_KICKING_TIME;
            this.TimeSequence.TimePostDropClimbAttackCooldown = 200;

            if (m_climbDropCount > 3)
            {
                this.m_climbDropCount = 0;
            }
        }

        public byte GetClimbDropCount()
        {
            return this.m_climbDropCount;
        }

        /// <summary>
        /// Player is rolling on ground
        /// </summary>
        public bool Rolling
        {
            get
            {
                return m_states[6];
            }
            set
            {
                if (m_states[6] != value)
                {
                    // The roll sound plays only off the server, and only when a roll starts. Any
                    // change restarts m_rollTime, and ending a roll also ends a recovery roll.
                    if (GameOwner != GameOwnerEnum.Server && m_states[6] == false)
                    {
                        if (value == true)
                        {
                            SoundHandler.PlaySound("PlayerRoll", this.Position, this.GameWorld);
                        }
                    }
                    m_states[6] = value;
                    m_rollTime = 0;
                    if (value == false)
                    {
                        this.RecoveryRolling = false;
                    }
                }
            }
        }

        public float RollTime { get { return m_rollTime; } }

        private void DropCaughtByPlayer()
        {
            // The catcher is asked to drop this player with no explicit velocity. The ID is
            // cleared even when the catcher can no longer be found.
            if (this.CaughtByPlayerID != 0)
            {
                Player caughtByPlayer = m_gameWorld.GetPlayer(CaughtByPlayerID);
                if (caughtByPlayer != null)
                {
                    caughtByPlayer.DropGrabbedPlayer(null);
                }
                CaughtByPlayerID = 0;
            }
        }

        public int LastDroppedPlayerID
        {
            get;
            internal set;
        }

        public bool RefilterContacts
        {
            get;
            internal set;
        }

        /// <summary>
        /// Releases the held player. It inherits the given velocity, or this player's pre-Box2D
        /// velocity, has its air-control velocity zeroed and then falls. The wall-dive count rises
        /// only when isWallDiving is set and the held player was found.
        /// </summary>
        private void DropGrabbedPlayer(Vector2? box2DLinearVelocity = null, bool isWallDiving = false)
        {
            if (this.HoldingPlayerID != 0)
            {
                Player grabbedPlayer = m_gameWorld.GetPlayer(HoldingPlayerID);
                this.LastDroppedPlayerID = this.HoldingPlayerID;
                // HoldingPlayerID is cleared before the held player is changed, so anything
                // reached from Fall or SimulateFall sees this player as holding no one.
                this.HoldingPlayerID = 0;
                if (grabbedPlayer != null)
                {
                    if (box2DLinearVelocity.HasValue)
                    {
                        grabbedPlayer.LastCaughtInDiveVelocity = new Vector2?(box2DLinearVelocity.Value);
                    }
                    else
                    {
                        grabbedPlayer.LastCaughtInDiveVelocity = new Vector2?(this.m_preBox2DLinearVelocity);
                    }
                    this.UpdateCaughtPlayerPosition(grabbedPlayer, true);
                    grabbedPlayer.AirControlBaseVelocity.X = 0f;
                    grabbedPlayer.AirControlBaseVelocity.Y = 0f;
                    grabbedPlayer.CaughtByPlayerID = 0;
                    grabbedPlayer.UpdateResyncBox2DContacts();
                    if (grabbedPlayer.WorldBody != null)
                    {
                        grabbedPlayer.m_preBox2DLinearVelocity.X = 0f;
                        grabbedPlayer.WorldBody.SetLinearVelocity(Vector2.Zero);
                    }
                    grabbedPlayer.ForceServerMovementState(25);
                    grabbedPlayer.ForceServerPositionState();
                    // The server or local owner runs the real fall. A client only simulates it,
                    // with ForceClientMovementStateIgnored raised around the call.
                    if (GameOwner != GameOwnerEnum.Client)
                    {
                        grabbedPlayer.Fall();
                    }
                    else //Client
                    {
                        grabbedPlayer.ForceClientMovementStateIgnored++;
                        grabbedPlayer.SimulateFall();
                        grabbedPlayer.ForceClientMovementStateIgnored--;
                    }
                    grabbedPlayer.RefilterContacts = true;
                    SetOverlappingPlayers(grabbedPlayer);
                    if (isWallDiving)
                    {
                        this.IncreaseWallDivingCount();
                    }
                }
                this.HoldingPlayerID = 0;
            }
        }

        /// <summary>
        /// Player is imobile on death kneel
        /// </summary>
        public bool DeathKneeling
        {
            get
            {
                return m_states[28];
            }
            set
            {
                m_states[28] = value;
            }
        }

        /// <summary>
        /// Player is in throwing mode (button TOGGLE_THROW is doing a toggle instead of hold)
        /// </summary>
        public bool InThrowingMode
        {
            get
            {
                return m_states[31];
            }
            set
            {
                if (m_states[31] != value)
                {
                    m_states[31] = value;
                    if (value == true) //Entering throwing mode - abort animation overrides
                    {
                        AbortAnimationOverride();
                    }
                }
            }
        }

        /// <summary>
        /// Player is diving through the air
        /// </summary>
        public bool Diving
        {
            get
            {
                return m_states[7];
            }
            set
            {
                if (m_states[7] != value)
                {
                    // Only the server or the local player drops a held player when a dive ends;
                    // remote copies on a client do not.
                    bool isServerPlayer = (GameOwner != GameOwnerEnum.Client || this.IsLocal);
                    if (isServerPlayer)
                    {
                        if (this.HoldingPlayerID != 0 && !value)
                        {
                            this.DropGrabbedPlayer();
                        }
                    }
                    if (value)
                    {
                        if (GameOwner != GameOwnerEnum.Server)
                        {
                            SoundHandler.PlaySound("PlayerDive", this.Position, this.GameWorld);
                        }
                        // Starting a dive clears LastDroppedPlayerID.
                        this.LastDroppedPlayerID = 0;
                    }
                    else if (GameOwner != GameOwnerEnum.Client && this.CurrentAction == PlayerAction.Idle)
                    {
                        // LowerFireRank runs only off the client, when a dive ends while the
                        // player is idle.
                        LowerFireRank();
                    }
                    // Set on both edges. Example: LastDirectionX 1 gives -0.35, and -1 gives 0.35.
                    this.DiveRotation = -0.35f * this.LastDirectionX;
                    this.CurrentActionTime = 0f;
                    // The flag is written last, so DropGrabbedPlayer and LowerFireRank above still
                    // read Diving at its old value.
                    this.m_states[7] = value;
                }
            }
        }

        /// <summary>
        /// Returns true if input from this player is enabled
        /// </summary>
        public bool IsInputEnabled
        {
            get
            {
                return this.m_states[27];
            }
        }

        /// <summary>
        /// Sets whether input from this player should be enabled
        /// </summary>
        public void SetInputEnabled(bool value)
        {
            // Keys are released while input still reads as enabled, and pressed only after it
            // reads as enabled again. Nothing happens if the value is unchanged.
            if (m_states[27] != value)
            {
                if (!value)
                {
                    this.ReleaseAllVirtualKeys();
                    this.m_states[27] = value;
                }
                else
                {
                    this.m_states[27] = value;
                    this.PressAllVirtualKeys();
                }
            }
        }

        /// <summary>
        /// Player has a falling state that can be recovered to stand up
        /// </summary>
        public bool CanRecoverFromFall
        {
            get
            {
                return m_states[29];

            }

            set
            {
                m_states[29] = value;
            }
        }

        /// <summary>
        /// Player is currently layed down on the ground
        /// </summary>
        public bool LayingOnGround
        {
            get
            {
                return m_states[8];
            }

            set
            {
                m_states[8] = value;
            }
        }

        /// <summary>
        /// Player was hit by a melee attack
        /// </summary>
        public bool MeleeHit
        {
            get
            {
                return m_states[9];
            }

            set
            {
                m_states[9] = value;
            }
        }

        /// <summary>
        /// Player is dazed
        /// </summary>
        public bool Dazed
        {
            get
            {
                return m_states[10];
            }

            set
            {
                m_states[10] = value;
            }
        }

        /// <summary>
        /// Player is dead
        /// </summary>
        public bool IsDead
        {
            get
            {
                return m_states[11];
            }
            set
            {
                m_states[11] = value;
            }
        }

        /// <summary>
        /// Player is staggering because of being hit by a bullet
        /// </summary>
        public bool Staggering
        {
            get
            {
                return m_states[12];
            }
            set
            {
                if (m_states[12] != value)
                {
                    // CurrentActionTime restarts on any change.
                    this.CurrentActionTime = 0.0f;
                }

                m_states[12] = value;

                // These resets run on every assignment of true, not just the first one.
                if (value == true)
                {
                    this.m_clientMustInitiateMovement = false;
                    this.Crouching = false;
                    // Cancel rolling, etc
                    this.Rolling = false;
                    this.TimeSequence.TimeFullLanding = 0f;
                    this.FullLanding = false;
                }
            }
        }

        public bool PreventFallThroughCloudsActive
        {
            get
            {
                return !this.Staggering && !this.DeathKneeling;
            }
        }

        /// <summary>
        /// Player cannot collide with clouds (but playerfilter still has pass-through trigger)
        /// </summary>
        public bool CloudsDisabled
        {
            get
            {
                return m_states[13];
            }
            set
            {
                if (m_states[13] != value)
                {
                    // Only a change touches physics. Both fixtures get the new filter, the polygon
                    // fixture is marked enabled and an update is flagged.
                    m_states[13] = value;

                    //Update player/bullet filter
                    m_playerFilterCollision.disableCloudCollision = CloudsDisabled;
                    m_playerFixtureCircle.SetFilterData(ref m_playerFilterCollision);
                    m_playerFixturePolygon.SetFilterData(ref m_playerFilterCollision);
                    m_polygonFixtureEnabled = true;
                    ImportantUpdate = true;

                    if (IsLocal || GameOwner != GameOwnerEnum.Client)
                    {
                        if (m_playerFilterCollision.disableCloudCollision == true)
                        {
                            this.TimeSequence.TimeTriggerJump = 0; //Ensure that the player cannot easily jump again
                        }

                        // Dead players skip the contact resync.
                        if (!this.IsDead)
                        {
                            UpdateResyncBox2DContacts(); //Prevent bulletfilters from having both cloud and pass-through trigger: ghost bullets
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Player is considered removed which could mean that he isn't tested for collisions or that he is disposed.
        /// This is done on purpose to make "IsRemoved = true" so the engine ignores him.
        /// </summary>
        public bool IsRemoved
        {
            get
            {
                // Reads as removed whenever object data is missing or disposed, or there is no
                // world body. Setting false does not by itself make the player count as present.
                return this.ObjectData == null || this.ObjectData.IsDisposed || this.WorldBody == null || m_states[15];
            }

            set
            {
                m_states[15] = value;
            }
        }

        /// <summary>
        /// Player is forced to kneel
        /// </summary>
        public bool ForceKneel
        {
            get
            {
                return m_states[16];
            }
            set
            {
                m_states[16] = value;
            }
        }

        /// <summary>
        /// Player is hiding behind a cover object
        /// </summary>
        public bool TakingCover
        {
            get
            {
                return m_states[14];
            }
            set
            {
                m_states[14] = value;
                if (value == false) //Go back to normal state
                {
                    this.m_coverObject = null;
                }
            }
        }

        internal bool ClimbingClient
        {
            // Bots never report client climbing.
            get { return m_climbingClient && IsBot == false; }
            set { m_climbingClient = value; }
        }



        /// <summary>
        /// Player is climbing a ladder
        /// </summary>
        public bool Climbing
        {
            get
            {
                return m_states[17];
            }
            set
            {
                // Starting to climb clears the jump-attack flag.
                if (m_states[17] != value && value == true)
                {
                    m_havePerformedJumpAttack = false;
                }
                m_states[17] = value;
                if (value == true)
                {
                    this.DisableJumpWhileHoldingUpKey = true;
                    this.Rolling = false;
                    this.FullLanding = false;
                }

                //Abort jump attack and kick if ladder in specified area
                if (this.CurrentAction == PlayerAction.JumpKick ||
                    this.CurrentAction == PlayerAction.JumpAttack ||
                    this.CurrentAction == PlayerAction.Kick ||
                    this.CurrentAction == PlayerAction.MeleeAttack1 ||
                    this.CurrentAction == PlayerAction.MeleeAttack2 ||
                    this.CurrentAction == PlayerAction.MeleeAttack3 ||
                    this.CurrentAction == PlayerAction.Block)
                {
                    // The attack and block abort runs on every assignment of true. Only the server
                    // or the local player resets the action to Idle.
                    if (value == true)
                    {
                        if (this.GameOwner != GameOwnerEnum.Client || this.IsLocal)
                        {
                            this.CurrentAction = PlayerAction.Idle;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Player is in the middle of turning around on a ledge (switching from grabbing on to the platform on the left or right)
        /// </summary>
        public bool LedgeGrabbingTurn
        {
            get
            {
                return m_states[23];
            }
            set
            {
                m_states[23] = value;
            }
        }

        /// <summary>
        /// Player is grabbing onto a platform
        /// </summary>
        public bool LedgeGrabbing
        {
            get
            {
                // True exactly when the grab data holds a fixture.
                return this.m_ledgeGrabbingData.Fixture != null;
            }
        }

        /// <summary>
        /// Ledge grabbing information. This is null if (LedgeGrabbing == false)
        /// </summary>
        public Code.Player.LedgeGrabbingData LedgeGrabData
        {
            get
            {
                return this.m_ledgeGrabbingData;
            }
        }

        /// <summary>
        /// Player is charging a throw
        /// </summary>
        public bool ThrowCharging
        {
            get
            {
                return m_states[18];
            }
            set
            {
                // OnBeginCharge fires only outside throwing mode, when charging starts and a
                // thrown weapon is held.
                if (this.InThrowingMode == false)
                {
                    if (m_states[18] == false) //If not already charging throw (edge trigger begin)
                    {
                        if (value == true && this.CurrentThrownWeapon != null) //Beginning to charge throw
                        {
                            SFD.Weapons.TWeaponOnBeginChargeArgs eventArgs = new SFD.Weapons.TWeaponOnBeginChargeArgs(this, this.CurrentThrownWeapon);
                            this.CurrentThrownWeapon.OnBeginCharge(eventArgs);
                        }
                    }
                }

                m_states[18] = value;
                // Charging a throw always stops sprinting.
                if (value == true)
                {
                    this.Sprinting = false;
                }
            }
        }

        /// <summary>
        /// Player is currently typing a message
        /// </summary>
        public bool ChatActive
        {
            get
            {
                // Reads as active only once m_chatActiveTime passes 250, and that timer restarts
                // on every change.
                if (m_states[19])
                {
                    return m_chatActiveTime > 250;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                if (m_states[19] != value)
                {
                    m_chatActiveTime = 0f;
                }
                m_states[19] = value;
            }
        }

        /// <summary>
        /// Player has performed a full landing and is laying on the ground
        /// </summary>
        public bool FullLandingOnGround
        {
            get
            {
                // Requires both the full-landing flag and a positive full-landing timer.
                return this.FullLanding && this.TimeSequence.TimeFullLanding > 0;
            }
        }

        /// <summary>
        /// Player has performed a full landing and is in the middle of standing back up
        /// </summary>
        public bool FullLanding
        {
            get
            {
                return this.m_states[24];
            }
            set
            {
                m_states[24] = value;
            }
        }

        /// <summary>
        /// Melee weapon is broken and can no longer be used (for "CurrentMeleeWeapon.Id" != "MweaponItemID.FIST" use only)
        /// </summary>
        public bool MeleeWeaponBroken
        {
            get
            {
                return this.m_meleeWeaponBroken;
            }
            set
            {
                if (this.m_meleeWeaponBroken != value)
                {
                    this.m_meleeWeaponBroken = value;
                    // A hard animation reset runs when the weapon breaks, unless a stunt is under
                    // way.
                    if (value == true && !PerformingStunt)
                    {
                        ForceHardAnimationReset(false);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if a manual aim is started (unconfirmed until AimOffset is different from Zero)
        /// </summary>
        private bool ManualAimStart { get; set; }

        /// <summary>
        /// Cancels any reload actions the player is currently performing
        /// </summary>
        public void CancelReloading()
        {
            // AutoReloadWeapon is cleared only off the client; the override cleanup below runs on
            // every owner.
            if (GameOwner != GameOwnerEnum.Client)
            {
                this.AutoReloadWeapon = false;
            }

            if (this.AnimationUpperOverride != null)
            {
                IPlayerUpperAnimationSourceEnum source = this.AnimationUpperOverride.OverrideUpperAnimationSource();
                // Only reload-related overrides are aborted and cleared. None is left as it is,
                // and an unknown source is logged and kept.
                switch (source)
                {
                    case IPlayerUpperAnimationSourceEnum.None: break;
                    case IPlayerUpperAnimationSourceEnum.Reloading:
                    case IPlayerUpperAnimationSourceEnum.PostFire:
                    case IPlayerUpperAnimationSourceEnum.PostReload:
                        {
                            this.AnimationUpperOverride.OverrideUpperAnimationAborted(this, Animation.None);
                            this.AnimationUpperOverride = null;
                        } break;
                    default: { ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Player.CancelReloading() unhandled case of type '" + source.ToString() + "'"); } break;
                }
            }
            if (this.Reloading)
            {
                this.Reloading = false;
            }
        }

        public bool Reloading
        {
            get
            {
                return this.m_states[20];
            }
            set
            {
                // On the client, a reload start sets the reload override only when the weapon has
                // an AnimReloadUpper, but it always updates the animation and calls OnReloadStart.
                // A reload end clears whatever upper override is set.
                if (GameOwner == GameOwnerEnum.Client) //Set fire animation, post fire will be set by server
                {
                    if (this.m_states[20] == false && value != false)
                    {
                        RWeapon weapon = GetCurrentRangedWeaponInUse();
                        if (weapon != null)
                        {
                            if (!string.IsNullOrEmpty(weapon.Visuals.AnimReloadUpper))
                            {
                                this.AnimationUpperOverride = new PlayerReloadingAnimation(this, weapon);
                            }
                            UpdateAnimation();

                            weapon.OnReloadStart(this);
                        }
                    }
                    else if (m_states[20] && value == false)
                    {
                        this.AnimationUpperOverride = null;
                    }
                }

                // Any change flags an important update, on every owner.
                if (this.m_states[20] != value)
                {
                    ImportantUpdate = true;
                }
                this.m_states[20] = value;
            }
        }

        public bool ReloadingToggle
        {
            get
            {
                return this.m_states[21];
            }
            set
            {
                // Off the server, and only on a change: while still reloading, the reload
                // animation starts again. Otherwise the weapon finishes its reload animation and
                // the post-reload cooldown is applied.
                if (GameOwner != GameOwnerEnum.Server && this.m_states[21] != value)
                {
                    RWeapon weapon = GetCurrentRangedWeaponInUse();
                    if (this.Reloading)
                    {
                        if (weapon != null && !string.IsNullOrEmpty(weapon.Visuals.AnimReloadUpper))
                        {
                            this.AnimationUpperOverride = new PlayerReloadingAnimation(this, weapon);
                        }
                    }
                    else if (weapon != null)
                    {
                        weapon.OnReloadAnimationFinished(this);
                        this.FireSequence.WeaponReloadCooldown = weapon.Properties.ReloadPostCooldown;
                    }
                }
                this.m_states[21] = value;
            }
        }

        /// <summary>
        /// Player is walking
        /// </summary>
        public bool Walking
        {
            get
            {
                return m_states[22];
            }
            set
            {
                m_states[22] = value;
            }
        }

        /// <summary>
        /// Player is marked as burned
        /// </summary>
        public bool Burned
        {
            get
            {
                return m_states[25];
            }
            set
            {
                // The burnt profile is checked only when Burned changes.
                if (this.m_states[25] != value)
                {
                    this.m_states[25] = value;
                    this.CheckBurnedProfile();
                }
            }
        }

        public void CheckBurnedProfile()
        {
            if (this.Burned)
            {
                Item burntProfile = Items.GetItem((this.Gender == GenderType.Male) ? "Burnt" : "Burnt_fem");
                if (burntProfile != null)
                {
                    // Slots 0 to 8 are emptied before the burnt item is equipped. When that item
                    // is not found, nothing is unequipped.
                    for (int i = 0; i <= 9 - 1; i++)
                    {
                        this.Equipment.Unequip(i);
                    }
                    this.Equipment.Equip(burntProfile);
                }
            }
        }

        /// <summary>
        /// Player is currently burning
        /// </summary>
        public bool Burning
        {
            get
            {
                // Inferno burning counts as burning on its own. Otherwise the fire state is read,
                // and it is false once object data is gone.
                if (!this.BurningInferno)
                {
                    if (this.ObjectData == null || this.ObjectData.IsDisposed)
                    {
                        return false;
                    }
                    return this.ObjectData.Fire.IsBurning;
                }
                return true;
            }
        }

        /// <summary>
        /// Player is burning on the inferno platforms with flames
        /// </summary>
        public bool BurningInferno
        {
            get
            {
                return this.m_states[26];
            }
            set
            {
                m_states[26] = value;
            }
        }

        #endregion

        public bool[] GetStates()
        {
            // Returns the live array, so writes through it change this player's states directly.
            return m_states;
        }

        /// <summary>
        /// Forcefully changes the states before overwriting the player's states with 'stateValue' (Use only on Server)
        /// </summary>
        /// <param name="stateValues">New state data</param>
        /// <param name="playerAction">Player action</param>
        /// <param name="forceSync">Forces state to update even if it's local</param>
        public void SetStatesServer(bool[] stateValues, PlayerAction playerAction, bool forceSync)
        {
            // Every read below indexes by a PlayerState slot, so the array must match the local
            // state array in length. Any other length throws before anything is changed.
            if (stateValues.Length != m_states.Length)
                throw new System.Exception("Error: Player.SetStates() received invalid data");

            //Check if player state is airborne or falling
            bool forceAirborneServer = false;
            bool forceFalling = false;
            Vector2 fallingVelocity = Vector2.Zero;

            //Check if player action should be overwritten
            if (forceSync == true) //Only perform if the player is remote/client controlled
            {
                //Force action states
                if (stateValues[(int)PlayerState.Jumping] == true)
                {
                    if ((this.Rolling || this.Diving || this.TimeSequence.TimeStuntCooldown > 0) == true) //If currently executing ground stunt: set jump delay
                    {
                        // The stunt cooldown shrinks as the roll has run longer, with roll time
                        // capped at AUTO_RELOAD_COOLDOWN. Once RollTime reaches that cap, the
                        // cooldown is POST_FIRE_RELOAD_COOLDOWN minus AUTO_RELOAD_COOLDOWN.
                        this.TimeSequence.TimeStuntCooldown = POST_FIRE_RELOAD_COOLDOWN - System.Math.Min(this.RollTime, AUTO_RELOAD_COOLDOWN); //Prevent server from thinking player is in the air
                    }
                    if ((playerAction == PlayerAction.JumpAttack && this.CurrentAction == PlayerAction.MeleeAttack1) ||
                        (playerAction == PlayerAction.JumpKick && this.CurrentAction == PlayerAction.Kick)) //If player attempted to perform a kick or jumpattack in the air (and state isn't in the air)
                    {
                        // Grounded and jumping are applied here, ahead of the general state block,
                        // so CheckMeleeGroundToAir sees the client's air state. They are assigned
                        // again below with the same values.
                        this.StandingOnGround = stateValues[(int)PlayerState.Grounded];
                        this.InAir = stateValues[(int)PlayerState.Jumping];
                        this.CheckMeleeGroundToAir(true);
                    }
                }
                // A recovery roll takes precedence: when both flags are on, only RecoveryRoll
                // runs.
                if (this.Rolling == false && stateValues[(int)PlayerState.RecoverRolling] == true) //Server state says on
                {
                    // Each stunt replayed from the client state runs with
                    // ForceServerMovementStateIgnored raised for its duration and lowered
                    // afterwards. Because it is a counter, nested brackets stay balanced.
                    this.ForceServerMovementStateIgnored++;
                    this.RecoveryRoll();
                    this.ForceServerMovementStateIgnored--;
                }
                else if (this.Rolling == false && stateValues[(int)PlayerState.Rolling] == true) //Server state says on
                {
                    this.ForceServerMovementStateIgnored++;
                    this.Roll(false);
                    this.ForceServerMovementStateIgnored--;
                }
                if (this.Diving == false && stateValues[(int)PlayerState.Diving] == true) //Server state says diving
                {
                    this.ForceServerMovementStateIgnored++;
                    this.Dive();
                    this.ForceServerMovementStateIgnored--;
                }
                if (playerAction == PlayerAction.Idle && stateValues[(int)PlayerState.TakingCover] == true && !this.TakingCover) //Server state says on
                {
                    this.ForceServerMovementStateIgnored++;
                    this.TakeCover();
                    this.ForceServerMovementStateIgnored--;
                }
                //Block hold
                if (playerAction == PlayerAction.Block && stateValues[(int)PlayerState.Jumping] == true && this.CurrentAction == PlayerAction.Block && this.StandingOnGround)
                {
                    this.ForceServerMovementStateIgnored++;
                    this.StandingOnGround = false;
                    this.ForceServerMovementStateIgnored--;
                }
                //Kick
                if (playerAction == PlayerAction.Kick)
                {
                    this.ForceServerMovementStateIgnored++;
                    if (this.CanKick(ENERGY_RECHARGE_COOLDOWN))
                    {
                        this.GroundKick();
                    }
                    this.ForceServerMovementStateIgnored--;
                }

                //Server state says on
                if (this.FullLandingOnGround == false && stateValues[(int)PlayerState.FullLand] == true && stateValues[(int)PlayerState.Grounded] == true)
                {
                    this.ForceServerMovementStateIgnored++;
                    this.PerformFullLand();
                    this.ForceServerMovementStateIgnored--;
                }

                //Server state says on
                if (this.LayingOnGround == false && stateValues[(int)PlayerState.Knockdown] == true) // Force knocked down
                {
                    this.ForceServerMovementStateIgnored++;
                    this.PerformFullLandKnockdown();
                    this.ForceServerMovementStateIgnored--;
                }

                //Server state says on
                if (this.Falling == false && stateValues[(int)PlayerState.Falling] == true)
                {
                    forceFalling = true;
                    forceAirborneServer = true;

                    if (Staggering == true)
                    {
                        // A fall reported while staggering starts with a velocity of (0, 3). Every
                        // other forced fall uses Vector2.Zero.
                        fallingVelocity = new Vector2(0f, 3f);
                    }
                }
            }

            //Force client in air
            if (stateValues[(int)PlayerState.Jumping] == true)
            {
                // This applies whether or not the sync is forced.
                if (this.Dazed == true || this.MeleeHit == true || this.Staggering == true) //Force in air if dazed, get hit by melee, or falling
                {
                    forceAirborneServer = true;
                }
            }

            //Set states
            this.StandingOnGround = stateValues[(int)PlayerState.Grounded];
            this.InAir = stateValues[(int)PlayerState.Jumping];
            this.Running = stateValues[(int)PlayerState.Running];
            this.Rolling = stateValues[(int)PlayerState.Rolling];
            // Rolling was just assigned above, and turning Rolling off also clears
            // RecoveryRolling. A recovery roll the client still reports is therefore started again
            // here, after that reset.
            if (this.RecoveryRolling == false && stateValues[(int)PlayerState.RecoverRolling] == true)
            {
                this.RecoveryRoll();
            }
            // Only a false value is copied, so the client can clear CanRecoverFromFall on the
            // server but can never set it.
            if (stateValues[(int)PlayerState.RecoverFallRollInitiated] == false)
            {
                this.CanRecoverFromFall = stateValues[(int)PlayerState.RecoverFallRollInitiated];
            }
            this.Sprinting = stateValues[(int)PlayerState.Sprinting];
            this.Crouching = stateValues[(int)PlayerState.Crouching];
            this.Diving = stateValues[(int)PlayerState.Diving];
            // The cloud timers change only when the flag actually changes. Newly passing through
            // clouds sets TimeDisableDownThroughCloud to 250 and clears the down-through and jump
            // triggers.
            if (this.CloudsDisabled != stateValues[(int)PlayerState.PassThroughClouds])
            {
                this.CloudsDisabled = stateValues[(int)PlayerState.PassThroughClouds];
                if(this.CloudsDisabled)
                {
                    TimeSequence.TimeDisableDownThroughCloud = 250f;
                    TimeSequence.TimeTriggerDownThroughCloudsDelay = 0;
                    TimeSequence.TimeTriggerJump = 0; //Ensure that the player cannot easily jump again
                }
            }
            this.TakingCover = stateValues[(int)PlayerState.TakingCover];
            this.ForceKneel = stateValues[(int)PlayerState.ForceKneel];
            this.Climbing = stateValues[(int)PlayerState.Climbing];

            if (this.Climbing) // Always reset climbing cooldown when climbing 
                this.TimeSequence.TimeClimbingCooldown = 0f; 

            this.Walking = stateValues[(int)PlayerState.Walking];
            this.LedgeGrabbingTurn = stateValues[(int)PlayerState.LedgeGrabbingTurn];

            //Force client in air or falling
            ImportantUpdate = true;
            // Fall runs only after every state has been assigned, so the assignments above cannot
            // undo it. Only a client-reported fall raises ForceServerMovementStateIgnored. A fall
            // forced by being dazed, melee-hit or staggering while jumping does not.
            if (forceAirborneServer == true)
            {
                if (forceFalling == true) { this.ForceServerMovementStateIgnored++; }
                this.Fall(fallingVelocity);
                if (forceFalling == true) { this.ForceServerMovementStateIgnored--; }
            }
        }

        /// <summary>
        /// Changes the states of this object with specified data.
        /// </summary>
        /// <param name="stateValues"></param>
        public void SetStatesClient(bool[] stateValues, PlayerAction playerAction, bool forceSync, int animFrameA, int animFrameB)
        {
            // Same length rule as SetStatesServer: a mismatched array throws before any state is
            // touched.
            if (stateValues.Length != m_states.Length)
                throw new System.Exception("Error: Player.SetStates() received invalid data");

            bool forceAirborneClient = false;

            //Overrides states if local
            if (this.IsLocal)
            {
                // Without a forced sync, a local player keeps its own action in the cases below.
                if (forceSync == false)
                {
                    // In order to not apply manual aiming when someone else is manual aiming on local.
                    if (this.InAir && playerAction == PlayerAction.ManualAim)
                        playerAction = this.CurrentAction;

                    // In order to not apply manual aiming when landing.
                    if (this.CurrentAction == PlayerAction.ManualAim && playerAction == PlayerAction.Idle && stateValues[(int)PlayerState.Reloading] == false)
                        playerAction = PlayerAction.ManualAim;

                    if (this.LedgeGrabbing && (playerAction == PlayerAction.JumpAttack || playerAction == PlayerAction.JumpKick)) // Fix for ledge grabbing playeraction overwrite on local
                        playerAction = this.CurrentAction;

                    if (this.CurrentAction == PlayerAction.Block && playerAction == PlayerAction.Idle)  //Update block animation when holding down block
                        playerAction = PlayerAction.Block;
                }

                //Force fall if falling or KO state
                if (this.InAir && (stateValues[(int)PlayerState.Dazed] || stateValues[(int)PlayerState.MeleeHit])) //Force in air if dazed, get hit by melee, or falling
                {
                    forceAirborneClient = true;
                }

                //Force fall if falling or getting up while flying through air or staggering
                if (this.InAir && stateValues[(int)PlayerState.Staggering]) //Force in air when staggering
                {
                    forceAirborneClient = true;
                }

                // A jump kick or jump attack is kept while either side still has the player in the
                // air, rather than dropping to Idle.
                if ((this.CurrentAction == PlayerAction.JumpKick || CurrentAction == PlayerAction.JumpAttack) && playerAction == PlayerAction.Idle && (stateValues[(int)PlayerState.Jumping] || this.InAir))
                {
                    playerAction = this.CurrentAction;
                }
            }

            bool forceSyncDazedProtect = false;
            if (this.LedgeGrabbing == false) //Don't overwrite local values if grabbing onto a ledge
            {
                // Outside a ledge grab, any move into or out of PlayerAction.Disabled forces a
                // full sync, so every incoming state below is taken instead of the local one.
                // During a ledge grab the caller's forceSync is kept as given.
                forceSync = forceSync == true || ((this.CurrentAction == PlayerAction.Disabled) != (playerAction == PlayerAction.Disabled));
                // This must be computed before CurrentAction is replaced below. It is true only
                // when a forced sync arrives while the current action is still Disabled.
                forceSyncDazedProtect = forceSync == true && this.CurrentAction == PlayerAction.Disabled;
            }

            //Set actions
            this.CurrentAction = playerAction;
            // Throwing mode is always applied, and turning it on aborts any animation override.
            this.InThrowingMode = stateValues[(int)PlayerState.InThrowingMode];

            //Set states
            if (forceSync == true)
            {
                this.StandingOnGround = stateValues[(int)PlayerState.Grounded];
            }

            if (forceSync == true)
            {
                this.InAir = stateValues[(int)PlayerState.Jumping];
            }

            if (forceSync == true)
            {
                this.Running = stateValues[(int)PlayerState.Running];
            }

            if (forceSync == true)
            {
                this.Sprinting = stateValues[(int)PlayerState.Sprinting];
            }

            // Falling is applied on every update, forced or not. Entering it records the current
            // rotation.
            this.Falling = stateValues[(int)PlayerState.Falling];

            if (forceSync == true || forceSyncDazedProtect == true)
            {
                this.Crouching = stateValues[(int)PlayerState.Crouching];
            }

            if (forceSync == true)
            {
                this.Rolling = stateValues[(int)PlayerState.Rolling];
            }

            if (forceSync == true)
            {
                this.RecoveryRolling = stateValues[(int)PlayerState.RecoverRolling];
            }

            // A false fall-recovery flag is always taken, while a true one needs a forced sync.
            // Example: local true and incoming false clears it even when forceSync is false.
            if (forceSync == true || forceSyncDazedProtect == true || stateValues[(int)PlayerState.RecoverFallRollInitiated] == false)
            {
                CanRecoverFromFall = stateValues[(int)PlayerState.RecoverFallRollInitiated];
            }

            if (forceSync == true || forceSyncDazedProtect == true)
            {
                this.Diving = stateValues[(int)PlayerState.Diving];
            }

            // These hit states are always taken from the sender. Turning Staggering on also
            // cancels crouching, rolling and full landing.
            this.LayingOnGround = stateValues[(int)PlayerState.Knockdown];
            this.MeleeHit = stateValues[(int)PlayerState.MeleeHit];
            this.Dazed = stateValues[(int)PlayerState.Dazed];
            this.Staggering = stateValues[(int)PlayerState.Staggering];

            if (forceSync == true)
            {
                this.CloudsDisabled = stateValues[(int)PlayerState.PassThroughClouds];
            }

            if (forceSync == true || forceSyncDazedProtect == true)
            {
                this.TakingCover = stateValues[(int)PlayerState.TakingCover];
            }

            // While in cover, the hip-fire end timer is reset to MULTIPLE_ANTI_KICKING_TIME on
            // every update.
            if (TakingCover)
            {
                FireSequence.HipFireEndTimer = MULTIPLE_ANTI_KICKING_TIME;
            }

            //Set client states
            this.IsRemoved = stateValues[(int)PlayerState.IsRemoved];
            // IsRemoved is assigned first because this line reads it back. A player whose object
            // data or world body is gone reads as removed, and so as dead, whatever the incoming
            // flags say.
            this.IsDead = stateValues[(int)PlayerState.Dead] || this.IsRemoved;
            this.ForceKneel = stateValues[(int)PlayerState.ForceKneel];
            if (forceSync == true || forceSyncDazedProtect == true)
            {
                this.Climbing = stateValues[(int)PlayerState.Climbing];
            }
            // These setters act on changes. Assigning them on every update fires begin-charge and
            // reload effects only when a value actually flips.
            this.ThrowCharging = stateValues[(int)PlayerState.ThrowCharging];
            this.ChatActive = stateValues[(int)PlayerState.ChatActive];
            this.Reloading = stateValues[(int)PlayerState.Reloading];
            this.ReloadingToggle = stateValues[(int)PlayerState.ReloadingToggle];

            if (forceSync == true)
            {
                this.Walking = stateValues[(int)PlayerState.Walking];
            }
            if (forceSync == true)
            {
                this.LedgeGrabbingTurn = stateValues[(int)PlayerState.LedgeGrabbingTurn];
            }
            // While FullLanding is on, every update may change it, so it can always be cleared.
            // Turning it on from off needs a forced sync.
            if (forceSync == true || forceSyncDazedProtect == true || this.FullLanding)
            {
                this.FullLanding = stateValues[(int)PlayerState.FullLand];
            }

            //States - generic
            this.Burned = stateValues[(int)PlayerState.Burned];
            this.BurningInferno = stateValues[(int)PlayerState.BurningInferno];
            this.DeathKneeling = stateValues[(int)PlayerState.DeathKneeling];
            // Goes through SetInputEnabled so virtual keys are released or pressed when the value
            // changes.
            this.SetInputEnabled(stateValues[(int)PlayerState.InputEnabled]);

            // The client fall is forced after all states are set, so none of them overwrite it.
            if (forceAirborneClient == true)
            {
                Fall();
            }

            // A frozen animation is released when the action it froze on comes back. The exception
            // is MeleeAttack1 while m_meleeHit1Delay is still positive.
            if (this.FreezeAnimationOnAction == playerAction)
            {
                if (playerAction != PlayerAction.MeleeAttack1 || m_meleeHit1Delay <= 0)
                {
                    this.UnfreezeAnimationOnAction();
                }
            }

            // Only remote players are frame-aligned; the local player's animation keeps running on
            // its own.
            if (IsLocal == false)
            {
                if (this.CurrentAction == PlayerAction.MeleeAttack1 || this.CurrentAction == PlayerAction.MeleeAttack2 || this.CurrentAction == PlayerAction.MeleeAttack3 || this.CurrentAction == PlayerAction.JumpAttack || this.CurrentAction == PlayerAction.JumpKick)
                {
                    this.UpdateAnimation(); // Update here so the remote will be in sync with the local

                    // Frames only move forward. A remote attack animation that is behind the
                    // sender's frame jumps ahead, and one already ahead is left where it is.
                    if (this.GetSubAnimations()[0].GetCurrentFrameIndex() < animFrameA)
                        this.GetSubAnimations()[0].SetFrame(animFrameA, true);

                    if (this.GetSubAnimations()[1].GetCurrentFrameIndex() < animFrameB)
                        this.GetSubAnimations()[1].SetFrame(animFrameB, true);
                }
            }
        }

        /// <summary>
        /// Player is disabled
        /// </summary>
        public bool Disabled
        {
            get
            {
                return this.CurrentAction == PlayerAction.Disabled;
            }
        }

        /// <summary>
        /// Climbing direction
        /// </summary>
        public int ClimbingDirection { get; set; }

        public int WantedClimbingDirection { get; set; }

        /// <summary>
        /// Returns the UID of the player catching this player
        /// </summary>
        public int CaughtByPlayerID { get; set; }

        /// <summary>
        /// Gets the player that has caught this player. None if it doesn't exist or hasn't been found
        /// </summary>
        public Player CaughtByPlayer
        {
            get
            {
                // The lookup is redone only when the ID changes. A null result stays cached until
                // the ID changes.
                if (m_lastCaughtByPlayerId != this.CaughtByPlayerID)
                {
                    m_lastCaughtByPlayerId = CaughtByPlayerID;
                    m_lastCaughtByPlayer = this.GameWorld.GetPlayer(CaughtByPlayerID);
                }
                return m_lastCaughtByPlayer;
            }
        }

        public int RocketRideProjectileWorldID { get; set; }

        public SFD.Projectiles.Projectile RocketRideProjectile
        {
            get
            {
                // A failed lookup resets the cached ID to 0, so a nonzero ID is looked up again on
                // each read until it is found.
                if (this.RocketRideProjectileWorldID != m_lastRocketRideProjectileWorldId)
                {
                    m_lastRocketRideProjectile = this.GameWorld.GetProjectile(this.RocketRideProjectileWorldID);
                    if (m_lastRocketRideProjectile != null)
                        m_lastRocketRideProjectileWorldId = this.RocketRideProjectileWorldID;
                    else
                        m_lastRocketRideProjectileWorldId = 0;
                }

                return m_lastRocketRideProjectile;
            }
        }

        /// <summary>
        /// Returns the UID of the player being held (by this player as if it were a human shield). If none then it is set to 0
        /// </summary>
        public int HoldingPlayerID { get; set; }

        /// <summary>
        /// A stunt is being performed (dive, roll, sprint)
        /// </summary>
        public bool PerformingStunt
        {
            get
            {
                return this.Sprinting || this.Diving || this.Rolling;
            }
        }

        /// <summary>
        /// Player is performing a melee attack
        /// </summary>
        public bool PerformingMelee
        {
            get
            {
                return (this.CurrentAction == PlayerAction.MeleeAttack1 || this.CurrentAction == PlayerAction.MeleeAttack2 || this.CurrentAction == PlayerAction.MeleeAttack3);
            }
        }

        /// <summary>
        /// Player fire values
        /// </summary>
        public FireSequenceValues FireSequence
        {
            get
            {
                return this.m_fireSequence;
            }
            set
            {
                this.m_fireSequence = value;
            }
        }

        /// <summary>
        /// Weapon to automatically drop when out of ammo (Only Server / Local)
        /// </summary>
        public WeaponItemType AutoDropWeapon
        {
            get
            {
                // Any access from a client throws.
                if (GameOwner == GameOwnerEnum.Client) throw new Exception("Error: Only the server / local is allowed to access Player.AutoDropWeapon");
                return this.m_autoDropWeapon;
            }
            set
            {
                if (GameOwner == GameOwnerEnum.Client) throw new Exception("Error: Only the server / local is allowed to access Player.AutoDropWeapon");
                this.m_autoDropWeapon = value;
            }
        }

        /// <summary>
        /// Automatically reload weapon (Only Server / Local)
        /// </summary>
        public bool AutoReloadWeapon
        {
            get { return this.m_autoReloadWeapon; }
            set { this.m_autoReloadWeapon = value; }
        }

        /// <summary>
        /// Returns true if the currently drawn weapon has manual aim
        /// </summary>
        public bool HoldingManualAimItem
        {
            get
            {
                return (this.CurrentWeaponDrawn == WeaponItemType.Handgun || this.CurrentWeaponDrawn == WeaponItemType.Rifle || this.CurrentWeaponDrawn == WeaponItemType.Thrown);
            }
        }

        /// <summary>
        /// Returns true if the player is trying to do a manual aim
        /// </summary>
        public bool TryingToAim
        {
            get
            {
                // Requires a manual-aim weapon to be drawn, virtual key 5 held and no reload in
                // progress.
                return this.HoldingManualAimItem && this.VirtualKeyboard.PressingKey(5, false) && !this.Reloading;
            }
        }

        /// <summary>
        /// Time sequence values
        /// </summary>
        public TimeSequenceValues TimeSequence
        {
            get
            {
                return this.m_timeSequence;
            }
            set
            {
                this.m_timeSequence = value;
            }
        }

        public RWeapon CurrentHandgunWeapon
        {
            get
            {
                return this.m_currentHandgunWeapon;
            }
            set
            {
                this.m_currentHandgunWeapon = value;
                // Each weapon setter mirrors into Equipment. Clearing the slot that is currently
                // drawn puts CurrentWeaponDrawn back to NONE.
                this.Equipment.HandgunWeapon = this.m_currentHandgunWeapon;
                if (this.m_currentHandgunWeapon == null && this.CurrentWeaponDrawn == WeaponItemType.Handgun)
                {
                    this.CurrentWeaponDrawn = WeaponItemType.NONE;
                }
            }
        }

        public RWeapon CurrentRifleWeapon
        {
            get
            {
                return this.m_currentRifleWeapon;
            }
            set
            {
                this.m_currentRifleWeapon = value;
                this.Equipment.RifleWeapon = this.m_currentRifleWeapon;
                if (this.m_currentRifleWeapon == null && this.CurrentWeaponDrawn == WeaponItemType.Rifle)
                {
                    this.CurrentWeaponDrawn = WeaponItemType.NONE;
                }
            }
        }

        public TWeapon CurrentThrownWeapon
        {
            get
            {
                return this.m_currentThrownWeapon;
            }
            set
            {
                this.m_currentThrownWeapon = value;
                this.Equipment.ThrownWeapon = this.m_currentThrownWeapon;
                if (this.m_currentThrownWeapon == null && this.CurrentWeaponDrawn == WeaponItemType.Thrown)
                {
                    this.CurrentWeaponDrawn = WeaponItemType.NONE;
                }
            }
        }

        public MWeapon CurrentMeleeWeapon
        {
            get
            {
                return this.m_currentMeleeWeapon;
            }
            set
            {
                this.m_currentMeleeWeapon = value;
                this.Equipment.MeleeWeapon = this.m_currentMeleeWeapon;
                if (this.m_currentMeleeWeapon == null && CurrentWeaponDrawn == WeaponItemType.Melee)
                {
                    this.CurrentWeaponDrawn = WeaponItemType.NONE;
                }
            }
        }

        public PItem CurrentPowerupItem
        {
            get
            {
                return this.m_currentPowerupItem;
            }
            set
            {
                this.m_currentPowerupItem = value;
            }
        }

        /// <summary>
        /// Returns the weapon properties of the current drawn weapon
        /// </summary>
        public WeaponBaseProperties CurrentDrawnWeaponProperties
        {
            get
            {
                switch (CurrentWeaponDrawn)
                {
                    case WeaponItemType.Handgun: return this.CurrentHandgunWeapon == null ? null : this.CurrentHandgunWeapon.Properties;
                    case WeaponItemType.Melee: return this.GetCurrentMeleeWeaponInUse().Properties;
                    case WeaponItemType.InstantPickup: return null;
                    case WeaponItemType.NONE: return null;
                    case WeaponItemType.Powerup: return this.CurrentPowerupItem == null ? null : this.CurrentPowerupItem.Properties;
                    case WeaponItemType.Rifle: return this.CurrentRifleWeapon == null ? null : this.CurrentRifleWeapon.Properties;
                    case WeaponItemType.Thrown: return this.CurrentThrownWeapon == null ? null : this.CurrentThrownWeapon.Properties;
                    default: return null;
                }
            }
        }

        /// <summary>
        /// Get's the player's fist
        /// </summary>
        public MWeapon CurrentMeleeFists
        {
            get
            {
                return Player.m_meleeFists;
            }
        }

        /// <summary>
        /// Returns the weapon to equip once the drawing animation or rank is completed
        /// </summary>
        public WeaponItemType CurrentWeaponQueued { get; set; }

        /// <summary>
        /// Returns the weapon to sheathe once the sheathing animation or rank is completed
        /// </summary>
        public bool CurrentWeaponSheatheQueued { get; set; }

        /// <summary>
        /// Toggles throwing mode once the weapon can be sheathed (TOGGLE_THROW) - until then this set to true
        /// </summary>
        public bool ThrowingModeToggleQueued { get; set; }
    }
    #endregion
}
