/*
 * Runs the client side of a match over a Lidgren NetClient. Start creates the peer plus a read
 * thread and a ping thread. Connect does a discovery round trip before the real connect. The read
 * thread turns each incoming message into changes of game info or world state while holding
 * ClientUpdateLockObject. Work that must happen on the game thread, such as switching the game
 * state, is queued in updateEventsQueue and run by Update, which also steps the world and sends
 * the local player's keys and movement. Loading is split: signals and load packets collect objects
 * on the read thread, then Load waits for them, builds the GameWorld and answers with a ready
 * signal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using SFD.MenuControls;
using SFD.States;
using SFD.Effects;

namespace SFD
{
    /// <summary>
    /// The networked client: every match runs through it (a hosted one connects to its own server on 127.0.0.1).
    /// It connects with the hail the server's approval reads, handles what the server sends and moves the game
    /// through lobby, loading and game.
    /// </summary>
    public class Client : ClientServerBase
    {
        /// <summary>
        /// Buckets of updates per second, produced by GetPerformanceRank, for both the rate the
        /// server reports and this client's own rate.
        /// </summary>
        public enum PerformanceRank
        {
            VeryLow,
            Low,
            Medium,
            High
        }

        /// <summary>
        /// Longest time Connect waits for a discovery answer before it reports no response.
        /// </summary>
        private const int DISCOVERY_TIMEOUT_MS = 5000;
        /// <summary>
        /// Longest time Load waits for object data and world information; after that, Load returns
        /// the slow-loading text.
        /// </summary>
        private const int LOAD_TIMEOUT_MS = 60000;

        private NetClient m_client;
        /// <summary>
        /// Marked volatile because the read and ping threads poll it in their loops while Shutdown
        /// clears it from another thread.
        /// </summary>
        private volatile bool m_running;
        /// <summary>
        /// Set by StopConnecting to end Connect's discovery wait early. Connect resets it at the
        /// start of each attempt.
        /// </summary>
        private volatile bool m_stopConnecting;
        /// <summary>
        /// Identifiers the server gave to this machine's users. ReadGameUsers marks a game user
        /// local when its identifier is in this array. The array is empty until a
        /// ClientUserIdentifiers message arrives.
        /// </summary>
        private int[] m_localUserIdentifiers = new int[0];

        //Connecting
        private AutoResetEvent m_discoveryEvent = new AutoResetEvent(false);
        /// <summary>
        /// Written by the read thread, then read by Connect once m_discoveryResponseReceived is
        /// true. The flag is cleared at the start of each attempt, so an older answer is not
        /// reused.
        /// </summary>
        private NetMessage.Connection.DiscoveryResponse.Data m_discoveryResponse;
        private bool m_discoveryResponseReceived;

        //Loading
        private volatile bool m_abortLoading;
        /// <summary>
        /// Null until the server's GameWorldInformation arrives. Each load signal resets it, and
        /// Load will not build a world without it.
        /// </summary>
        private NetMessage.GameWorldInformation.Data m_gameWorldInformation;
        /// <summary>
        /// Objects from load packets, kept in index order. Their count is the start index of the
        /// next packet requested.
        /// </summary>
        private List<NewObjectData> m_loadedObjects = new List<NewObjectData>();
        /// <summary>
        /// Player metadata and item messages that arrive while no world exists or Load is running.
        /// Each is kept as an action and replayed on the new world inside Load.
        /// </summary>
        private List<Action<GameWorld>> m_loadingPlayerUpdates = new List<Action<GameWorld>>();
        /// <summary>
        /// Object total announced by LoadBeginFetchingDataSignal. -1 means not announced yet, and
        /// then RequestNextLoadPacket asks for nothing.
        /// </summary>
        private int m_loadObjectTotalCount = -1;
        /// <summary>
        /// Set once every announced object is in m_loadedObjects; Load waits for it.
        /// </summary>
        private volatile bool m_loadDataComplete;
        /// <summary>
        /// True when the current load came from the spectator load signal. It chooses the ready
        /// signal and lets Load enter the Game state at once.
        /// </summary>
        private bool m_spectatorLoad;

        /// <summary>
        /// Set after each key event is sent, so the next Update also sends the full virtual
        /// keyboard once and then clears the flag.
        /// </summary>
        internal bool m_mustSendVirtualKeyboard;
        /// <summary>
        /// One instance is refilled by SetData for every movement update, not created each frame.
        /// </summary>
        private NetMessage.PlayerClientWorldUpdate.Data m_playerClientWorldUpdateData = new NetMessage.PlayerClientWorldUpdate.Data();
        /// <summary>
        /// The last ClientMovementMasterSequenceCount the server sent for the local player one.
        /// Each movement update sends it back.
        /// </summary>
        private ushort m_clientMovementMasterSequenceCount;

        /// <summary>
        /// Static, so it is shared by every Client instance.
        /// </summary>
        public static bool DrawingQueued { get; set; }

        #region Properties
        public NetClient NetClient { get { return m_client; } }
        /// <summary>
        /// Held by the read thread while it handles a message, and by Update, Load and Shutdown
        /// while they touch game info or the world.
        /// </summary>
        public object ClientUpdateLockObject { get; private set; }
        /// <summary>
        /// False after Shutdown, and also before Start, because both the flag and the peer must be
        /// present.
        /// </summary>
        public bool IsRunning { get { return m_running && m_client != null; } }
        /// <summary>
        /// True only while Load runs. It is reset in a finally block, so failures clear it too, and
        /// HandleGameDataMessage holds back player messages while it is set.
        /// </summary>
        public bool Loading { get; private set; }
        public PerformanceRank ServerPerformance { get; private set; }
        /// <summary>
        /// Measured from this game's updates per second on each Update.
        /// </summary>
        public PerformanceRank ClientPerformance { get; private set; }

        /// <summary>
        /// Gets the text id of the reason the last connection failed or was closed (empty if none)
        /// </summary>
        public string DisconnectReason { get; private set; }

        public Player MyLocalPlayerOne
        {
            get
            {
                GameWorld gameWorld = this.GameWorld;
                // Null whenever no world is set, for example in the lobby or during loading.
                return gameWorld != null ? gameWorld.MyLocalPlayerOne : null;
            }
        }
        #endregion

        /// <summary>
        /// Begins in the Menu state with no peer and no threads. Start, or Connect when no peer
        /// exists, creates them.
        /// </summary>
        public Client(GameSFD game) : base(game, GameOwnerEnum.Client)
        {
            this.ClientUpdateLockObject = new object();
            this.ServerPerformance = PerformanceRank.High;
            this.ClientPerformance = PerformanceRank.High;
            this.DisconnectReason = "";
            this.CurrentState = ServerClientState.Menu;
        }

        /// <summary>
        /// Maps a rank to a display color; High and any unlisted value give light green.
        /// </summary>
        public static Color GetPerformanceRankColor(PerformanceRank rank)
        {
            switch (rank)
            {
                case PerformanceRank.VeryLow: return Color.Red;
                case PerformanceRank.Low: return Color.Orange;
                case PerformanceRank.Medium: return Color.Yellow;
                default: return Color.LightGreen;
            }
        }

        /// <summary>
        /// Thresholds in updates per second: 19 is VeryLow, 20 to 39 Low, 40 to 54 Medium, and 55
        /// or more High.
        /// </summary>
        private static PerformanceRank GetPerformanceRank(int ups)
        {
            if (ups < 20) return PerformanceRank.VeryLow;
            if (ups < 40) return PerformanceRank.Low;
            if (ups < 55) return PerformanceRank.Medium;
            return PerformanceRank.High;
        }

        #region Start, connect and stop
        public void Start()
        {
            // Shuts down any earlier peer and its threads first, so a repeated Start does not
            // leave a second peer running.
            this.Shutdown();
            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Client: Starting");
            NetPeerConfiguration config = new NetPeerConfiguration(Constants.NET.APP_IDENTIFIER);
            // Discovery responses and unconnected data are enabled because HandleIncomingMessage
            // reads both: the discovery answer for Connect, and the replies to SendSFDPing.
            config.EnableMessageType(NetIncomingMessageType.DiscoveryResponse);
            config.EnableMessageType(NetIncomingMessageType.UnconnectedData);
            config.ConnectionTimeout = 30f;
            config.MaximumHandshakeAttempts = 10;
            m_client = new NetClient(config);
            // Data messages are checked against this number, and a load signal replaces it with
            // the server's game number.
            m_client.GameNumber = 0;
            m_client.Start();
            m_running = true;
            m_stopConnecting = false;
            this.DisconnectReason = "";
            this.CurrentState = ServerClientState.Menu;

            m_readThread = new Thread(readRun);
            Constants.SetThreadCultureInfo(m_readThread);
            // Background threads do not keep the process alive on exit.
            m_readThread.IsBackground = true;
            m_readThread.Name = "client_read";
            m_readThread.Start();

            m_pingThread = new Thread(pingRun);
            Constants.SetThreadCultureInfo(m_pingThread);
            m_pingThread.IsBackground = true;
            m_pingThread.Name = "client_ping";
            m_pingThread.Start();
        }

        public bool Connect(string ip)
        {
            // Uses the standard host port when no port is given.
            return Connect(ip, Constants.NET.HOST_PORT);
        }

        /// <summary>
        /// Asks the server whether it takes the local user (discovery), then connects with the user's profile as hail.
        /// Returns false when the server refuses or doesn't answer; the reason is in DisconnectReason.
        /// </summary>
        public bool Connect(string ip, int port)
        {
            // Connect creates the peer and its threads itself when Start has not been called yet.
            if (m_client == null)
            {
                this.Start();
            }
            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Client: Connecting to " + ip + ":" + port);
            // Clearing the flags and the event before the request goes out keeps an earlier answer
            // or stop from ending this wait.
            m_discoveryResponseReceived = false;
            m_stopConnecting = false;
            m_discoveryEvent.Reset();

            NetMessage.Connection.DiscoveryRequest.Data requestData = new NetMessage.Connection.DiscoveryRequest.Data(1, false);
            m_client.DiscoverKnownPeer(ip, port, NetMessage.Connection.DiscoveryRequest.Write(ref requestData, m_client.CreateMessage()));

            DateTime timeout = DateTime.Now.AddMilliseconds(DISCOVERY_TIMEOUT_MS);
            // Polls in 50 ms steps, so a stop or the deadline is noticed even when the event is
            // never signaled.
            while (!m_discoveryResponseReceived && !m_stopConnecting && DateTime.Now < timeout)
            {
                m_discoveryEvent.WaitOne(50);
            }
            // A stop by the user returns quietly, with no message and no change to
            // DisconnectReason.
            if (m_stopConnecting)
            {
                return false;
            }
            if (!m_discoveryResponseReceived)
            {
                ConnectionFailed("connection.failed.noResponse");
                return false;
            }

            NetMessage.Connection.DiscoveryResponse.Data response = m_discoveryResponse;
            // The version is compared here as well as through the server's own refusal codes
            // below.
            if (response.Version != Constants.VERSION)
            {
                ConnectionFailed("connection.failed.versionDiffer");
                return false;
            }
            switch (response.Response)
            {
                // Both allow and spectator answers go on to the real connect, and which of the two
                // it was is not kept. Every other answer fails with its own text id.
                case ServerResponse.AllowConnect:
                case ServerResponse.SpectatorMode:
                    break;
                case ServerResponse.RefuseConnectVersionDiffer:
                    ConnectionFailed("connection.failed.versionDiffer");
                    return false;
                case ServerResponse.RefuseConnectKicked:
                    ConnectionFailed(Constants.NET.SERVER_BYE_MESSAGE_KICKED);
                    return false;
                case ServerResponse.RefuseConnectFullLobby:
                    ConnectionFailed("connection.failed.fullLobby");
                    return false;
                default:
                    ConnectionFailed("connection.failed.refused");
                    return false;
            }

            // The hail carries only the first player's profile.
            NetMessage.Connection.ConnectRequest.Data connectData = new NetMessage.Connection.ConnectRequest.Data(1, new Profile[] { Profile.Player1Profile }, false);
            NetOutgoingMessage hail = NetMessage.Connection.ConnectRequest.Write(ref connectData, m_client.CreateMessage());
            m_client.Connect(ip, port, hail);
            // The state becomes Lobby as soon as the request goes out, before any Connected status
            // arrives. True means only that the request was sent.
            this.CurrentState = ServerClientState.Lobby;
            return true;
        }

        /// <summary>
        /// The reason is a text id. It is stored raw in DisconnectReason and shown translated in
        /// the message stack.
        /// </summary>
        private void ConnectionFailed(string reason)
        {
            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Client: Connection failed - " + reason);
            this.DisconnectReason = reason;
            MessageStack.Show(LanguageHelper.GetText(reason), MessageStackType.Error);
        }

        public void StopConnecting()
        {
            // Setting the event wakes Connect's wait at once. A connection that has already
            // started is dropped with the client's bye text, which Disconnected treats as leaving
            // on purpose.
            m_stopConnecting = true;
            m_discoveryEvent.Set();
            if (m_client != null && m_client.ConnectionStatus != NetConnectionStatus.Disconnected)
            {
                m_client.Disconnect(Constants.NET.CLIENT_BYE_MESSAGE);
            }
        }

        public void Shutdown()
        {
            if (m_client == null)
            {
                return;
            }
            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Client: Shutdown");
            // Cleared first so both thread loops end, and so a Disconnected status that arrives
            // now counts as leaving on purpose. m_abortLoading also ends any waiting Load.
            m_running = false;
            m_abortLoading = true;
            // A local copy is used because m_client is set to null further down while other
            // threads may still read it.
            NetClient client = m_client;
            // The left-game bye is flushed before the threads close and the peer shuts down.
            client.Disconnect(Constants.NET.CLIENT_BYE_MESSAGE_LEFT_GAME);
            client.FlushSendQueue();
            this.CloseThreads();
            client.Shutdown(Constants.NET.CLIENT_BYE_MESSAGE);
            // The peer reference and the worlds are cleared under the same lock that message
            // handling and Update take.
            lock (this.ClientUpdateLockObject)
            {
                m_client = null;
                this.GameInfo.DisposeGameWorld(true);
                this.GameInfo.DisposeLocalGameUsers();
            }
            this.CurrentState = ServerClientState.None;
        }

        public void SendSFDPing(string address, int port, int pingNumber)
        {
            if (m_client != null)
            {
                // Sends the ping number as unconnected text. The reply comes back as
                // UnconnectedData and is passed on to Pinging with the sender's end point. Nothing
                // is sent without a peer.
                m_client.SendUnconnectedMessage(m_client.CreateMessage(pingNumber.ToString()), address, port);
            }
        }

        public float GetAverageRoundtripTime()
        {
            NetConnection serverConnection = m_client != null ? m_client.ServerConnection : null;
            // Gives 0 when there is no peer or no server connection.
            return serverConnection != null ? serverConnection.AverageRoundtripTime : 0f;
        }
        #endregion

        #region Threads
        private void readRun()
        {
            try
            {
                // WaitMessage blocks up to 10 ms, then ReadMessage drains whatever else is queued.
                // Each message is handled under ClientUpdateLockObject, so handling never overlaps
                // Update's locked world step.
                while (m_running && !m_readThreadTerminate)
                {
                    NetClient client = m_client;
                    if (client == null)
                    {
                        // Ends the thread when Shutdown has already cleared the peer.
                        return;
                    }
                    NetIncomingMessage message = client.WaitMessage(10);
                    while (message != null)
                    {
                        lock (this.ClientUpdateLockObject)
                        {
                            HandleIncomingMessage(message);
                        }
                        message = client.ReadMessage();
                    }
                }
            }
            catch (ThreadAbortException)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Client: Closing readThread");
            }
            catch (Exception ex)
            {
                // Any other exception is reported as an error and ends the read thread.
                Program.ShowError(ex, "Error: Client read failure\r\n" + ex.ToString());
            }
        }

        private void pingRun()
        {
            // About every 500 ms a ping goes to the server while connected. The wait is split into
            // 50 sleeps of 10 ms, so a stop is noticed within about 10 ms.
            while (m_running && !m_pingThreadTerminate)
            {
                NetClient client = m_client;
                if (client != null && client.ConnectionStatus == NetConnectionStatus.Connected)
                {
                    // The false flag marks a request; HandleDataMessage answers the server's
                    // requests with true.
                    client.SendMessage(NetMessage.Ping.Write(false, client.CreateMessage()), NetMessage.Ping.Delivery.Method, NetMessage.Ping.Delivery.Channel);
                }
                for (int i = 0; i < 50 && m_running && !m_pingThreadTerminate; i++)
                {
                    Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// Changes the game's state on the game thread (queued by the read thread)
        /// </summary>
        private void ChangeGameState(object state)
        {
            // The object is a boxed State, as queued by Disconnected and by the load signal.
            m_game.ChangeState((State)state);
        }

        public void Update(double elapsed)
        {
            lock (this.ClientUpdateLockObject)
            {
                // Queued events run first and in order, so a state change queued by the read
                // thread takes effect before this frame's update.
                while (this.updateEventsQueue.Count > 0)
                {
                    UpdateEventData updateEvent = this.updateEventsQueue.Dequeue();
                    updateEvent.UpdateEvent(updateEvent.Object);
                }
                this.GameInfo.Update((float)elapsed);
            }
            // The client's own rank is taken from the game's measured updates per second, with the
            // same thresholds as the server's.
            this.ClientPerformance = GetPerformanceRank(m_game.m_upsUpdate.UPS);
            // The world only steps and sends input in the Game state, so nothing is sent while
            // loading or in the lobby.
            if (this.CurrentState == ServerClientState.Game && m_client != null)
            {
                GameWorld gameWorld = this.GameWorld;
                if (gameWorld != null)
                {
                    lock (this.ClientUpdateLockObject)
                    {
                        gameWorld.Update((float)elapsed, (float)elapsed, true, true);
                        // Per-frame order: world step, then the keyboard snapshot if a key event
                        // was sent, then the movement update, and last the world's property values
                        // and multi packet.
                        if (m_mustSendVirtualKeyboard)
                        {
                            SendVirtualKeyboard();
                        }
                        SendPlayerClientWorldUpdate();
                        gameWorld.SendObjectPropertyValues();
                        gameWorld.SendMultiPacket();
                    }
                }
            }
        }
        #endregion

        #region Incoming messages
        private void HandleIncomingMessage(NetIncomingMessage message)
        {
            switch (message.MessageType)
            {
                case NetIncomingMessageType.DiscoveryResponse:
                    // The data is stored and the flag set before the event is signaled, so Connect
                    // finds both as soon as it wakes.
                    m_discoveryResponse = NetMessage.Connection.DiscoveryResponse.Read(message);
                    m_discoveryResponseReceived = true;
                    m_discoveryEvent.Set();
                    break;
                case NetIncomingMessageType.StatusChanged:
                    {
                        // A status change carries the status byte followed by the reason text.
                        NetConnectionStatus status = (NetConnectionStatus)message.ReadByte();
                        string reason;
                        message.ReadString(out reason);
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Client: StatusChanged - " + status.ToString() + " " + reason);
                        if (status == NetConnectionStatus.Connected)
                        {
                            // A successful connect clears any earlier failure reason.
                            this.DisconnectReason = "";
                        }
                        else if (status == NetConnectionStatus.Disconnected)
                        {
                            Disconnected(reason);
                        }
                    }
                    break;
                case NetIncomingMessageType.UnconnectedData:
                    {
                        string pingNumber;
                        int number;
                        // Unconnected data that is not a number string is ignored.
                        if (message.ReadString(out pingNumber) && int.TryParse(pingNumber, out number))
                        {
                            Pinging.SFDPingAnswerFrom(message.SenderEndPoint, number);
                        }
                    }
                    break;
                case NetIncomingMessageType.Data:
                    {
                        NetMessage.MessageData data = NetMessage.ReadDataType(message);
                        // Signals pass even with another game number, because the load signal is
                        // what brings the new number.
                        if (data.IsValid(m_client.GameNumber) || data.MessageType == MessageType.Signal)
                        {
                            HandleDataMessage(data, message);
                        }
                        else
                        {
                            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Client: Ignoring data of another game - " + data.MessageType.ToString());
                        }
                    }
                    break;
            }
        }

        private void Disconnected(string reason)
        {
            // Counts as leaving on purpose when the client is no longer running, or when the
            // reason is one of the client's own bye texts sent by StopConnecting or Shutdown.
            bool leftOnPurpose = !m_running || reason == Constants.NET.CLIENT_BYE_MESSAGE || reason == Constants.NET.CLIENT_BYE_MESSAGE_LEFT_GAME;
            this.DisconnectReason = reason ?? "";
            this.CurrentState = ServerClientState.Menu;
            // Ends a Load that is waiting, which then returns the connection-lost text.
            m_abortLoading = true;
            // Clears the flag the connect panels watch, so no lobby opens after a drop.
            LobbyPanel.ClientGotoLobby = false;
            if (leftOnPurpose)
            {
                return;
            }
            // A reason that is a connection.failed text id from the server is shown translated;
            // anything else, including null, shows the general connection-lost text.
            string text = reason != null && reason.StartsWith("connection.failed") ? LanguageHelper.GetText(reason) : LanguageHelper.GetText("connection.failed.connectionLost");
            MessageStack.Show(text, MessageStackType.Error);
            // Going back to the main menu is queued for the game thread, and only when the game is
            // not already there.
            if (m_game != null && m_game.CurrentState != State.MainMenu)
            {
                this.updateEventsQueue.Enqueue(new UpdateEventData(ChangeGameState, State.MainMenu));
            }
        }

        private void HandleDataMessage(NetMessage.MessageData messageData, NetIncomingMessage msg)
        {
            switch (messageData.MessageType)
            {
                case MessageType.Ping:
                    // A ping without the reply flag is answered at once. A reply needs no further
                    // handling here.
                    if (!NetMessage.Ping.Read(msg))
                    {
                        m_client.SendMessage(NetMessage.Ping.Write(true, m_client.CreateMessage()), NetMessage.Ping.Delivery.Method, NetMessage.Ping.Delivery.Channel);
                    }
                    break;
                case MessageType.ServerPerformance:
                    this.ServerPerformance = GetPerformanceRank(NetMessage.ServerPerformance.Read(msg).ServerUPS);
                    break;
                case MessageType.ServerTimeSync:
                    // The result is not used, but the read moves past the data, which matters
                    // inside a MultiPacket where the next inner message follows.
                    NetMessage.ServerTimeSync.Read(msg);
                    break;
                case MessageType.ClientUserIdentifiers:
                    m_localUserIdentifiers = NetMessage.ClientUserIdentifiers.Read(msg).UserIdentifiers;
                    // Local users are updated first, then the lobby flag is raised, and only for a
                    // client that joined someone else's game rather than the host's own.
                    this.GameInfo.UpdateLocalUsers(m_localUserIdentifiers);
                    if (!m_game.ImHosting)
                    {
                        LobbyPanel.ClientGotoLobby = true;
                    }
                    break;
                case MessageType.ChatMessage:
                case MessageType.ChatMessageSuppressDSForm:
                    {
                        NetMessage.ChatMessage.Data data = NetMessage.ChatMessage.Read(msg);
                        ChatMessage.Show(data.Message, data.Color, data.SenderName, data.IsMetaText);
                    }
                    break;
                case MessageType.GameInfo_GameSlotUpdate:
                    // Slots are updated in place within the existing GameSlots array.
                    NetMessage.GameInfo.GameSlotUpdate.Read(this.GameInfo.GameSlots, msg);
                    break;
                case MessageType.GameInfo_GameUserUpdate:
                    ReadGameUsers(NetMessage.GameInfo.GameUserUpdate.Read(msg));
                    break;
                case MessageType.GameInfo_GameUserRemove:
                    {
                        GameUser gameUser = this.GameInfo.GetGameUserByUserIdentifier(NetMessage.GameInfo.GameUserRemove.Read(msg).UserIdentifier);
                        if (gameUser != null)
                        {
                            this.GameInfo.RemoveLocalGameUser(gameUser);
                        }
                    }
                    break;
                case MessageType.GameInfo_GameUserPing:
                    NetMessage.GameInfo.GameUserPing.Read(this.GameInfo, msg);
                    break;
                case MessageType.GameInfo_MiscHostOptions:
                    NetMessage.GameInfo.MiscHostOptions.Read(this.GameInfo, msg);
                    break;
                case MessageType.GameInfo_MapRotation:
                    NetMessage.GameInfo.MapRotation.Read(this.GameInfo, msg);
                    break;
                case MessageType.GameInfo_ShuffleTeamInfo:
                    NetMessage.GameInfo.ShuffleTeamInfo.Read(this.GameInfo, msg);
                    break;
                case MessageType.GameInfo_TimeLimitInfo:
                    NetMessage.GameInfo.TimeLimitInfo.Read(this.GameInfo, msg);
                    break;
                case MessageType.GameInfo_KickAFKInfo:
                    NetMessage.GameInfo.KickAFKInfo.Read(this.GameInfo, msg);
                    break;
                case MessageType.GameInfo_MaxPingInfo:
                    NetMessage.GameInfo.MaxPingInfo.Read(this.GameInfo, msg);
                    break;
                case MessageType.GameVote:
                    NetMessage.GameInfo.GameVoteInfo.Read(this.GameInfo, msg);
                    break;
                case MessageType.LoadProgress:
                    {
                        NetMessage.LoadProgress.Data data = NetMessage.LoadProgress.Read(msg);
                        // UserIdentifiers and LoadingStatuses are parallel arrays read by the same
                        // index, and unknown users are skipped.
                        for (int i = 0; i < data.UserIdentifiers.Length; i++)
                        {
                            GameUser gameUser = this.GameInfo.GetGameUserByUserIdentifier(data.UserIdentifiers[i]);
                            if (gameUser != null)
                            {
                                gameUser.LastLoadingProgress = data.LoadingStatuses[i];
                            }
                        }
                    }
                    break;
                case MessageType.Signal:
                    HandleSignal(messageData, NetMessage.Signal.Read(msg));
                    break;
                case MessageType.GameWorldInformation:
                    // Stored for Load, which waits until this is no longer null.
                    m_gameWorldInformation = NetMessage.GameWorldInformation.Read(msg);
                    break;
                case MessageType.LoadObjectData:
                    {
                        NetMessage.ObjectLoadPacket.Data data = NetMessage.ObjectLoadPacket.Read(msg);
                        // A packet is kept only when it starts exactly where the list ends. The
                        // next request is sent either way, from the current count. With 40 objects
                        // kept, a packet starting at 40 is appended, and one starting at 20 is
                        // dropped with index 40 asked for again.
                        if (data.StartIndex == m_loadedObjects.Count)
                        {
                            m_loadedObjects.AddRange(data.NewObjectData);
                        }
                        RequestNextLoadPacket();
                    }
                    break;
                case MessageType.MultiPacket:
                    {
                        // Inner messages are read one after another from the same buffer until
                        // type None marks the end. Each goes through this same dispatch, so nested
                        // multi packets also work.
                        NetMessage.MessageData innerData = NetMessage.ReadDataType(msg);
                        while (innerData.MessageType != MessageType.None)
                        {
                            HandleDataMessage(innerData, msg);
                            innerData = NetMessage.ReadDataType(msg);
                        }
                    }
                    break;
                default:
                    // Every type not handled above is taken as world data.
                    HandleGameDataMessage(messageData, msg);
                    break;
            }
        }

        /// <summary>
        /// Messages about the running world: only handled while a world exists
        /// </summary>
        private void HandleGameDataMessage(NetMessage.MessageData messageData, NetIncomingMessage msg)
        {
            GameWorld gameWorld = this.GameWorld;
            // While no world exists or Load is running, every other world message is dropped.
            if (gameWorld == null || this.Loading)
            {
                //The server gives the players their users and items while the clients load: kept for the world being built
                if (messageData.MessageType == MessageType.PlayerUpdateMetaData)
                {
                    NetMessage.PlayerUpdateMetaData.Data data = NetMessage.PlayerUpdateMetaData.Read(msg);
                    // The read data is captured in a closure and applied to the new world by Load,
                    // in arrival order.
                    m_loadingPlayerUpdates.Add(world => world.UpdatePlayerMetaData(data));
                }
                else if (messageData.MessageType == MessageType.PlayerReceiveItem)
                {
                    NetMessage.PlayerReceiveItem.Data data = NetMessage.PlayerReceiveItem.Read(msg);
                    m_loadingPlayerUpdates.Add(world => world.UpdatePlayerReceiveItem(data.PlayerID, data));
                }
                return;
            }
            switch (messageData.MessageType)
            {
                case MessageType.NewObjectData:
                    foreach (NewObjectData nod in NetMessage.ObjectCreatePacket.Read(msg))
                    {
                        gameWorld.HandleNewObjectData(nod);
                    }
                    break;
                case MessageType.Box2DEntities:
                    {
                        int count;
                        NetMessage.ObjectPositionUpdate.Data[] data = NetMessage.ObjectPositionUpdate.Read(msg, out count);
                        for (int i = 0; i < count; i++)
                        {
                            // Position updates for bodies this world does not know are skipped.
                            // The rest are queued on the world rather than applied at once.
                            BodyData bodyData = gameWorld.GetBodyDataByID(data[i].ID);
                            if (bodyData != null)
                            {
                                gameWorld.AddPositionUpdate(new ObjectPositionUpdateInfo(bodyData.Owner, data[i]));
                            }
                        }
                    }
                    break;
                case MessageType.PlayerWorldUpdate:
                    {
                        int count;
                        NetMessage.PlayerServerWorldUpdate.Data[] data = NetMessage.PlayerServerWorldUpdate.Read(msg, out count);
                        for (int i = 0; i < count; i++)
                        {
                            HandlePlayerServerWorldUpdate(gameWorld, data[i]);
                        }
                    }
                    break;
                case MessageType.PlayerUpdateMetaData:
                    gameWorld.UpdatePlayerMetaData(NetMessage.PlayerUpdateMetaData.Read(msg));
                    break;
                case MessageType.PlayerReceiveItem:
                    {
                        NetMessage.PlayerReceiveItem.Data data = NetMessage.PlayerReceiveItem.Read(msg);
                        gameWorld.UpdatePlayerReceiveItem(data.PlayerID, data);
                    }
                    break;
                case MessageType.ProjectileUpdate:
                    {
                        int count;
                        NetMessage.ProjectileUpdate.Data[] data = NetMessage.ProjectileUpdate.Read(msg, out count);
                        gameWorld.HandleProjectileUpdate(ref data, count);
                    }
                    break;
                case MessageType.FireUpdate:
                    {
                        int count;
                        NetMessage.FireUpdate.Data[] data = NetMessage.FireUpdate.Read(msg, out count);
                        gameWorld.HandleFireUpdate(ref data, count);
                    }
                    break;
                case MessageType.FireObjectUpdate:
                    {
                        NetMessage.FireObjectUpdate.Data data = NetMessage.FireObjectUpdate.Read(msg);
                        gameWorld.HandleFireObjectUpdate(ref data);
                    }
                    break;
                case MessageType.FireRemoveUpdate:
                    {
                        NetMessage.FireRemoveUpdate.Data data = NetMessage.FireRemoveUpdate.Read(msg);
                        gameWorld.HandleFireRemoveUpdate(ref data);
                    }
                    break;
                case MessageType.Sound:
                    {
                        NetMessage.Sound.Data data = NetMessage.Sound.Read(msg);
                        // A global sound plays without a position. Otherwise its Box2D position is
                        // converted to world units first.
                        if (data.GlobalSound)
                        {
                            SoundHandler.PlaySound(data.SoundId, data.VolumeModifier, gameWorld);
                        }
                        else
                        {
                            SoundHandler.PlaySound(data.SoundId, Converter.Box2DToWorld(data.WorldPosition), data.VolumeModifier, gameWorld);
                        }
                    }
                    break;
                case MessageType.Effect:
                    {
                        NetMessage.Effect.Data data = NetMessage.Effect.Read(msg);
                        if (data.ObjectData != null)
                        {
                            // Effect parameters are passed only when the message carried object
                            // data.
                            SFD.Effects.EffectHandler.PlayEffect(data.EffectId, data.WorldPosition, gameWorld, data.ObjectData.ReadParams());
                        }
                        else
                        {
                            SFD.Effects.EffectHandler.PlayEffect(data.EffectId, data.WorldPosition, gameWorld);
                        }
                    }
                    break;
                case MessageType.PopupMessage:
                    {
                        NetMessage.PopupMessage.Data data = NetMessage.PopupMessage.Read(msg);
                        PopupMessage.SetText(data.Message, data.Color);
                        // An empty or null message hides the popup.
                        PopupMessage.Visible = !string.IsNullOrEmpty(data.Message);
                    }
                    break;
                case MessageType.Slowmotion:
                    {
                        NetMessage.SlowmotionUpdate.Data data = NetMessage.SlowmotionUpdate.Read(msg);
                        // Slow motion is taken only when its message count is newer than the last
                        // one taken.
                        if (gameWorld.SlowmotionHandler.MessageIsNewer(data.MessageCount, true))
                        {
                            gameWorld.SlowmotionHandler.SlowmotionModifier = data.GloblaSlowmotionModifier;
                            gameWorld.SlowmotionHandler.SetSlowmotions(data.Slowmotions);
                        }
                    }
                    break;
                case MessageType.GameTimers:
                    NetMessage.GameTimerUpdate.TimersInfo.Read(gameWorld, msg);
                    break;
                case MessageType.ObjectProperty:
                    foreach (NetMessage.ObjectProperty.Data data in NetMessage.ObjectProperty.Read(msg))
                    {
                        ObjectData objectData = gameWorld.GetObjectDataByID(data.ObjectId);
                        if (objectData != null)
                        {
                            ObjectPropertyInstance property = objectData.Properties.Get(data.PropertyId);
                            // Each property keeps its own message count, so an older value for one
                            // property cannot overwrite a newer one.
                            if (property.MessageIsNewer(data.MessageCount, true))
                            {
                                property.SetValue(data.Value, true);
                            }
                        }
                    }
                    break;
                case MessageType.ScriptMethodData:
                    {
                        int objectId;
                        ObjectDataSyncedMethod method = NetMessage.ScriptMethodData.Read(msg, out objectId);
                        ObjectData objectData = gameWorld.GetObjectDataByID(objectId);
                        if (objectData != null)
                        {
                            objectData.SyncedMethod(method);
                        }
                        else
                        {
                            // A method for an object that does not exist yet is stored on the
                            // world under its id instead of being dropped.
                            gameWorld.StoreObjectDataSyncedMethod(objectId, method);
                        }
                    }
                    break;
                default:
                    // Unknown types are only logged, and any data left in them is not read.
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "Client: Unhandled message of type '" + messageData.MessageType.ToString() + "'");
                    break;
            }
        }

        /// <summary>
        /// Takes the server's state of a player: its status and, through the world's position updates, its body
        /// </summary>
        private void HandlePlayerServerWorldUpdate(GameWorld gameWorld, NetMessage.PlayerServerWorldUpdate.Data data)
        {
            Player player = gameWorld.GetPlayer(data.PlayerID);
            // Unknown players, and messages not newer than the last one taken for that player, are
            // ignored.
            if (player == null || !player.ClientDataNetMessageCount.MessageIsNewer(data.MessageCount, true))
            {
                return;
            }
            if (player == this.MyLocalPlayerOne)
            {
                // Only the local player one's sequence count is stored, so it can be sent back
                // with its movement.
                m_clientMovementMasterSequenceCount = data.ClientMovementMasterSequenceCount;
            }
            NetMessage.PlayerStatusUpdate.Data status = data.StatusData;
            if (status != null)
            {
                // The local player keeps the aim set by its own input, while every other player
                // takes the server's aim.
                if (!player.IsLocal)
                {
                    player.AimAngle = status.AimAngle;
                    player.AimSpeed = status.AimSpeed;
                }
                player.Movement = status.Movement;
                player.SetStatesClient(status.States, status.PlayerAction, false, status.AnimFrameA, status.AnimFrameB);
                player.DiveRotation = status.DiveRotation;
                player.ClimbingDirection = status.ClimbingDirection;
                // Health, armor and energy are copied only when the message includes them.
                if (status.Health != null)
                {
                    player.Health.CurrentValue = status.Health.CurrentValue;
                }
                if (status.Armor != null)
                {
                    player.Armor.CurrentValue = status.Armor.CurrentValue;
                }
                if (status.Energy != null)
                {
                    player.Energy.CurrentValue = status.Energy.CurrentValue;
                }
            }
            // The body position goes through the world's position update queue, the same way as
            // other bodies.
            if (data.PositionData != null && player.WorldBody != null)
            {
                gameWorld.AddPositionUpdate(new ObjectPositionUpdateInfo(player.WorldBody, data.PositionData));
            }
        }

        private void ReadGameUsers(NetMessage.GameInfo.GameUserUpdate.Data data)
        {
            // Takes entries from StartIndex up to but not including EndIndex, and never past the
            // array. StartIndex 2 and EndIndex 5 with 4 entries read indices 2 and 3.
            for (int i = data.StartIndex; i < data.EndIndex && i < data.GUNDs.Length; i++)
            {
                NetMessage.GameInfo.GameUserUpdate.GameUserNetData gund = data.GUNDs[i];
                GameUser existing = this.GameInfo.GetGameUserByUserIdentifier(gund.GameUser.UserIdentifier);
                // A user already known by identifier is removed first, so the update replaces it
                // instead of adding a second entry.
                if (existing != null)
                {
                    this.GameInfo.RemoveLocalGameUser(existing);
                }
                GameUser gameUser = gund.GameUser;
                gameUser.IsLocal = m_localUserIdentifiers.Contains(gameUser.UserIdentifier);
                // A slot index outside GameSlots leaves the user without a slot, but the user is
                // still added.
                if (gund.GameSlotIndex >= 0 && gund.GameSlotIndex < this.GameInfo.GameSlots.Length)
                {
                    GameSlot gameSlot = this.GameInfo.GameSlots[gund.GameSlotIndex];
                    gameSlot.GameUser = gameUser;
                    gameSlot.CurrentState = GameSlot.State.Occupied;
                    gameUser.GameSlot = gameSlot;
                }
                this.GameInfo.GameUsers.Add(gameUser);
            }
        }
        #endregion

        #region Signals and loading
        private void HandleSignal(NetMessage.MessageData messageData, NetMessage.Signal.Data signal)
        {
            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Client: Receiving signal " + signal.Signal.ToString());
            switch (signal.Signal)
            {
                case NetMessage.Signal.Type.LoadSignal:
                case NetMessage.Signal.Type.LoadSignalSpectatorMode:
                    // Later data messages are checked against this number, so messages from the
                    // previous game stop being handled.
                    m_client.GameNumber = messageData.GameNumber;
                    // Resets everything the previous load left behind before a new load starts.
                    m_spectatorLoad = signal.Signal == NetMessage.Signal.Type.LoadSignalSpectatorMode;
                    m_gameWorldInformation = null;
                    m_loadedObjects.Clear();
                    m_loadingPlayerUpdates.Clear();
                    m_loadObjectTotalCount = -1;
                    m_loadDataComplete = false;
                    m_abortLoading = false;
                    this.CurrentState = ServerClientState.Loading;
                    // The game switch to State.Game is queued for the game thread, and the state
                    // is already Loading.
                    this.updateEventsQueue.Enqueue(new UpdateEventData(ChangeGameState, State.Game));
                    break;
                case NetMessage.Signal.Type.LoadBeginFetchingDataSignal:
                    m_loadObjectTotalCount = (int)signal.Object;
                    // With an announced total of 0, the request call marks the data complete at
                    // once and asks for nothing.
                    RequestNextLoadPacket();
                    break;
                case NetMessage.Signal.Type.FightSignal:
                    // A fight signal only moves Loading to Game and is ignored in every other
                    // state.
                    if (this.CurrentState == ServerClientState.Loading)
                    {
                        this.CurrentState = ServerClientState.Game;
                    }
                    break;
                case NetMessage.Signal.Type.GameOverSignal:
                case NetMessage.Signal.Type.GameOverUpdateSignal:
                    if (this.GameWorld != null)
                    {
                        // The signal's object is a GameOverResultUpdate, whose result is copied
                        // into the world's game-over data.
                        this.GameWorld.GameOverData.SetValues(((GameWorld.GameOverResultUpdate)signal.Object).GameOverResult);
                    }
                    break;
                case NetMessage.Signal.Type.ChatMessageRejectedAsSpam:
                    ChatMessage.Show(LanguageHelper.GetText("menu.lobby.chatSpam"), Color.Red);
                    break;
            }
        }

        private void RequestNextLoadPacket()
        {
            // Nothing is requested until the server has announced the total.
            if (m_loadObjectTotalCount < 0)
            {
                return;
            }
            // With a total of 100 and 60 objects kept, the request below asks for index 60; at 100
            // the data is marked complete instead.
            if (m_loadedObjects.Count >= m_loadObjectTotalCount)
            {
                m_loadDataComplete = true;
                return;
            }
            SendMessage(MessageType.Signal, new NetMessage.Signal.Data(NetMessage.Signal.Type.LoadRequestDataPacketSignal, m_loadedObjects.Count));
        }

        /// <summary>
        /// Builds the world from what the server sent (called by StateGame on the loading thread); returns an error text or null
        /// </summary>
        public string Load()
        {
            this.Loading = true;
            try
            {
                //The game thread cleans up textures of the last world before the new one is built (as the server's load does)
                this.WaitingForCleanup = true;
                // The game thread is expected to clear CheckCleanup when its cleanup is done; the
                // second wait below depends on that.
                m_game.CheckCleanup = true;
                DateTime timeout = DateTime.Now.AddMilliseconds(LOAD_TIMEOUT_MS);
                // Waits for both the objects and the world information, polling every 10 ms. An
                // abort ends the wait early.
                while ((!m_loadDataComplete || m_gameWorldInformation == null) && !m_abortLoading)
                {
                    if (DateTime.Now > timeout)
                    {
                        return LanguageHelper.GetText("connection.failed.slowLoading");
                    }
                    Thread.Sleep(10);
                }
                // An abort or a shutdown during the wait returns the connection-lost text without
                // building anything.
                if (m_abortLoading || m_client == null)
                {
                    return LanguageHelper.GetText("connection.failed.connectionLost");
                }
                while (m_game.CheckCleanup && !m_abortLoading)
                {
                    Thread.Sleep(10);
                }
                if (m_abortLoading || m_client == null)
                {
                    return LanguageHelper.GetText("connection.failed.connectionLost");
                }

                // Each world gets a new client id counter.
                this.IDCounter = new IDCounter(GameOwnerEnum.Client);
                GameWorld gameWorld = new GameWorld(m_game, this.IDCounter, GameOwnerEnum.Client);
                gameWorld.GameNumber = m_client.GameNumber;
                // The world information is handled before any loaded object, so the objects are
                // added to a configured world.
                NewObjectData worldInformation = new NewObjectData(NewObjectType.GameWorldInformation);
                worldInformation.Tag = m_gameWorldInformation;
                gameWorld.HandleNewObjectData(worldInformation);
                // The objects are added and the worlds swapped under the update lock, so the read
                // thread cannot handle a message against a half-set world.
                lock (this.ClientUpdateLockObject)
                {
                    foreach (NewObjectData nod in m_loadedObjects)
                    {
                        gameWorld.HandleNewObjectData(nod);
                    }
                    // The old world is disposed before the new one is set. Then the updates held
                    // back during loading are replayed on the new world.
                    this.GameInfo.DisposeGameWorld(true);
                    this.GameInfo.SetGameWorld(gameWorld);
                    foreach (Action<GameWorld> playerUpdate in m_loadingPlayerUpdates)
                    {
                        playerUpdate(gameWorld);
                    }
                    m_loadingPlayerUpdates.Clear();
                }
                m_loadedObjects.Clear();

                // A spectator enters the Game state here; a player waits for the FightSignal.
                SendMessage(MessageType.Signal, new NetMessage.Signal.Data(m_spectatorLoad ? NetMessage.Signal.Type.ReadySignalSpectatorMode : NetMessage.Signal.Type.ReadySignal, null));
                if (m_spectatorLoad)
                {
                    this.CurrentState = ServerClientState.Game;
                }
                return null;
            }
            finally
            {
                this.Loading = false;
            }
        }

        public void AbortCurrentLoading()
        {
            m_abortLoading = true;
        }
        #endregion

        #region Outgoing messages
        /// <summary>
        /// Writes the data of the given message type and sends it to the server
        /// </summary>
        public void SendMessage(MessageType messageType, object data)
        {
            // A local copy is used because Shutdown may clear m_client at the same time. Without a
            // peer, the call does nothing.
            NetClient client = m_client;
            if (client == null)
            {
                return;
            }
            NetOutgoingMessage message = client.CreateMessage();
            NetMessage.NET_DELIVERY delivery;
            switch (messageType)
            {
                case MessageType.ChatMessage:
                    {
                        // A plain string is wrapped as chat data; any other data must already be
                        // ChatMessage data.
                        NetMessage.ChatMessage.Data chatData = data is string ? new NetMessage.ChatMessage.Data((string)data) : (NetMessage.ChatMessage.Data)data;
                        NetMessage.ChatMessage.Write(ref chatData, message);
                        delivery = NetMessage.ChatMessage.Delivery;
                    }
                    break;
                case MessageType.Signal:
                    {
                        NetMessage.Signal.Data signalData = (NetMessage.Signal.Data)data;
                        NetMessage.Signal.Write(ref signalData, message);
                        delivery = NetMessage.Signal.Delivery;
                    }
                    break;
                case MessageType.GameInfo_GameSlotChange:
                    {
                        NetMessage.GameInfo.GameSlotChange.Data slotData = (NetMessage.GameInfo.GameSlotChange.Data)data;
                        NetMessage.GameInfo.GameSlotChange.Write(ref slotData, message);
                        delivery = NetMessage.GameInfo.GameSlotChange.Delivery;
                    }
                    break;
                case MessageType.GameVoteAnswer:
                    {
                        Pair<GameVote, GameVoteAlternative> answer = (Pair<GameVote, GameVoteAlternative>)data;
                        // The answer is sent as the vote id and the chosen alternative's index as
                        // an sbyte. An alternative that is not in the list gives -1.
                        NetMessage.GameInfo.GameVoteAnswer.Data answerData = new NetMessage.GameInfo.GameVoteAnswer.Data(answer.ItemA.VoteID, (sbyte)answer.ItemA.Alternatives.IndexOf(answer.ItemB));
                        NetMessage.GameInfo.GameVoteAnswer.Write(ref answerData, message);
                        delivery = NetMessage.GameInfo.GameVoteAnswer.Delivery;
                    }
                    break;
                case MessageType.ClientAction:
                    {
                        NetMessage.ClientAction.Data actionData = (NetMessage.ClientAction.Data)data;
                        NetMessage.ClientAction.Write(ref actionData, message);
                        delivery = NetMessage.ClientAction.Delivery;
                    }
                    break;
                case MessageType.SyncPlayerObjectImpact:
                    {
                        NetMessage.SyncPlayerObjectImpact.Data impactData = (NetMessage.SyncPlayerObjectImpact.Data)data;
                        NetMessage.SyncPlayerObjectImpact.Write(ref impactData, message);
                        delivery = NetMessage.SyncPlayerObjectImpact.Delivery;
                    }
                    break;
                default:
                    // Any message type not listed here throws, so the caller must only pass these
                    // six types.
                    throw new NotSupportedException("Error: Client can't send message of type '" + messageType.ToString() + "'");
            }
            // Each type brings its own delivery method and channel.
            client.SendMessage(message, delivery.Method, delivery.Channel);
        }

        /// <summary>
        /// Sends a key event of the local player one
        /// </summary>
        public void SendKeyEvent(int virtualKey, VIRTUAL_KEY_EVENT keyEvent, bool virtualKeySuppressed)
        {
            Player player = this.MyLocalPlayerOne;
            // Only sent in the Game state, with a peer and a local player one.
            if (m_client == null || player == null || this.CurrentState != ServerClientState.Game)
            {
                return;
            }
            NetMessage.PlayerKeyEventUpdate.Data data = new NetMessage.PlayerKeyEventUpdate.Data(player, virtualKey, keyEvent, virtualKeySuppressed);
            m_client.SendMessage(NetMessage.PlayerKeyEventUpdate.Write(ref data, m_client.CreateMessage()), NetMessage.PlayerKeyEventUpdate.Delivery.Method, NetMessage.PlayerKeyEventUpdate.Delivery.Channel);
            // The next Update follows up with a full keyboard snapshot.
            m_mustSendVirtualKeyboard = true;
        }

        private void SendVirtualKeyboard()
        {
            Player player = this.MyLocalPlayerOne;
            // Cleared even when there is no player, so the snapshot is not retried every frame.
            m_mustSendVirtualKeyboard = false;
            if (player == null)
            {
                return;
            }
            NetMessage.PlayerKeyboardUpdate.Data data = new NetMessage.PlayerKeyboardUpdate.Data(player, GameChat.ChatActive, player.VirtualKeyboard.MessageCountSend);
            m_client.SendMessage(NetMessage.PlayerKeyboardUpdate.Write(ref data, m_client.CreateMessage()), NetMessage.PlayerKeyboardUpdate.Delivery.Method, NetMessage.PlayerKeyboardUpdate.Delivery.Channel);
        }

        /// <summary>
        /// The client moves its local player one itself and sends the server its movement
        /// </summary>
        private void SendPlayerClientWorldUpdate()
        {
            Player player = this.MyLocalPlayerOne;
            // No movement is sent for a player who is dead or removed.
            if (player == null || player.IsDead || player.IsRemoved)
            {
                return;
            }
            // The player's own message count and the server's last sequence count go into every
            // update.
            m_playerClientWorldUpdateData.SetData(player, player.ClientDataNetMessageCount.MessageCountSend, m_clientMovementMasterSequenceCount);
            m_client.SendMessage(NetMessage.PlayerClientWorldUpdate.Write(ref m_playerClientWorldUpdateData, m_client.CreateMessage()), NetMessage.PlayerClientWorldUpdate.Delivery.Method, NetMessage.PlayerClientWorldUpdate.Delivery.Channel);
        }

        public void KeyDownEvent(Microsoft.Xna.Framework.Input.Keys key)
        {
            if (this.GameWorld != null && !GameSFD.MainInputPaused)
            {
                this.GameInfo.VoteInfo.CheckVotes(key);
                // Votes are checked on each key press. The next-round key also sends the game-over
                // ready signal, but only once the game is over.
                if (key == GameSFD.m_keyVoteNextRound && this.GameWorld.GameOverData.IsOver)
                {
                    SendMessage(MessageType.Signal, new NetMessage.Signal.Data(NetMessage.Signal.Type.GameOverReadySignal, null));
                }
                HandleKeyEvent(key, VIRTUAL_KEY_EVENT.Pressed);
            }
        }

        public void KeyUpEvent(Microsoft.Xna.Framework.Input.Keys key)
        {
            if (this.GameWorld != null && !GameSFD.MainInputPaused)
            {
                HandleKeyEvent(key, VIRTUAL_KEY_EVENT.Released);
            }
        }

        /// <summary>
        /// Runs the key on the local player one at once and sends it to the server
        /// </summary>
        private void HandleKeyEvent(Microsoft.Xna.Framework.Input.Keys key, VIRTUAL_KEY_EVENT keyEvent)
        {
            // Enter, Escape and every key typed while chat is open never reach the player.
            if (key == Microsoft.Xna.Framework.Input.Keys.Enter || key == Microsoft.Xna.Framework.Input.Keys.Escape || GameChat.ChatActive)
            {
                return;
            }
            Player player = this.MyLocalPlayerOne;
            if (player != null && player.IsInputEnabled)
            {
                // The key is translated for player slot 1, and each virtual key is applied to the
                // local player first and then sent to the server.
                foreach (VirtualKey virtualKey in VirtualKeyboard.TranslateKey(key, 1))
                {
                    player.HandlePlayerKeyUpdate(virtualKey.VirtualKeyValue, keyEvent == VIRTUAL_KEY_EVENT.Pressed, Player.PlayerInputType.ByRules, false);
                    player.VirtualKeyboard.CheckFlippedMovemet();
                    SendKeyEvent(virtualKey.VirtualKeyValue, keyEvent, false);
                }
            }
        }

        /// <summary>
        /// Commands typed by the local user go to the server as chat; commands from the server run in the local world
        /// </summary>
        public bool HandleCommand(string command, bool fromServer)
        {
            if (fromServer)
            {
                GameWorld gameWorld = this.GameWorld;
                string globalMessageCommand;
                // A server command needs a world, so it returns false when none exists.
                return gameWorld != null && gameWorld.HandleCommand(command, null, Cheat.User, out globalMessageCommand);
            }
            // A locally typed command is sent as chat with a leading slash and always counts as
            // handled here.
            SendMessage(MessageType.ChatMessage, "/" + command);
            return true;
        }
        #endregion
    }
}
