/*
 * Holds the state of one game session: eight game slots, the list of game users, the current map,
 * the host options (map rotation, team shuffling, time limit, AFK kick and max ping) and the
 * active vote. Commands are routed by owner: server and client owners forward to the running
 * server or client handle, while local owners and startup commands go straight to the game world.
 * UpdateGameInfo copies host settings from Constants into the option objects. When a server is
 * running, it also announces each changed option in chat and then syncs every option to clients.
 * SpawnUsers needs a world set through SetGameWorld first, and Dispose tears down the world and
 * users before it nulls the collections.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SFD
{
    public class GameInfo
    {
        #region Handle command
        /// <summary>
        /// Strips one leading slash, then picks a handler by owner and origin, and returns whether
        /// the command was handled. globalMessageCommand is reset to "" first, so a path that never
        /// assigns it, such as the client branch, still leaves an empty value. Example: "/help"
        /// typed on a client becomes "help" and goes to the client handle.
        /// </summary>
        internal bool HandleCommand(HandleCommandArgs args)
        {
            args.globalMessageCommand = "";
            if (args.command.StartsWith("/"))
            {
                args.command = args.command.Remove(0, 1);
            }

            // Startup commands skip both owner branches and always run against this instance's own
            // game world, even on a server or client owner.
            if (this.GameOwner == GameOwnerEnum.Server && args.origin != HandleCommandOrigin.Startup)
            {
                if (GameSFD.Handle.Server != null)
                {
                    GameUser commandGameUser = GameSFD.Handle.Server.GameInfo.GetGameUserByUserIdentifier(args.UserIdentifier);
                    // The user is resolved from the server's own GameInfo, not this instance, and
                    // the flag passed is true only when the command came from the server origin.
                    return GameSFD.Handle.Server.HandleCommand(args.command, commandGameUser, args.origin == HandleCommandOrigin.Server, out args.globalMessageCommand);
                }
                else
                {
                    // A server-owned GameInfo with no server handle reports the command as
                    // unhandled.
                    return false;
                }
            }
            else if (this.GameOwner == GameOwnerEnum.Client && args.origin != HandleCommandOrigin.Startup)
            {
                if (GameSFD.Handle.Client != null)
                {
                    return GameSFD.Handle.Client.HandleCommand(args.command, args.origin == HandleCommandOrigin.Server);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Read once into a local, so the null check and the call use the same world.
                GameWorld gameWorld = this.GameWorld;
                if (gameWorld != null)
                {
                    GameUser commandGameUser = this.GetGameUserByUserIdentifier(args.UserIdentifier);
                    // Startup commands run with the World cheat level, and every other origin runs
                    // with User.
                    if(gameWorld.HandleCommand(args.command, commandGameUser, args.origin == HandleCommandOrigin.Startup ? Cheat.World : Cheat.User, out args.globalMessageCommand))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Set only through SetGameWorld, which also links the world back to this GameInfo.
        /// </summary>
        public GameWorld GameWorld { get; private set; }
        /// <summary>
        /// The constructor fills exactly eight slots, each built with its own array index.
        /// </summary>
        public GameSlot[] GameSlots { get; private set; }
        public List<GameUser> GameUsers { get; private set; }
        public MapInfo CurrentMapInfo { get; set; }
        /// <summary>
        /// Returns "?" when no map has been set.
        /// </summary>
        public string CurrentMapName
        {
            get
            {
                if (this.CurrentMapInfo == null)
                    return "?";
                else
                    return CurrentMapInfo.Name;
            }
        }
        public bool CurrentMapIsOfficial
        {
            get
            {
                if (this.CurrentMapInfo == null)
                    return false;
                else
                    return CurrentMapInfo.IsOfficial;
            }
        }

        public MapRotationInfo MapRotation { get; private set; }
        public ShuffleTeamsInfo ShuffleTeams { get; private set; }
        public TimeLimitInfo TimeLimit { get; private set; }
        /// <summary>
        /// KickAFKInfo and MaxPingInfo stay null for Local owners, so code reading them checks
        /// GameOwner first, as the Update methods below do.
        /// </summary>
        public AutoKickInfo KickAFKInfo { get; private set; }
        public MaxPingInfo MaxPingInfo { get; private set; }

        //Game info
        public string GameName { get; set; }
        public bool PublicGame { get; set; }
        public bool AllowDropIn { get; set; }
        public bool EvenTeams { get; set; }
        public GameVoteInfo VoteInfo { get; private set; }
        public GameOwnerEnum GameOwner { get; private set; }
        #endregion

        /// <summary>
        /// Sets host defaults and builds the option objects; only non-local owners get the AFK and
        /// ping objects. VoteInfo is created last, because it receives this instance.
        /// </summary>
        public GameInfo(GameOwnerEnum gameOwner)
        {
            this.GameWorld = null;
            this.GameOwner = gameOwner;

            this.GameName = "My Game";
            this.EvenTeams = true;
            this.PublicGame = true;
            this.AllowDropIn = true;

            this.MapRotation = new MapRotationInfo();
            this.ShuffleTeams = new ShuffleTeamsInfo();
            this.TimeLimit = new TimeLimitInfo();
            if (this.GameOwner != GameOwnerEnum.Local)
            {
                this.KickAFKInfo = new AutoKickInfo();
                this.MaxPingInfo = new MaxPingInfo();
            }

            this.CurrentMapInfo = null;

            this.GameUsers = new List<GameUser>();
            this.GameSlots = new GameSlot[8];
            for (int i = 0; i < this.GameSlots.Length; i++)
            {
                this.GameSlots[i] = new GameSlot(i);
            }
            this.VoteInfo = new GameVoteInfo(this);
        }
        ~GameInfo()
        {
        }
        public bool IsDisposed { get; private set; }
        /// <summary>
        /// Sets IsDisposed, then disposes the world and users while GameSlots and GameUsers still
        /// exist, because DisposeLocalGameUsers does nothing once either is null.
        /// </summary>
        public void Dispose()
        {
            this.IsDisposed = true;

            this.DisposeGameWorld();
            this.DisposeLocalGameUsers();
            this.GameSlots = null;
            this.GameUsers = null;
            this.MapRotation = null;
            this.ShuffleTeams = null;
            this.CurrentMapInfo = null;
            this.TimeLimit = null;
            this.KickAFKInfo = null;
            this.MaxPingInfo = null;

            if (this.VoteInfo != null)
            {
                this.VoteInfo.Dispose();
                this.VoteInfo = null;
            }
        }

        #region Init open game slots
        /// <summary>
        /// Resets every slot that is not Occupied: indices below HOST_GAME_OPEN_SLOTS become Open
        /// and the rest Closed. Example: with 4 open slots and slot 2 occupied, slots 0, 1 and 3
        /// open, slot 2 is untouched and slots 4–7 close.
        /// </summary>
        public void InitOpenGameSlots()
        {
            for (int i = 0; i < 8; i++)
            {
                if (i < this.GameSlots.Length && this.GameSlots[i].CurrentState != GameSlot.State.Occupied)
                {
                    this.GameSlots[i].CurrentState = (i < Constants.HOST_GAME_OPEN_SLOTS ? GameSlot.State.Open : GameSlot.State.Closed);
                }
            }
        }
        #endregion
        #region Get GameSlot

        /// <summary>
        /// Returns null when no user has this identifier; otherwise returns the user's slot, which
        /// can itself be null.
        /// </summary>
        public GameSlot GetGameSlotByUserIdentifier(int userIdentifier)
        {
            GameUser gameUser = this.GetGameUserByUserIdentifier(userIdentifier);
            if (gameUser == null)
                return null;
            return gameUser.GameSlot;
        }

        /// <summary>
        /// An out-of-range index returns null instead of throwing.
        /// </summary>
        public GameSlot GetGameSlotByIndex(int index)
        {
            if (index < 0 || index >= this.GameSlots.Length)
                return null;
            return this.GameSlots[index];
        }

        #endregion
        #region Default game name

        /// <summary>
        /// Builds a possessive from Player 1's profile name. "Boss" becomes "Boss' Game" and
        /// "Player" becomes "Player's Game"; upper-casing first makes a lowercase trailing s count
        /// too.
        /// </summary>
        public static string DefaultGameName()
        {
            string name = Profile.Player1Profile.Name;
            if (name.ToUpper().EndsWith("S"))
                name += "' Game";
            else
                name += "'s Game";

            return name;
        }

        #endregion

        /// <summary>
        /// Links both directions when the world is non-null. Passing null only clears this side, so
        /// DisposeGameWorld clears the world's back-reference separately.
        /// </summary>
        public void SetGameWorld(GameWorld gameWorld)
        {
            this.GameWorld = gameWorld;
            if (gameWorld != null)
            {
                gameWorld.SetGameInfo(this);
            }
        }

        /// <summary>
        /// Copies each field into the existing MapRotation object instead of replacing the
        /// reference.
        /// </summary>
        public void SetMapRotation(MapRotationInfo mapRotation)
        {
            this.MapRotation.CurrentMapOrderIndex = mapRotation.CurrentMapOrderIndex;
            this.MapRotation.Active = mapRotation.Active;
            this.MapRotation.Interval = mapRotation.Interval;
            this.MapRotation.IntervalFightsLeft = mapRotation.IntervalFightsLeft;
            this.MapRotation.MapOrder = mapRotation.MapOrder;
            this.MapRotation.MapOrderCategory = mapRotation.MapOrderCategory;
        }

        /// <summary>
        /// Picks spawn points at random from a working copy and removes each one used, refilling
        /// the copy when it runs out. Points therefore repeat only after every one has been used.
        /// Example: with 3 points and 5 players, the first three get distinct points, and the last
        /// two draw from a refilled set of three.
        /// </summary>
        public void SpawnUsers()
        {
            if (this.GameWorld == null)
            {
                throw new Exception("GameWorld musn't be null when calling GameInfo.SpawnUsers");
            }
            // A map with no spawn points gets one at the origin in the world's own list, so
            // Random.Next below always has a non-empty range.
            if (this.GameWorld.PlayerSpawnPoints.Count == 0)
            {
                this.GameWorld.PlayerSpawnPoints.Add(Vector2.Zero);
            }

            List<Vector2> spawnPoints = new List<Vector2>();
            spawnPoints.AddRange(this.GameWorld.PlayerSpawnPoints);

            for (int i = 0; i < this.GameSlots.Length; i++)
            {
                GameSlot gameSlot = this.GameSlots[i];
                GameUser gameUser = gameSlot.GameUser;

                if (gameUser == null || gameUser.IsSpectator)
                    continue;

                // The AFK flag is reset for every non-spectating slotted user, before the occupied
                // check.
                gameUser.AFKHasMadeAction = false;
                if (gameSlot.IsOccupied)
                {
                    int spawnIndex = Constants.RANDOM.Next(0, spawnPoints.Count);
                    Vector2 pos = this.GameWorld.GetPlayerSpawnPoint(spawnPoints[spawnIndex]);
                    this.GameWorld.CreatePlayer(new SpawnObjectInformation(this.GameWorld.IDCounter.NextObjectData("PLAYER"), pos), gameUser.Profile, gameSlot.CurrentTeam);

                    // The last entry of Players is taken as the player CreatePlayer just made.
                    Player player = this.GameWorld.Players[this.GameWorld.Players.Count - 1];
                    player.ForceServerMovementState(MOVEMENTSTATE.ON_GROUND);
                    player.ObjectData.BodyData.IncreaseMoveSequence();
                    player.SetIsBot(gameUser.IsBot);
                    player.SetUser(gameUser.UserIdentifier);

                    spawnPoints.RemoveAt(spawnIndex);
                    if (spawnPoints.Count == 0)
                    {
                        spawnPoints.AddRange(this.GameWorld.PlayerSpawnPoints);
                    }
                }
            }
        }

        #region Update
        /// <summary>
        /// These wrappers return the option object's result; UpdateGameInfo treats true as a change
        /// worth announcing.
        /// </summary>
        public bool UpdateMapRotation(bool active, int interval, MapRotationInfo.MapOrderCategoryType mapOrderCategory, bool forceUpdateFightsLeft)
        {
            return this.MapRotation.UpdateMapRotation(active, interval, mapOrderCategory, forceUpdateFightsLeft);
        }
        public bool UpdateShuffleTeams(bool active, int interval, bool queueShuffle, bool forceUpdateFightsLeft)
        {
            return this.ShuffleTeams.UpdateShuffleTeams(active, interval, queueShuffle, forceUpdateFightsLeft);
        }
        public bool UpdateTimeLimit(bool active, int timeLimit)
        {
            return this.TimeLimit.UpdateTimeLimit(active, timeLimit);
        }
        /// <summary>
        /// Local owners have no AFK object, so they report false without touching it.
        /// </summary>
        public bool UpdateAFKTimeLimit(bool active, int timeLimit)
        {
            if (this.GameOwner == GameOwnerEnum.Local)
                return false;

            return this.KickAFKInfo.UpdateTimeLimit(active, timeLimit);
        }
        public bool UpdateMaxPingLimit(bool active, int maxPing)
        {
            if (this.GameOwner == GameOwnerEnum.Local)
                return false;

            return this.MaxPingInfo.UpdateMaxLimit(active, maxPing);
        }

        public bool UpdateSuddenDeath(bool suddenDeathActive)
        {
            return this.TimeLimit.UpdateSuddenDeath(suddenDeathActive);
        }
        #endregion

        /// <summary>
        /// The vote ticks for every owner; the world GUI is updated only when the owner is not the
        /// server.
        /// </summary>
        public void Update(float elapsed)
        {
            this.VoteInfo.Update(elapsed);

            if (this.GameOwner != GameOwnerEnum.Server && this.GameWorld != null)
            {
                this.GameWorld.UpdateGUI(elapsed);
            }
        }

        /// <summary>
        /// The world GUI is drawn before the vote panel, so the vote panel appears on top of it.
        /// </summary>
        public void DrawGUI(float elapsed)
        {
            if (this.GameOwner != GameOwnerEnum.Server)
            {
                GameWorld gameWorld = this.GameWorld;
                if (gameWorld != null)
                {
                    gameWorld.DrawGUI(elapsed);
                }
                this.VoteInfo.DrawGUI(elapsed);
            }
        }

        /// <summary>
        /// Detaches the world first, optionally under the sprite-batch lock so the detach cannot
        /// overlap other code holding that lock. It then clears the world's back-reference and
        /// disposes it outside the lock.
        /// </summary>
        public void DisposeGameWorld(bool lockSpritebatch = false)
        {
            GameWorld gameWorld = this.GameWorld;
            if (gameWorld != null)
            {
                if (lockSpritebatch)
                {
                    lock (GameSFD.SpriteBatchResourceObject)
                    {
                        this.SetGameWorld(null);
                    }
                }
                else
                {
                    this.SetGameWorld(null);
                }
                if (gameWorld != null)
                {
                    gameWorld.SetGameInfo(null);
                    gameWorld.Dispose();
                }
            }
        }

        #region Game settings
        /// <summary>
        /// Looks the stored host map up by GUID first, then by name when the GUID is blank,
        /// unparsable or unknown, and returns null if neither finds a map.
        /// </summary>
        internal static MapInfo GetStoredMapInfo()
        {
            MapInfo storedMapInfo = null;
            Guid guid;
            if (!string.IsNullOrWhiteSpace(Constants.HOST_GAME_MAP_GUID)
                    && Guid.TryParse(Constants.HOST_GAME_MAP_GUID, out guid)
                )
            {
                MapInfo mapInfoById = MapHandler.GetMapInfo(guid);
                if (mapInfoById != null)
                {
                    storedMapInfo = mapInfoById;
                }
            }
            if (storedMapInfo == null && !string.IsNullOrWhiteSpace(Constants.HOST_GAME_MAP_NAME))
            {
                MapInfo mapInfoByName = MapHandler.GetMapInfo(Constants.HOST_GAME_MAP_NAME, true, false);
                if (mapInfoByName != null)
                {
                    storedMapInfo = mapInfoByName;
                }
            }

            return storedMapInfo;
        }
        /// <summary>
        /// Applies host settings from Constants. With no running server, slots are re-initialised,
        /// fight counters are forced and the map is set directly. With a running server, each
        /// changed option is announced in chat, map changes are queued instead, and all options are
        /// synced at the end.
        /// </summary>
        internal void UpdateGameInfo(Server server, MapInfo currentMapInfoValue, bool startup)
        {
            bool isRunning = (server != null && server.Running);
            this.AllowDropIn = Constants.HOST_GAME_ALLOW_DROPIN;
            this.EvenTeams = Constants.HOST_GAME_EVEN_TEAMS;
            if (!isRunning)
            {
                this.InitOpenGameSlots();
            }

            //rotation
            if (Constants.HOST_GAME_MAP_ROTATION_MAPS_TYPE < 0 || Constants.HOST_GAME_MAP_ROTATION_MAPS_TYPE > 2)
            {
                // Values outside 0–2 are written back as 0, so the cast to the category enum below
                // always gets a value in that range.
                Constants.HOST_GAME_MAP_ROTATION_MAPS_TYPE = 0;
            }
            // The fights-left counter is forced only when no server is running.
            if (this.UpdateMapRotation(
                    Constants.HOST_GAME_MAP_ROTATION_ACTIVE
                    , Constants.HOST_GAME_MAP_ROTATION_INTERVAL
                    , (MapRotationInfo.MapOrderCategoryType)Constants.HOST_GAME_MAP_ROTATION_MAPS_TYPE
                    , !isRunning))
            {
                if (isRunning)
                {
                    if (this.MapRotation.Active)
                    {
                        server.SendMessage(
                            MessageType.ChatMessage,
                            new NetMessage.ChatMessage.Data(
                                string.Format("Map rotation each {0} fights queued for {1} maps", this.MapRotation.Interval, this.MapRotation.MapOrderCategory.ToString().ToLowerInvariant())
                                , Color.ForestGreen));
                    }
                    else
                    {
                        server.SendMessage(
                            MessageType.ChatMessage,
                            new NetMessage.ChatMessage.Data(
                                "Map rotation disabled"
                                , Color.ForestGreen));
                    }
                }
            }

            //shuffle teams
            if (this.UpdateShuffleTeams(
                    Constants.HOST_GAME_SHUFFLE_TEAMS_ACTIVE
                    , Constants.HOST_GAME_SHUFFLE_TEAMS_INTERVAL
                    , this.ShuffleTeams.ShuffleQueued
                    , !isRunning))
            {
                // The current ShuffleQueued value was passed back unchanged, so re-applying
                // settings keeps an already queued shuffle.
                if (isRunning)
                {
                    if (this.ShuffleTeams.Active)
                    {
                        server.SendMessage(
                            MessageType.ChatMessage,
                            new NetMessage.ChatMessage.Data(
                                string.Format("Shuffle teams each {0} matches queued", this.ShuffleTeams.IntervalFightsLeft)
                                , Color.ForestGreen));
                    }
                    else
                    {
                        server.SendMessage(
                            MessageType.ChatMessage,
                            new NetMessage.ChatMessage.Data(
                                "Shuffle teams disabled"
                                , Color.ForestGreen));
                    }
                }
            }

            //time limit
            if (this.UpdateTimeLimit(
                    Constants.HOST_GAME_TIME_LIMIT_ENABLED
                    , Constants.HOST_GAME_TIME_LIMIT_SECONDS))
            {
                if (isRunning)
                {
                    if (this.TimeLimit.Active)
                    {
                        server.SendMessage(
                            MessageType.ChatMessage,
                            new NetMessage.ChatMessage.Data(
                                string.Format("Time limit set to {0} seconds", this.TimeLimit.GetTimeSpan().TotalSeconds.ToString())));
                    }
                    else
                    {
                        server.SendMessage(
                            MessageType.ChatMessage,
                            new NetMessage.ChatMessage.Data(
                                "Time limit disabled", Color.ForestGreen));
                    }
                }
            }
            // Sudden death is updated and announced on its own, apart from the time-limit change
            // above.
            if (this.UpdateSuddenDeath(
                    Constants.HOST_GAME_TIME_SUDDEN_DEATH))
            {
                if (isRunning)
                {
                    if (this.TimeLimit.SuddenDeathEnabled)
                    {
                        server.SendMessage(
                            MessageType.ChatMessage,
                            new NetMessage.ChatMessage.Data(
                                "Sudden death activated"
                                , Color.ForestGreen));
                    }
                    else
                    {
                        server.SendMessage(
                            MessageType.ChatMessage,
                            new NetMessage.ChatMessage.Data(
                                "Sudden death disabled"
                                , Color.ForestGreen));
                    }
                }
            }
            // AFK and ping limits exist only for non-local owners, matching the constructor.
            if (this.GameOwner != GameOwnerEnum.Local)
            {
                if (this.UpdateAFKTimeLimit(
                        Constants.HOST_GAME_KICK_AFK_ENABLED
                        , Constants.HOST_GAME_KICK_AFK_TIME_VALUE))
                {
                    if (isRunning)
                    {
                        string text = "";
                        if (this.KickAFKInfo.Active)
                        {
                            text = string.Format("Max idle time set to {0} seconds", this.KickAFKInfo.GetTimeSpan().TotalSeconds.ToString());
                        }
                        else
                        {
                            text = "Auto kick idle players disabled";
                        }
                        server.SendMessage(
                            MessageType.ChatMessage,
                            new NetMessage.ChatMessage.Data(
                                text, Color.ForestGreen));
                    }
                }
                if (this.UpdateMaxPingLimit(
                        Constants.HOST_GAME_KICK_MAX_PING_ENABLED
                        , Constants.HOST_GAME_KICK_MAX_PING_VALUE))
                {
                    if (isRunning)
                    {
                        string text = "";
                        if (this.MaxPingInfo.Active)
                        {
                            text = string.Format("Max ping set to {0}.", Constants.HOST_GAME_KICK_MAX_PING_VALUE);
                        }
                        else
                        {
                            text = "Max ping disabled.";
                        }
                        server.SendMessage(
                            MessageType.ChatMessage,
                            new NetMessage.ChatMessage.Data(
                                text, Color.ForestGreen));
                    }
                }
            }

            if (!isRunning)
            {
                // At startup with rotation active, one fight is added to the countdown after the
                // forced update above.
                if (startup && this.MapRotation.Active)
                {
                    this.MapRotation.IntervalFightsLeft += 1;
                }
            }

            //map
            if (currentMapInfoValue != null)
            {
                // Before the server runs, the map is applied directly. While it runs, a map is
                // queued only if it differs by reference from both the queued and the current map,
                // so repeating the same value does not queue it again.
                if (!isRunning)
                {
                    this.CurrentMapInfo = currentMapInfoValue;
                }
                else if (server != null && !object.ReferenceEquals(currentMapInfoValue, server.QueuedMapInfo) && !object.ReferenceEquals(currentMapInfoValue, this.CurrentMapInfo))
                {
                    server.QueueMapInfo(currentMapInfoValue, true);
                }
            }

            //public
            if (this.PublicGame != Constants.HOST_GAME_PUBLIC_GAME)
            {
                this.PublicGame = Constants.HOST_GAME_PUBLIC_GAME;
                if (isRunning)
                {
                    if (this.PublicGame)
                    {
                        server.UpdateGameServerSettings();
                    }
                    else
                    {
                        server.StopOnlineServicesThread();
                    }
                }
            }

            // Every option group is synced, whether or not it changed.
            if (isRunning)
            {
                server.SyncGameMiscHostOptions();
                server.SyncGameMapInfo();
                server.SyncGameTeamRulesInfo();
                server.SyncGameTimeLimitInfo();
                server.SyncGameKickAFKInfo();
                server.SyncGameMaxPingInfo();
            }
        }
        #endregion

        #region Game users
        /// <summary>
        /// Builds a user from Player 1's profile and clears the target slot. The slot is then
        /// marked Occupied and set to the Independent team, slot and user are linked both ways, and
        /// the user is added to GameUsers. gameSlotIndex must be within the slot array.
        /// </summary>
        internal GameUser CreateLocalGameUser(int localPlayerIndex, int gameSlotIndex)
        {
            GameUser gameUser = GameUser.CreateTemplateLocalTestGameUser(Profile.Player1Profile, localPlayerIndex);
            GameSlot gameSlot = this.GameSlots[gameSlotIndex];
            gameSlot.ClearGameUser();
            gameSlot.CurrentState = GameSlot.State.Occupied;
            gameSlot.GameUser = gameUser;
            gameSlot.CurrentTeam = Team.Independent;
            gameSlot.GameUser.GameSlot = gameSlot;
            this.GameUsers.Add(gameUser);

            return gameUser;
        }
        #region Get GameUser

        /// <summary>
        /// Returns the first user with this identifier, or null.
        /// </summary>
        internal GameUser GetGameUserByUserIdentifier(int userIdentifier)
        {
            return this.GameUsers.FirstOrDefault(x => x.UserIdentifier == userIdentifier);
        }

        internal GameUser GetGameUserByUserIdentifier(int userIdentifier, int localUserIndex)
        {
            return this.GameUsers.FirstOrDefault(x => x.UserIdentifier == userIdentifier && x.LocalUserIndex == localUserIndex);
        }

        /// <summary>
        /// Exact, case-insensitive name match; users without a profile are skipped.
        /// </summary>
        internal GameUser GetGameUserByName(string userName)
        {
            userName = userName.ToLower();
            foreach (var gameUser in this.GameUsers)
            {
                if (gameUser.Profile != null && userName.Equals(gameUser.Profile.Name.ToLower(), System.StringComparison.InvariantCultureIgnoreCase))
                    return gameUser;
            }
            return null;
        }

        /// <summary>
        /// A substring match counts only when it is unique: zero or several matching users give
        /// null. Example: "ro" matching both "Robot" and "Hero" returns null.
        /// </summary>
        internal GameUser GetGameUserByNameMatching(string userNamePart)
        {
            userNamePart = userNamePart.ToLower();
            GameUser returnUser = null;
            foreach (var gameUser in this.GameUsers)
            {
                if (gameUser.Profile != null && gameUser.Profile.Name.ToLower().Contains(userNamePart))
                {
                    if (returnUser == null)
                        returnUser = gameUser;
                    else
                        return null;
                }
            }
            return returnUser;
        }

        /// <summary>
        /// Appends "(2)", "(3)" and so on until no user's name matches case-insensitively,
        /// rescanning the whole list after each rename. Example: with "Player" and "Player(2)"
        /// present, the result is "Player(3)". If gameUser is itself in GameUsers, its own entry
        /// counts as a match too.
        /// </summary>
        internal string GetUniqueNameForGameUser(GameUser gameUser)
        {
            int identifier = 2;
            string name = gameUser.Profile.Name.Trim();
            bool match = true;

            while (match)
            {
                match = false;
                foreach (GameUser gameUserCompare in this.GameUsers)
                {
                    if (gameUserCompare.Profile == null)
                        continue;
                    if (gameUserCompare.Profile.Name.ToLower() == name.ToLower())
                    {
                        match = true;
                        name = string.Format("{0}({1})", gameUser.Profile.Name, identifier);
                        identifier++;
                        break;
                    }
                }
            }

            return name;
        }

        /// <summary>
        /// Tries an exact name, then "me" or "my" for the sender, then a unique substring for
        /// inputs of two or more characters, then a slot index. Example: "3" returns the user in
        /// slot 3, which may be null, only if no name equals or uniquely contains "3".
        /// </summary>
        internal GameUser GetGameUserByStringInput(string input, GameUser senderGameUser = null)
        {
            GameUser gameUser = this.GetGameUserByName(input);

            if (gameUser != null)
                return gameUser;

            if (senderGameUser != null)
            {
                if (input.ToLower() == "me" || input.ToLower() == "my")
                {
                    return senderGameUser;
                }
            }

            if (input.Length >= 2)
            {
                gameUser = this.GetGameUserByNameMatching(input);
                if (gameUser != null)
                    return gameUser;
            }

            int indexInput = -1;
            if (int.TryParse(input, out indexInput))
            {
                if (indexInput >= 0 && indexInput < this.GameSlots.Length)
                {
                    return this.GameSlots[indexInput].GameUser;
                }
            }

            return null;
        }

        #endregion
        #region Dispose game users

        /// <summary>
        /// Unlinks each user from its slot and disposes it, then empties the list.
        /// </summary>
        public void DisposeLocalGameUsers()
        {
            if (this.GameUsers != null && this.GameSlots != null)
            {
                foreach (var gameUser in this.GameUsers)
                {
                    if (gameUser.GameSlot != null)
                    {
                        gameUser.GameSlot.ClearGameUser();
                        gameUser.GameSlot = null;
                    }
                    gameUser.Dispose();
                }
                this.GameUsers.Clear();
            }
        }

        /// <summary>
        /// Same teardown as above for a single user, which is then removed from GameUsers.
        /// </summary>
        public void RemoveLocalGameUser(GameUser gameUser)
        {
            if (gameUser.GameSlot != null)
            {
                gameUser.GameSlot.ClearGameUser();
                gameUser.GameSlot = null;
            }
            gameUser.Dispose();
            this.GameUsers.Remove(gameUser);
        }

        #endregion
        #region Is local uses

        /// <summary>
        /// A user is local only if its identifier is non-zero and in the given array, so identifier
        /// 0 is never local.
        /// </summary>
        public void UpdateLocalUsers(int[] localUserIdentifiers)
        {
            foreach (var gameUser in this.GameUsers)
            {
                gameUser.IsLocal = (gameUser.UserIdentifier != 0 && localUserIdentifiers.Contains(gameUser.UserIdentifier));
            }
        }

        /// <summary>
        /// Returns the first local user with this local index, or null.
        /// </summary>
        public GameUser GetLocalGameUser(int localUserIndex)
        {
            return this.GameUsers.FirstOrDefault(x => x.IsLocal && x.LocalUserIndex == localUserIndex);
        }

        #endregion
        #endregion

        #region Slot count
        public int OpenGameSlotsCount
        {
            get { return this.GameSlots.Count(slot => slot.IsOpen); }
        }

        public int OccupiedGameSlotsCount
        {
            get { return this.GameSlots.Count(slot => slot.IsOccupied); }
        }

        public int ClosedGameSlotsCount
        {
            get { return this.GameSlots.Count(slot => slot.IsClosed); }
        }

        /// <summary>
        /// Counts every state other than Closed, so it includes both open and occupied slots.
        /// </summary>
        public int NonClosedGameSlotsCount
        {
            get { return this.GameSlots.Count(slot => slot.CurrentState != GameSlot.State.Closed); }
        }
        #endregion

        #region Game user count

        /// <summary>
        /// Users that are playing but have Spectating set are not counted.
        /// </summary>
        public int PlayingGameUserCount
        {
            get { return this.GameUsers.Count(gameUser => gameUser.IsPlaying && !gameUser.Spectating); }
        }

        public int SpectatorGameUserCount
        {
            get { return this.GameUsers.Count(gameUser => gameUser.IsSpectator); }
        }

        #endregion
    }
}
