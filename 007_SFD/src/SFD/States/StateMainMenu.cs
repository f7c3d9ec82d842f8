/*
 * Shows the main menu over a muted, self-running preview of a random official map. Each frame it
 * draws a drifting grid, a scrolling news ticker and the MainMenuPanel, which receives all mouse
 * and key input. Activate shuts down networking and asks for a preview. That request passes from a
 * countdown in DrawNE to a flag checked in Update, which starts a one-shot System.Timers.Timer.
 * The timer's handler builds a new GameInfo on a pool thread and swaps it in. Update steps the
 * preview world on NetTime-based time, swings the camera zoom, and moves the logo and grid.
 * m_closeLockObject is held by the timer handler, so Dispose and GameClosing can wait for an
 * in-flight load to finish.
 */
using System;
using System.Diagnostics;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SFD;
using SFD.MenuControls;
using SFD.Tiles;

namespace SFD.States
{
    public class StateMainMenu : IState
    {
        private GameSFD m_game;
        /// <summary>
        /// The timer handler replaces this reference as a whole, so the main thread sees either the
        /// old or the new GameInfo.
        /// </summary>
        private GameInfo m_gameInfo;

        /// <summary>
        /// This field is non-null exactly while a preview load is scheduled or running; the Elapsed
        /// handler sets it back to null.
        /// </summary>
        private System.Timers.Timer m_gamePreviewLoadTimer;

        private MainMenuPanel m_mainMenuPanel;

        private Texture2D m_logoTexture;
        /// <summary>
        /// This sets the offset used in PositionElements: logoScale = (HEIGHT - m_logoY) / texture
        /// height, using integer division.
        /// </summary>
        private int m_logoY = 160;
        /// <summary>
        /// The logo starts at the right edge of the screen. PositionElements clamps it there and
        /// sets it moving left.
        /// </summary>
        private float logoX = GameSFD.WIDTHf;
        private int logoScale;
        private float logoSpeed;
        private int logoDir;

        private Texture2D m_gridTexture;
        /// <summary>
        /// gridPos stays in the range [0, gridSize) through the modulo in Update, and shifts every
        /// tile diagonally.
        /// </summary>
        private float gridPos = 0;
        private float gridSpeed = 0.075f;
        private int gridSize = 40;

        //News Messages
        private string[] m_newsMessages;
        /// <summary>
        /// With no messages fetched, the index is -1. The very low start position puts the ticker
        /// past its left limit, so the first draw with text resets it to the right edge and
        /// advances the index.
        /// </summary>
        private int m_newsMessagesIndex = -1;
        private float m_newsMessagesPosition = -99999;
        private TextInfo m_newsMessage;
        private int m_newsTextWindowSizeRightSize;
        private Rectangle m_newsTextWindowsRightRect = new Rectangle();

        /// <summary>
        /// When true, the zoom is rising toward 2.75; when false, it is falling toward 2.25.
        /// </summary>
        private bool m_cameraZoomingIncrement;

        /// <summary>
        /// This holds the UpdateThreadTime values used to measure time between world updates.
        /// Dispose sets it to null, so Load must run before Update.
        /// </summary>
        private GameWorld.GameWorldUpdateValues m_updateValues;
        private Stopwatch m_slowUpdateStopwatch;

        private bool m_keysHookedUp;

        /// <summary>
        /// This counts down once per DrawNE call. When it reaches zero, m_loadPreviewMapNextUpdate
        /// is set and Update starts the load.
        /// </summary>
        private int m_loadPreviewMapDrawDelay;
        private bool m_loadPreviewMapNextUpdate;

        //When just leaving a game then this will lock the LobbyScreen from spawning a new thread to load a map while
        //the game is closing
        private object m_closeLockObject = new object();

        private ContentManager m_content
        {
            get { return GameSFD.Handle.Content; }
        }

        private SpriteBatch m_spriteBatch
        {
            get { return GameSFD.Handle.m_spriteBatch; }
        }

        private GraphicsDevice m_graphicsDevice
        {
            get { return GameSFD.Handle.GraphicsDeviceManager.GraphicsDevice; }
        }

