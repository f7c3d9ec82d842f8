/*
 * Game state the DS uses to show a preview of the running match through its own Client. Load
 * positions the UI and, unless the preview is hidden, loads the client's map. Update watches the
 * client state, and the three draw passes stay idle until the client first reaches the Game state.
 * Activate sends a LoadingDone notification to the DS on the first activation only. GameClosing
 * turns a window close into a hide-preview command unless the game itself is shutting down.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using NetMessage = SFD.NetMessage;
using System.IO;
using Path = System.IO.Path;
using SFD.Tiles;

namespace SFD.States
{
    public class StateDSHome : IState
    {
        private GameSFD m_game;
        private bool m_isLoaded;
        private bool m_isActivated;
        /// <summary>
        /// Starts false and is reset to false by Load when a client exists; set true once Update
        /// sees the client in the Game state, and it gates every draw pass.
        /// </summary>
        private bool m_startSignalReceived;

        private Microsoft.Xna.Framework.Content.ContentManager m_content { get { return GameSFD.Handle.Content; } }
        private Microsoft.Xna.Framework.Graphics.SpriteBatch m_spriteBatch { get { return GameSFD.Handle.m_spriteBatch; } }
        private Microsoft.Xna.Framework.Graphics.GraphicsDevice m_graphicsDevice { get { return GameSFD.Handle.GraphicsDeviceManager.GraphicsDevice; } }

        /// <summary>
        /// Null when there is no client.
        /// </summary>
        public GameWorld GetActiveGameWorld() { return m_game.Client == null ? null : m_game.Client.GameWorld; }

        public StateDSHome(GameSFD game) { m_game = game; }

        public void Update(double elapsedGameTime, bool isRunningSlowly)
        {
            if (m_game.Client != null)
            {
                if (m_game.Client.CurrentState != ServerClientState.Game)
                {
                    // Tips stay on for every client state other than Game.
                    GameplayTips.TipsActive = true;
                }
                else
                {
                    GameplayTips.TipsActive = false;
                    // Never cleared here, so drawing continues if the client later leaves the Game
                    // state; only Load resets it.
                    m_startSignalReceived = true;
                }
            }
        }
        public void DrawBefore(double elapsedGameTime, bool isRunningSlowly)
        {
            if (!m_startSignalReceived)
                return;

            Client client = m_game.Client;
            if (client != null)
            {
                GameWorld gameWorld = client.GameWorld;
                if (gameWorld != null && gameWorld.Weather != null)
                {
                    lock (client.ClientUpdateLockObject)
                    {
                        // Weather is read again after taking the client's update lock, so the draw
                        // uses the value seen under the lock rather than the one from the unlocked
                        // check.
                        if (gameWorld.Weather != null)
                        {
                            gameWorld.CalculateCameraArea();
                            gameWorld.Weather.DrawWeatherSource((float)elapsedGameTime, Camera.Zoom);
                        }
                    }
                }
            }
        }
        public bool DoDrawBefore() { return true; }
        public void DrawWE(double elapsedGameTime, bool isRunningSlowly)
        {
            if (!m_startSignalReceived)
                return;

            Client client = m_game.Client;
            if (client != null)
            {
                GameWorld gameWorld = client.GameWorld;
                if (gameWorld != null)
                    gameWorld.DrawWorld(elapsedGameTime);
            }
        }
        public bool DoDrawWE() { return true; }
        public void DrawNE(double elapsedGameTime, bool isRunningSlowly)
        {
            if (!m_startSignalReceived)
                return;

            Client client = m_game.Client;
            if (client != null)
            {
                // Only the world's presence is checked, although the GUI drawn belongs to the
                // client's GameInfo.
                if (client.GameWorld != null)
                    client.GameInfo.DrawGUI((float)elapsedGameTime);
            }
        }
        public bool DoDrawNE() { return true; }
        public void DrawAfter(double elapsedGameTime, bool isRunningSlowly) { }
        public bool DoDrawAfter() { return false; }

        public void MouseClick(Microsoft.Xna.Framework.Rectangle mouseSelection) { }
        public void MouseMove(Microsoft.Xna.Framework.Point currentLocation, Microsoft.Xna.Framework.Point previouslyLocation) { }
        public void KeyPress(Microsoft.Xna.Framework.Input.Keys key)
        {
            // Keys are ignored when there is no client or while it is loading.
            if (m_game.Client == null || m_game.Client.CurrentState == ServerClientState.Loading)
                return;

            if (key == Camera.ToggleCameraKey &&
                m_game.Client != null &&
                m_game.Client.GameWorld != null)
            {
                m_game.Client.GameWorld.ToggleCameraMode();
            }
        }

        /// <summary>
        /// Dispose is empty, so deactivating keeps m_isActivated and m_startSignalReceived as they
        /// are.
        /// </summary>
        public void Deactivate() { Dispose(); }
        public void Activate()
        {
            GameMenu.SetMenuActive(false);
            GameMenu.SetScoreboardActive(false);
            GameChat.InLobby(false);
            // Menu, scoreboard and lobby chat are turned off on every activation, but clearing the
            // chat and the LoadingDone notification happen once per instance.
            if (!m_isActivated)
            {
                GameChat.ClearChat();
                new DSInfoNotification.LoadingDone().Notify();
                m_isActivated = true;
            }
        }
        public void PositionElements()
        {
            GameChat.PositionElements();
            if (m_game.Client != null &&
                m_game.Client.GameWorld != null)
            {
                m_game.Client.GameWorld.PositionElements();
            }
        }

        public bool ShowLoading { get { return false; } }
        public void Load(ref LoadState loadingState)
        {
            PositionElements();
            m_isLoaded = true;
            if (m_game.Client != null)
            {
                m_startSignalReceived = false;
                // When this returns true the map is not loaded and m_startSignalReceived stays
                // false, so nothing is drawn.
                if (Utils.CheckHideDSPreview())
                    return;

                // With the preview hidden, the game is told to keep it hidden and loading is
                // skipped.
                if (!m_game.DSPreviewVisible)
                {
                    m_game.DSTogglePreview(false);
                    return;
                }

                m_game.ShowLoadingText(LanguageHelper.GetText("loading.map"));
                // A non-empty return value is an error text, which is shown in the message stack;
                // loading is not retried.
                string err = m_game.Client.Load();
                if (!string.IsNullOrEmpty(err))
                {
                    MessageStack.Show(err, MessageStackType.Error);
                }
            }
        }

        /// <summary>
        /// Reports not loaded even after Load has run; m_isLoaded is set but not read here.
        /// </summary>
        public bool IsLoaded() { return false; }
        public void Dispose() { }


        public void GameClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // While the game is not closing, the form close is cancelled and the preview is hidden
            // instead. The TogglePreview command is handled on a task, so the hiding happens after
            // this method returns.
            if (!GameSFD.Closing)
            {
                new DSCommand.TogglePreview(false).Execute(); ;
                e.Cancel = true;
            }
        }
    }
}
