/*
 * Checks the path from hosting a public game to seeing it in the game browser. The constructor
 * points SFDServices at a free loopback port, and the test starts an OnlineServicesServer there.
 * Inside the fixture's game loop it starts a game server, connects its host client and drives the
 * server's update until the listing appears. It then builds a GameBrowserPanel and drives its
 * update until the panel's list holds the game. After the loop has shut the server down, the
 * listing is expected to be gone.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using OnlineServices;
using SFD.MenuControls;
using SFD.SFDOnlineServices;
using Xunit;
using static SFD.Tests.GameDataFixture;

namespace SFD.Tests
{
    [Collection("Game data")]
    public class OnlineTests
    {
        private readonly GameDataFixture m_data;
        private readonly GameSFD m_game;

        public OnlineTests(GameDataFixture data)
        {
            m_data = data;
            m_game = data.Game;
            UseFreeHostPort();
            // Same free-port step as in OnlineServicesTests: bind port 0, copy the chosen port
            // into the service URL, release it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            SFDServices.ServiceUrl = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/SFDServices.asmx";
            listener.Stop();
        }

        [Fact]
        public void GameHostedAsPublicIsListedInTheGameBrowser()
        {
            Server server = new Server(m_game);
            Client client = new Client(m_game);
            // Set before Start; this name is what the browser item must show.
            server.GameInfo.GameName = "Public test game";
            m_game.Server = server;
            // The service server and client outlive the game loop, so the check after the loop can
            // still query the listing.
            using (OnlineServicesServer onlineServices = new OnlineServicesServer(new Uri(SFDServices.ServiceUrl).Port, "", System.IO.Path.GetTempPath()))
            using (SFDServices services = new SFDServices())
            {
                onlineServices.Start();
                m_data.RunGameLoop(() =>
                {
                    try
                    {
                        server.Start();
                        Assert.True(client.Connect("127.0.0.1"));
                        // GameSFD.Update runs the server's update every frame: a public game adds itself to the online services
                        Assert.True(WaitFor(() => { server.Update(20); return services.GetGameServers().Length > 0; }));

                        // The browsing player is another game: the host's own client going to its lobby is not the browser's
                        LobbyPanel.ClientGotoLobby = false;
                        // These static filter values are set before the panel is created; the test
                        // relies on them letting the single listed game through.
                        Constants.FILTER_MAX_PING = 0;
                        Constants.FILTER_HAS_PLAYERS = false;
                        Constants.FILTER_NOT_FULL = false;
                        GameBrowserPanel browser = new GameBrowserPanel();
                        // The panel's member at index 3 is taken as its game list; the cast fails
                        // if that member is anything else.
                        GameBrowserMenu list = (GameBrowserMenu)browser.GetMember(3);
                        Assert.True(WaitFor(() => { browser.Update(20); return list.ItemCount > 0; }));
                        GameBrowserMenuItem item = (GameBrowserMenuItem)list.ItemAt(0);
                        Assert.Equal("Public test game", item.Name);
                        Assert.Equal("127.0.0.1", item.Game.SFDGameServer.AddressIPv4);
                        // The listing carries the port the local game server hosts on.
                        Assert.Equal(Constants.NET.HOST_PORT, item.Game.SFDGameServer.Port);
                    }
                    finally
                    {
                        client.Shutdown();
                        server.Shutdown();
                        m_game.Server = null;
                    }
                });
                // The server removes its game when it shuts down
                Assert.Empty(services.GetGameServers());
            }
        }
    }
}