        internal bool LoadingPreviewInProgress()
        {
            // The result is true while the one-shot preview timer exists, from LoadPreviewMapStart
            // until the Elapsed handler clears it.
            return m_gamePreviewLoadTimer != null;
        }

        public GameWorld GetActiveGameWorld()
        {
            // The result is null until a preview map has loaded, or after a failed load.
            return m_gameInfo.GameWorld;
        }

        public StateMainMenu(GameSFD game)
		{
			m_game = game;
            // The constructor creates only an empty local GameInfo. Load must still create the
            // stopwatch, update values, textures and panel that Update and DrawNE use.
            m_gameInfo = new GameInfo(GameOwnerEnum.Local);
        }
			
		public void Update(double elapsedGameTimeRoot, bool isRunningSlowly)
		{
            // The request is acted on only if no load is running, and the flag is cleared either
            // way. The current world, the local users and textures are cleaned up before the new
            // load starts.
            if (m_loadPreviewMapNextUpdate == true)
            {
                if(m_gamePreviewLoadTimer == null)
                {
                    m_gameInfo.DisposeGameWorld(false);
                    m_gameInfo.DisposeLocalGameUsers();
                    GameSFD.Handle.DoTextureCleanup(false);
                    this.LoadPreviewMapStart();
                }
                m_loadPreviewMapNextUpdate = false;
            }

            float elapsedGameTime = (float)elapsedGameTimeRoot;

            // Each elapsed unit changes the zoom by 0.0001, so a swing from 2.25 to 2.75 takes
            // 5000 units. Rising stops once the zoom reaches 2.75, and falling stops once it drops
            // below 2.25. ZoomUpscaled is kept 0.2% above Zoom.
            if (m_cameraZoomingIncrement == true)
            {
                Camera.Zoom += elapsedGameTime * 0.0001f;
                Camera.ZoomUpscaled = Camera.Zoom * 1.002f;
                m_cameraZoomingIncrement = Camera.Zoom < 2.75f;
            }
            else
            {
                Camera.Zoom -= elapsedGameTime * 0.0001f;
                Camera.ZoomUpscaled = Camera.Zoom * 1.002f;
                m_cameraZoomingIncrement = Camera.Zoom < 2.25f;
            }

            // The value is NetTime in whole milliseconds. Its difference from
            // UpdateThreadTimeLastValue is the time handed to UpdateGameWorld, which the timer
            // handler seeds right after a map loads.
            m_slowUpdateStopwatch.Stop();
            m_updateValues.UpdateThreadTime = (float)Math.Round(Lidgren.Network.NetTime.Now * 1000);
            float updateGameItteration = m_updateValues.UpdateThreadTime - m_updateValues.UpdateThreadTimeLastValue;

            // The world is copied to a local so the delegate keeps stepping the same world even if
            // the timer handler swaps m_gameInfo during this update.
            GameWorld gameWorld = m_gameInfo.GameWorld;
            if (gameWorld == null)
            {
                // With no world, the update values are reset.
                m_updateValues.Reset();
            }
            else
            {
                GameWorld.UpdateGameWorld(
                    updateGameItteration,
                    m_updateValues,
                    delegate(int it, float cst, float t)
                    {
                        // The callback runs it fixed steps of cst each, flagging the first and the
                        // last step. It returns the milliseconds those steps took, as measured by
                        // the stopwatch.
                        m_slowUpdateStopwatch.Reset();
                        m_slowUpdateStopwatch.Start();
                        for (int i = 1; i <= it; i++)
                        {
                            gameWorld.Update(cst, t, i == it, i == 1);
                        }
                        m_slowUpdateStopwatch.Stop();
                        return m_slowUpdateStopwatch.ElapsedMilliseconds;
                    });
            }

            //Calculate the logo scroller.
            float _maxscroll = m_logoTexture.Width * logoScale - GameSFD.WIDTH / 2;
            // The logo bounces between -_maxscroll and half the screen width. For example, with
            // width 400, scale 3 and WIDTH 1280, _maxscroll is 1200 - 640 = 560, so logoX runs
            // between -560 and 640.
            logoX += (float)(elapsedGameTime) * (float)logoSpeed * logoDir;
            if (logoDir < 0 && logoX < -_maxscroll || logoDir > 0 && logoX > GameSFD.WIDTH / 2)
            {
                logoDir *= -1;
            }

            // The position wraps at the grid size; for example, 39.9 + 0.3 = 40.2, and 40.2 % 40 =
            // 0.2.
            gridPos = (gridPos + (float)(elapsedGameTime) * gridSpeed) % gridSize;

            m_mainMenuPanel.Update(elapsedGameTime);
		}

