/*
 * Decides when a versus round is over and who won, credits wins and losses to game users, runs a
 * map's start commands and cheats after loading, and draws the world each frame. SetGameOver,
 * which throws when the owner is a client, marks the round over and calls UpdateGameOverData.
 * UpdateGameOverData reads the alive state of Players and, outside single player, asks
 * GetGameOverWinningGameUsers to turn the surviving side into GameUsers. PrepareAfterLoading
 * finalizes object properties, runs RunStartup except on clients, starts extension scripts and
 * then updates the world three times. DrawWorld takes the client update lock on clients and calls
 * DrawWorldInner, which rescans object draw flags only when the camera box leaves the band between
 * the inner and outer redraw zones and then draws the 30 render categories in order. DrawBorders
 * then blacks out screen area beyond the map bounds and draws arrows for living players.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Lidgren.Network;
using SFD.Effects;
using SFD.Projectiles;
using SFD.Tiles;
using SFD.Weapons;
using Box2D.XNA;
using SFD.Weather;


namespace SFD
{
    public partial class GameWorld
    {
        /// <summary>
        /// Fills in and returns the shared GameOverData object itself, not a copy. With forceCheck
        /// false, a round already marked over is returned untouched. Only Versus maps are
        /// evaluated; Custom and every other map type get the data back unchanged.
        /// </summary>
        internal GameOverResultData UpdateGameOverData(bool forceCheck = true)
        {
            if (GameOverData.IsOver && !forceCheck) { return GameOverData; }

            // The map type is stored as a world property and cast through int to the enum.
            MapType mapType = (MapType)(int)PropertiesWorld.Get(ObjectPropertyID.World_MapType).Value;
            switch (mapType)
            {
                case MapType.Custom:
                    return GameOverData;
                case MapType.Versus:
                    {
                        // With no playing users, no result is decided.
                        if (GameInfo.PlayingGameUserCount == 0) { return GameOverData; }

                        // checkDead stays true only when every player is dead or is riding a
                        // rocket (a nonzero RocketRideProjectileWorldID). An empty Players list
                        // also leaves it true.
                        bool checkDead = true;
                        for (int i = 0; i < Players.Count; i++)
                        {
                            Player player = Players[i];
                            if (!player.IsDead && player.RocketRideProjectileWorldID == 0)
                            {
                                checkDead = false;
                                break;
                            }
                        }
                        // Nobody is left fighting, so the round ends with no winner; a TimesUp
                        // reason replaces the Nobody text type.
                        if (checkDead)
                        {
                            GameOverData.WinningUserIdentifiers.Clear();
                            GameOverData.IsOver = true;
                            GameOverData.Team = Team.Independent;
                            GameOverData.GameOverTextType = GameOverTextType.Nobody;
                            GameOverData.Text = "";
                            if (this.GameOverData.Reason == GameOverReason.TimesUp)
                            {
                                GameOverData.GameOverTextType = GameOverTextType.TimesUp;
                            }
                            return GameOverData;
                        }

                        // This second scan counts living players and ignores rocket rides. It
                        // stops as soon as two living players are not on the same non-Independent
                        // team. Example: A and B alive on Team1, then C alive and Independent; B
                        // matches A's team, so the scan goes on, but C differs and the round
                        // continues.
                        Player lastRemainingPlayer = null;
                        int aliveCount = 0;
                        Team lastRemainingTeam = Team.Independent;
                        for (int i = 0; i < this.Players.Count; i++)
                        {
                            Player player = this.Players[i];
                            if (!player.IsDead)
                            {
                                lastRemainingPlayer = player;
                                aliveCount++;
                                if (aliveCount > 1)
                                {
                                    if (lastRemainingTeam != player.CurrentTeam || (lastRemainingTeam == Team.Independent && player.CurrentTeam == Team.Independent)) //Both players on different teams or are independent
                                    {
                                        //Game is not over
                                        if (this.GameOverData.Reason == GameOverReason.TimesUp)
                                        {
                                            GameOverData.GameOverTextType = GameOverTextType.TimesUp;
                                        }
                                        return GameOverData;
                                    }
                                }
                                // The team of the latest living player is kept for comparison with
                                // the next one, so each check compares neighbours in list order.
                                lastRemainingTeam = player.CurrentTeam;
                            }
                        }
                        if (aliveCount == 0)
                        {
                            GameOverData.WinningUserIdentifiers.Clear();
                            GameOverData.IsOver = true;
                            GameOverData.Team = Team.Independent;
                            GameOverData.GameOverTextType = GameOverTextType.Nobody;
                            GameOverData.Text = "";
                            if (this.GameOverData.Reason == GameOverReason.TimesUp)
                            {
                                GameOverData.GameOverTextType = GameOverTextType.TimesUp;
                            }
                            return GameOverData;
                        }

                        //Game is over
                        if (GameType == GameTypeEnum.SinglePlayer)
                        {
                            // In single player the winner is the last living player found in the
                            // scan. IsOver is not assigned on this path, so it keeps whatever
                            // value it already had.
                            GameOverData.WinningUserIdentifiers.Clear();
                            GameOverData.Team = lastRemainingTeam;
                            if (lastRemainingPlayer != null)
                            {
                                GameOverData.GameOverTextType = GameOverTextType.PlayerWins;
                                GameOverData.Text = lastRemainingPlayer.Name;
                                GameOverData.WinningUserIdentifiers.Add(lastRemainingPlayer.UserIdentifier);
                            }
                            else
                            {
                                GameOverData.GameOverTextType = GameOverTextType.Nobody;
                                GameOverData.Text = "";
                            }
                            if (this.GameOverData.Reason == GameOverReason.TimesUp)
                            {
                                GameOverData.GameOverTextType = GameOverTextType.TimesUp;
                            }
                        }
                        else
                        {
                            // Outside single player, winners come from GameUsers rather than
                            // Player objects, so every eligible user on the surviving team is
                            // credited, including teammates who already died.
                            List<GameUser> winningGameUsers = GetGameOverWinningGameUsers();

                            GameOverData.WinningUserIdentifiers.Clear();
                            GameOverData.IsOver = true;
                            GameOverData.Team = Team.Independent;
                            GameOverData.Text = "";

                            if (winningGameUsers.Count > 0)
                            {
                                // A real winner resets the reason to Default, so a TimesUp reason
                                // no longer replaces the win text.
                                GameOverData.Reason = GameOverReason.Default;

                                // The first winner's team picks the text. A single Independent
                                // winner shows that user's profile name. Any team result shows
                                // TeamWins, even when only one team member can win.
                                Team team = GetPlayerTeamByUserIdentifier(winningGameUsers[0].UserIdentifier);
                                if (winningGameUsers.Count == 1 && team == Team.Independent) //One player
                                {
                                    GameOverData.GameOverTextType = GameOverTextType.PlayerWins;
                                    GameOverData.Team = team;
                                    GameOverData.Text = winningGameUsers[0].GetProfileName();
                                }
                                else
                                {
                                    GameOverData.GameOverTextType = GameOverTextType.TeamWins;
                                    GameOverData.Team = team;
                                    GameOverData.Text = "";
                                }

                                // The winner list is rebuilt from scratch each call, so stale
                                // identifiers from the seeding in SetGameOver are replaced.
                                GameOverData.WinningUserIdentifiers.AddRange(winningGameUsers.Select(x => x.UserIdentifier));
                            }
                            else
                            {
                                GameOverData.GameOverTextType = GameOverTextType.Nobody;
                                GameOverData.Team = Team.Independent;
                                GameOverData.Text = "";
                                if (this.GameOverData.Reason == GameOverReason.TimesUp)
                                {
                                    GameOverData.GameOverTextType = GameOverTextType.TimesUp;
                                }
                            }
                        }
                        return GameOverData;
                    }
                default:
                    return GameOverData;
            }
        }

        /// <summary>
        /// Returns an empty list while the fight is still going or when nobody is alive. Here a
        /// rocket rider counts as not alive. testedGameUser ends up as the GameUser of the last
        /// living player in Players.
        /// </summary>
        internal List<GameUser> GetGameOverWinningGameUsers()
        {
            Team lastGivenPlayerTeam = Team.Independent;
            GameUser testedGameUser = null;

            List<GameUser> winningGameUsers = new List<GameUser>();
            int aliveCount = 0;
            for (int i = 0; i < this.Players.Count; i++)
            {
                Player player = this.Players[i];
                if (!player.IsDead && player.RocketRideProjectileWorldID == 0)
                {
                    aliveCount++;
                    if (aliveCount > 1)
                    {
                        if (lastGivenPlayerTeam != player.CurrentTeam || (lastGivenPlayerTeam == Team.Independent && player.CurrentTeam == Team.Independent)) //Both players on different teams or are independent
                        {
                            return winningGameUsers;
                        }
                    }
                    lastGivenPlayerTeam = player.CurrentTeam;
                    testedGameUser = player.GetGameUser();
                }
            }
            // An empty Players list or a field with everyone dead or on a rocket gives no winners.
            if (aliveCount == 0) { return winningGameUsers; }


            // Only users with CanWin qualify. For an Independent survivor, both UserIdentifier and
            // LocalUserIndex must match testedGameUser. For a team survivor, every user whose
            // GameSlotTeam equals that team is added, alive or not. Example: survivors on Team2
            // with users U1 (Team2), U2 (Team2, dead) and U3 (Team1) gives [U1, U2].
            for (int i = 0; i < this.GameInfo.GameUsers.Count; i++)
            {
                GameUser gameUser = this.GameInfo.GameUsers[i];
                if (gameUser.CanWin)
                {
                    if (lastGivenPlayerTeam == Team.Independent)
                    {
                        if (testedGameUser != null && testedGameUser.UserIdentifier == gameUser.UserIdentifier && testedGameUser.LocalUserIndex == gameUser.LocalUserIndex)
                        {
                            winningGameUsers.Add(gameUser);
                        }
                    }
                    else if (gameUser.GameSlotTeam == lastGivenPlayerTeam)
                    {
                        winningGameUsers.Add(gameUser);
                    }
                }
            }
            return winningGameUsers;
        }

        /// <summary>
        /// Collects every user flagged Spectating, then clears the flag on those who are not
        /// permanent spectators. The returned set is the only record of who was spectating this
        /// round once the flag is cleared, so it must be taken before clearing.
        /// </summary>
        private HashSet<GameUser> RemovePlayerSpectatingFlag()
        {
            HashSet<GameUser> spectatingReady = new HashSet<GameUser>();
            foreach (GameUser gameUser in this.GameInfo.GameUsers)
            {
                if (gameUser.Spectating)
                {
                    spectatingReady.Add(gameUser);
                    if (!gameUser.IsSpectator)
                    {
                        gameUser.Spectating = false;
                    }
                }
            }
            return spectatingReady;
        }

        /// <summary>
        /// Spectating flags are cleared before the game type checks, so this also happens in single
        /// player and unknown games that record no stats.
        /// </summary>
        private void UpdateGameStats()
        {
            HashSet<GameUser> spectatingReady = RemovePlayerSpectatingFlag();

            if (this.GameType == GameTypeEnum.SinglePlayer) { return; } //Only versus games
            if (this.GameType == GameTypeEnum.Unknown) { return; }

            List<GameUser> winningGameUsers = this.GetGameOverWinningGameUsers();
            // Each user who did not spectate gets TotalGames plus one and exactly one of TotalWins
            // or TotalLosses. Example: two users on the winning team and one other, none
            // spectating, gives two wins and one loss.
            foreach (GameUser gameUser in this.GameInfo.GameUsers)
            {
                if (spectatingReady.Contains(gameUser)) { continue; } //User has been spectating
                bool won = winningGameUsers.Contains(gameUser);
                gameUser.Score.TotalGames += 1;
                if (won)
                {
                    gameUser.Score.TotalWins += 1;
                }
                else
                {
                    gameUser.Score.TotalLosses += 1;
                }
            }
            // Only the server pushes the updated scores to connected clients.
            if (this.GameOwner == GameOwnerEnum.Server)
            {
                this.m_game.Server.SyncGameUsersInfo(null);
            }
        }

        /// <summary>
        /// Only the first call in a round has an effect; later calls leave the existing result
        /// alone.
        /// </summary>
        public void SetGameOver(GameOverReason gameOverReason = GameOverReason.Default)
        {
            if (this.GameOwner == GameOwnerEnum.Client) { throw new Exception("Error: Only the server / local can call GameWorld.SetGameOver()"); }

            if (GameOverData.IsOver == false)
            {
                GameOverData.IsOver = true;
                // The reason is stored before UpdateGameOverData runs, so its TimesUp checks can
                // see it. The alive players' identifiers are only a seed; the forced update may
                // replace them.
                GameOverData.Reason = gameOverReason;
                GameOverData.WinningUserIdentifiers = GetAlivePlayerUserIdentifiers();
                UpdateGameOverData();

                // Votes and the countdown are reset only on the transition into game over.
                GameOverData.GameOverVotes = 0;
                GameOverData.GameOverTimeLeft = 10;
            }
        }

        #region Public Functions

        /// <summary>
        /// Runs one physics step with a timestep of zero, so no simulated time passes. Then every
        /// dynamic object, followed by every static object, finalizes its properties.
        /// </summary>
        internal void FinalizeProperties()
        {
            this.b2_settings.timeStep = 0.0f;
            this.Step(b2_settings);

            foreach (KeyValuePair<int, ObjectData> od in this.DynamicObjects)
            {
                od.Value.FinalizeProperties();
            }
            foreach (KeyValuePair<int, ObjectData> od in this.StaticObjects)
            {
                od.Value.FinalizeProperties();
            }
        }

        /// <summary>
        /// Only text starting with "/" is considered. The uppercased text must begin with one of
        /// the allowed prefixes, and the original-case command is what gets handled. Example: "/ia
        /// 1" becomes "/IA 1", matches "/IA" and is passed on. A line without a leading slash is
        /// ignored with no message.
        /// </summary>
        public void RunGameCommand(string command)
        {
            if (!string.IsNullOrEmpty(command) && command.StartsWith("/"))
            {
                string[] allowedCommands = { "/SETSTARTHEALTH", "/SETSTARTLIFE", "/STARTHEALTH", "/STARTLIFE", "/MSG", "/MESSAGE", "/STARTITEMS", "/STARTITEM", "/SETSTARTUPITEM", "/SETSTARTUPITEMS", "/SETSTARTITEM", "/SETSTARTITEMS", "/INFINITE_ENERGY", "/IE", "/INFINITE_AMMO", "/IA", "/INFINITE_LIFE", "/IL", "/INFINITE_HEALTH", "/IH", "/SETTIME" };
                bool allowed = false;
                string commandUpper = command.ToUpper();

                foreach (string allowedCommand in allowedCommands)
                {
                    // This is a prefix match, so any command that begins with an allowed name also
                    // passes.
                    allowed = commandUpper.StartsWith(allowedCommand);
                    if (allowed) { break; }
                }

                if (allowed)
                {
                    HandleCommandArgs commandArgs = new HandleCommandArgs();
                    commandArgs.command = command;
                    commandArgs.origin = HandleCommandOrigin.Startup;

                    if (!this.GameInfo.HandleCommand(commandArgs))
                    {
                        // Failed or rejected commands are only reported while test-running from
                        // the editor; otherwise they are dropped silently.
                        if (this.m_game.CurrentState == States.State.EditorTestRun)
                        {
                            MessageStack.Show(string.Format("Command '{0}' failed. Check the parameters.", command), MessageStackType.Warning);
                        }
                    }
                }
                else
                {
                    if (this.m_game.CurrentState == States.State.EditorTestRun)
                    {
                        MessageStack.Show(string.Format("Command '{0}' is not a valid game map command", command), MessageStackType.Error);
                    }
                }
            }
        }
        /// <summary>
        /// Order matters: properties are finalized first, then startup commands and cheats run
        /// (except on clients), then extension scripts start, and finally Update is called three
        /// times with the same fixed arguments.
        /// </summary>
        public void PrepareAfterLoading(List<string> extensionScripts = null)
        {
            this.FinalizeProperties();

            if (this.GameOwner != GameOwnerEnum.Client)
            {
                this.RunStartup();
            }

            if (extensionScripts != null)
            {
                foreach (string scriptFile in extensionScripts)
                {
                    HandleCommandArgs commandArgs = new HandleCommandArgs();
                    commandArgs.command = string.Format("STARTSCRIPT {0}", scriptFile);
                    commandArgs.origin = HandleCommandOrigin.Startup;
                    this.GameInfo.HandleCommand(commandArgs);
                    if (!string.IsNullOrEmpty(commandArgs.globalMessageCommand))
                    {
                        if (this.GameOwner == GameOwnerEnum.Server)
                        {
                            this.m_game.Server.SendMessage(MessageType.ChatMessage, new NetMessage.ChatMessage.Data(commandArgs.globalMessageCommand, Color.ForestGreen));
                        }
                        else
                        {
                            ChatMessage.Show(commandArgs.globalMessageCommand, Color.ForestGreen, "", false);
                        }
                    }
                }
            }

            this.Update(1f, 1f, true, true);
            this.Update(1f, 1f, true, true);
            this.Update(1f, 1f, true, true);
        }

        /// <summary>
        /// Cheat.World is reset before the map's start commands run. Start weapons, start health
        /// and slow motion from Cheat are then applied, and the default script starts last.
        /// </summary>
        public void RunStartup()
        {
            if (this.GameOwner == GameOwnerEnum.Client) { throw new Exception("Error: GameWorld.OnStartup() is SERVER/LOCAL ONLY"); }

            Cheat.World.Reset();


            string commandsText = (string)PropertiesWorld.Get(ObjectPropertyID.World_StartCommands).Value;
            // The whole start command text is uppercased before splitting, so every command,
            // including message text, reaches the handler in upper case. Example: "/ia
            // 1\r\n\r\n/msg hi" gives "/IA 1" and "/MSG HI", because empty entries are dropped.
            string[] commandsLines = commandsText.ToUpper().Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string commandLine in commandsLines)
            {
                RunGameCommand(commandLine);
            }

            //Start cheats
            List<SFD.Weapons.WeaponItem> cheatWeaponItems = null;
            // A null StartWeapons list is treated as empty, so no player is given weapons.
            if (Cheat.StartWeapons != null)
            {
                cheatWeaponItems = Cheat.StartWeapons;
            }
            else
            {
                cheatWeaponItems = new List<SFD.Weapons.WeaponItem>();
            }

            foreach (Player player in this.Players)
            {
                for (int i = 0; i < cheatWeaponItems.Count; i++)
                {
                    // Null entries in the weapon list are skipped for every player.
                    if (cheatWeaponItems[i] != null)
                    {
                        player.GiveStartWeaponItem(cheatWeaponItems[i]);
                    }
                }
            }
            // Start health is applied only when it is strictly between 0 and 100; 0 and 100 leave
            // health alone.
            if (Cheat.StartHealth > 0 && Cheat.StartHealth < 100)
            {
                foreach (Player player in this.Players)
                {
                    player.Health.CurrentValue = Cheat.StartHealth;
                }
            }
            if (Cheat.SlomoTime != 1)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Cheat SlomoTime initiated to " + Cheat.SlomoTime);
                // Any SlomoTime other than 1 is logged and adds a Slowmotion built from fixed
                // values and Cheat.SlomoTime.
                this.SlowmotionHandler.AddSlowmotion(new Slowmotion(100f, 600000, 1000, Cheat.SlomoTime, 0));
            }

            //Start Default script
            this.StartDefaultScript();
        }

        /// <summary>
        /// Spawn groups are prepared only off the client. PlayerSpawnPoints is then rebuilt from
        /// every SPAWNPLAYER object, static ones first and then dynamic ones. Any failure is
        /// rethrown wrapped, with the original as the inner exception.
        /// </summary>
        internal void HandleObjectsOnLoad()
        {
            try
            {
                if (this.GameOwner != GameOwnerEnum.Client)
                {
                    this.PrepareSpawnGroups();
                }

                List<ObjectData> allObjectDatas = new List<ObjectData>(this.StaticObjects.Count + this.DynamicObjects.Count);
                foreach (KeyValuePair<int, ObjectData> od in this.StaticObjects)
                {
                    allObjectDatas.Add(od.Value);
                }

                foreach (KeyValuePair<int, ObjectData> od in this.DynamicObjects)
                {
                    allObjectDatas.Add(od.Value);
                }

                this.PlayerSpawnPoints = new List<Vector2>();
                foreach (ObjectData objectData in allObjectDatas)
                {
                    switch (objectData.MapObjectID)
                    {
                        case "SPAWNPLAYER":
                            // Each spawn point is the object's world position shifted by 5 on Y.
                            this.PlayerSpawnPoints.Add(objectData.GetWorldPosition() + new Vector2(0, 5));
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error: GameWorld.HandleObjectsOnLoad() failed", ex);
            }
        }
        #endregion

        /// <summary>
        /// The frame time is scaled by the slow-motion modifier and forced to 0 in edit mode unless
        /// editor physics is running. A server owner draws nothing here. A local owner draws
        /// without the lock and without calling CalculateCameraArea.
        /// </summary>
        public void DrawWorld(double ms)
        {
            float msf = (float)(ms) * this.SlowmotionHandler.SlowmotionModifier;

            if (EditMode && !EditPhysicsRunning) { msf = 0.0f; }

            if (this.GameOwner == GameOwnerEnum.Client)
            {
                // DrawingQueued is raised before waiting for the lock and lowered only after
                // drawing completes inside it.
                Client.DrawingQueued = true;

                bool lockTaken = false;
                object ClientUpdateLockObject = m_game.Client.ClientUpdateLockObject;
                try
                {
                    // The lockTaken pattern makes sure Monitor.Exit runs only if the lock was
                    // actually acquired, while camera calculation and drawing are kept from
                    // overlapping other holders of ClientUpdateLockObject.
                    Monitor.Enter(ClientUpdateLockObject, ref lockTaken);
                    this.CalculateCameraArea();
                    this.DrawWorldInner(msf);
                    this.DrawBorders();
                    Client.DrawingQueued = false;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(ClientUpdateLockObject);
                    }
                }
            }
            else if (this.GameOwner == GameOwnerEnum.Local)
            {
                this.DrawWorldInner(msf);
                this.DrawBorders();
            }
        }

        #region Client Health

        /// <summary>
        /// Disposed objects and objects already in the list are ignored. The start time is taken
        /// from NetTime in seconds and stored as a float.
        /// </summary>
        public void AddClientHealthCheck(ObjectData od)
        {
            if (!od.IsDisposed && !this.m_clientHeathChecks.Contains(od))
            {
                od.LastClientHealthCheck = (float)NetTime.Now;
                this.m_clientHeathChecks.Add(od);
            }
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not skip entries. Disposed or terminating objects are
        /// dropped. Others are dropped once 0.5 seconds have passed since they were added, and an
        /// empty health is set to 1 at that moment. Example: added at 10.0, still held at 10.3, and
        /// handled at 10.6.
        /// </summary>
        public void CheckClientHealthChecks()
        {
            if (m_clientHeathChecks.Count > 0)
            {
                double nt = NetTime.Now;
                for (int i = m_clientHeathChecks.Count - 1; i >= 0; i--)
                {
                    ObjectData od = m_clientHeathChecks[i];
                    if (od.IsDisposed || od.TerminationInitiated)
                    {
                        this.m_clientHeathChecks.RemoveAt(i);
                    }
                    else
                    {
                        if (nt - od.LastClientHealthCheck >= 500.0 / 1000)
                        {
                            if (od.Health.IsEmpty)
                            {
                                od.Health.CurrentValue = 1.0f;
                            }
                            this.m_clientHeathChecks.RemoveAt(i);
                        }
                    }
                }
            }
        }
        #endregion

        #region Private Functions

        /// <summary>
        /// Tests against the outer redraw zone, not the bare camera box, so bodies slightly outside
        /// the view still count.
        /// </summary>
        internal bool CheckBodyInsideRenderingArea(Body body)
        {
            AABB aabb = default(AABB);
            body.GetAABB(ref aabb);
            return AABB.TestOverlap(ref aabb, ref this.m_worldRedrawZoneOuter);
        }

        /// <summary>
        /// Moves each queued player to the end of player render layer 0 and the end of Players.
        /// Because drawing follows list order, that player is drawn over the others. Removed
        /// players are skipped, and the queue is emptied afterwards.
        /// </summary>
        private void UpdatePlayersToFront()
        {
            if (this.BringPlayerToFront.Count > 0)
            {
                for (int i = 0; i < this.BringPlayerToFront.Count; i++)
                {
                    if (!this.BringPlayerToFront[i].IsRemoved)
                    {
                        List<ObjectData> playerLayer = this.RenderCategories[Category.PLAYERS].GetLayer(0).Items;
                        playerLayer.Remove(this.BringPlayerToFront[i].ObjectData);
                        this.Players.Remove(this.BringPlayerToFront[i]);
                        playerLayer.Add(this.BringPlayerToFront[i].ObjectData);
                        this.Players.Add(this.BringPlayerToFront[i]);
                    }
                }
                this.BringPlayerToFront.Clear();
            }
        }

        /// <summary>
        /// A rescan is needed when any side of the current camera box has moved inside the inner
        /// zone or beyond the outer zone. Example: with outer lower X at 90 and inner lower X at
        /// 110, a camera lower X of 105 keeps the last scan, while 112 or 88 triggers a new one. A
        /// zoom change can also push several sides out at once.
        /// </summary>
        private bool CheckRescanDrawingZoneRequired()
        {
            return this.m_worldCurrentDrawZone.lowerBound.X > this.m_worldRedrawZoneInner.lowerBound.X || this.m_worldCurrentDrawZone.lowerBound.X < this.m_worldRedrawZoneOuter.lowerBound.X || this.m_worldCurrentDrawZone.upperBound.X < this.m_worldRedrawZoneInner.upperBound.X || this.m_worldCurrentDrawZone.upperBound.X > this.m_worldRedrawZoneOuter.upperBound.X || this.m_worldCurrentDrawZone.lowerBound.Y > this.m_worldRedrawZoneInner.lowerBound.Y || this.m_worldCurrentDrawZone.lowerBound.Y < this.m_worldRedrawZoneOuter.lowerBound.Y || this.m_worldCurrentDrawZone.upperBound.Y < this.m_worldRedrawZoneInner.upperBound.Y || this.m_worldCurrentDrawZone.upperBound.Y > this.m_worldRedrawZoneOuter.upperBound.Y;
        }

        private void PerformRescanDrawingZone()
        {
            // The margin is 64 world units converted to Box2D units. The inner zone shrinks and
            // the outer zone grows by that margin around the current camera box.
            float drawingZoneOuterOffset = Converter.ConvertWorldToBox2D(64);

            this.m_worldRedrawZoneInner = this.m_worldCurrentDrawZone;
            this.m_worldRedrawZoneInner.Grow(-drawingZoneOuterOffset);

            this.m_worldRedrawZoneOuter = this.m_worldCurrentDrawZone;
            this.m_worldRedrawZoneOuter.Grow(drawingZoneOuterOffset);

            // Resets DrawFlag for every object in all 30 categories. Dynamic bodies are always
            // drawn. Objects marked Always are drawn. Other static objects start hidden until the
            // query below or the far background test turns them on.
            for (int ci = 0; ci < 30; ci++)
            {
                Layers<ObjectData> objectDataCategory = this.RenderCategories[ci];
                for (int li = 0; li < objectDataCategory.TotalLayers; li++)
                {
                    Layer<ObjectData> objectDataLayer = objectDataCategory.GetLayer(li);
                    foreach (ObjectData objectData in objectDataLayer.Items)
                    {
                        //By default: Static fixtures are not drawn
                        //Fixtures outside the rendering area should not be drawn
                        //Dynamic fixtures should always be drawn
                        if (objectData.Body.GetType() == BodyType.Dynamic)
                        {
                            objectData.DrawFlag = true;
                            continue;
                        }

                        if (objectData.DrawOutsideCameraArea == ObjectData.DrawOutsideEnum.Always)
                        {
                            objectData.DrawFlag = true;
                        }
                        else if (objectData.Body.GetType() == BodyType.Static && objectData.DrawOutsideCameraArea != ObjectData.DrawOutsideEnum.Always)
                        {
                            objectData.DrawFlag = false;
                        }

                        // Far background objects are drawn if they sit on an unlocked layer in
                        // edit mode. Otherwise they are tested against the outer zone shifted by
                        // that layer's parallax factor; the `continue` keeps them out of any later
                        // per-object handling in this loop.
                        if (ci == 0 && !objectData.DrawFlag)  //Far Background only. Staatic only.
                        {
                            if (!objectDataLayer.IsLocked && EditMode) { objectData.DrawFlag = true; }
                            else
                            {
                                AABB aabb = default(AABB);
                                objectData.Body.GetAABB(ref aabb);
                                SFDLayerFarBGTag layerTag = (SFDLayerFarBGTag)objectDataLayer.Tag;

                                this.m_worldCurrentFarBGDrawZone = this.m_worldRedrawZoneOuter;
                                // Offset is center minus center times factor. Example: center (10,
                                // 0) and factor 0.25 give an offset of (7.5, 0), so the zone is
                                // moved 7.5 toward the origin, which matches where slow-moving
                                // layers appear on screen.
                                Vector2 offset = this.m_worldRedrawZoneOuter.GetCenter() - this.m_worldRedrawZoneOuter.GetCenter() * layerTag.FarBackgroundMovementFactor;
                                this.m_worldCurrentFarBGDrawZone.lowerBound -= offset;
                                this.m_worldCurrentFarBGDrawZone.upperBound -= offset;
                                if (AABB.TestOverlap(ref this.m_worldCurrentFarBGDrawZone, ref aabb))
                                {
                                    objectData.DrawFlag = true;
                                }
                            }
                            continue;
                        }
                    }
                }
            }
            // Visits every fixture overlapping the outer zone; returning true keeps the query
            // going. Only static bodies with user data are touched, and the OR keeps flags already
            // set above while adding objects whose DoDraw is set.
            this.b2_world_active.QueryAABB((Fixture fixture) =>
            {
                if ((object)fixture.GetUserData() != null)
                {
                    if (fixture.GetBody().GetType() == BodyType.Static)
                    {
                        ObjectData bodyData = (ObjectData)(object)fixture.GetUserData();
                        bodyData.DrawFlag = bodyData.DrawFlag || bodyData.DoDraw;
                    }
                }
                return true;
            }, ref m_worldRedrawZoneOuter);
        }

        /// <summary>
        /// Every synced tile animation advances by the scaled frame time once per drawn frame.
        /// </summary>
        private void UpdateSyncedTileAnimations(float msf)
        {
            if (this.SyncedTileAnimations.Count > 0)
            {
                foreach (KeyValuePair<string, TileAnimation> ta in this.SyncedTileAnimations)
                {
                    ta.Value.Progress(msf);
                }
            }
        }

        /// <summary>
        /// Every player that is not removed gets its animation updated and is always marked
        /// drawable. Each local player overwrites the highlight result, so with several local
        /// players the last one in the list decides, even when it finds nothing.
        /// </summary>
        private ObjectData UpdatePlayersAndGetHighlightObject(float msf)
        {
            ObjectData highlightObject = null;
            foreach (Player player in this.Players)
            {
                if (!player.IsRemoved)
                {
                    player.UpdateAnimation();
                    player.ObjectData.DrawFlag = true;

                    //Activate highlight
                    if (player.IsLocal)
                    {
                        highlightObject = player.GetClosestActivateableObject(false, true, 100f, msf);
                        if (highlightObject != null) { highlightObject = highlightObject.GetActivateableHighlightObject(); }
                    }
                }
            }
            return highlightObject;
        }

        /// <summary>
        /// Foreground weather is skipped in edit mode; it is drawn after all categories.
        /// </summary>
        private void DrawWeather(float msf)
        {
            if (this.Weather != null && !EditMode)
            {
                this.Weather.Draw(msf, Camera.ConvertWorldToScreen(Vector2.Zero), Camera.Zoom);
            }
        }

        /// <summary>
        /// Draws one frame: it computes the extra simulation offset, moves queued players to the
        /// front, refreshes the draw zone and draw flags, and then draws categories 0 to 29 with
        /// their effects, overlays and deferred edit group.
        /// </summary>
        private void DrawWorldInner(float msf)
        {
            // Milliseconds since the last recorded NetTime, capped at 500. Example: 40 ms gives 40
            // × 0.85 × 0.001 × 0.955 ≈ 0.0325, times the modifier, added to the base.
            double tickDelta = Math.Min((NetTime.Now - this.m_drawingBox2DSimulationTimestepOverLastNetTime) * 1000.0, 500.0);
            this.m_drawingBox2DSimulationTimestepOver = this.m_drawingBox2DSimulationTimestepOverBase + (tickDelta * 0.85f) * 0.001 * 0.955 * this.m_drawingBox2DSimulationTimestepOverModifier; //If something has lag, this offset will be increased to make objects for a bit further, but increases lag. Also weird visual effects

            //Set players on top (e.g. after switching teams)
            this.UpdatePlayersToFront();

            //Get drawing zoon

            Camera.GetAABB(ref this.m_worldCurrentDrawZone);

            int drawLayerFarBG = 0;
            // && binds tighter than ||. Outside edit mode this follows ENABLE_FARBG. In edit mode
            // the far background gets parallax only when all of its layers are locked, whatever
            // the constant says.
            bool farBGEnabled = Constants.ENABLE_FARBG && !EditMode || (EditMode && this.AllLayersLocked(drawLayerFarBG));

            // A rescan walks every object, so it runs only when the camera has left the band
            // between the redraw zones.
            if (CheckRescanDrawingZoneRequired())
            {
                this.PerformRescanDrawingZone();
            }

            this.UpdateSyncedTileAnimations(msf);


            //Draw strats here

            int activateHighlightObjectID = 0;
            // An ID of 0 means no object will get the activation highlight this frame.
            ObjectData highlightObject = this.UpdatePlayersAndGetHighlightObject(msf);
            if (highlightObject != null) { activateHighlightObjectID = highlightObject.ObjectID; }

            Vector2 startingCameraPosition = Camera.Position;
            int lastDrawCategory = -1;

            List<ObjectData> editGroupLayer = null;

            // The deferred group list exists only while editing a group in edit mode; otherwise it
            // stays null.
            if (EditGroupID > 0 && EditMode) { editGroupLayer = new List<ObjectData>(); }
            SpriteBatch spriteBatch = this.m_spriteBatch;
            // The camera is reset for each category and each layer because far background layers
            // temporarily move it by their parallax factor.
            for (int ci = 0; ci < 30; ci++)
            {
                Camera.Position = startingCameraPosition;
                Camera.PrepareConvertBox2DToScreenValues();

                Layers<ObjectData> objectDataCategory = this.RenderCategories[ci];

                //Draw weather FarBG
                if (lastDrawCategory == drawLayerFarBG)
                {
                    // Runs at the start of the category that follows the far background, so
                    // background weather sits over the far background and under everything else.
                    if (farBGEnabled)
                    {
                        if (this.Weather != null)
                        {
                            this.Weather.DrawBG(msf, Camera.ConvertWorldToScreen(Vector2.Zero), Camera.Zoom);
                        }
                    }
                }


                // Effects for a category are drawn before that category's objects.
                this.GameEffects.Draw(spriteBatch, ci);

                // Projectiles and laser aims are drawn at category 20, ahead of that category's
                // objects.
                if (ci == 20)
                {
                    //Draw projectiles
                    for (int i = 0; i < this.Projectiles.Count; i++)
                    {
                        this.Projectiles[i].Draw(spriteBatch, msf);
                    }

                    //Draw Aim lazers
                    for (int i = 0; i < Players.Count; i++)
                    {
                        Players[i].DrawAim(msf, Player.DrawAimMode.Lazer);
                    }
                }


                for (int li = 0; li < objectDataCategory.TotalLayers; li++)
                {
                    Camera.Position = startingCameraPosition;
                    Camera.PrepareConvertBox2DToScreenValues();

                    Layer<ObjectData> objectDataLayer = objectDataCategory.GetLayer(li);

                    //FarBG
                    if (ci == drawLayerFarBG && farBGEnabled)
                    {
                        // A border fills black from its screen Y down to the bottom of the screen.
                        // The border position is shifted by the same parallax term as the layer.
                        SFDLayerFarBGTag layerTag = (SFDLayerFarBGTag)objectDataLayer.Tag;
                        if (layerTag.FarBackgroundBorderEnabled)
                        {
                            int y = (int)Camera.ConvertWorldToScreenY(layerTag.FarBackgroundBorderPosition + (Camera.Position.Y - Camera.Position.Y * layerTag.FarBackgroundMovementFactor));
                            spriteBatch.Draw(Constants.WhitePixel, new Rectangle(0, y, GameSFD.WIDTH, GameSFD.HEIGHT - y), Color.Black);
                        }

                        // Parallax: with factor 0.5 and camera (200, 100), the layer is drawn as
                        // if the camera were at (100, 50).
                        Camera.Position = startingCameraPosition * layerTag.FarBackgroundMovementFactor;
                        Camera.PrepareConvertBox2DToScreenValues();
                    }

                    // The far background category is skipped entirely when it is disabled, except
                    // in edit mode.
                    if (!(ci == drawLayerFarBG) || farBGEnabled || EditMode)
                    {

                        foreach (ObjectData objectData in objectDataLayer.Items)
                        {
                            // Draw updates run even for objects whose DrawFlag is off, before the
                            // visibility check below.
                            if (objectData.DoDrawUpdate)
                            {
                                //Draw updates may require calculations (like smoke), but should not happen if the object is about to permanently die...
                                objectData.DrawUpdate(msf);
                            }

                            if (!objectData.DoDraw || !objectData.DrawFlag) { continue; }

                            if (!EditMode)
                            {
                                if (objectData.ObjectID == activateHighlightObjectID)
                                {
                                    objectData.DrawActivateHightlight(spriteBatch);
                                }
                                objectData.Draw(spriteBatch, msf);
                            }
                            else //EditMode
                            {
                                // Visibility is looked up through the object's own tile draw
                                // category and local render layer, not the loop indices.
                                if (!this.RenderCategories[objectData.Tile.DrawCategory].GetLayer(objectData.LocalRenderLayer).IsVisible) { continue; } //Layer is not visible!

                                // Members of the edited group are held back and drawn after the
                                // darkening overlay.
                                if (this.EditGroupID != 0 && this.EditGroupID == objectData.GroupID)
                                {
                                    editGroupLayer.Add(objectData); continue;
                                }
                                else
                                {
                                    objectData.Draw(spriteBatch, msf);
                                }
                            }

                        }
                    }
                }

                // The fog colour covers everything drawn so far after categories 2 and 4.
                if (ci == 2 || ci == 4)
                {
                    spriteBatch.Draw(Constants.WhitePixel, new Rectangle(0, 0, GameSFD.WIDTH, GameSFD.HEIGHT), this.m_fogColor);
                }
                lastDrawCategory = ci;
            }

            // An 85% black overlay dims the whole scene, then the edited group is drawn above it.
            if (editGroupLayer != null)
            {
                //Draw darkness
                spriteBatch.Draw(Constants.WhitePixel, new Rectangle(0, 0, GameSFD.WIDTH, GameSFD.HEIGHT), new Color(0f, 0f, 0f, 0.85f));

                //Draw group on top
                foreach (ObjectData od in editGroupLayer)
                {
                    od.Draw(spriteBatch, msf);
                }
            }

            //Draw other stuffs
            DrawWeather(msf);
            // Aim boxes and name plates are drawn last, above the weather.
            foreach (Player player in this.Players)
            {
                player.DrawAim(msf, Player.DrawAimMode.ManualAimBox);
                player.DrawPlates(msf);
            }
        }

        /// <summary>
        /// Only outside edit mode, each map bound is converted to screen space, and a black bar
        /// covers the screen past any bound that falls inside the view. Example: a left bound at
        /// screen x 120 gives a bar from 0 to 120. Off-screen arrows are then drawn for living,
        /// non-removed players.
        /// </summary>
        private void DrawBorders()
        {

            if (!EditMode)
            {
                int level = (int)Camera.ConvertWorldToScreenX((float)this.BoundsBorders.Left);
                int right = (int)Camera.ConvertWorldToScreenX((float)this.BoundsBorders.Right);
                int top = (int)Camera.ConvertWorldToScreenY((float)this.BoundsBorders.Top);
                int bottom = (int)Camera.ConvertWorldToScreenY((float)this.BoundsBorders.Bottom);

                if (level > 0)
                {
                    m_spriteBatch.Draw(Constants.WhitePixel, new Rectangle(0, 0, level, GameSFD.HEIGHT), Color.Black);
                }
                if (right < GameSFD.WIDTH)
                {
                    int width = GameSFD.WIDTH - right;
                    // GameSFD.WIDTH - width equals right, so the bar starts at the right bound's
                    // screen x.
                    m_spriteBatch.Draw(Constants.WhitePixel, new Rectangle(GameSFD.WIDTH - width, 0, width, GameSFD.HEIGHT), Color.Black);
                }
                if (top > 0)
                {
                    m_spriteBatch.Draw(Constants.WhitePixel, new Rectangle(0, 0, GameSFD.WIDTH, top), Color.Black);
                }
                if (bottom < GameSFD.HEIGHT)
                {
                    int height = GameSFD.HEIGHT - bottom;
                    m_spriteBatch.Draw(Constants.WhitePixel, new Rectangle(0, GameSFD.HEIGHT - height, GameSFD.WIDTH, height), Color.Black);
                }

                //Players distance to arrow (offscreen pointer)


                Area screenBounds = this.GetScreenWorldBounds();
                // The minimum area is built from the screen's world bounds and BoundsBorders and
                // is handed to each player's arrow drawing.
                Area minimumArea = screenBounds.GetMinimumArea(this.BoundsBorders);
                foreach (Player player in this.Players)
                {
                    if (!player.IsDead && !player.IsRemoved)
                    {
                        player.DrawDistanceArrow(minimumArea);
                    }
                }
            }

        }
        /// <summary>
        /// Opens and closes its own sprite batch, so it must be called while m_spriteBatch is not
        /// already begun. Nothing is drawn when no objects are selected.
        /// </summary>
        internal void DrawEditorAfter()
        {
            if (this.EditSelectedObjects.Count > 0)
            {
                this.m_spriteBatch.Begin();
                foreach (ObjectData od in this.EditSelectedObjects)
                {
                    od.EditDrawExtraData(this.m_spriteBatch);
                }
                this.m_spriteBatch.End();
            }
        }
        /// <summary>
        /// The center and size are in Box2D units. The corners are built around the origin,
        /// rotated, moved to the center and converted to world units before the four edges are
        /// drawn. Example: size (2, 4) gives corners (-1, -2), (1, -2), (1, 2), (-1, 2) before
        /// rotation.
        /// </summary>
        internal void DrawBox(Vector2 centerPoint, Vector2 size, float rotation, Color color, float thickness)
        {
            Vector2 v1 = -size * 0.5f;
            Vector2 v2 = -new Vector2(-size.X, size.Y) * 0.5f;
            Vector2 v3 = size * 0.5f;
            Vector2 v4 = new Vector2(-size.X, size.Y) * 0.5f;

            SFDMath.RotatePosition(ref v1, rotation, out v1);
            SFDMath.RotatePosition(ref v2, rotation, out v2);
            SFDMath.RotatePosition(ref v4, rotation, out v4);
            SFDMath.RotatePosition(ref v3, rotation, out v3);

            v1 += centerPoint;
            v2 += centerPoint;
            v3 += centerPoint;
            v4 += centerPoint;

            v1 = Converter.Box2DToWorld(v1);
            v2 = Converter.Box2DToWorld(v2);
            v4 = Converter.Box2DToWorld(v4);
            v3 = Converter.Box2DToWorld(v3);

            // The edges are v1 to v2, v4 to v3, v1 to v4 and v2 to v3, which closes the rectangle.
            this.DrawLine(m_spriteBatch, v1, v2, color, thickness);
            this.DrawLine(m_spriteBatch, v4, v3, color, thickness);
            this.DrawLine(m_spriteBatch, v1, v4, color, thickness);
            this.DrawLine(m_spriteBatch, v2, v3, color, thickness);
        }

        /// <summary>
        /// Draws an open polyline through the points in order: n points give n-1 segments. A null,
        /// empty or single-point list draws nothing, and the last point is not joined back to the
        /// first.
        /// </summary>
        internal void DrawLine(SpriteBatch spriteBatch, List<Vector2> worldPoints, Color color, float thickness)
        {
            if (worldPoints == null || worldPoints.Count == 0) { return; }

            Vector2 lastPoint = worldPoints[0];
            for (int i = 1; i < worldPoints.Count; i++)
            {
                Vector2 currentPoint = worldPoints[i];
                this.DrawLine(spriteBatch, lastPoint, currentPoint, color, thickness);
                lastPoint = currentPoint;
            }
        }
        #endregion

    }
}
