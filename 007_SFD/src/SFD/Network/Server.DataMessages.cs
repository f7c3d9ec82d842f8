/*
 * Handles data messages arriving from connected clients, relays chat, and schedules map restarts
 * on the server. HandleDataMessage branches on the message type read earlier: signals drive the
 * move from lobby to fight, loading readiness, object-packet streaming and end-of-match votes,
 * while in-game input and status messages change only players that GetPlayerFromDataMessage
 * confirms the sending connection owns. Many branches compare messageData.GameNumber with
 * m_server.GameNumber, which SetNextGameNumber advances on each restart, so messages from an
 * earlier round are dropped. InitiateMapRestart arms a one-shot timer whose handler, under
 * ServerUpdateLockObject, switches to Loading, adjusts and resyncs teams, advances the game
 * number, sends LoadSignal and calls Load to start the loading thread.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using SFD.Effects;
using Box2D.XNA;
using SFD.States;
using System.Threading;
using System.Timers;

namespace SFD
{
    public partial class Server : ClientServerBase
    {
        /// <summary>
        /// Sends a message to all client instances on the same team using the client's game slot team index
        /// </summary>
        /// <param name="senderGameUser">THe GameUser sending the message</param>
        /// <param name="dataToSend">A chat message to send including team message header info</param>
        private void SendClientTeamMessage(GameUser senderGameUser, NetMessage.ChatMessage.Data dataToSend)
        {
            // Walks every game slot and sends only to occupied slots whose team equals the
            // sender's GameSlotTeam; nothing here skips the sender, so a sender whose slot matches
            // receives the message too.
            for (int i = 0; i < GameInfo.GameSlots.Length; i++)
            {
                if (GameInfo.GameSlots[i].CurrentState == GameSlot.State.Occupied && GameInfo.GameSlots[i].CurrentTeam == senderGameUser.GameSlotTeam) //Compare client team with game slot team
                {
                    // An occupied slot is not taken as proof that a GameUser is set, so null is
                    // checked before use.
                    GameUser gu = GameInfo.GameSlots[i].GameUser;
                    if (gu != null)
                    {
                        GameConnectionTag conTag = gu.GetGameConnectionTag();
                        // A user with no connection tag, or a tag with no NetConnection, is
                        // skipped without any error.
                        NetConnection con = conTag != null ? conTag.NetConnection : null;

                        if (con != null)
                        {
                            // A new outgoing message is created and written for each recipient
                            // instead of one message being shared across sends.
                            NetOutgoingMessage outMessage = NetMessage.ChatMessage.Write(ref dataToSend, this.m_server.CreateMessage());
                            // Uses ReliableOrdered on channel 1, the same method and channel as
                            // SendClientChatMessageToAll, so all chat leaves on one ordered
                            // channel.
                            this.m_server.SendMessage(outMessage, con, NetDeliveryMethod.ReliableOrdered, 1);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Sends a message to all client instances
        /// Does not confirm whether this player's language can show the chars
        /// You need to check whether the messages can be displayed by the client yourself
        /// </summary>
        /// <param name="senderGameUser">The GameUser sending the message</param>
        /// <param name="plainText">The message in plainText</param>
        /// <param name="c">Color of the message</param>
        private void SendClientChatMessageToAll(GameUser senderGameUser, String plainText, Color c)
        {
            //Send message to all clients
            NetMessage.ChatMessage.Data data = new NetMessage.ChatMessage.Data(plainText, c);
            // One message is built once for the broadcast instead of one per connection.
            NetOutgoingMessage outMessage = NetMessage.ChatMessage.Write(ref data, this.m_server.CreateMessage());
            // The null passed as SendToAll's except argument excludes no connection, so the sender
            // receives their own message back.
            m_server.SendToAll(outMessage, null, NetDeliveryMethod.ReliableOrdered, 1);
        }

        /// <summary>
        /// Handles client data messages that require game time synchronization. All NetIncomingMessage processing happen directly after each step.
        /// </summary>
        /// <param name="messageData"></param>
        /// <param name="msg"></param>
        private void HandleDataMessage(NetMessage.MessageData messageData, NetIncomingMessage msg)
        {
            // The type was already read from msg by the caller; each branch reads the rest of its
            // own fields from msg, so an inner MultiPacket message must be handled in order.
            switch (messageData.MessageType)
            {
                case MessageType.Ping:                
                    // Ping.Read returns true for a response and false for a request; a response
                    // resets the sender's PingCount to 0.
                    if (NetMessage.Ping.Read(msg) == true)  //Ping Response received
                    {
                        GameConnectionTag gctag = msg.GameConnectionTag();
                        if (gctag != null)
                        {
                            gctag.PingCount = 0;
                        }
                    }
                    else                                    //Ping Request received
                    {
                        // A request is answered with a response (true) sent straight back to the
                        // sender, using the delivery method and channel defined for Ping.
                        m_server.SendMessage(NetMessage.Ping.Write(true, m_server.CreateMessage()), msg.SenderConnection, NetMessage.Ping.Delivery.Method, NetMessage.Ping.Delivery.Channel);
                    }
                    break;
                case MessageType.Signal:                                                                                
                    {
                        // The signal is logged before it is acted on, so every received signal
                        // appears in the console, including ones the branches below then ignore.
                        NetMessage.Signal.Data signal = NetMessage.Signal.Read(msg);                                    //Read incomming signal message data
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Receiving signal " + signal.Signal.ToString()); 
                        switch (signal.Signal)
                        {
                            case NetMessage.Signal.Type.FightSignal:
                                // FightSignal leads straight to LeaveLobbyStartFight with no state
                                // or game-number check in this branch.
                                LeaveLobbyStartFight();
                                break;
                            case NetMessage.Signal.Type.LoadSignal:
                                //Should never be received by server
                                break;
                            case NetMessage.Signal.Type.ReadySignal:
                                // A ReadySignal counts only if its game number matches the
                                // server's; outside the Loading state it is logged as unexpected
                                // and nothing changes.
                                if (messageData.GameNumber == m_server.GameNumber)
                                {
                                    if (CurrentState == ServerClientState.Loading)
                                    {
                                        GameConnectionTag gctag = msg.GameConnectionTag();
                                        // Marks the whole connection ready, not a single player;
                                        // the name logged is that of the connection's first game
                                        // user.
                                        gctag.IsReady = true;

                                        ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Player '" + gctag.GetFirstGameUserProfileName() + "' is ready!");
                                    }
                                    else
                                    {
                                        ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "#Server: Received unexpected ReadySignal");
                                    }
                                }
                                break;
                            case NetMessage.Signal.Type.ReadySignalSpectatorMode:
                                // For a spectator that finished loading the current game, the
                                // player status and game timer are pushed to that one connection
                                // only.
                                if (messageData.GameNumber == m_server.GameNumber)
                                {
                                    SyncPlayerStatusToSpectator(msg.SenderConnection);
                                    SyncGameTimerToConnection(msg.SenderConnection);
                                }
                                break;
                            case NetMessage.Signal.Type.LoadRequestDataPacketSignal:
                                // A request for an earlier game number returns at once, leaving
                                // the loading tag untouched.
                                if (messageData.GameNumber != m_server.GameNumber) return;
                               
                                if (GameWorld != null)
                                {
                                    GameConnectionTag gctag = msg.GameConnectionTag();
                                    // Refreshed on every accepted request so the connection's last
                                    // loading activity is known.
                                    gctag.LastLoadingMessageReceived = DateTime.Now;

                                    int firstRequestedObjectIndex = (int)signal.Object;
                                    // The client sends the first object index it still needs; a
                                    // negative index is clamped to 0, e.g. -1 becomes 0 and 250
                                    // stays 250.
                                    int firstNoneSentObjectIndex = firstRequestedObjectIndex < 0 ? 0 : firstRequestedObjectIndex;
                                    
                                    // Caps the range by both the objects handled so far and the
                                    // total this connection must load, e.g. 300 handled and a
                                    // total of 500 gives 300.
                                    int totalObjectCount = Math.Min(GameWorld.NewObjectsCollection.HandledNewObjects.Count, gctag.LoadingObjectTotalCount);
                                    int lastSentObjectIndex;
                                    // Write packs objects starting at firstNoneSentObjectIndex up
                                    // to totalObjectCount and returns through the out value the
                                    // index where it stopped.
                                    NetOutgoingMessage outMsg = NetMessage.ObjectLoadPacket.Write(GameWorld.NewObjectsCollection.HandledNewObjects, firstNoneSentObjectIndex, totalObjectCount, out lastSentObjectIndex, m_server.CreateMessage());
                                    // Progress is a fraction of the connection's total, e.g. 250
                                    // of 500 objects gives 0.5.
                                    gctag.LoadingProgress = (float)lastSentObjectIndex / (float)gctag.LoadingObjectTotalCount;

                                    //Send the package
                                    m_server.SendMessage(outMsg, msg.SenderConnection, NetMessage.ObjectLoadPacket.Delivery.Method, NetMessage.ObjectLoadPacket.Delivery.Channel);
                                    // SendLoadStatus receives true only when this packet reached
                                    // the connection's full object total, e.g. 500 of 500.
                                    SendLoadStatus(lastSentObjectIndex == gctag.LoadingObjectTotalCount);
                                    // Flushing pushes the packet out now instead of leaving it in
                                    // Lidgren's queue until the next regular send.
                                    m_server.FlushSendQueue();
                                }
                                else
                                {
                                    ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "#Server: Received unexpected LoadBeginFetchingDataSignal while GameWorld is null");
                                }
                                break;
                            case NetMessage.Signal.Type.LoadRequestDataPacketNrSignal:
                                // This variant asks for a prebuilt package by number from NODs
                                // instead of by object index.
                                if (messageData.GameNumber != m_server.GameNumber) return;

                                if (GameWorld != null)
                                {
                                    GameConnectionTag gctag = msg.GameConnectionTag();
                                    gctag.LastLoadingMessageReceived = DateTime.Now;

                                    // The signal's object is cast to a pair of ints; only ItemA,
                                    // the package number, is used here.
                                    Pair<int, int> reqData = (Pair<int, int>)signal.Object;
                                    int reqPacketNr = reqData.ItemA;

                                    int totalObjectCount = Math.Min(GameWorld.NewObjectsCollection.HandledNewObjects.Count, gctag.LoadingObjectTotalCount);

                                    // A package number past the end of NODs is ignored without a
                                    // reply.
                                    if (reqPacketNr >= GameWorld.NewObjectsCollection.NODs.Count) return;

                                    PackageNOD nod = GameWorld.NewObjectsCollection.NODs[reqPacketNr];
                                    // A package whose start lies at or beyond the capped count is
                                    // not sent yet, e.g. StartIndex 400 with only 300 handled
                                    // objects returns here.
                                    if (nod.StartIndex >= totalObjectCount) return;

                                    int lastSentObjectIndex;
                                    // Writes the chosen package, limited to totalObjectCount, and
                                    // reports the last object index sent for the progress figure
                                    // below.
                                    NetOutgoingMessage outMsg = NetMessage.ObjectLoadPacket.Write(nod, totalObjectCount, out lastSentObjectIndex, m_server.CreateMessage());

                                    gctag.LoadingProgress = (float)lastSentObjectIndex / (float)gctag.LoadingObjectTotalCount;

                                    //Send the package
                                    m_server.SendMessage(outMsg, msg.SenderConnection, NetMessage.ObjectLoadPacket.Delivery.Method, NetMessage.ObjectLoadPacket.Delivery.Channel);
                                    SendLoadStatus(lastSentObjectIndex == gctag.LoadingObjectTotalCount);
                                    m_server.FlushSendQueue();
                                }
                                else
                                {
                                    ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "#Server: Received unexpected LoadBeginFetchingDataSignal while GameWorld is null");
                                }
                                break;
                            case NetMessage.Signal.Type.GameOverReadySignal:
                                // A vote for the next match counts only while in Game, for the
                                // current game number, after the match is over and the game-over
                                // signal has gone out.
                                if (CurrentState == ServerClientState.Game && messageData.GameNumber == m_server.GameNumber && GameWorld.GameOverData.IsOver && GameWorld.GameOverSignalSent)
                                {
                                    GameConnectionTag tag = msg.GameConnectionTag();
                                    tag.IsReady = true;

                                    ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Server: Player '" + tag.GetFirstGameUserProfileName() + "' voted to start next match");
                                    // Each accepted vote re-evaluates the game-over status, so the
                                    // last ready connection can trigger what follows.
                                    UpdateGameOverStatus();
                                }
                                break;
                            default:
                                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Server: Recieved unhandled signal message of type '" + signal.Signal.ToString() + "'");
                                // Any unknown signal is logged and then thrown; inside a
                                // MultiPacket the exception is caught by that loop, otherwise it
                                // leaves HandleDataMessage.
                                throw new NotSupportedException("Error: Server recieved unhandled signal message of type '" + signal.Signal.ToString() + "'");
                        }
                    }
                    break;
                case MessageType.GameInfo_GameSlotChange:
                    // Slot changes are accepted in Lobby, Game or Loading, and only when the
                    // sending connection's first game user is the host.
                    if (CurrentState == ServerClientState.Lobby || CurrentState == ServerClientState.Game || CurrentState == ServerClientState.Loading)
                    {
                        GameConnectionTag gctag = msg.SenderConnection.GameConnectionTag();
                        GameUser firstGameUser = gctag != null ? gctag.FirstGameUser : null;
                        if (firstGameUser != null && firstGameUser.IsHost)
                        {
                            // The slot change data is read only when the sender passes the host
                            // check.
                            ChangeConnectionSlot(firstGameUser, NetMessage.GameInfo.GameSlotChange.Read(msg));
                        }
                    }
                    break;
                case MessageType.ChatMessage:
                    {
                        // The message text is read before the sender is checked, so its bytes are
                        // consumed even when the message is then dropped.
                        String message = NetMessage.ChatMessage.Read(msg).Message;

                        GameConnectionTag gctag = msg.SenderConnection.GameConnectionTag();
                        GameUser user = gctag != null ? gctag.FirstGameUser : null;
                        if (user == null) return;

                        // When HandleChatMessage returns false, only the sender is told, through a
                        // ChatMessageRejectedAsSpam signal with no data object.
                        if (HandleChatMessage(user, message) == false)
                        {
                            SendMessage(MessageType.Signal, new NetMessage.Signal.Data(NetMessage.Signal.Type.ChatMessageRejectedAsSpam, null), null, msg.SenderConnection);
                        }
                    }
                    break;
                case MessageType.MultiPacket:
                    // Bundled messages are handled only in Game; in any other state the packet's
                    // contents are not read at all.
                    if (CurrentState == ServerClientState.Game)
                    {
                        // Reads the type of the first embedded message; a None type ends the
                        // bundle.
                        NetMessage.MessageData msgData = NetMessage.ReadDataType(msg);
                        while (msgData.MessageType != MessageType.None)
                        {
                            try
                            {
                                // Recurses with the same msg, so each inner handler reads its own
                                // fields from the shared read position; a return inside an inner
                                // handler exits only that nested call, and the loop continues with
                                // the next type.
                                HandleDataMessage(msgData, msg);
                            
                                msgData = NetMessage.ReadDataType(msg);
                            }
                            catch (Exception e)
                            {
                                // The first exception from an inner message is logged and ends the
                                // loop, so the remaining embedded messages of this packet are not
                                // handled.
                                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "MultiPacket error at '" + messageData.MessageType.ToString() + "'\r\n" + e.ToString());
                                break;
                            }
                        }
                    }
                    break;
                case MessageType.PlayerVirtualKBUpdate:
                    {
                        // A full keyboard snapshot; there is no state check, but the player must
                        // be owned by the sender with input enabled and the snapshot must be newer
                        // by MessageIsNewer.
                        NetMessage.PlayerKeyboardUpdate.Data data = NetMessage.PlayerKeyboardUpdate.Read(msg);
                        Player player = GetPlayerFromDataMessage(data.PlayerID, msg, true);
                        if (player == null || player.VirtualKeyboard.MessageIsNewer(data.MessageCount, true) == false)
                        {
                            return;
                        }

                        // Chat state and aim angle are taken from the snapshot before the keys are
                        // applied.
                        player.ChatActive = data.ChatActive;
                        player.AimAngle = data.AimAngle;

                        // The loop length comes from the player's own KeysPressed array, and
                        // data.KeysPressed and data.KeysSuppressed are read with the same index,
                        // so each must be at least that long.
                        for (int i = 0; i < player.VirtualKeyboard.KeysPressed.Length; i++)
                        {
                            // Each key goes through HandlePlayerKeyUpdate with ByRules input, so
                            // the same input path handles a key whether it is pressed or released.
                            player.HandlePlayerKeyUpdate(i, data.KeysPressed[i], Player.PlayerInputType.ByRules, data.KeysSuppressed[i]);
                        }

                        player.VirtualKeyboard.MovementFlipped = data.MovementFlipped;
                        player.VirtualKeyboard.MovementKeyFlipped = data.MovementKeyFlipped;
                        // Called after both flip flags are stored so the check sees the values
                        // from this snapshot.
                        player.VirtualKeyboard.CheckFlippedMovemet();
                    }
                    break;
                case MessageType.PlayerKeyEventUpdate: // key_down + key_up 
                    {
                        // Single key events are ignored outside Game and, unlike the keyboard
                        // snapshot, are applied with no message count check.
                        if (CurrentState != ServerClientState.Game)
                        {
                            return;
                        }

                        NetMessage.PlayerKeyEventUpdate.Data data = NetMessage.PlayerKeyEventUpdate.Read(msg);
                        Player player = GetPlayerFromDataMessage(data.PlayerID, msg, true);
                        if (player != null)
                        {
                            player.AimAngle = data.AimAngle;
                            // Every event other than Released counts as the key being pressed.
                            player.HandlePlayerKeyUpdate(data.VirtualKey, data.KeyEvent != VIRTUAL_KEY_EVENT.Released, Player.PlayerInputType.ByRules, data.VirtualKeySuppressed);
                            player.VirtualKeyboard.CheckFlippedMovemet();
                        }
                    }
                    break;
                case MessageType.ManualAimStatus: // Player is manually aiming (also used to stop manual aiming at fast speeds etc.)
                    {
                        // Manual aim updates are ignored outside Game and dropped unless newer
                        // than the last aim message for that player.
                        if (CurrentState != ServerClientState.Game)
                        {
                            return;
                        }

                        NetMessage.ManualAimStatus.Data data = NetMessage.ManualAimStatus.Read(msg);
                        Player player = GetPlayerFromDataMessage(data.PlayerID, msg, true);
                        if (player == null || player.AimMessageCount.MessageIsNewer(data.MessageCount, true) == false)
                        {
                            return;
                        }
                        
                        // Speeds at or below 0.00495 in magnitude count as no movement, e.g. 0.003
                        // is treated as 0 while 0.006 is kept.
                        bool aimSpeedChangedEnoughForImportantUpdate = Math.Abs(data.AimSpeed) > 0.00495f;
                        // The angle change is measured against the old AimAngle, so it must be
                        // computed before the assignment below overwrites it; a change of 0.0005
                        // is not enough, 0.002 is.
                        bool aimAngleChangedEnoughForImportantUpdate = Math.Abs(data.AimAngle - player.AimAngle) > 0.001f;

                        player.AimAngle = data.AimAngle;
                        player.AimSpeed = aimSpeedChangedEnoughForImportantUpdate ? data.AimSpeed : 0;

                        // Only a real aim speed or an angle change above 0.001 raises
                        // ImportantUpdate; small drift is stored without flagging it.
                        if (aimSpeedChangedEnoughForImportantUpdate || aimAngleChangedEnoughForImportantUpdate)
                        {
                            player.ImportantUpdate = true;
                        }
                    }
                    break;
                case MessageType.ClientAction: // Character actions
                    {
                        if (CurrentState != ServerClientState.Game)
                        {
                            return;
                        }

                        NetMessage.ClientAction.Data data = NetMessage.ClientAction.Read(msg);
                        // Actions are accepted for an owned player even while input is disabled,
                        // because inputMustBeEnabled is false here.
                        Player player = GetPlayerFromDataMessage(data.PlayerID, msg, false);
                        if (player != null)
                        {
                            player.HandleClientAction(data.Action);
                        }
                    }
                    break;

                case MessageType.PlayerClientWorldUpdate:
                    {
                        if (CurrentState != ServerClientState.Game)
                        {
                            return;
                        }
                        // The client's full movement status and position for one player, accepted
                        // only in Game.
                        NetMessage.PlayerClientWorldUpdate.Data data = NetMessage.PlayerClientWorldUpdate.Read(msg);
                        Player player = GetPlayerFromDataMessage(data.PlayerID, msg, true);
                        // Tracks whether PositionData was handed to GameWorld; if it was not, it
                        // is flagged free at the end of this case.
                        bool positionDataUpdated = false;

                        // A stale or duplicate message by ClientDataNetMessageCount skips all
                        // processing, and its position data goes straight to the free step below.
                        if (player != null && player.ClientDataNetMessageCount.MessageIsNewer(data.MessageCount, true))
                        {
                            // The client's movement master sequence is compared per
                            // UserIdentifier: Older rejects the client's status, while Newer or
                            // Wrap also lets status through when the server player's action is
                            // Disabled.
                            ServerClientMovementMasterCount.MessageStatusType movementMasterStatus = ClientMovementMasterCounts.MovementMasterSequenceIsNewer(player.UserIdentifier, data.ClientMovementMasterSequenceCount, true);

                            bool movementMasterMessageOrderValid = movementMasterStatus != ServerClientMovementMasterCount.MessageStatusType.Older;
                            bool movementMasterMessageWrappedNewer = movementMasterStatus == ServerClientMovementMasterCount.MessageStatusType.Newer || movementMasterStatus == ServerClientMovementMasterCount.MessageStatusType.Wrap;

                            // States[17] is read only when the array is long enough; the other
                            // state indexes used below are read without such a check.
                            if (data.StatusData.States != null && data.StatusData.States.Length > 17)
                            {
                                player.ClimbingClient = data.StatusData.States[17];
                            }

                            bool importantStatesUpdated = false;
                            bool setClientStatus = false;
                            // The client's status is taken only for a living player with input
                            // enabled that is neither caught by nor holding another player, both
                            // IDs being 0.
                            if (player.IsDead == false && player.IsInputEnabled == true && player.CaughtByPlayerID == 0 && player.HoldingPlayerID == 0)
                            {
                                if (movementMasterMessageOrderValid)
                                {
                                    // When the server player's action is Disabled, the client's
                                    // status is accepted only on a Newer or Wrap sequence.
                                    setClientStatus = player.CurrentAction != PlayerAction.Disabled || movementMasterMessageWrappedNewer;

                                    //Cannot perform actions while staggering
                                    if (player.Staggering == false && data.StatusData.States[12] == true)
                                    {
                                        // When the client sets States[12] while the server player
                                        // is not Staggering, the client's whole status is
                                        // rejected.
                                        setClientStatus = false;
                                    }

                                    // For these attack, block, aim and draw actions the client's
                                    // facing is taken even if the status below ends up rejected.
                                    if (player.CurrentAction != PlayerAction.Disabled &&
                                        (data.StatusData.PlayerAction == PlayerAction.MeleeAttack1 ||
                                         data.StatusData.PlayerAction == PlayerAction.MeleeAttack2 ||
                                         data.StatusData.PlayerAction == PlayerAction.MeleeAttack3 ||
                                         data.StatusData.PlayerAction == PlayerAction.Kick ||
                                         data.StatusData.PlayerAction == PlayerAction.Block ||
                                         data.StatusData.PlayerAction == PlayerAction.ManualAim ||
                                         data.StatusData.PlayerAction == PlayerAction.DrawWeapon))
                                    {
                                        player.LastDirectionX = data.StatusData.LastDirectionX;
                                    }
                                }
                                else
                                {
                                    setClientStatus = false;
                                }

                                if (setClientStatus)
                                {
                                    // PlayerSameMovement is computed before Movement is
                                    // overwritten; any difference in movement or in-air state
                                    // raises ImportantUpdate.
                                    data.PositionData.PlayerSameMovement = player.Movement == data.StatusData.Movement && player.InAir == data.StatusData.States[1];
                                    if (data.PositionData.PlayerSameMovement == false)
                                    {
                                        player.ImportantUpdate = true;
                                    }

                                    player.Movement = data.StatusData.Movement;
                                    player.VirtualKeyboardLastMovement = data.StatusData.VirtualKeyboardLastMovement;

                                    player.CurrentTargetSpeed.X = data.StatusData.CurrentTargetSpeedX;
                                    player.CurrentSpeed.X = data.StatusData.CurrentSpeedX;
                                    player.SetClimbDropCount(data.StatusData.ClimbDropCount);
                                    // SetStatesServer receives the wrapped-newer flag so it can
                                    // treat a status that follows a server-forced state
                                    // differently.
                                    player.SetStatesServer(data.StatusData.States, data.StatusData.PlayerAction, movementMasterMessageWrappedNewer);
                                    player.SetWallDivingCount(data.StatusData.WallDivingCount);
                                    player.LastDirectionX = data.StatusData.LastDirectionX;

                                    // The air control base velocity is copied only while the
                                    // client reports being in air, which is States[1].
                                    if (data.StatusData.States[1])
                                    {
                                        player.AirControlBaseVelocity = data.StatusData.AirControlBaseVelocity;
                                    }

                                    if (Cheat.InfiniteEnergy == false)
                                    {
                                        // Energy comes from the client unless the infinite energy
                                        // cheat is on.
                                        player.SetEnergyFromClient(data.StatusData.Energy.CurrentValue);
                                    }
                                    player.UpdateCoverObject(data.StatusData.CoverObjectID);
                                    player.DiveRotation = data.StatusData.DiveRotation;
                                    player.ClimbingDirection = data.StatusData.ClimbingDirection;
                               
                                    // A body ID of -1 means no ledge grab; the grab is also
                                    // dropped when the action is Disabled and the sequence is not
                                    // newer. Current ledges are disabled before clearing, but only
                                    // if the player was grabbing.
                                    if (data.StatusData.LedgeGrabBodyID == -1 || (movementMasterMessageWrappedNewer == false && player.CurrentAction == PlayerAction.Disabled))
                                    {
                                        if (player.LedgeGrabbing)
                                        {
                                             player.LedgeGrabDisableGrabbingCurrentLedges();
                                        }
                                        player.ClearLedgeGrab();
                                    }
                                    else
                                    {
                                        // A new grab clears the list of disabled ledges before the
                                        // body is looked up.
                                        player.LedgeGrabClearDisabledGrabbingLedges();

                                        // The grab is rebuilt from IDs and indexes sent by the
                                        // client; an unknown body ID clears the grab instead.
                                        BodyData ledgeGrabBodyData = player.GameWorld.GetBodyDataByID(data.StatusData.LedgeGrabBodyID);
                                        if (ledgeGrabBodyData != null)
                                        {
                                            // Landing state is reset because a grabbing player is
                                            // not standing.
                                            player.FullLanding = false;
                                            player.TimeSequence.TimeFullLanding = 0;

                                            //Ledge Grab
                                            player.LedgeGrabData.Body = ledgeGrabBodyData.Owner;
                                            player.LedgeGrabData.ObjectData = ledgeGrabBodyData.Object;
                                            player.LedgeGrabData.VertexIndex = data.StatusData.LedgeGrabVertexIndex;
                                            player.LedgeGrabData.VertexNormalIndex = data.StatusData.LedgeGrabVertexNormalIndex;
                                            player.LedgeGrabData.FixtureIndex = data.StatusData.LedgeGrabFixtureIndex;
                                            // The fixture is found by index and its shape cast to
                                            // PolygonShape, so the grabbed fixture must be a
                                            // polygon for the vertex lookup that follows.
                                            player.LedgeGrabData.Fixture = ledgeGrabBodyData.Object.GetFixtureByIndex(player.LedgeGrabData.FixtureIndex);
                                            player.LedgeGrabData.FixtureShape = (PolygonShape)player.LedgeGrabData.Fixture.GetShape();
                                            player.LedgeGrabData.GrabDirectionX = data.StatusData.LedgeGrabDirectionX;
                                            player.LedgeGrabData.LocalVertexPoint = player.LedgeGrabData.FixtureShape.GetVertex((int)player.LedgeGrabData.VertexIndex);
                                            player.LedgeGrabUpdateBodyIdsToIgnore();
                                            // The client's action is applied directly only on this
                                            // ledge path; whatever the player holds as a throwable
                                            // is then dropped with zero velocity.
                                            player.CurrentAction = data.StatusData.PlayerAction;
                                            player.DropThrowable(Vector2.Zero);
                                        }
                                        else
                                        {
                                            player.ClearLedgeGrab();
                                        }
                                    }

                                    if (data.StatusData.States[0])
                                    {
                                        // While grounded (States[0]), the standing body is looked
                                        // up only when its ID differs from the current one; an
                                        // unknown ID clears it.
                                        if (player.StandingOnBody == null || BodyData.Read(player.StandingOnBody).BodyID != data.StatusData.StandingOnBodyID)
                                        {
                                            //StandingOnBody from bodyID
                                            BodyData bodyData = this.GameWorld.GetBodyDataByID(data.StatusData.StandingOnBodyID);
                                            if (bodyData != null)
                                            {
                                                player.StandingOnBody = bodyData.Owner;
                                            }
                                            else
                                            {
                                                player.StandingOnBody = null;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        player.StandingOnBody = null;
                                    }

                                    // Any client action other than Disabled marks the states as
                                    // important, which allows the position update below.
                                    if (data.StatusData.PlayerAction != PlayerAction.Disabled)
                                    {
                                        importantStatesUpdated = true;
                                    }
                                }
                                else
                                {
                                    // With client status rejected, the position still counts as
                                    // important for a melee hit, daze, kick, first melee strike,
                                    // or block while on the ground.
                                    importantStatesUpdated = player.MeleeHit || player.Dazed ||
                                                             (player.CurrentAction == PlayerAction.Kick || data.StatusData.PlayerAction == PlayerAction.Kick || //Kick
                                                              player.CurrentAction == PlayerAction.MeleeAttack1 || data.StatusData.PlayerAction == PlayerAction.MeleeAttack1 || //Melee strike attack
                                                              (player.StandingOnGround && (player.CurrentAction == PlayerAction.Block || data.StatusData.PlayerAction == PlayerAction.Block))); //Block while onground

                                    //Check falling fast without jumping
                                    if (movementMasterMessageOrderValid && 
                                        player.StandingOnGround && 
                                        player.Falling == false &&
                                        data.StatusData.States[1] == true &&
                                        player.CurrentAction == PlayerAction.Disabled && 
                                        player.ClientPositionDataMoveSequence == data.PositionData.MoveSequence &&
                                        data.PositionData.Velocity.Y > 3.775f)
                                    {
                                        // Catches a fall without a jump: the server sees the
                                        // player grounded and not falling while the client is in
                                        // air with a downward speed above 3.775, e.g. 4.0 triggers
                                        // it and 3.5 does not.
                                        importantStatesUpdated = true;
                                        // The counter is raised around FallWithSpeed and lowered
                                        // right after, so nested uses stay balanced.
                                        player.ForceServerMovementStateIgnored++;
                                        player.FallWithSpeed(data.PositionData.Velocity);
                                        player.ForceServerMovementStateIgnored--;
                                    }
                                }
                            }

                            // The position is applied only when important, the player is not
                            // removed or riding a rocket (ID 0 or less) and has a body, and the
                            // move sequence matches the server's.
                            if (player.IsRemoved == false && importantStatesUpdated && player.RocketRideProjectileWorldID <= 0 && player.WorldBody != null && player.ClientPositionDataMoveSequence == data.PositionData.MoveSequence) //Make sure that StandingOnBody is updated before setting the position
                            {
                                positionDataUpdated = true;
                                // Angle and angular velocity are zeroed so a client position
                                // update never rotates the player body.
                                data.PositionData.AngularVelocity = 0;
                                data.PositionData.Angle = 0;
                                // GameWorld takes over PositionData here, which is why the free
                                // step below is skipped.
                                this.GameWorld.AddPositionUpdate(new ObjectPositionUpdateInfo(player.WorldBody, data.PositionData));
                            }
                        }

                        if (positionDataUpdated == false && data.PositionData != null)
                        {
                            // Position data that was never handed on is flagged free here,
                            // including data from stale or rejected messages.
                            data.PositionData.FlagAsFree();
                        }
                    }
                    break;
                case MessageType.SyncPlayerObjectImpact:
                    {
                        if (CurrentState != ServerClientState.Game)
                        {
                            return;
                        }

                        NetMessage.SyncPlayerObjectImpact.Data data = NetMessage.SyncPlayerObjectImpact.Read(msg);
                        // Impacts are accepted for an owned player even with input disabled.
                        Player player = GetPlayerFromDataMessage(data.PlayerID, msg, false);
                        if (player != null)
                        {
                            player.ReceivedClientObjectImpact(data.ObjectImpacts);
                        }
                    }
                    break;

                case MessageType.ProjectileUpdate:
                    {
                        if (CurrentState != ServerClientState.Game)
                        {
                            return;
                        }

                        GameConnectionTag gctag = msg.GameConnectionTag();

                        if (gctag != null)
                        {
                            int updateCount;
                            NetMessage.ProjectileUpdate.Data[] data = NetMessage.ProjectileUpdate.Read(msg, out updateCount);
                            // All updates read from the message are passed with every GameUser of
                            // the sending connection; a message without a connection tag is
                            // ignored after its type is read.
                            GameWorld.HandleProjectileUpdate(ref data, updateCount, gctag.GameUsers);
                        }
                    }
                    break;

                case MessageType.GameVoteAnswer:
                    {
                        // Vote answers are read straight into GameInfo with no state or
                        // game-number check.
                        NetMessage.GameInfo.GameVoteAnswer.Read(GameInfo, msg);
                    }
                    break;
                default:
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Server: Recieved unhandled message of type '" + messageData.MessageType.ToString() + "'");
                    // Any unknown message type is logged and thrown as NotSupportedException.
                    throw new NotSupportedException("Error: Server recieved unhandled message of type '" + messageData.MessageType.ToString() + "'");
            }
        }

        /// <summary>
        /// Returns the player in the current game world if the same GameConnectionTag created the player
        /// </summary>
        /// <param name="playerID">Player ID in the current game world</param>
        /// <param name="msg">NetIncomingMessage</param>
        /// <returns>The Player instance or null if invalid</returns>
        private Player GetPlayerFromDataMessage(int playerID, NetIncomingMessage msg, bool inputMustBeEnabled)
        {
            // A message with no sender connection can own no player, so null is returned.
            if (msg.SenderConnection == null)
            {
                return null;
            }

            Player player = GameWorld.GetPlayer(playerID);
            // With inputMustBeEnabled false, a player with input disabled still passes this check.
            if (player != null && (player.IsInputEnabled || inputMustBeEnabled == false))
            {
                GameConnectionTag gctag = msg.SenderConnection.GameConnectionTag();
                // The player is returned only if the sender's connection tag owns it, so a
                // connection can only drive its own players.
                if (gctag != null && gctag.CheckOwnsPlayer(player))
                {
                    return player;
                }
            }
            return null;
        }

        private void SetNextGameNumber()
        {
            // Cycles through 1 to 4, e.g. 4 becomes 5 and wraps to 1, and 2 becomes 3.
            m_server.GameNumber += 1;
            if (m_server.GameNumber > 4)
            {
                m_server.GameNumber = 1;
            }
        }

        private void InitiateMapRestart(int msBeforeRestart)
        {
            // A call while a restart is already armed is ignored, so the first requested delay
            // stands.
            if (m_restartMapTimerActive) return;

            // Vote timeouts are updated with true before the timer is armed.
            GameInfo.VoteInfo.UpdateVoteTimeouts(true);
        
            m_restartMapTimerActive = true;
            m_restartMapTimer = new System.Timers.Timer();
            // AutoReset false makes this a one-shot timer; the handler disposes it after firing.
            m_restartMapTimer.AutoReset = false;
            m_restartMapTimer.Interval = msBeforeRestart;
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the handler must set
            // its culture and take the server lock itself.
            m_restartMapTimer.Elapsed += new ElapsedEventHandler(restartMapTimer_Elapsed);
            m_restartMapTimer.Start();
        }

        void restartMapTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The thread-pool thread gets the same culture settings as other threads, so
            // formatting does not depend on which pool thread runs the handler.
            Constants.SetThreadCultureInfo(Thread.CurrentThread);
            // The lock keeps the restart from running at the same time as other work guarded by
            // ServerUpdateLockObject.
            lock (ServerUpdateLockObject)
            {
                try
                {
                    if (CurrentState != ServerClientState.Game)
                    {
                        //On rare occasions its possible that the current state is changed from game to lobby/match info while the loading timer is stopping.
                        //Just get out of there.
                        return;
                    }

                    //Update LoadWorldState
                    CurrentState = ServerClientState.Loading;
                   
                    //Change Teams
                    if (GameInfo.ShuffleTeams.ShuffleQueued || GameInfo.ShuffleTeams.Active)
                    {
                        // Counts fights down to the next shuffle, e.g. with Interval 3 the count
                        // goes 3, 2, 1, 0 and the third restart shuffles and resets it to 3; a
                        // queued shuffle happens at once.
                        GameInfo.ShuffleTeams.IntervalFightsLeft -= 1;
                        if (GameInfo.ShuffleTeams.ShuffleQueued || GameInfo.ShuffleTeams.IntervalFightsLeft <= 0)
                        {
                            GameInfo.ShuffleTeams.IntervalFightsLeft = GameInfo.ShuffleTeams.Interval;
                            DoShuffleTeams();
                        }
                        // The queued flag is cleared whether or not the countdown expired, so a
                        // queued shuffle runs only once.
                        GameInfo.ShuffleTeams.ShuffleQueued = false;
                        SyncGameTeamRulesInfo(null);
                    }
                    // Pending slot team changes are applied before team evening, so evening works
                    // on the updated teams.
                    UpdateGameSlotTeamChanges(false);
                    if (GameInfo.EvenTeams)
                    {
                        DoEvenTeams();
                        DoEvenTwoVsTwoTeams();
                    }

                    // Slots are synced only after every team change above, so clients receive the
                    // final assignment.
                    SyncGameSlotsInfo(null);

                    //Set Clients to not ready
                    SetClientsReady(false);

                    //Set clients to start loading
                    SetClientsStartLoading(0);

                    //Update Game Number
                    SetNextGameNumber();

                    //Send LoadSignal to restart the map
                    SendMessage(MessageType.Signal, new NetMessage.Signal.Data(NetMessage.Signal.Type.LoadSignal, GameInfo.CurrentMapInfo.Guid));
                    
                    //Start Loading Thread
                    Load();
                }
                catch (Exception ex)
                {
                    // A failure is reported, and the finally block still releases the timer so a
                    // later restart can be armed.
                    Program.ShowError(ex, "Error: Server failed to restart the map");
                }
                finally
                {
                    // Runs on every path, including the early return when the state is no longer
                    // Game, so the timer is always torn down and m_restartMapTimerActive cleared
                    // for the next InitiateMapRestart.
                    m_restartMapTimer.Stop();
                    m_restartMapTimer.Elapsed -= new ElapsedEventHandler(restartMapTimer_Elapsed);
                    m_restartMapTimer.Dispose();
                    m_restartMapTimer = null;
                    m_restartMapTimerActive = false;
                }
            }
        }
   
        private void Load()
        {
            // Both flags are set before the thread starts, so code reading Loading sees true as
            // soon as Load returns.
            Loading = true;
            LoadingCriticalPartsOver = false;
            // A new thread is created for every load and runs loadMapEvent.
            m_loadThread = new Thread(new ThreadStart(loadMapEvent));
            
            //apartment state is already multi threaded by default but just use the same states as clients
            m_loadThread.SetApartmentState(ApartmentState.MTA);
            // A fixed thread name makes the load thread easy to identify in a debugger.
            m_loadThread.Name = "server_load_event";
            m_loadThread.Start();
        }

        /// <summary>
        /// Load resets this to false; its public setter lets code outside this class set it.
        /// </summary>
        public bool LoadingCriticalPartsOver { get; set; }
        /// <summary>
        /// The only assignment here sets it to true in Load, and the setter is private to this
        /// class.
        /// </summary>
        public bool Loading { get;  private set; }
    }
}