        public void DrawBefore(double elapsedGameTime, bool isRunningSlowly)
        {
            // Weather is drawn in the before-world pass, after the camera area is computed with
            // the true argument.
            if (m_gameInfo.GameWorld != null)
            {
                if (m_gameInfo.GameWorld.Weather != null)
                {
                    Camera.CalculateCameraArea(true);
                    m_gameInfo.GameWorld.Weather.DrawWeatherSource((float)elapsedGameTime, Camera.Zoom);
                }
            }
        }

        public bool DoDrawBefore()
        {
            return true;
        }

        public void DrawWE(double elapsedGameTime, bool isRunningSlowly)
        {
            Camera.CalculateCameraArea();
            if (m_gameInfo.GameWorld != null)
            {
                m_gameInfo.GameWorld.DrawWorld(elapsedGameTime);
            }
        }

        public bool DoDrawWE()
        {
            return true;
        }

        public void DrawNE(double elapsedGameTime, bool isRunningSlowly)
        {
            float elapsedGameTimeFloat = (float)elapsedGameTime;

            //Draw repeaded background texture.
            for (int x = -gridSize; x < GameSFD.WIDTH + gridSize; x += gridSize)
            {
                for (int y = -gridSize; y < GameSFD.HEIGHT + gridSize; y += gridSize)
                {
                    // Tiles start one cell off-screen and end one cell past the screen edge. An
                    // offset anywhere from 0 to under 40 therefore never leaves a gap at any edge.
                    Rectangle gridRec = new Rectangle(x + (int)gridPos, y + (int)gridPos, gridSize, gridSize);
                    Color gridColor = (Color.Gray * 0.075f);
                    m_spriteBatch.Draw(m_gridTexture, gridRec, gridColor);
                }
            }

            // The ticker draws only once the chat font exists and the background fetch has set
            // non-blank text.
            if (Constants.FontInGameChat != null)
            {
                if (string.IsNullOrWhiteSpace(m_newsMessage.ResultText) == false)
                {
                    //When the news message has movenment out of view:

                    if (m_newsMessagesPosition - 150f < -m_newsMessage.ResultSize.X)
                    {
                        // The text restarts at the right edge once its right end moves left of x =
                        // 150 (position + width < 150). For example, text 600 wide restarts when
                        // position < -450. The message index wraps back to 0 after the last
                        // message.
                        m_newsMessagesPosition = m_newsTextWindowSizeRightSize;

                        if (m_newsMessages != null)
                        {
                            if (m_newsMessages.Length > 0)
                            {
                                //Iterate next new message
                                m_newsMessagesIndex++;
                                if (m_newsMessagesIndex >= m_newsMessages.Length)
                                {
                                    m_newsMessagesIndex = 0;
                                }

                                TextMeta newTextMeta = new TextMeta(m_newsMessages[m_newsMessagesIndex]);
                                m_newsMessage.SetText(newTextMeta);
                            }
                        }
                    }

                    // The ticker moves left by 0.1 per elapsed unit and sits 4 pixels above the
                    // bottom of the screen.
                    m_newsMessagesPosition -= 0.1f * elapsedGameTimeFloat;
                    m_newsMessage.Draw(m_spriteBatch, new Vector2(m_newsMessagesPosition, (float)GameSFD.HEIGHT - m_newsMessage.ResultSize.Y - 4));
                }
            }

            m_mainMenuPanel.Draw(m_spriteBatch, elapsedGameTimeFloat);

            //This will add a delay before the load preview map is started
            if (m_loadPreviewMapDrawDelay > 0)
            {
                // After LoadPreviewMap sets the counter to 3, the load starts in the Update that
                // follows the third DrawNE.
                m_loadPreviewMapDrawDelay--;
                if (m_loadPreviewMapDrawDelay == 0)
                {
                    m_loadPreviewMapNextUpdate = true;
                }
            }
        }

