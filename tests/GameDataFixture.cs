using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SFD.CollisionGroups;
using SFD.Materials;
using SFD.Projectiles;
using SFD.Tiles;
using SFD.Weapons;
using Xunit;

namespace SFD.Tests
{
    /// <summary>
    /// The test classes that share the loaded game run one after another (they host servers on the same game object)
    /// </summary>
    [CollectionDefinition("Game data")]
    public class GameDataCollection : ICollectionFixture<GameDataFixture>
    {
    }

    /// <summary>
    /// The game's settings, languages, databases and maps loaded once per test run the way Program.Main, the GameSFD
    /// constructor and StateLoading load them, for a game object without its window (its constructor opens the game)
    /// </summary>
    public class GameDataFixture
    {
        /// <summary>
        /// Static and locked so that the game loads once per process, however many fixtures are
        /// built and on whatever threads.
        /// </summary>
        private static readonly object m_loadLock = new object();
        private static GameSFD m_game;

        public GameSFD Game { get { return m_game; } }

        public GameDataFixture()
        {
            lock (m_loadLock)
            {
                if (m_game == null)
                {
                    m_game = Load();
                }
            }
        }

        /// <summary>
        /// Waits up to the given seconds for the condition, and answers it
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            // Polls every 20 ms in real time and checks once more at the timeout, so a condition
            // met at the last moment still counts.
            DateTime timeout = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < timeout)
            {
                Thread.Sleep(20);
            }
            return condition();
        }

        /// <summary>
        /// Hosts on a port that is free on this machine
        /// </summary>
        public static void UseFreeHostPort()
        {
            // Binding port 0 lets the system pick a free port. The socket is closed at the end of
            // the using block, so the server can bind the same port.
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                Constants.NET.HOST_PORT = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
            }
        }

        /// <summary>
        /// Runs the action while a thread does what the game loop (GameSFD.Update) does for a hosted game: it marks the
        /// loop alive for the server's threads and does the texture cleanup that the server's and client's loads wait for
        /// </summary>
        public void RunGameLoop(Action action)
        {
            // Read by the loop thread. It is cleared in finally and joined, so the loop stops even
            // when the action throws.
            bool running = true;
            Thread loop = new Thread(() =>
            {
                while (running)
                {
                    // Updated every pass so that the server's threads see the loop as alive.
                    typeof(GameSFD).GetProperty("LastUpdateNetTime", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, NetTime.Now);
                    GameSFD game = m_game;
                    // The cleanup flags are cleared only when every existing server and client is
                    // waiting, as the game loop does. A null Server or Client counts as waiting.
                    if (game.CheckCleanup && (game.Server == null || game.Server.WaitingForCleanup) && (game.Client == null || game.Client.WaitingForCleanup))
                    {
                        game.CheckCleanup = false;
                        if (game.Server != null) { game.Server.WaitingForCleanup = false; }
                        if (game.Client != null) { game.Client.WaitingForCleanup = false; }
                    }
                    Thread.Sleep(10);
                }
            });
            // A background thread doesn't hold the process open if Join is never reached.
            loop.IsBackground = true;
            loop.Start();
            try
            {
                action();
            }
            finally
            {
                running = false;
                loop.Join();
            }
        }

        private class GraphicsDeviceService : IGraphicsDeviceService
        {
            public GraphicsDevice GraphicsDevice { get; } = new GraphicsDevice(null, null);
        }

        private static GameSFD Load()
        {
            // Constants.Paths.SetupPaths reads the entry assembly, which the test host doesn't have: the same paths beside the game
            string folder = Path.GetDirectoryName(typeof(GameSFD).Assembly.Location);
            // The ContentManager's relative "Content" root and other relative paths resolve from
            // the current directory.
            Directory.SetCurrentDirectory(folder);
            Constants.ExecutablePath = folder;
            Constants.Paths.SFDUserDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Superfighters Deluxe");
            Constants.Paths.ProfilePath = Path.Combine(Constants.Paths.SFDUserDataPath, "Profile");
            Constants.Paths.ReportPath = Path.Combine(Constants.Paths.SFDUserDataPath, "Reports");
            Constants.Paths.CustomMapsPath = Path.Combine(Constants.Paths.SFDUserDataPath, "Maps/Custom");
            Constants.Paths.DownloadedMapsPath = Path.Combine(Constants.Paths.SFDUserDataPath, "Maps/Downloaded");
            Constants.Paths.ContentCustomPath = Path.Combine(Constants.Paths.SFDUserDataPath, "Content");
            Constants.Paths.ContentCustomLanguagePath = Path.Combine(Constants.Paths.ContentCustomPath, "Data/Misc/Language");
            Constants.Paths.ContentPath = Path.Combine(folder, "Content");
            Constants.Paths.ContentOfficialMapsPath = Path.Combine(Constants.Paths.ContentPath, "Data/Maps/Official");
            // A culture with a comma decimal separator, so number parsing doesn't depend on the
            // machine's culture.
            Constants.AppCultureInfo = new CultureInfo("sv-SE");
            Constants.AppUICultureInfo = new CultureInfo("en-US");
            Constants.WAIT_FOR_DEVICE = false;

            // The constructor is skipped because it opens the game. Everything it would set up
            // that the loaders use is set by hand below.
            GameSFD game = (GameSFD)FormatterServices.GetUninitializedObject(typeof(GameSFD));
            // Handle is set before the loaders below, which are handed the game.
            typeof(GameSFD).GetProperty("Handle").SetValue(null, game);
            // As the GameSFD constructor starts: not closing, no error shown (a game run earlier in this test run ended with both)
            typeof(GameSFD).GetProperty("Closing").SetValue(null, false);
            typeof(GameSFD).GetProperty("IsErrorShown").SetValue(null, false);
            // The map-editor command queue that the constructor would create.
            game.m_mapEditorCommandQueue = new Queue<KeyValuePair<MapEditorCommands, object[]>>();
            GraphicsDeviceService device = new GraphicsDeviceService();
            GameServiceContainer services = new GameServiceContainer();
            services.AddService(typeof(IGraphicsDeviceService), device);
            game.Content = new ContentManager(services, "Content");

            // Config and language texts load before the loaders that may read settings or texts.
            SFDConfig.LoadConfig();
            LanguageFileTranslator.Load();
            LanguageHelper.Load();
            Constants.Load(game);
            Animations.Load(game);
            Textures.Initialize(game);
            Textures.Load();
            ColorDatabase.Load(game);
            ColorPaletteDatabase.Load(game);
            // GameSFD.Initialize's white pixel that the effects draw with
            if (Constants.WhitePixel == null)
            {
                Constants.WhitePixel = Utils.NewTexture2D(device.GraphicsDevice, 1, 1);
                Constants.WhitePixel.SetData(new Color[] { Color.White });
            }
            SFD.Effects.EffectAnimations.Load();
            SFD.Effects.EffectHandler.Load(game);
            // These load once per process: when the game started through Program.Main (StartupTests) has loaded them, they stay
            if (TileDatabase.Tiles.Count == 0)
            {
                CollisionGroupDatabase.Load(game);
                ProjectileDatabase.Load(game);
                MaterialDatabase.Load(game);
                WeaponDatabase.Load(game);
                // The error texture exists before TileDatabase.Load.
                Constants.ErrorTexture8x8 = Utils.NewTexture2D(device.GraphicsDevice, 8, 8);
                TileDatabase.Load(game);
                ObjectProperties.Load();
            }
            Items.Load(game);
            SoundHandler.Load(game);
            // An existing profile on disk is used; otherwise a new default one.
            Profile.Player1Profile = Profile.Exist() ? Profile.Load() : new Profile();
            MapHandler.LoadMapInformationAtOnce();
            Pinging.Initialize();
            return game;
        }
    }
}
