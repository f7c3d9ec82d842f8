using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using SFD.States;
using SFD.Weapons;
using Xunit;
using static SFD.Tests.GameDataFixture;

namespace SFD.Tests
{
    /// <summary>
    /// Chat, the slash commands, the map vote and the way from game over to the next match, sent the way the game sends
    /// them: as chat or signals from clients connected to a hosted server in this process
    /// </summary>
    [Collection("Game data")]
    public class CommandTests
    {
        /// <summary>
        /// Both clients connect from this address, so a refused /BAN must leave it off the ban list
        /// or every later connection here would be barred.
        /// </summary>
        private const string HOST_ADDRESS = "127.0.0.1";

        private readonly GameDataFixture m_data;
        private readonly GameSFD m_game;

        public CommandTests(GameDataFixture data)
        {
            m_data = data;
            m_game = data.Game;
            UseFreeHostPort();
        }

        /// <summary>
        /// The lines of the local chat (both clients of this process show theirs in the one chat)
        /// </summary>
        private static List<string> ChatLines()
        {
            // GameChat keeps its lines in private static fields, read here by reflection; the copy
            // is taken under m_lock so a line added meanwhile cannot break the enumeration.
            FieldInfo linesField = typeof(GameChat).GetField("m_lines", BindingFlags.Static | BindingFlags.NonPublic);
            List<string> lines = new List<string>();
            lock (typeof(GameChat).GetField("m_lock", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))
            {
                foreach (object line in (IList)linesField.GetValue(null))
                {
                    lines.Add((string)line.GetType().GetField("Text").GetValue(line));
                }
            }
            return lines;
        }

        private static int ChatCount(string text)
        {
            // Counts lines containing the text anywhere, so each probe text must be unique to its
            // test; "/GAMEOVER" also matches a help line that lists it.
            return ChatLines().Count(l => l.Contains(text));
        }

        /// <summary>
        /// Runs a hosted game as LobbyPanel starts it: the server, the host's client on 127.0.0.1 and the given slots as CPU
        /// </summary>
        private void Host(int cpuSlots, Action<Server, Client> test)
        {
            Server server = new Server(m_game);
            Client client = new Client(m_game);
            // Set on the game before the loop runs, so the loop steps this server and client and
            // no earlier ones.
            m_game.Server = server;
            m_game.Client = client;
            // Every ChatCount below starts from an empty chat, so counts like "== 2" hold only per
            // test.
            GameChat.ClearChat();
            // Restored in the finally block so the next test finds the game in the state it had.
            State state = m_game.CurrentState;
            m_data.RunGameLoop(() =>
            {
                try
                {
                    server.Start();
                    Assert.True(client.Connect(HOST_ADDRESS));
                    // The host is found later by IsLocal, so the client must have its own user
                    // before anything is sent.
                    Assert.True(WaitFor(() => client.GameInfo.GameSlots[0].GameUser != null && client.GameInfo.GameUsers.Any(u => u.IsLocal)));
                    for (int slot = 1; slot <= cpuSlots; slot++)
                    {
                        // Slot 0 is the host's, so CPU slots start at 1; the wait below counts
                        // bots on the server, where the change is applied.
                        client.SendMessage(MessageType.GameInfo_GameSlotChange, new NetMessage.GameInfo.GameSlotChange.Data(slot, NetMessage.GameInfo.GameSlotChange.DataChangeType.State, 2));
                    }
                    Assert.True(WaitFor(() => server.GameInfo.GameSlots.Count(s => s.GameUser != null && s.GameUser.IsBot) == cpuSlots));
                    test(server, client);
                }
                finally
                {
                    // The host leaves to the main menu
                    SetGameState(State.MainMenu);
                    client.Shutdown();
                    server.Shutdown();
                    // Cleared so a later test never reaches a server or client that is already
                    // shut down.
                    m_game.Server = null;
                    m_game.Client = null;
                    SetGameState(state);
                }
            });
        }

        /// <summary>
        /// A second player's client connecting to the hosted game from this machine
        /// </summary>
        private Client Join(Server server)
        {
            Client other = new Client(m_game);
            Assert.True(other.Connect(HOST_ADDRESS));
            // Waits on both sides: the new client knows its own user, and the server counts two
            // human users.
            Assert.True(WaitFor(() => other.GameInfo.GameUsers.Any(u => u.IsLocal) && server.GameInfo.GameUsers.Count(u => u.IsUser) == 2));
            return other;
        }