        public bool DoDrawNE()
        {
            return true;
        }

        public void DrawAfter(double elapsedGameTime, bool isRunningSlowly)
        { 
        }

        public bool DoDrawAfter()
        {
            return false;
        }

        public void MouseClick(Rectangle mouseSelection)
        {
            m_mainMenuPanel.MouseClick(mouseSelection);
        }

        public void MouseMove(Point currentLocation, Point previouslyLocation)
        {
            // Points are wrapped as 1×1 rectangles because the panel takes rectangle selections.
            Rectangle selection = new Rectangle(currentLocation.X, currentLocation.Y, 1, 1);
            Rectangle previousSelection = new Rectangle(previouslyLocation.X, previouslyLocation.Y, 1, 1);
            m_mainMenuPanel.MouseMove(selection, previousSelection);
        }

        private void LeftButton_DownEvent(Rectangle mouseSelection)
        {
            m_mainMenuPanel.MouseDown(mouseSelection);
        }

        private void MiddleButton_ScrollEvent(Rectangle mouseSelection, int scrollValue)
        {
            m_mainMenuPanel.MouseScroll(mouseSelection, scrollValue);
        }

        public void KeyPress(Keys key)
        {
            if (m_mainMenuPanel != null)
            {
                m_mainMenuPanel.KeyPress(key);
            }
        }

        /// <summary>
        /// Events are unhooked only if they were hooked. Dispose then nulls the panel, stopwatch
        /// and update values, so Load must run again before Update or DrawNE.
        /// </summary>
        public void Deactivate()
        {
            if (m_keysHookedUp == true)
            {
                SFD.Input.Mouse.MiddleButton.ScrollEvent -= MiddleButton_ScrollEvent;
                SFD.Input.Mouse.LeftButton.DownEvent -= LeftButton_DownEvent;
                m_keysHookedUp = false;
            }

            Dispose();
        }

        public void Activate()
        {
            GameMenu.SetMenuActive(false);
            GameMenu.SetScoreboardActive(false);

            GameChat.InLobby(false);
            GameChat.ClearChat();

            // This guard keeps repeated activation from subscribing the handlers twice.
            if (m_keysHookedUp == false)
            {
                SFD.Input.Mouse.MiddleButton.ScrollEvent += MiddleButton_ScrollEvent;
                SFD.Input.Mouse.LeftButton.DownEvent += LeftButton_DownEvent;
                m_keysHookedUp = true;
            }

            // 2.25 is the lower end of the zoom swing. Since m_cameraZoomingIncrement starts
            // false, the first update dips just below 2.25 and then starts rising.
            Camera.Position = Vector2.Zero;
            Camera.Zoom = 2.25f;
            Camera.ZoomUpscaled = Camera.Zoom * 1.002f;

            // Any server or client left from a previous game is shut down under the same lobby
            // lock that StateLoading uses.
            lock (Constants.LobbySettingUpObject)
            {
                if (m_game.Server != null)
                {
                    m_game.Server.Shutdown();
                }
                m_game.Server = null;
                if (m_game.Client != null)
                {
                    m_game.Client.Shutdown();
                }
                m_game.Client = null;
            }

            m_gameInfo.DisposeGameWorld(false);
            m_gameInfo.DisposeLocalGameUsers();
            // No preview is requested while the game is closing.
            if (!GameSFD.Closing)
            {
                LoadPreviewMap();
            }
        }

        private void LoadPreviewMap()
        {
            m_loadPreviewMapDrawDelay = 3;
        }

