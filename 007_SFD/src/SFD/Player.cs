/*
 * Sets a player up, binds it to a game user, reacts to main animation frame events and tears it
 * down again. When given a world body, the constructor links the player to its ObjectData and a
 * PlayerScriptBridge and finds the polygon and non-sensor circle fixtures whose filter data it
 * copies. On the server, a change of user pushes metadata to all clients through
 * SyncPlayerMetaData, and UpdatePlayerMetaData applies such data on any owner. Animation events
 * drive weapon callbacks, sounds, melee and kick hits and returns to idle, split by who controls
 * the player. Remove kills the player before marking it removed, and Dispose releases world and
 * script references once.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Lidgren.Network;
using SFD.Weapons;
using SFD.Effects;
using SFD.Projectiles;
using SFD.Materials;
using SFD.Code;
using Box2D.XNA;

namespace SFD
{
    public partial class Player
    {
		#region Fields

		//Package internal
		internal Vector2 LastOnGroundPosition = Vector2.Zero;
		internal Vector2? LastCaughtInDiveVelocity = null;

		private float FALL_DAMAGE_TRESHOLD_RADIUS = 0.32f;

		//Package private
		private List<ObjectImpactData> m_registeredObjectImpacts = new List<ObjectImpactData>();

		private List<Fixture> m_ledgeGrabaabbFixtures = new List<Fixture>(8);
		
		/// <summary>
		/// The names are upper-cased once here, so a case-sensitive comparison only matches names
		/// that are upper-case too.
		/// </summary>
		private string[] m_invalidCovers = new string[]{ "ArmyTruck00Back1".ToUpper(),
														 "ArmyTruck00Back2".ToUpper(),
														 "ArmyTruck00Front".ToUpper(),
														 "RoofDuct00".ToUpper(),
														 "Elevator00".ToUpper() };

		private Color m_currentTeamColor = Color.White;

		private bool m_polygonFixtureEnabled = true;

		private Vector2 m_nameTextSize = Vector2.Zero;

		private Color m_teamColor = Color.White;

		/// <summary>
		/// Returned as-is by CurrentlyOverlappingPlayers, so callers share and can change this same
		/// dictionary.
		/// </summary>
		private Dictionary<Player, double> m_currentlyOverlappingPlayers = new Dictionary<Player, double>();

		private SFD.Code.Player.LedgeGrabbingData m_ledgeGrabbingData = new SFD.Code.Player.LedgeGrabbingData();

		private WeaponItemType m_autoDropWeapon = WeaponItemType.NONE;

		//Velocity/Position before Box2D.World.Step() for physics differential calculation
		private Vector2 m_preBox2DLinearVelocity = Vector2.Zero;
		/// <summary>
		/// Read outside through PreBox2DPosition, and PreWorld2DPosition converts it to world units
		/// on every read.
		/// </summary>
		private Vector2 m_preBox2DPosition = Vector2.Zero;

		/// <summary>
		/// Filled by AddLedgeGrabFixtureCheck, then read and cleared by CheckLedgeGrabFixtures.
		/// </summary>
		private List<LedgeGrabFixtureCheck> m_checkLedgeGrabFixtures = new List<LedgeGrabFixtureCheck>();

		private Vector2 m_setLinearVelocity = Vector2.Zero;
		private Vector2 m_standingOnBodyRelativePosition = Vector2.Zero;
		private Vector2 m_standingOnBodyVelocity = Vector2.Zero;

		private Vector2 m_checkDeathLedgeLastBox2DVelocity = Vector2.Zero;

		private Vector2 m_lastStuckInFallingPos = Vector2.Zero;
		private int m_dropAllWeaponsUpdateDelay = 2;
		private Vector2 m_climbTopNormal = Vector2.Zero;

		private Dictionary<int, float> m_ignoredBodyIDs = new Dictionary<int, float>();
		private List<Pair<ObjectData, float>> m_tempIgnoreObjectImpacts = new List<Pair<ObjectData, float>>();
		private Dictionary<int, float> m_recentlyHitObjectsInKick = new Dictionary<int, float>();

		private float FLASH_TIME_LIGHT = 80;
		private float FLASH_TIME_CHARGE = 150;

		private Profile m_currentProfile = new Profile();

        private int m_meleeHitAnim = 1;

		private string m_meleeAnimUpperLast = "";

		private int m_softUpdatePart = -1;

        private int m_animationUpperOverrideLastWaitFrame = -1;

        private float m_lastClientEnergy = 1f;

		#endregion

		#region Instantiation

        public Player(GameSFD game, Body worldBody, GameWorld gameWorld, GameOwnerEnum gameOwner)
        {
            // Both input state arrays have 32 entries, all false at the start.
            m_states = new bool[32];
            m_prevStatesOnUpdate = new bool[32];

            for (int i = 0; i < m_states.Length; i++)
            {
                m_states[i] = false;
                m_prevStatesOnUpdate[i] = false;
            }

            this.VirtualKeyboard = new PlayerVirtualKeyboard();

			Shake = new ShakeValues();
			Statisticts = new PlayerStatistics();

			// A new player starts as a bot with no bot type; UpdatePlayerMetaData and SetUser
			// change this later.
			m_isBot = true;

			m_botType = SFDGameScriptInterface.BotType.None;
			
			Flash = false;

            SetInputEnabled(true);
            
            m_font = Constants.Font1;            

			m_game = game;

            InitPlayerPresentation(m_game);

            m_bars = new BarMeter[3];

            // Health and Energy get ENERGY_RECHARGE_COOLDOWN for both BarMeter arguments, while
            // Armor gets 0 as its second.
            Health = new BarMeter(ENERGY_RECHARGE_COOLDOWN, ENERGY_RECHARGE_COOLDOWN);
            Armor = new BarMeter(ENERGY_RECHARGE_COOLDOWN, 0);
            Energy = new BarMeter(ENERGY_RECHARGE_COOLDOWN, ENERGY_RECHARGE_COOLDOWN);

            RemovedTime = 0;
            DeadTime = 0;


            //Targeting system
            ManualAimBox2DTargetPosition = new ManualAimTargetPosition();
            ManualAimBox2DTargetPosition.PositionEnabled = false;

			GameOwner = gameOwner;

            m_gameWorld = gameWorld;

            CurrentHandgunWeapon = null;
            CurrentRifleWeapon = null;
            CurrentThrownWeapon = null;
            CurrentMeleeWeapon = null;
            CurrentPowerupItem = null;

            // Without a world body the player gets no ObjectData or ScriptBridge and the fixture
            // lookups below are skipped, so members that use them need a body.
            if (worldBody != null)
            {
                WorldBody = worldBody;


                //Setup script bridge
                this.ObjectData = SFD.ObjectData.Read(worldBody.GetFixtureList());
                // The ObjectData and the player refer to each other, and the ObjectData's
                // ScriptBridge is the same PlayerScriptBridge, so scripts that hold the object
                // reach this player.
                this.ObjectData.InternalData = this;
                this.ScriptBridge = new PlayerScriptBridge(this, (SFD.Objects.ObjectPlayer)this.ObjectData);
                this.ObjectData.ScriptBridge = this.ScriptBridge;
            }
            FireSequence = new FireSequenceValues(this);
            TimeSequence = new TimeSequenceValues(this);
			Movement = PlayerMovement.Idle;
			CurrentAction = PlayerAction.Idle;

			InitCurrentTeam(Team.Independent);

            StandingOnGround = false;

            CurrentWeaponDrawn = WeaponItemType.NONE;
            CurrentWeaponQueued = WeaponItemType.NONE;
            m_autoDropWeapon = WeaponItemType.NONE;

            StandingOnBody = null;

			AimAngle = 0;
			AimSpeed = 0;
			AimMessageCount = new NetMessageCount();
			ClientDataNetMessageCount = new NetMessageCount();

			//Weapon singleton initialization
			if (m_meleeFists == null)
			    m_meleeFists = WeaponDatabase.GetWeapon(7).MWeaponData;
            // Like the fists above, the feet weapon data is loaded only while still null, from
            // weapon database ids 7 and 22 respectively, and then kept for later players.
            if (m_meleeFeet == null)
                m_meleeFeet = WeaponDatabase.GetWeapon(22).MWeaponData;

            //Animation events
            SecondSubAnimationFrameEvent += Player_SecondSubAnimationFrameEvent;

			// Six ray cast inputs, each with a maxFraction of 1, so a cast covers the full length
			// of its segment.
			m_rayCastInputs = new RayCastInput[6];
			for (int i = 0; i < m_rayCastInputs.Length; i++)
				m_rayCastInputs[i].maxFraction = 1;

            if (WorldBody != null)
            {
                // The world's contact listener is cast to WorldContactListener; a listener of
                // another type would make this cast throw.
                m_worldContactListener = (WorldContactListener)WorldBody.GetWorld().ContactListener;
                m_playerFixturePolygon = WorldBody.GetFixtureList();
                m_playerFixtureCircle = WorldBody.GetFixtureList();
                // The walks stop at the first polygon and at the first circle that is not a
                // sensor; the body needs both, or the walk runs off the end of the fixture list.
                while (m_playerFixturePolygon.ShapeType != ShapeType.Polygon)
                    m_playerFixturePolygon = m_playerFixturePolygon.GetNext();
                while (m_playerFixtureCircle.ShapeType != ShapeType.Circle || m_playerFixtureCircle.IsSensor())
                    m_playerFixtureCircle = m_playerFixtureCircle.GetNext();
                m_playerFixturePolygon.GetFilterData(out m_playerFilterCollision);
                // A copy of the polygon's filter with category and mask bits set to zero; a
                // fixture given it collides with nothing.
                m_playerFilterNoCollision = m_playerFilterCollision;
                m_playerFilterNoCollision.categoryBits = 0x0000;
                m_playerFilterNoCollision.maskBits = 0x0000;
                m_projectileMissed = new List<Projectile>();
            }

            //Crosshair texture
            if (m_textureCrosshair == null)
                m_textureCrosshair = SFD.Tiles.Textures.GetTexture("CROSSHAIR");

            CaughtByPlayerID = 0;
            HoldingPlayerID = 0;
            DisableJumpWhileHoldingUpKey = false;
            DisableFireWhileHoldingAttackKey = false;
            Contacts = new PlayerContacts(this);

            SlowmotionFactor = 1f;
            SlowmotionProjectileFactor = 1f;
        }

		#endregion

		#region GameUser

		/// <summary>
		/// Returns null when no GameUser can be found, as does GetGameConnectionTag below.
		/// </summary>
		public GameSlot GetGameSlot()
		{
            GameUser gameUser = GetGameUser();
			if (gameUser != null)
			{
                return gameUser.GameSlot;
			}
			return null;
		}

		internal GameConnectionTag GetGameConnectionTag()
		{
            GameUser gameUser = GetGameUser();
			if (gameUser != null)
			{
				return gameUser.GetGameConnectionTag();
			}
			return null;
		}

		/// <summary>
		/// A UserIdentifier of 0 means no user. The cached user is reused while it is not disposed
		/// and still has the same identifier; otherwise it is looked up again in GameInfo and
		/// cached, which may cache null. Without a GameWorld or GameInfo the cache is cleared and
		/// null returned.
		/// </summary>
		public GameUser GetGameUser()
		{
            if (UserIdentifier != 0)
            {
                if (m_gameUserCache != null && !m_gameUserCache.IsDisposed && m_gameUserCache.UserIdentifier == UserIdentifier)
                {
                    return m_gameUserCache;
                }
                if (this.GameWorld != null && this.GameWorld.GameInfo != null)
                {
                    m_gameUserCache = this.GameWorld.GameInfo.GetGameUserByUserIdentifier(this.UserIdentifier);
                }
                else
                {
                    m_gameUserCache = null;
                }
                return m_gameUserCache;
            }
            return null;
        }

		#endregion

		#region Disposing

		public bool IsDisposed
		{
			get { return m_isDisposed; }
		}

        public void Dispose()
        {
            // The flag makes a second call return at once, so teardown runs only once.
            if (m_isDisposed) { return; }
            m_isDisposed = true;
            
			if (this.ObjectData != null)
			{
				this.ObjectData.Dispose();
				this.ObjectData = null;
			}

            // The body is destroyed only while it still belongs to a world; the ObjectData is
            // disposed first, while both references are still set.
            if (WorldBody != null && WorldBody.GetWorld() != null)
            {
                WorldBody.GetWorld().DestroyBody(WorldBody);
                WorldBody = null;
            }

			this.ScriptBridge = null;
			m_worldContactListener = null;
			m_playerFixturePolygon = null;
			m_playerFixtureCircle = null;
			AnimationUpperOverride = null;

            m_game = null;

            CurrentHandgunWeapon = null;
            CurrentRifleWeapon = null;
            CurrentMeleeWeapon = null;
            CurrentPowerupItem = null;

            RemovePlayerPresentation();

            m_states = null;
            m_bars = null;

            m_gameWorld = null;
            m_gameUserCache = null;

            if (m_projectileMissed != null)
            {
                this.m_projectileMissed.Clear();
                this.m_projectileMissed = null;
            }

            if (m_disabledFixturesForLedgeGrab != null)
            {
                m_disabledFixturesForLedgeGrab.Clear();
                m_disabledFixturesForLedgeGrab = null;
            }

            if (m_writeProjUpdateDataPool != null)
            {
                m_writeProjUpdateDataPool.Clear();
                m_writeProjUpdateDataPool = null;
            }

            this.VirtualKeyboard = null;

			// FireSequence and TimeSequence are disposed without a null check, so both must still
			// be set here.
			FireSequence.Dispose();
			FireSequence = null;

			TimeSequence.Dispose();
			TimeSequence = null;

			StandingOnBody = null;
			
			AimMessageCount = null;

			// Removes the handler added in the constructor.
			SecondSubAnimationFrameEvent -= Player_SecondSubAnimationFrameEvent;

			m_rayCastInputs = null;
        }

		#endregion

		#region Update Player Metadata; Called Exclusively on Server

		/// <summary>
		/// Acts only when this instance is the server. The data is stamped with the server's next
		/// invariant sequence number and sent to every connection; a missing Server logs an error
		/// and sends nothing.
		/// </summary>
		public void SyncPlayerMetaData() //Called Exclusively on Server
		{
			if (GameOwner == GameOwnerEnum.Server)
			{
				if (m_game.Server != null)
				{
					NetMessage.PlayerUpdateMetaData.Data data = new NetMessage.PlayerUpdateMetaData.Data(this, m_game.Server.NextInvariantSequenceNr());

					NetOutgoingMessage message = NetMessage.PlayerUpdateMetaData.Write(ref data, GameSFD.Handle.Server.NetServer.CreateMessage());
					GameSFD.Handle.Server.NetServer.SendToAll(message, null, NetMessage.PlayerUpdateMetaData.Delivery.Method, NetMessage.PlayerUpdateMetaData.Delivery.Channel);
				}
				else
				{
					ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Player.SyncPlayerMetaData - Server is null");
				}
			}
		}

        /// <summary>
        /// Overwrites team, bot flags, user identifier, profile and name from the received data,
        /// whatever the game owner.
        /// </summary>
        internal void UpdatePlayerMetaData(NetMessage.PlayerUpdateMetaData.Data data) // GameOwner doesn't matter
        {
            InitCurrentTeam(data.Team);
            m_isBot = data.IsBot;
            m_botType = data.BotType;
            this.UserIdentifier = data.UserIdentifier;
            ApplyProfile(data.Profile, false);
            SetName(data.Name);
        }

		/// <summary>
		/// Clients throw. An id of 0 turns the player into a bot named "CPU"; a nonzero id binds
		/// that user, or logs an error and falls back to 0 when GameInfo has no such user. Calling
		/// with the current id changes nothing.
		/// </summary>
		public void SetUser(int newUserIdentifier)
		{
			if (GameOwner == GameOwnerEnum.Client)
			{
				throw new Exception("Client musn't call Player.SetUser()");
			}

			if (newUserIdentifier == 0)
			{
				// A player that already has no user is left alone and nothing is sent.
				if (this.UserIdentifier != 0)
				{
					this.UserIdentifier = 0;
					SetName("CPU");
					SetIsBot(true);
					// Both branches release held keys, send metadata, reset the client message
					// counts and force the server movement and position state, in this order.
					ReleaseAllVirtualKeys();
					SyncPlayerMetaData();
					ClientDataNetMessageCount.ResetMessageCountSendReceive();
					ForceServerMovementState(30);
					ForceServerPositionState();
				}
			}
			else 
			{
				if (this.UserIdentifier != newUserIdentifier)
				{
                    // Another player holding this user is first reset to 0 through a recursive
                    // SetUser call, so the id is not left bound to two players.
                    Player oldPlayer = this.GameWorld.GetPlayerByUserIdentifier(newUserIdentifier);
					if (oldPlayer != null)
					{
						oldPlayer.SetUser(0);
					}
	
					GameUser user = this.GameWorld.GameInfo.GetGameUserByUserIdentifier(newUserIdentifier);
					if (user != null)
					{
						this.UserIdentifier = newUserIdentifier;
						SetName(user.GetProfileName());
						SetIsBot(user.IsBot);
						ReleaseAllVirtualKeys();
						SyncPlayerMetaData();
						ClientDataNetMessageCount.ResetMessageCountSendReceive();
                        ForceServerMovementState(30);
                        ForceServerPositionState();
                    }
					else
					{
						ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "SetUser() didn't find GameUser with ID " + newUserIdentifier);
						SetUser(0);
					}
				}
			}
		}
		
		#endregion

		#region Animation Main Frame Events

		/// <summary>
		/// Handles one animation event for one sub-animation, 0 or 1. The steps run in order:
		/// weapon callback for sub-animation 1, manual-aim reset, the upper-body override, throw
		/// release, sounds and effects off the server, local-host logic, melee and kick hits,
		/// returns to idle for the server or local host, and finally the end of a roll.
		/// </summary>
		private void HandleAnimationMainEven(AnimationEvent animationEvent, int subAnimation)
		{
			Player player = this;
			bool playerControlledByLocalHost; //Excluding bots
			bool playerControlledByLocalHostOrServer; //Excluding pure clients
			player.GetPlayerKeyActions(out playerControlledByLocalHost, out playerControlledByLocalHostOrServer);

            // Events of sub-animation 1 go to the drawn weapon's OnSubAnimationEvent with that
            // animation and its current frame index; with no weapon drawn, or none in use, nothing
            // is called.
            if (subAnimation == 1)
            {
                switch (player.CurrentWeaponDrawn)
                {
                    case WeaponItemType.Handgun:
                    case WeaponItemType.Rifle:
                        RWeapon rWeapon = player.GetCurrentRangedWeaponInUse();
                        if (rWeapon != null)
                            rWeapon.OnSubAnimationEvent(player, animationEvent, m_subAnimations[1].GetAnimation(), m_subAnimations[1].GetCurrentFrameIndex());
                        break;
                    case WeaponItemType.Melee:
                        MWeapon mWeapon = player.GetCurrentMeleeWeaponInUse();
                        if (mWeapon != null)
                            mWeapon.OnSubAnimationEvent(player, animationEvent, m_subAnimations[1].GetAnimation(), m_subAnimations[1].GetCurrentFrameIndex());
                        break;
                    case WeaponItemType.Thrown:
                        TWeapon tWeapon = player.GetCurrentThrownWeaponInUse();
                        if (tWeapon != null)
                            tWeapon.OnSubAnimationEvent(player, animationEvent, m_subAnimations[1].GetAnimation(), m_subAnimations[1].GetCurrentFrameIndex());
                        break;
                    default:
                        break;
                }
            }

            if (animationEvent == AnimationEvent.AnimationRestart)
            {
                // ManualAimStart is cleared here, so only the first restart after manual aim
                // begins calls ForceHardAnimationReset.
                if (player.ManualAimStart && player.CurrentAction == PlayerAction.ManualAim && subAnimation == 1)
                {
                    player.ManualAimStart = false;
                    player.ForceHardAnimationReset(false);
                }
            }

            //Run upper-body animation overrides if any exist
            IPlayerUpperAnimationOverride animOverride = player.AnimationUpperOverride;
            // Runs only while the override's named animation is the one playing on this
            // sub-animation. On restart the override is cleared before
            // OverrideUpperAnimationFinished runs and is put back only if the callback sets
            // KeepOverrideAnimationAlive; keeping it replaces any override the callback itself
            // installed.
            if (animOverride != null)
            {
                SubAnimationPlayer subAnimPlayer = player.GetSubAnimations()[subAnimation];
                if (subAnimPlayer.GetAnimation().Name == animOverride.OverrideUpperAnimation())
                {
                    animOverride.OverrideUpperAnimationEnterFrame(player, animationEvent, subAnimPlayer);

                    //Check if animation should end
                    if (animationEvent == AnimationEvent.AnimationRestart)
                    {
                        player.AnimationUpperOverride = null;
                        IPlayerUpperAnimFinishedArgs args;
                        // Starts false, so the override ends unless the callback asks to keep it.
                        args.KeepOverrideAnimationAlive = false;
                        animOverride.OverrideUpperAnimationFinished(player, ref args);

                        if (!args.KeepOverrideAnimationAlive)
                        {
                            animOverride = null;
                        }
                        else
                        {
                            player.AnimationUpperOverride = animOverride; // Undoes the 'AnimationUpperOverride = null' on top
                        }
                    }
                }
            }

			// A throw is released on every owner, not only the controlling one.
			if (animationEvent == AnimationEvent.Throw)
			{
				player.ReleaseThrow();
			}

			//Sound and effect
			if (GameOwner != GameOwnerEnum.Server)
			{
				// Sounds and effects run on every owner except the server.
				switch (animationEvent)
				{
					case AnimationEvent.MeleeHit:
					case AnimationEvent.KickHit:
                        //Bring player in front
                        if (GameWorld != null)
                        {
                            // Melee and kick hits queue the player in BringPlayerToFront.
                            GameWorld.BringPlayerToFront.Add(player);
                        }
						break;
					case AnimationEvent.Step:
						Body ground = player.StandingOnBody;
						if (ground != null)
						{
							// The ground body's first fixture is expected to carry ObjectData with
							// a Tile; the step sound comes from material index 0.
							ObjectData groundObjData = SFD.ObjectData.Read(ground.GetFixtureList());
							Material material = groundObjData.Tile.GetTileFixtureMaterial(0);
							if (material != null)
							{
								string sound = material.StepSound;
								if (!String.IsNullOrEmpty(sound))
								{
									float volume = 0f;
									if (!player.IsLocal)
									{
										Player localPlayer = player.GameWorld.MyLocalPlayerOne;
										
										if (localPlayer != null)
										{
											Vector2 playerDiff = player.Position - localPlayer.Position;
											float distance = playerDiff.Length();

											volume = 0f;
											// For other players the volume depends on the distance
											// to local player one: full below 40, falling linearly
											// to 0 at 80, silent beyond. Example: distance 60
											// gives 1 - 20 × 0.025 = 0.5. Without a local player
											// it is 0.25, the local player's own steps play at 1,
											// and sprinting doubles any of these, up to 2.
											if (distance < 80f)
											{
												if (distance < 40f)
												{
													volume = 1f;
												}
												else
												{
													volume = 1f - (distance - 40f) * 0.025f;
												}
											}
											else
											{
												volume = 0f;
											}
										}
										else
										{
											volume = 0.25f;
										}
									}
									else
									{
										volume = 1f;
									}

									if(player.Sprinting)
									{
										volume *= 2f;
									}

									if (volume > 0f)
									{
										SoundHandler.PlaySound(sound, player.Position, volume, GameWorld);
									}
								}
							}
						}

						//Smoke when sprinting
						if (player.Sprinting)
						{
							// Sprinting steps also play smoke with the body's velocity converted
							// to world units.
							EffectHandler.PlayEffect("F_S", player.Position, GameWorld, Converter.Box2DToWorld(player.WorldBody.GetLinearVelocity()));
						}
						break;
					case AnimationEvent.Swing:
						if (player.CurrentAction == PlayerAction.Kick || player.CurrentAction == PlayerAction.JumpKick)
						{
							SoundHandler.PlaySound("MeleeSwing", player.Position, GameWorld);
						}
						else
						{
							// Swings other than kicks take their sound from the melee weapon in
							// use, so one must be in use here.
							SoundHandler.PlaySound(player.GetCurrentMeleeWeaponInUse().Properties.SwingSoundID, player.Position, GameWorld);
						}
						break;
				}
			}

//----------------------------------------------------------------------------------------------
//---Server/"Second Local Player" Logic------------------------------------------------
//----------------------------------------------------------------------------------------------
			
			if (playerControlledByLocalHost)
			{
				switch (animationEvent)
				{
					case AnimationEvent.AnimationRestart:
						// Only for players controlled on this machine does the roll restart set
						// crouching here; the block at the end does it for every owner.
						if (player.GetAnimation() == Animation.Roll && subAnimation == 0)
						{
							player.Crouching = true;
						}
                        break;
				}
			}

			// Melee and kick hits run on every owner, outside both control checks.
			if (animationEvent == AnimationEvent.MeleeHit)
			{
				player.PerformMeleeHit();
			}
			if (animationEvent == AnimationEvent.KickHit)
			{
				player.PerformKickHit();
			}

//----------------------------------------------------------------------------------------------
//---Server Only Logic------------------------------------------------
//----------------------------------------------------------------------------------------------

			if (playerControlledByLocalHostOrServer)
			{
				// Actions that end with their animation go back to Idle on restart: weapon draw,
				// the three melee attacks and throwing on sub-animation 1, kick on sub-animation
				// 0. Each marks ImportantUpdate.
				if (animationEvent == AnimationEvent.AnimationRestart)
				{
                    // A kneeling dead player is passed to OnDeathKneelOver when the animation
                    // restarts.
                    if (player.DeathKneeling)
                    {
                        player.OnDeathKneelOver();
                    }

					if (player.CurrentAction == PlayerAction.DrawWeapon && subAnimation == 1)
					{
						player.CurrentAction = PlayerAction.Idle;
						player.UpdateAnimation();
						player.ImportantUpdate = true;
					}
					if (player.CurrentAction == PlayerAction.MeleeAttack1 || player.CurrentAction == PlayerAction.MeleeAttack2 || player.CurrentAction == PlayerAction.MeleeAttack3)
					{
						if (subAnimation == 1)
						{
							player.CurrentAction = PlayerAction.Idle;
							player.UpdateAnimation();
							player.ImportantUpdate = true;
						}
					}
					if (player.CurrentAction == PlayerAction.ThrowThrowing && subAnimation == 1)
					{
						player.ThrowCharging = false;
						player.CurrentAction = PlayerAction.Idle;
						player.UpdateAnimation();
						player.ImportantUpdate = true;
					}
					if (player.CurrentAction == PlayerAction.Kick && subAnimation == 0)
					{
						CurrentActionToIdle();
						player.UpdateAnimation();
						player.ImportantUpdate = true;
					}
				}
            }

			// The end of a roll on sub-animation 0 applies on every owner: rolling stops, the
			// player crouches, and both client and server movement state are forced.
			if (animationEvent == AnimationEvent.AnimationRestart)
			{
				if (player.GetAnimation() == Animation.Roll && subAnimation == 0)
				{
					player.Rolling = false;
					player.UpdateAnimation();
					player.Crouching = true;
					player.ForceClientMovementState(2);
					player.ForceServerMovementState(2);
					player.ImportantUpdate = true;
				}
			}
        }

        #endregion

		#region Methods

		/// <summary>
		/// Does nothing for a player who is already dead. Health is zeroed and IsDead set before
		/// the rocket ride check and death triggers run, so they see a dead player.
		/// </summary>
		public void Kill()
		{
			if (!IsDead)
			{
				Fall();
				Health.CurrentValue = 0;
				IsDead = true;

				ForceServerMovementState(40);
				ForceServerPositionState();

				CheckRocketRideDeath();
				RunOnDeathPlayerTriggers();
			}
		}

		/// <summary>
		/// Remove runs first and throws for a client owner. On the server the connection is added
		/// to the kick list under the first profile name and disconnected with a text key chosen by
		/// kickReason. True is returned only when a connection was found; other owners log and
		/// return false.
		/// </summary>
		public bool DeleteAndKick(DeleteAndKickReason kickReason = DeleteAndKickReason.ByUser)
		{
			Remove();

			if (GameOwner == GameOwnerEnum.Server)
			{
				GameConnectionTag tag = GetGameConnectionTag();
				NetConnection connection = tag != null ? tag.NetConnection : null;

				if (connection != null)
				{
					KickList.Add(connection, tag.GetFirstGameUserProfileName());
					String text = "connection.failed.kicked";
					switch(kickReason)
					{
						case DeleteAndKickReason.ByUser:
							text = "connection.failed.kicked";
							break;
						case DeleteAndKickReason.AutoHighPing:
							text = "connection.failed.highping";
							break;
						case DeleteAndKickReason.AutoAFKTime:
							text = "connection.failed.afktime";
							break;
					}
					connection.Disconnect(text);
					return true;
				}
				return false;
			}
			else
			{
				ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "TODO: Player.Delete() on GameOwners other than Server.");
				return false;
			}
		}

		/// <summary>
		/// The braceless nested if means bots always drop. A non-bot player drops nothing when
		/// removed, or when its game user has not yet made an AFK-tracked action.
		/// </summary>
		private void DropAllWeapons()
		{
            GameUser gameUser = GetGameUser();

			if (!IsBot)
			if (IsRemoved || gameUser != null && !gameUser.AFKHasMadeAction)
			{
				return;
			}

			// Offset from Position to the body's world position, passed to each drop.
			Vector2 toCenter = Converter.ConvertBox2DToWorld(WorldBody.GetPosition()) - Position;

			// Melee is listed twice, so two melee drops are tried; each drop gets a random side of
			// ±1, random speed factors, and a flag set when that type is drawn.
			WeaponItemType[] drops = new WeaponItemType[]{WeaponItemType.Melee, WeaponItemType.Melee, WeaponItemType.Handgun, WeaponItemType.Rifle, WeaponItemType.Thrown, WeaponItemType.Powerup};
	
			foreach (WeaponItemType wDrop in drops)
			{
				int dir = Constants.RANDOM.NextDouble() < 0.5 ? 1 : -1;
                DropWeaponItem(wDrop,
					dir,
					new Vector2(Constants.RANDOM.NextFloat(0.5f, 0.95f), Constants.RANDOM.NextFloat(0.6f, 1.3f)),
					CurrentWeaponDrawn == wDrop,
					toCenter);
			}
		}

        /// <summary> Causes this player to gib the next world update </summary>
        public void GibNextUpdate()
        {
            // Like ExplodeNextUpdate below, this only sets a flag, and does so only while the
            // player is not removed.
            if (!IsRemoved)
            {
                m_gibNextUpdate = true;
            }
        }

        /// <summary> Causes this player to explode the next world update</summary>
        public void ExplodeNextUpdate()
        {
            if (!IsRemoved)
            {
                m_explodeNextUpdate = true;
            }
        }

        /// <summary> Causes this player to gib </summary>
        public void Gib()
        {
            // Weapons are dropped and sound and effect played before any giblet spawns; Remove at
            // the end throws for a client owner.
            if (!IsRemoved)
            {
                DropAllWeapons();

                SoundHandler.PlaySound("PlayerGib", this.Position, GameWorld);
                EffectHandler.PlayEffect("GIB", this.Position, GameWorld);

                // Five giblet tiles named "Giblet00" to "Giblet04" all spawn at the body's world
                // position, with a random sideways speed between -4.5 and 4.5 and a random spin.
                for (int i = 0; i < 5; i++)
                {
                    Vector2 p = Converter.ConvertBox2DToWorld(WorldBody.GetPosition());
					Vector2 offsetPos = Vector2.Zero;

                    SpawnObjectInformation soi = new SpawnObjectInformation(this.GameWorld.IDCounter.NextObjectData("Giblet0" + i),
                        p + offsetPos * 4,
                        1,
                        1,
						new Vector2(Constants.RANDOM.NextFloat(-4.5f, 4.5f), Constants.RANDOM.NextFloat(4, 4)),
						Constants.RANDOM.NextFloat(-0.3f, 0.3f));

                    // Each giblet takes over the player's burning and smoking state.
                    soi.FireBurning = this.ObjectData.Fire.IsBurning;
                    soi.FireSmoking = this.ObjectData.Fire.IsSmoking;
                    this.GameWorld.CreateTile(soi);
                }
                Remove();
            }
        }

		/// <summary>
		/// Script death callbacks run first, then each "OnPlayerDeathTrigger" map object that is an
		/// ObjectOnPlayerDeathTrigger is triggered with this player's script bridge.
		/// </summary>
		private void RunOnDeathPlayerTriggers()
		{
			this.GameWorld.RunScriptOnPlayerDeathCallbacks(this);

			List<ObjectData> deathTriggers = this.GameWorld.GetObjectDataByMapObjectID("OnPlayerDeathTrigger");
			foreach (ObjectData triggerData in deathTriggers)
			{
				if (triggerData is SFD.Objects.ObjectOnPlayerDeathTrigger)
				{
                    ((SFD.Objects.ObjectOnPlayerDeathTrigger)triggerData).TriggerNode(this.ScriptBridge);
				}
			}
		}

		/// <summary>
		/// Clients throw. Grab links, cover and rocket ride are cleared before Kill, so its death
		/// triggers still run for a player who was alive; IsRemoved and IsDead are set only
		/// afterwards, and the ObjectData is removed last.
		/// </summary>
		public void Remove()
		{
			if (GameOwner == GameOwnerEnum.Client)
			{
				throw new Exception("Error: Client musn't call Player.Remove()");
			}

            DropGrabbedPlayer();
            DropCaughtByPlayer();

            m_coverObject = null;

            RocketRideProjectileWorldID = 0;

			Kill();
			IsRemoved = true;
            IsDead = true;

			if (this.ObjectData != null)
			{
				this.ObjectData.Remove();
			}
		}

		/// <summary>
		/// Gravity always points along (0, -1) here.
		/// </summary>
		public Vector2 GetGravityLineNormal()
		{
			return -Vector2.UnitY;
		}

		/// <summary>
		/// A queued dive fires only if the player is sprinting, can act, is idle, holds virtual key
		/// 20, can dive and has reached dive velocity; the checks stop at the first one that fails.
		/// </summary>
		private void CheckQueuedDive()
		{
			if (Sprinting && CanDoPlayerAction() &&
				CurrentAction == PlayerAction.Idle &&
				VirtualKeyboard.PressingKey(20, false) &&
				CanDive() &&
				CheckDiveVelocityReached())
			{
				Dive();
			}
		}

		public Dictionary<Player, double> CurrentlyOverlappingPlayers
		{
		    get { return m_currentlyOverlappingPlayers; }
		}

		/// <summary>
		/// Gets whether to ignore the velocity of the object the player is standing on.
		/// If the object records kick impacts, we return whether the player is performing/has performed a kick recently
		/// </summary>
		/// <param name="objectData">The objectdata associated with the standing on body.</param>
		internal bool CheckIgnoreStandingOnBodyVelocity(ObjectData objectData)
		{
			// Also true during a kick, or while the ignore timer runs and the player is idle;
			// otherwise true only when the object's IgnoreKickVelocityForPlayerID is this player
			// and the player is idle.
			if (CurrentAction == PlayerAction.Kick ||
				(m_ignoreStandingOnBodyVelocityTimer > 0 && Movement == PlayerMovement.Idle))
			{
				return true;
			}
			else if (objectData != null && objectData.IgnoreKickVelocityForPlayerID == GetID() && Movement == PlayerMovement.Idle)
			{
				return true;
			}
			return false;
		}

		internal Vector2 PreBox2DLinearVelocity
		{
			get
			{
				return m_preBox2DLinearVelocity;
			}
			set
			{
				m_preBox2DLinearVelocity = value;
			}
		}

		internal Vector2 PreBox2DPosition
		{
			get
			{
				return m_preBox2DPosition;
			}
		}

		/// <summary>
		/// Converted to world units on every read rather than stored.
		/// </summary>
		internal Vector2 PreWorld2DPosition
		{
			get
			{
				return Converter.ConvertBox2DToWorld(m_preBox2DPosition);
			}
		}

		#endregion

		/// <summary>
		/// The list is always cleared at the end, even when no check runs: remote players on a
		/// client, no ledge grab allowed before the step, or no sideways input. The vertex furthest
		/// in the movement direction wins; moving right with vertices at x 1.0 and 1.4 picks 1.4.
		/// It is moved 1.2 body radii back towards the player and one radius down before
		/// CheckLedgeGrab. A successful grab clears bounce contacts and new object impacts.
		/// </summary>
		private void CheckLedgeGrabFixtures()
		{
			if (m_checkLedgeGrabFixtures.Count > 0)
			{
				if (GameOwner != GameOwnerEnum.Client || IsLocal)
				{
					if (m_canLedgeGrabBeforeBox2DStep)
					{
						float direction = VirtualKeyboardLastMovement == PlayerMovement.Right ? 1f : VirtualKeyboardLastMovement == PlayerMovement.Left ? -1f : 0f;
						if (direction != 0f)
						{
							Vector2 vertice = m_checkLedgeGrabFixtures[0].VerticeWorldPoint;
							for (int i = 1; i < m_checkLedgeGrabFixtures.Count; i++)
							{
								LedgeGrabFixtureCheck fixtCheck = m_checkLedgeGrabFixtures[i];

								//Only find the vertice that is the furthest away on the x-axis in the direction we are moving
								if ((direction < 0f && fixtCheck.VerticeWorldPoint.X < vertice.X) ||
									(direction > 0f && fixtCheck.VerticeWorldPoint.X > vertice.X))
								{
									vertice = fixtCheck.VerticeWorldPoint;
								}
							}

							vertice.X = vertice.X - direction * BODY_CIRCLE_RADIUS_BOX2D * 1.2f; //Place point inside player
							vertice.Y = vertice.Y - BODY_CIRCLE_RADIUS_BOX2D;
							//Pick one, check if ledge grab
							CheckLedgeGrab(GetGravityLineNormal(), vertice, true);

							if (this.LedgeGrabbing)
							{
								Contacts.ClearBounceContacts();
								ClearNewRegisteredObjectImpacts(false);
							}
						}
					}
				}
				m_checkLedgeGrabFixtures.Clear();
			}
		}

		/// <summary>
		/// Queued only; the check happens on the next CheckLedgeGrabFixtures call.
		/// </summary>
		internal void AddLedgeGrabFixtureCheck(Fixture fixture, int verticeIndex, Vector2 verticeWorldPoint)
		{
			m_checkLedgeGrabFixtures.Add(new LedgeGrabFixtureCheck(fixture, verticeIndex, verticeWorldPoint));
		}
    }
}