        /// <summary>
        /// The host starts the fight; every client loads the map as StateGame.Load does. A second client loads after the host's,
        /// doing itself what its own game loop would do for its load (the texture cleanup it waits for)
        /// </summary>
        private void Fight(Server server, Client client, Client other = null)
        {
            // The server steps its world only while the game shows StateGame, so this comes before
            // the fight signal.
            SetGameState(State.Game);
            client.SendMessage(MessageType.Signal, new NetMessage.Signal.Data(NetMessage.Signal.Type.FightSignal, null));
            Assert.True(WaitFor(() => client.CurrentState == ServerClientState.Loading));
            // Load returns an error text, null when the map loaded.
            Assert.Null(client.Load());
            if (other != null)
            {
                LoadOther(other);
            }
            Assert.True(WaitFor(() => client.CurrentState == ServerClientState.Game && server.CurrentState == ServerClientState.Game));
        }

        /// <summary>
        /// The game's state as ChangeState leaves it (the host's server steps its world while the game shows StateGame)
        /// </summary>
        private void SetGameState(State state)
        {
            // The property is set by reflection, leaving the world and screens as they are.
            typeof(GameSFD).GetProperty("CurrentState").SetValue(m_game, state);
        }

        private void LoadOther(Client other)
        {
            string error = "";
            // Load blocks until the cleanup it waits for is done, which this thread's test must do
            // itself, so it runs apart.
            Thread load = new Thread(() => error = other.Load());
            load.Start();
            // Both flags set shows Load has reached its wait; clearing them below stands in for
            // the game loop's cleanup.
            Assert.True(WaitFor(() => other.WaitingForCleanup && m_game.CheckCleanup));
            other.WaitingForCleanup = false;
            m_game.CheckCleanup = false;
            // Joined before reading error, which only the load thread writes.
            load.Join();
            Assert.Null(error);
        }

        [Fact]
        public void HostCommandsActOnTheLobbyAndTheMatch()
        {
            Host(1, (server, client) =>
            {
                // Lobby: time limit, teams and the next map, each synced to the host's client
                MapInfo nextMap = MapHandler.MapList.First(m => !m.IsTemplate && m.IsOfficial && m.Guid != server.GameInfo.CurrentMapInfo.Guid && m.Name.ToLowerInvariant() != "training mission");
                client.SendMessage(MessageType.ChatMessage, "/TIMELIMIT 60");
                // Shuffle goes before SETTEAMS; the server reads commands in order, so the fixed
                // teams checked below win.
                client.SendMessage(MessageType.ChatMessage, "/SHUFFLETEAMS");
                // One digit per slot: the asserts check slot 0 stays Team1 and slot 1 becomes
                // Team2.
                client.SendMessage(MessageType.ChatMessage, "/SETTEAMS 12000000");
                client.SendMessage(MessageType.ChatMessage, "/MAP " + nextMap.Name);
                Assert.True(WaitFor(() => client.GameInfo.TimeLimit.Active && client.GameInfo.TimeLimit.GetTimeSpan().TotalSeconds == 60));
                Assert.True(WaitFor(() => client.GameInfo.GameSlots[1].CurrentTeam == Team.Team2));
                Assert.Equal(Team.Team1, server.GameInfo.GameSlots[0].CurrentTeam);
                Assert.True(WaitFor(() => server.QueuedMapInfo == nextMap));
                // Only the host's client is connected, so a broadcast line shows once.
                Assert.Equal(1, ChatCount("Shuffle teams performed"));

                // The match starts on the queued map
                Fight(server, client);
                Assert.Equal(nextMap.Name, client.GameInfo.CurrentMapInfo.Name);

                // In the match the world's commands: cheats, items given, slow motion, game over
                int hostUser = client.GameInfo.GameUsers.First(u => u.IsLocal).UserIdentifier;
                client.SendMessage(MessageType.ChatMessage, "/IA 1");
                client.SendMessage(MessageType.ChatMessage, "/IL 1");
                // Slot 0 is the host, the player checked below.
                client.SendMessage(MessageType.ChatMessage, "/GIVE 0 " + WeaponItem.ID.PISTOL);
                client.SendMessage(MessageType.ChatMessage, "/SLOMO 1");
                // Cheat.User is static, so the flags are one set for the whole process.
                Assert.True(WaitFor(() => Cheat.User.InfiniteAmmo && Cheat.User.InfiniteLife));
                Assert.True(WaitFor(() => server.GameWorld.GetPlayerByUserIdentifier(hostUser).CurrentHandgunWeapon != null));
                Assert.True(WaitFor(() => server.GameWorld.SlowmotionHandler.SlowmotionModifier < 1f));
                // Exactly once: one client here, and repeated commands must not repeat the notice.
                Assert.True(WaitFor(() => ChatCount("INFINITE AMMO ON") == 1));

                client.SendMessage(MessageType.ChatMessage, "/GAMEOVER");
                Assert.True(WaitFor(() => server.GameWorld.GameOverData.IsOver && client.GameWorld.GameOverData.IsOver));
            });
        }