        private void LoadPreviewMapStart()
        {
            m_loadPreviewMapDrawDelay = 0;
            m_loadPreviewMapNextUpdate = false;
            
            // Update checks for a running timer too, but this guard also covers direct calls.
            if (m_gamePreviewLoadTimer != null)
            {
                return;//Already in progress
            }

            m_gameInfo.DisposeGameWorld(false);

            // With AutoReset false and a 1 ms interval, Elapsed fires once on a thread-pool
            // thread, so the map load runs off the game thread.
            m_gamePreviewLoadTimer = new System.Timers.Timer();
            m_gamePreviewLoadTimer.AutoReset = false;
            m_gamePreviewLoadTimer.Elapsed += m_gamePreviewLoadTimer_Elapsed;
            m_gamePreviewLoadTimer.Interval = 1d;
            m_gamePreviewLoadTimer.Start();
        }

        /// <summary>
        /// Positions the menu elements on the screen
        /// </summary>
        public void PositionElements()
        {
            //Positions the main menu panel.
            if (m_mainMenuPanel != null)
            {
                m_mainMenuPanel.UpdatePosition();
            }

            if (m_logoTexture != null)
            {
                // With integer division, a texture taller than HEIGHT - 160 gives a scale of 0.
                // The speed scales with width; for example, WIDTH 1280 gives 0.1.
                logoScale = (GameSFD.HEIGHT - m_logoY) / m_logoTexture.Height;
                logoSpeed = GameSFD.WIDTH / 12800f;

                if (logoX > GameSFD.WIDTHf)
                {
                    logoX = GameSFD.WIDTHf;
                }
                logoDir = -1;
            }

            GameChat.PositionElements();

            if (m_gameInfo.GameWorld != null)
            {
                m_gameInfo.GameWorld.PositionElements();
            }

            // This sets the ticker's restart position to the current screen width.
            m_newsTextWindowSizeRightSize = GameSFD.WIDTH;
            m_newsTextWindowsRightRect.X = m_newsTextWindowSizeRightSize;
            m_newsTextWindowsRightRect.Y = GameSFD.HEIGHT - 30;
            m_newsTextWindowsRightRect.Width = GameSFD.WIDTH - m_newsTextWindowSizeRightSize;
            m_newsTextWindowsRightRect.Height = 30;
        }

        public bool ShowLoading
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// While the game is closing, only the menu panel is created; the timers, textures, music
        /// and news thread are skipped.
        /// </summary>
        public void Load(ref LoadState loadingState)
        {
            if (GameSFD.Closing == false)
            {
                m_updateValues = new GameWorld.GameWorldUpdateValues();
                m_slowUpdateStopwatch = new Stopwatch();

                m_logoTexture = Textures.GetTexture("MenuLogo");
                m_gridTexture = Textures.GetTexture("menu_grid");

                TitleMusic.Play();

                m_newsMessage = new TextInfo(Constants.FontInGameChat);
                // The news fetch runs on its own named MTA thread with the game's culture
                // settings, so a slow or failed request does not block the menu.
                System.Threading.Thread newNewsThread = new System.Threading.Thread(FetchGameNewsMessages);
                Constants.SetThreadCultureInfo(newNewsThread);
                newNewsThread.TrySetApartmentState(System.Threading.ApartmentState.MTA);
                if (newNewsThread.Name == null)
                {
                    newNewsThread.Name = "gameNewsMessage";
                }
                newNewsThread.Start();
            }

            //This is done always.
            m_mainMenuPanel = new MainMenuPanel();
            m_mainMenuPanel.Initialize(null, m_game);
        }

        /// <summary>
        /// This runs on the news thread and writes m_newsMessages, m_newsMessagesIndex and
        /// m_newsMessage, which DrawNE reads on the main thread. Any failure, including a null
        /// response, clears the text so the ticker is not drawn.
        /// </summary>
        private void FetchGameNewsMessages()
        {
            try
            {
                SFD.SFDOnlineServices.SFDServices newOnlineServices = new SFD.SFDOnlineServices.SFDServices();
                newOnlineServices.Timeout = 10000;//Timeout of 10 sec
                try
                {
                    //Load from server
                    string newsMessageRAW = newOnlineServices.NewsMessages();
                    // Split always returns at least one element, so the first message is shown
                    // whenever the request returns a string.
                    m_newsMessages = newsMessageRAW.Split('\n');

                    if (m_newsMessages.Length > 0)
                    {
                        m_newsMessagesIndex = 0;
                        TextMeta newTextMeta = new TextMeta(m_newsMessages[m_newsMessagesIndex]);
                        m_newsMessage.SetText(newTextMeta);
                    }
                }
                catch
                {
                    m_newsMessage.SetText(null);
                }

                newOnlineServices.Dispose();
            }
            catch
            {
                m_newsMessage.SetText(null);
            }
        }

