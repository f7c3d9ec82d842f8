/*
 * Runs the server side of each round and its network upkeep. Between fights it tears down the old
 * world, picks the next map from a queue or the rotation, loads it, spawns users and waits for
 * every client to report ready before sending the fight signal. While clients load, it broadcasts
 * throttled progress reports. It filters chat into commands and rate-limited messages. A
 * background worker thread drives the online server listing through a single pending-action field
 * and an AutoResetEvent. A set of sync methods writes game-info messages to all connections or to
 * one.
 */
using System;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using SFD.States;
using System.Collections.Generic;
using System.Threading;
using SFD.Objects;
using SFD.Weapons;
using System.Linq;
using SFD.Tiles;
using System.Windows.Forms;
using Box2D.XNA;
using SFD.SFDOnlineServices;

namespace SFD
{
    public partial class Server : ClientServerBase
    {
        #region LoadMap

        /// <summary>
        /// Runs a whole round reload in a fixed order: dispose the old world, choose the map, wait
        /// for the game thread's cleanup, load, spawn users, send the world to clients, wait for
        /// them, then start the fight. Any exception stops the server, tries Shutdown and returns
        /// the game to the main menu.
        /// </summary>
        private void loadMapEvent()
        {
            try
            {
                //Reset IDCounter
                WaitingForCleanup = true;
                // The wait loop further down only ends when the game thread clears CheckCleanup
                // again, so this flag must be raised before that loop is reached.
                GameSFD.Handle.CheckCleanup = true;

                Constants.SetThreadCultureInfo(Thread.CurrentThread);

                // The sequence counter starts again at zero for each newly loaded world.
                m_nextInvariantSequenceNr = 0;

                Thread.Sleep(100);

                this.GamesPlayed++;

                // Update timing is reset here. A fresh IDCounter makes object IDs in the new world
                // start over instead of continuing from the previous round.
                this.m_updateValues.UpdateThreadTime = 0;
                this.m_updateValues.UpdateThreadTimeLastValue = 0;
                this.IDCounter = new IDCounter(GameOwnerEnum.Server);
                bool resetSessionData = false;
                // Script names and session data are read from the old world now, because that
                // world is disposed a few lines below. They are later passed to
                // PrepareAfterLoading and to the new world.
                List<string> oldScriptsList = new List<string>();
                Dictionary<string, string> oldScriptSessionData = null;
                if (this.GameWorld != null)
                {
                    foreach (string scriptName in this.GameWorld.ExtensionScripts.Keys)
                    {
                        oldScriptsList.Add(scriptName);
                    }
                    oldScriptSessionData = this.GameWorld.SessionDataEntries;
                }
                GameSlot gameSlot;
                GameWorld gw = this.GameInfo.GameWorld;
                // The world is detached while holding the sprite-batch lock, so drawing never sees
                // it half-gone. Dispose runs afterwards, outside the lock, on the local reference.
                lock (GameSFD.SpriteBatchResourceObject)
                {
                    this.GameInfo.SetGameWorld(null);
                }
                if (gw != null) gw.Dispose();

                bool useNewMap = false;
                // Rotation counts only when it is active, has a positive interval and a non-empty
                // map order. With Interval 3, the countdown goes 3→2→1→0, so a new map is picked
                // on every third load.
                if (this.GameInfo.MapRotation.Active
                    && this.GameInfo.MapRotation.Interval > 0
                    && this.GameInfo.MapRotation.MapOrder != null
                    && this.GameInfo.MapRotation.MapOrder.Count > 0)
                {
                    useNewMap = true;
                    this.GameInfo.MapRotation.IntervalFightsLeft--;
                    if (this.GameInfo.MapRotation.IntervalFightsLeft <= 0)
                    {
                        ConsoleOutput.ShowMessage(ConsoleOutputType.GameStatus, "Randomizing new map");
                        this.GameInfo.MapRotation.IntervalFightsLeft = this.GameInfo.MapRotation.Interval;

                        // A map queued by hand takes precedence over the rotation. The fight
                        // countdown is still reset even when the rotation does not choose the map.
                        if (this.QueuedMapInfo == null)
                        {
                            // The index wraps around: with 4 maps, index 3 becomes 4 and is then
                            // reset to 0.
                            this.GameInfo.MapRotation.CurrentMapOrderIndex++;
                            if (this.GameInfo.MapRotation.CurrentMapOrderIndex >= this.GameInfo.MapRotation.MapOrder.Count)
                            {
                                this.GameInfo.MapRotation.CurrentMapOrderIndex = 0;
                            }
                            this.QueuedMapInfo = this.GameInfo.MapRotation.MapOrder[this.GameInfo.MapRotation.CurrentMapOrderIndex];
                        }
                    }
                }

                // A queued map is applied only if its Guid differs from the current map. Queuing
                // the map that is already playing just gets the queue cleared below. A real change
                // clears session data, refreshes the public listing and announces the new map in
                // chat.
                if (this.QueuedMapInfo != null && this.QueuedMapInfo.Guid != this.GameInfo.CurrentMapInfo.Guid)
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.GameStatus, "Changing queued map");
                    resetSessionData = true;
                    this.GameInfo.CurrentMapInfo = this.QueuedMapInfo;
                    this.QueuedMapInfo = null;
                    useNewMap = true;
                    if (this.GameInfo.PublicGame)
                    {
                        UpdateGameServerSettings();
                    }
                    SendMessage(MessageType.ChatMessage, new NetMessage.ChatMessage.Data("Map changed to: '" + this.GameInfo.CurrentMapInfo.Name + "'", Color.LightBlue));
                }
                // This is also true when the rotation is active but the map did not change, so
                // clients receive map info on every load in rotation mode.
                if (useNewMap)
                {
                    this.SyncGameMapInfo();
                }

