using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using SFD;
using System;
using System.Windows.Forms;

namespace SFD.States
{
    /// <summary>
    /// Game-session state. Its draw passes stay idle until the client first reports
    /// ServerClientState.Game in Update, and the loading screen is requested until then.
    /// </summary>
    public class StateGame : IState
    {
        GameSFD m_game;

        bool m_isLoaded = false;
        bool m_startSignalReceived = false;

        bool m_keysHookedUp = false;

        ContentManager m_content { get { return GameSFD.Handle.Content; } }
        SpriteBatch m_spriteBatch { get { return GameSFD.Handle.m_spriteBatch; } }
        GraphicsDevice m_graphicsDevice { get { return GameSFD.Handle.GraphicsDeviceManager.GraphicsDevice; } }

        /// <summary>
        /// Returns the game world used by this state
        /// </summary>
        public GameWorld GetActiveGameWorld()
        {
            // Returns null both before a client exists and before the client has a world.
            if (m_game != null && m_game.Client != null)
            {
                return m_game.Client.GameWorld;
            }
            return null;
        }

        /// <summary>
        /// Initializes a new instance of the StateGame class
        /// </summary>
        /// <param name="game">GameSFD object</param>
        public StateGame(GameSFD game)
        {
            m_game = game;
        }

        /// <summary>
        /// Updates game variables for gameplay
        /// </summary>
        /// <param name="elapsedGameTime">The elapsed ingame time</param>
        /// <param name="isRunningSlowly">Indicates if the game is running more than one step at the time</param>
        public void Update(double elapsedGameTime, bool isRunningSlowly)
        {
            // Gameplay tips stay on while the client is in any state other than Game. The start
            // signal is only raised once the Game state is reached.
            if (m_game.Client.CurrentState != ServerClientState.Game)
            {
                if (GameplayTips.TipsActive == false)
                {
                    GameplayTips.TipsActive = true;
                }
                return;
            }
            else
            {
                if (GameplayTips.TipsActive == true)
                {
                    GameplayTips.TipsActive = false;
                }
            }
            // Once set, this stays true until the next Load resets it, even if the client later
            // leaves the Game state.
            this.m_startSignalReceived = true;
        }

