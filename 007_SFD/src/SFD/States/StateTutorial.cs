/*
 * Runs the tutorial as a local single-player state. Load fetches the tutorial map, builds a
 * locally owned world, spawns the one local user and seeds the timing baseline. Update then steps
 * the world until game-over voting completes and returns to the main menu. Activate and Deactivate
 * attach and detach the keyboard, chat and scroll handlers behind a flag, so each is attached at
 * most once. Key events are translated into virtual keys for the local player. LeaveNextUpdate
 * defers leaving to the next Update; it is set when the map is missing or loading throws.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using SFD.Input;
using SFD.MenuControls;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using SFD.States;

namespace SFD.States
{
    public class StateTutorial : IState
    {
        /// <summary>
        /// These properties read from the global game handle on every access rather than caching
        /// the value.
        /// </summary>
        private ContentManager m_content { get { return GameSFD.Handle.Content; } }
        private SpriteBatch m_spriteBatch { get { return GameSFD.Handle.m_spriteBatch; } }
        private GraphicsDevice m_graphicsDevice { get { return GameSFD.Handle.GraphicsDeviceManager.GraphicsDevice; } }

        public GameWorld GetActiveGameWorld()
        {
            return m_gameInfo.GameWorld;
        }

        private GameSFD m_game;
        private GameInfo m_gameInfo;
        private bool m_isLoaded = false;
        /// <summary>
        /// Update consumes this flag before doing any world work, then calls Leave.
        /// </summary>
        internal bool LeaveNextUpdate = false;
        /// <summary>
        /// Times each batch of world sub-steps; the elapsed milliseconds are returned to
        /// UpdateGameWorld.
        /// </summary>
        private Stopwatch m_slowUpdateStopwatch = new Stopwatch();
        private bool m_keysHookedUp = false;
        /// <summary>
        /// Carries update-thread timing between frames. Its last value is seeded at the end of
        /// Load.
        /// </summary>
        private GameWorld.GameWorldUpdateValues m_updateValues = new GameWorld.GameWorldUpdateValues();

        public StateTutorial(GameSFD game)
        {
            m_game = game;
            m_gameInfo = new GameInfo(GameOwnerEnum.Local);
        }

        public void Update(double elapsedGameTime, bool isRunningSlowly)
        {
            if(LeaveNextUpdate)
            {
                LeaveNextUpdate = false;
                this.Leave();
                return;
            }
            m_gameInfo.Update((float)elapsedGameTime);
            GameWorld gameWorld = m_gameInfo.GameWorld;
            m_slowUpdateStopwatch.Stop();
            // The current network time in milliseconds, rounded. For example, 12.3456 s gives
            // 12346. If the last value was 12329, the difference is 17.
            m_updateValues.UpdateThreadTime = (float)Math.Round(NetTime.Now * 1000.0);
            float updateThreadDifference = m_updateValues.UpdateThreadTime - m_updateValues.UpdateThreadTimeLastValue;

            // Without a world, the timing values are reset and nothing else runs this frame.
            if (gameWorld == null)
            {
                m_updateValues.Reset();
                return;
            }

            if (gameWorld.MyLocalPlayerOne != null)
            {
                gameWorld.MyLocalPlayerOne.HandleKeyTime();
            }
            // UpdateGameWorld chooses the iteration count and step arguments and calls this
            // delegate. The delegate runs that many world updates, marking the last and the first.
            // For it = 3 the flags are (false,true), (false,false), (true,false). It returns the
            // elapsed milliseconds.
            GameWorld.UpdateGameWorld(updateThreadDifference, m_updateValues, delegate(int it, float cst, float t)
            {
                m_slowUpdateStopwatch.Reset();
                m_slowUpdateStopwatch.Start();
                for (int i = 1; i <= it; i++)
                {
                    gameWorld.Update(cst, t, i == it, i == 1);
                }

                m_slowUpdateStopwatch.Stop();

                return (float)m_slowUpdateStopwatch.ElapsedMilliseconds;
            });
            // The game-over timer advances by scaled time. For example, 16 ms at a slow-motion
            // modifier of 0.5 advances it 8 ms.
            gameWorld.UpdateGameOver((float)elapsedGameTime * gameWorld.SlowmotionHandler.SlowmotionModifier);
            // Load sets the maximum votes to 1, so a single vote-key press after game over ends
            // the tutorial here.
            if (gameWorld.GameOverData.GameOverTimeOrVotesDone)
            {
                m_game.ChangeState(State.MainMenu);
            }
        }

        public void DrawBefore(double elapsedGameTime, bool isRunningSlowly)
        {
            if (m_gameInfo.GameWorld != null && m_gameInfo.GameWorld.Weather != null)
            {
                // Each draw pass recalculates the camera area itself before drawing, so the
                // weather source uses the current camera zoom.
                m_gameInfo.GameWorld.CalculateCameraArea();
                m_gameInfo.GameWorld.Weather.DrawWeatherSource((float)elapsedGameTime, Camera.Zoom);
            }
        }
        public bool DoDrawBefore() { return true; }

        public void DrawWE(double elapsedGameTime, bool isRunningSlowly)
        {
            if (m_gameInfo.GameWorld != null)
            {
                m_gameInfo.GameWorld.CalculateCameraArea();
                m_gameInfo.GameWorld.DrawWorld(elapsedGameTime);
            }
        }
        public bool DoDrawWE() { return true; }

        public void DrawNE(double elapsedGameTime, bool isRunningSlowly)
        {
            m_gameInfo.DrawGUI((float)elapsedGameTime);
        }
        public bool DoDrawNE() { return true; }

        public void DrawAfter(double elapsedGameTime, bool isRunningSlowly)
        {
            if (m_gameInfo.GameWorld != null)
            {
                m_gameInfo.GameWorld.DrawDebug(GameWorld.DrawDebugFlags.DrawDebugMouseLine);
            }
        }
        public bool DoDrawAfter() { return true; }

        public void MouseClick(Rectangle mouseSelection)
        {

        }

        public void MouseMove(Point currentLocation, Point previouslyLocation)
        {

        }

        private void MiddleButton_ScrollEvent(Rectangle mouseSelection, int scrollValue)
        {

        }

        public void KeyPress(Keys key)
        {
            // Keys are ignored until Load has run. Only the camera toggle is handled here; player
            // movement arrives through KeyDownEvent and KeyUpEvent.
            if (!m_isLoaded)
                return;

            if (key == Camera.ToggleCameraKey && m_gameInfo.GameWorld != null)
                m_gameInfo.GameWorld.ToggleCameraMode();
        }

        public void Leave()
        {
            m_game.ChangeState(State.MainMenu);
        }

        public void Deactivate()
        {
            // Disposes the local users and the world, then detaches handlers only if they were
            // attached. A second call therefore skips the detaching.
            m_gameInfo.DisposeLocalGameUsers();
            m_gameInfo.DisposeGameWorld(false);

            m_game.IsFixedTimeStep = false;
            if (m_keysHookedUp)
            {
                GameChat.EnterMessageEvent -= GameChat_EnterMessageEvent;

                SFD.Input.Keyboard.KeyDownEvent -= KeyDownEvent;
                SFD.Input.Keyboard.KeyUpEvent -= KeyUpEvent;

                SFD.Input.Mouse.MiddleButton.ScrollEvent -= MiddleButton_ScrollEvent;

                m_keysHookedUp = false;
            }
        }

        public void Activate()
        {
            // Shows the full GUI, stops the title music and attaches the input handlers once,
            // guarded by m_keysHookedUp.
            GameSFD.GUIMode = ShowGUIMode.All;

            TitleMusic.Stop();

            m_game.IsFixedTimeStep = false;
            if (m_keysHookedUp == false)
            {
                GameChat.EnterMessageEvent += GameChat_EnterMessageEvent;

                SFD.Input.Keyboard.KeyDownEvent += KeyDownEvent;
                SFD.Input.Keyboard.KeyUpEvent += KeyUpEvent;

                SFD.Input.Mouse.MiddleButton.ScrollEvent += MiddleButton_ScrollEvent;

                m_keysHookedUp = true;
            }
        }

        private void GameChat_EnterMessageEvent(string message)
        {
            // Chat entered in the tutorial is only shown locally as a white message.
            ChatMessage.Show(message, Color.White, "", false);
        }

        public void PositionElements()
        {
            GameChat.PositionElements();
            if (m_gameInfo.GameWorld != null)
            {
                m_gameInfo.GameWorld.PositionElements();
            }
        }

        public bool ShowLoading { get { return false; } }
        public void Load(ref LoadState loadingState)
        {
            // Cleared first so a flag left over from an earlier session does not make the state
            // exit right after loading.
            LeaveNextUpdate = false;

            GameChat.PositionElements();

            m_gameInfo.DisposeLocalGameUsers();
            m_gameInfo.CreateLocalGameUser(0, 0);
            Cheat.World.Reset();

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.map"));
            try
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "Map Editor Test: Loading world");
                m_gameInfo.DisposeGameWorld(false);
                MapInfo tutorialMap = MapHandler.GetTutorialMap();

                // If no tutorial map exists, the state is marked loaded, leaving is scheduled for
                // the next Update, and an error message is shown.
                if (tutorialMap == null)
                {
                    this.LeaveNextUpdate = true;
                    m_isLoaded = true;
                    MessageStack.Show("Missing tutorial map", MessageStackType.Error);
                    return;
                }

                GameWorld gameWorld = MapHandler.Load(tutorialMap, new IDCounter(GameOwnerEnum.Local), GameOwnerEnum.Local);
                m_gameInfo.SetGameWorld(gameWorld);
                m_gameInfo.SpawnUsers();
                gameWorld.PrepareAfterLoading(null);
                if (gameWorld != null)
                {
                    if (gameWorld.MyLocalPlayerOne != null)
                    {
                        gameWorld.MyLocalPlayerOne.Flash = true;
                    }
                    gameWorld.CalculateTransitionCicle();
                }
                // One vote is enough to end the tutorial round.
                gameWorld.GameOverData.GameOverMaxVotes = 1;

                // Seeds the baseline, so the first Update difference covers only the time since
                // loading finished.
                m_updateValues.UpdateThreadTimeLastValue = (float)Math.Round(NetTime.Now * 1000.0);

                PositionElements();
            }
            catch(Exception ex)
            {
                // Any exception during loading is shown in a blocking dialog with the full
                // exception text, and leaving is scheduled. The state is still marked loaded
                // afterward.
                string message = LanguageHelper.GetText("error.mapEditor.loadingFailed", new string[] { ex.ToString() });
                using (SFDErrorDialog eDialog = new SFDErrorDialog(message, true))
                {
                    eDialog.ShowDialog();
                }
                LeaveNextUpdate = true;
            }

            m_isLoaded = true;
        }

        public bool IsLoaded()
        {
            return false;
        }

        public void Dispose()
        {
            if (m_gameInfo != null)
            {
                m_gameInfo.Dispose();
                m_gameInfo = null;
            }
        }

        public void GameClosing(object sender, FormClosingEventArgs e)
        {
            // Closing the window is cancelled; the state returns to the main menu instead.
            e.Cancel = true;
            m_game.ChangeState(State.MainMenu);
        }

        public void KeyUpEvent(Keys key)
        {
            // Key events are ignored when there is no world or while main input is paused.
            if (m_gameInfo.GameWorld != null && !GameSFD.MainInputPaused)
            {
                HandleKeyEvent(key, VIRTUAL_KEY_EVENT.Released);
            }
        }

        public void KeyDownEvent(Keys key)
        {
            if (m_gameInfo.GameWorld != null && !GameSFD.MainInputPaused)
            {
                // Votes are checked on every key press. The vote key after game over sets the vote
                // count to 1, which matches the maximum of 1, so Update then leaves.
                m_gameInfo.VoteInfo.CheckVotes(key);
                if (key == GameSFD.m_keyVoteNextRound && m_gameInfo.GameWorld.GameOverData.IsOver)
                {
                    m_gameInfo.GameWorld.GameOverData.GameOverVotes = 1;
                }

                HandleKeyEvent(key, VIRTUAL_KEY_EVENT.Pressed);
            }
        }

        private void HandleKeyEvent(Keys key, VIRTUAL_KEY_EVENT keyEvent)
        {
            // Enter and Escape are filtered out and never reach the player.
            if (key == Keys.Enter ||
                key == Keys.Escape ||
                m_gameInfo.GameWorld == null)
            {
                return;
            }

            Player p = m_gameInfo.GameWorld.MyLocalPlayerOne;
            if(p != null && p.IsInputEnabled)
            {
                // One physical key can map to several virtual keys for index 1. Each is forwarded
                // as pressed or released, and flipped movement is rechecked after each one.
                var keys = VirtualKeyboard.TranslateKey(key, 1);
                foreach(VirtualKey vk in keys)
                {
                    p.HandlePlayerKeyUpdate(vk.VirtualKeyValue, keyEvent == VIRTUAL_KEY_EVENT.Pressed, Player.PlayerInputType.ByRules, false);
                    p.VirtualKeyboard.CheckFlippedMovemet();
                }
            }
        }
    }
}
