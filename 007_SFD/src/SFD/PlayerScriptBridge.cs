namespace SFD
{
    using System;
    using SFD.Objects;
    using SFDGameScriptInterface;
    
    /// <summary>
    /// This exposes a Player to scripts through IPlayer. Most members check IsRemoved and return a
    /// neutral default. The members that check only for null still answer for a removed player
    /// until Dispose clears the references.
    /// </summary>
    public class PlayerScriptBridge : IPlayer
    {

        #region Fields

        private Player m_player;
        private ObjectPlayer m_objectPlayer;

        #endregion


        #region Constructors

        /// <summary>
        /// Creates a scripting bridge to deal with interaction from within the script environment.
        /// </summary>
        /// <param name="player">The player to represent.</param>
        /// <param name="objectPlayer">The object representing the player in the game world.</param>
        public PlayerScriptBridge(Player player, ObjectPlayer objectPlayer)
        {
            m_player = player;
            m_objectPlayer = objectPlayer;
        }

        #endregion


        public override void Dispose()
        {
            // References are dropped only once the player is removed. Disposing a live player does
            // nothing.
            if (this.IsRemoved)
            {
                m_player = null;
                m_objectPlayer = null;
            }
        }

        #region Scripting functions Player Related

        /// <summary>
        /// Sets the player's fire index to the maximum value.
        /// </summary>
        public override void SetMaxFire()
        {
            if (this.IsRemoved)
            {
                return;
            }
            m_player.ObjectData.SetMaxFire();
        }

        /// <summary>
        /// Removes the oldest fire that the player is currently flagged for.
        /// </summary>
        public override void ClearFire()
        {
            if (this.IsRemoved)
            {
                return;
            }
            m_player.ObjectData.ClearFire();
        }

        /// <summary>
        /// Returns whether or not the player is burning
        /// </summary>
        public override bool IsBurning { get { return !this.IsRemoved ? m_player.Burning : false; } }

        /// <summary>
        /// Gives the specified weapon item to the player
        /// </summary>
        public override bool GiveWeaponItem(WeaponItem weaponItemToGive)
        {
            if (this.IsRemoved)
            {
                return false;
            }

            // The script enum value is cast to short and used as the weapon database ID. An ID
            // with no weapon returns false without touching the player.
            SFD.Weapons.WeaponItem weaponItem = SFD.Weapons.WeaponDatabase.GetWeapon((short)weaponItemToGive);
            return weaponItem != null ? m_player.GrabWeaponItem(weaponItem) : false;
        }

        /// <summary>
        /// Removes the specified weapon item type from the player
        /// </summary>
        public override void RemoveWeaponItemType(WeaponItemType weaponItemTypeToRemove)
        {
            if (this.IsRemoved)
            {
                return;
            }
            // This enum-to-enum cast maps by underlying value. The script and game WeaponItemType
            // enums must keep matching numbers; the same applies to PlayerTeam and Team, and to
            // WeaponItem IDs.
            m_player.RemoveWeaponItem((SFD.Weapons.WeaponItemType)weaponItemTypeToRemove, true);
        }

        /// <summary>
        /// Gets the current statistics of the player
        /// </summary>
        public override IPlayerStatistics Statistics { get { return m_player != null ? m_player.Statisticts : null; } }

        #endregion

        #region Scripting functions IObject compatible

        //
        // Physics & Object workings
        //

        /// <summary>
        /// Gets the current world linear velocity of this player.
        /// </summary>
        /// <returns>Linear velocity in m/s.</returns>
        public override Vector2 GetLinearVelocity()
        {
            // A removed player reports zero velocity instead of its last value.
            return this.IsRemoved ? Vector2.Zero : m_player.WorldBody.GetLinearVelocity().ToSFDVector2();
        }

        /// <summary>
        /// Sets the current world linear velocity of this player.
        /// </summary>
        /// <param name="value">The new linear velocity in m/s.</param>
        public override void SetLinearVelocity(Vector2 value)
        {
            if (this.IsRemoved)
            {
                return;
            }

            // Both the body velocity and the air-control base velocity are set to the value. The
            // server movement and position states are then forced after the body has changed.
            m_player.WorldBody.SetLinearVelocity(value.ToXNAVector2());
            m_player.AirControlBaseVelocity = value.ToXNAVector2();
            m_player.ForceServerMovementState();
            m_player.ForceServerPositionState();
        }

         /// <summary>
        /// Gets the world position of this player.
        /// </summary>
        /// <returns>Vector containing the X and Y of this player's world position.</returns>
        public override Vector2 GetWorldPosition()
        {
            if (this.IsRemoved)
            {
                return Vector2.Zero;
            }

            // The body position is in Box2D units. Scripts receive world units.
            Microsoft.Xna.Framework.Vector2 position = Converter.ConvertBox2DToWorld(m_player.WorldBody.GetPosition());
            return new Vector2(position.X, position.Y);
        }

        /// <summary>
        /// Sets the world position of this player.
        /// </summary>
        /// <param name="worldPosition">The new World position of this player.</param>
        public override void SetWorldPosition(Vector2 worldPosition)
        {
            if (this.IsRemoved)
            {
                return;
            }

            Microsoft.Xna.Framework.Vector2 xnaWorldPosition = worldPosition.ToXNAVector2();
            // The position is passed in world units, with no Box2D conversion here.
            m_player.SetNewWorldPosition(xnaWorldPosition);
        }

        /// <summary>
        /// Gets the aabb of this player.
        /// </summary>
        public override SFDGameScriptInterface.Area GetAABB()
        {
            if (this.IsRemoved)
            {
                // A removed player yields a default Area.
                return new SFDGameScriptInterface.Area();
            }

            Microsoft.Xna.Framework.Rectangle bounds = m_player.GetWorldArea();
            // The arguments are passed as (Y + Height, Left, Y, Right), which treats Y + Height as
            // the top edge.
            SFDGameScriptInterface.Area worldArea = new SFDGameScriptInterface.Area(bounds.Y + bounds.Height, bounds.Left, bounds.Y, bounds.Right);
            return worldArea;
        }



        //
        // Player specific actions
        // 

        /// <summary>
        /// Gets the current health value of this player.
        /// </summary>
        public override float GetHealth() { return !this.IsRemoved ? m_player.Health.CurrentValue : 0; }
        
        /// <summary>
        /// Sets the current health value of this player.
        /// </summary>
        /// <param name="value">The new health value</param>
        public override void SetHealth(float value)
        {
            if (this.IsRemoved)
            {
                return;
            }
            // The value is written directly, with no range check in this method.
            m_player.Health.CurrentValue = value;
        }

        /// <summary>
        /// Returns true if the player is dead, or has been removed
        /// </summary>
        public override bool IsDead { get { return m_player == null ? true : m_player.IsDead; } }

        /// <summary>
        /// Kills the player
        /// </summary>
        public override void Kill()
        {
            if (this.IsRemoved)
            {
                return;
            }
            m_player.Kill();
        }

        /// <summary>
        /// Returns true if the player has been removed
        /// </summary>
        public override bool IsRemoved { get { return m_player == null ? true : m_player.IsRemoved; } }

        /// <summary>
        /// Removes the player from the game world
        /// </summary>
        public override void Remove()
        {
            if (this.IsRemoved)
            {
                return;
            }
            m_player.Remove();
        }

        /// <summary>
        /// Gibs the player
        /// </summary>
        public override void Gib()
        {
            if (this.IsRemoved)
            {
                return;
            }
            m_player.Gib();
        }

        /// <summary>
        /// Gets the name of the player
        /// </summary>
        public override string Name { get { return m_player != null ? m_player.Name : ""; } }

        /// <summary>
        /// Gets the unique identifier of the player
        /// </summary>
        public override int UniqueId { get { return this.UniqueID; } }

        /// <summary>
        /// Gets the unique identifier of the player
        /// </summary>
        public override int UniqueID { get { return m_player != null ? m_player.GetID() : 0; } }

        /// <summary>
        /// Gets the team the player currently is
        /// </summary>
        public override PlayerTeam GetTeam() { return m_player != null ? (PlayerTeam)m_player.CurrentTeam : PlayerTeam.Independent; }

        /// <summary>
        /// Sets the current team of the player
        /// </summary>
        /// <param name="team">The new team of the player</param>
        public override void SetTeam(PlayerTeam team) { if (m_player != null) { m_player.SetCurrentTeam((Team)team); } }

        /// <summary>
        /// Returns true if the player is a bot
        /// </summary>
        public override bool IsBot { get { return m_player != null ? m_player.IsBot : false; } }

        /// <summary>
        /// Returns true if the player is a not a bot
        /// </summary>
        public override bool IsUser { get { return m_player != null ? !m_player.IsBot : false; } }

        /// <summary>
        /// Sets the profile to associate with this player
        /// </summary>
        public override void SetProfile(IProfile profile)
        {
            // Only a missing player is rejected here. A removed player that has not been disposed
            // can still have its profile changed.
            if (m_player == null)
            {
                return;
            }

            if (profile == null)
            {
                // Clearing to the null profile applies and syncs only when the player does not
                // already have it.
                if (!m_player.IsNullProfile)
                {
                    m_player.ApplyProfile(null, false);
                    m_player.SyncPlayerMetaData();
                }
            }
            else if(profile is ProfileScriptBridge)
            {
                ProfileScriptBridge pscriptBridge = (ProfileScriptBridge)profile;
                // This is a reference comparison. Assigning the same profile again skips both the
                // apply and the metadata sync.
                if (m_player.GetProfile() != pscriptBridge.GetProfile())
                {
                    m_player.ApplyProfile(pscriptBridge.GetProfile(), false);
                    m_player.SyncPlayerMetaData();
                }
            }
        }

        /// <summary>
        /// Gets the profile associated with this player
        /// </summary>
        public override IProfile GetProfile()
        {
            return m_player != null ? m_player.GetProfile().ScriptBridge : null;
        }

        /// <summary>
        /// If the player has a user associated with it, get the user identifier number
        /// </summary>
        public override int UserIdentifier { get { return m_player != null ? m_player.UserIdentifier : 0; } }

        /// <summary>
        /// If the player has a user associated with it, return the user object
        /// </summary>
        public override IUser GetUser()
        {
            // The lookup goes through UserIdentifier, so a player with no user asks for ID 0.
            return m_player != null ? m_player.GameWorld.GetUserScriptBridge(this.UserIdentifier) : null;
        }

        /// <summary>
        /// Sets the user associated with this player
        /// </summary>
        public override void SetUser(IUser user)
        {
            if (m_player != null)
            {
                // A null user is stored as user ID 0, the same value UserIdentifier reports for no
                // player.
                m_player.SetUser(user == null ? 0 : user.UserIdentifier);
            }
        }

        /// <summary>
        /// Gets if the player is receiving input from input devices
        /// </summary>
        public override bool IsInputEnabled { get { return m_player != null ? m_player.IsInputEnabled : false; } }

        /// <summary>
        /// Sets if the player is receiving input from input devices
        /// </summary>
        public override void SetInputEnabled(bool value)
        {
            if (m_player == null)
            {
                return;
            }
            m_player.SetInputEnabled(value);
        }

        /// <summary>
        /// Runs the player to the specified position in world coordinates.
        /// </summary>
        /// <param name="worldPosition">The world position to run to where x is the new position</param>
        /// <param name="facingDirection">The direction the player will face when reaching the new position (1 or -1)</param>
        public override void RunToPosition(Vector2 worldPosition, int facingDirection)
        {
            if (m_player == null)
            {
                return;
            }
            // The coordinates are copied into an XNA vector unchanged, so RunToPosition receives
            // world units.
            m_player.RunToPosition(new Microsoft.Xna.Framework.Vector2(worldPosition.X, worldPosition.Y), facingDirection);
        }

        /// <summary>
        /// Gets the current facing direction of this player.
        /// </summary>
        public override int FacingDirection { get { return m_player != null ? m_player.LastDirectionX : 1; } }

        /// <summary>
        /// Returns true if the player is currently in middle of a jump
        /// </summary>
        public override bool IsInMidAir { get { return m_player != null ? m_player.InAir : false; } }

        /// <summary>
        /// Returns true if the player is currently standing on the ground
        /// </summary>
        public override bool IsOnGround { get { return m_player != null ? !m_player.InAir : false; } }

        /// <summary>
        /// Is the player running?
        /// </summary>
        public override bool IsRunning { get { return m_player != null ? m_player.Running : false; } }

        /// <summary>
        /// Is the player sprinting?
        /// </summary>
        public override bool IsSprinting { get { return m_player != null ? m_player.Sprinting : false; } }

        /// <summary>
        /// Is the player walking?
        /// </summary>
        public override bool IsWalking { get { return m_player != null ? m_player.Walking : false; } }

        /// <summary>
        /// Is the player falling?
        /// </summary>
        public override bool IsFalling { get { return m_player != null ? m_player.Falling : false; } }

        /// <summary>
        /// Is the player crouching?
        /// </summary>
        public override bool IsCrouching { get { return m_player != null ? m_player.Crouching : false; } }

        /// <summary>
        /// Is the player rolling?
        /// </summary>
        public override bool IsRolling { get { return m_player != null ? m_player.Rolling : false; } }

        /// <summary>
        /// Is the player diving?
        /// </summary>
        public override bool IsDiving { get { return m_player != null ? m_player.Diving : false; } }

        /// <summary>
        /// Is the player staggering?
        /// </summary>
        public override bool IsStaggering { get { return m_player != null ? m_player.Staggering : false; } }

        /// <summary>
        /// Is the player taking cover?
        /// </summary>
        public override bool IsTakingCover { get { return m_player != null ? m_player.TakingCover : false; } }

        /// <summary>
        /// Is the player climbing?
        /// </summary>
        public override bool IsClimbing { get { return m_player != null ? m_player.Climbing : false; } }

        /// <summary>
        /// Is the player reloading?
        /// </summary>
        public override bool IsReloading { get { return m_player != null ? m_player.Reloading || m_player.ReloadingToggle : false; } }

        /// <summary>
        /// Is the player doing nothing (no actions, not reloading etc.)
        /// </summary>
        public override bool IsIdle { get { return m_player != null ? m_player.CurrentAction == PlayerAction.Idle : false; } }

        /// <summary>
        /// Is the player drawing a weapon?
        /// </summary>
        public override bool IsDrawingWeapon { get { return m_player != null ? m_player.CurrentAction == PlayerAction.DrawWeapon : false; } }

        /// <summary>
        /// Is the player hip firing?
        /// </summary>
        public override bool IsHipFiring { get { return m_player != null ? m_player.CurrentAction == PlayerAction.HipFire : false; } }

        /// <summary>
        /// Is the player manually aiming?
        /// </summary>
        public override bool IsManualAiming { get { return m_player != null ? m_player.CurrentAction == PlayerAction.ManualAim : false; } }

        /// <summary>
        /// Is the player kicking?
        /// </summary>
        public override bool IsKicking { get { return m_player != null ? m_player.CurrentAction == PlayerAction.Kick : false; } }

        /// <summary>
        /// Is the player blocking?
        /// </summary>
        public override bool IsBlocking { get { return m_player != null ? m_player.CurrentAction == PlayerAction.Block : false; } }

        /// <summary>
        /// Is the player throwing?
        /// </summary>
        public override bool IsThrowing { get { return m_player != null ? m_player.CurrentAction == PlayerAction.ThrowThrowing : false; } }
            
        /// <summary>
        /// Is the player jump kicking?
        /// </summary>
        public override bool IsJumpKicking { get { return m_player != null ? m_player.CurrentAction == PlayerAction.JumpKick : false; } }

        /// <summary>
        /// Is the player jump attacking?
        /// </summary>
        public override bool IsJumpAttacking { get { return m_player != null ? m_player.CurrentAction == PlayerAction.JumpAttack : false; } }

        /// <summary>
        /// Is the player melee attacking?
        /// </summary>
        public override bool IsMeleeAttacking { get { return m_player != null ? m_player.CurrentAction == PlayerAction.MeleeAttack1 || m_player.CurrentAction == PlayerAction.MeleeAttack2 || m_player.CurrentAction == PlayerAction.MeleeAttack3 : false; } }
            
        /// <summary>
        /// Is the player ledge grabbing?
        /// </summary>
        public override bool IsLedgeGrabbing { get { return m_player != null ? m_player.LedgeGrabbing : false; } }

        /// <summary>
        /// Is the player in knees death mode?
        /// </summary>
        public override bool IsDeathKneeling { get { return m_player != null ? m_player.DeathKneeling : false; } }

        /// <summary>
        /// Is the player laying on ground?
        /// </summary>
        public override bool IsLayingOnGround { get { return m_player != null ? m_player.LayingOnGround : false; } }

        /// <summary>
        /// Is the player disabled?
        /// </summary>
        public override bool IsDisabled { get { return m_player != null ? m_player.CurrentAction == PlayerAction.Disabled : false; } }

        /// <summary>
        /// Sets the bot type of this player
        /// </summary>
        public override void SetBotType(BotType botType)
        {
            if (m_player != null) 
            { 
                m_player.SetBotType(botType); 
            } 
        }

        /// <summary>
        /// Gets the bot type of the player
        /// </summary>
        public override BotType BotType { get { return m_player != null ? m_player.BotType : BotType.None; } }

        /// <summary>
        /// Returns the weapon item type the player is currently holding
        /// </summary>
        public override WeaponItemType CurrentWeaponDrawn { get { return m_player != null ? (WeaponItemType)m_player.CurrentWeaponDrawn : WeaponItemType.NULL; } }

        /// <summary>
        /// Returns the melee weapon the player is currently holding
        /// </summary>
        public override MeleeWeaponItem CurrentMeleeWeapon 
        { 
            get 
            { 
                // The makeshift flag is always false here. Durability is reported as fullness, not
                // as a raw value.
                return m_player != null && m_player.CurrentMeleeWeapon != null ? new MeleeWeaponItem((WeaponItem)m_player.CurrentMeleeWeapon.Properties.WeaponID, (float)m_player.CurrentMeleeWeapon.Durability.Fullness, false) : new MeleeWeaponItem(WeaponItem.NONE, 0, false); 
            } 
        }

        /// <summary>
        /// Returns the makeshift melee weapon the player is currently holding
        /// </summary>
        public override MeleeWeaponItem CurrentMeleeMakeshiftWeapon
        {
            get
            {
                // The flag is true only when a makeshift weapon exists. The empty result uses
                // false, the same as CurrentMeleeWeapon.
                return m_player != null && m_player.CurrentMeleeMakeshiftWeapon != null ? new MeleeWeaponItem((WeaponItem)m_player.CurrentMeleeMakeshiftWeapon.Properties.WeaponID, (float)m_player.CurrentMeleeMakeshiftWeapon.Durability.Fullness, true) : new MeleeWeaponItem(WeaponItem.NONE, 0, false);
            }
        }

        /// <summary>
        /// Returns the primary weapon (rifles) the player is currently holding
        /// </summary>
        public override RifleWeaponItem CurrentPrimaryWeapon 
        { 
            get 
            { 
                // The primary slot maps to the rifle, with rounds, spare mags and mag size
                // converted to int. With no rifle, every value is NONE or 0.
                return m_player != null && m_player.CurrentRifleWeapon != null ? new RifleWeaponItem((WeaponItem)m_player.CurrentRifleWeapon.Properties.WeaponID, (int)m_player.CurrentRifleWeapon.CurrentRoundsInWeapon, (int)m_player.CurrentRifleWeapon.CurrentSpareMags, (int)m_player.CurrentRifleWeapon.Properties.MaxRoundsInMag) : new RifleWeaponItem(WeaponItem.NONE, 0, 0, 0);
            } 
        }

        /// <summary>
        /// Returns the secondary weapon (handguns) the player is currently holding
        /// </summary>
        public override HandgunWeaponItem CurrentSecondaryWeapon 
        { 
            get 
            { 
                // The secondary slot maps to the handgun, in the same shape as the primary.
                return m_player != null && m_player.CurrentHandgunWeapon != null ? new HandgunWeaponItem((WeaponItem)m_player.CurrentHandgunWeapon.Properties.WeaponID, (int)m_player.CurrentHandgunWeapon.CurrentRoundsInWeapon, (int)m_player.CurrentHandgunWeapon.CurrentSpareMags, (int)m_player.CurrentHandgunWeapon.Properties.MaxRoundsInMag) : new HandgunWeaponItem(WeaponItem.NONE, 0, 0, 0);
            } 
        }

        /// <summary>
        /// Returns the thrown item the player is currently holding
        /// </summary>
        public override ThrownWeaponItem CurrentThrownItem 
        { 
            get 
            { 
                return m_player != null && m_player.CurrentThrownWeapon != null ? new ThrownWeaponItem((WeaponItem)m_player.CurrentThrownWeapon.Properties.WeaponID, (int)m_player.CurrentThrownWeapon.NumberOfThrowablesLeft) : new ThrownWeaponItem(WeaponItem.NONE, 0);
            } 
        }

        /// <summary>
        /// Returns the powerup item the player is currently holding
        /// </summary>
        public override PowerupWeaponItem CurrentPowerupItem 
        { 
            get 
            {
                // With a player but no powerup, the value is (WeaponItem)(-1). Only a missing
                // player yields WeaponItem.NONE.
                return m_player != null ? new PowerupWeaponItem((WeaponItem)(m_player.CurrentPowerupItem == null ? -1 : m_player.CurrentPowerupItem.Properties.WeaponID)) : new PowerupWeaponItem(WeaponItem.NONE);
            } 
        }

        //
        // Possible summoner conditions
        // 

        /// <summary>
        /// Gets or sets the custom id of this player.
        /// </summary>
        /// <remarks>
        /// Custom identifiers can be used to identify this object within summoner events or via scripting.
        /// </remarks>
        public override String CustomID
        {
            get
            {
                if (this.IsRemoved) { return ""; }
                // An object without the CustomID property always reads as an empty string.
                if (m_objectPlayer.Properties.Exists(ObjectPropertyID.Object_CustomID))
                {
                    return (String)m_objectPlayer.Properties.Get(ObjectPropertyID.Object_CustomID).Value;
                }
                return "";
            }
            set
            {
                if (this.IsRemoved) { return; }
                // Setting a CustomID on an object without the property is silently ignored.
                if (m_objectPlayer.Properties.Exists(ObjectPropertyID.Object_CustomID))
                {
                    // Each new string gets the number Count + 1, so numbers start at 1. A string
                    // already in the table reuses its number.
                    if (!m_objectPlayer.GameWorld.CustomIDTableLookup.ContainsKey(value))
                    {
                        m_objectPlayer.GameWorld.CustomIDTableLookup.Add(value, (int)m_objectPlayer.GameWorld.CustomIDTableLookup.Count + 1);
                    }
                    // Both the numeric ID and the stored string are updated, so later reads return
                    // the string just assigned.
                    m_objectPlayer.CustomID = m_objectPlayer.GameWorld.CustomIDTableLookup[value];
                    m_objectPlayer.Properties.Get(ObjectPropertyID.Object_CustomID).Value = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the custom id of this player.
        /// </summary>
        /// <remarks>
        /// Custom identifiers can be used to identify this object within summoner events or via scripting.
        /// </remarks>
        public override String CustomId
        {
            get { return this.CustomID; }
            set { this.CustomID = value; }
        }


        #endregion
        

        #region Interface Extra


        /// <summary>
        /// updateConnectedObjects is ignored; the call behaves exactly like the one-argument
        /// overload.
        /// </summary>
        public override void SetWorldPosition(Vector2 worldPosition, bool updateConnectedObjects)
        {
            SetWorldPosition(worldPosition);
        }


        /// <summary>
        /// Players report a fixed angle of 0, and the angle setters do nothing.
        /// </summary>
        public override float GetAngle()
        {
            return 0f;
        }


        public override void SetAngle(float value)
        {
            //no operation
        }


        public override void SetAngle(float value, bool updateConnectedObjects)
        {
            //no operation
        }


        /// <summary>
        /// updateConnectedObjects is ignored here too.
        /// </summary>
        public override void SetLinearVelocity(Vector2 value, bool updateConnectedObjects)
        {
            SetLinearVelocity(value);
        }


        /// <summary>
        /// Angular velocity always reads 0, and its setters do nothing.
        /// </summary>
        public override float GetAngularVelocity()
        {
            return 0f;
        }


        public override void SetAngularVelocity(float value)
        {
            //no operation
        }


        public override void SetAngularVelocity(float value, bool updateConnectedObjects)
        {
            //no operation
        }


        /// <summary>
        /// The body type always reads Dynamic, and SetBodyType does nothing.
        /// </summary>
        public override BodyType GetBodyType()
        {
            return BodyType.Dynamic;
        }


        public override void SetBodyType(BodyType type)
        {
            //no operation
        }


        public override bool CanBurn { get { return true; } }


        /// <summary>
        /// This is read from the world object, not the Player, so it is false once Dispose has
        /// cleared m_objectPlayer.
        /// </summary>
        public override bool RemovalInitiated { get { return m_objectPlayer != null && m_objectPlayer.RemovalInitiated; } }


        public override bool DestructionInitiated { get { return m_objectPlayer != null && m_objectPlayer.DestructionInitiated; } }


        public override void Destroy()
        {
            if (this.IsRemoved)
            {
                return;
            }
            // Destruction goes through the world object rather than the Player.
            m_objectPlayer.Destroy();
        }


        public override SizeableType Sizeable
        {
            get { return SizeableType.None; }
        }


        public override Point GetSizeFactor()
        {
            // Players are not sizeable; the factor is always 1 × 1 and SetSizeFactor does nothing.
            return new Point(1, 1);
        }


        public override void SetSizeFactor(Point size)
        {
            //no operation
        }


        public override int GetAnimationFrame()
        {
            // Players report a single animation frame at index 0. The animation setters and
            // controls do nothing.
            return 0;
        }


        public override int GetTotalAnimationFrames()
        {
            return 1;
        }


        public override void SetAnimationFrame(int frame)
        {
            //no operation
        }


        public override void SetAnimationFrame(int frame, bool paused)
        {
            //no operation
        }


        public override bool IsAnimationPaused()
        {
            return false;
        }


        public override void PauseAnimation()
        {
            //no operation
        }


        public override void PlayAnimation()
        {
            //no operation
        }


        public override void TrackAsMissile(bool value)
        {
            //no operation
        }


        /// <summary>
        /// Players never report as missiles, and TrackAsMissile has no effect.
        /// </summary>
        public override bool IsMissile { get { return false; } }


        public override void SetStickyFeet(bool value)
        {
            //no operation
        }


        public override bool GetStickyFeet()
        {
            return false;
        }


        public override float GetMass()
        {
            // Mass always reads 0, and SetMass does nothing.
            return 0f;
        }


        public override void SetMass(float mass)
        {
            //no operation
        }


        #endregion
    }
}