        /// <summary>
        /// Make special draws before any weapon enhancement effect has drawn
        /// </summary>
        /// <param name="elapsedGameTime">The elapsed ingame time</param>
        /// <param name="isRunningSlowly">Indicates if the game is running more than one step at the time</param>
        public void DrawBefore(double elapsedGameTime, bool isRunningSlowly)
        {
            if (m_startSignalReceived == false)
            {
                return;
            }

            // The client and world are each read once into locals. A concurrent change to
            // m_game.Client can then not turn a checked reference into null partway through the
            // draw.
            Client clientCopy = m_game.Client;
            if (clientCopy != null)
            {
                GameWorld gameWorldCopy = clientCopy.GameWorld;
                if (gameWorldCopy != null)
                {
                    if (gameWorldCopy.Weather != null)
                    {
                        // lockTaken tells the finally block whether Monitor.Enter actually
                        // acquired the lock. Exit is only called on a lock that is held.
                        bool lockTaken = false;
                        try
                        {
                            System.Threading.Monitor.Enter(clientCopy.ClientUpdateLockObject, ref lockTaken);
                            // Weather is checked again under the client update lock, because it
                            // may change between the first check and lock acquisition.
                            if (gameWorldCopy.Weather != null)
                            {
                                // The camera area is recalculated under the same lock before the
                                // weather source is drawn from it.
                                gameWorldCopy.CalculateCameraArea();
                                gameWorldCopy.Weather.DrawWeatherSource((float)elapsedGameTime, Camera.Zoom);
                            }
                        }
                        finally
                        {
                            if (lockTaken) System.Threading.Monitor.Exit(clientCopy.ClientUpdateLockObject);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks if DrawBefore needs to be called
        /// </summary>
        public bool DoDrawBefore()
        {
            return true;
        }

        /// <summary>
        /// Make world element draws
        /// </summary>
        /// <param name="elapsedGameTime">The elapsed ingame time</param>
        /// <param name="isRunningSlowly">Indicates if the game is running more than one step at the time</param>
        public void DrawWE(double elapsedGameTime, bool isRunningSlowly)
        {
            if (m_startSignalReceived == false)
            {
                return;
            }

            Client clientCopy = m_game.Client;

            if (clientCopy != null)
            {
                GameWorld gameWorldCopy = clientCopy.GameWorld;
                if (gameWorldCopy != null)
                {
                    gameWorldCopy.DrawWorld(elapsedGameTime);
                }
            }
        }

        /// <summary>
        /// Checks if DrawWE needs to be called
        /// </summary>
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
            if (m_startSignalReceived == false)
            {
                return;
            }

            Client clientCopy = m_game.Client;

            if (clientCopy != null)
            {
                clientCopy.GameInfo.DrawGUI((float)elapsedGameTime);
            }
        }

        /// <summary>
        /// Checks if DrawNE needs to be called
        /// </summary>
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
        }

        /// <summary>
        /// Checks if DrawAfter needs to be called
        /// </summary>
        public bool DoDrawAfter()
        {
            // Reports that DrawAfter is not needed. DrawAfter itself does nothing.
            return false;
        }

        /// <summary>
        /// Mouse click event
        /// </summary>
        /// <param name="mouseSelection">Object that holds mouse loaction</param>
        public void MouseClick(Rectangle mouseSelection)
        {
        }

        /// <summary>
        /// Mouse move event
        /// </summary>
        /// <param name="currentLocation">Current mouse loaction</param>
        /// <param name="previouslyLocation">Previously mouse loaction</param>
        public void MouseMove(Point currentLocation, Point previouslyLocation)
        {
        }

        /// <summary>
        /// While the client is loading, every key is ignored, including the camera toggle.
        /// </summary>
        public void KeyPress(Keys key)
        {
            if (m_game.Client.CurrentState == ServerClientState.Loading)
            {
                return;
            }

            if (key == Camera.ToggleCameraKey)
            {
                if (m_game.Client != null)
                {
                    if (m_game.Client.GameWorld != null)
                    {
                        m_game.Client.GameWorld.ToggleCameraMode();
                    }
                }
            }
        }

        /// <summary>
        /// Leaves the mode and goes back to the main menu
        /// </summary>
        public void Leave()
        {
            m_game.ChangeState(State.MainMenu);
        }

        /// <summary>
        /// Called when the state is deactivated
        /// </summary>
        public void Deactivate()
        {
            //Free input
            if (m_keysHookedUp == true)
            {
                SFD.Input.Keyboard.KeyDownEvent -= new SFD.Input.KeyDownEvent(this.MLKeyboard_KeyDownEvent);
                SFD.Input.Keyboard.KeyUpEvent -= new SFD.Input.KeyUpEvent(this.MLKeyboard_KeyUpEvent);
                m_keysHookedUp = false;
            }
        }

        /// <summary>
        /// Called when the state is activated
        /// </summary>
        public void Activate()
        {
            TitleMusic.Stop();

            //Free input
            if (m_keysHookedUp == false)
            {
                SFD.Input.Keyboard.KeyDownEvent += new SFD.Input.KeyDownEvent(this.MLKeyboard_KeyDownEvent);
                SFD.Input.Keyboard.KeyUpEvent += new SFD.Input.KeyUpEvent(this.MLKeyboard_KeyUpEvent);
                m_keysHookedUp = true;
            }
        }

        void MLKeyboard_KeyUpEvent(Microsoft.Xna.Framework.Input.Keys key)
        {
            // The client reference is read once, so the null check and the call see the same
            // object.
            Client clientCopy = m_game != null ? m_game.Client : null;
            if (clientCopy != null)
            {
                clientCopy.KeyUpEvent(key);
            }
        }

        void MLKeyboard_KeyDownEvent(Microsoft.Xna.Framework.Input.Keys key)
        {
            Client clientCopy = m_game != null ? m_game.Client : null;
            if (clientCopy != null)
            {
                clientCopy.KeyDownEvent(key);
            }
        }

        /// <summary>
        /// This needs to be called whenever the window change its' size
        /// </summary>
        public void PositionElements()
        {
            GameChat.PositionElements();
            if (m_game.Client != null)
            {
                if (m_game.Client.GameWorld != null)
                {
                    m_game.Client.GameWorld.PositionElements();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the state wants the loading screen to be shown before it is loaded
        /// </summary>
        public bool ShowLoading
        {
            // The loading screen is requested until the start signal arrives from Update.
            get { return !m_startSignalReceived; }
        }

        /// <summary>
        /// Loads the content used with this state. Loading state can be updated for a loading process.
        /// </summary>
        public void Load(ref LoadState loadingState)
        {
            GameplayTips.SetTip(GameplayTips.Tip.Random);
            PositionElements();

            m_isLoaded = true;
            // Reset on every load, so draws and ShowLoading wait for the Game state again in the
            // new session.
            m_startSignalReceived = false;

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.map"));
            string errorMsg = m_game.Client.Load();
            // An empty or null result from Client.Load means success. Any other text is treated as
            // the error message to show.
            if (String.IsNullOrEmpty(errorMsg))
            {
                if (m_game.Client != null)
                {
                    if (m_game.Client.GameWorld != null)
                    {
                        GameWorld gameWorldCopy = m_game.Client.GameWorld;

                        Player myLocalPlayerOne = gameWorldCopy.MyLocalPlayerOne;
                        if (myLocalPlayerOne != null)
                        {
                            myLocalPlayerOne.Flash = true;
                        }
                        gameWorldCopy.CalculateTransitionCicle();
                    }
                }
            }
            else
            {
                // On failure the state returns to the main menu, and the error is then pushed onto
                // the message stack.
                this.Leave();
                MessageStack.Show(errorMsg, MessageStackType.Error);
            }
        }

        /// <summary>
        /// Checks if the game has completed loading yet (not the loading process, only the whole loading!)
        /// </summary>
        public bool IsLoaded()
        {
            // Always reports not loaded, independent of m_isLoaded.
            return false;
        }

        /// <summary>
        /// Dispose all resources allocated to the state (menu)
        /// </summary>
        public void Dispose()
        {
        }

        public void GameClosing(object sender, FormClosingEventArgs e)
        {
        }
    }
}