                this.QueuedMapInfo = null; //Clear queued map

                // Loading polls every 10 ms until the cleanup flag raised at the start is cleared.
                while (GameSFD.Handle.CheckCleanup)
                {
                    //This will pause the loading while a cleanup is being made
                    Thread.Sleep(10);
                }
               
                // The map is built with this round's new IDCounter and tagged with the server's
                // current game number.
                GameWorld gameWorld = MapHandler.Load(this.GameInfo.CurrentMapInfo, this.IDCounter, this.GameOwner);
                gameWorld.GameNumber = m_server.GameNumber;
                this.GameInfo.SetGameWorld(gameWorld);
                // Old session data stays readable until the new scripts run. When the map changed,
                // it is dropped straight after.
                gameWorld.SessionDataEntries = oldScriptSessionData; //Sync old session data until new scripts are run

                if (resetSessionData)
                {
                    gameWorld.SessionDataEntries = null;
                }

                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Loading raw map completed");
                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Creating players");

                // Make sure there is atleast 1 spawn point
                if (gameWorld.PlayerSpawnPoints.Count == 0)
                    gameWorld.PlayerSpawnPoints.Add(new Vector2(0));

                List<Vector2> spawnPoints = new List<Vector2>();
                spawnPoints.AddRange(gameWorld.PlayerSpawnPoints);

                // Users are spawned under the update lock so the server update loop cannot run
                // against a partly populated world.
                lock (ServerUpdateLockObject)
                    this.GameInfo.SpawnUsers();

                // Running can turn false at any point during loading. In that case nothing is sent
                // and the fight does not start.
                if (this.Running)
                {
                    lock (ServerUpdateLockObject)
                        gameWorld.PrepareAfterLoading(oldScriptsList);

                    NewObjectData nod = null;
                    // For each new object that still has a physics body, its position, angle and
                    // linear and angular velocity are packed into FParams slots 0–5. The body
                    // reference is then released, so only those numbers remain in the object data.
                    for (int i = 0; i < gameWorld.NewObjectsCollection.NewObjects.Count; i++)
                    {
                        nod = gameWorld.NewObjectsCollection.NewObjects[i];
                        if (nod.OriginalObjectData != null && nod.OriginalObjectData.Body != null)
                        {
                            Body body = nod.OriginalObjectData.Body;
                            Vector2 spawnPosition = nod.OriginalObjectData.GetWorldPosition();
                            nod.FParams[0] = spawnPosition.X;
                            nod.FParams[1] = spawnPosition.Y;
                            nod.FParams[2] = body.GetAngle();
                            nod.FParams[3] = body.GetLinearVelocity().X;
                            nod.FParams[4] = body.GetLinearVelocity().Y;
                            nod.FParams[5] = body.GetAngularVelocity();
                        }
                        nod.OriginalObjectData = null;
                    }
                    nod = null;

                    // After this call, HandledNewObjects holds the objects that clients are told
                    // to fetch. Its count is used in the next calls.
                    gameWorld.NewObjectsCollection.NewObjectsHandled();

                    // The order matters: first the world description, then the per-client expected
                    // object count, then the signal to start fetching. The flush pushes all three
                    // out now rather than on the next network tick.
                    SendMessage(MessageType.GameWorldInformation, gameWorld);
                    this.SetClientsStartLoading(gameWorld.NewObjectsCollection.HandledNewObjects.Count);
                    SendMessage(MessageType.Signal, new NetMessage.Signal.Data(NetMessage.Signal.Type.LoadBeginFetchingDataSignal, gameWorld.NewObjectsCollection.HandledNewObjects.Count));
                    m_server.FlushSendQueue();

                    ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Waiting for all clients to load and be ready");
                    // From here on, the wait loop sends load progress. A forced status goes out
                    // first so clients see it at once.
                    this.LoadingCriticalPartsOver = true;
                    SendLoadStatus(true);
                    // This polls every 10 ms until WaitingClientsLoading reports that clients are
                    // done, or the server stops. SendLoadStatus throttles itself, so the polling
                    // does not flood clients.
                    while(this.Running && !WaitingClientsLoading(true, 30f))
                    {
                        SendLoadStatus();
                        Thread.Sleep(10);
                    }
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Clients loaded and ready");
                    SendLoadStatus(true);
                }
                else
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Loading aborted - server shutdown (3)");
                }

