/*
 * Runs the whole game in the test process and drives it as a player would. RunningGame starts a
 * local online-services server on the port taken from config.ini's ONLINE_SERVICES_URL line, or
 * from the game's default URL. It then runs the game assembly's entry point with "upToDate" on an
 * STA background thread and waits for the main menu. Every test shares that one game, so tests run
 * one at a time and in name order. Input arrives as key messages posted to the game window, code
 * that touches game objects is marshalled onto the window's thread with OnGameThread, and private
 * panel and state fields are read through Field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SFD;
using SFD.MenuControls;
using SFD.States;
using Xunit;
using static SFD.Tests.GameDataFixture;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace SFD.Tests
{
    /// <summary>
    /// xunit creates one RunningGame for every test class in the "Startup" collection and disposes
    /// it after the last test. Parallel runs are off because all the tests drive the same window
    /// and the same game state.
    /// </summary>
    [CollectionDefinition("Startup", DisableParallelization = true)]
    public class StartupCollection : ICollectionFixture<StartupTests.RunningGame>
    {
    }

    /// <summary>
    /// Runs the tests of a class in the order of their names (the last one ends the game)
    /// </summary>
    public class ByNameOrderer : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            // The ordinal comparison sorts by character code, so the letter prefixes decide the
            // order whatever the culture: A_ runs first and Z_Crash… runs after G_Esc….
            return testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
        }
    }

    /// <summary>
    /// The orderer is found by its full type name and assembly name, so renaming either string
    /// silently drops the ordering.
    /// </summary>
    [Collection("Startup")]
    [TestCaseOrderer("SFD.Tests.ByNameOrderer", "SFD.Tests")]
    public class StartupTests
    {
        /// <summary>
        /// The online-services stand-in and the game started once through Program.Main, as the README's command starts it
        /// </summary>
        public class RunningGame : IDisposable
        {
            /// <summary>
            /// Set only after the game has reached the main menu; it is the same instance as
            /// GameSFD.Handle.
            /// </summary>
            public readonly GameSFD Game;
            public readonly Thread Thread;
            /// <summary>
            /// A fresh folder for each run, so the Z_ test finds only the reports this run's server
            /// received.
            /// </summary>
            public readonly string CrashReportFolder = Path.Combine(Path.GetTempPath(), "sfd_startup_reports_" + Guid.NewGuid().ToString("N"));
            /// <summary>
            /// Unique text served as the news, so the A_ test can check that the exact string
            /// reached the menu.
            /// </summary>
            public readonly string News = "Startup news " + Guid.NewGuid().ToString("N");
            private readonly OnlineServices.OnlineServicesServer m_services;

            public RunningGame()
            {
                // The stand-in listens where the game's setting ONLINE_SERVICES_URL points (config.ini, or the default)
                string url = SFD.SFDOnlineServices.SFDServices.ServiceUrl;
                // The same config.ini the game reads, in the user's Personal folder under
                // "Superfighters Deluxe".
                string config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Superfighters Deluxe", "config.ini");
                if (File.Exists(config))
                {
                    // The first matching line wins; "ONLINE_SERVICES_URL=X" gives "X" because the
                    // prefix is 20 characters long. With no such line, DefaultIfEmpty keeps the
                    // game's default URL.
                    url = File.ReadAllLines(config).Where(l => l.StartsWith("ONLINE_SERVICES_URL=")).Select(l => l.Substring(20)).DefaultIfEmpty(url).First();
                }
                // Only the port is used: the server listens on it, and the URL's host and path are
                // not looked at.
                int port = new Uri(url).Port;
                string newsFile = Path.Combine(Path.GetTempPath(), "sfd_startup_news_" + Guid.NewGuid().ToString("N") + ".txt");
                // The server is given this file to serve as the news.
                File.WriteAllText(newsFile, News);
                m_services = new OnlineServices.OnlineServicesServer(port, newsFile, CrashReportFolder);
                // Started before the game, so the requests the game makes while starting (news and
                // others) already find it listening.
                m_services.Start();

                // As the launcher's Start Game starts it when nothing is newer
                Thread = new Thread(() => AppDomain.CurrentDomain.ExecuteAssembly(typeof(GameSFD).Assembly.Location, new[] { "upToDate" }));
                // Windows Forms needs an STA thread, and SetApartmentState must be called before
                // Start.
                Thread.SetApartmentState(ApartmentState.STA);
                // A background thread, so a game that never exits cannot keep the test process
                // alive.
                Thread.IsBackground = true;
                Thread.Start();
                // If the game never reaches an idle main menu, the constructor throws and every
                // test in the collection fails with this message.
                Assert.True(WaitFor(() => GameSFD.Handle != null && GameSFD.Handle.CurrentState == State.MainMenu && !GameSFD.Handle.LoadingState.Active, 120), "the game reaches the main menu");
                Game = GameSFD.Handle;
            }

            public Form Window
            {
                // The XNA window's native handle mapped back to its Windows Forms Form;
                // Control.FromHandle returns null when no control owns that handle.
                get { return (Form)Control.FromHandle(Game.Window.Handle); }
            }

            public void OnGameThread(Action action)
            {
                // Never wait forever on a game thread that is stuck (a test run must end)
                IAsyncResult result = Window.BeginInvoke(action);
                // BeginInvoke queues the action on the window's message loop; after 30 seconds the
                // test fails instead of hanging.
                Assert.True(result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(30)), "the game thread answers");
                // EndInvoke rethrows on the test thread any exception the action threw on the game
                // thread.
                Window.EndInvoke(result);
            }

            public void Dispose()
            {
                // The Z_ test ends the game, and a dead thread can no longer take invokes, so Exit
                // is only requested while the thread still runs.
                if (Thread.IsAlive)
                {
                    OnGameThread(() => Game.Exit());
                    Thread.Join(TimeSpan.FromSeconds(20));
                }
                // The server is disposed whether or not the game thread ended within the 20-second
                // join.
                m_services.Dispose();
            }
        }

        private readonly RunningGame m_game;

        /// <summary>
        /// xunit passes in the shared collection fixture.
        /// </summary>
        public StartupTests(RunningGame game)
        {
            m_game = game;
        }

        /// <summary>
        /// Reads a field of any visibility by name. It walks up the base types because GetField
        /// does not return private fields declared on a base class. If no type in the chain has the
        /// field, field stays null and GetValue throws.
        /// </summary>
        private static object Field(object owner, string name)
        {
            Type type = owner.GetType();
            FieldInfo field = null;
            while (field == null && type != null)
            {
                field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                type = type.BaseType;
            }
            return field.GetValue(owner);
        }

        /// <summary>
        /// A key pressed and released on the game window: key messages posted to it (the XNA stand-in's keyboard reads the window's key messages)
        /// </summary>
        private void Press(Keys key)
        {
            // Down then up, each followed by the pauses in Post, so the game sees a press that
            // starts and ends in separate frames.
            Post(key, true);
            Post(key, false);
        }

        private void Post(Keys key, bool down)
        {
            // XplatUI is an internal type of the Windows Forms assembly, so it is looked up by
            // name.
            Type xplatUI = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
            // The first static PostMessage overload that takes four parameters; the second
            // parameter's type is the message enum used below.
            MethodInfo post = xplatUI.GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).First(m => m.Name == "PostMessage" && m.GetParameters().Length == 4);
            Type msg = post.GetParameters()[1].ParameterType;
            // Arguments are the window handle, the key-down message when down is true and key-up
            // otherwise (converted to the enum with Enum.ToObject), the key code, and a zero final
            // argument.
            post.Invoke(null, new object[] { m_game.Game.Window.Handle, Enum.ToObject(msg, down ? 0x100 : 0x101), (IntPtr)(int)key, IntPtr.Zero });
            // The loop reads the key message, then a whole frame sees it (a busy machine may run fewer frames than the pause)
            m_game.OnGameThread(() => { });
            m_game.OnGameThread(() => { });
            Thread.Sleep(120);
        }

        private void Press(params Keys[] keys)
        {
            // Each key is pressed and released in turn, so (Enter, Down, Enter) is three separate
            // presses, not a chord.
            foreach (Keys key in keys)
            {
                Press(key);
            }
        }

        /// <summary>
        /// Main menu → Host Game → HostGamePanel OK → LobbyPanel (server and the host's client on 127.0.0.1) → slots set to CPU
        /// through their dropdowns → Start, until the match runs in State.Game
        /// </summary>
        private Client HostMatchWithCpuPlayers(int cpuSlots)
        {
            // Leaves the main menu with item 0 selected, which the B_ test shows opens
            // HostGamePanel.
            BackToMainMenu();
            // Must run before Enter starts hosting.
            UseFreeHostPort();
            Press(Keys.Enter);
            HostGamePanel host = null;
            // host is assigned inside the condition, so the panel can be used once the wait
            // succeeds.
            Assert.True(WaitFor(() => (host = Field(MainMenuPanel, "subPanel") as HostGamePanel) != null));
            m_game.OnGameThread(() =>
            {
                // The host panel's first member is its menu. The second-to-last item is selected
                // on the game thread, and the next Enter activates it.
                SFD.MenuControls.Menu menu = (SFD.MenuControls.Menu)((List<Element>)Field(host, "members"))[0];
                menu.SelectItem(menu.ItemCount - 2);
            });
            Press(Keys.Enter);
            LobbyPanel lobby = null;
            // The lobby counts as joined only when the panel has opened, the game has a Client,
            // and slot 0 holds the host's user.
            Assert.True(WaitFor(() => (lobby = Field(host, "subPanel") as LobbyPanel) != null && m_game.Game.Client != null && m_game.Game.Client.GameInfo.GameSlots[0].GameUser != null), "the host joins the lobby\n" + ConsoleOutput.GetLatestMessages());
            Client client = m_game.Game.Client;
            List<Element> members = (List<Element>)Field(lobby, "members");
            for (int slot = 1; slot <= cpuSlots; slot++)
            {
                // Finds where the lobby's status element for this slot sits in the member list.
                // For cpuSlots = 2, slots 1 and 2 are changed and slot 0 stays the host.
                int member = members.IndexOf(((LobbySlotStatus[])Field(lobby, "slotsStatus"))[slot]);
                m_game.OnGameThread(() => lobby.SelectMember(member));
                // Enter opens the slot's dropdown, Down moves one option lower, and Enter picks
                // it; the next wait expects that option to make the slot a CPU.
                Press(Keys.Enter, Keys.Down, Keys.Enter);
            }
            // The count must equal cpuSlots exactly, so an extra bot also fails the wait.
            Assert.True(WaitFor(() => client.GameInfo.GameSlots.Count(s => s.GameUser != null && s.GameUser.IsBot) == cpuSlots), "the slots hold CPU players\n" + ConsoleOutput.GetLatestMessages());
            m_game.OnGameThread(() =>
            {
                // The lobby's last member is a menu; its item 0 is the one the following Enter
                // activates to start the match.
                lobby.SelectMember(members.Count - 1);
                ((SFD.MenuControls.Menu)members[members.Count - 1]).SelectItem(0);
            });
            Press(Keys.Enter);
            // The game's state, the end of loading and the client's state must all agree before
            // the match counts as running; the wait allows up to 60.
            Assert.True(WaitFor(() => m_game.Game.CurrentState == State.Game && !m_game.Game.LoadingState.Active && client.CurrentState == ServerClientState.Game, 60), "the match runs\n" + ConsoleOutput.GetLatestMessages());
            return client;
        }

        private Form WaitForForm(Type formType)
        {
            Form found = null;
            // Application.OpenForms is copied into an ArrayList on each poll before it is
            // searched. If the wait times out, found stays null, so callers assert NotNull.
            WaitFor(() => (found = new ArrayList(Application.OpenForms).OfType<Form>().FirstOrDefault(f => formType.IsInstanceOfType(f) && f.Visible)) != null);
            return found;
        }

        private MainMenuPanel MainMenuPanel
        {
            get
            {
                // Checked first, so that after the game has ended a test fails with the console
                // log instead of an error from reflection.
                Assert.True(m_game.Thread.IsAlive, "the game runs\n" + ConsoleOutput.GetLatestMessages());
                return (MainMenuPanel)Field(m_game.Game.GetState(State.MainMenu), "m_mainMenuPanel");
            }
        }

        private void BackToMainMenu()
        {
            // The editor is left through its own Leave, and every other state through ChangeState;
            // nothing is done when already on the main menu.
            if (m_game.Game.CurrentState == State.Editor)
            {
                m_game.OnGameThread(() => ((StateEditor)m_game.Game.GetState(State.Editor)).Leave());
            }
            else if (m_game.Game.CurrentState != State.MainMenu)
            {
                m_game.OnGameThread(() => m_game.Game.ChangeState(State.MainMenu));
            }
            // The game reads keys while its window is the active one (the editor's window hides after the state changes)
            Assert.True(WaitFor(() => m_game.Game.CurrentState == State.MainMenu && !m_game.Game.LoadingState.Active && m_game.Game.IsActive));
            m_game.OnGameThread(() =>
            {
                // Closing any open sub panel and selecting item 0 gives every caller the same
                // starting point.
                MainMenuPanel.CloseSubPanel();
                ((SFD.MenuControls.Menu)Field(MainMenuPanel, "menu")).SelectItem(0);
            });
        }

        [Fact]
        public void A_MainMenuRunsItsBackgroundMapAndShowsTheNews()
        {
            StateMainMenu menu = (StateMainMenu)m_game.Game.GetState(State.MainMenu);
            Assert.True(WaitFor(() => menu.GetActiveGameWorld() != null), "the background map is loaded");
            GameWorld world = menu.GetActiveGameWorld();
            // Taking the time before the wait means growth of more than 100 shows the world is
            // actually being stepped.
            float time = world.ElapsedTotalTime;
            Assert.True(WaitFor(() => world.ElapsedTotalTime > time + 100f), "the background map runs");
            Assert.True(WaitFor(() => Field(menu, "m_newsMessages") != null), "the news arrive");
            // The first news message, trimmed, must equal the text the server was given.
            Assert.Equal(m_game.News, ((string[])Field(menu, "m_newsMessages"))[0].Trim());
        }

        [Fact]
        public void B_MainMenuItemsOpenTheirPanelsAndStates()
        {
            // Indexed by menu item for items 0 to 3; item 6 opens SetupPanel, and items 4 and 5
            // change the state to Tutorial and Editor.
            Type[] panels = { typeof(HostGamePanel), typeof(GameBrowserPanel), typeof(ConnectToIpPanel), typeof(ProfileCustomizationPanel) };
            for (int item = 0; item < 7; item++)
            {
                BackToMainMenu();
                // A copy for the lambda, because the for variable is a single variable shared by
                // every iteration.
                int selected = item;
                m_game.OnGameThread(() => ((SFD.MenuControls.Menu)Field(MainMenuPanel, "menu")).SelectItem(selected));
                Press(Keys.Enter);
                if (item < 4 || item == 6)
                {
                    Type expected = item == 6 ? typeof(SetupPanel) : panels[item];
                    Assert.True(WaitFor(() => expected.IsInstanceOfType(Field(MainMenuPanel, "subPanel"))), "menu item " + item + " opens " + expected.Name + "\n" + ConsoleOutput.GetLatestMessages());
                }
                else
                {
                    State expected = item == 4 ? State.Tutorial : State.Editor;
                    Assert.True(WaitFor(() => m_game.Game.CurrentState == expected && !m_game.Game.LoadingState.Active), "menu item " + item + " opens " + expected + "\n" + ConsoleOutput.GetLatestMessages());
                }
            }
            // Item 6's SetupPanel is still open at this point; BackToMainMenu closes it.
            BackToMainMenu();
        }

        [Fact]
        public void C_HotkeysToggleConsoleAndFullscreenAndPickResolutionAndSaveScreenshots()
        {
            BackToMainMenu();
            // Compared with the starting value, so the test holds whether the console starts shown
            // or hidden.
            bool console = ConsoleOutput.IsVisible;
            Press(Keys.F11);
            Assert.NotEqual(console, ConsoleOutput.IsVisible);
            Press(Keys.F11);
            Assert.Equal(console, ConsoleOutput.IsVisible);

            Press(Keys.F12);
            // The first F12 must reach borderless fullscreen and the second must reach windowed
            // mode.
            Assert.True(WaitFor(() => GameSFD.FULLSCREEN == FullscreenMode.FullscreenWindowBorderless));
            Press(Keys.F12);
            Assert.True(WaitFor(() => GameSFD.FULLSCREEN == FullscreenMode.Window));

            Press(Keys.F10);
            Form picker = WaitForForm(typeof(ResolutionPicker));
            Assert.NotNull(picker);
            // The picker is closed on its own thread through Invoke.
            picker.Invoke((Action)(() => picker.Close()));

            // Counting first means any new PNG counts, whatever it is named.
            int shots = Directory.GetFiles(Constants.Paths.ScreenshotPath, "*.png").Length;
            Press(Keys.PrintScreen);
            Assert.True(WaitFor(() => Directory.GetFiles(Constants.Paths.ScreenshotPath, "*.png").Length > shots), "a screenshot is saved");
        }

        [Fact]
        public void D_ProcessTempMovesStagedFilesIntoTheGameFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "sfd_startup_temp_" + Guid.NewGuid().ToString("N"));
            // Builds <folder>/temp/Content/staged.txt, the layout that CheckTempFolder processes
            // relative to the current directory.
            Directory.CreateDirectory(Path.Combine(folder, "temp", "Content"));
            File.WriteAllText(Path.Combine(folder, "temp", "Content", "staged.txt"), "new");
            string current = Directory.GetCurrentDirectory();
            // CheckTempFolder takes no folder argument, so the current directory is pointed at the
            // test folder.
            Directory.SetCurrentDirectory(folder);
            try
            {
                // Without arguments it reports Completed and leaves the staged file in place.
                Assert.Equal(StartStatus.Completed, new CheckTempFolderUpdate().CheckTempFolder(new string[0]));
                Assert.True(File.Exists(Path.Combine(folder, "temp", "Content", "staged.txt")), "without processTemp the staged files stay");
                new CheckTempFolderUpdate().CheckTempFolder(new[] { "processTemp" });
            }
            finally
            {
                // Restored in finally because the current directory is shared by the whole
                // process, including the running game.
                Directory.SetCurrentDirectory(current);
            }
            Assert.Equal("new", File.ReadAllText(Path.Combine(folder, "Content", "staged.txt")));
            // After processing, the file has moved to <folder>/Content and temp/Content is gone.
            Assert.False(Directory.Exists(Path.Combine(folder, "temp", "Content")));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void E_SfdmArgumentsOpenTheMapInstallerInsteadOfTheGame()
        {
            // A unique file name, so the installed copy cannot clash with an earlier map.
            string name = "startup_" + Guid.NewGuid().ToString("N") + ".sfdm";
            string map = Path.Combine(Path.GetTempPath(), name);
            File.Copy(Path.Combine(Constants.Paths.ContentOfficialMapsPath, "mainmenu.sfdm"), map);
            bool handled = false;
            // DoCheck shows a dialog, so it runs on its own STA thread and waits there until the
            // dialog is closed.
            Thread thread = new Thread(() => handled = new ProgramCheck().DoCheck(new[] { map }));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            Form installer = WaitForForm(typeof(MapInstallerReplaceDialog));
            Assert.NotNull(installer);
            // The map is already in the custom maps folder while the dialog is still open.
            Assert.True(WaitFor(() => File.Exists(Path.Combine(Constants.Paths.CustomMapsPath, name))), "the map is installed");
            // Clicks the visible OK button on the dialog's own thread, which lets DoCheck return.
            installer.Invoke((Action)(() => installer.Controls.OfType<Button>().First(b => b.Visible && b.Text == "OK").PerformClick()));
            // DoCheck must return within 20 seconds, and it must report the arguments as handled.
            Assert.True(thread.Join(TimeSpan.FromSeconds(20)));
            Assert.True(handled, "Program.Main returns without starting the game");
            // Cleanup only runs when every assertion above has passed.
            File.Delete(map);
            File.Delete(Path.Combine(Constants.Paths.CustomMapsPath, name));
        }

        [Fact]
        public void F_HostedMatchWithCpuPlayersRunsToGameOverAndTheNextFight()
        {
            Client client = HostMatchWithCpuPlayers(2);
            // Two CPUs plus the host give three players in the server's world.
            Assert.Equal(3, m_game.Game.Server.GameWorld.Players.Count);
            Assert.Equal(2, client.GameWorld.Players.Count(p => p.IsBot));
            GameWorld world = client.GameWorld;

            // The host ends the fight with the chat command, typed in the chat
            Press(Keys.Enter, Keys.OemQuestion, Keys.G, Keys.A, Keys.M, Keys.E, Keys.O, Keys.V, Keys.E, Keys.R, Keys.Enter);
            Assert.True(WaitFor(() => world.GameOverData.IsOver), "the fight is over\n" + ConsoleOutput.GetLatestMessages());
            // A different GameWorld instance on the client shows that the next fight has loaded,
            // not just that the state is still Game.
            Assert.True(WaitFor(() => client.GameWorld != world && client.CurrentState == ServerClientState.Game && m_game.Game.CurrentState == State.Game, 60), "the next fight runs\n" + ConsoleOutput.GetLatestMessages());
        }

        [Fact]
        public void G_EscOpensTheGameMenuAndTabShowsTheScoreboard()
        {
            // Reuses the match F_ leaves running; otherwise it hosts a new one with a single CPU.
            if (m_game.Game.CurrentState != State.Game)
            {
                HostMatchWithCpuPlayers(1);
            }
            GameMenuPanel panel = (GameMenuPanel)Field(m_game.Game.GameMenu, "m_gameMenuPanel");

            // K_SHOW_SCOREBOARD (Tab in the default config.ini) shows the scoreboard while it is held
            Post(Keys.Tab, true);
            Assert.True(WaitFor(() => GameMenu.ScoreboardPanelIsVisible));
            Post(Keys.Tab, false);
            Assert.True(WaitFor(() => !GameMenu.ScoreboardPanelIsVisible));
            // The keys pressed while it showed went to the scoreboard: the menu takes them back once it has closed again
            Press(Keys.Escape, Keys.Escape);
            Assert.True(WaitFor(() => !GameMenu.GameMenuPanelActive));

            Press(Keys.Escape);
            Assert.True(WaitFor(() => GameMenu.GameMenuPanelActive));
            Press(Keys.Enter);
            Assert.True(WaitFor(() => !GameMenu.GameMenuPanelActive), "resume");

            // Esc opens the game menu, Down moves to its second item, and Enter opens the game
            // info (HostGamePanel).
            Press(Keys.Escape, Keys.Down, Keys.Enter);
            Assert.True(WaitFor(() => Field(panel, "subPanel") is HostGamePanel), "game info");
            // The same keys from the game info reach the settings SetupPanel.
            Press(Keys.Escape, Keys.Down, Keys.Enter);
            Assert.True(WaitFor(() => Field(panel, "subPanel") is SetupPanel), "settings");
            // Esc in the settings asks before it drops the changes
            Press(Keys.Escape, Keys.Enter);
            Assert.True(WaitFor(() => Field(panel, "subPanel") == null));
            // With no sub panel open, Down then Enter picks the exit item, which must first ask
            // for confirmation.
            Press(Keys.Down, Keys.Enter);
            Assert.True(WaitFor(() => Field(panel, "subPanel") is ConfirmYesNoPanel), "exit asks first");
            Press(Keys.Enter);
            // Confirming leaves the match: the main menu shows and both Server and Client are
            // cleared.
            Assert.True(WaitFor(() => m_game.Game.CurrentState == State.MainMenu && m_game.Game.Server == null && m_game.Game.Client == null), "exit to the main menu\n" + ConsoleOutput.GetLatestMessages());
        }

        [Fact]
        public void Z_CrashReportIsWrittenAndSentFromTheErrorDialog()
        {
            BackToMainMenu();
            // A snapshot of the existing reports, so only files written after ShowError are
            // searched.
            string[] reports = Directory.GetFiles(Constants.Paths.ReportPath);
            Program.ShowError(new Exception("startup test crash"), "Startup test");
            // "UTD:True" in the report reflects the "upToDate" argument the game was started with.
            Assert.True(WaitFor(() => Directory.GetFiles(Constants.Paths.ReportPath).Except(reports).Select(File.ReadAllText).Any(t => t.Contains("startup test crash") && t.Contains("UTD:True"))), "the crash report is written, with the launcher's upToDate");

            Form dialog = WaitForForm(typeof(SFDErrorDialog));
            Assert.NotNull(dialog);
            // Sending goes to the local server, which writes the report into CrashReportFolder.
            dialog.Invoke((Action)(() => dialog.Controls.OfType<Button>().First(b => b.Text == "Send crash report").PerformClick()));
            Assert.True(WaitFor(() => Directory.Exists(m_game.CrashReportFolder) && Directory.GetFiles(m_game.CrashReportFolder).Any(f => File.ReadAllText(f).Contains("startup test crash"))), "the report reaches the online services");

            // "Report successfully sent!": closing it ends the game
            Form sent = null;
            // The confirmation is found by its title, since its form type is not used here.
            Assert.True(WaitFor(() => (sent = new ArrayList(Application.OpenForms).OfType<Form>().FirstOrDefault(f => f.Visible && f.Text == "Success!")) != null));
            sent.Invoke((Action)(() => sent.Close()));
            // The game thread must end; afterwards Dispose finds it dead and skips the Exit call.
            Assert.True(m_game.Thread.Join(TimeSpan.FromSeconds(20)), "the game ends after the error");
        }
    }
}