        [Fact]
        public void PlainPlayerIsRefusedTheHostsCommands()
        {
            Host(0, (server, client) =>
            {
                Client other = Join(server);
                try
                {
                    // The first user connecting from this machine to an empty server is host and moderator, the next a plain player
                    GameUser plain = server.GameInfo.GameUsers.Single(u => u.IsUser && !u.IsHost);
                    Assert.False(plain.IsModerator);
                    Assert.True(server.GameInfo.GameSlots[0].GameUser.IsModerator);

                    // Lobby: the host's settings are refused; the whisper after them shows that the server has read them (in order)
                    TimeSpan timeLimit = server.GameInfo.TimeLimit.GetTimeSpan();
                    MapInfo otherMap = MapHandler.MapList.First(m => !m.IsTemplate && m.Guid != server.GameInfo.CurrentMapInfo.Guid);
                    other.SendMessage(MessageType.ChatMessage, "/TIMELIMIT 30");
                    other.SendMessage(MessageType.ChatMessage, "/SETTEAMS 22222222");
                    other.SendMessage(MessageType.ChatMessage, "/MAP " + otherMap.Name);
                    other.SendMessage(MessageType.ChatMessage, "/KICK 0");
                    other.SendMessage(MessageType.ChatMessage, "/BAN 0");
                    other.SendMessage(MessageType.ChatMessage, "/HELP");
                    other.SendMessage(MessageType.ChatMessage, "/W 0 lobby read");
                    // A whisper shows twice here, once as sent and once as received; the server
                    // reads in order, so the refused commands before it are already handled.
                    Assert.True(WaitFor(() => ChatCount("lobby read") == 2));
                    Assert.Equal(timeLimit, server.GameInfo.TimeLimit.GetTimeSpan());
                    // NextTeam, as SETTEAMS sets the team for the next match.
                    Assert.All(server.GameInfo.GameSlots, slot => Assert.NotEqual(Team.Team2, slot.NextTeam));
                    Assert.Null(server.QueuedMapInfo);
                    // A refused /KICK leaves the host in slot 0.
                    Assert.True(server.GameInfo.GameSlots[0].IsOccupied);
                    Assert.False(BanList.IsBanned(HOST_ADDRESS));
                    // A plain player's /HELP must not list the host's commands.
                    Assert.Equal(0, ChatCount("/GAMEOVER"));

                    // Match: the world's commands are refused too
                    Fight(server, client, other);
                    other.SendMessage(MessageType.ChatMessage, "/IA 1");
                    other.SendMessage(MessageType.ChatMessage, "/GIVE 1 " + WeaponItem.ID.PISTOL);
                    other.SendMessage(MessageType.ChatMessage, "/GAMEOVER");
                    other.SendMessage(MessageType.ChatMessage, "/W 0 match read");
                    // Same ordering probe as in the lobby, now during the match.
                    Assert.True(WaitFor(() => ChatCount("match read") == 2));
                    Assert.False(Cheat.User.InfiniteAmmo);
                    // /GIVE 1 targets the plain player's own slot, so only the rights check can
                    // stop it.
                    Assert.Null(server.GameWorld.GetPlayerByUserIdentifier(plain.UserIdentifier).CurrentHandgunWeapon);
                    Assert.False(server.GameWorld.GameOverData.IsOver);

                    // The host kicks the plain player out of the match and the server
                    client.SendMessage(MessageType.ChatMessage, "/KICK 1");
                    Assert.True(WaitFor(() => other.CurrentState == ServerClientState.Menu));
                    // The kicked client keeps the reason text, not only the menu state.
                    Assert.Equal("connection.failed.kicked", other.DisconnectReason);
                    Assert.True(WaitFor(() => server.GameInfo.GameUsers.Count(u => u.IsUser) == 1));

                    // The host stands alone: the match is over of itself and counts down to the next one
                    Assert.True(WaitFor(() => client.GameWorld.GameOverData.IsOver));
                    // Over but still counting down: the next match has not started, so the server
                    // stays in Game.
                    Assert.True(client.GameWorld.GameOverData.GameOverTimeLeft > 0);
                    Assert.Equal(ServerClientState.Game, server.CurrentState);
                }
                finally
                {
                    other.Shutdown();
                }
            });
        }

