using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using SFD;
using SFD.States;
using Xunit;

namespace SFD.Tests
{
    [CollectionDefinition("Startup", DisableParallelization = true)]
    public class StartupCollection : ICollectionFixture<StartupTests.RunningGame>
    {
    }

    [Collection("Startup")]
    public class StartupTests
    {
        /// <summary>
        /// The game started once through Program.Main (as the README's command starts it), run until the tests end
        /// </summary>
        public class RunningGame : IDisposable
        {
            public readonly GameSFD Game;
            private readonly Thread m_thread;

            public RunningGame()
            {
                m_thread = new Thread(() => AppDomain.CurrentDomain.ExecuteAssembly(typeof(GameSFD).Assembly.Location, new string[0]));
                m_thread.SetApartmentState(ApartmentState.STA);
                m_thread.IsBackground = true;
                m_thread.Start();
                Assert.True(WaitFor(() => GameSFD.Handle != null && GameSFD.Handle.CurrentState == State.MainMenu && !GameSFD.Handle.LoadingState.Active, 120), "the game reaches the main menu");
                Game = GameSFD.Handle;
            }

            public void OnGameThread(Action action)
            {
                Form form = (Form)Control.FromHandle(Game.Window.Handle);
                form.Invoke(action);
            }

            public void Dispose()
            {
                OnGameThread(() => Game.Exit());
                m_thread.Join(TimeSpan.FromSeconds(20));
            }
        }

        private readonly RunningGame m_game;

        public StartupTests(RunningGame game)
        {
            m_game = game;
        }

        private static bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            DateTime timeout = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < timeout)
            {
                Thread.Sleep(50);
            }
            return condition();
        }

        [Fact]
        public void MakeMainMenuMap()
        {
            m_game.OnGameThread(() =>
            {
                GameWorld world = StateEditor.CreateNewWorld();
                world.PropertiesWorld.Get(ObjectPropertyID.World_Name).Value = "Rooftops";
                world.PropertiesWorld.Get(ObjectPropertyID.World_Author).Value = "MythoLogic Interactive";
                for (int x = -30; x < 30; x++)
                {
                    world.CreateTile("Concrete00", new Vector2(x * 8f + 4f, -4f), 0f);
                }
                for (int y = 0; y < 12; y++)
                {
                    world.CreateTile("Concrete00", new Vector2(-236f, y * 8f + 4f), 0f);
                    world.CreateTile("Concrete00", new Vector2(236f, y * 8f + 4f), 0f);
                }
                for (int i = 0; i < 4; i++)
                {
                    world.CreateTile("SpawnPlayer", new Vector2(-120f + i * 80f, 12f), 0f);
                }
                string path = "/tmp/h16/mainmenu.sfdm";
                Assert.True(world.EditSaveGameWorld(path));
                world.Dispose();
            });
        }
    }
}
