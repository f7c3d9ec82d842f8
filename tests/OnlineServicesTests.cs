/*
 * Runs the game-listing web service client against an in-process OnlineServicesServer on a free
 * loopback port: a game is added, listed, kept alive by heartbeat and removed, and a call to a
 * port with no server fails.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using OnlineServices;
using SFD.SFDOnlineServices;
using Xunit;

namespace SFD.Tests
{
    public class OnlineServicesTests
    {
        /// <summary>
        /// Port 0 lets the system choose a free port; the listener is stopped at once so the
        /// service can bind it, and only the URL is kept.
        /// </summary>
        private static string FreeServiceUrl()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://127.0.0.1:" + port + "/SFDServices.asmx";
        }

        [Fact]
        public void HostedGameIsListedUntilRemovedAndThenHeartbeatIsDead()
        {
            SFDServices.ServiceUrl = FreeServiceUrl();
            using (OnlineServicesServer server = new OnlineServicesServer(new System.Uri(SFDServices.ServiceUrl).Port, "", Path.GetTempPath()))
            {
                server.Start();
                using (SFDServices services = new SFDServices())
                {
                    services.AddGameServer(new SFDGameServer() { GameName = "Test game", MapName = "Map", Players = 1, MaxPlayers = 8, Port = 52233 });
                    SFDGameServer listed = services.GetGameServers().Single(g => g.GameName == "Test game");
                    // The test never set the address, so the listed address is filled in on the
                    // server side.
                    Assert.Equal("127.0.0.1", listed.AddressIPv4);
                    Assert.Equal(52233, listed.Port);
                    Assert.True(services.Heartbeat());

                    services.RemoveGameServer();
                    Assert.Empty(services.GetGameServers());
                    // Heartbeat reports false once the game is no longer listed.
                    Assert.False(services.Heartbeat());
                }
            }
        }

        [Fact]
        public void CallFailsWhenServiceCannotBeReached()
        {
            SFDServices.ServiceUrl = FreeServiceUrl();
            using (SFDServices services = new SFDServices())
            {
                // No server is started on this URL's port, so the call fails; Timeout bounds the
                // wait.
                services.Timeout = 10000;
                Assert.Throws<WebException>(() => services.GetGameServers());
            }
        }
    }
}
