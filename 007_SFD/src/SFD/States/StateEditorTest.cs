/*
 * Runs a local play-test of the map held by the map editor. Load rewinds StateEditor's map stream
 * and builds a fresh game world inside a locally owned GameInfo, then spawns the local user and
 * hands the world any session data and extension script paths saved by an earlier restart. Update
 * advances the world through GameWorld.UpdateGameWorld; when game over is done, InitiateMapRestart
 * saves the scripts and session data, disposes the world and requests State.EditorTestRun.
 * Exceptions from update, draw and input are parked in static fields and shown by a later Update,
 * and only when the window is windowed; a fatal one sets LeaveNextUpdate so the following Update
 * returns to the editor. Activate and Deactivate hook and unhook the chat, keyboard and scroll
 * events, guarded by m_keysHookedUp so each handler is subscribed at most once.
 */
using SFD;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using SFD.Input;
using System.Collections.Generic;
using System;
using System.Windows.Forms;
using SFD.Weapons;
using System.Diagnostics;
using Microsoft.Xna.Framework.Content;
using Lidgren.Network;

namespace SFD.States
{
    /// <summary>
    /// Controls gameplay mode and dispatches orders to other states
    /// </summary>
    public class StateEditorTest : IState
    {
        /// <summary>
        /// Accumulated script error text, with entries joined by a dashed separator line; an empty
        /// or whitespace value means no pending script error, and it is cleared when shown or on
        /// Deactivate.
        /// </summary>
        public static string ScriptErrors = "";
        /// <summary>
        /// While true, Update does not advance the world; ShowError sets it and the dialog code
        /// holds it true while a modal dialog is open.
        /// </summary>
        internal static bool EditorErrorActive = false;
        /// <summary>
        /// Only the latest exception is kept: a second ShowError before Update runs overwrites the
        /// first.
        /// </summary>
        internal static Exception EditorLastError = null;
        public static bool ErrorShown = false;
        public static MapInfo MapToLoad;
        
        /// <summary>
        /// Adds a message to the script error stack
        /// </summary>
        public static void AddScriptError(string msg)
        {
            // With map scripts disabled, the header is rewritten so the dialog says why; only the
            // exact text "Script Error" followed by CRLF is replaced.
            if (!Constants.ENABLE_MAP_SCRIPTS && !String.IsNullOrEmpty(msg))
            {
                msg = msg.Replace("Script Error\r\n", "Script Error - Map scripts disabled in the config.ini\r\n");
            }
            // Whitespace-only text counts as empty and is replaced, not appended to. Example:
            // adding "A" to "" gives "A"; then adding "B" gives "A", CRLF, the dashed line, CRLF,
            // "B".
            if (String.IsNullOrWhiteSpace(ScriptErrors))
            {
                ScriptErrors = msg;
            }
            else
            {
                ScriptErrors = ScriptErrors + "\r\n" + "---------------------------" + "\r\n" + msg;
            }
        }

        GameSFD m_game;
        /// <summary>
        /// Owns the test's game world and local users; it is created once per instance with a local
        /// owner and set to null only by Dispose.
        /// </summary>
        GameInfo m_gameInfo;

        bool m_isLoaded;

        /// <summary>
        /// Deferred leave request, checked first in Update, so a state change after a failed load
        /// or a fatal error happens from the update loop rather than from inside Load or a dialog.
        /// </summary>
        internal bool LeaveNextUpdate = false;
        /// <summary>
        /// Session data saved by InitiateMapRestart and assigned to the new world in Load; it is
        /// null on a first load.
        /// </summary>
        Dictionary<string, string> m_prevSessionData = null;

        /// <summary>
        /// Prevents Activate from subscribing the handlers twice and Deactivate from unsubscribing
        /// ones that were never added.
        /// </summary>
        bool m_keysHookedUp = false;

