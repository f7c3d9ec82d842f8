/*
 * Runs one full hosted match in-process on the fixture's shared game. A Server and a Client are
 * created, the client connects over loopback and fills three lobby slots with bots through
 * slot-change messages. It then sends the fight signal, loads, and the test compares the server's
 * and the client's worlds. Every step runs inside the fixture's game loop, and each wait is
 * asserted so that a state never reached fails the test. The finally block shuts both ends down
 * and clears them from the game, because later tests in the same collection reuse that game.
 */
using System;
using System.Linq;
using Xunit;
using static SFD.Tests.GameDataFixture;

namespace SFD.Tests
{
    /// <summary>
    /// Tests in one xUnit collection share the GameDataFixture and do not run in parallel with each
    /// other.
    /// </summary>
    [Collection("Game data")]
    public class MatchTests
    {
        private const string HOST_ADDRESS = "127.0.0.1";

        private readonly GameDataFixture m_data;
        private readonly GameSFD m_game;

        /// <summary>
        /// xUnit builds a new instance for each test, so UseFreeHostPort runs before every test in
        /// this class.
        /// </summary>
        public MatchTests(GameDataFixture data)
        {
            m_data = data;
            m_game = data.Game;
            UseFreeHostPort();
        }

        [Fact]
        public void HostedGameWithCpuSlotsStartsTheMatchOnTheMap()
        {
            Server server = new Server(m_game);
            Client client = new Client(m_game);
            // Registered on the shared game; the finally block sets both back to null so the next
            // test on the fixture starts without them.
            m_game.Server = server;
            m_game.Client = client;
            m_data.RunGameLoop(() =>
            {
                try
                {
                    // LobbyPanel: the server starts, the host's client connects, three slots are set to CPU, Start
                    server.Start();
                    Assert.True(client.Connect(HOST_ADDRESS));
                    Assert.True(WaitFor(() => client.GameInfo.GameSlots[0].GameUser != null));
                    for (int slot = 1; slot <= 3; slot++)
                    {
                        // Each message asks the server to change the state of one slot, 1 to 3;
                        // slot 0 already holds the host.
                        client.SendMessage(MessageType.GameInfo_GameSlotChange, new NetMessage.GameInfo.GameSlotChange.Data(slot, NetMessage.GameInfo.GameSlotChange.DataChangeType.State, 2));
                    }
                    // Three slots holding bot users shows that each of the three messages took
                    // effect on the server.
                    Assert.True(WaitFor(() => server.GameInfo.GameSlots.Count(s => s.GameUser != null && s.GameUser.IsBot) == 3));
                    client.SendMessage(MessageType.Signal, new NetMessage.Signal.Data(NetMessage.Signal.Type.FightSignal, null));
                    Assert.True(WaitFor(() => client.CurrentState == ServerClientState.Loading));

                    // StateGame.Load builds the client's world from what the server sends
                    Assert.Null(client.Load());

                    Assert.True(WaitFor(() => client.CurrentState == ServerClientState.Game));
                    Assert.Equal(server.GameInfo.CurrentMapInfo.Name, client.GameInfo.CurrentMapInfo.Name);
                    // Four players: the host plus the three bots.
                    Assert.Equal(4, server.GameWorld.Players.Count);
                    Assert.Equal(3, server.GameWorld.Players.Count(p => p.IsBot));
                    Assert.Equal(4, client.GameWorld.Players.Count);

                    // The users given to the players while the client loaded reach its world: the host's player is its own
                    int hostUser = client.GameInfo.GameUsers.First(u => u.IsLocal).UserIdentifier;
                    Assert.Contains(client.GameWorld.Players, p => p.UserIdentifier == hostUser);
                }
                finally
                {
                    client.Shutdown();
                    server.Shutdown();
                    m_game.Server = null;
                    m_game.Client = null;
                }
            });
        }
    }
}
