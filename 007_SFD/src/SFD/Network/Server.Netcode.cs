/*
 * Runs the hosting side of the network layer on three paths that share ServerUpdateLockObject, the
 * Lidgren server object and the per-connection GameConnectionTag objects. A ping thread (pingRun)
 * refreshes round-trip times, broadcasts ping, scoreboard and server-performance messages, and
 * auto-kicks high-ping clients through the server command path. A read thread (readRun) and the
 * per-tick update (updateRun) both drain the incoming queue through DoReadRun, which answers
 * discovery and ping requests, builds GameConnectionTag and GameUser objects on connect, tears
 * them down on disconnect through DisposeGameConnection, and routes game data to
 * HandleDataMessage. The two thread loops stop when the game closes, an error is shown, their
 * thread field is cleared, or GameSFD.LastUpdateNetTime is more than 30 seconds old; they then
 * call ControlShutdown and shut the server down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Lidgren.Network;
using System.Threading;
using System.Web;
using System.Runtime.InteropServices;
using SFD.Parser;

namespace SFD
{
    /// <summary>
    /// Server that hosts a game
    /// </summary>
    public partial class Server : ClientServerBase
    {
        /// <summary>
        /// Pings all the users in the server, so that they automatic display the network what the last ping between server and client was
        /// </summary>
        private void pingRun()
        {
            // Each pass of the outer loop does one ping and broadcast round, then spends about 500
            // ms (50 sleeps of 10 ms) in the inner loop, where max-ping checks can run. NetTime
            // values are seconds, so the 30 in the condition ends the thread once the main update
            // has not refreshed LastUpdateNetTime for 30 seconds.
            try
            {
                //Loop until shutdown
                while (!GameSFD.Closing && !GameSFD.IsErrorShown && (m_pingThread != null && NetTime.Now-GameSFD.LastUpdateNetTime<30))
                {
                    //Break the loop if requested and kill the thread
                    if (m_pingThreadTerminate)
                    {
                        // A requested termination returns directly, so ControlShutdown and the
                        // server shutdown at the end of the method are not run on this path.
                        ConsoleOutput.ShowMessage(ConsoleOutputType.GameStatus, "Server: Closing pingRun thread");
                        return;
                    }

                    // The kick list is updated once per pass, outside the lock, so roughly every
                    // half second.
                    KickList.Update();

                    // Holding the shared lock keeps readRun's message handling from adding or
                    // disposing connection tags while this block reads them and sends.
                    lock (ServerUpdateLockObject)
                    {
                        // A null server means shutdown has already happened; the thread exits
                        // without running the shutdown steps below.
                        if (m_server == null)
                        {
                            return;
                        }

                        //Fetch all connections
                        List<NetConnection> netConnections = m_server.Connections;

                        //Update info for each user connection
                        for (int i = netConnections.Count - 1; i >= 0; i--)
                        {
                            NetConnection netConnection = netConnections[i];
                            // The tag is null until the Connected status handler in DoReadRun
                            // stores it on the connection, so half-open connections are skipped.
                            GameConnectionTag gct = netConnection.GameConnectionTag();
                            if (gct != null)
                            {
                                // PingCount grows by one on every pass and is not cleared in this
                                // method; past 20 passes, about ten seconds at the usual pass
                                // length, a warning is logged on each further pass but nothing is
                                // kicked here.
                                gct.PingCount++;
                                if (gct.PingCount > 20)
                                {
                                    ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "Server: Client not responding");
                                }
                                // Lidgren reports the round trip in seconds; the tag keeps that
                                // value, while each user gets whole milliseconds clamped to at
                                // least 1, e.g. 0.0426 s gives 43 and 0.0002 s rounds to 0 and is
                                // raised to 1.
                                gct.Ping = netConnection.AverageRoundtripTime;
                                foreach (GameUser gameUser in gct.GameUsers)
                                {
                                    gameUser.Ping = Math.Max((int)Math.Round(netConnection.AverageRoundtripTime * 1000), 1);
                                }
                            }
                        }

                        //NOTES: Limits the usage of a ping tick
                        if (netConnections.Count > 0)
                        {
                            // One Ping message is sent to every current connection in a single
                            // call rather than one call per client.
                            m_server.SendMessage(NetMessage.Ping.Write(false, m_server.CreateMessage()), netConnections, NetMessage.Ping.Delivery.Method, NetMessage.Ping.Delivery.Channel);
                        }

                        // Update clients scoreboards every fourth run
                        if (m_pingRunCount % 4 == 0 && netConnections.Count > 0)
                        {
                            // Runs on the first pass and every fourth after it, so about every two
                            // seconds: it sends the ping of every GameUser in GameInfo together
                            // with the server's measured updates per second.
                            NetOutgoingMessage gameUsersPingMessage = m_server.CreateMessage();
                            NetMessage.GameInfo.GameUserPing.DataWrite gameUsersPing = new NetMessage.GameInfo.GameUserPing.DataWrite(GameInfo.GameUsers.ToArray());
                            NetMessage.GameInfo.GameUserPing.Write(ref gameUsersPing, gameUsersPingMessage);
                            m_server.SendMessage(gameUsersPingMessage, netConnections, NetMessage.GameInfo.GameUserPing.Delivery.Method, NetMessage.GameInfo.GameUserPing.Delivery.Channel);

                            NetOutgoingMessage serverPerformanceMessage = m_server.CreateMessage();
                            NetMessage.ServerPerformance.Data serverPerformance = new NetMessage.ServerPerformance.Data(m_upsUpdate.UPS);
                            NetMessage.ServerPerformance.Write(ref serverPerformance, serverPerformanceMessage);
                            m_server.SendMessage(serverPerformanceMessage, netConnections, NetMessage.ServerPerformance.Delivery.Method, NetMessage.ServerPerformance.Delivery.Channel);
                        }
                    }

                    // The counter advances once per outer pass, outside the lock, and only drives
                    // the every-fourth-pass cadence above.
                    m_pingRunCount++;

                    //NOTES: Max ping is checked every 200 ms, updated when all ping requests sent
                    int sleepMsCount = 50;
                    // Fifty 10 ms sleeps give a pass length of about half a second plus the time
                    // spent on checks and locking.
                    while (sleepMsCount > 0)
                    {
                        Thread.Sleep(10);
                        sleepMsCount--;

                        double currentTime = NetTime.Now;

                        // While loading with sampling during loading disabled, the next allowed
                        // check is pushed 3 seconds ahead on every 10 ms tick, so checks resume
                        // only 3 seconds after loading ends.
                        if (!Constants.HOST_GAME_KICK_MAX_PING_SAMPLE_DURING_LOADING && CurrentState == ServerClientState.Loading)
                        {
                            m_pingLastMaxPingRun = currentTime + 3; //Delay on next possible run
                        }

                        // Checks are spaced at least 0.2 s apart, giving two or three checks per
                        // half-second pass; after the loading delay above the difference is
                        // negative and the check is skipped.
                        if (currentTime - m_pingLastMaxPingRun >= 0.2)
                        {
                            // The sample rate constant is in milliseconds and is turned into
                            // seconds; with a rate of 1000 a sample is taken only when more than
                            // 1.0 s has passed since the previous one.
                            bool takeSample = currentTime - m_pingLastMaxPingSampleTaken > Constants.HOST_GAME_KICK_MAX_PING_SAMPLE_RATE_MS * 0.001;
                            if (takeSample) { m_pingLastMaxPingSampleTaken = currentTime; }
                            lock (ServerUpdateLockObject)
                            {
                                List<NetConnection> netConnections = m_server.Connections;

                                for (int i = netConnections.Count - 1; i >= 0; i--)
                                {
                                    NetConnection netConnection = netConnections[i];
                                    GameConnectionTag gct = netConnection.GameConnectionTag();
                                    // Connections without a tag and the host's own connection are
                                    // left out of auto-kicking.
                                    if (gct != null && !gct.IsHost)
                                    {
                                        // CheckAutoKickPing in GameConnectionTag decides from the
                                        // time, the round trip, whether this tick samples and the
                                        // loading flag; a true result means this connection should
                                        // be removed.
                                        if (gct.CheckAutoKickPing(currentTime, netConnection.AverageRoundtripTime, takeSample, gct.IsLoading))
                                        {
                                            // The kick is issued as a server command naming only
                                            // the connection's first user, so it goes through the
                                            // same handling and optional chat broadcast as a typed
                                            // command.
                                            RunServerCommand("/KICK_HIGH_PING " + gct.FirstGameUser.UserIdentifier);
                                        }
                                    }
                                }
                            }
                            // Recording the run time after the scan sets the 0.2 s spacing for the
                            // next check.
                            m_pingLastMaxPingRun = currentTime;
                        }

                        //Break the loop if requested and kill the thread
                        if (m_pingThreadTerminate)
                        {
                            ConsoleOutput.ShowMessage(ConsoleOutputType.GameStatus, "Server: Closing pingRun thread");
                            return;
                        }
                    }

                }

                //Gracefully crash
                ControlShutdown();
                // Reached only when the loop condition fails; the "sbye" reason string is what
                // clients receive on shutdown.
                if (m_server != null) { m_server.Shutdown("sbye"); }
            }
            catch (Exception ex)
            {
                // An aborted thread is logged as information instead of being treated as a
                // failure.
                if (ex is ThreadAbortException)
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Closing pingThread");
                }
                else
                {
                    Program.ShowError(ex, "Error: Pinging clients failed");
                }
            }
        }

        /// <summary>
        /// Handles a command sent from the server
        /// </summary>
        /// <param name="command">The server command e.g. like '/PASSWORD' or '/MAX_PLAYERS'</param>
        internal void RunServerCommand(String command)
        {
            // Commands run this way carry the server user's identifier and the Server origin.
            HandleCommandArgs e = new HandleCommandArgs();            
            e.command = command;
            e.UserIdentifier = ServerUser.UserIdentifier;
            e.origin = HandleCommandOrigin.Server;

            // HandleCommand returns true when the command was handled; a non-empty
            // globalMessageCommand is then broadcast as a green chat line.
            if (GameInfo.HandleCommand(e))
            {
                if (!String.IsNullOrEmpty(e.globalMessageCommand))
                {
                    SendMessage(MessageType.ChatMessage, new NetMessage.ChatMessage.Data(e.globalMessageCommand, Color.ForestGreen));
                }
            }
        }

        /// <summary>
        /// Reads data sent from the client
        /// </summary>
        private void readRun()
        {
            // The loop polls without blocking and takes the lock only when a message is waiting,
            // then lets DoReadRun drain the rest of the queue under that same lock.
            try
            {
                //Loop until shutdown
                while (!GameSFD.Closing && !GameSFD.IsErrorShown && (m_readThread != null && NetTime.Now - GameSFD.LastUpdateNetTime < 30))
                {
                    //Break the loop and kill the thread
                    if (m_readThreadTerminate)
                    {
                        ConsoleOutput.ShowMessage(ConsoleOutputType.GameStatus, "Server: Closing readRun thread");
                        return;
                    }

                    // ReadMessage returns null when nothing is queued, in which case the thread
                    // only sleeps.
                    NetIncomingMessage message = m_server.ReadMessage();
                    if (message != null)
                    {
                        lock (ServerUpdateLockObject)
                        {
                            if (m_server == null)
                            {
                                // A null server inside the lock means shutdown finished while this
                                // thread waited; it exits without the shutdown steps.
                                return;
                            }

                            // Passing true makes DoReadRun send the world's multi-packet after
                            // draining, since no update tick follows on this thread.
                            DoReadRun(message, true);

                            // m_lastNetFlushTime is shared with updateRun, which flushes after 15
                            // ms, so whichever path runs next flushes once more than 12 ms have
                            // passed.
                            if (DateTime.Now.Subtract(m_lastNetFlushTime).TotalMilliseconds > 12.0)
                            {
                                m_server.FlushSendQueue();
                                m_lastNetFlushTime = DateTime.Now;
                            }
                        }
                    }

                    // When the game runs slowly the thread sleeps 4 ms to give the update more
                    // time.
                    if (GameSFD.IsRunningSlowly)
                    {
                        Thread.Sleep(4);
                    }
                    else
                    {
                        // Otherwise the sleeps follow the pattern 1, 1, 1, 2 ms, on average 1.25
                        // ms per poll.
                        this.readRunCounter++;
                        if (readRunCounter % 4 == 0)
                        {
                            Thread.Sleep(2);
                        }
                        else
                        {
                            Thread.Sleep(1);
                        }
                    }
                }

                //Gracefully crash
                ControlShutdown();
                if (m_server != null) { m_server.Shutdown("sbye"); }
            }
            catch (Exception ex)
            {
                if (ex is ThreadAbortException)
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Closing readThread");
                }
                else
                {
                    Program.ShowError(ex, "Error: Server read failure\r\n" + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Returns true if the specified user connection is still connected to the server
        /// </summary>
        /// <param name="netConnection">The user connection to check</param>
        /// <returns></returns>
        private bool CheckSenderConnected(NetConnection netConnection)
        {
            // Reference comparison against the live connection list; DoReadRun uses it to drop
            // discovery requests that come from an already connected sender.
            foreach (NetConnection currentNetConnection in m_server.Connections)
            {
                if (currentNetConnection == netConnection)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes the specified user, unlinks the slot it was in and pushes all game user information to all users
        /// </summary>
        /// <param name="gameUser">The user to remove</param>
        private void DisposeGameUser(GameUser gameUser)
        {
            // Null or already disposed users are ignored, so a second call with the same user does
            // nothing.
            if (gameUser == null || gameUser.IsDisposed) { return; }
            GameConnectionTag gct = gameUser.GetGameConnectionTag();
            // The user must first be detached from its connection tag; DisposeGameConnection does
            // that before calling here, and any other caller gets this exception.
            if (gct != null) { throw new NotSupportedException("DisposeGameUser must not handle gameUsers with connected GameConnectionTag"); }
            if (gameUser.GameSlot != null)
            {
                // The slot is cleared and synced while the user still exists, then the user's
                // removal is synced, and only then is the user disposed.
                gameUser.GameSlot.ClearGameUser();
                SyncGameSlotInfo(gameUser.GameSlot);
            }
            gameUser.GameSlot = null;
            this.GameInfo.GameUsers.Remove(gameUser);
            SyncRemovedGameUserInfo(gameUser);
            gameUser.Dispose();
        }

        /// <summary>
        /// Disposes the specified GameConnectionTag, removes all its users, unlinks the slot it was in and pushes all game user information to all users
        /// </summary>
        /// <param name="gct">The GameConnectionTag to remove</param>
        private void DisposeGameConnection(GameConnectionTag gct)
        {
            // Null or already disposed tags are ignored, so a repeated disconnect does not dispose
            // twice.
            if (gct == null || gct.IsDisposed) { return; }
            foreach (GameUser gameUser in gct.GameUsers)
            {
                // Detaching first is required, since DisposeGameUser throws for a user that still
                // has a tag; it removes users from GameInfo.GameUsers, not from the tag's list, so
                // this loop is not changed during iteration.
                gameUser.SetGameConnectionTag(null);
                DisposeGameUser(gameUser);
            }
            // The tag is disposed only after all its users, then dropped from the active list used
            // by GetGameUserByNetConnection.
            gct.Dispose();
            m_activeGameConnectionTags.Remove(gct);
        }

        /// <summary>
        /// Returns the user associated with the specified user connection
        /// </summary>
        /// <param name="netConnection">The user connection to search with</param>
        /// <returns></returns>
        private GameUser GetGameUserByNetConnection(NetConnection netConnection)
        {
            // Linear search over the active tags, returning only the first user of the matching
            // tag, or null if no tag holds this connection.
            for (int i = 0; i < m_activeGameConnectionTags.Count; i++)
            {
                GameConnectionTag gct = m_activeGameConnectionTags[i];
                if(gct.NetConnection == netConnection)
                {
                    return gct.FirstGameUser;
                }
            }
            return null;
        }

        /// <summary>
        /// The actual code that handles received data. This is separated from the readRun itself because it can also be run via updateRun.
        /// </summary>
        /// <param name="firstMessage">The first message</param>
        /// <param name="sendMultiPacket">True if the multi packet should be sent - should only be done last</param>
        private void DoReadRun(NetIncomingMessage firstMessage, Boolean sendMultiPacket)
        {
            NetIncomingMessage message = firstMessage;
            // When a first message is given, the short-circuit skips ReadMessage so that message
            // is handled first; clearing firstMessage then makes every further pass read from the
            // queue until it is empty.
            while (firstMessage != null || (message=m_server.ReadMessage()) != null)
            {
                firstMessage = null;
                // Only NullReferenceException is caught here; it shows an error and returns, which
                // leaves remaining messages queued and skips the multi-packet send.
                try
                {
                    switch (message.MessageType)
                    {
                        // Error and latency update messages are read and dropped.
                        case NetIncomingMessageType.Error:
                            {
                                break;
                            }
                        case NetIncomingMessageType.ConnectionLatencyUpdated:
                            {
                                break;
                            }
                        case NetIncomingMessageType.DiscoveryRequest:
                            {
                                //Messages send before NetPeer.Start is called will get injected into the
                                //server net object. If we then start the server those messages will be
                                //thrown into the first request since the object is re-used
                                if (CheckSenderConnected(message.SenderConnection)) { break; }

                                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: NetIncomingMessageType.DiscoveryRequest - From " + message.SenderEndPoint.ToString());

                                NetMessage.Connection.DiscoveryRequest.Data data = NetMessage.Connection.DiscoveryRequest.Read(message);

                                // RefuseConnect is the default and stays the answer when joining
                                // is not allowed and no earlier check matched.
                                ServerResponse response = ServerResponse.RefuseConnect;
                                // Checks run in order: user count, ban list, kick timeout, then
                                // the join rules; a count other than 1 or 2 is answered as a
                                // version mismatch.
                                if (data.ConnectingUserCount < 1 || data.ConnectingUserCount > 2)
                                {
                                    response = ServerResponse.RefuseConnectVersionDiffer;
                                    ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Invalid DiscoveryRequest trying to connect (probably old SFD version) - refusing");
                                }
                                else if (BanList.IsBanned(message.SenderEndPoint.Address.ToString()))
                                {
                                    response = ServerResponse.RefuseConnect;
                                    ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Banned IP trying to connect - refusing");
                                }
                                else if (KickList.OnTimeout(message.SenderEndPoint.Address.ToString()))
                                {
                                    response = ServerResponse.RefuseConnectKicked;
                                    ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Kicked IP trying to connect - refusing");
                                }
                                else if (AllowJoin)
                                {
                                    // No occupied slots means the host has not joined yet, so only
                                    // a connection from the local machine may join at this point.
                                    if (GameInfo.OccupiedGameSlotsCount == 0) //First client
                                    {
                                        ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Only host is allowed to connect now");
                                        if (message.IsLocalHost())
                                        {
                                            response = ServerResponse.AllowConnect;
                                            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Host connecting, allow connect");
                                        }
                                        else
                                        {
                                            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Not the host connecting, refuse connect");
                                        }
                                    }
                                    else
                                    {
                                        // User joining as a spectator connection
                                        if (this.GameInfo.OpenGameSlotsCount >= data.ConnectingUserCount || data.AsSpectators)
                                        {
                                            response = ServerResponse.AllowConnect;
                                            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Open slot exist, allow connect if version is correct");
                                        }
                                        else
                                        {
                                            response = ServerResponse.RefuseConnectFullLobby;
                                            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Enough open slots do not exist, refuse connect");
                                        }
                                    }
                                    // Outside the lobby an allowed connect is answered as
                                    // SpectatorMode so the client joins the running game as an
                                    // observer.
                                    if(!this.WaitingInLobby && response == ServerResponse.AllowConnect)
                                    {
                                        response = ServerResponse.SpectatorMode;
                                    }
                                }
                                NetMessage.Connection.DiscoveryResponse.Data discoveryData = new NetMessage.Connection.DiscoveryResponse.Data(response, "Pre-Alpha v.1.10.2b");
                                // Discovery answers go back to the sender's endpoint as an
                                // unconnected message, since no connection exists yet.
                                m_server.SendDiscoveryResponse(NetMessage.Connection.DiscoveryResponse.Write(ref discoveryData, m_server.CreateMessage()), message.SenderEndPoint);
                                break;
                            }
                        case NetIncomingMessageType.StatusChanged:
                            {
                                // For StatusChanged messages the first byte is the new connection
                                // status.
                                NetConnectionStatus status = (NetConnectionStatus)message.ReadByte();
                                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: NetIncomingMessageType.StatusChanged - " + status.ToString());

                                NetConnection sender = message.SenderConnection;
                                if (status == NetConnectionStatus.Connected)
                                {
                                    // A missing tag marks a new connection; a tag already present
                                    // means this Connected status was seen before.
                                    if (message.SenderConnection.GameConnectionTag() == null)
                                    {
                                        ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Client connected");
                                        // The profiles come from the hail message sent with the
                                        // connect; they must cover every announced user and none
                                        // of them may be null, otherwise the connection is
                                        // dropped.
                                        NetMessage.Connection.ConnectRequest.Data connectRequestData = NetMessage.Connection.ConnectRequest.Read(sender.RemoteHailMessage);
                                        if (connectRequestData.ConnectingUserCount < 1 || connectRequestData.ConnectingUserCount > 2 || connectRequestData.UserProfiles == null || connectRequestData.UserProfiles.Count() < connectRequestData.ConnectingUserCount || connectRequestData.UserProfiles.Take(connectRequestData.ConnectingUserCount).Any(p => p == null))
                                        {
                                            sender.Disconnect("sbye");
                                            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Invalid connect request, disconnect client");
                                            break;
                                        }
                                        // The host is a local connection arriving while no slot is
                                        // occupied; a host arriving as spectator counts as
                                        // startup, which suppresses the join sound and join chat.
                                        Boolean isHost = sender.IsLocalHost() && GameInfo.OccupiedGameSlotsCount == 0;
                                        Boolean isStartup = isHost && connectRequestData.AsSpectators;
                                        List<GameSlot> emptyGameSlots = null;
                                        if (!connectRequestData.AsSpectators)
                                        {
                                            // Slots are only searched for players, and the search
                                            // may return fewer slots than requested.
                                            emptyGameSlots = FindOpenGameSlots(connectRequestData.ConnectingUserCount, GameInfo.EvenTeams);
                                        }
                                        // A player without a slot for every user is refused, and
                                        // so is any non-host while joining is closed.
                                        if ((!connectRequestData.AsSpectators && (emptyGameSlots.Count == 0 || emptyGameSlots.Count < connectRequestData.ConnectingUserCount)) || (!isHost && !AllowJoin))
                                        {
                                            sender.Disconnect("sbye");
                                            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: No open slots / or no drop-in, disconnect client");
                                        }
                                        else
                                        {
                                            if (this.CurrentState == ServerClientState.Loading)
                                            {
                                                // Joins during loading are refused with a reason key
                                                // the client can show.
                                                sender.Disconnect("connection.failed.serverBusyLoading");
                                                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: TODO: Players can't join during loading ATM, disconnect client");
                                            }
                                            else
                                            {
                                                if (!isStartup)
                                                {
                                                    SendMessage(MessageType.Sound, new NetMessage.Sound.Data("PlayerJoin", true, Vector2.Zero, 1f), sender);
                                                }

                                                // A player joining while there is no world or the
                                                // world is not a multiplayer game leads to a
                                                // game-over further down.
                                                Boolean searchForHost = (!connectRequestData.AsSpectators && (this.GameWorld == null || this.GameWorld.GameType != GameWorld.GameTypeEnum.MultiPlayer));

                                                GameUser[] gameUsers = new GameUser[connectRequestData.ConnectingUserCount];
                                                // The tag is created with the array before it is
                                                // filled; the loop below fills the same array, so
                                                // the tag sees every user.
                                                GameConnectionTag gct = new GameConnectionTag(gameUsers, sender);

                                                //NOTES: Store the identifier reference on the user connection to reference all users that belong to it
                                                sender.Tag = gct;
                                                        
                                                // Joining outside the lobby puts every user of this
                                                // connection into spectating.
                                                Boolean userSpectating = !WaitingInLobby;

                                                int[] userIdentifiers = new int[connectRequestData.ConnectingUserCount];
                                                for (int i = 0; i < connectRequestData.ConnectingUserCount; i++)
                                                {
                                                    GameSlot gameSlot = connectRequestData.AsSpectators ? null : emptyGameSlots[i];

                                                    // The first argument is the user's local index
                                                    // within this connection, the second a new
                                                    // server-wide identifier.
                                                    GameUser gameUser = new GameUser(i, GameUser.GetNextUserIdentifier());
                                                    gameUser.GameSlot = gameSlot;
                                                    gameUser.Profile = connectRequestData.UserProfiles[i];
                                                    // The unique name is picked after the profile is
                                                    // attached, and it changes the profile object read
                                                    // from the hail message.
                                                    gameUser.Profile.Name = this.GameInfo.GetUniqueNameForGameUser(gameUser);
                                                    gameUser.Profile.Updated = true;
                                                    gameUser.IsSpectator = connectRequestData.AsSpectators;
                                                    gameUser.Spectating = userSpectating;
                                                    gameUser.IsHost = isHost;
                                                    // Host and moderator rights both follow the host
                                                    // flag.
                                                    gameUser.IsModerator = isHost;
                                                    gameUser.SetGameConnectionTag(gct);

                                                    // Spectators have no slot; players take their slot
                                                    // here so it is marked occupied before any sync.
                                                    if (gameSlot != null)
                                                    {
                                                        gameSlot.CurrentState = GameSlot.State.Occupied;
                                                        gameSlot.GameUser = gameUser;
                                                    }

                                                    gameUsers[i] = gameUser;
                                                    this.GameInfo.GameUsers.Add(gameUser);
                                                    userIdentifiers[i] = gameUser.UserIdentifier;
                                                }

                                                // The tag is registered only once all its users
                                                // exist.
                                                m_activeGameConnectionTags.Add(gct);
                                                    
                                                if (isHost)
                                                {
                                                    String hostConnectedMessage = LanguageHelper.GetText("menu.lobby.connected");
                                                    ChatMessage.Show(hostConnectedMessage, Color.White);
                                                    // For public games the host's arrival updates the
                                                    // listed server settings right away, while other
                                                    // joins schedule an update with a 500f delay
                                                    // argument.
                                                    if (GameInfo.PublicGame)
                                                    {
                                                        UpdateGameServerSettings();
                                                    }
                                                }
                                                else if(GameInfo.PublicGame && AllowJoin)
                                                {
                                                    PerformNextGameServerSettings(500f);
                                                }

                                                // The new client learns the identifiers assigned to
                                                // its users, in the same order as its profiles.
                                                SendMessage(MessageType.ClientUserIdentifiers, userIdentifiers, null, sender);

                                                foreach (GameUser gameUser in gameUsers)
                                                {
                                                    String profileStatus = gameUser.GetProfileName() + (gameUser.IsSpectator ? " (Spectator)" : "");
                                                    ConsoleOutput.ShowMessage(ConsoleOutputType.Information, String.Format("Server: Player '{0}' joined - sending status updates", profileStatus));

                                                    // Each user's info, and its slot if it has one, is
                                                    // synced before the join chat is sent.
                                                    SyncGameUserInfo(gameUser);
                                                    if(gameUser.GameSlot != null)
                                                    {
                                                        SyncGameSlotInfo(gameUser.GameSlot);
                                                    }

                                                    String joinMessage = LanguageHelper.GetText("menu.lobby.newPlayerJoined", profileStatus);
                                                    // A slot on a team other than Independent switches
                                                    // to the team variant of the join text, passing the
                                                    // team as its integer value.
                                                    if (gameUser.GameSlot != null && gameUser.GameSlot.CurrentTeam != Team.Independent)
                                                    {
                                                        joinMessage = LanguageHelper.GetText("menu.lobby.newPlayerJoinedTeam", profileStatus, ((int)gameUser.GameSlot.CurrentTeam).ToString());
                                                    }

                                                    // The host's copy of the message also carries the
                                                    // joiner's IP address.
                                                    String joinMessageHost = joinMessage + String.Format(" {0}", LanguageHelper.GetText("menu.lobby.playerFrom", sender.RemoteEndPoint.Address.ToString()));

                                                    if (!isStartup)
                                                    {
                                                        Color joinMessageColor = gameUser.IsDedicatedPreview ? Constants.COLORS.SERVER_PREVIEW_CONNECTED : Constants.COLORS.PLAYER_CONNECTED;
                                                        // Every other connection with a tag and a first user
                                                        // gets the chat line; the host's connection gets the
                                                        // version with the address.
                                                        foreach (NetConnection client in m_server.Connections)
                                                        {
                                                            if (client.RemoteUniqueIdentifier != sender.RemoteUniqueIdentifier)
                                                            {
                                                                GameConnectionTag clientGct = client.GameConnectionTag();
                                                                GameUser clientUser = clientGct != null ? clientGct.FirstGameUser : null;
                                                                if (clientUser != null)
                                                                {
                                                                    SendMessage(MessageType.ChatMessageSuppressDSForm, new NetMessage.ChatMessage.Data((clientUser != null && clientUser.IsHost) ? joinMessageHost : joinMessage, joinMessageColor), null, client);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                                // After the per-user syncs the new client receives
                                                // the full game info.
                                                SyncAllGameInfo(sender);

                                                if(Constants.HOST_GAME_KICK_MAX_PING_ENABLED)
                                                {
                                                    SendMessage(MessageType.ChatMessage, new NetMessage.ChatMessage.Data(String.Format("Max ping is set to {0} on this server", Constants.HOST_GAME_KICK_MAX_PING_VALUE), Constants.COLORS.PLAYER_CONNECTED), null, sender);
                                                }

                                                //User joining game
                                                if (userSpectating)
                                                {
                                                    // A client joining mid-game is sent the map
                                                    // identity, the world data and the number of objects
                                                    // to fetch, the queue is flushed at once, and the
                                                    // load status is broadcast.
                                                    ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Player joined as spectator - sending additional information");

                                                    SendMessage(MessageType.Signal, new NetMessage.Signal.Data(NetMessage.Signal.Type.LoadSignalSpectatorMode, this.GameInfo.CurrentMapInfo.Guid), null, sender);
                                                    SendMessage(MessageType.GameWorldInformation, this.GameWorld, null, sender);
                                                    // The loading counters on the tag start at zero
                                                    // progress against the world's handled new objects,
                                                    // with the receive time reset for later loading
                                                    // messages.
                                                    gct.LoadingObjectTotalCount = this.GameWorld.NewObjectsCollection.HandledNewObjects.Count;
                                                    gct.LoadingProgress = 0;
                                                    gct.LastLoadingMessageReceived = DateTime.Now;
                                                    SendMessage(MessageType.Signal, new NetMessage.Signal.Data(NetMessage.Signal.Type.LoadBeginFetchingDataSignal, gct.LoadingObjectTotalCount), null, sender);
                                                    m_server.FlushSendQueue();

                                                    SendLoadStatus(true);
                                                }

                                                // Does a new host need to be chosen? (Only lobby should try to change this if we are rather loading)
                                                if (searchForHost)
                                                {
                                                    // Ending the current game gives the new player a
                                                    // chance to join the next round.
                                                    if (this.GameWorld != null)
                                                    {
                                                        this.GameWorld.SetGameOver(SFD.GameWorld.GameOverReason.Default);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Repeated Connected status for a tagged connection
                                        // changes nothing.
                                        ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Client already connected");
                                    }
                                }
                                else if (status == NetConnectionStatus.Disconnected)
                                {
                                    GameConnectionTag gct = sender.GameConnectionTag();
                                    // A disconnect without a tag cannot be matched to users, so
                                    // all connections are resynced instead.
                                    if (gct == null)
                                    {
                                        ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Unknown player disconnected, resyncing");
                                        ResyncConnections();
                                    }
                                    else
                                    {
                                        GameUser gctFirstGameUser = gct.FirstGameUser;
                                        // A local-host connection whose first user is a spectator
                                        // leaves without any leave message being sent.
                                        Boolean disposePreview = sender.IsLocalHost() && gctFirstGameUser != null && gctFirstGameUser.IsSpectator;

                                        foreach(GameUser connectionGameUser in gct.GameUsers)
                                        {
                                            // Each user's movement master count is removed so no
                                            // entry remains for a gone identifier.
                                            ClientMovementMasterCounts.RemoveClientMovementMasterCount(connectionGameUser.UserIdentifier);
                                        }

                                        //Remove references to this user in vote data in case we are in the lobby
                                        RemoveUserFromVotes(sender.RemoteUniqueIdentifier);

                                        // In the lobby a leave sound is played; during a game
                                        // every player of the connection is killed.
                                        if (WaitingInLobby)
                                        {
                                            SendMessage(MessageType.Sound, new NetMessage.Sound.Data("lobby_player_leave", true, Vector2.Zero, 1f), sender);
                                        }
                                        else if (this.CurrentState == ServerClientState.Game)
                                        {
                                            foreach (GameUser gameUser in gct.GameUsers)
                                            {
                                                Player player = this.GameWorld.GetPlayerByUserIdentifier(gameUser.UserIdentifier);
                                                if (player != null)
                                                {
                                                    player.Kill();
                                                }
                                            }
                                        }

                                        Color playerLeftMessageColor = Constants.COLORS.PLAYER_DISCONNECTED;

                                        Int32 type = 0;
                                        String msg;
                                        // A disconnect reason equal to "cbyeF" counts as leaving
                                        // the game (type 1, other color); anything else, including
                                        // no readable reason, counts as a lost connection (type
                                        // 0).
                                        if (message.ReadString(out msg) && msg == "cbyeF")
                                        {
                                            type = 1;
                                            playerLeftMessageColor = Constants.COLORS.PLAYER_LEFT_GAME;
                                        }

                                        ConsoleOutput.ShowMessage(ConsoleOutputType.Information, String.Format("Server: Client disconnected type: {0})", type));
                                        
                                        if(gct == null)
                                        {
                                            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, String.Format("Server: Unknown player disconnected type: {0}, resyncing", type));
                                            ResyncConnections();
                                        }
                                        else
                                        {
                                            foreach (GameUser gameUser in gct.GameUsers)
                                            {
                                                // The leave text key follows the type, and the
                                                // host's copy adds the remote address, or "?" when
                                                // the endpoint is null.
                                                String playerDCMessage = LanguageHelper.GetText(type == 0 ? "menu.lobby.playerConnectionLost" : "menu.lobby.playerLeftGame", gameUser.GetProfileName() + (gameUser.IsSpectator ? " (Spectator)" : ""));
                                                String playerDCMessage2 = playerDCMessage;
                                                String playerDCMessageHost = LanguageHelper.GetText(type == 0 ? "menu.lobby.playerConnectionLost" : "menu.lobby.playerLeftGame", gameUser.GetProfileName() + (gameUser.IsSpectator ? " (Spectator)" : "") + " " + LanguageHelper.GetText("menu.lobby.playerFrom", sender.RemoteEndPoint != null ? sender.RemoteEndPoint.Address.ToString() : "?"));
                                                if (!disposePreview)
                                                {
                                                    foreach (NetConnection client in m_server.Connections)
                                                    {
                                                        if (client.RemoteUniqueIdentifier != sender.RemoteUniqueIdentifier)
                                                        {
                                                            GameConnectionTag clientGct = client.GameConnectionTag();
                                                            GameUser clientUser = clientGct != null ? clientGct.FirstGameUser : null;
                                                            if (clientUser != null)
                                                            {
                                                                SendMessage(MessageType.ChatMessageSuppressDSForm, new NetMessage.ChatMessage.Data((clientUser != null && clientUser.IsHost) ? playerDCMessageHost : playerDCMessage2, playerLeftMessageColor), null, client);
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            // Disposal comes after the messages, which still read
                                            // the users' profile names.
                                            DisposeGameConnection(gct);

                                            if(GameInfo.PublicGame)
                                            {
                                                // Public games schedule a settings update with the
                                                // same 500f delay argument as on join.
                                                PerformNextGameServerSettings(500f);
                                            }
                                        }
                                    }

                                    // Update game status after user connect status changes (e.g. drop-in and leave game)
                                    if (this.CurrentState == ServerClientState.Game)
                                    {
                                        // After a disconnect during a game, the game-over status
                                        // is checked again because the remaining players may have
                                        // changed the outcome.
                                        UpdateGameOverStatus();
                                    }
                                }
                                break;
                            }
                        case NetIncomingMessageType.UnconnectedData:
                            {
                                String output;
                                // A message with no readable string is dropped; otherwise the same
                                // string is echoed back to the sender endpoint.
                                if (!message.ReadString(out output)) { break; }
                                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: SFD PING request - " + message.SenderEndPoint.Address.ToString());

                                NetOutgoingMessage response = m_server.CreateMessage(output);
                                m_server.SendUnconnectedMessage(response, message.SenderEndPoint);
                                break;
                            }
                        case NetIncomingMessageType.Data:
                            {
                                // Game data is only read from fully connected senders.
                                if (message.SenderConnection.Status == NetConnectionStatus.Connected)
                                {
                                    NetMessage.MessageData data = NetMessage.ReadDataType(message);
                                    // Data stamped with the current game number, or judged valid
                                    // for it, is handled; anything else is logged and dropped.
                                    if (data.GameNumber == m_server.GameNumber || data.IsValid(m_server.GameNumber))
                                    {
                                        try
                                        {
                                            // A failure in one message is logged and swallowed so
                                            // the rest of the queue is still drained.
                                            HandleDataMessage(data, message);
                                        }
                                        catch (Exception)
                                        {
                                            ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Server: Failed to handle data message.");
                                        }
                                    }
                                    else
                                    {
                                        ConsoleOutput.ShowMessage(ConsoleOutputType.Information, String.Format("Server: Ignoring invalid data packet from client - {0}", data.MessageType.ToString()));
                                    }
                                }
                                break;
                            }
                    }
                }
                catch (NullReferenceException ex)
                {
                    Program.ShowError(ex, String.Format("Error: Bad read for server. {0}", (message == null) ? ("null msg") : message.MessageType.ToString()));
                    return;
                }
            }
            // The multi-packet is sent only when the caller asks: readRun does, while updateRun
            // sends its own after updating the world.
            if (this.GameWorld != null)
            {
                if (sendMultiPacket)
                {
                    this.GameWorld.SendMultiPacket();
                }
            }
        }

        /// <summary>
        /// The update function that updates the game world
        /// and sends the updates to the clients
        /// </summary>
        /// <param name="ms">The number of milliseconds that passed since last update (equals NetData.Interval in most cases)</param>
        /// <param name="totalMs">If multiple updates are run in one cycle, this is the passed milliseconds included the multiple updates so far</param>
        /// <param name="isLast">True if it is the last update of the batch</param>
        /// <param name="isFirst">True if it is the first update of the batch</param>
        private void updateRun(float ms,float totalMs,bool isLast,bool isFirst)
        {
            try
            {
                // No server means nothing to read or send on this tick.
                if (m_server == null)
                {
                    return;
                }

                // Incoming messages are drained first so the world update sees the latest client
                // input; false defers the multi-packet to the send block.
                DoReadRun(null, false);

                if (this.CurrentState == ServerClientState.Game)
                {
                    //Update type determines what is sent, we do this because we don't want to send static information
                    UpdateType updateType = UpdateType.OnlyRequired;
                    // A full update goes out on the last step of a batch at most every 100 ms;
                    // e.g. at now 10.05 with the next time 10.0 it sends All and sets 10.15, and a
                    // last step at 10.12 then sends only required data.
                    if (isLast)
                    {
                        double now = NetTime.Now;
                        if (now > m_nextSendUpdates)
                        {
                            m_nextSendUpdates = now + 0.100;
                            updateType = UpdateType.All;
                        }
                    }

                    try
                    {
                        //NOTES: Separated client and server update functions so that client/server logic only can be made on a specific side build
                        UpdateWorld(ms, totalMs, isLast, isFirst);

                        #region SENDING
                        //Obtains the data sent from the world to the local client via. Data Pool (This step is required for a server to fetch the data)
                        //NOTES: Server only has one update step instead of two, so all three steps has to be placed in one addon type
                        if (isLast)
                        {
                            // All state sends run before SendMultiPacket so their data goes out in
                            // that packet.
                            SendSpawnInformation(updateType);
                            SendProjectileStatusUpdates(updateType);
                            SendPlayerStatusUpdates(updateType);
                            SendObjectStatusUpdates(updateType);
                            SendSlowmotionStatusUpdates(updateType);
                            SendFireStatusUpdates(updateType);
                            this.GameWorld.SendObjectPropertyValues();
                            this.GameWorld.SendMultiPacket();

                            // Flushes when more than 15 ms have passed, sharing the timestamp with
                            // readRun's 12 ms check.
                            if (DateTime.Now.Subtract(m_lastNetFlushTime).TotalMilliseconds > 15.0)
                            {
                                m_server.FlushSendQueue();
                                m_lastNetFlushTime = DateTime.Now;
                            }
                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // A failure while updating or sending shows the error and ends this tick.
                        Program.ShowError(ex, "Error: Server update failed\r\n" + ex.ToString());
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // An aborted thread is logged as information instead of showing an error.
                if (ex is ThreadAbortException)
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Closing updateThread");
                }
                else
                {
                    Program.ShowError(ex, "Error: Server update failure\r\n" + ex.ToString());
                }
            }
        }
    }
}