        /// <summary>
        /// These three read from GameSFD.Handle on each access, so they always reflect the current
        /// game object.
        /// </summary>
        ContentManager m_content { get { return GameSFD.Handle.Content; } }
        SpriteBatch m_spriteBatch { get { return GameSFD.Handle.m_spriteBatch; } }
        GraphicsDevice m_graphicsDevice { get { return GameSFD.Handle.GraphicsDeviceManager.GraphicsDevice; } }

        public GameWorld GetActiveGameWorld()
        {
            // Returns null before Load has built a world or after the world is disposed.
            return m_gameInfo.GameWorld;
        }

        /// <summary>
        /// Initializes a new instance of the StateEditorTest class
        /// </summary>
        /// <param name="game">GameSFD object</param>
        public StateEditorTest(GameSFD game)
        {
            m_game = game;
            m_gameInfo = new GameInfo(GameOwnerEnum.Local);
        }

        /// <summary>
        /// Shows EditorErrorActive and sets EditorLastError = exception
        /// </summary>
        public static void ShowError(Exception exception)
        {
            // A null exception is ignored. This only records the error; the dialog is shown by a
            // later Update through ShowErrorInternal, so draw and input handlers can call it
            // without blocking.
            if (exception != null)
            {
                EditorErrorActive = true;
                EditorLastError = exception;
            }
        }

        /// <summary>
        /// An exception takes priority over script errors; each call shows at most one dialog.
        /// </summary>
        private void ShowErrorInternal()
        {
            if (EditorLastError != null)
            {
                int hiddenLines;
                string errorMsg = Program.CreateErrorMessage(EditorLastError, "Map editor error", out hiddenLines);
                string msg = String.Format("There was an error during the test.\r\n{0}\r\n\r\nYou will be returned to the map editor.", errorMsg);
                // The exception is cleared before the modal dialog opens so a later call does not
                // show it again, while EditorErrorActive keeps the world paused.
                EditorLastError = null;
                EditorErrorActive = true;
                using (SFDErrorDialog toDialog = new SFDErrorDialog(msg, true))
                {
                    toDialog.SetTitleText("Error - Returning to map editor");
                    toDialog.SetOKText("OK");
                    toDialog.ShowDialog();
                    toDialog.Dispose();
                }
                EditorErrorActive = false;

                // An exception ends the test: the next Update calls Leave and clears both error
                // fields.
                LeaveNextUpdate = true;
            }
            else
            {
                // Script errors do not end the test; after the dialog closes, Update resumes the
                // world.
                if (!String.IsNullOrEmpty(ScriptErrors))
                {
                    string msg = StateEditorTest.ScriptErrors;
                    // The text is taken and cleared in one step, so errors added later start a new
                    // batch.
                    ScriptErrors = "";
                    EditorErrorActive = true;
                    using (SFDErrorDialog toDialog = new SFDErrorDialog(msg, true))
                    {
                        if (Constants.ENABLE_MAP_SCRIPTS)
                        {
                            toDialog.SetTitleText("Script Error");
                        }
                        else
                        {
                            toDialog.SetTitleText("Script Error - Map scripts disabled in the config.ini");
                        }
                        toDialog.SetOKText("OK");
                        toDialog.ShowDialog();
                        toDialog.Dispose();
                    }
                    EditorErrorActive = false;
                }
            }
        }

        /// <summary>
        /// Times each batch of physics steps inside the UpdateGameWorld delegate; the delegate
        /// returns its milliseconds.
        /// </summary>
        Stopwatch m_slowUpdateStopwatch = new Stopwatch();
        /// <summary>
        /// Carries timing between frames; Load seeds UpdateThreadTimeLastValue.
        /// </summary>
        GameWorld.GameWorldUpdateValues m_updateValues = new GameWorld.GameWorldUpdateValues();
        /// <summary>
        /// Extension script paths saved across a restart and passed to PrepareAfterLoading in Load.
        /// </summary>
        List<string> m_extensionScripts = new List<string>();