        private void m_gamePreviewLoadTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The whole load runs under m_closeLockObject, which Dispose and GameClosing wait on.
            // On closing, the handler returns at once and leaves the timer field set.
            lock (m_closeLockObject)
            {
                if(GameSFD.Closing == true)
                {
                    return;
                }

                MapInfo selectedInfo = MapHandler.GetRandomOfficialMap(false);
                if (selectedInfo != null)
                {
                    try
                    {
                        // The new world is built in a separate GameInfo, so Update and the draw
                        // passes keep using the old one until the single swap below. Only after
                        // that swap is the old GameInfo disposed.
                        GameInfo oldGameInfo = m_gameInfo;
                        GameInfo newGameInfo = new GameInfo(GameOwnerEnum.Local);

                        //Load the map.
                        GameWorld world = MapHandler.Load(selectedInfo, new IDCounter(GameOwnerEnum.Local), GameOwnerEnum.Local);
                        newGameInfo.SetGameWorld(world);
                        // The preview world is muted and prepared before the camera is placed on
                        // it.
                        world.MuteSounds = true;
                        world.PrepareAfterLoading(null);

                        // The camera is placed 60 units left of the camera-bounds center, at a
                        // zoom within the 2.25 to 2.75 swing.
                        Camera.Position = world.BoundsCamera.Center + new Vector2(-60f, 0f);
                        Camera.Zoom = 2.5f;
                        Camera.ZoomUpscaled = Camera.Zoom * 1.002f;

                        // This seeds the time base so the first world update after the swap does
                        // not count the load time.
                        m_updateValues.UpdateThreadTimeLastValue = (float)Math.Round(Lidgren.Network.NetTime.Now * 1000);

                        m_gameInfo = newGameInfo;
                        oldGameInfo.Dispose();
                        oldGameInfo = null;
                    }
                    catch
                    {
                        // The failure is logged, and the world held by m_gameInfo at that moment
                        // is disposed.
                        m_gameInfo.DisposeGameWorld(false);
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Failed to load game-preview in the main-menu");
                    }
                    GC.Collect();
                }
                // Clearing the timer field inside the lock is what LoadingPreviewInProgress and
                // Update check before another load can start.
                m_gamePreviewLoadTimer.Elapsed -= new System.Timers.ElapsedEventHandler(m_gamePreviewLoadTimer_Elapsed);
                m_gamePreviewLoadTimer.Dispose();
                m_gamePreviewLoadTimer = null;
            }
        }

        public bool IsLoaded()
        {
            // Always false; this state never asks the game to switch through IsLoaded.
            return false;
        }
	
		public void Dispose()
		{
            // The empty lock blocks until a running preview load has released m_closeLockObject,
            // so the world is not disposed while it is being built.
            if (m_gamePreviewLoadTimer != null)
            {
                lock (m_closeLockObject)
                {
                    //This will lock the thread
                }
            }

            m_gameInfo.DisposeGameWorld(false);
            m_gameInfo.DisposeLocalGameUsers();

            if (m_mainMenuPanel != null)
            {
                m_mainMenuPanel.Dispose();
            }
            m_mainMenuPanel = null;

            m_slowUpdateStopwatch = null;
            m_updateValues = null;

            m_gridTexture = null;
            m_logoTexture = null;
        }

        public void GameClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // Closing waits on the same lock, so a map load in progress finishes before the game
            // shuts down.
            if (m_gamePreviewLoadTimer != null)
            {
                //If a previewmap is loading it needs to stop before closing
                lock (m_closeLockObject)
                {
                    //This will lock the thread
                }
            }
        }
	}
}