                Thread.Sleep(50);

                if (this.Running)
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: All clients are ready");
                    // The state becomes Game before FightSignal is sent, so client messages
                    // arriving after the signal are handled in game mode.
                    CurrentState = ServerClientState.Game;
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: CurrentState set to Game - sending FightSignal to all clients");
                    SendMessage(MessageType.Signal, new NetMessage.Signal.Data(NetMessage.Signal.Type.FightSignal, null));

                    // Human players that ended up without a game slot are removed from the world.
                    // Bots are skipped.
                    foreach (Player player in gameWorld.Players)
                    {
                        if (!player.IsBot)
                        {
                            gameSlot = player.GetGameSlot();
                            if (gameSlot == null)
                            {
                                //Spawned HPlayer without a GameSlot - delete completely
                                player.Remove();
                            }
                        }
                    }
                }
                else
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Loading aborted - terminating server (2)");
                }

                // NetTime.Now is in seconds, so this stores the current time in milliseconds. The
                // update timer then measures from the end of loading, not from before it.
                this.m_updateValues.UpdateThreadTimeLastValue = (float)Math.Round(NetTime.Now * 1000);

                GC.Collect();

                // Loading is cleared only after every step above has finished, including the fight
                // signal.
                Loading = false;
            }
            catch
            {
                // Failure path: the critical-parts flag is set, the server is marked stopped, and
                // any error from Shutdown is swallowed so the switch to the main menu still
                // happens.
                this.LoadingCriticalPartsOver = true;
                this.Running = false;
                try 
                { 
                    this.Shutdown();
                }
                catch
                {
                }
                if (GameSFD.Handle.CurrentState != State.MainMenu)
                    GameSFD.Handle.ChangeState(State.MainMenu);
            }
        }

        /// <summary>
        /// Sends at most one update every 0.2 s unless forceSend is true. Every game user on a
        /// tagged connection gets that connection's progress as a 0–100 value. Ready connections
        /// report 100, and LoadingProgress 0.456 becomes 46. User IDs and statuses go out as two
        /// parallel arrays of equal length.
        /// </summary>
        private void SendLoadStatus(bool forceSend = false)
        {
            if (!forceSend)
            {
                if (NetTime.Now - m_lastSendLoadTime < 0.2) return;
            }

            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Sending load status");
            var message = new NetMessage.LoadProgress.Data();
            message.MapName = this.GameInfo.CurrentMapInfo.Name;
            message.MapIsOfficial = this.GameInfo.CurrentMapInfo.IsOfficial;

            List<int> userIdentifiers = new List<int>();
            List<ushort> loadingStatuses = new List<ushort>();
            var connections = m_server.Connections;
            for (int i = 0; i < connections.Count; i++)
            {
                var nConn = connections[i];
                var connectionTag = nConn.GameConnectionTag();
                // Connections without a game connection tag add nothing to either array.
                if (connectionTag != null)
                {
                    foreach (GameUser gameUser in connectionTag.GameUsers)
                    {
                        gameUser.LastLoadingProgress = connectionTag.IsReady ? (ushort)100 : (ushort)Math.Round(connectionTag.LoadingProgress * 100);
                        userIdentifiers.Add(gameUser.UserIdentifier);
                        loadingStatuses.Add(gameUser.LastLoadingProgress);
                    }
                }
            }
            message.UserIdentifiers = userIdentifiers.ToArray();
            message.LoadingStatuses = loadingStatuses.ToArray();
            SendMessage(MessageType.LoadProgress, message);
            // The timestamp is updated on forced sends too, so a forced send also restarts the 0.2
            // s window.
            m_lastSendLoadTime = NetTime.Now;
        }

        /// <summary>
        /// Sends the world's timers only to the given connection, and only when a world exists with
        /// at least one timer.
        /// </summary>
        private void SyncGameTimerToConnection(NetConnection senderConnection)
        {
            if (this.GameWorld == null) return;
            if (this.GameWorld.Timers.Count > 0)
            {
                SendMessage(MessageType.GameTimers, this.GameWorld.Timers, null, senderConnection);
            }
        }

        /// <summary>
        /// Brings one connection up to date on every player's equipment by sending a receive-item
        /// message for each filled weapon slot, addressed only to that connection. It does nothing
        /// while the server is still loading or when there is no world.
        /// </summary>
        private void SyncPlayerStatusToSpectator(NetConnection senderPlayer)
        {
            var gameWorld = this.GameWorld;
            if (gameWorld != null
                && this.CurrentState != ServerClientState.Loading)
            {
                for (int i = 0; i < gameWorld.Players.Count; i++)
                {
                    var player = gameWorld.Players[i];
                    
                    //Sync equipment
                    RWeapon handgun = player.CurrentHandgunWeapon;
                    if (handgun != null)
                    {
                        // The handgun and rifle messages pass ReceiveSourceType.Other. The melee
                        // and thrown messages below use the constructor without a source type.
                        var rPlayerHandgunWeaponMessageData = new NetMessage.PlayerReceiveItem.Data(player.GetID(), handgun, NetMessage.PlayerReceiveItem.ReceiveSourceType.Other);
                        SendMessage(MessageType.PlayerReceiveItem, rPlayerHandgunWeaponMessageData, null, senderPlayer);
                    }

                    RWeapon rifle = player.CurrentRifleWeapon;
                    if (rifle != null)
                    {
                        var rPlayerRifleWeaponMessageData = new NetMessage.PlayerReceiveItem.Data(player.GetID(), rifle, NetMessage.PlayerReceiveItem.ReceiveSourceType.Other);
                        SendMessage(MessageType.PlayerReceiveItem, rPlayerRifleWeaponMessageData, null, senderPlayer);
                    }

                    MWeapon melee = player.CurrentMeleeWeapon;
                    if (melee != null)
                    {
                        var rPlayerMeleeWeaponMessageData = new NetMessage.PlayerReceiveItem.Data(player.GetID(), melee);
                        SendMessage(MessageType.PlayerReceiveItem, rPlayerMeleeWeaponMessageData, null, senderPlayer);
                    }

                    TWeapon thrown = player.CurrentThrownWeapon;
                    if (thrown != null)
                    {
                        var rPlayerThrownWeaponMessageData = new NetMessage.PlayerReceiveItem.Data(player.GetID(), thrown);
                        SendMessage(MessageType.PlayerReceiveItem, rPlayerThrownWeaponMessageData, null, senderPlayer);
                    }

                    //Sync buffs
                    player.SyncPlayerMetaData();
                }
            }
        }

        #endregion

        /// <summary>
        /// Does nothing unless the server is in the lobby. Errors while starting to load are shown
        /// to the user and not rethrown, so the state may already be Loading when an error appears.
        /// </summary>
        private void LeaveLobbyStartFight()
        {
            if (this.CurrentState == ServerClientState.Lobby)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Preparing to start the game");
                try
                {
                    // In a public game without drop-in, unconnected data is turned off and the
                    // listing is removed, so new players can no longer find or reach the game.
                    if (this.GameInfo.PublicGame && !this.GameInfo.AllowDropIn)
                    {
                        //Don't allow additional connections for this public game
                        m_server.Configuration.DisableMessageType(NetIncomingMessageType.UnconnectedData);
                        this.RemoveGameServer();
                    }

                    // Before Load runs, the state is set to Loading, ready flags and load counts
                    // are cleared, and a new game number is assigned. The load signal sent here
                    // carries the current map's Guid.
                    CurrentState = ServerClientState.Loading;
                    SetClientsReady(false);
                    this.SetClientsStartLoading(0);
                    SetNextGameNumber();
                    SendMessage(MessageType.Signal, new NetMessage.Signal.Data(NetMessage.Signal.Type.LoadSignal, this.GameInfo.CurrentMapInfo.Guid)); //Sending both map and game id
                    Load();
                }
                catch (Exception ex)
                {
                    Program.ShowError(ex, "Error: Server failed to begin loading");
                }
            }
        }

        /// <summary>
        /// Returns null when no connection has that remote unique identifier.
        /// </summary>
        internal NetConnection GetConnectionByRemoteUniqueIdentifier(long remoteUniqueIdentifier)
        {
            return m_server.Connections.FirstOrDefault(x => x.RemoteUniqueIdentifier == remoteUniqueIdentifier);
        }

        /// <summary>
        /// Returns false only when a normal chat message is dropped because the sender has no free
        /// chat tickets left. Empty messages and all slash commands, known or not, return true, and
        /// the command text itself is never broadcast.
        /// </summary>
        internal bool HandleChatMessage(GameUser senderGameUser, string stringMsg)
        {
            stringMsg = stringMsg.Trim();
            if (stringMsg.Length == 0) return true;

            if (stringMsg.StartsWith("/"))
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, "Server: ChatMessage is a command");
                //Handle command message
                HandleCommandArgs args = new HandleCommandArgs();
                args.command = stringMsg;
                args.origin = HandleCommandOrigin.User;
                args.UserIdentifier = senderGameUser.UserIdentifier;
                if (this.GameInfo != null
                    && this.GameInfo.HandleCommand(args))
                {
                    // When a command sets globalMessageCommand, everyone is told in green which
                    // user passed that command.
                    if (!String.IsNullOrEmpty(args.globalMessageCommand))
                    {
                        string globalMessageCommandResult = senderGameUser.GetProfileName() + ": '" + args.globalMessageCommand + "' passed";
                        SendMessage(MessageType.ChatMessage, new NetMessage.ChatMessage.Data(globalMessageCommandResult, Color.ForestGreen));
                    }
                    return true;
                }
                else
                {
                    //Don't send unknown commands to the rest of the users
                    return true;
                }
            }
            else
            {
                GameConnectionTag connectionTag = senderGameUser.GetGameConnectionTag();
                // A user without a connection tag is not rate-limited. Otherwise each broadcast
                // uses up one chat ticket.
                if (connectionTag == null
                    || connectionTag.ConsumeFreeChatTicket())
                {
                    stringMsg = GameChat.ConstructMetaTextChatMessage(stringMsg, senderGameUser.GetProfileName(), senderGameUser.TeamIcon);
                    SendMessage(MessageType.ChatMessage, new NetMessage.ChatMessage.Data(stringMsg, Color.White, senderGameUser.GetProfileName(), true, senderGameUser.UserIdentifier));
                }
                else
                {
                    return false; //No more free messages - ignore message
                }
            }
            return true;
        }

        #region SFDOnlineServices

        /// <summary>
        /// Worker loop for the online listing. It wakes when signalled or after 2 s, then performs
        /// the one action stored in m_onlineService_toDoNext. Each action sets the game's offline
        /// flag from whether the call threw. The loop ends when the game is closing, when the
        /// Server handle is gone, or on CLOSE_THREAD.
        /// </summary>
        private void onlineServiceThreadRun()
        {
            try
            {
                while (!GameSFD.Closing && GameSFD.Handle.Server != null)
                {
                    this.m_onlineService_waitHandle.WaitOne(2000);

                    if (this.m_onlineService_toDoNext == OnlineServerService.CLOSE_THREAD)
                    {
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Closing onlineServiceThreadRun");
                        this.m_onlineService_toDoNext = OnlineServerService.None;
                        return;
                    }

                    bool setNextHeartbeatDueToHeartbeatExpired = false;

                    // With no services client, any pending action is skipped and then reset to
                    // None below, so it is lost rather than retried.
                    if (this.m_onlineServices_client != null)
                    {
                        switch (this.m_onlineService_toDoNext)
                        {
                            case OnlineServerService.None:
                                break;
                            case OnlineServerService.AddGame:
                                //Add / Update game
                                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Running ADD / UPDATE GAME");
                                try
                                {
                                    m_onlineServices_client.AddGameServer(this.m_onlineService_gameServerSettings);
                                    m_game.m_onlineServiceOffline = false;
                                }
                                catch
                                {
                                    ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "Server: Online services failed to respond (add game)");
                                    m_game.m_onlineServiceOffline = true;
                                }
                                break;
                            case OnlineServerService.Heartbeat:
                                //Heartbeat
                                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Running HEARTBEAT");
                                try
                                {
                                    // A failed heartbeat calls UpdateGameServerSettings, which
                                    // queues AddGame. The flag set here stops the reset below from
                                    // erasing that queued action, so it runs on the next pass.
                                    if (!m_onlineServices_client.Heartbeat())
                                    {
                                        ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "Server: Dead HEARTBEAT");
                                        this.UpdateGameServerSettings();
                                        setNextHeartbeatDueToHeartbeatExpired = true;
                                    }
                                    m_game.m_onlineServiceOffline = false;
                                }
                                catch
                                {
                                    ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "Server: Online services failed to respond (heartbeat)");
                                    m_game.m_onlineServiceOffline = true;
                                }
                                break;
                            case OnlineServerService.RemoveGame:
                                //Remove game
                                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Running REMOVE GAME");
                                try
                                {
                                    this.m_onlineServices_client.RemoveGameServer();
                                    m_game.m_onlineServiceOffline = false;
                                }
                                catch
                                {
                                    ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "Server: Online services failed to respond (remove game)");
                                    m_game.m_onlineServiceOffline = true;
                                }
                                break;
                        }
                    }

                    // Clearing the slot lets StopOnlineServicesThread see that the worker has
                    // finished its action.
                    if (!setNextHeartbeatDueToHeartbeatExpired)
                    {
                        this.m_onlineService_toDoNext = OnlineServerService.None;
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
        }

        /// <summary>
        /// Only one action can be pending at a time. A new call replaces any action the worker has
        /// not yet picked up. The AutoResetEvent wakes the worker once.
        /// </summary>
        private void CallOnlineService(OnlineServerService onlineService)
        {
            this.m_onlineService_toDoNext = onlineService;
            this.m_onlineService_waitHandle.Set();
        }

        /// <summary>
        /// Safe to call repeatedly: the thread and its wait handle are created only when no thread
        /// exists. The handle is created before the thread starts, so the worker never waits on
        /// null.
        /// </summary>
        public void StartOnlineServicesThread()
        {
            if (this.m_onlineService_workThread == null)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Starting Online Services Thread");
                this.m_onlineService_waitHandle = new AutoResetEvent(false);
                this.m_onlineService_workThread = new Thread(new ThreadStart(this.onlineServiceThreadRun));
                Constants.SetThreadCultureInfo(this.m_onlineService_workThread);
                this.m_onlineService_workThread.TrySetApartmentState(ApartmentState.MTA);
                this.m_onlineService_workThread.Start();
            }
        }

        /// <summary>
        /// Waits up to about 1 s, in 10 ms steps, for the current action to finish. It then queues
        /// RemoveGame, waits up to 1 s again, asks the worker to close, and joins for at most 2 s.
        /// If a wait times out, the next call overwrites whatever was still pending.
        /// </summary>
        public void StopOnlineServicesThread()
        {
            if (this.m_onlineService_workThread != null)
            {
                //Cancel current action (if pending) and do a remove of this server
                ConsoleOutput.ShowMessage(ConsoleOutputType.GameStatus, "Server: Stopping online services thread");
                //Onlineservices thread should remove the game if it still exists
                int wait = 0;
                while (this.m_onlineService_toDoNext != OnlineServerService.None)
                {
                    wait += 10;
                    if (wait >= 1000) break;
                    Thread.Sleep(10);
                }
                this.CallOnlineService(OnlineServerService.RemoveGame);
                wait = 0;
                while (this.m_onlineService_toDoNext != OnlineServerService.None)
                {
                    wait += 10;
                    if (wait >= 1000) break;
                    Thread.Sleep(10);
                }
                this.CallOnlineService(OnlineServerService.CLOSE_THREAD);
                this.m_onlineService_workThread.Join(2000);
                this.m_onlineService_workThread = null;
            }
        }

        /// <summary>
        /// ms is the elapsed time since the last call. Each countdown runs only while it is
        /// positive, so a value of 0 turns it off. Example: a heartbeat countdown of 20 and ms of
        /// 33 gives −13, which queues a heartbeat and rearms the countdown at 15000.
        /// </summary>
        private void UpdateOnlineServices(double ms)
        {
            this.StartOnlineServicesThread(); //Make sure the thread is there
            
            //Heartbeat
            if (this.m_onlineService_nextHeartbeat > 0)
            {
                this.m_onlineService_nextHeartbeat -= ms;
                if (this.m_onlineService_nextHeartbeat <= 0)
                {
                    this.HeartbeatGameServer();
                    this.m_onlineService_nextHeartbeat = 1000 * 15;
                }
            }

            //Server listing
            if (this.m_onlineService_nextUpdateGameServerSettings > 0)
            {
                this.m_onlineService_nextUpdateGameServerSettings -= ms;
                if (this.m_onlineService_nextUpdateGameServerSettings <= 0)
                {
                    // The listing refresh repeats every 14 s. Each refresh also rearms the
                    // heartbeat at 15 s inside UpdateGameServerSettings.
                    this.m_onlineService_nextUpdateGameServerSettings = 1000 * 14;
                    this.UpdateGameServerSettings();
                }
            }
        }

        /// <summary>
        /// Schedules the next update of the game server settings
        /// </summary>
        /// <param name="ms">Milliseconds until the next game server settings update</param>
        public void PerformNextGameServerSettings(float ms)
        {
            // A value of 0 or below turns off the periodic listing refresh until a positive value
            // is set again.
            this.m_onlineService_nextUpdateGameServerSettings = ms;
        }

        /// <summary>
        /// Does nothing when no services client has been created yet.
        /// </summary>
        private void HeartbeatGameServer()
        {
            if (this.m_onlineServices_client == null) return;
            this.StartOnlineServicesThread();
            this.CallOnlineService(OnlineServerService.Heartbeat);
        }

        /// <summary>
        /// Both countdowns are zeroed first, so periodic heartbeats and listing refreshes stop even
        /// when no client exists to remove the listing.
        /// </summary>
        private void RemoveGameServer()
        {
            this.m_onlineService_nextHeartbeat = 0;
            this.m_onlineService_nextUpdateGameServerSettings = 0;
            if (this.m_onlineServices_client == null) return;
            this.StartOnlineServicesThread(); //Make sure the thread is there
            this.CallOnlineService(OnlineServerService.RemoveGame);
        }

        /// <summary>
        /// Refreshes the listing data and queues AddGame, creating the services client on first
        /// use. Player count is connections minus spectators, and max players is the number of
        /// non-closed slots; both are cast to UInt16. The password flag, game mode and bot count
        /// are always sent as false or 0.
        /// </summary>
        internal void UpdateGameServerSettings()
        {
            this.StartOnlineServicesThread(); //Make sure the thread is there

            if (this.m_onlineService_gameServerSettings == null)
            {
                this.m_onlineService_gameServerSettings = new SFDGameServer();
            }
            this.m_onlineService_gameServerSettings.Port = (UInt16)Constants.NET.HOST_PORT;
            this.m_onlineService_gameServerSettings.Players = (UInt16)(m_server.ConnectionsCount - this.GameInfo.SpectatorGameUserCount);
            this.m_onlineService_gameServerSettings.MaxPlayers = (UInt16)this.GameInfo.NonClosedGameSlotsCount;
            if (this.GameInfo.CurrentMapInfo != null)
            {
                this.m_onlineService_gameServerSettings.MapName = this.GameInfo.CurrentMapInfo.Name;
            }
            else
            {
                this.m_onlineService_gameServerSettings.MapName = "?";
            }
            this.m_onlineService_gameServerSettings.HasPassword = false;
            this.m_onlineService_gameServerSettings.GameMode = 0;
            
            this.m_onlineService_gameServerSettings.Bots = 0;
            this.m_onlineService_gameServerSettings.GameName = this.GameInfo.GameName;

            // If creating the client fails, it stays null and the service is marked offline. The
            // AddGame queued below is then skipped by the worker, and a later call tries to create
            // the client again.
            if (this.m_onlineServices_client == null)
            {
                try
                {
                    this.m_onlineServices_client = new SFDServices();
                    m_game.m_onlineServiceOffline = false;
                }
                catch
                {
                    this.m_onlineServices_client = null;
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Failed to create SFDServices for Server to selritor.com");
                    MessageStack.Show(LanguageHelper.GetText("error.onlineService.createFailed", "selritor.com"), MessageStackType.Error);
                    m_game.m_onlineServiceOffline = true;
                }
            }

            this.CallOnlineService(OnlineServerService.AddGame);
            // Each settings update restarts the 15 s heartbeat countdown.
            this.m_onlineService_nextHeartbeat = 1000 * 15;
        }

        #endregion

        #region SyncGameInfo

        /// <summary>
        /// Sends every game-info part in this order, all to one connection or, when singleTarget is
        /// null, to all connections. This is used to bring a client fully up to date.
        /// </summary>
        internal void SyncAllGameInfo(NetConnection singleTarget = null)
        {
            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server.SyncAllGameInfo()");
            SyncGameMiscHostOptions(singleTarget);
            SyncGameTeamRulesInfo(singleTarget);
            SyncGameTimeLimitInfo(singleTarget);
            SyncGameKickAFKInfo(singleTarget);
            SyncGameMaxPingInfo(singleTarget);
            SyncGameMapInfo(singleTarget);
            SyncGameSlotsInfo(singleTarget);
            SyncGameUsersInfo(singleTarget);
        }

        /// <summary>
        /// Each GameInfo sync method follows the same pattern: build the data from GameInfo, write
        /// it into a new message, and send it with that message type's own delivery method and
        /// channel, either to all connections or to just the target.
        /// </summary>
        internal void SyncGameMaxPingInfo(NetConnection singleTarget = null)
        {
            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server.SyncGameMaxPingInfo()");
            
            NetMessage.GameInfo.MaxPingInfo.Data message = new NetMessage.GameInfo.MaxPingInfo.Data(this.GameInfo);
            NetOutgoingMessage om = NetMessage.GameInfo.MaxPingInfo.Write(ref message, this.m_server.CreateMessage());
            if (singleTarget == null)
            {
                this.m_server.SendToAll(om, null, NetMessage.GameInfo.MaxPingInfo.Delivery.Method, NetMessage.GameInfo.MaxPingInfo.Delivery.Channel);
            }
            else
            {
                singleTarget.SendMessage(om, NetMessage.GameInfo.MaxPingInfo.Delivery.Method, NetMessage.GameInfo.MaxPingInfo.Delivery.Channel);
            }
        }

        internal void SyncGameKickAFKInfo(NetConnection singleTarget = null)
        {
            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server.SyncGameKickAFKInfo()");
            
            NetMessage.GameInfo.KickAFKInfo.Data message = new NetMessage.GameInfo.KickAFKInfo.Data(this.GameInfo);
            NetOutgoingMessage om = NetMessage.GameInfo.KickAFKInfo.Write(ref message, this.m_server.CreateMessage());
            if (singleTarget == null)
            {
                this.m_server.SendToAll(om, null, NetMessage.GameInfo.KickAFKInfo.Delivery.Method, NetMessage.GameInfo.KickAFKInfo.Delivery.Channel);
            }
            else
            {
                singleTarget.SendMessage(om, NetMessage.GameInfo.KickAFKInfo.Delivery.Method, NetMessage.GameInfo.KickAFKInfo.Delivery.Channel);
            }
        }

        internal void SyncGameTimeLimitInfo(NetConnection singleTarget = null)
        {
            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server.SyncGameTimeLimitInfo()");
            
            NetMessage.GameInfo.TimeLimitInfo.Data message = new NetMessage.GameInfo.TimeLimitInfo.Data(this.GameInfo);
            NetOutgoingMessage om = NetMessage.GameInfo.TimeLimitInfo.Write(ref message, this.m_server.CreateMessage());
            if (singleTarget == null)
            {
                this.m_server.SendToAll(om, null, NetMessage.GameInfo.TimeLimitInfo.Delivery.Method, NetMessage.GameInfo.TimeLimitInfo.Delivery.Channel);
            }
            else
            {
                singleTarget.SendMessage(om, NetMessage.GameInfo.TimeLimitInfo.Delivery.Method, NetMessage.GameInfo.TimeLimitInfo.Delivery.Channel);
            }
        }

        /// <summary>
        /// Team rules travel as the ShuffleTeamInfo message.
        /// </summary>
        internal void SyncGameTeamRulesInfo(NetConnection singleTarget = null)
        {
            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server.SyncGameTeamInfo()");
            
            NetMessage.GameInfo.ShuffleTeamInfo.Data message = new NetMessage.GameInfo.ShuffleTeamInfo.Data(this.GameInfo);
            NetOutgoingMessage om = NetMessage.GameInfo.ShuffleTeamInfo.Write(ref message, this.m_server.CreateMessage());
            if (singleTarget == null)
            {
                this.m_server.SendToAll(om, null, NetMessage.GameInfo.ShuffleTeamInfo.Delivery.Method, NetMessage.GameInfo.ShuffleTeamInfo.Delivery.Channel);
            }
            else
            {
                singleTarget.SendMessage(om, NetMessage.GameInfo.ShuffleTeamInfo.Delivery.Method, NetMessage.GameInfo.ShuffleTeamInfo.Delivery.Channel);
            }
        }

        /// <summary>
        /// Map info is sent as the MapRotation message. loadMapEvent calls this whenever a round
        /// uses a new map or the rotation is active.
        /// </summary>
        internal void SyncGameMapInfo(NetConnection singleTarget = null)
        {
            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server.SyncGameMapInfo()");

            NetMessage.GameInfo.MapRotation.Data message = new NetMessage.GameInfo.MapRotation.Data(this.GameInfo);
            NetOutgoingMessage om = NetMessage.GameInfo.MapRotation.Write(ref message, this.m_server.CreateMessage());
            if (singleTarget == null)
            {
                this.m_server.SendToAll(om, null, NetMessage.GameInfo.MapRotation.Delivery.Method, NetMessage.GameInfo.MapRotation.Delivery.Channel);
            }
            else
            {
                singleTarget.SendMessage(om, NetMessage.GameInfo.MapRotation.Delivery.Method, NetMessage.GameInfo.MapRotation.Delivery.Channel);
            }
        }

        internal void SyncGameMiscHostOptions(NetConnection singleTarget = null)
        {
            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server.SyncGameHostOptions()");

            NetMessage.GameInfo.MiscHostOptions.Data message = new NetMessage.GameInfo.MiscHostOptions.Data(this.GameInfo);
            NetOutgoingMessage om = NetMessage.GameInfo.MiscHostOptions.Write(ref message, this.m_server.CreateMessage());
            if (singleTarget == null)
            {
                this.m_server.SendToAll(om, null, NetMessage.GameInfo.MiscHostOptions.Delivery.Method, NetMessage.GameInfo.MiscHostOptions.Delivery.Channel);
            }
            else
            {
                singleTarget.SendMessage(om, NetMessage.GameInfo.MiscHostOptions.Delivery.Method, NetMessage.GameInfo.MiscHostOptions.Delivery.Channel);
            }
        }

        /// <summary>
        /// Only the removed user's identifier is sent, so the receiver has to find the user by that
        /// identifier.
        /// </summary>
        internal void SyncRemovedGameUserInfo(GameUser gameUser, NetConnection singleTarget = null)
        {
            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server.SyncRemovedGameUserInfo()");
            
            NetMessage.GameInfo.GameUserRemove.Data message = new NetMessage.GameInfo.GameUserRemove.Data(gameUser.UserIdentifier);
            NetOutgoingMessage om = NetMessage.GameInfo.GameUserRemove.Write(ref message, this.m_server.CreateMessage());
            if (singleTarget == null)
            {
                this.m_server.SendToAll(om, null, NetMessage.GameInfo.GameUserRemove.Delivery.Method, NetMessage.GameInfo.GameUserRemove.Delivery.Channel);
            }
            else
            {
                singleTarget.SendMessage(om, NetMessage.GameInfo.GameUserRemove.Delivery.Method, NetMessage.GameInfo.GameUserRemove.Delivery.Channel);
            }
        }
        /// <summary>
        /// Sends one user by wrapping it in a one-element array for SyncGameUsersInfo and passing
        /// false as its third argument.
        /// </summary>
        internal void SyncGameUserInfo(GameUser gameUser, NetConnection singleTarget = null)
        {
            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server.SyncGameUserInfo()");
            SyncGameUsersInfo(singleTarget, new GameUser[] { gameUser }, false);
        }

        #endregion
    }
}