        /// <summary>
        /// Updates game variables for gameplay
        /// </summary>
        /// <param name="elapsedGameTime">The elapsed ingame time</param>
        /// <param name="isRunningSlowly">Indicates if the game is running more than one step at the time</param>
        public void Update(double elapsedGameTime, bool isRunningSlowly)
        {
            // A pending leave is handled before any pending error, so the error fields are cleared
            // rather than shown again.
            if (LeaveNextUpdate)
            {
                LeaveNextUpdate = false;
                StateEditorTest.EditorErrorActive = false;
                StateEditorTest.EditorLastError = null;
                Leave();
                return;
            }

            // While any error is pending the world is frozen. If not windowed, SetFullscreen is
            // called with the current mode and nothing is shown; the dialog only appears once
            // FULLSCREEN is Windowed.
            if (StateEditorTest.EditorErrorActive || !String.IsNullOrWhiteSpace(ScriptErrors))
            {
                if (GameSFD.FULLSCREEN != FullscreenMode.Windowed)
                {
                    m_game.SetFullscreen(GameSFD.FULLSCREEN);
                }
                else
                {
                    this.ShowErrorInternal();
                }
                return;
            }

            // Any exception here is recorded through ShowError and shown by a later Update; the
            // test is not left immediately.
            try
            {
                m_gameInfo.Update((float)elapsedGameTime);
                // Local copy, so the delegate below works on the world seen at the start of this
                // frame.
                GameWorld gameWorldCopy = m_gameInfo.GameWorld;

                m_slowUpdateStopwatch.Stop();
                // NetTime.Now is in seconds; it is scaled to rounded milliseconds. Example: last
                // value 1000 and now 1.0164 s gives 1016, so updateTime is 16.
                m_updateValues.UpdateThreadTime = ((float)Math.Round(NetTime.Now * 1000));
                float updateTime = m_updateValues.UpdateThreadTime - m_updateValues.UpdateThreadTimeLastValue;

                if (gameWorldCopy != null)
                {
                    if (gameWorldCopy.MyLocalPlayerOne != null)
                    {
                        gameWorldCopy.MyLocalPlayerOne.HandleKeyTime();
                    }

                    // UpdateGameWorld picks the step count it and the values cst and t. The
                    // delegate runs it physics steps, flagging the last and first step. Example:
                    // it = 3 gives flags (false, true), (false, false), (true, false). It returns
                    // the batch time in milliseconds.
                    GameWorld.UpdateGameWorld(updateTime, m_updateValues, delegate(int it, float cst, float t)
                    {
                        m_slowUpdateStopwatch.Reset();
                        m_slowUpdateStopwatch.Start();
                        for (int i = 1; i <= it; ++i)
                        {
                            gameWorldCopy.Update(cst, t, i == it, i == 1); //Update physics
                        }
                        m_slowUpdateStopwatch.Stop();
                        return m_slowUpdateStopwatch.ElapsedMilliseconds;
                    });
                    //Update the game over data
                    gameWorldCopy.UpdateGameOver((float)elapsedGameTime * gameWorldCopy.SlowmotionHandler.SlowmotionModifier);
                    // Load sets GameOverMaxVotes to 1, so the single vote that KeyDownEvent can
                    // set is already the maximum.
                    if (gameWorldCopy.GameOverData.GameOverTimeOrVotesDone == true)
                    {
                        this.InitiateMapRestart(1);
                    }
                }
                else
                {
                    // With no world, the timing values are reset.
                    m_updateValues.Reset();
                }
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        /// <summary>
        /// Saves what the next Load needs from the current world, disposes that world, then
        /// requests State.EditorTestRun; the msBeforeRestart value is not read.
        /// </summary>
        private void InitiateMapRestart(int msBeforeRestart)
        {
            // Cleared first so only the current world's script paths are kept.
            m_extensionScripts.Clear();

            // Reset so the next Load gets no session data unless it is captured below.
            m_prevSessionData = null;
            m_gameInfo.DisposeLocalGameUsers();
            if (m_gameInfo.GameWorld != null)
            {
                try
                {
                    //Extension scripts pending for addition
                    foreach (string scriptPath in m_gameInfo.GameWorld.ExtensionScripts.Keys)
                    {
                        m_extensionScripts.Add(scriptPath);
                    }

                    //Session data
                    m_prevSessionData = m_gameInfo.GameWorld.SessionDataEntries;

                    m_gameInfo.DisposeGameWorld(false);
                }
                catch (Exception)
                {
                    // If reading or disposal throws, the world reference is dropped so the state
                    // change still goes ahead.
                    m_gameInfo.SetGameWorld(null);
                }
            }
            m_game.ChangeState(State.EditorTestRun);
        }

        /// <summary>
        /// Make special draws before any weapon enhancement effect has drawn
        /// </summary>
        /// <param name="elapsedGameTime">The elapsed ingame time</param>
        /// <param name="isRunningSlowly">Indicates if the game is running more than one step at the time</param>
        public void DrawBefore(double elapsedGameTime, bool isRunningSlowly)
        {
            // The draw methods differ from Update: after recording the error they call Leave
            // immediately.
            try
            {
                if (m_gameInfo.GameWorld != null)
                {
                    if (m_gameInfo.GameWorld.Weather != null)
                    {
                        // The camera area is recomputed before the weather is drawn with the
                        // current zoom.
                        m_gameInfo.GameWorld.CalculateCameraArea();
                        m_gameInfo.GameWorld.Weather.DrawWeatherSource((float)elapsedGameTime, Camera.Zoom);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError(ex);
                this.Leave();
            }
        }

        /// <summary>
        /// Checks if DrawBefore needs to be called
        /// </summary>
        public bool DoDrawBefore()
        {
            // All four Do* checks here return true, so every draw pass runs.
            return true;
        }

        /// <summary>
        /// Make world element draws
        /// </summary>
        /// <param name="elapsedGameTime">The elapsed ingame time</param>
        /// <param name="isRunningSlowly">Indicates if the game is running more than one step at the time</param>
        public void DrawWE(double elapsedGameTime, bool isRunningSlowly)
        {
            try
            {
                if (m_gameInfo.GameWorld != null)
                {
                    m_gameInfo.GameWorld.CalculateCameraArea();
                    m_gameInfo.GameWorld.DrawWorld(elapsedGameTime);
                }
            }
            catch (Exception ex)
            {
                ShowError(ex);
                this.Leave();
            }
        }

        public bool DoDrawWE()
        {
            return true;
        }

        /// <summary>
        /// Make 'non' element draws
        /// </summary>
        /// <param name="elapsedGameTime">The elapsed ingame time</param>
        /// <param name="isRunningSlowly">Indicates if the game is running more than one step at the time</param>
        public void DrawNE(double elapsedGameTime, bool isRunningSlowly)
        {
            try
            {
                m_gameInfo.DrawGUI((float)elapsedGameTime);
            }
            catch (Exception ex)
            {
                ShowError(ex);
                this.Leave();
            }
        }

        public bool DoDrawNE()
        {
            return true;
        }

        /// <summary>
        /// Make special draws after everything else has been drawn
        /// </summary>
        /// <param name="elapsedGameTime">The elapsed ingame time</param>
        /// <param name="isRunningSlowly">Indicates if the game is running more than one step at the time</param>
        public void DrawAfter(double elapsedGameTime, bool isRunningSlowly)
        {
            if (m_gameInfo.GameWorld != null)
            {
                // Draws only the debug mouse line.
                m_gameInfo.GameWorld.DrawDebug(GameWorld.DrawDebugFlags.DrawDebugMouseLine);
            }
        }

        public bool DoDrawAfter()
        {
            return true;
        }

        /// <summary>
        /// Mouse click event
        /// </summary>
        /// <param name="mouseSelection">Object that holds mouse location</param>
        public void MouseClick(Rectangle mouseSelection)
        {
        }

        /// <summary>
        /// Mouse move event
        /// </summary>
        /// <param name="currentLocation">Current mouse location</param>
        /// <param name="previouslyLocation">Previously mouse location</param>
        public void MouseMove(Point currentLocation, Point previouslyLocation)
        {
        }

        private void MiddleButton_ScrollEvent(Rectangle mouseSelection, int scrollValue)
        {
        }

        /// <summary>
        /// Keys are ignored until Load has finished. The camera toggle is checked before the
        /// switch, so it acts for any key bound to it.
        /// </summary>
        public void KeyPress(Keys key)
        {
            try
            {
                if (m_isLoaded == false)
                {
                    return;
                }
                if (key == Camera.ToggleCameraKey)
                {
                    if (m_gameInfo.GameWorld != null)
                    {
                        m_gameInfo.GameWorld.ToggleCameraMode();
                    }
                }
                switch (key)
                {
                    case Keys.Enter:
                        {
                            break;
                        }
                    case Keys.Escape:
                        {
                            // Escape first cancels chat if possible and does nothing while chat is
                            // open; in fullscreen it calls ToggleFullscreen instead of leaving.
                            if (!GameChat.EscCancelsChat() && !GameChat.ChatActive)
                            {
                                if (GameSFD.IS_FULLSCREEN)
                                {
                                    m_game.ToggleFullscreen();
                                }
                                else
                                {
                                    this.Leave();
                                }
                            }
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                ShowError(ex);
                this.Leave();
            }
        }

        /// <summary>
        /// Leaves the mode
        /// </summary>
        public void Leave()
        {
            // Returns to the map editor; Deactivate then disposes the test world.
            m_game.ChangeState(State.Editor);
        }

        /// <summary>
        /// Called when the state is deactivated
        /// </summary>
        public void Deactivate()
        {
            // Clears pending script errors and saved restart data, disposes the local users and
            // the world, and unsubscribes input.
            ScriptErrors = "";
            m_extensionScripts.Clear();

            m_prevSessionData = null;
            m_gameInfo.DisposeLocalGameUsers();
            m_gameInfo.DisposeGameWorld(false);
            // Fixed time step stays off here; timing is handled by UpdateGameWorld.
            m_game.IsFixedTimeStep = false;

            if (m_keysHookedUp)
            {
                GameChat.EnterMessageEvent -= new GameChat.EnterMessage(this.GameChat_EnterMessageEvent);
                SFD.Input.Keyboard.KeyDownEvent -= new SFD.Input.KeyDownEvent(this.KeyDownEvent);
                SFD.Input.Keyboard.KeyUpEvent -= new SFD.Input.KeyUpEvent(this.KeyUpEvent);
                SFD.Input.Mouse.MiddleButton.ScrollEvent -= new SFD.Input.ScrollEvent(this.MiddleButton_ScrollEvent);
                m_keysHookedUp = false;
            }
        }

        /// <summary>
        /// Called when the state is activated
        /// </summary>
        public void Activate()
        {
            // Clears stale error state from an earlier test so Update does not act on it.
            StateEditorTest.ErrorShown = false;
            StateEditorTest.EditorLastError = null;
            LeaveNextUpdate = false;

            //First update!
            m_game.IsFixedTimeStep = false;

            if (!m_keysHookedUp)
            {
                GameChat.EnterMessageEvent += new GameChat.EnterMessage(this.GameChat_EnterMessageEvent);
                SFD.Input.Keyboard.KeyDownEvent += new SFD.Input.KeyDownEvent(this.KeyDownEvent);
                SFD.Input.Keyboard.KeyUpEvent += new SFD.Input.KeyUpEvent(this.KeyUpEvent);
                SFD.Input.Mouse.MiddleButton.ScrollEvent += new SFD.Input.ScrollEvent(MiddleButton_ScrollEvent);
                m_keysHookedUp = true;
            }
        }

        private void GameChat_EnterMessageEvent(string message)
        {
            // The message is trimmed first, so leading spaces before "/" still make it a command.
            message = message.Trim();
            if (message.StartsWith("/"))
            {
                if (m_gameInfo.GameWorld != null)
                {
                    var handleCommandArgs = new HandleCommandArgs();
                    handleCommandArgs.command = message;
                    // When there is no local player, the command is attributed to user identifier
                    // 0.
                    handleCommandArgs.UserIdentifier = m_gameInfo.GameWorld.MyLocalPlayerOne != null ? m_gameInfo.GameWorld.MyLocalPlayerOne.UserIdentifier : 0;
                    handleCommandArgs.origin = HandleCommandOrigin.User;

                    // The pass message is shown only when the command succeeds and sets
                    // globalMessageCommand.
                    if (m_gameInfo.HandleCommand(handleCommandArgs))
                    {
                        if (!String.IsNullOrEmpty(handleCommandArgs.globalMessageCommand))
                        {
                            ChatMessage.Show(Profile.Player1Profile.Name + " '" + handleCommandArgs.globalMessageCommand + "' passed", Color.ForestGreen, "", false);
                        }
                    }
                }
            }
            else
            {
                // Plain chat is only echoed locally.
                ChatMessage.Show(message, Color.White, "", false);
            }
        }

        /// <summary>
        /// This needs to be called whenever the window change its' size
        /// </summary>
        public void PositionElements()
        {
            GameChat.PositionElements();
            if (m_gameInfo.GameWorld != null)
            {
                m_gameInfo.GameWorld.PositionElements();
            }
        }

        //  Gets a value indicating whether the state wants the loading screen to be shown before it is loaded
        public bool ShowLoading
        {
            // No loading screen is shown for this state.
            get { return false; }
        }

        /// <summary>
        /// Loads the content used with this state. Loading state can be updated for a loading process.
        /// </summary>
        public void Load(ref LoadState loadingState)
        {
            // Order matters: users are recreated before the world loads, and SpawnUsers runs after
            // SetGameWorld so the users are placed into the new world.
            GameChat.PositionElements();

            m_gameInfo.DisposeLocalGameUsers();
            m_gameInfo.CreateLocalGameUser(0, 0);

            // Cheat world state is reset for each test run.
            Cheat.World.Reset();

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.map"));

            try
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "Map Editor Test: Loading world");

                //Create the game world
                StateEditor.m_mapMemoryStream.Position = 0;
                // The stream is rewound first because each load, including restarts, reads the
                // same editor stream from its start.
                GameWorld worldCopy = MapHandler.Load(StateEditor.m_mapMemoryStream, new IDCounter(GameOwnerEnum.Local), GameOwnerEnum.Local);

                m_gameInfo.SetGameWorld(worldCopy);
                // Null on a first run; after a restart, this is the previous world's session data.
                worldCopy.SessionDataEntries = m_prevSessionData;

                //Spawn local users
                m_gameInfo.SpawnUsers();

                //Load extension scripts if exists
                worldCopy.PrepareAfterLoading(m_extensionScripts);

                //Get first player and set flash (For cameramode player spectating)
                if (worldCopy != null)
                {
                    Player myLocalPlayerOne = worldCopy.MyLocalPlayerOne;
                    if (myLocalPlayerOne != null)
                    {
                        // Flashes the local player so the spectating camera mode can pick it out.
                        myLocalPlayerOne.Flash = true;
                    }
                    worldCopy.CalculateTransitionCicle();
                }

                // One vote is enough to finish game over in a single-player test.
                worldCopy.GameOverData.GameOverMaxVotes = 1;
                // Seeds the last time so the first Update measures from the end of loading, not
                // from zero.
                m_updateValues.UpdateThreadTimeLastValue = ((float)Math.Round(NetTime.Now * 1000));
                this.PositionElements();
            }
            catch (Exception ex)
            {
                // On failure the error dialog is shown and the next Update leaves; m_isLoaded is
                // still set below, so key presses are handled.
                string msg = LanguageHelper.GetText("error.mapEditor.loadingFailed", ex.ToString());
                using (SFDErrorDialog toDialog = new SFDErrorDialog(msg, true))
                {
                    toDialog.ShowDialog();
                }
                this.LeaveNextUpdate = true;
            }

            m_isLoaded = true;
        }

        /// <summary>
        /// Checks if the game has completed loading yet (not the loading process, only the whole loading!)
        /// </summary>
        public bool IsLoaded()
        {
            // Always false.
            return false;
        }

        /// <summary>
        /// Dispose all resources allocated to the state (menu)
        /// </summary>
        public void Dispose()
        {
            // Releases the saved data and the GameInfo; m_gameInfo is null afterwards.
            m_extensionScripts.Clear();

            m_prevSessionData = null;

            if (m_gameInfo != null)
            {
                m_gameInfo.Dispose();
                m_gameInfo = null;
            }
        }

        public void GameClosing(object sender, FormClosingEventArgs e)
        {
            // Closing the window is cancelled and sends the user back to the editor instead.
            e.Cancel = true;
            m_game.ChangeState(State.Editor);
        }

        public void KeyUpEvent(Keys key)
        {
            if (m_gameInfo.GameWorld != null)
            {
                // Input is dropped while GameSFD.MainInputPaused is set.
                if (!GameSFD.MainInputPaused)
                {
                    HandleKeyEvent(key, VIRTUAL_KEY_EVENT.Released);
                }
            }
        }

        public void KeyDownEvent(Keys key)
        {
            if (m_gameInfo.GameWorld != null)
            {
                if (!GameSFD.MainInputPaused)
                {
                    // Votes are checked on every key press; the vote key also sets the game over
                    // vote count to 1 when the round is over.
                    m_gameInfo.VoteInfo.CheckVotes(key);
                    if (key == GameSFD.m_keyVoteNextRound && m_gameInfo.GameWorld.GameOverData.IsOver)
                    {
                        m_gameInfo.GameWorld.GameOverData.GameOverVotes = 1;
                    }

                    this.HandleKeyEvent(key, VIRTUAL_KEY_EVENT.Pressed);
                }
            }
        }

        private void HandleKeyEvent(Keys key, VIRTUAL_KEY_EVENT keyEvent)
        {
            // Enter and Escape never reach the player; Escape is handled by KeyPress.
            switch (key)
            {
                case Keys.Enter:
                case Keys.Escape:
                    return;
            }
            if (m_gameInfo.GameWorld == null)
            {
                return;
            }
            Player myLocalPlayerOne = m_gameInfo.GameWorld.MyLocalPlayerOne;
            // Keys are forwarded only when the local player exists and accepts input.
            if (myLocalPlayerOne != null && myLocalPlayerOne.IsInputEnabled)
            {
                // One physical key can map to several virtual keys, and each is forwarded with the
                // pressed or released state.
                List<VirtualKey> keyList = VirtualKeyboard.TranslateKey(key, 1);

                foreach (VirtualKey vKey in keyList)
                {
                    myLocalPlayerOne.HandlePlayerKeyUpdate(vKey.VirtualKeyValue, keyEvent == VIRTUAL_KEY_EVENT.Pressed, Player.PlayerInputType.ByRules, false);
                    // Movement direction is rechecked after each virtual key update.
                    myLocalPlayerOne.VirtualKeyboard.CheckFlippedMovemet();
                }
            }
        }
    }
}