        [Fact]
        public void ChatReachesEveryoneAndWhispersOnlyTheTwo()
        {
            Host(0, (server, client) =>
            {
                Client other = Join(server);
                try
                {
                    // Chat goes to every client: both clients of this process show it
                    other.SendMessage(MessageType.ChatMessage, "hello everyone");
                    // Two lines, one from each client of this process, shows the chat reached
                    // both.
                    Assert.True(WaitFor(() => ChatCount("hello everyone") == 2));

                    // A whisper: "(TO)" for the sender, "(FROM)" for the receiver, no one else
                    other.SendMessage(MessageType.ChatMessage, "/W 0 psst");
                    Assert.True(WaitFor(() => ChatCount("psst") == 2));
                    Assert.Single(ChatLines().Where(l => l.Contains("psst") && l.Contains("(TO)")));
                    Assert.Single(ChatLines().Where(l => l.Contains("psst") && l.Contains("(FROM)")));

                    // Mute: not oneself; another user's mute goes back to the sender's client, nothing to the chat
                    other.SendMessage(MessageType.ChatMessage, "/MUTE 1");
                    // Muting another user answers only the sender's client and writes nothing to
                    // the chat.
                    other.SendMessage(MessageType.ChatMessage, "/MUTE 0");
                    // The player list is a later command, so its line shows both mutes have been
                    // handled.
                    other.SendMessage(MessageType.ChatMessage, "/LISTPLAYERS");
                    Assert.True(WaitFor(() => ChatCount("1: " + other.GameInfo.GameUsers.First(u => u.IsLocal).GetProfileName()) == 1));
                    Assert.Equal(1, ChatCount("You can't mute yourself."));
                    Assert.Equal(0, ChatCount("MUTE 0"));

                    // The host's message to all and the host's help
                    client.SendMessage(MessageType.ChatMessage, "/MSG listen up");
                    client.SendMessage(MessageType.ChatMessage, "/HELP");
                    // The host's /HELP lists /GAMEOVER, unlike a plain player's; once, as help
                    // goes only to the asker.
                    Assert.True(WaitFor(() => ChatCount("listen up") == 2 && ChatCount("/GAMEOVER") == 1));
                }
                finally
                {
                    other.Shutdown();
                }
            });
        }

        [Fact]
        public void MapVoteAtGameOverChoosesTheNextMatchThatTheReadyKeyStarts()
        {
            // The key binds as StateLoading loads them (the vote keys F1..F8 and K_VOTE_NEXT_ROUND)
            VirtualKeyboard.LoadDefaultKeys();
            GameSFD.InitializeKeys();
            Host(1, (server, client) =>
            {
                Fight(server, client);
                MapInfo firstMap = server.GameInfo.CurrentMapInfo;
                // Rotation every third fight, then the next map asked for the next fight
                client.SendMessage(MessageType.ChatMessage, "/MAPROTATION 3 OFFICIAL");
                // With an interval of 3, /NEXTMAP leaves one fight to go, so this game over asks
                // for a map.
                client.SendMessage(MessageType.ChatMessage, "/NEXTMAP");
                Assert.True(WaitFor(() => client.GameInfo.MapRotation.Active && client.GameInfo.MapRotation.Interval == 3 && client.GameInfo.MapRotation.IntervalFightsLeft == 1));

                // At game over the server asks for the next map in rotation: the vote reaches the client
                client.SendMessage(MessageType.ChatMessage, "/GAMEOVER");
                Assert.True(WaitFor(() => client.GameWorld.GameOverData.IsOver && client.GameInfo.VoteInfo.ActiveVotes.Count == 1));
                GameVote vote = client.GameInfo.VoteInfo.ActiveVotes[0];
                Assert.Equal(GameVote.Type.MapVote, vote.VoteType);
                // Must be among the vote's alternatives; FindIndex gives -1 otherwise and the key
                // lookup fails.
                MapInfo votedMap = MapHandler.MapList.First(m => m.IsOfficial && !m.IsTemplate && m.Guid != firstMap.Guid && m.Name.ToLowerInvariant() != "training mission");
                int choice = vote.Alternatives.FindIndex(a => a.GetText().Contains(votedMap.Name));

                // F1..F8 answer the vote; with every voter answered the server queues the chosen map
                client.KeyDownEvent(GameSFD.m_keyVotes[choice]);
                // The host is the only voter, so one answer closes the vote.
                Assert.True(WaitFor(() => server.QueuedMapInfo == votedMap));

                // The ready key (K_VOTE_NEXT_ROUND) counts the client's vote: the server starts the next match without the countdown
                GameWorld.GameOverResultData gameOver = server.GameWorld.GameOverData;
                client.KeyDownEvent(GameSFD.m_keyVoteNextRound);
                // Time left at zero shows the countdown was cut short, not run out.
                Assert.True(WaitFor(() => gameOver.GameOverVotes == 1 && gameOver.GameOverTimeLeft == 0));
                Assert.True(WaitFor(() => client.CurrentState == ServerClientState.Loading));
                // The client loads the map itself, as StateGame.Load would.
                Assert.Null(client.Load());
                Assert.True(WaitFor(() => client.CurrentState == ServerClientState.Game && server.CurrentState == ServerClientState.Game));
                Assert.Equal(votedMap.Name, server.GameInfo.CurrentMapInfo.Name);
                Assert.Equal(votedMap.Name, client.GameInfo.CurrentMapInfo.Name);
                Assert.False(client.GameWorld.GameOverData.IsOver);
            });
        }
    }
}
