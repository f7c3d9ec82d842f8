/*
 * Runs the host side of a networked match: it owns the Lidgren NetServer, the worker threads and
 * the game-slot/team layout that clients see. Start calls Shutdown first, then configures and
 * opens the socket, optionally requests a UPnP port mapping, launches the update, read and ping
 * threads and finally sets Running. Shutdown reverses this, doing its teardown inside
 * ServerUpdateLockObject so it cannot interleave with an update holding that lock. Per-connection
 * loading, ready and vote state lives on each connection's GameConnectionTag, which the loading
 * and game-over helpers read to decide when to continue or restart the map. Slot and team helpers
 * read and rewrite GameInfo.GameSlots, changing CurrentTeam directly or staging NextTeam and
 * syncing each change to clients.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Web.Services.Protocols;
using System.Web.Services;
using System.Data;
using Box2D.XNA;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using SFD.Weapons;
using SFD.Projectiles;
using SFD.Effects;
using SFD.SFDOnlineServices;
namespace SFD
{
    public partial class Server : ClientServerBase
    {
        /// <summary>
        /// Reusable arrays of update entries, allocated once in the constructor with lengths 40,
        /// 20, 40 and 15 in declaration order.
        /// </summary>
        private NetMessage.FireUpdate.Data[] m_writeFireUpdateData;
        private NetMessage.ProjectileUpdate.Data[] m_writeProjUpdateData;
        private NetMessage.ObjectPositionUpdate.Data[] m_writeObjPosUpdateData;
        private NetMessage.PlayerServerWorldUpdate.Data[] m_writePlayerWorldUpdateData;

        //Lidgren networking objects
        private NetServer m_server;

        //Bot profile
        private Profile m_botProfile;

        /// <summary>
        /// Cleared to 0 by Start, so each new session begins with no pending send time.
        /// </summary>
        private double m_nextSendUpdates = 0;

        /*Locks and timers*/
        internal object ServerUpdateLockObject;

        //Get invariant sequence numbers
        public int NextInvariantSequenceNr()
        {
            // Interlocked.Increment is atomic, so callers on different threads each get a distinct
            // number; with the field starting at 0 the first call returns 1.
            return Interlocked.Increment(ref m_nextInvariantSequenceNr);
        }
        /// <summary>
        /// Not reset by Start or Shutdown, so numbers keep rising across server restarts on the
        /// same instance.
        /// </summary>
        private int m_nextInvariantSequenceNr = 0;

        /*State and UPnP*/
        private bool m_running = false;

        //Server time properties
        private ServerTimes m_serverTimes = new ServerTimes();
        /// <summary>
        /// True only after UPnP.ForwardPort reported success in Start; Shutdown uses it to decide
        /// whether to delete the forwarding rule and then sets it back to false.
        /// </summary>
        public bool UPnPResult { get; private set; }

        double m_pingLastMaxPingRun = 0;
        double m_pingLastMaxPingSampleTaken = 0;
        int m_pingRunCount = 0;

        int readRunCounter = 0;

        //Misc
        private List<GameConnectionTag> m_activeGameConnectionTags = new List<GameConnectionTag>();
        private DateTime m_lastNetFlushTime = DateTime.MinValue;
        private float m_lastUpdateTimeSyncTime = 0;
        private Stopwatch m_slowUpdateStopwatch = new Stopwatch();

        /// <summary>
        /// Start zeroes its update-thread timing values before the update thread is created.
        /// </summary>
        private GameWorld.GameWorldUpdateValues m_updateValues = new GameWorld.GameWorldUpdateValues();

        private HashSet<Body> _sendObjectStatusHandledBodies = new HashSet<Body>();

        private int m_checkMapVoteLastGameWorldNr = -1;

        ///Fire-lights
        int m_writeFireNodeSentIndex = 0;
        int m_writeFireObjectDataDelay = 0;
        int m_writeFireNodeDataDelay = 0;
        int m_writeFireNodeDataIndexUpdateOffset = 0;
        NetMessage.FireObjectUpdate.Data m_writeFireObjectData;
        NetMessage.FireRemoveUpdate.Data m_writeFireRemoveData;

        //Projectile net sync
        int m_netProjStart = 0;
        int m_slowmotionSendDelay = 0;

        //Map restart
        private bool m_restartMapTimerActive;
        /// <summary>
        /// Shutdown stops this timer when one exists, so a pending map restart does not fire after
        /// teardown.
        /// </summary>
        private System.Timers.Timer m_restartMapTimer;

        //Loading
        private Thread m_loadThread;
        private double m_lastSendLoadTime;

        //Online services
        private SFDServices m_onlineServices_client;
        private SFDGameServer m_onlineService_gameServerSettings;
        private double m_onlineService_nextHeartbeat;
        private double m_onlineService_nextUpdateGameServerSettings;
        private Thread m_onlineService_workThread;
        private AutoResetEvent m_onlineService_waitHandle;

        #region Readonly public properties

        /// <summary>
        /// Null before Start and after Shutdown, so callers must check before use.
        /// </summary>
        public Lidgren.Network.NetServer NetServer { get { return m_server; } }

        /// <summary>
        /// Gets the state of the server
        /// </summary>
        public NetPeerStatus GetStatus()
        {
            // m_server is null outside a Start/Shutdown session; reporting NotRunning avoids
            // dereferencing it.
            if (m_server == null)
            {
                return NetPeerStatus.NotRunning;
            }
            return m_server.Status;
        }
        /// <summary>
        /// Gets value indicating whether the server is running
        /// </summary>
        public bool Running { get { return m_running; } set { if (m_running != value) { m_running = value; if (value) { GamesPlayed = 0; m_serverTimes.SetStartDates(); } else { m_serverTimes.SetStopDates(); } } } }
        /// <summary>
        /// Reset to 0 by the Running setter whenever Running changes from false to true.
        /// </summary>
        public int GamesPlayed { get; private set; }
        /// <summary>
        /// Gets value indicating whether the server is in the lobby phase
        /// </summary>
        public bool WaitingInLobby { get { return CurrentState == ServerClientState.Lobby; } }
        /// <summary>
        /// Gets value indicating whether new players are allow to join the server
        /// </summary>
        public bool AllowJoin { get { return WaitingInLobby || this.GameInfo.AllowDropIn; } }
        /// <summary>
        /// Reads through m_server, which is only set between a successful Start and Shutdown.
        /// </summary>
        public int ConnectionsCount { get { return m_server.ConnectionsCount; } }

        public MapInfo QueuedMapInfo { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Prepares state that later calls rely on: the update lock, movement counters, the
        /// reusable update arrays, an open first slot, the default map, and the bot template plus
        /// static ServerUser from SetupDefaultUsers.
        /// </summary>
        public Server(GameSFD game) : base(game, GameOwnerEnum.Server)
        {
            // Created before any thread starts; Shutdown enters this lock and the same instance is
            // kept for the object's lifetime.
            this.ServerUpdateLockObject = new object();

            this.ClientMovementMasterCounts = new ServerClientMovementMasterCount();

            m_writeFireUpdateData = new NetMessage.FireUpdate.Data[40];
            m_writeProjUpdateData = new NetMessage.ProjectileUpdate.Data[20];
            m_writeObjPosUpdateData = new NetMessage.ObjectPositionUpdate.Data[40];
            m_writePlayerWorldUpdateData = new NetMessage.PlayerServerWorldUpdate.Data[15];

            // Slot 0 is opened here and again in Start, so it is open whether or not the server
            // has been started.
            GameInfo.GameSlots[0].CurrentState = GameSlot.State.Open;
            GameInfo.CurrentMapInfo = MapHandler.GetDefaultMap();
            SetupDefaultUsers();
        }
        /// <summary>
        /// Finalizer that releases the bot profile, GameInfo, the worker threads and the
        /// online-services client, nulling each reference after disposal.
        /// </summary>
        ~Server()
        {
            if (m_botProfile != null)
            {
                m_botProfile.Dispose();
                m_botProfile = null;
            }
            GameInfo.Dispose();
            GameInfo = null;
            CloseThreads();
            StopOnlineServicesThread();
            if (m_onlineServices_client != null)
            {
                m_onlineServices_client.Dispose();
                m_onlineServices_client = null;
            }
        }

        #endregion

        #region /// TIME AND START/STOP SERVER ///////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Gets the server running time since the start date (Only valid while running)
        /// </summary>
        public TimeSpan GetRunningTime()
        {
            // The running flag is passed along because the span is only meaningful while the
            // server is running.
            return m_serverTimes.GetRunningTime(this.Running);
        }
        public DateTime GetStartTime()
        {
            return m_serverTimes.StartDateTime;
        }

        internal ServerClientMovementMasterCount ClientMovementMasterCounts { get; private set; }
        public static GameUser ServerUser { get; private set; }
        /// <summary>
        /// Builds the "CPU" profile that ChangeConnectionSlot copies for every bot it places in a
        /// slot, and replaces the static ServerUser.
        /// </summary>
        internal void SetupDefaultUsers()
        {
            m_botProfile = new Profile();
            m_botProfile.Name = "CPU";
            m_botProfile.EquipItem("Normal", "");

            // ServerUser is static, so every Server instance shares it and each call here replaces
            // the previous one.
            ServerUser = new GameUser(0, GameUser.GetNextUserIdentifier());
            ServerUser.Profile = Profile.Player1Profile;
            ServerUser.IsHost = true;
            ServerUser.IsModerator = true;
            ServerUser.IsLocal = true;
            ServerUser.IsSpectator = true;
            ServerUser.Spectating = true;
            ServerUser.UserType = GameUser.Type.User;
        }

        /// <summary>
        /// Acts only while Running is true and runs Shutdown on a newly created thread instead of
        /// the calling one; since Shutdown clears Running first, a call arriving after that point
        /// does nothing.
        /// </summary>
        private void ControlShutdown()
        {
            if (this.Running)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Unexpected shutdown occured in one thread. Closing server.");
                Thread shutdownThread = new Thread(() =>
                {
                    this.Shutdown();
                });
                Constants.SetThreadCultureInfo(shutdownThread);
                shutdownThread.Priority = ThreadPriority.AboveNormal;
                shutdownThread.TrySetApartmentState(System.Threading.ApartmentState.MTA);
                if (shutdownThread.Name == null) { shutdownThread.Name = "server_controlShutdown"; }
                shutdownThread.Start();
            }
        }


        /// <summary>
        /// Stops the server
        /// </summary>
        public void Shutdown()
        {
            // Order matters: Running is cleared first, which records stop dates and makes
            // ControlShutdown ignore later requests, then the threads are closed, and only then is
            // the update lock taken for the rest of the teardown.
            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Starting shutdown");
            this.Running = false;
            this.CloseThreads();

            // Set by Monitor.Enter only once the lock is actually held, so the finally block never
            // calls Exit on a lock it does not own, even if an exception occurs.
            bool gotUpdateLock = false;
            try
            {
                //We have to lock everything because we might shut down in the middle of an update
                Monitor.Enter(this.ServerUpdateLockObject, ref gotUpdateLock);

                this.GameInfo.VoteInfo.Clear();

                Cheat.User.Reset();
                this.GameInfo.DisposeGameWorld(false);

                this.GameInfo.DisposeLocalGameUsers();
                // Every active connection tag is disposed before the list is emptied, so none is
                // kept alive by this list.
                for (int i = 0; i < m_activeGameConnectionTags.Count; i++)
                {
                    m_activeGameConnectionTags[i].Dispose();
                }
                m_activeGameConnectionTags.Clear();

                //If this is a public game, remove relevant data
                if (this.GameInfo.PublicGame)
                {
                    if (m_server != null)
                    {
                        // For public games, unconnected data is turned off before the server entry
                        // is removed, undoing what Start enabled.
                        m_server.Configuration.DisableMessageType(NetIncomingMessageType.UnconnectedData);
                    }
                    RemoveGameServer();
                }
                m_onlineService_nextHeartbeat = 0;
                
                this.updateEventsQueue.Clear();

                this.StopOnlineServicesThread();

                if (m_server != null)
                {
                    // The forwarding rule is deleted only if this server created it, and the shown
                    // status changes to Disabled only when the deletion succeeds.
                    if (UPnPResult)
                    {
                        bool deleteResult = m_server.UPnP.DeleteForwardingRule(Constants.NET.HOST_PORT);
                        if (deleteResult)
                        {
                            m_game.m_portForwardingStatus = GameSFD.PortForwardingStatus.Disabled;
                        }
                        UPnPResult = false;
                    }

                    m_game.m_portForwardingShouldBeEnabled = false;
                    // The string is the goodbye reason Lidgren sends to connected peers as the
                    // socket closes.
                    m_server.Shutdown("sbye");
                }
                // With m_server null, GetStatus reports NotRunning and SetClientsReady and
                // SetClientsStartLoading do nothing.
                m_server = null;
                this.CurrentState = ServerClientState.None;

                if (m_restartMapTimer != null)
                {
                    m_restartMapTimer.Stop();
                }
            }
            finally
            {
                if (gotUpdateLock)
                {
                    Monitor.Exit(this.ServerUpdateLockObject);
                }
            }
            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Shutdown completed");
        }
        /// <summary>
        /// Starts the server
        /// </summary>
        public void Start()
        {
            // Calling Shutdown first lets Start also act as a restart; Shutdown handles a null
            // m_server, so this is fine on the first start too.
            this.Shutdown();

            m_serverTimes = new ServerTimes();

            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Starting");
            // Lidgren only lets peers with the same application identifier connect, so clients
            // must use this exact string.
            NetPeerConfiguration config = new NetPeerConfiguration("Superfighters Deluxe");
            // Enabled so LAN discovery requests are delivered to the server instead of being
            // dropped by Lidgren.
            config.EnableMessageType(NetIncomingMessageType.DiscoveryRequest);
            config.Port = Constants.NET.HOST_PORT;
            // Caps simultaneous client connections at 12; ConnectionTimeout below is in seconds.
            config.MaximumConnections = 12;
            config.EnableUPnP = Constants.NET.USE_UPNP;
            config.DefaultOutgoingMessageCapacity = 32;
            config.MaximumHandshakeAttempts = 10;
            config.ConnectionTimeout = 30f;

            m_nextSendUpdates = 0;

            this.GameInfo.GameSlots[0].CurrentState = GameSlot.State.Open;
            this.GameInfo.InitOpenGameSlots();
            // Unconnected data is accepted only for public games, and Shutdown turns it off again.
            if (this.GameInfo.PublicGame)
            {
                config.EnableMessageType(NetIncomingMessageType.UnconnectedData);
            }

            // The state becomes Lobby before the socket opens, so WaitingInLobby and AllowJoin are
            // already true when the first connection arrives.
            this.CurrentState = ServerClientState.Lobby;

            m_server = new NetServer(config);
            m_server.Configuration.EnableMessageType(NetIncomingMessageType.DiscoveryResponse);

            try
            {
                // A SocketException here usually means the port is in use; the catch shows an
                // error naming the port, tears down, and returns before any thread starts, leaving
                // Running false.
                m_server.Start();
            }
            catch (SocketException)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Unable to start: SocketException");
                string text = LanguageHelper.GetText("error.server.portinuse",Constants.NET.HOST_PORT.ToString());
                MessageStack.Show(text, MessageStackType.Error);
                this.Shutdown();
                this.Running = false;
                return;
            }

            //Do the UPnP stuffs
            if (Constants.NET.USE_UPNP)
            {
                // When UPnP is used, the join port is set to the host port so both refer to the
                // same mapped port.
                Constants.NET.JOIN_PORT = Constants.NET.HOST_PORT;

                m_game.m_portForwardingStatus = GameSFD.PortForwardingStatus.SettingUp;
                m_game.m_portForwardingShouldBeEnabled = true;

                // First mapping attempt; if it fails while UPnP is still discovering, the loop
                // below retries every 400 ms until about six seconds have passed, which is at most
                // roughly 15 more attempts.
                UPnPResult = m_server.UPnP.ForwardPort(Constants.NET.HOST_PORT, "Superfighters Deluxe");

                if (UPnPResult)
                {
                    m_game.m_portForwardingStatus = GameSFD.PortForwardingStatus.Enabled;
                }
                DateTime durationTime = DateTime.Now.AddSeconds(6);
                // The loop stops on success, when UPnP leaves the Discovering state, or at the
                // deadline, whichever comes first.
                while (UPnPResult == false && m_server.UPnP.Status == UPnPStatus.Discovering && DateTime.Now < durationTime)
                {
                    UPnPResult = m_server.UPnP.ForwardPort(Constants.NET.HOST_PORT, "Superfighters Deluxe");
                    if (UPnPResult)
                    {
                        m_game.m_portForwardingStatus = GameSFD.PortForwardingStatus.Enabled;
                        break;
                    }
                    System.Threading.Thread.Sleep(400);
                }
                // Any path without a successful mapping ends with the status set to Disabled and a
                // red failure chat message.
                if (UPnPResult == false)
                {
                    m_game.m_portForwardingStatus = GameSFD.PortForwardingStatus.Disabled;
                }

                if (UPnPResult)
                {
                    ChatMessage.Show(LanguageHelper.GetText("menu.connecting.portForwarding.OK"), Color.Green);
                }
                else
                {
                    ChatMessage.Show(LanguageHelper.GetText("menu.connecting.portForwarding.failed"), Color.Red);
                }
            }

            //Start update thread
            m_updateValues.UpdateThreadTime = 0f;
            m_updateValues.UpdateThreadTimeLastValue = 0f;
            m_updateThread = new Thread(updateThreadRun);
            Constants.SetThreadCultureInfo(m_updateThread);
            m_updateThread.Priority = ThreadPriority.AboveNormal;
            m_updateThread.TrySetApartmentState(System.Threading.ApartmentState.MTA);
            if (m_updateThread.Name == null) { m_updateThread.Name = "server_update"; }
            m_updateThread.Start();
            m_updateValues.UpdateThreadTimeLastValue = (float)Math.Round(NetTime.Now * 1000);

            // The read and ping threads are configured like the update thread: same culture setup,
            // AboveNormal priority, MTA, and a fixed name.
            m_readThread = new Thread(readRun);
            Constants.SetThreadCultureInfo(m_readThread);
            m_readThread.Priority = ThreadPriority.AboveNormal;
            m_readThread.TrySetApartmentState(System.Threading.ApartmentState.MTA);
            if (m_readThread.Name == null) { m_readThread.Name = "server_read"; }
            m_readThread.Start();

            m_pingThread = new Thread(pingRun);
            Constants.SetThreadCultureInfo(m_pingThread);
            m_pingThread.Priority = ThreadPriority.AboveNormal;
            m_pingThread.TrySetApartmentState(System.Threading.ApartmentState.MTA);
            if (m_pingThread.Name == null) { m_pingThread.Name = "server_ping"; }
            m_pingThread.Start();

            string hostName;
            string ip;
            try
            {
                // Only for the log line: any failure, such as an empty address list making index 0
                // invalid, switches to the UNKNOWN message instead of aborting Start.
                hostName = Dns.GetHostName();
                ip = Dns.GetHostEntry(hostName).AddressList[0].ToString();
                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Started on "+hostName+" " + ip + " port: " + Constants.NET.HOST_PORT + " useUPnP: " + Constants.NET.USE_UPNP);
            }
            catch
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Started on UNKNOWN UNKNOWN port: " + Constants.NET.HOST_PORT + " useUPnP: " + Constants.NET.USE_UPNP);
            }
            // Set last, after the threads are running; the setter resets GamesPlayed and records
            // the start dates.
            this.Running = true;
        }
        #endregion

        #region /// MULTIPLAYER - CONNECTION SLOTS ///////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Applies one slot change sent by a user and returns silently for an out-of-range slot
        /// index.
        /// </summary>
        internal void ChangeConnectionSlot(GameUser senderGameUser, NetMessage.GameInfo.GameSlotChange.Data data)
        {
            if (data.SlotIndex < 0 || data.SlotIndex >= GameInfo.GameSlots.Length)
            {
                return;
            }
            GameSlot gameSlot = GameInfo.GameSlots[data.SlotIndex];
            switch (data.DataToChange)
            {
                case NetMessage.GameInfo.GameSlotChange.DataChangeType.State:

                    // An occupied slot is emptied first: a slot with no user just reopens, a
                    // connected user is kicked, and a user without a connection is disposed.
                    if (gameSlot.IsOccupied)
                    {
                        if (gameSlot.GameUser == null)
                        {
                            gameSlot.CurrentState = GameSlot.State.Open;
                            SyncGameSlotInfo(gameSlot);
                        }
                        else
                        {
                            if (gameSlot.GameUser.GetGameConnectionTag() != null)
                            {
                                GameConnectionTag conTag = gameSlot.GameUser.GetGameConnectionTag();
                                if (conTag != null)
                                {
                                    // The kick is recorded in KickList before the disconnect, and
                                    // everyone is told in chat; the early return means the
                                    // requested state is not applied and the final sync and
                                    // public-settings update are skipped.
                                    KickList.Add(conTag.NetConnection, gameSlot.GameUser.GetProfileName());
                                    conTag.NetConnection.Disconnect("connection.failed.kicked");

                                    string sender = senderGameUser.GetProfileName();
                                    string text = string.Format("KICK {0}", conTag.GetFirstGameUserProfileName()); 
                                    SendMessage(MessageType.ChatMessage, new NetMessage.ChatMessage.Data(sender + ": '" + text + "' passed", Color.ForestGreen));
                                    return;
                                }
                                else
                                {
                                    ResyncConnections();

                                    gameSlot.ClearGameUser();
                                    SyncGameSlotInfo(gameSlot);
                                }
                            }
                            else
                            {
                                // A user with no connection tag has no network link to close, so
                                // it is disposed directly and its slot cleared.
                                DisposeGameUser(gameSlot.GameUser);
                                gameSlot.ClearGameUser();
                                SyncGameSlotInfo(gameSlot);
                            }
                        }
                    }

                    // NewValue maps 0 to Open, 1 to Closed and 2 to a new bot; any other value
                    // leaves the slot state as the eviction above left it, though it is still
                    // synced.
                    switch (data.NewValue)
                    {
                        case 0: //Open

                            gameSlot.ClearGameUser();
                            gameSlot.CurrentState = GameSlot.State.Open;

                            break;
                        case 1: //Closed

                            gameSlot.ClearGameUser();
                            gameSlot.CurrentState = GameSlot.State.Closed;

                            break;
                        case 2: //Occupied

                            gameSlot.ClearGameUser();
                            gameSlot.CurrentState = GameSlot.State.Occupied;
                            // Each bot gets a copy of the CPU template, so bots do not share one
                            // Profile object; the new user is added to GameUsers and synced before
                            // the slot itself.
                            gameSlot.GameUser = GameUser.CreateTemplateBotGameUser(m_botProfile.Copy());
                            gameSlot.GameUser.GameSlot = gameSlot;
                            this.GameInfo.GameUsers.Add(gameSlot.GameUser);
                            SyncGameUserInfo(gameSlot.GameUser);
                           
                            break;
                    }
                    break;
                case NetMessage.GameInfo.GameSlotChange.DataChangeType.Team:
                    // NewValue is cast straight to Team, e.g. 2 becomes (Team)2.
                    gameSlot.NextTeam = (Team)data.NewValue;
                    // During a match with playing users the change stays staged in NextTeam; only
                    // in the lobby or with no playing users is it applied to CurrentTeam at once.
                    if (CurrentState == ServerClientState.Lobby || GameInfo.PlayingGameUserCount == 0)
                    {
                        UpdateGameSlotTeamChanges();
                    }
                    break;
                case NetMessage.GameInfo.GameSlotChange.DataChangeType.Difficulty:
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "TODO: Change bot difficulty");
                    break;
            }
            if (GameInfo.PublicGame)
            {
                PerformNextGameServerSettings(500);
            }

            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Sending MessageType.ConnectionSlotUpdate");
            // Sent at the end of every path that does not return early, so clients see the slot's
            // final state.
            SyncGameSlotInfo(gameSlot);
        }

        #endregion

        #region /// CLIENT STATE CHANGES (LOADING AND READY) /////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Sets IsReady on every connection that has a tag; connections without a tag are skipped,
        /// and nothing happens before Start.
        /// </summary>
        public void SetClientsReady(bool value)
        {
            if (m_server != null)
            {
                List<NetConnection> connections = m_server.Connections;
                for (int i = 0; i < connections.Count; i++)
                {
                    GameConnectionTag conTag = connections[i].GameConnectionTag();
                    if (conTag != null)
                    {
                        conTag.IsReady = value;
                    }
                }
            }
        }
        /// <summary>
        /// Each tag's loading timestamp is set to now, which gives WaitingClientsLoading a fresh
        /// baseline for its slow-loader timeout.
        /// </summary>
        public void SetClientsStartLoading(int loadingObjectTotalCount)
        {
            if (m_server != null)
            {
                List<NetConnection> connections = m_server.Connections;
                for (int i = 0; i < connections.Count; i++)
                {
                    GameConnectionTag conTag = connections[i].GameConnectionTag();
                    if (conTag != null)
                    {
                        conTag.LastLoadingMessageReceived = DateTime.Now;
                        conTag.LoadingProgress = 0;
                        conTag.LoadingObjectTotalCount = loadingObjectTotalCount;
                    }
                }
            }
        }
        /// <summary>
        /// Returns true only when every connection has a tag and is ready. With kickSlowLoaders, an
        /// unready client silent for longer than kickTime seconds is disconnected and skipped
        /// (kickTime 20, last message 25 s ago), while the first unready client still within the
        /// limit makes the result false and ends the scan.
        /// </summary>
        public bool WaitingClientsLoading(bool kickSlowLoaders, float kickTime)
        {
            bool checkResult = true;
            List<NetConnection> connections = m_server.Connections;
            for (int i = 0; i < connections.Count; i++)
            {
                NetConnection connection = connections[i];
                GameConnectionTag conTag = connection.GameConnectionTag();
                if (conTag != null)
                {
                    if (!conTag.IsReady)
                    {
                        if (kickSlowLoaders)
                        {
                            if (DateTime.Now.Subtract(conTag.LastLoadingMessageReceived).TotalSeconds > kickTime)
                            {
                                connection.Disconnect("connection.failed.slowLoading");
                                continue;
                            }
                        }
                        checkResult = false;
                        break;
                    }
                }
                else
                {
                    // A connection without a tag is disconnected when kicking is on; otherwise it
                    // blocks the result and logs a warning.
                    if (kickSlowLoaders)
                    {
                        connection.Disconnect("connection.failed.slowLoading");
                    }
                    else
                    {
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "Server: Client without a ConnectionTag found");
                        checkResult = false;
                        break;
                    }
                }
            }

            return checkResult;
        }
        /// <summary>
        /// Runs only after the game is over and its signal sent; it pushes current vote counts to
        /// clients and, once a majority is ready, sets the time left to 0 and starts a map restart.
        /// </summary>
        public void UpdateGameOverStatus()
        {
            if (this.GameWorld.GameOverData.IsOver && this.GameWorld.GameOverSignalSent)
            {
                this.GameWorld.SetGameOver(GameWorld.GameOverReason.Default);

                int readyCount;
                int maxCount;
                int majorityCount;
                bool isMajorityReady = this.IsMajorityClientsReady(out readyCount, out majorityCount, out maxCount);

                int votingTimeLeft = (isMajorityReady ? 0 : this.GameWorld.GameOverData.GameOverTimeLeft);
                this.GameWorld.GameOverData.GameOverMaxVotes = maxCount;
                this.GameWorld.GameOverData.GameOverVotes = readyCount;
                this.GameWorld.GameOverData.GameOverTimeLeft = votingTimeLeft;
                GameWorld.GameOverResultUpdate over = new GameWorld.GameOverResultUpdate(this.GameWorld.GameOverData);
                SendMessage(MessageType.Signal, new NetMessage.Signal.Data(NetMessage.Signal.Type.GameOverUpdateSignal, over));

                if (isMajorityReady)
                {
                    InitiateMapRestart(500);
                }
            }
        }
        /// <summary>
        /// maxCount starts as the connection count and loses one for each untagged or non-voting
        /// connection; majority is floor(maxCount/2 + 1), so 5 voters need 3, 4 voters need 3, and
        /// 0 voters need 1, which makes the result false.
        /// </summary>
        public bool IsMajorityClientsReady(out int readyCount, out int majorityCount, out int maxCount)
        {
            List<NetConnection> connections = m_server.Connections;
            readyCount = 0;
            maxCount = connections.Count;
            for (int i = 0; i < connections.Count; i++)
            {
                GameConnectionTag conTag = connections[i].GameConnectionTag();
                if (conTag != null && conTag.CanVote)
                {
                    if (conTag.IsReady)
                    {
                        readyCount++;
                    }
                }
                else
                {
                    maxCount--;
                }
            }
            majorityCount = (int)Math.Floor(maxCount / 2.0f + 1);
            return readyCount >= majorityCount;
        }

        #endregion

        #region /// TEAM MANAGEMENT FUNCTIONS ////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// First open slot whose current team matches, or null.
        /// </summary>
        private GameSlot FindOpenGameSlotForTeam(Team team)
        {
            return this.GameInfo.GameSlots.FirstOrDefault(q => q.CurrentState == GameSlot.State.Open && q.CurrentTeam == team);
        }
        /// <summary>
        /// First slot on the team that is not Closed, whether Open or occupied.
        /// </summary>
        private GameSlot FindAnyGameSlotForTeam(Team team)
        {
            return this.GameInfo.GameSlots.FirstOrDefault(q => q.CurrentState != GameSlot.State.Closed && q.CurrentTeam == team);
        }
        /// <summary>
        /// First occupied slot on the team, skipping the host's slot unless includeHost is true; a
        /// slot with no user always qualifies.
        /// </summary>
        private GameSlot FindOccupiedGameSlotForTeam(Team team, bool includeHost)
        {
            foreach (GameSlot slot in this.GameInfo.GameSlots.Where(p => p.IsOccupied && p.CurrentTeam == team))
            {
                if (includeHost || slot.GameUser == null || !slot.GameUser.IsHost)
                {
                    return slot;
                }
            }
            return null;
        }
        /// <summary>
        /// All-or-nothing search: each found slot is briefly marked Closed so the next search picks
        /// a different slot, then all are reopened. If fewer than count are found the list is
        /// emptied, e.g. count 3 with 2 open slots returns an empty list.
        /// </summary>
        private List<GameSlot> FindOpenGameSlots(int count, bool evenTeams = false)
        {
            List<GameSlot> matchingGameSlots = new List<GameSlot>();
            for (int i = 0; i < count; i++)
            {
                GameSlot slot = FindOpenGameSlot(evenTeams);
                if (slot != null)
                {
                    slot.CurrentState = GameSlot.State.Closed;
                    matchingGameSlots.Add(slot);
                }
            }
            foreach (GameSlot slot in matchingGameSlots)
            {
                slot.CurrentState = GameSlot.State.Open;
            }
            if (matchingGameSlots.Count != count)
            {
                matchingGameSlots.Clear();
            }
            return matchingGameSlots;
        }
        /// <summary>
        /// Without evenTeams this returns the first open slot. With evenTeams it finds the teams
        /// with open slots and the fewest occupied slots, picks one at random among ties, and
        /// returns its first open slot, falling back to any open slot.
        /// </summary>
        private GameSlot FindOpenGameSlot(bool evenTeams = false)
        {
            if (evenTeams == false)
            {
                return this.GameInfo.GameSlots.FirstOrDefault(q => q.CurrentState == GameSlot.State.Open);
            }
            
            List<TeamValues> teams = GetTeamStatus(false);

            int playerCount = 99;
            List<int> teamsToJoin = new List<int>();
            // Team values start at index 1, so value 0 is never picked here; 99 starts above any
            // real occupied count, so the first team with an open slot sets the minimum.
            for (int i = 1; i < teams.Count; i++)
            {
                if (teams[i].OpenSlotsLeft > 0 && teams[i].SlotsOccupied < playerCount)
                {
                    playerCount = teams[i].SlotsOccupied;
                    teamsToJoin.Clear();
                    teamsToJoin.Add(i);
                }
                else if (teams[i].OpenSlotsLeft > 0 && teams[i].SlotsOccupied == playerCount)
                {
                    teamsToJoin.Add(i);
                }
            }

            if (teamsToJoin.Count > 0)
            {
                Team team = (Team)teamsToJoin[Constants.RANDOM.Next(0, teamsToJoin.Count)];
                for (int i = 0; i < this.GameInfo.GameSlots.Length; i++)
                {
                    if (this.GameInfo.GameSlots[i].CurrentTeam == team && this.GameInfo.GameSlots[i].CurrentState == GameSlot.State.Open)
                    {
                        return this.GameInfo.GameSlots[i];
                    }
                }
            }

            return FindOpenGameSlot(false);
        }
        /// <summary>
        /// Returns five entries indexed by the team's integer value. Open slots add to
        /// OpenSlotsLeft and TotalSlots, other non-closed slots add to SlotsOccupied and
        /// TotalSlots, and Closed slots are ignored; Independent slots count only when
        /// includeIndependent is true.
        /// </summary>
        private List<TeamValues> GetTeamStatus(bool includeIndependent)
        {
            List<TeamValues> values = new List<TeamValues>(5);
            for (int i = 0; i < 5; i++)
            {
                values.Add(new TeamValues((Team)i));
            }
            for (int i = 0; i < this.GameInfo.GameSlots.Length; i++)
            {
                if (this.GameInfo.GameSlots[i].CurrentTeam != Team.Independent || includeIndependent)
                {
                    int team = (int)this.GameInfo.GameSlots[i].CurrentTeam;
                    if (this.GameInfo.GameSlots[i].CurrentState == GameSlot.State.Open)
                    {
                        values[team].OpenSlotsLeft++;
                        values[team].TotalSlots++;
                    }
                    else if (this.GameInfo.GameSlots[i].CurrentState != GameSlot.State.Closed)
                    {
                        values[team].SlotsOccupied++;
                        values[team].TotalSlots++;
                    }
                }
            }
            return values;
        }

        private void SetGameSlotNextTeam(GameSlot gameSlot, Team nextTeam)
        {
            gameSlot.NextTeam = nextTeam;
            SyncGameSlotInfo(gameSlot);
        }
        /// <summary>
        /// Commits each slot's staged NextTeam into CurrentTeam, syncing only the slots that
        /// actually changed, and only when doSync is true.
        /// </summary>
        private void UpdateGameSlotTeamChanges(bool doSync = true)
        {
            for (int i = 0; i < this.GameInfo.GameSlots.Length; i++)
            {
                var slot = this.GameInfo.GameSlots[i];
                if (slot.CurrentTeam != slot.NextTeam)
                {
                    slot.CurrentTeam = slot.NextTeam;
                    if (doSync)
                    {
                        SyncGameSlotInfo(slot);
                    }
                }
            }
        }

        /// <summary>
        /// Randomly permutes the existing NextTeam values among all non-closed slots, so each team
        /// keeps the same number of slots; only NextTeam changes and each slot is synced, leaving
        /// CurrentTeam until the changes are committed.
        /// </summary>
        private void DoShuffleTeams()
        {
            List<Team> currentTeams = new List<Team>();

            foreach (GameSlot slot in this.GameInfo.GameSlots)
            {
                if (slot.CurrentState != GameSlot.State.Closed)
                {
                    currentTeams.Add(slot.NextTeam);
                }
            }

            {
                for (int i = 0; i < this.GameInfo.GameSlots.Length; i++)
                {
                    if (this.GameInfo.GameSlots[i].CurrentState != GameSlot.State.Closed)
                    {
                        int randomIndex = Constants.RANDOM.Next(0, currentTeams.Count);
                        SetGameSlotNextTeam(this.GameInfo.GameSlots[i], currentTeams[randomIndex]);
                        currentTeams.RemoveAt(randomIndex);
                    }
                }
                SendMessage(MessageType.ChatMessage, new NetMessage.ChatMessage.Data("Shuffle teams performed", Color.Green));
            }
        }

        /// <summary>
        /// Applies only with at least 4 players, an even count, and enough teams with exactly two
        /// slots, e.g. 6 players need 3 such teams. Each pass moves one player into the first
        /// non-independent team with fewer than two occupants, swapping both current and next team,
        /// then recurses until no move is possible.
        /// </summary>
        private void DoEvenTwoVsTwoTeams()
        {
            List<TeamValues> values = GetTeamStatus(true);

            int totalPlayers = 0;
            for (int i = values.Count - 1; i >= 0; i--)
            {
                totalPlayers += values[i].SlotsOccupied;
            }
            int totalTeamsWithTwoSlots = 0;
            for (int i = values.Count - 1; i >= 0; i--)
            {
                if (values[i].Team != Team.Independent && values[i].TotalSlots == 2)
                {
                    totalTeamsWithTwoSlots++;
                }
            }

            if (totalPlayers >= 4 && totalPlayers % 2 == 0 && totalPlayers <= totalTeamsWithTwoSlots * 2)
            {
                int maxTeam = -1;
                int minTeam = -1;
                for (int i = 0; i < values.Count; i++)
                {
                    if (values[i].Team != Team.Independent && values[i].SlotsOccupied < 2)
                    {
                        minTeam = i;
                        break;
                    }
                }
                for (int i = values.Count - 1; i >= 0; i--)
                {
                    // Only teams whose index is greater than half the player count can give up a
                    // player: with 4 players that is index 3 or 4, with 6 only index 4.
                    if (i > totalPlayers / 2)
                    {
                        if (values[i].Team != Team.Independent && values[i].SlotsOccupied >= 1)
                        {
                            maxTeam = i;
                            break;
                        }
                    }
                }

                if (maxTeam == -1 || minTeam == -1)
                {
                    return;
                }

                GameSlot tempOccupiedSlot = FindOccupiedGameSlotForTeam(values[maxTeam].Team, false);
                int maxSlotIndex = (tempOccupiedSlot != null ? tempOccupiedSlot.GameSlotIndex : -1);
                if (maxSlotIndex == -1)
                {
                    return;
                }
                GameSlot tempOpenSlot = FindOpenGameSlotForTeam(values[minTeam].Team);
                int minSlotIndex = (tempOpenSlot != null ? tempOpenSlot.GameSlotIndex : -1);
                if (minSlotIndex == -1)
                {
                    return;
                }

                if (maxSlotIndex == minSlotIndex)
                {
                    return;
                }

                GameSlot maxGameSlot = this.GameInfo.GameSlots[maxSlotIndex];
                GameSlot minGameSlot = this.GameInfo.GameSlots[minSlotIndex];
                Team maxValue = maxGameSlot.NextTeam;
                Team minValue = minGameSlot.NextTeam;

                maxGameSlot.CurrentTeam = minValue;
                maxGameSlot.NextTeam = minValue;
                minGameSlot.CurrentTeam = maxValue;
                minGameSlot.NextTeam = maxValue;

                DoEvenTwoVsTwoTeams();
            }
        }

        /// <summary>
        /// Balances non-independent teams one player at a time: the non-host player from the team
        /// with the most occupied slots is swapped with an open slot on the least-occupied team
        /// that still has room, then it recurses until the difference is at most 1, e.g. 4 and 1
        /// become 3 and 2.
        /// </summary>
        private void DoEvenTeams()
        {
            GameSlot emptySlot = FindOpenGameSlot(false);
            int emptyIndex = (emptySlot != null ? emptySlot.GameSlotIndex : -1);
            if (emptyIndex == -1)
            {
                return;
            }

            List<TeamValues> teamValues = GetTeamStatus(false);

            //team with most occupied slots
            teamValues.Sort((t1, t2) =>
            {
                return t2.SlotsOccupied.CompareTo(t1.SlotsOccupied);
            });
            //remove empty teams
            for (int i = teamValues.Count - 1; i >= 0; i--)
            {
                if (teamValues[i].TotalSlots <= 0)
                {
                    teamValues.RemoveAt(i);
                }
            }

            int maxTeam = 0;
            int minTeam = -1;
            for (int i = teamValues.Count - 1; i >= 0; i--)
            {
                if (teamValues[i].OpenSlotsLeft > 0)
                {
                    minTeam = i;
                    break;
                }
            }
            // Stop when no team has room, or when the only team with room is the most occupied
            // one, since nothing can be moved.
            if (minTeam == -1 || minTeam == 0)
            {
                return;
            }

            if (teamValues[maxTeam].SlotsOccupied - teamValues[minTeam].SlotsOccupied > 1)
            {
                GameSlot tempOccupiedSlot = FindOccupiedGameSlotForTeam(teamValues[maxTeam].Team, false);
                int maxSlotIndex = (tempOccupiedSlot != null ? tempOccupiedSlot.GameSlotIndex : -1);
                if (maxSlotIndex == -1)
                {
                    return;
                }
                GameSlot tempOpenSlot = FindOpenGameSlotForTeam(teamValues[minTeam].Team);
                int minSlotIndex = (tempOpenSlot != null ? tempOpenSlot.GameSlotIndex : -1);
                if (minSlotIndex == -1)
                {
                    return;
                }

                if (maxSlotIndex == minSlotIndex)
                {
                    return;
                }

                GameSlot maxGameSlot = this.GameInfo.GameSlots[maxSlotIndex];
                GameSlot minGameSlot = this.GameInfo.GameSlots[minSlotIndex];
                Team maxValue = maxGameSlot.CurrentTeam;
                Team minValue = minGameSlot.CurrentTeam;

                maxGameSlot.CurrentTeam = minValue;
                maxGameSlot.NextTeam = minValue;
                minGameSlot.CurrentTeam = maxValue;
                minGameSlot.NextTeam = maxValue;
            }
            else
            {
                return;
            }

            DoEvenTeams();
        }

        #endregion

        #region /// ONLINE SERVICES //////////////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Identifies one kind of online-service request; m_onlineService_toDoNext holds the one
        /// queued next.
        /// </summary>
        private enum OnlineServerService
        {
            None,
            RemoveServer,
            LoginUser,
            UpdateGameServerSettings,
            AddGame,
            Heartbeat,
            RemoveGame,
            CLOSE_THREAD,
        }

        private OnlineServerService m_onlineService_toDoNext = OnlineServerService.None;
        #endregion
    }
}
