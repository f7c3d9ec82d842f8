/*
 * Exercises the network layer over loopback inside the fixture's game loop. One test connects a
 * client to a started server, waits for the server to see the client's profile in a slot, and
 * checks that a chat message sent by the client shows up in the console output. The other puts the
 * host address on the kick list before the server starts, then checks that the connection is
 * refused with the kick message and no slot is taken. Each test shuts client and server down in a
 * finally block.
 */
using System;
using System.Linq;
using Xunit;
using static SFD.Tests.GameDataFixture;

namespace SFD.Tests
{
    [Collection("Game data")]
    public class NetworkTests
    {
        private const string HOST_ADDRESS = "127.0.0.1";

        private readonly GameDataFixture m_data;
        private readonly GameSFD m_game;

        public NetworkTests(GameDataFixture data)
        {
            m_data = data;
            m_game = data.Game;
            UseFreeHostPort();
        }

        [Fact]
        public void ClientJoinsHostedServerAndItsChatReachesTheServer()
        {
            Server server = new Server(m_game);
            Client client = new Client(m_game);
            // Only the server is registered on the shared game here; the finally block clears it
            // again.
            m_game.Server = server;
            m_data.RunGameLoop(() =>
            {
                try
                {
                    server.Start();
                    Assert.True(client.Connect(HOST_ADDRESS));
                    // The slot check looks for the name of Player1Profile, the profile the test
                    // expects the connecting client to present.
                    Assert.True(WaitFor(() => server.GameInfo.GameSlots.Any(s => s.GameUser != null && s.GameUser.GetProfileName() == Profile.Player1Profile.Name)));

                    // The server's chat handler sends the message to every client: it comes back to this one
                    string text = "hello from the client " + Guid.NewGuid().ToString("N");
                    // The Guid suffix makes the text unique, so a console line left by an earlier
                    // test cannot satisfy the wait.
                    client.SendMessage(MessageType.ChatMessage, text);
                    Assert.True(WaitFor(() => ConsoleOutput.GetLatestMessages().Contains(text)));
                }
                finally
                {
                    client.Shutdown();
                    server.Shutdown();
                    m_game.Server = null;
                }
            });
        }

        [Fact]
        public void KickedAddressIsRefusedWithItsReason()
        {
            // BanList never bans 127.0.0.1 (the host's own address); a kick keeps an address out for two minutes
            Server server = new Server(m_game);
            Client client = new Client(m_game);
            // Added before Start, so the very first connection attempt meets the kick.
            KickList.Add(HOST_ADDRESS, "test");
            m_data.RunGameLoop(() =>
            {
                try
                {
                    server.Start();
                    Assert.False(client.Connect(HOST_ADDRESS));
                    Assert.Equal(Constants.NET.SERVER_BYE_MESSAGE_KICKED, client.DisconnectReason);
                    Assert.DoesNotContain(server.GameInfo.GameSlots, s => s.GameUser != null);
                }
                finally
                {
                    // Removed even when an assertion fails, since later tests in the collection
                    // connect from the same address.
                    KickList.Remove(HOST_ADDRESS);
                    client.Shutdown();
                    server.Shutdown();
                }
            });
        }
    }
}
