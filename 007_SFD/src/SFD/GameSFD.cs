/*
 * Runs the game loop on top of the XNA Game class. The constructor and Initialize read
 * configuration and queue a first graphics mode. LoadContent builds the state table and starts a
 * one-shot timer that loads states on a worker thread, and Update and Draw then drive whichever
 * IState CurrentState indexes. State switches go through ChangeState, which either activates a
 * loaded state at once or hands the load to LoadEvent and queues further requests until that
 * loader finishes. Graphics changes are only recorded where they are requested, and the next
 * Update applies them under SpriteBatchResourceObject, the lock Draw holds for a whole frame. Each
 * frame is composed in a main render target, optionally copied for a screenshot, then drawn to the
 * back buffer under console, ping and fps overlays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SFD.States;
using SFD.Tiles;
using SFD.Input;
using SFD.Effects;
using SFD.MenuControls;
using System.Windows.Forms;
using SFD.Objects;
using System.Threading;
using System.Timers;
using SFD.GUI;
using System.Collections.Concurrent;
using System.Linq;
using Lidgren.Network;
using System.Text.RegularExpressions;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using Mouse = SFD.Input.Mouse;
using Keyboard = SFD.Input.Keyboard;


namespace SFD
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class GameSFD : Game
    {
        /// <summary>
        /// Held by Draw for the whole frame and by Update while it applies graphics changes, drains
        /// the TextInfo queues or cleans textures, so none of that work can overlap a frame being
        /// drawn.
        /// </summary>
        internal static object SpriteBatchResourceObject = new object();
        /// <summary>
        /// Taken inside SpriteBatchResourceObject by SetGraphicsMode while it rewrites the
        /// back-buffer parameters and recreates the main render target.
        /// </summary>
        internal static object GraphicsDeviceResourceObject = new object();

        /// <summary>
        /// TextInfo objects can be queued here from any thread; Update drains the queue on the game
        /// thread, under SpriteBatchResourceObject, passing the frame's elapsed milliseconds and
        /// the shared SpriteBatch.
        /// </summary>
        internal static ConcurrentQueue<TextInfo> TextInfoToUpdate = new ConcurrentQueue<TextInfo>();
        /// <summary>
        /// Same pattern for disposal: entries are disposed during Update under the lock Draw holds,
        /// not on the thread that queued them.
        /// </summary>
        internal static ConcurrentQueue<TextInfo> TextInfoToDispose = new ConcurrentQueue<TextInfo>();


        /// <summary>
        /// Milliseconds OnExiting sleeps between checks of loadTimerInUse; with its 500 tries the
        /// wait for the loader is at most about five seconds.
        /// </summary>
        const int RENDER_FRAME_LONG = 10;
        const int RENDER_FRAME_MAX_COUNT = 20;
        const int RENDER_FRAME_LOWER = 12;

        /// <summary>
        /// Created in the constructor. Its back-buffer size, fullscreen flag and vsync are changed
        /// by the constructor, SetVSYNC and SetGraphicsMode, and Update calls ApplyChanges whenever
        /// m_graphicSettingsChanged is set.
        /// </summary>
        internal GraphicsDeviceManager GraphicsDeviceManager;

        #region Resources
            /// <summary>
            /// Used for 2D drawing onto the screen
            /// </summary>
            internal SpriteBatch m_spriteBatch;
            /// <summary>
            /// Shader loaded from effect_00 in LoadStartupContent; StartSpriteBatchCustomEffect
            /// sets its saturation parameter, and Update reloads it when a graphics change has left
            /// it disposed.
            /// </summary>
            internal Effect m_customEffect;
            /// <summary>
            /// Built in the constructor with linear minification and point magnification and mip
            /// sampling, with addressing and mip limits copied from SamplerState.PointClamp; both
            /// StartSpriteBatch variants pass it to Begin.
            /// </summary>
            SamplerState m_customSamplerState;
            GameMenu m_gameMenu;
            /// <summary>
            /// Indexed by (int)State and sized to the number of State values in LoadStartupContent;
            /// entries stay null until DoLoad creates them, so an entry can be null before its
            /// state has been loaded.
            /// </summary>
            IState[] m_states;
            Texture2D m_cursorTexture;
            /// <summary>
            /// Twice the cursor texture's size; DrawGame moves only its X and Y to the position
            /// recorded by SetCursor before drawing.
            /// </summary>
            Rectangle m_cursorRect;
            ResolutionPicker m_resolutionPicker;
            /// <summary>
            /// Set by ErrorShown. Once true, Update takes only its short loading path without
            /// input, Draw uses DrawError, and OnExiting does not deactivate or dispose the states.
            /// </summary>
            bool m_showError = false;
            /// <summary>
            /// Loading record shared with the states: DoLoad passes it by reference to each state's
            /// Load. Active marks a load in progress and keeps input away from states; Section
            /// names the state being loaded.
            /// </summary>
            private LoadState m_loadingState;
            /// <summary>
            /// One-shot timer whose Elapsed handler, LoadEvent, runs state loading on a thread-pool
            /// thread; ChangeState starts it once for each state that still needs loading.
            /// </summary>
            private System.Timers.Timer m_loadTimer;
            /// <summary>
            /// WinForms form behind the game window, obtained from Window.Handle; used for border
            /// style, desktop position, size, the minimum size and the closing event.
            /// </summary>
            internal Form m_form;
            private Texture2D m_logoSmall;
            /// <summary>
            /// Cursor request for the current frame: SetCursor sets the flag and position, and
            /// DrawGame clears the flag after drawing, so the cursor only appears in frames where
            /// SetCursor was called again.
            /// </summary>
            private bool m_drawCursor;
            private int m_drawCursorX;
            private int m_drawCursorY;
        #endregion Resources

        #region Static variables
        /// <summary>
        /// Value handed to the shader for the current state's DrawWE pass; AdjustSaturation forces
        /// 1 outside the gameplay states and 0 in the main menu.
        /// </summary>
        public static float Saturation;

        /// <summary>
        /// Current back-buffer size in pixels. The constructor replaces these defaults from config
        /// or the display mode list, and SetGraphicsMode recomputes WIDTHf, HEIGHTf, RATIO, WIDTH2f
        /// and HEIGHT2f together with them.
        /// </summary>
        public static int WIDTH = 1024;
        public static int HEIGHT = 768;
        public static float WIDTHf = 1024f;
        public static float HEIGHTf = 768f;
        public static float RATIO = WIDTHf / HEIGHTf;
        public static float WIDTH2f = 512f;
        public static float HEIGHT2f = 384f;
        public static Vector2 WH_HALF = new Vector2(WIDTHf / 2f, HEIGHTf / 2f);
        /// <summary>
        /// Most recently requested or applied mode; SetFullscreen and ToggleFullscreen write it
        /// before the change is applied, and SetGraphicsMode writes it again when it runs.
        /// </summary>
        public static FullscreenMode FULLSCREEN = FullscreenMode.Window;
        /// <summary>
        /// Changes only in SetGraphicsMode after the form's border, position and size have been set
        /// for the new mode, so between a request and the next Update it can differ from
        /// FULLSCREEN.
        /// </summary>
        public static FullscreenMode CURRENT_FULLSCREEN = FullscreenMode.Window;
        #endregion Static variables

        /// <summary>
        /// Text centred on the loading and error screens; only ShowLoadingText writes it.
        /// </summary>
        string m_currentLoadingText = "";

        #region Members
            public LoadState LoadingState { get { return m_loadingState; } }
            /// <summary>
            /// Set when a window close is not cancelled or when OnExiting runs; LoadEvent and
            /// DoLoad check it to stop a load early.
            /// </summary>
            public static bool Closing { get; private set; }
            /// <summary>
            /// Static copy of the error state set by ErrorShown, readable without a GameSFD
            /// reference.
            /// </summary>
            public static bool IsErrorShown { get; private set; }
            
            // This option can be toggled run-time by pressing F9
            public static ShowGUIMode GUIMode { get; set; }

            /// <summary>
            /// Every frame is composed here and then stretched onto the back buffer. Draw returns
            /// at once while it is null, which lasts until the first SetGraphicsMode or a graphics
            /// change in Update creates it.
            /// </summary>
            static RenderTarget2D m_mainRenderTarget = null;
            /// <summary>
            /// Copy of a finished frame for saving; created on the first capture and recreated
            /// whenever it is missing, disposed or has lost its content.
            /// </summary>
            static RenderTarget2D m_screenshotRenderTarget = null;
 
            /// <summary>
            /// Client instance
            /// </summary>
            public Client Client { get; set; }

            /// <summary>
            /// Server instance
            /// </summary>
            public Server Server { get; set; }

            /// <summary>
            /// Whether this client is hosting the game
            /// </summary>
            public bool ImHosting => Server != null;

            /// <summary>
            /// Capture cycle: a key press moves Ready to Capture, Draw copies the frame and moves
            /// it to Saving, and StoreScreenshot returns it to Ready on every path, so only one
            /// screenshot is handled at a time.
            /// </summary>
            public enum ScreenshotStatus
            {
                Ready,
                Capture,
                Saving,
            }
            ScreenshotStatus m_screenshotStatus = ScreenshotStatus.Ready;

            /// <summary>
            /// Scrolling grid drawn behind the loading screen; built in LoadStartupContent.
            /// </summary>
            BackgroundGrid m_backgroundGrid;

            

            /// <summary>
            /// Gets the current game state
            /// </summary>
            ///
            public State CurrentState { get; private set; }

            /// <summary>
            /// Gets the last time the current game state was active
            /// </summary>
            public DateTime CurrentStateActivateTime { get; private set; }



            /// <summary>
            /// Ticked once per Update and once per Draw; Initialize recreates both, Update uses the
            /// first for IsRunningSlowly, and Draw and DrawFPS read the second.
            /// </summary>
            internal RunCounter m_upsUpdate = new RunCounter();
            internal RunCounter m_upsDraw = new RunCounter();
            internal float m_upsDrawAverageTime = 0;


            /// <summary>
            /// When set while hosting, DrawFPS adds an Online Services Unavailable line.
            /// </summary>
            internal bool m_onlineServiceOffline = false;
            /// <summary>
            /// Turns on the port-forwarding status line in DrawFPS, whose text and colour come from
            /// m_portForwardingStatus.
            /// </summary>
            internal bool m_portForwardingShouldBeEnabled = false;

            internal enum PortForwardingStatus
            {
                Disabled,
                Enabled,
                SettingUp,
            }
            /// <summary>
            /// Shown in green for Enabled, red for Disabled and yellow while SettingUp.
            /// </summary>
            internal PortForwardingStatus m_portForwardingStatus;
            
            /// <summary>
            /// Recomputed at the start of every Update: true when the framework reports running
            /// slowly or when the update counter shows fewer than 50.
            /// </summary>
            public static bool IsRunningSlowly { get; private set; }

            /// <summary>
            /// Returns the entry for CurrentState without a null check, so the result is null
            /// before DoLoad has created that state.
            /// </summary>
            public IState GetRunningState()
            {
                return m_states[(int)CurrentState];
            }


            /// <summary>
            /// Main Spritebatch resource
            /// </summary>
            public SpriteBatch SpriteBatch => m_spriteBatch;

            /// <summary>
            /// Borderless window and exclusive fullscreen both count as fullscreen here.
            /// </summary>
            public static bool IS_FULLSCREEN
            {
                get
                {
                    return FULLSCREEN == FullscreenMode.ExclusiveFullscreen || FULLSCREEN == FullscreenMode.FullscreenWindowBorderless;
                }
            }

            public static bool IS_CURRENT_FULLSCREEN
            {
                get
                {
                    return FULLSCREEN == FullscreenMode.ExclusiveFullscreen || FULLSCREEN == FullscreenMode.FullscreenWindowBorderless;
                }
            }

            public GameMenu GameMenu
            {
                get { return m_gameMenu; }
            }

            /// <summary>
            /// Null before LoadStartupContent allocates the table, and also for any state not
            /// created yet.
            /// </summary>
            public IState GetState(State state)
            {
                if (m_states == null)
                {
                    return null;
                }
                return m_states[(int)state];
            }

            /// <summary>
            /// Replaces characters Font1 cannot draw once that font exists, then logs a game-status
            /// console message only when the text differs from the previous one. Multi-line text is
            /// logged as its first line plus an ellipsis, so a text whose first line is Loading
            /// logs Loading... while the full text is still stored for the loading screen.
            /// </summary>
            public void ShowLoadingText(string text)
            {
                if (Constants.Font1 != null)
                {
                    text = Constants.ReplaceInvalidFontCharacters(Constants.Font1, text);
                }
                if (m_currentLoadingText != text)
                {
                    if (text.Contains("\r\n"))
                    {
                        string firstLine = text.Substring(0, text.IndexOf("\r\n")) + "...";
                        ConsoleOutput.ShowMessage(ConsoleOutputType.GameStatus, firstLine);
                    }
                    else
                    {
                        ConsoleOutput.ShowMessage(ConsoleOutputType.GameStatus, text);
                    }
                }
                m_currentLoadingText = text;
            }

            public static GameSFD Handle { get; private set; }

            #region Check cleanup
            internal volatile bool CheckCleanup;
            #endregion Check cleanup

            ulong m_sentBytesTotalValue;
            ulong m_sentBytesPerSecondLastValue;
            RunCounter m_sentBytesPerSecond = new RunCounter();

            ulong m_receivedBytesTotalValue;
            ulong m_receivedBytesPerSecondLastValue;
            RunCounter m_receivedBytesPerSecond = new RunCounter();

            internal NetClientStatistics m_netInfoClientTotals;
            internal string m_netInfoAverageReceived = "";
            internal string m_netInfoAverageSent = "";
            internal string m_netInfoTotalReceived = "";
            internal string m_netInfoTotalSent = "";


            #region Graphics
            /// <summary>
            /// Only changes the manager's setting and marks m_graphicSettingsChanged; the switch
            /// takes effect when the next Update calls ApplyChanges. Passing the current value does
            /// nothing.
            /// </summary>
            internal void SetVSYNC(bool flag)
            {
                if (GraphicsDeviceManager != null
                    && GraphicsDeviceManager.SynchronizeWithVerticalRetrace != flag)
                {
                    GraphicsDeviceManager.SynchronizeWithVerticalRetrace = flag;
                    m_graphicSettingsChanged = true;
                }
            }

            /// <summary>
            /// This form of StartSB will automatically begin spritebatch with the resources provided required for special effects. 
            /// So don't use them for anything else.
            /// </summary>
            /// <param name="spriteBatch">The current spritebatch to start</param>
            /// <param name="saturation">Saturation value</param>
            internal void StartSpriteBatchCustomEffect(SpriteBatch spriteBatch, float saturation)
            {
            
                // Deferred mode queues sprites until End, so setting the saturation parameter and
                // applying the pass after Begin still affects every sprite in the batch. Each call
                // must be matched by an End, which DrawGameWE does on both its paths.
                spriteBatch.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, m_customSamplerState, null, null, m_customEffect);
                m_customEffect.Parameters["saturation"].SetValue(saturation);
                m_customEffect.Techniques[0].Passes[0].Apply();
            }

            /// <summary>
            /// This form of StartSB will automatically begin the spritebatch correctly.
            /// </summary>
            /// <param name="spriteBatch"></param>
            internal void StartSpriteBatch(SpriteBatch spriteBatch)
            {
                spriteBatch.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
                // Same blend and sampler as the effect variant but without a shader, so saturation
                // is not applied to anything drawn in this batch.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, m_customSamplerState, null, null);
            }

            /// <summary>
            /// Network clock value stamped at the very start of each Update, before any other work
            /// in the frame.
            /// </summary>
            internal static double LastUpdateNetTime { get; private set; }

            /// <summary>
            /// Loads the logo DrawLoading shows; until this has been called DrawLoading leaves the
            /// logo out.
            /// </summary>
            internal void LoadLogoSmall() {
                m_logoSmall = Textures.LoadTexture(Constants.Paths.BuildContentRelativeAssetPath("Data\\Images\\Misc\\", "LogoSmall"));
            }
            #endregion Graphics

            /// <summary>
            /// Draw uses this to choose the loading screen: true while the loader runs or when the
            /// current state itself asks for the loading screen.
            /// </summary>
            public bool ShowLoading
            {
                get
                {
                    IState state = GetState(CurrentState);
                    return m_loadingState.Active || (state != null && state.ShowLoading);
                }
            }
            #endregion Members

            #region Constructors
            /// <summary>
            /// Runs before the graphics device is used for drawing, so it mostly records settings:
            /// it flags loading, loads config and language data, lists display modes, picks a
            /// starting size, reads vsync and frame-rate limits and hooks window events. The mode
            /// itself is queued later by Initialize.
            /// </summary>
            public GameSFD()
            {
                GUIMode = ShowGUIMode.All;
                // A missing culture is reported through ShowError; otherwise the game thread gets
                // the app culture, which other threads here also receive through
                // SetThreadCultureInfo.
                if (Constants.AppCultureInfo == null)
                {
                    ShowError("Error: Can't set culture info", new Exception("sv-SE AppCultureInfo is null. .NET could not initialize required localization."));
                }
                else
                {
                    Constants.SetThreadCultureInfo(System.Threading.Thread.CurrentThread);
                }

                // Loading is flagged active before any frame is drawn, so the first frames show
                // the loading screen and input handlers do not forward to states that do not exist
                // yet.
                m_loadingState.Active = true;
                StartLoading();
                Closing = false;
                Handle = this;
                Window.Title = "Superfighters Deluxe Pre-Alpha v.1.10.2b";
                Window.AllowUserResizing = false;

                GraphicsDeviceManager = new GraphicsDeviceManager(this);
                GraphicsDeviceManager.PreferMultiSampling = false;
                // DeviceReset only logs a console message; render targets are rebuilt elsewhere
                // when they are found lost or disposed.
                GraphicsDeviceManager.DeviceReset += new EventHandler<EventArgs>(m_graphics_DeviceReset);
                

                Content.RootDirectory = "Content";

                MessageStack.Initialize();
                SFDConfig.LoadConfig();
                int iWaitVal;
                // Stored as a bool with any non-zero value meaning true; if the read fails the
                // Constants default stays.
                if (SFDConfig.GetValueInt("WAIT_FOR_DEVICE", 1, out iWaitVal))
                {
                    Constants.WAIT_FOR_DEVICE = (iWaitVal != 0);
                }
                LanguageFileTranslator.Load();
                LanguageHelper.Load();
                // Must run before the resolution check below, which looks sizes up in
                // m_availableDisplayResolutions.
                ListResolutions();

                m_netInfoClientTotals = new NetClientStatistics();

                bool setConfigResolution = false;
                int configWidth;
                int configHeight;
                // A configured WIDTH and HEIGHT pair is used even if it is not in the display
                // list; the fallback below only applies when no config size was read.
                if (SFDConfig.GetValueInt("WIDTH", WIDTH, out configWidth)
                    && SFDConfig.GetValueInt("HEIGHT", HEIGHT, out configHeight))
                {
                    WIDTH = configWidth;
                    WIDTHf = WIDTH;
                    HEIGHT = configHeight;
                    HEIGHTf = HEIGHT;
                    setConfigResolution = true;
                }

                // With no config size and the default 1024x768 missing from the list, the first
                // listed mode is used, or 800x600 if the adapter reported no mode of at least that
                // size.
                if (!ResolutionAvailable(WIDTH, HEIGHT)
                    && !setConfigResolution)
                {
                    if (m_availableDisplayResolutions.Count == 0)
                    {
                        WIDTH = 800;
                        HEIGHT = 600;
                    }
                    else
                    {
                        WIDTH = m_availableDisplayResolutions[0].X;
                        HEIGHT = m_availableDisplayResolutions[0].Y;
                    }
                    WIDTHf = WIDTH;
                    HEIGHTf = HEIGHT;
                }
                
                GraphicsDeviceManager.PreferredBackBufferFormat = SurfaceFormat.Color;
                Constants.VSYNC = 0;
                // Vertical sync is enabled only when the value read is exactly 1; any other number
                // turns it off.
                SFDConfig.GetValueInt("VSYNC", 1, out Constants.VSYNC);
                GraphicsDeviceManager.SynchronizeWithVerticalRetrace = (Constants.VSYNC == 1);


                Saturation = 1.0f;
                m_resolutionPicker = new ResolutionPicker(this);

                // The form is set to allow maximizing, hide the minimize box, keep at least
                // 800x600 and pass closing through GameClosing.
                m_form = (Form)Form.FromHandle(Window.Handle);
                m_form.MinimizeBox = false;
                m_form.MaximizeBox = true;
                m_form.MinimumSize = new System.Drawing.Size(800, 600);
                m_form.SizeGripStyle = SizeGripStyle.Show;

                m_form.FormClosing += new FormClosingEventHandler(GameClosing);
                Window.AllowUserResizing = true;
                // Each resize from here on queues a windowed mode at the new client size through
                // Window_ClientSizeChanged.
                Window.ClientSizeChanged += new EventHandler<EventArgs>(Window_ClientSizeChanged);


                int configTargetFPS = 0;
                // A configured rate of 50 or more turns on a fixed time step capped at 144 per
                // second: 200 becomes 1000/144, about 6.94 ms per update, and 60 gives about 16.67
                // ms. A missing value or anything below 50 leaves the step variable.
                if (SFDConfig.GetValueInt("TARGETFPS", 0, out configTargetFPS) && configTargetFPS >= 50)
                {
                    this.TargetElapsedTime = TimeSpan.FromMilliseconds(1000.0 / (configTargetFPS > 144 ? 144 : configTargetFPS));
                    this.IsFixedTimeStep = true;
                }
                else
                {
                    this.IsFixedTimeStep = false;
                }

                m_customSamplerState = new SamplerState();
                m_customSamplerState.Filter = TextureFilter.MinLinearMagPointMipPoint;
                m_customSamplerState.MaxAnisotropy = SamplerState.PointClamp.MaxAnisotropy;
                m_customSamplerState.MaxMipLevel = SamplerState.PointClamp.MaxMipLevel;
                m_customSamplerState.MipMapLevelOfDetailBias = SamplerState.PointClamp.MipMapLevelOfDetailBias;
                m_customSamplerState.AddressU = SamplerState.PointClamp.AddressU;
                m_customSamplerState.AddressW = SamplerState.PointClamp.AddressW;
                m_customSamplerState.AddressV = SamplerState.PointClamp.AddressV;
            }

            /// <summary>
            /// Ignores size changes while a graphics change is already pending, including the
            /// resize SetGraphicsMode causes while m_toggleResolutionNextUpdate is still set.
            /// Otherwise it queues a windowed mode at the new client size without calling
            /// NormalizeForm, so the form's window state is left as it is.
            /// </summary>
            void Window_ClientSizeChanged(object sender, EventArgs e)
            {
                if (!m_graphicSettingsChanged && !m_toggleResolutionNextUpdate)
                {
                    SetGraphicsModeNextUpdate(Window.ClientBounds.Width, Window.ClientBounds.Height, FullscreenMode.Window, false);
                }
            }

            void m_graphics_DeviceReset(object sender, EventArgs e)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "m_graphics_DeviceReset");
            }

        

            /// <summary>
            /// Lets the running state veto the close by setting e.Cancel first; Closing is raised
            /// only when nothing cancelled. Before LoadStartupContent has built the state table
            /// there is no state to ask.
            /// </summary>
            private void GameClosing(object sender, FormClosingEventArgs e)
            {
                if (m_states != null)
                {
                    IState runningState = GetRunningState();
                    if (runningState != null)
                    {
                        runningState.GameClosing(sender, e);
                    }
                }
                if (!e.Cancel)
                {
                    Closing = true;
                }
            }
            #endregion Constructors


        #region Methods
        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // Runs after the constructor: it maps FULLSCREEN_MODE, queues the first graphics mode,
            // builds the fallback textures and binds input, and base.Initialize then leads into
            // LoadContent.
            Constants.SetThreadCultureInfo(System.Threading.Thread.CurrentThread);
            // Counters are recreated so frame counting starts fresh when the loop begins.
            m_upsUpdate = new RunCounter();
            m_upsDraw = new RunCounter();
            FullscreenMode startupFullscreen = FullscreenMode.Window;
            int startupFullscreenMode = 0;
            SFDConfig.GetValueInt("FULLSCREEN_MODE", 0, out startupFullscreenMode);

            // Config values 0, 1 and 2 select window, borderless and exclusive fullscreen; any
            // other number keeps the window default.
            switch (startupFullscreenMode)
            {
                case 0:
                    startupFullscreen = FullscreenMode.Window;
                    break;
                case 1:
                    startupFullscreen = FullscreenMode.FullscreenWindowBorderless;
                    break;
                case 2:
                    startupFullscreen = FullscreenMode.ExclusiveFullscreen;
                    break;
            }

            // Only queued: the mode is applied in the first Update, which also creates the main
            // render target Draw waits for.
            SetGraphicsModeNextUpdate(WIDTH, HEIGHT, startupFullscreen);
            // Makes Draw sleep about a millisecond per frame until LoadEvent calls PreferGameplay.
            PreferLoading();

            // 1x1 white texture that other drawing code scales and tints, such as the black fade
            // overlay.
            Constants.WhitePixel = Utils.NewTexture2D(GraphicsDeviceManager.GraphicsDevice, 1, 1);
            Color[] colors = new Color[1];
            colors[0] = new Color(255, 255, 255);
            Constants.WhitePixel.SetData(colors);

            // 8x8 texture with all 64 pixels set to magenta.
            Constants.ErrorTexture8x8 = Utils.NewTexture2D(GraphicsDeviceManager.GraphicsDevice, 8, 8);
            colors = new Color[64];
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = Color.Magenta;
            }
            Constants.ErrorTexture8x8.SetData(colors);

            // If the cursor asset fails to load, the 1x1 white pixel is used instead, which the
            // doubled rectangle below turns into a 2x2 white square.
            try
            {
                m_cursorTexture = Content.Load<Texture2D>(Constants.Paths.BuildContentRelativeAssetPath("Data\\Images\\Misc\\", "cursor"));
            }
            catch
            {
                m_cursorTexture = Constants.WhitePixel;
            }

            // Drawn at twice the texture size; only X and Y change later.
            m_cursorRect = new Rectangle(0, 0, m_cursorTexture.Width * 2, m_cursorTexture.Height * 2);

            // Handlers are attached here once and detached in ErrorShown and OnExiting.
            BindInput();

            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        private void LoadStartupContent()
        {
            // Builds what the loader needs and then starts it: the editor command queue, texture
            // cache, one-shot load timer, empty state table, shader, background grid and menu. The
            // final ChangeState call finds no Loading state yet and so hands it to LoadEvent.
            Constants.SetThreadCultureInfo(System.Threading.Thread.CurrentThread);
            // Created before any StateEditor exists, because DoLoad passes this queue by reference
            // into the editor's constructor.
            m_mapEditorCommandQueue = new Queue<KeyValuePair<MapEditorCommands, object[]>>();
            Textures.Initialize(this);
            m_loadTimer = new System.Timers.Timer();
            m_loadTimer.Elapsed += LoadEvent;
            // With AutoReset off each Start fires LoadEvent once, about a millisecond later, on a
            // thread-pool thread rather than the game thread.
            m_loadTimer.AutoReset = false;
            m_loadTimer.Interval = 1;

            // Sized to the count of State values and indexed by (int)State, which relies on those
            // values running from zero without gaps.
            int iStates = Enum.GetValues(typeof(State)).Length;
            this.m_states = new IState[iStates];

            //Load the shader for various special effects
            string configFilename = Constants.Paths.BuildContentRelativeAssetPath("Data\\Misc\\", "effect_00");
            string contentDataPath = Constants.Paths.GetContentFullPath("Data\\Misc\\");
            // A missing data folder is reported through Program.ShowError instead of attempting
            // the shader load.
            if (!Directory.Exists(contentDataPath))
            {
                Program.ShowError(new Exception("Error: Unable to find required data directory"), string.Format("Error: Missing data directory: RootDirectory: {0}, ContentPath:{1}", Content.RootDirectory, Path.GetDirectoryName(contentDataPath)));
            }
            else
            {
                try
                {
                    this.m_customEffect = Content.Load<Effect>(configFilename);
                }
                catch (Exception e)
                {
                    Program.ShowError(e, string.Format("Error: Could not load shader effect (00): RootDirectory: {0}, File:{1}", Content.RootDirectory, configFilename));
                }
            }

            m_backgroundGrid = new GameSFD.BackgroundGrid();
            m_gameMenu = new GameMenu(this);

            // CurrentState is set to Loading first so ChangeState sees the same state and skips
            // deactivating an entry that does not exist; as the Loading entry is still null, it
            // then starts the loader.
            this.CurrentState = State.Loading;
            ChangeState(State.Loading);
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // The shared batch is created before LoadStartupContent so it exists when the first
            // loading frames are drawn.
            this.m_spriteBatch = new SpriteBatch(this.GraphicsDevice);
            LoadStartupContent();
        }





        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {

        }

        /// <summary>
        /// Shutdown order: flag Closing so a running load stops early, wait up to 500 sleeps for
        /// the loader to clear loadTimerInUse, stop the timer, then release input, audio, network
        /// and states. Errors in that block are swallowed so the device disposal and base.OnExiting
        /// still run.
        /// </summary>
        protected override void OnExiting(Object sender, EventArgs args)
        {
            Closing = true;
            for (int i = 500; loadTimerInUse == true && i > 0; i--)
            {
                Thread.Sleep(RENDER_FRAME_LONG);
            }
            try
            {
                if (m_loadTimer != null)
                {
                    m_loadTimer.Stop();
                }
                
                Constants.SetThreadCultureInfo(System.Threading.Thread.CurrentThread);
                UnbindInput();
                TitleMusic.Dispose();
                ObjectSoundArea.UnloadAmbientSounds();
                
                // Server is shut down before the client, and both references are cleared
                // afterwards.
                if (Server != null)
                {
                    Server.Shutdown();
                }
                Server = null;

                if (Client != null)
                {
                    Client.Shutdown();
                }
                Client = null;

                // After an error has been shown, the states, sound system and timer are neither
                // deactivated nor disposed; only the steps above run.
                if (!m_showError)
                {
                    //game dispose start
                    if (m_states[(int)CurrentState] != null)
                    {
                        // The current state is deactivated before every state, the current one
                        // included, is disposed.
                        m_states[(int)CurrentState].Deactivate();
                    }
                    for (int i = 0; i < m_states.Length; i++)
                    {
                        if (m_states[i] != null)
                        {
                            m_states[i].Dispose();
                        }
                    }
                    SoundHandler.Dispose();
                    //game dispose end

                    if (m_loadTimer != null)
                    {
                        m_loadTimer.Dispose();
                    }
                }

            }
            catch (Exception)
            {
            }
            try
            {
                // Disposed in its own try so a failure above cannot skip it, and a failure here
                // cannot skip base.OnExiting.
                GraphicsDevice.Dispose();
            }
            catch
            {
            }

            
            base.OnExiting(sender, args);
        }

        /// <summary>
        /// Shows the exception text in a modal message box, or Unknown error when none is given,
        /// and returns true.
        /// </summary>
        protected override bool ShowMissingRequirementMessage(Exception exception)
        {
            MessageBox.Show(string.Format("Missing requirement detected.\r\n{0}", exception != null ? exception.ToString() : "Unknown error"), "Missing Requirement", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return true;
        }

        /// <summary>
        /// Wraps the message in a generic exception so it goes through the same Program.ShowError
        /// path as real failures.
        /// </summary>
        public void ShowError(string error)
        {
            Program.ShowError(new Exception("Error:"), error);
        }
        public void ShowError(string error, Exception exception)
        {
            Program.ShowError(exception, error);
        }

        /// <summary>
        /// Switches the game into error mode: input stops reaching the menu and states, Update
        /// skips most work, and Draw shows DrawError from then on.
        /// </summary>
        public void ErrorShown()
        {
            UnbindInput();
            m_showError = true;
            IsErrorShown = true;
        }

        /// <summary>
        /// Left clicks and double clicks share one handler, so a double click is handled like a
        /// click. UnbindInput removes each handler with a new delegate for the same method and
        /// target, which delegate removal treats as equal.
        /// </summary>
        private void BindInput()
        {
            Mouse.MoveEvent += new MoveEvent(StateMouseMoveEvent);
            Mouse.LeftButton.ClickEvent += new ClickEvent(StateMouseClickEvent);
            Mouse.LeftButton.DoubleClickEvent += new DoubleClickEvent(StateMouseClickEvent);
            Mouse.LeftButton.DownEvent += new ButtonDownEvent(StateMouseDownEvent);
            Mouse.MiddleButton.ScrollEvent += new ScrollEvent(StateMouseScrollEvent);
            Keyboard.KeyDownEvent += new KeyDownEvent(StateKeyDownEvent);
            Keyboard.KeyUpEvent += new KeyUpEvent(StateKeyUpEvent);
            Keyboard.KeyDownRepeatEvent += new KeyDownRepeatEvent(StateKeyDownEventRepeat);
            GameChat.EnterMessageEvent += new GameChat.EnterMessage(GameChat_EnterMessageEvent);
        }

        /// <summary>
        /// Chat text entered while no client is running is dropped.
        /// </summary>
        private void GameChat_EnterMessageEvent(string message)
        {
            if (Client != null && Client.IsRunning)
            {
                Client.SendMessage(MessageType.ChatMessage, message);
            }
        }

        private void UnbindInput()
        {
            Mouse.MoveEvent -= new MoveEvent(StateMouseMoveEvent);
            Mouse.LeftButton.ClickEvent -= new ClickEvent(StateMouseClickEvent);
            Mouse.LeftButton.DoubleClickEvent -= new DoubleClickEvent(StateMouseClickEvent);
            Mouse.LeftButton.DownEvent -= new ButtonDownEvent(StateMouseDownEvent);
            Mouse.MiddleButton.ScrollEvent -= new ScrollEvent(StateMouseScrollEvent);
            Keyboard.KeyDownEvent -= new KeyDownEvent(StateKeyDownEvent);
            Keyboard.KeyUpEvent -= new KeyUpEvent(StateKeyUpEvent);
            Keyboard.KeyDownRepeatEvent -= new KeyDownRepeatEvent(StateKeyDownEventRepeat);
            GameChat.EnterMessageEvent -= new GameChat.EnterMessage(GameChat_EnterMessageEvent);
        }

        /// <summary>
        /// Skipped entirely in the Loading state. Runs under SpriteBatchResourceObject so cleanup
        /// cannot overlap a frame; a forced call passes 0 to both caches, a normal one 1000 to
        /// Textures and 2200 to Items.
        /// </summary>
        internal void DoTextureCleanup(bool force = false)
        {
            if (CurrentState != State.Loading)
            {
                lock (GameSFD.SpriteBatchResourceObject)
                {
                    if (force)
                    {
                        Textures.Cleanup(0);
                        Items.Cleanup(0);
                    }
                    else
                    {
                        Textures.Cleanup(1000);
                        Items.Cleanup(2200);
                    }
                }
            }
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Stamped before anything else, so every step in this Update reads the same network
            // time.
            LastUpdateNetTime = NetTime.Now;
            float elapsedGameTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            m_upsUpdate.Update();
            // Uses the update counter as well as the framework: below 50 counted updates the game
            // counts as slow even if the framework does not report it.
            IsRunningSlowly = gameTime.IsRunningSlowly || m_upsUpdate.UPS < 50;

            // Pending settings such as vsync or fullscreen are applied before anything else in the
            // frame; after ApplyChanges the main render target is rebuilt if missing or lost, and
            // the shader is reloaded if disposed.
            if (m_graphicSettingsChanged)
            {
                lock (SpriteBatchResourceObject)
                {
                    if (GraphicsDeviceManager != null)
                    {
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Applying graphic changes from prefer loading/gameplay");
                        GraphicsDeviceManager.ApplyChanges();
                        if (m_mainRenderTarget == null || m_mainRenderTarget.IsContentLost)
                        {
                            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "MainRenderTarget Lost Content");
                            CreateMainRenderTarget();
                        }
                        if (m_customEffect.IsDisposed)
                        {
                            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "CustomEffect is disposed. Trying to reload it");
                            try
                            {
                                m_customEffect = Content.Load<Effect>(Constants.Paths.BuildContentRelativeAssetPath("Data\\Misc\\", "effect_00"));
                            }
                            catch(Exception e)
                            {
                                Program.ShowError(e, "Error: Could not re-load shader effect after it being lost");
                            }
                        }
                    }
                }
                // Cleared after the lock even if the shader reload failed, so a failing change is
                // attempted once rather than every frame.
                m_graphicSettingsChanged = false;
            }

            // A change queued by SetGraphicsModeNextUpdate is applied here on the game thread; the
            // flag is cleared only after SetGraphicsMode returns, which keeps
            // Window_ClientSizeChanged from queuing another change during the switch.
            if (m_toggleResolutionNextUpdate)
            {
                lock (SpriteBatchResourceObject)
                {
                    SetGraphicsMode(m_toggleResolutionNextUpdateWidth, m_toggleResolutionNextUpdateHeight, m_toggleResolutionNextUpdateFullscreenMode);
                    m_toggleResolutionNextUpdate = false;
                }
            }

            // The picker is opened from Update because DoShowResolutionPicker blocks in a modal
            // dialog.
            if (m_showResolutionPickerNextUpdate)
            {
                DoShowResolutionPicker();
            }

            double elapsedTotalTime = gameTime.ElapsedGameTime.TotalMilliseconds;

            // The culture is set once on the thread that runs Update.
            if(!m_updateCultureSet)
            {
                Constants.SetThreadCultureInfo(System.Threading.Thread.CurrentThread);
                m_updateCultureSet = true;
            }

            try
            {
                // Both queues are drained under the lock Draw holds. An exception from any
                // TextInfo stops the draining and goes to Program.ShowError, leaving the remaining
                // entries for the next frame.
                if (TextInfoToUpdate.Count > 0)
                {
                    lock (GameSFD.SpriteBatchResourceObject)
                    {
                        TextInfo textInfo;
                        while (TextInfoToUpdate.TryDequeue(out textInfo))
                        {
                            textInfo.Update(elapsedGameTime, m_spriteBatch);
                        }
                    }
                }
                if (TextInfoToDispose.Count > 0)
                {
                    lock (GameSFD.SpriteBatchResourceObject)
                    {
                        TextInfo textInfo;
                        while (TextInfoToDispose.TryDequeue(out textInfo))
                        {
                            textInfo.Dispose();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Program.ShowError(e, "Error: Bad TextInfo update");
            }

            // Cleanup waits until each endpoint that exists is ready. With both a server and a
            // client, both must report WaitingForCleanup, otherwise the flag stays set and the
            // check repeats next frame. With only one of them, cleanup runs at once and its flag
            // is cleared; with neither, it simply runs.
            if (CheckCleanup)
            {
                try
                {
                    if (Server != null && Client != null && Server.WaitingForCleanup && Client.WaitingForCleanup)
                    {
                        DoTextureCleanup(false);
                        CheckCleanup = false;
                        Server.WaitingForCleanup = false;
                        Client.WaitingForCleanup = false;
                    }
                    else if (Server == null && Client != null)
                    {
                        DoTextureCleanup(false);
                        CheckCleanup = false;
                        Client.WaitingForCleanup = false;
                    }
                    else if (Client == null && Server != null)
                    {
                        DoTextureCleanup(false);
                        CheckCleanup = false;
                        Server.WaitingForCleanup = false;
                    }
                    else if (Server == null && Client == null)
                    {
                        DoTextureCleanup(false);
                        CheckCleanup = false;
                    }
                }
                catch (Exception e)
                {
                    Program.ShowError(e, "Error: Bad CheckCleanup update");
                }
            }
            
            // The console keeps updating even in error mode; the message stack and game menu below
            // do not.
            ConsoleOutput.Update(elapsedTotalTime);

            if (!m_showError)
            {
                MessageStack.Update(elapsedTotalTime);

                #region GameMenu
                try
                {
                    GameMenu.Update(elapsedTotalTime);
                }
                catch (Exception e)
                {
                    Program.ShowError(e, "Error: Bad GameMenu update");
                }
                #endregion GameMenu
            }

            #region WhileLoading
            //Allow updates while loading
            if (m_loadingState.Active || m_showError)
            {
                // While loading or showing an error the frame stops in this branch: the mouse is
                // shown, input is still read outside error mode so menu and chat keys work, and
                // chat updates in the states that show it. Server, client, state and sound updates
                // are skipped.
                IsMouseVisible = true;
                base.Update(gameTime);
                if (!m_showError)
                {
                    try
                    {
                        Keyboard.Update(gameTime);
                        Mouse.Update(gameTime);
                    }
                    catch (Exception e)
                    {
                        Program.ShowError(e, "Error: Bad input update during loading");
                    }

                    if(CurrentState == State.Game || CurrentState == State.DSHome || CurrentState == State.EditorTestRun || CurrentState == State.Tutorial)
                    {
                        GameChat.Update(elapsedTotalTime);
                    }
                }
                return;
            }
            #endregion WhileLoading
            // Editor modes always show the system mouse; elsewhere it is hidden once no client is
            // loading, and DrawGame draws the game cursor instead.
            if (CurrentState == State.Editor || CurrentState == State.EditorTestRun)
            {
                IsMouseVisible = true;
            }
            else if (IsMouseVisible)
            {
                if (Client == null || !Client.Loading)
                {
                    IsMouseVisible = false;
                }
            }

            #region Update Input
            // Remembered before input and network updates because either may call ChangeState; the
            // state update below runs only if CurrentState is unchanged.
            State stateBeforeUpdate = CurrentState;
            // Input is read only while the window has focus, except in the editor.
            if (this.IsActive || CurrentState == State.Editor)
            {
                try
                {
                    Keyboard.Update(gameTime);
                    Mouse.Update(gameTime);
                }
                catch (Exception e)
                {
                    Program.ShowError(e, "Error: Bad input update");
                }
            }
            #endregion Update Input

            #region Update Server
            if (Server != null)
            {
                try
                {
                    Server.Update(elapsedTotalTime);
                }
                catch (Exception e)
                {
                    Program.ShowError(e, "Error: Bad server update");
                }
            }
            #endregion Update Server

            #region Update Client
            if (this.Client != null)
            {
                try
                {
                    this.Client.Update(elapsedTotalTime);
                }
                catch (Exception e)
                {
                    Program.ShowError(e, "Error: Bad client update");
                }
            }
            #endregion Update Client

            #region Update States
            // Skipped for the frame in which a state change happened, so a newly switched or
            // still-loading state is not updated with this frame's time.
            if (stateBeforeUpdate == CurrentState)
            {
                try
                {
                    // Pending colour updates for the state's active world are applied before the
                    // state's own update.
                    var gameWorld = m_states[(int)CurrentState].GetActiveGameWorld();
                    GameWorld.UpdatePendingColorUpdates(gameWorld);
                    m_states[(int)CurrentState].Update(elapsedTotalTime, gameTime.IsRunningSlowly);
                }
                catch (Exception e)
                {
                    Program.ShowError(e, "Error: Bad state update");
                }

                #region Update GameChat
                // Chat updates in MainMenu as well as the gameplay states, while DrawGameChat
                // draws it only in the gameplay states.
                if (CurrentState == State.DSHome || CurrentState == State.MainMenu || CurrentState == State.Game || CurrentState == State.EditorTestRun || CurrentState == State.Tutorial)
                {
                    try
                    {
                        GameChat.Update(elapsedTotalTime);
                    }
                    catch (Exception e)
                    {
                        Program.ShowError(e, "Could not update chat");
                    }
                }
                #endregion Update GameChat
            }
            #endregion Update States

            #region Update Sounds
            // Sound updates last, after the state has reacted to this frame's input.
            SoundHandler.Update();
            #endregion Update Sounds
            
            base.Update(gameTime);
        }
    #endregion Methods


    #region Draw Methods
        /// <summary>
        /// Disposes any previous target, then creates one at the current WIDTH x HEIGHT. On failure
        /// it logs the display format, reports the error and returns false with the field left
        /// null, so Draw skips frames until a later call succeeds.
        /// </summary>
        private bool CreateMainRenderTarget()
        {
            if (m_mainRenderTarget != null && !m_mainRenderTarget.IsDisposed)
                m_mainRenderTarget.Dispose();
            m_mainRenderTarget = null;
            try
            {
                m_mainRenderTarget = new RenderTarget2D(GraphicsDeviceManager.GraphicsDevice, WIDTH, HEIGHT);
            }
            catch (Exception e)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, string.Format("Failed to create mainRenderTarget using SurfaceFormat '{0}'", GraphicsDeviceManager.GraphicsDevice.DisplayMode.Format.ToString()));
                ShowError("Error: Could not create MainRenderTarget", e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same as CreateMainRenderTarget but for the screenshot copy; a false result makes Draw
        /// drop the capture request back to Ready.
        /// </summary>
        private bool CreateScreenshotRenderTarget()
        {
            if (m_screenshotRenderTarget != null && !m_screenshotRenderTarget.IsDisposed)
                m_screenshotRenderTarget.Dispose();
            m_screenshotRenderTarget = null;
            try
            {
                m_screenshotRenderTarget = new RenderTarget2D(GraphicsDeviceManager.GraphicsDevice, WIDTH, HEIGHT);
            }
            catch (Exception e)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, string.Format("Failed to create screenshotRenderTarget using SurfaceFormat '{0}'", GraphicsDeviceManager.GraphicsDevice.DisplayMode.Format.ToString()));
                ShowError("Error: Could not create ScreenshotRenderTarget", e);
                return false;
            }

            return true;
        }
        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // While loading is preferred each frame starts with a sleep of about a millisecond,
            // leaving more processor time to the loader thread.
            if (m_preferLoading)
            {
                Thread.Sleep(1);
            }

            // Nothing can be composed until the main render target has been created.
            if(m_mainRenderTarget == null)
            {
                return;
            }

            m_upsDraw.Update();
            
            float elapsedGameTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            bool RunningSlowly = gameTime.IsRunningSlowly || m_upsDraw.UPS < 50;

            if (!m_drawCultureSet)
            {
                Constants.SetThreadCultureInfo(System.Threading.Thread.CurrentThread);
                m_drawCultureSet = true;
            }

            int iCurrentState = (int)CurrentState;

            // The whole frame is drawn under SpriteBatchResourceObject, so TextInfo updates,
            // texture cleanup and mode changes that take the same lock cannot run in the middle of
            // it.
            lock (GameSFD.SpriteBatchResourceObject)
            {
                #region Clear the back buffer
                bool bLoading = ShowLoading;
                // Exactly one of the error, loading or game passes fills the frame; if it returns
                // false the frame ends there, skipping post-processing and presentation.
                if (m_showError)
                {
                    if (!DrawError(gameTime))
                        return;
                }
                else if (bLoading)
                {
                    if (!DrawLoading(elapsedGameTime))
                        return;
                }
                else if (!DrawGame(elapsedGameTime, RunningSlowly))
                {
                    return;
                }
                #endregion Clear the back buffer


                #region Post process
                try
                {
                    // Post-processing draws over the composed frame inside the main render target
                    // with a plain batch.
                    GraphicsDeviceManager.GraphicsDevice.SetRenderTarget(m_mainRenderTarget);
                    StartSpriteBatch(m_spriteBatch);
                }
                catch (Exception ex)
                {
                    Program.ShowError(ex, "Error: Bad state draw (StartSpriteBatch A)");
                    return;
                }


                //DRAW EFFECTS
                if (Constants.EFFECT_LEVEL > 1)
                {
                    // Film grain only above effect level 1.
                    FilmGrain.Draw(m_spriteBatch, gameTime);
                }

                // Popup messages are drawn only for four State values, chosen here by their
                // integer index.
                if (iCurrentState == 3 || iCurrentState == 4 || iCurrentState == 2 || iCurrentState == 6)
                {
                    //Draw message alert
                    PopupMessage.Draw(m_spriteBatch);
                }
                //Draw version text
                if(Constants.Font1 != null)
                {
                    // Drawn in translucent dark grey in the bottom-left corner, its measured
                    // height placing the text on the bottom edge.
                    string msg = "Pre-Alpha v.1.10.2b" + " Build";
                    Color versionColor = new Color(64, 64, 64, 64);
                    Constants.DrawString(m_spriteBatch, Constants.Font1, msg,
                        new Vector2(0f, GameSFD.HEIGHT - Constants.MeasureString(Constants.Font1, msg).Y), versionColor);
                }
                m_spriteBatch.End();

                #endregion Post process

                #region Screenshot
                // A pending capture copies the composed frame into the screenshot target and
                // starts a background thread to save it. The status becomes Saving before the
                // thread starts, so further presses are ignored until it returns to Ready.
                if (m_screenshotStatus == ScreenshotStatus.Capture)
                {
                    try
                    {
                        //Recreate screenshotRT if content was lost
                        if (m_screenshotRenderTarget == null || m_screenshotRenderTarget.IsDisposed || m_screenshotRenderTarget.IsContentLost)
                        {
                            if (!CreateScreenshotRenderTarget())
                            {
                                // Failing to create the target drops the request back to Ready.
                                m_screenshotStatus = ScreenshotStatus.Ready;
                            }
                        }

                        if (m_screenshotStatus == ScreenshotStatus.Capture)
                        {
                            GraphicsDeviceManager.GraphicsDevice.SetRenderTarget(m_screenshotRenderTarget);
                            StartSpriteBatch(m_spriteBatch);
                            m_spriteBatch.Draw(m_mainRenderTarget, new Rectangle(0, 0, WIDTH, HEIGHT), Color.White);
                            m_spriteBatch.End();
                            GraphicsDeviceManager.GraphicsDevice.SetRenderTarget(null);

                            m_screenshotStatus = ScreenshotStatus.Saving;
                            Thread saveThread = new Thread(StoreScreenshot);
                            saveThread.Start();
                        }
                    }
                    catch (Exception ex)
                    {
                        Program.ShowError(ex, "Error: Bad state draw (Screenshot)");
                        return;
                    }
                }
                #endregion Screenshot

                #region END
                // The main target is stretched over the back buffer, then the message stack,
                // console, ping and fps are drawn on top, so these overlays never get film grain
                // and are not part of a screenshot.
                GraphicsDeviceManager.GraphicsDevice.SetRenderTarget(null);
                
                StartSpriteBatch(m_spriteBatch);
                m_spriteBatch.Draw(m_mainRenderTarget, new Rectangle(0, 0, WIDTH, HEIGHT), Color.White);

                MessageStack.Draw(m_spriteBatch);
                
                ConsoleOutput.Draw(m_spriteBatch);
                
                DrawPing();
                DrawFPS();

                m_spriteBatch.End();

                // In the editor the frame is also presented into the editor's own drawing surface;
                // a lost device there is ignored for that frame.
                if (CurrentState == State.Editor && !m_loadingState.Active)
                {
                    try
                    {
                        StateEditor editor = (StateEditor)GetRunningState();
                        IntPtr editorHandle = editor.GetMapEditorDrawSurface();
                        if (editorHandle != IntPtr.Zero)
                        {
                            try
                            {
                                GraphicsDeviceManager.GraphicsDevice.Present(null, null, editorHandle);
                            }
                            catch (Microsoft.Xna.Framework.Graphics.DeviceLostException)
                            {
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Program.ShowError(ex, "Error: Bad state draw (EditorTarget)");
                        return;
                    }
                }
                // Net info uses its own batch, begun after the main one has ended.
                DrawNetInfo();
                #endregion END

                base.Draw(gameTime);
            }
        }

        /// <summary>
        /// Draws straight to the back buffer: black screen with the localized failure text centred,
        /// followed by base.Draw. Returning true lets Draw continue with its usual post-processing
        /// and presentation.
        /// </summary>
        private bool DrawError(GameTime gameTime)
        {
            try
            {
                ShowLoadingText(LanguageHelper.GetText("error.failure"));
                GraphicsDeviceManager.GraphicsDevice.SetRenderTarget(null);
                GraphicsDeviceManager.GraphicsDevice.Clear(Color.Black);

                StartSpriteBatch(m_spriteBatch);
                if (Constants.Font1 != null)
                {
                    Vector2 offset = Constants.MeasureString(Constants.Font1, m_currentLoadingText);
                    Constants.DrawString(m_spriteBatch, Constants.Font1, m_currentLoadingText, new Vector2(WIDTHf / 2 - offset.X / 2, HEIGHTf / 2 - offset.Y / 2), Color.White);
                }
                m_spriteBatch.End();
                base.Draw(gameTime);
            }
            catch (Exception e)
            {
                Program.ShowError(e, "Error: Bad state draw (DrawError)");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Composes the loading screen in the main render target from back to front: black, dimmed
        /// logo, scrolling grid, fading overlay, centred text, menu, tips and chat where shown. If
        /// the menu throws, the batch is ended before returning false so the next Begin is not
        /// called on an open batch.
        /// </summary>
        private bool DrawLoading(float elapsedGameTime)
        {
            try
            {
                GraphicsDeviceManager.GraphicsDevice.SetRenderTarget(m_mainRenderTarget);
                GraphicsDeviceManager.GraphicsDevice.Clear(Color.Black);

                StartSpriteBatch(m_spriteBatch);

                if (m_logoSmall != null)
                {
                    if (m_logoSmall.IsDisposed)
                    {
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "m_logoSmall is disposed");
                    }
                    Color col = new Color(0.25f, 0.25f, 0.25f);
                    // Drawn at scale 2 with its top-left moved back by one texture size, which
                    // centres the doubled image; a 100x50 logo on 1024x768 starts at (412, 334).
                    m_spriteBatch.Draw(m_logoSmall, new Vector2(GameSFD.WIDTH * 0.5f - m_logoSmall.Width, GameSFD.HEIGHT * 0.5f - m_logoSmall.Height), null, col, 0.0f, Vector2.Zero, 2.0f, SpriteEffects.None, 0.0f);
                }
                m_backgroundGrid.Draw(m_spriteBatch, elapsedGameTime);

                SFD.GameSFD.FadeTransition.Draw(m_spriteBatch, elapsedGameTime);

                if (Constants.Font1 != null)
                {
                    Vector2 offset = Constants.MeasureString(Constants.Font1, m_currentLoadingText);
                    Constants.DrawString(m_spriteBatch, Constants.Font1, m_currentLoadingText, new Vector2(GameSFD.WIDTHf / 2 - offset.X / 2, GameSFD.HEIGHTf / 2 - offset.Y / 2), Color.White);
                }

                //--gameMenu--
                try
                {
                    this.GameMenu.Draw(m_spriteBatch, elapsedGameTime);
                }
                catch (Exception e)
                {
                    Program.ShowError(e, "Error: Bad gameMenu loading draw (GameMenu.Draw)");
                    m_spriteBatch.End();
                    return false;
                }

                GameplayTips.Draw(m_spriteBatch);

                if (CurrentState == State.DSHome || CurrentState == State.Game || CurrentState == State.Tutorial || CurrentState == State.EditorTestRun)
                {
                    GameChat.Draw(m_spriteBatch, elapsedGameTime);
                }

                m_spriteBatch.End();
            }
            catch (Exception e)
            {
                Program.ShowError(e, "Error: Bad state draw (DrawLoading)");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Draws the running state in stages: optional DrawBefore, the DrawWE pass in its own
        /// shader batch, then one plain batch for DrawNE, menu, chat and cursor, then optional
        /// DrawAfter once that batch has ended. Any stage returning false ends the frame early.
        /// </summary>
        private bool DrawGame(float elapsedGameTime, bool isRunningSlowly)
        {
            try
            {
                AdjustSaturation();
                int iCurrentState = (int)CurrentState;

                if (!DrawGamePrepare()) { return false; }
                if (!DrawGameBefore(iCurrentState, elapsedGameTime, isRunningSlowly)) { return false; }
                if (!DrawGameWE(iCurrentState, elapsedGameTime, isRunningSlowly)) { return false; }

                GraphicsDeviceManager.GraphicsDevice.SetRenderTarget(m_mainRenderTarget);
                StartSpriteBatch(m_spriteBatch);

                if (!DrawGameNE(iCurrentState, elapsedGameTime, isRunningSlowly)) { return false; }
                if (!DrawGameMenu(elapsedGameTime)) { return false; }
                if (!DrawGameChat(elapsedGameTime)) { return false; }

                #region Cursor
                // With the system mouse hidden, the game cursor follows the mouse; states can also
                // request it through SetCursor.
                if (!IsMouseVisible)
                {
                    SetCursor(Mouse.X, Mouse.Y);
                }
                if (m_drawCursor)
                {
                    m_cursorRect.X = m_drawCursorX;
                    m_cursorRect.Y = m_drawCursorY;
                    m_spriteBatch.Draw(m_cursorTexture, m_cursorRect, Color.White);
                    m_drawCursor = false;
                }
                #endregion Cursor

                m_spriteBatch.End();

                if (!DrawGameAfter(iCurrentState, elapsedGameTime, isRunningSlowly)) { return false; }
            }
            catch (Exception e)
            {
                Program.ShowError(e, "Error: Bad state draw (DrawGame)");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false only when a lost or disposed main render target cannot be recreated.
        /// </summary>
        private bool DrawGamePrepare()
        {
            GraphicsDeviceManager.GraphicsDevice.SetRenderTarget(null);

            /*
             * If the content is lost, for example when changing resolution,
             * it will recreate the main render target to avoid it being unusable.
             */
            if (m_mainRenderTarget.IsDisposed || m_mainRenderTarget.IsContentLost)
            {
                if (!CreateMainRenderTarget()) { return false; }
                GraphicsDeviceManager.GraphicsDevice.SetRenderTarget(null);
            }

            return true;
        }

        /// <summary>
        /// Runs with no batch open and the back buffer as current target, so whatever the state
        /// draws here is outside the shader pass.
        /// </summary>
        private bool DrawGameBefore(int iCurrentState, float elapsedGameTime, bool isRunningSlowly)
        {
            try
            {
                //Draw some weird things before graphichandler.begin (if needed)
                if (m_states[iCurrentState].DoDrawBefore())
                {
                    m_states[iCurrentState].DrawBefore(elapsedGameTime, isRunningSlowly);
                }
            }
            catch (Exception e)
            {
                Program.ShowError(e, "Error: Bad state draw (DrawBefore)");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clears the main render target and draws the state inside the shader batch; the batch is
        /// ended on both the success and failure paths.
        /// </summary>
        private bool DrawGameWE(int iCurrentState, float elapsedGameTime, bool isRunningSlowly)
        {
            GraphicsDeviceManager.GraphicsDevice.SetRenderTarget(m_mainRenderTarget);
            GraphicsDeviceManager.GraphicsDevice.Clear(Color.Black);

            //Everyting inside the state will be effected by the custom effect. (e.g Saturation)
            StartSpriteBatchCustomEffect(m_spriteBatch, Saturation);

            //AFFECTED GRAPHICS FROM BEGIN
            if (m_states[iCurrentState].DoDrawWE())
            {
                try
                {
                    m_states[iCurrentState].DrawWE(elapsedGameTime, isRunningSlowly);
                }
                catch (Exception e)
                {
                    Program.ShowError(e, "Error: Bad state draw (DrawWE)");
                    m_spriteBatch.End();
                    return false;
                }
            }
            m_spriteBatch.End();
            return true;
        }
        
        /// <summary>
        /// Draws into the plain batch DrawGame opened; on failure it ends that batch itself before
        /// returning false.
        /// </summary>
        private bool DrawGameNE(int iCurrentState, float elapsedGameTime, bool isRunningSlowly)
        {
            if (m_states[iCurrentState].DoDrawNE())
            {
                try
                {
                    //NOT AFFECTED GRAPHICS FROM BEGIN
                    m_states[(int)CurrentState].DrawNE(elapsedGameTime, isRunningSlowly);
                }
                catch (Exception e)
                {
                    Program.ShowError(e, "Error: Bad state draw (DrawNE)");
                    m_spriteBatch.End();
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Also draws into DrawGame's batch and ends it before returning false on failure.
        /// </summary>
        private bool DrawGameMenu(float elapsedGameTime)
        {
            try
            {
                this.GameMenu.Draw(m_spriteBatch, elapsedGameTime);
            }
            catch (Exception e)
            {
                Program.ShowError(e, "Error: Bad gameMenu draw (GameMenu.Draw)");
                m_spriteBatch.End();
                return false;
            }

            return true;
        }
        /// <summary>
        /// Always returns true; chat is drawn only in the gameplay states.
        /// </summary>
        private bool DrawGameChat(float elapsedGameTime)
        {
            if (CurrentState == State.Game || CurrentState == State.DSHome || CurrentState == State.EditorTestRun || CurrentState == State.Tutorial)
            {
                GameChat.Draw(m_spriteBatch, elapsedGameTime);
            }

            return true;
        }

        /// <summary>
        /// Runs after DrawGame's plain batch has ended, so the state may begin batches of its own
        /// here.
        /// </summary>
        private bool DrawGameAfter(int iCurrentState, float elapsedGameTime, bool isRunningSlowly)
        {
            if (m_states[iCurrentState].DoDrawAfter())
            {
                try
                {
                    //Draw some weird things after graphichandler.end (if needed)
                    m_states[iCurrentState].DrawAfter(elapsedGameTime, isRunningSlowly);
                }
                catch (Exception e)
                {
                    Program.ShowError(e, "Error: Bad state draw (DrawAfter)");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the four net labels from Lidgren statistics. When hosting, the local client's
        /// totals are subtracted from the server's counters, clamped at zero, and are not added
        /// again; a server that received 5000 bytes with a client that sent 3000 shows 2000
        /// received.
        /// </summary>
        internal void UpdateNetInfo()
        {
            ulong server_receivedBytes = 0;
            ulong server_sentBytes = 0;
            if (Server != null)
            {
                var ns = Server.NetServer;
                
                m_netInfoClientTotals.UpdateServer(ns);

                if (ns != null)
                {
                    server_receivedBytes = ns.Statistics.ReceivedBytes;
                    server_sentBytes = ns.Statistics.SentBytes;
                }
            }

            // A null client is passed through; m_netInfoClientTotals keeps the client totals read
            // below.
            m_netInfoClientTotals.UpdateClient(Client != null ? Client.NetClient : null);
            
            ulong client_creceivedBytes =  m_netInfoClientTotals.total_creceivedBytes;
            ulong client_csentBytes =  m_netInfoClientTotals.total_csentBytes;

            if (Server != null)
            {
                if (server_receivedBytes > client_csentBytes)
                {
                    server_receivedBytes -= client_csentBytes;
                }
                else
                {
                    server_receivedBytes = 0;
                }
                if (server_sentBytes > client_creceivedBytes)
                {
                    server_sentBytes -= client_creceivedBytes;
                }
                else
                {
                    server_sentBytes = 0;
                }

                client_creceivedBytes = 0;
                client_csentBytes = 0;
            }

            m_sentBytesTotalValue = server_sentBytes + client_csentBytes;
            m_receivedBytesTotalValue = server_receivedBytes + client_creceivedBytes;

            #region AverageSent
            // The change in totals since the previous call is cast to int and fed to the counters,
            // whose UPS gives the per-second figure.
            m_sentBytesPerSecond.Update((int)((server_sentBytes + client_csentBytes) - m_sentBytesPerSecondLastValue));
            m_receivedBytesPerSecond.Update((int)((server_receivedBytes + client_creceivedBytes) - m_receivedBytesPerSecondLastValue));

            m_sentBytesPerSecondLastValue = server_sentBytes + client_csentBytes;
            m_receivedBytesPerSecondLastValue = server_receivedBytes + client_creceivedBytes;

            // UPS is scaled by 1/1024 for the kB/s labels; the 000.00 format pads to three integer
            // digits, so 1536 bytes per second shows as 001.50.
            float sentCounter = (float)(m_sentBytesPerSecond.UPS * 0.0009765625f);
            float receivedCounter = (float)(m_receivedBytesPerSecond.UPS * 0.0009765625f);
            string values = "";

            values = string.Format("Received kB/s: {0:000.00}", receivedCounter);
            m_netInfoAverageReceived = values;

            values = string.Format("Sent kB/s: {0:000.00}", sentCounter);
            m_netInfoAverageSent = values;
            #endregion AverageSent

            #region TotalReceive
            // Each step divides by 1024 while the value is still above 1000, up to GB: 1500000
            // bytes becomes 1464.84 kB, then 1.43 MB, shown as 001.43 MB.
            receivedCounter = (float)m_receivedBytesTotalValue;
            string receivedUnit = "B";
            if (receivedCounter > 1000)
            {
                receivedUnit = "kB";
                receivedCounter *= 0.0009765625f;
            }
            if (receivedCounter > 1000)
            {
                receivedUnit = "MB";
                receivedCounter *= 0.0009765625f;
            }
            if (receivedCounter > 1000)
            {
                receivedUnit = "GB";
                receivedCounter *= 0.0009765625f;
            }
            values = string.Format("Total Received:{0:000.00} {1}", receivedCounter, receivedUnit);
            m_netInfoTotalReceived = values;
            #endregion TotalReceive

            #region TotalSent
            // Same unit stepping for the sent total.
            sentCounter = (float)m_sentBytesTotalValue;
            string sentUnit = "B";
            if (sentCounter > 1000)
            {
                sentUnit = "kB";
                sentCounter *= 0.0009765625f;
            }
            if (sentCounter > 1000)
            {
                sentUnit = "MB";
                sentCounter *= 0.0009765625f;
            }
            if (sentCounter > 1000)
            {
                sentUnit = "GB";
                sentCounter *= 0.0009765625f;
            }
            values = string.Format("Total Sent:{0:000.00} {1}", sentCounter, sentUnit);
            m_netInfoTotalSent = values;
            #endregion TotalSent
        }

        /// <summary>
        /// Only while the console is visible: refreshes the labels and draws them right to left
        /// along the bottom edge, each over a black copy one pixel up and left.
        /// </summary>
        private void DrawNetInfo()
        {

            if (ConsoleOutput.IsVisible && Constants.FontSimple != null)
            {
                UpdateNetInfo();
                try
                {
                    m_spriteBatch.Begin();
                    string netInfo = m_netInfoAverageReceived;
                    Constants.DrawString(m_spriteBatch, Constants.FontSimple, netInfo, new Vector2(GameSFD.WIDTHf - 275, GameSFD.HEIGHTf - 21), Color.Black);
                    Constants.DrawString(m_spriteBatch, Constants.FontSimple, netInfo, new Vector2(GameSFD.WIDTHf - 274, GameSFD.HEIGHTf - 20), Color.White);
                    netInfo = m_netInfoAverageSent;
                    Constants.DrawString(m_spriteBatch, Constants.FontSimple, netInfo, new Vector2(GameSFD.WIDTHf - 365, GameSFD.HEIGHTf - 21), Color.Black);
                    Constants.DrawString(m_spriteBatch, Constants.FontSimple, netInfo, new Vector2(GameSFD.WIDTHf - 364, GameSFD.HEIGHTf - 20), Color.White);
                    netInfo = m_netInfoTotalReceived;
                    Constants.DrawString(m_spriteBatch, Constants.FontSimple, netInfo, new Vector2(GameSFD.WIDTHf - 505, GameSFD.HEIGHTf - 21), Color.Black);
                    Constants.DrawString(m_spriteBatch, Constants.FontSimple, netInfo, new Vector2(GameSFD.WIDTHf - 504, GameSFD.HEIGHTf - 20), Color.White);
                    netInfo = m_netInfoTotalSent;
                    Constants.DrawString(m_spriteBatch, Constants.FontSimple, netInfo, new Vector2(GameSFD.WIDTHf - 625, GameSFD.HEIGHTf - 21), Color.Black);
                    Constants.DrawString(m_spriteBatch, Constants.FontSimple, netInfo, new Vector2(GameSFD.WIDTHf - 624, GameSFD.HEIGHTf - 20), Color.White);
                    m_spriteBatch.End();
                }
                catch (Exception e)
                {
                    Program.ShowError(e, "Error: Bad state draw (ConsoleInfo)");
                }
            }
        }
        /// <summary>
        /// Make sure the culture is set once on the Update thread and once on the Draw thread.
        /// </summary>
        bool m_updateCultureSet = false;
        bool m_drawCultureSet = false;

        /// <summary>
        /// Stacks status lines upward from the bottom-right, 20 pixels apart, each over a black
        /// shadow: fps, then port forwarding, the online services notice while hosting, and server
        /// and local performance. Performance lines show when the console, scoreboard or game menu
        /// is open, or when a rank is below Medium.
        /// </summary>
        private void DrawFPS()
        {
            if (Constants.FontSimple != null)
            {
                float offsetY = 20f;
                string value = string.Format("fps: {0}", m_upsDraw.UPS);
                Constants.DrawString(m_spriteBatch, Constants.FontSimple, value, new Vector2(WIDTHf - 155, HEIGHTf - offsetY - 1), Color.Black);
                Constants.DrawString(m_spriteBatch, Constants.FontSimple, value, new Vector2(WIDTHf - 154, HEIGHTf - offsetY - 0), Color.White);
                offsetY += 20;
                if (m_portForwardingShouldBeEnabled)
                {
                    Color pfStatusCol = Color.Red;
                    switch (m_portForwardingStatus)
                    {
                        case PortForwardingStatus.Enabled:
                            value = string.Format("Port Forwarding {0} OK", Constants.NET.JOIN_PORT);
                            pfStatusCol = Color.Green;
                            break;
                        case PortForwardingStatus.Disabled:
                            value = string.Format("Port Forwarding {0} Failed", Constants.NET.JOIN_PORT);
                            pfStatusCol = Color.Red;
                            break;
                        case PortForwardingStatus.SettingUp:
                            value = "Setting Up Port Forwarding...";
                            pfStatusCol = Color.Yellow;
                            break;
                        default:
                            break;
                    }

                    Constants.DrawString(m_spriteBatch, Constants.FontSimple, value, new Vector2(WIDTHf - 155, HEIGHTf - offsetY - 1), Color.Black);
                    Constants.DrawString(m_spriteBatch, Constants.FontSimple, value, new Vector2(WIDTHf - 154, HEIGHTf - offsetY - 0), pfStatusCol);
                    offsetY += 20;
                }
                if (m_onlineServiceOffline && Server != null)
                {
                    var col = Color.Red;
                    value = "Online Services Unavailable";
                    Constants.DrawString(m_spriteBatch, Constants.FontSimple, value, new Vector2(WIDTHf - 155, HEIGHTf - offsetY - 1), Color.Black);
                    Constants.DrawString(m_spriteBatch, Constants.FontSimple, value, new Vector2(WIDTHf - 154, HEIGHTf - offsetY - 0), col);
                    offsetY += 20;
                }

                Client client = Client;
                if (client != null)
                {
                    #region ServerPerformance
                    Color performanceCol;
                    if (ConsoleOutput.IsVisible || SFD.GameMenu.ScoreboardPanelActive || SFD.GameMenu.GameMenuPanelActive || client.ServerPerformance < Client.PerformanceRank.Medium)
                    {
                        performanceCol = Client.GetPerformanceRankColor(client.ServerPerformance);
                        value = "Server performance: " + client.ServerPerformance.ToString();
                        Constants.DrawString(m_spriteBatch, Constants.FontSimple, value, new Vector2(WIDTHf - 155, HEIGHTf - offsetY - 1), Color.Black);
                        Constants.DrawString(m_spriteBatch, Constants.FontSimple, value, new Vector2(WIDTHf - 154, HEIGHTf - offsetY - 0), performanceCol);
                        offsetY += 20;
                    }
                    #endregion ServerPerformance
                    #region ClientPerformance
                    if (ConsoleOutput.IsVisible || SFD.GameMenu.ScoreboardPanelActive || SFD.GameMenu.GameMenuPanelActive || client.ClientPerformance < Client.PerformanceRank.Medium)
                    {
                        performanceCol = Client.GetPerformanceRankColor(client.ClientPerformance);
                        value = "Local performance: " + client.ClientPerformance.ToString();
                        Constants.DrawString(m_spriteBatch, Constants.FontSimple, value, new Vector2(WIDTHf - 155, HEIGHTf - offsetY - 1), Color.Black);
                        Constants.DrawString(m_spriteBatch, Constants.FontSimple, value, new Vector2(WIDTHf - 154, HEIGHTf - offsetY - 0), performanceCol);
                        offsetY += 20;
                    }
                    #endregion ClientPerformance
                }
            }
        }

        /// <summary>
        /// Shown only in Game and MainMenu when a client has a server connection. The first game
        /// user's ping is preferred; otherwise the average round trip in seconds becomes whole
        /// milliseconds. Values below 1 show as 1, so a 0.0004 s round trip rounds to 0 and
        /// displays as 1.
        /// </summary>
        private void DrawPing()
        {
            if (Constants.FontSimple != null)
            {
                if (CurrentState == State.Game
                    || CurrentState == State.MainMenu)
                {
                    Client client = Client;
                    if (client != null) 
                    {
                        NetClient netClient = client.NetClient;
                        if (netClient != null)
                        {
                            NetConnection serverConnection = netClient.ServerConnection;
                            if (serverConnection != null)
                            {
                                float ping = -1;
                                
                                GameConnectionTag tag = serverConnection.GameConnectionTag();
                                if (tag != null && tag.GameUsers != null && tag.GameUsers.Length > 0)
                                {
                                    ping = tag.GameUsers[0].Ping;
                                }

                                if(ping < 0)
                                {
                                    ping = (float)Math.Round(serverConnection.AverageRoundtripTime * 1000);
                                }

                                if (ping < 1) ping = 1;

                                Color pingColor = Constants.GetPingColor(ping);
                                string value = string.Format("ping: {0}", ping);
                                Constants.DrawString(m_spriteBatch, Constants.FontSimple, value, new Vector2(WIDTHf - 84, HEIGHTf - 21), Color.Black);
                                Constants.DrawString(m_spriteBatch, Constants.FontSimple, value, new Vector2(WIDTHf - 85, HEIGHTf - 20), pingColor);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requests the game cursor for the current frame only; DrawGame clears the request after
        /// drawing.
        /// </summary>
        public void SetCursor(int x, int y)
        {
            m_drawCursor = true;
            m_drawCursorX = x;
            m_drawCursorY = y;
        }

        /// <summary>
        /// Only Game, EditorTestRun and Tutorial keep a saturation set elsewhere; every other state
        /// resets it to 1, and the main menu is then forced to 0.
        /// </summary>
        private void AdjustSaturation()
        {
            if (CurrentState != State.Game && CurrentState != State.EditorTestRun && CurrentState != State.Tutorial)
            {
                GameSFD.Saturation = 1.0f;
            }
            if (CurrentState == State.MainMenu)
            {
                GameSFD.Saturation = 0f;
            }
        }
    #endregion Draw methods

    #region Screenshot
        //Store screenshot to the screenshot folder
        private void StoreScreenshot()
        {
            // Runs on the thread Draw starts. Names the file from the current time, creates the
            // folder if needed, encodes the screenshot target as PNG in memory and writes it out.
            // Every exit reports through MessageStack and returns the status to Ready.
            try
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Saving screenshot");
                string path = string.Format("SFD {0}.png", DateTime.Now.ToString(Constants.Paths.ScreenshotTimestampFormat));
                path = Path.Combine(SFD.Constants.Paths.ScreenshotPath, path);
                string dir = Path.GetDirectoryName(path);
                if (!Directory.Exists(dir))
                {
                    try
                    {
                        Directory.CreateDirectory(dir);
                    }
                    catch
                    {
                        MessageStack.Show(string.Format("Failed to save screenshot. Directory '{0}' could not be created.", dir), MessageStackType.Error);
                        m_screenshotStatus = ScreenshotStatus.Ready;
                        return;
                    }
                }

                using (MemoryStream fileStream = new MemoryStream())
                {
                    m_screenshotRenderTarget.SaveAsPng(fileStream, GameSFD.WIDTH, GameSFD.HEIGHT);
                    fileStream.Position = 0;
                    try
                    {
                        // FileMode.Create replaces an existing file of the same name, for example
                        // when two captures produce the same timestamp.
                        using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Write))
                        {
                            byte[] data = new byte[fileStream.Length];
                            fileStream.Read(data, 0, (int)fileStream.Length);
                            file.Write(data, 0, data.Length);
                            file.Flush(true);
                            file.Close();
                            fileStream.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageStack.Show(string.Format("Failed to save screenshot. {0}", ex.Message), MessageStackType.Error);
                        m_screenshotStatus = ScreenshotStatus.Ready;
                        return;
                    }
                }
                MessageStack.Show(string.Format("Picture saved to {0}", path), MessageStackType.Information);
                m_screenshotStatus = ScreenshotStatus.Ready;
            }
            catch
            {
                MessageStack.Show(string.Format("Failed to save screenshot. Unknown error"), MessageStackType.Error);
                m_screenshotStatus = ScreenshotStatus.Ready;
            }
        }
    #endregion Screenshot

    #region StateInfo

        /// <summary>
        /// Builds a newline-separated status report for a client connection; empty for null.
        /// </summary>
        string GetInfoFromNetClient(NetClient netClient)
        {
            if (netClient == null) return "";
            string strInfo;
            strInfo = "ConnectionStatus - " + netClient.ConnectionStatus.ToString() + "\n";
            strInfo += "NetPeerStatus - " + netClient.Status.ToString() + "\n";
            if (netClient.ServerConnection != null)
            {
                strInfo += netClient.ServerConnection.ToString() + "\n";
                strInfo += "AverageRoundtripTime - " + netClient.ServerConnection.AverageRoundtripTime.ToString() + "\n";
            }
            return strInfo;
        }

        /// <summary>
        /// One block per connection, prefixed with the first user's profile name and status when
        /// the connection has a game tag.
        /// </summary>
        string GetInfoFromNetServer(NetServer netServer)
        {
            if (netServer == null) return "";
            string strInfo;
            strInfo = "ConnectionsCount - " + netServer.ConnectionsCount.ToString() + "\n";
            strInfo += "NetPeerStatus - " + netServer.Status.ToString() + "\n";
            if (netServer.Connections != null)
            {
                foreach (NetConnection conn in netServer.Connections)
                {
                    var tag = conn.GameConnectionTag();
                    if (tag != null)
                    {
                        strInfo += "'" + tag.GetFirstGameUserProfileName() + "' - " + conn.Status.ToString();
                    }
                    strInfo += "\n" + conn.ToString();
                    strInfo += "\nAverageRoundtripTime - " + conn.AverageRoundtripTime.ToString() + "\n";
                }
            }

            return strInfo;
        }
    #endregion StateInfo

    #region Input
        /// <summary>
        /// True whenever chat, the game menu panel or the scoreboard is active; the | operator
        /// evaluates all three getters.
        /// </summary>
        public static bool MainInputPaused
        {
            get
            {
                return GameChat.ChatActive | GameMenu.GameMenuPanelActive | GameMenu.ScoreboardPanelActive;
            }
        }

        /// <summary>
        /// Global hotkeys, reached only from StateKeyDownEvent when no load runs and no key binding
        /// is being captured. Each check is independent, so a key bound to two actions triggers
        /// both.
        /// </summary>
        private void HandleKeyPressForMisc(Keys key)
        {
            #region Save Screenshot File
            if (key == m_keyPrintScreen)
            {
                // With a Windows key held, the screenshot key opens the screenshot folder instead
                // of capturing.
                if (Keyboard.IsKeyDown(Keys.LeftWindows)
                    || Keyboard.IsKeyDown(Keys.RightWindows))
                {
                    System.Diagnostics.Process.Start(Constants.Paths.ScreenshotPath);
                }
                else if (Constants.EnableScreenshots && m_screenshotStatus == ScreenshotStatus.Ready)
                {
                    m_screenshotStatus = ScreenshotStatus.Capture;
                }
            }
            #endregion Save Screenshot File

            #region Quick Resolution
            if (key == m_keyQuickResolution)
            {
                ShowResolutionPicker();
            }
            #endregion Quick Resolution

            #region Toggle GUI
            // GUI mode cycles All, HideChat, HideAll and back to All, and returning to All passes
            // 1000 to GameChat.ShowAllTexts.
            if (key == m_keyToggleGUI && (CurrentState == SFD.States.State.Game || CurrentState == SFD.States.State.DSHome || CurrentState == SFD.States.State.EditorTestRun))
            {
                if (GUIMode == ShowGUIMode.All)
                {
                    GUIMode = ShowGUIMode.HideChat;
                    ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, "GUIMode set to HideChat");
                }
                else if (GUIMode == ShowGUIMode.HideChat)
                {
                    GUIMode = ShowGUIMode.HideAll;
                    ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, "GUIMode set to HideAll");
                }
                else
                {
                    GUIMode = ShowGUIMode.All;
                    ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, "GUIMode set to ShowAll");
                    SFD.GameChat.ShowAllTexts(1000);
                }
            }
            #endregion Toggle GUI

            #region Toggle Fullscreen
            if (key == m_keyToggleFullscreen && (CurrentState == State.DSHome || CurrentState == State.Game || CurrentState == State.MainMenu || CurrentState == State.EditorTestRun || CurrentState == State.Tutorial))
            {
                ToggleFullscreen();
            }
            #endregion Toggle Fullscreen

            #region Windows key in exclusive fullscreen falls back to borderless
            if (key == Keys.LeftWindows || key == Keys.RightWindows)
            {
                if (CURRENT_FULLSCREEN == FullscreenMode.ExclusiveFullscreen)
                {
                    SetFullscreen(FullscreenMode.FullscreenWindowBorderless);
                }
            }
            #endregion Windows key

        }

        #region HandleKeyPress
        /// <summary>
        /// Default bindings used until InitializeKeys reads the configured ones.
        /// </summary>
        internal static Keys m_keyToggleConsole = Keys.F11;
        internal static Keys m_keyQuickResolution = Keys.F10;
        internal static Keys m_keyToggleGUI = Keys.F9;
        internal static Keys m_keyToggleFullscreen = Keys.F12;
        internal static Keys m_keyPrintScreen = Keys.PrintScreen;
        internal static Keys m_keyVoteNextRound = Keys.Space;
        internal static Keys[] m_keyVotes = { Keys.F1, Keys.F2, Keys.F3, Keys.F4, Keys.F5, Keys.F6, Keys.F7, Keys.F8 };

        /// <summary>
        /// Replaces each default with the physical key of the first binding for its virtual key;
        /// the vote keys overwrite the shared array in place.
        /// </summary>
        public static void InitializeKeys()
        {
            m_keyToggleGUI = (Keys)VirtualKeyboard.GetFirstVirtualKeyFor(VirtualKey.Client_ToggleGUI, 0).PhysicalKeyValue;
            m_keyQuickResolution = (Keys)VirtualKeyboard.GetFirstVirtualKeyFor(VirtualKey.Client_QuickResolution, 0).PhysicalKeyValue;
            m_keyToggleFullscreen = (Keys)VirtualKeyboard.GetFirstVirtualKeyFor(VirtualKey.Client_ToggleFullscreen, 0).PhysicalKeyValue;
            m_keyPrintScreen = (Keys)VirtualKeyboard.GetFirstVirtualKeyFor(VirtualKey.Client_Screenshot, 0).PhysicalKeyValue;
            m_keyToggleConsole = (Keys)VirtualKeyboard.GetFirstVirtualKeyFor(VirtualKey.Client_ToggleConsole, 0).PhysicalKeyValue;
            m_keyVoteNextRound = (Keys)VirtualKeyboard.GetFirstVirtualKeyFor(VirtualKey.Client_VoteNextMap, 0).PhysicalKeyValue;
            m_keyVotes[0] = (Keys)VirtualKeyboard.GetFirstVirtualKeyFor(VirtualKey.Client_Vote1, 0).PhysicalKeyValue;
            m_keyVotes[1] = (Keys)VirtualKeyboard.GetFirstVirtualKeyFor(VirtualKey.Client_Vote2, 0).PhysicalKeyValue;
            m_keyVotes[2] = (Keys)VirtualKeyboard.GetFirstVirtualKeyFor(VirtualKey.Client_Vote3, 0).PhysicalKeyValue;
            m_keyVotes[3] = (Keys)VirtualKeyboard.GetFirstVirtualKeyFor(VirtualKey.Client_Vote4, 0).PhysicalKeyValue;
            m_keyVotes[4] = (Keys)VirtualKeyboard.GetFirstVirtualKeyFor(VirtualKey.Client_Vote5, 0).PhysicalKeyValue;
            m_keyVotes[5] = (Keys)VirtualKeyboard.GetFirstVirtualKeyFor(VirtualKey.Client_Vote6, 0).PhysicalKeyValue;
            m_keyVotes[6] = (Keys)VirtualKeyboard.GetFirstVirtualKeyFor(VirtualKey.Client_Vote7, 0).PhysicalKeyValue;
            m_keyVotes[7] = (Keys)VirtualKeyboard.GetFirstVirtualKeyFor(VirtualKey.Client_Vote8, 0).PhysicalKeyValue;

        }

        /// <summary>
        /// Chat sees keys first in gameplay states while the game menu panel is closed; true means
        /// chat consumed the key.
        /// </summary>
        private bool GameChatKeyPress(Keys key)
        {
            if (CurrentState == State.DSHome || CurrentState == State.Game || CurrentState == State.EditorTestRun || CurrentState == State.Tutorial)
            {
                if (!GameMenu.GameMenuPanelActive && GameChat.KeyPress(key))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Routing order: chat may consume the key; otherwise the menu and tips always get it, the
        /// console toggle works unless a key binding is being captured, and the state and global
        /// hotkeys get it only when no load runs.
        /// </summary>
        private void StateKeyDownEvent(Keys key)
        {
            bool returnVal = GameChatKeyPress(key);
            if (returnVal)
                return;

            this.GameMenu.KeyPress(key);
            GameplayTips.ReadKeyPress(key);

            bool waitingForKey = KeyBindMenuItem.IsWaitingForKey;
            if (key == m_keyToggleConsole && !waitingForKey)
            {
                if (!ConsoleOutput.IsVisible)
                {
                    ConsoleOutput.Show();
                }
                else
                {
                    ConsoleOutput.Hide();
                }
            }

            if (!m_loadingState.Active)
            {
                m_states[(int)this.CurrentState].KeyPress(key);

                if (!waitingForKey)
                {
                    HandleKeyPressForMisc(key);
                }
            }
        }

        private void StateKeyUpEvent(Keys key)
        {
            this.GameMenu.KeyRelease(key);
        }

        /// <summary>
        /// Repeats reach chat, the menu and tips, but a state only in the main menu and never for
        /// Enter or Escape, so holding those keys sends no repeated presses to the menu state.
        /// </summary>
        private void StateKeyDownEventRepeat(Keys key)
        {
            bool returnVal = GameChatKeyPress(key);
            if (returnVal)
                return;

            this.GameMenu.KeyPress(key);
            GameplayTips.ReadKeyPress(key);

            if (CurrentState == State.MainMenu && key != Keys.Enter && key != Keys.Escape && !m_loadingState.Active)
            {
                m_states[(int)CurrentState].KeyPress(key);
            }
        }

        /// <summary>
        /// The menu always gets scrolls; chat scrolls in the main menu and gameplay states.
        /// </summary>
        private void StateMouseScrollEvent(Rectangle mouseSelection, int scrollValue)
        {
            this.GameMenu.MouseScrollEvent(mouseSelection, scrollValue);

            if (CurrentState == State.DSHome || CurrentState == State.MainMenu || CurrentState == State.Game || CurrentState == State.EditorTestRun || CurrentState == State.Tutorial)
            {
                SFD.GameChat.Scroll(scrollValue);
            }

        }

        private void StateMouseDownEvent(Rectangle mouseSelection)
        {
            this.GameMenu.MouseDown(mouseSelection);
        }

        /// <summary>
        /// Also receives double clicks through BindInput; the state gets clicks only when no load
        /// runs.
        /// </summary>
        private void StateMouseClickEvent(Rectangle mouseSelection)
        {
            this.GameMenu.MouseClick(mouseSelection);

            if (!m_loadingState.Active)
            {
                m_states[(int)CurrentState].MouseClick(mouseSelection);
            }
        }

        private void StateMouseMoveEvent(Point currentLocation, Point previouslyLocation)
        {
            this.GameMenu.MouseMove(currentLocation, previouslyLocation);

            if (!m_loadingState.Active)
            {
                m_states[(int)CurrentState].MouseMove(currentLocation, previouslyLocation);
            }
        }
        #endregion HandleKeyPress

        #region Changestate
        /// <summary>
        /// If the target state is loaded, the old state is deactivated and the new one activated at
        /// once, each followed by a garbage collection. Otherwise the loading text is chosen,
        /// loading is flagged and LoadEvent is started, which activates the state on its own
        /// thread. Switching to the current state neither deactivates nor reactivates it.
        /// </summary>
        public void ChangeState(State newState)
        {
            // The editor keeps the window size fixed; every other state allows resizing.
            if (newState == State.Editor)
            {
                if (Window.AllowUserResizing)
                    Window.AllowUserResizing = false;
            }
            else
            {
                if (!Window.AllowUserResizing)
                    Window.AllowUserResizing = true;
            }
            //Wait until loading is done, then change states

            if (loadTimerInUse)
            {
                // While a load runs the request is only queued; LoadEvent loads queued states in
                // order and activates only the last one.
                m_immediateNextStateQueue.Enqueue(newState);
                return;
            }



            bool sameState = (CurrentState == newState);

            #region Deactivate current state
            if (!sameState)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Deactivating " + CurrentState);
                try
                {
                    //Deactivate current state
                    m_states[(int)CurrentState].Deactivate();
                    System.GC.Collect();
                }
                catch (Exception e)
                {
                    Program.ShowError(e, "Error: Could not deactivate current state");
                    // A failed deactivation stops the switch before CurrentState changes.
                    return;
                }
            }
            #endregion Deactivate current state

            int newStateIndex = (int)newState;
            // Switched before loading starts, so Update and Draw already treat the new state as
            // current while ShowLoading keeps them on the loading screen.
            CurrentState = newState;
            CurrentStateActivateTime = DateTime.Now;
            //If state is not loaded...
            if (m_states[newStateIndex] == null || !m_states[newStateIndex].IsLoaded())
            {
                switch (CurrentState)
                {
                    case State.Loading:
                        ShowLoadingText(LanguageHelper.GetText("loading.content"));
                        break;
                    case State.Editor:
                        ShowLoadingText(LanguageHelper.GetText("loading.mapeditor"));
                        break;
                    case State.Game:
                        ShowLoadingText(LanguageHelper.GetText("loading.game"));
                        break;
                    case State.MainMenu:
                        ShowLoadingText(LanguageHelper.GetText("loading.menu"));
                        break;
                    case State.Tutorial:
                        ShowLoadingText(LanguageHelper.GetText("loading.tutorial"));
                        break;
                    default:
                        ShowLoadingText(LanguageHelper.GetText("loading"));
                        break;
                }

                //Load new state (if not loaded)
                m_loadingState.Section = CurrentState;
                // Section must name the state before the timer fires, and loadTimerInUse is set
                // before Start so any ChangeState from now on is queued.
                m_loadingState.Active = true;
                StartLoading();
                PreferLoading();
                loadTimerInUse = true;
                m_loadTimer.Start();
            }
            else
            {
                if (!sameState)
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Activating " + newState.ToString());
                    try
                    {
                        //Activate new state
                        m_states[newStateIndex].Activate();
                        System.GC.Collect();
                    }
                    catch (Exception e)
                    {
                        Program.ShowError(e, "Error: Could not activate current state");
                        return;
                    }
                }
            }
            // The menu is told about the new state even when its activation is still pending on
            // the loader.
            this.GameMenu.StateChanged(CurrentState);
        }

        /// <summary>
        /// Restarts the black fade-in and turns gameplay tips on for the coming loading screen.
        /// </summary>
        private void StartLoading()
        {
            GameSFD.FadeTransition.Reset();
            GameplayTips.TipsActive = true;
        }

        /// <summary>
        /// Filled by ChangeState while loadTimerInUse is true and drained by LoadEvent on the timer
        /// thread.
        /// </summary>
        private Queue<State> m_immediateNextStateQueue = new Queue<State>();
        /// <summary>
        /// True from the moment ChangeState starts the timer until LoadEvent finishes; OnExiting
        /// waits on it and ChangeState queues while it is set.
        /// </summary>
        private bool loadTimerInUse = false;
        /// <summary>
        /// Set when vsync or fullscreen changes need ApplyChanges; Update applies and clears it,
        /// and Window_ClientSizeChanged ignores resizes while it is set.
        /// </summary>
        bool m_graphicSettingsChanged = false;
        
        TimeSpan m_defaultTargetElapsedTime;
        bool m_defaultSyncWithVerticalRetrace;

        bool m_preferGameplay;
        /// <summary>
        /// Read by Draw to sleep each frame while loading is preferred.
        /// </summary>
        bool m_preferLoading;

        /// <summary>
        /// Runs on the timer thread. Loads the requested state, then drains the queue ChangeState
        /// filled meanwhile, setting CurrentState directly, and activates the last state reached.
        /// Exceptions go to Program.ShowError, and loadTimerInUse is cleared on every path.
        /// </summary>
        private void LoadEvent(object sender, ElapsedEventArgs e)
        {
            Constants.SetThreadCultureInfo(System.Threading.Thread.CurrentThread);
            try
            {   
                State stateToLoad = m_loadingState.Section;
                DoLoad(stateToLoad);
                if (Closing)
                {
                    loadTimerInUse = false;
                    return;
                }

                while (m_immediateNextStateQueue.Count > 0)
                {
                    stateToLoad = m_immediateNextStateQueue.Dequeue();
                    m_loadingState.Section = stateToLoad;
                    CurrentState = stateToLoad;
                    // States already loaded are not loaded again, and states passed through here
                    // are not activated; only the one left after the loop is.
                    if (m_states[(int)stateToLoad] == null || !m_states[(int)stateToLoad].IsLoaded())
                    {
                        DoLoad(stateToLoad);
                    }
                }

                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Activating " + stateToLoad.ToString());
                try
                {
                    m_states[(int)stateToLoad].Activate();
                }
                catch (Exception ex)
                {
                    Program.ShowError(ex, "Error: Could not activate state");
                }

                if(m_immediateNextStateQueue.Count > 0)
                {
                    // A ChangeState inside that Activate leaves entries queued; thrown inside the
                    // try, this is reported below as a failed load.
                    throw new Exception("Error: New states to load after activating a state. This can be caused by calling Game.ChangeState() in State.Activate() - consider moving it to the State.Update() method");
                }
            }
            catch (Exception ex)
            {
                string message = "Error: Loading could not finish";
                string exMsg = ex.ToString();
                // For a missing file, the text from Could not find file up to and including its
                // closing quote is appended after a separator, so the message names the file.
                if (exMsg.Contains("Could not find file '"))
                {
                    int pos = exMsg.IndexOf("Could not find file '");
                    int posEnd = exMsg.IndexOf("'", pos + "Could not find file '".Length);
                    message += " | Error: " + exMsg.Substring(pos, posEnd - pos + 1);
                }
                Program.ShowError(ex, message);
            }
            System.GC.Collect();

            PreferGameplay();
            // Loading stays flagged when closing, so the loading screen remains and input stays
            // away from states during shutdown.
            if (!Closing)
            {
                m_loadingState.Active = false;
            }
            loadTimerInUse = false;
        }

        /// <summary>
        /// Creates the state on first use for Loading, MainMenu, Game, Editor, EditorTestRun and
        /// Tutorial. Load then runs with the shared loading record, followed by a garbage
        /// collection and, unless closing, PositionElements for the current screen size.
        /// </summary>
        public void DoLoad(State stateToLoad)
        {
            int stateIndex = (int)stateToLoad;

            if (m_states[stateIndex] == null)
            {
                switch (stateToLoad)
                {
                    case State.Loading:
                        m_states[stateIndex] = new StateLoading(this);
                        break;
                    case State.MainMenu:
                        m_states[stateIndex] = new StateMainMenu(this);
                        break;
                    case State.Game:
                        m_states[stateIndex] = new StateGame(this);
                        break;
                    case State.Editor:
                        m_states[stateIndex] = new StateEditor(this, ref m_mapEditorCommandQueue);
                        break;
                    case State.EditorTestRun:
                        m_states[stateIndex] = new StateEditorTest(this);
                        break;
                    case State.Tutorial:
                        m_states[stateIndex] = new StateTutorial(this);
                        break;
                    default:
                        break;
                }
            }

            if (m_states[stateIndex] == null)
            {
                // Reached for a State value with no case above that was not stored in the table
                // earlier.
                throw new Exception("State '" + stateToLoad.ToString() + "' has not been created yet!");
            }

            ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "Loading " + stateToLoad.ToString());
            m_states[stateIndex].Load(ref m_loadingState);
            System.GC.Collect();
            if (Closing)
            {
                return;
            }
            m_states[stateIndex].PositionElements();
        }

        /// <summary>
        /// PreferLoading sets and PreferGameplay clears the flag that makes Draw sleep; LoadEvent
        /// switches back to gameplay when it finishes.
        /// </summary>
        internal void PreferLoading()
        {
            PreferLoading(30.0f);
        }

        internal void PreferLoading(float fps)
        {
            m_preferLoading = true;
        }

        internal void PreferGameplay()
        {
            m_preferLoading = false;
        }

        /// <summary>
        /// Modes smaller than 800x600 are never listed, and modes wider or taller than 2048 are not
        /// offered but still raise the maximum size up to 2048.
        /// </summary>
        const int MINIMAL_RESOLUTION_WIDTH = 800;
        const int MINIMAL_RESOLUTION_HEIGHT = 600;
        const int MAXIMUM_RESOLUTION_WIDTH = 2048;
        const int MAXIMUM_RESOLUTION_HEIGHT = 2048;

        /// <summary>
        /// Largest width and height seen among display modes, tracked separately and capped at
        /// 2048; they start at 800x600 and bound every size queued by SetGraphicsModeNextUpdate.
        /// </summary>
        int m_maximalResolutionWidth = MINIMAL_RESOLUTION_WIDTH;
        int m_maximalResolutionHeight = MINIMAL_RESOLUTION_HEIGHT;
        /// <summary>
        /// Read through Handle, so these work only after a GameSFD has been constructed.
        /// </summary>
        public static int MaximalResolutionWidth { get { return Handle.m_maximalResolutionWidth; } }
        public static int MaximalResolutionHeight { get { return Handle.m_maximalResolutionHeight; } }
        

        /// <summary>
        /// A 2560x1440 mode is logged as unsupported and not listed, but raises the maxima to at
        /// most 2048 and 1440. Modes in range are listed once each, even when the adapter reports
        /// the same size more than once.
        /// </summary>
        internal void ListResolutions()
        {
            #region Only get resolution
            foreach (DisplayMode dm in GraphicsAdapter.DefaultAdapter.SupportedDisplayModes)
            {
                if (dm.Width >= MINIMAL_RESOLUTION_WIDTH && dm.Height >= MINIMAL_RESOLUTION_HEIGHT)
                {
                    if(dm.Width > MAXIMUM_RESOLUTION_WIDTH || dm.Height > MAXIMUM_RESOLUTION_HEIGHT)
                    {
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Information, string.Format("Unsupported screen-resolution {0}, {1}", dm.Width, dm.Height));
                        if (m_maximalResolutionWidth < (dm.Width < MAXIMUM_RESOLUTION_WIDTH ? dm.Width : MAXIMUM_RESOLUTION_WIDTH))
                        {
                            m_maximalResolutionWidth = (dm.Width < MAXIMUM_RESOLUTION_WIDTH ? dm.Width : MAXIMUM_RESOLUTION_WIDTH);
                        }
                        if (m_maximalResolutionHeight < (dm.Height < MAXIMUM_RESOLUTION_HEIGHT ? dm.Height : MAXIMUM_RESOLUTION_HEIGHT))
                        {
                            m_maximalResolutionHeight = (dm.Height < MAXIMUM_RESOLUTION_HEIGHT ? dm.Height : MAXIMUM_RESOLUTION_HEIGHT);
                        }
                    }
                    else
                    {
                        if (m_maximalResolutionWidth < dm.Width)
                        {
                            m_maximalResolutionWidth = dm.Width;
                        }
                        if (m_maximalResolutionHeight < dm.Height)
                        {
                            m_maximalResolutionHeight = dm.Height;
                        }
                    

                        Point displayResolution = new Point(dm.Width, dm.Height);
                        bool add = true;
                        for (int i = 0; i < m_availableDisplayResolutions.Count; i++)
                        {
                            if (m_availableDisplayResolutions[i].X == displayResolution.X
                                && m_availableDisplayResolutions[i].Y == displayResolution.Y)
                            {
                                add = false;
                                break;
                            }
                        }

                        if (add)
                        {
                            m_availableDisplayResolutions.Add(displayResolution);
                            ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "Found supported Resolution " + displayResolution.X + ", " + displayResolution.Y);
                        }
                    }
                }
            }
            #endregion Only get resolution
        }

        #region Resolution

        /// <summary>
        /// Exact width and height match only.
        /// </summary>
        internal bool ResolutionAvailable(int iWidth, int iHeight)
        {
            foreach (Point displayResolution in m_availableDisplayResolutions)
            {
                if (displayResolution.X == iWidth && displayResolution.Y == iHeight)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// An exact match returns at once with changed false. Otherwise the listed mode whose pixel
        /// count differs least in relative terms wins: for 1000x700 (700000 pixels), 1024x768 is
        /// about 12.3% larger and 1280x720 about 31.7%, so 1024x768 is picked. An empty list leaves
        /// the outputs unchanged.
        /// </summary>
        internal void GetMatchingFullscreenResolution(int width, int height, ref int widthOut, ref int heightOut, ref bool changed)
        {
            float value = width * height;
            // Starting at 999 accepts any listed mode unless its pixel count exceeds 1000 times
            // the request.
            float minValue = 999f;

            for (int i = 0; i < m_availableDisplayResolutions.Count; i++)
            {
                if (m_availableDisplayResolutions[i].X == width && m_availableDisplayResolutions[i].Y == height)
                {
                    minValue = 1f;
                    widthOut = m_availableDisplayResolutions[i].X;
                    heightOut = m_availableDisplayResolutions[i].Y;
                    changed = false;
                    return;
                }
                else
                {
                    float listValue = m_availableDisplayResolutions[i].X * m_availableDisplayResolutions[i].Y;
                    float difference = Math.Abs((listValue - value) / value);
                    if (difference < minValue)
                    {
                        minValue = difference;
                        widthOut = m_availableDisplayResolutions[i].X;
                        heightOut = m_availableDisplayResolutions[i].Y;
                        changed = true;
                    }
                }
            }
        }

        /// <summary>
        /// Steps to the listed mode after the current size, wrapping to the first; at the last of
        /// three entries index 3 wraps to 0. If the current size is not listed it also starts at
        /// entry 0.
        /// </summary>
        private void ToggleResolution()
        {
            int index = 0;
            for (int i = 0; i < m_availableDisplayResolutions.Count; i++)
            {
                if (m_availableDisplayResolutions[i].X == WIDTH && m_availableDisplayResolutions[i].Y == HEIGHT)
                {
                    index = i + 1;
                    break;
                }
            }
            if (index >= m_availableDisplayResolutions.Count)
            {
                index = 0;
            }

            SetGraphicsModeNextUpdate(
                m_availableDisplayResolutions[index].X,
                m_availableDisplayResolutions[index].Y,
                FullscreenMode.Window);
        }

        /// <summary>
        /// Indices outside the list are ignored.
        /// </summary>
        internal void SetGraphicsMode(int resolutionItemIndex, FullscreenMode eFullScreenMode)
        {
            if (resolutionItemIndex >= 0 && resolutionItemIndex < m_availableDisplayResolutions.Count)
            {
                SetGraphicsModeNextUpdate(m_availableDisplayResolutions[resolutionItemIndex].X,
                                          m_availableDisplayResolutions[resolutionItemIndex].Y,
                                          eFullScreenMode);
            }
        }

        /// <summary>
        /// Does nothing while the picker is open; a disposed picker is replaced, and the dialog
        /// opens on the next Update.
        /// </summary>
        internal void ShowResolutionPicker()
        {
            if (m_resolutionPicker.Visible)
                return;

            if (m_resolutionPicker.IsDisposed)
            {
                m_resolutionPicker = null;
                m_resolutionPicker = new ResolutionPicker(this);
            }
            m_showResolutionPickerNextUpdate = true;
        }

        /// <summary>
        /// Windowed mode is only requested here and applied by a later Update; ShowDialog blocks
        /// the calling Update until the picker closes.
        /// </summary>
        private void DoShowResolutionPicker()
        {
            m_showResolutionPickerNextUpdate = false;
            SetFullscreen(FullscreenMode.Window);
            m_resolutionPicker.ShowDialog();
        }

        internal List<Point> m_availableDisplayResolutions = new List<Point>();


        bool m_showResolutionPickerNextUpdate = false;

        bool m_toggleResolutionNextUpdate = false;
        internal bool ToggleResolutionNextUpdate { get { return m_toggleResolutionNextUpdate; } }

        int m_toggleResolutionNextUpdateWidth = MINIMAL_RESOLUTION_WIDTH;
        int m_toggleResolutionNextUpdateHeight = MINIMAL_RESOLUTION_HEIGHT;
        FullscreenMode m_toggleResolutionNextUpdateFullscreenMode = FullscreenMode.Window;

        /// <summary>
        /// The editor may go down to 64x64 instead of the usual 800x600 floor.
        /// </summary>
        internal void SetEditorGraphicsModeNextUpdate(int iWidth, int iHeight)
        {
            SetGraphicsModeNextUpdate(iWidth, iHeight, FullscreenMode.Window, true, 64, 64);
        }

        internal void SetGraphicsModeNextUpdate(int iWidth, int iHeight, FullscreenMode eFullScreenMode)
        {
            SetGraphicsModeNextUpdate(iWidth, iHeight, eFullScreenMode, true);
        }

        /// <summary>
        /// Restores the form to normal window state; from another thread the change is posted to
        /// the form's thread with BeginInvoke and happens later.
        /// </summary>
        internal void NormalizeForm()
        {
            Action normalizeAction = null;
            if (m_form.InvokeRequired)
            {
                m_form.BeginInvoke(normalizeAction ?? (normalizeAction = () => { m_form.WindowState = FormWindowState.Normal; }));
            }
            else
            {
                m_form.WindowState = FormWindowState.Normal;
            }
        }

        /// <summary>
        /// Only records the request; Update applies it through SetGraphicsMode. maxWidth and
        /// maxHeight are applied as lower bounds and m_maximalResolution* as upper ones: 640x480
        /// becomes 800x600, and 3000x2000 with maxima 1920x1080 becomes 1920x1080. Fullscreen modes
        /// then snap to the nearest listed size.
        /// </summary>
        internal void SetGraphicsModeNextUpdate(int iWidth, int iHeight, FullscreenMode eFullScreenMode, bool bNormalizeWindow, int maxWidth = MINIMAL_RESOLUTION_WIDTH, int maxHeight = MINIMAL_RESOLUTION_HEIGHT)
        {
            if (bNormalizeWindow)
			{
				NormalizeForm();
			}

			if (iWidth < maxWidth)
            {
                iWidth = maxWidth;
            }

            if (iHeight < maxHeight)
            {
                iHeight = maxHeight;
            }

            if (iWidth > m_maximalResolutionWidth)
            {
                iWidth = m_maximalResolutionWidth;
            }

            if (iHeight > m_maximalResolutionHeight)
            {
                iHeight = m_maximalResolutionHeight;
            }

            if(eFullScreenMode == FullscreenMode.FullscreenWindowBorderless || eFullScreenMode == FullscreenMode.ExclusiveFullscreen)
            {
                bool changed = false;
                GetMatchingFullscreenResolution(iWidth, iHeight, ref iWidth, ref iHeight, ref changed);
            }
            // A later call before the next Update overwrites the pending size and mode.
            m_toggleResolutionNextUpdate = true;

            m_toggleResolutionNextUpdateWidth = iWidth;
            m_toggleResolutionNextUpdateHeight = iHeight;
            m_toggleResolutionNextUpdateFullscreenMode = eFullScreenMode;
        }

        /// <summary>
        /// Returns early when size and mode already match and the main render target exists.
        /// Otherwise, under both locks, it updates the static sizes, applies the back buffer,
        /// recreates the main render target and, on a mode change, adjusts the form before
        /// recording CURRENT_FULLSCREEN. States, film grain and menu are repositioned afterwards,
        /// outside the locks.
        /// </summary>
        private void SetGraphicsMode(int iWidth, int iHeight, FullscreenMode eFullScreenMode)
        {
            if (iWidth == GraphicsDeviceManager.PreferredBackBufferWidth 
                && iHeight == GraphicsDeviceManager.PreferredBackBufferHeight 
                && eFullScreenMode == CURRENT_FULLSCREEN 

                && m_mainRenderTarget != null)
            {
                return;
            }
            
            lock (SpriteBatchResourceObject)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, string.Format("GameSFD.SetGraphicsMode({0},{1},{2})", iWidth, iHeight, eFullScreenMode.ToString()));
                WIDTH = iWidth;
                HEIGHT = iHeight;

                WIDTHf = WIDTH;
                HEIGHTf = HEIGHT;
                RATIO = WIDTHf / HEIGHTf;
                WIDTH2f = WIDTHf / 2;
                HEIGHT2f = HEIGHTf / 2;

                FULLSCREEN = eFullScreenMode;

                lock (GraphicsDeviceResourceObject)
                {
                    GraphicsDeviceManager.GraphicsDevice.PresentationParameters.BackBufferWidth = WIDTH;
                    GraphicsDeviceManager.GraphicsDevice.PresentationParameters.BackBufferHeight = HEIGHT;
                    GraphicsDeviceManager.PreferredBackBufferWidth = WIDTH;
                    GraphicsDeviceManager.PreferredBackBufferHeight = HEIGHT;
                    // Only exclusive mode uses the device's fullscreen; borderless is an ordinary
                    // form sized to the display.
                    GraphicsDeviceManager.IsFullScreen = (eFullScreenMode == FullscreenMode.ExclusiveFullscreen);
                    GraphicsDeviceManager.ApplyChanges();
                    CreateMainRenderTarget();

                    if (CURRENT_FULLSCREEN != eFullScreenMode)
                    {
                        switch (eFullScreenMode)
                        {
                            case FullscreenMode.ExclusiveFullscreen:
                                {
                                    m_form.FormBorderStyle = FormBorderStyle.Sizable;
                                    break;
                                }
                            case FullscreenMode.FullscreenWindowBorderless:
                                {
                                    // Borderless: the form moves to the top-left corner, loses its
                                    // border and takes the adapter's current display size.
                                    m_form.SetDesktopLocation(0, 0);

                                    m_form.FormBorderStyle = FormBorderStyle.None;
                                    m_form.Size = new System.Drawing.Size(GraphicsDevice.Adapter.CurrentDisplayMode.Width, GraphicsDevice.Adapter.CurrentDisplayMode.Height);
                                    
                                    break;
                                }
                            case FullscreenMode.Window:
                                {
                                    m_form.SetDesktopLocation(0, 0);
                                    
                                    m_form.FormBorderStyle = FormBorderStyle.Sizable;
                                    break;
                                }
                        }
                        CURRENT_FULLSCREEN = eFullScreenMode;
                    }
                }
                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, string.Format("GraphicsMode: {0}x{1}, Ratio:{2}, Fullscreen:{3}", WIDTH, HEIGHT, RATIO, FULLSCREEN));

                // In fullscreen the new size is also shown as an information message.
                if (IS_CURRENT_FULLSCREEN)
                {
                    MessageStack.Show(string.Format("{0}x{1}", iWidth, iHeight), MessageStackType.Information);
                }

                SFDLogo.PositionElements();
            }
            
            
            if (m_states != null)
            {
                for (int i = 0; i < m_states.Length; i++)
                {
                    if (m_states[i] != null)
                    {
                        m_states[i].PositionElements();
                    }
                }
            }

            FilmGrain.PositionElements();
            GameMenu.PositionElements();
        }

        /// <summary>
        /// Keeps the current size and acts only when the mode differs from CURRENT_FULLSCREEN;
        /// fullscreen modes then snap to a listed size in SetGraphicsModeNextUpdate.
        /// </summary>
        internal void SetFullscreen(FullscreenMode eFullScreenMode)
        {
            if (CURRENT_FULLSCREEN != eFullScreenMode)
            {
                FULLSCREEN = eFullScreenMode;
                SetGraphicsModeNextUpdate(WIDTH, HEIGHT, eFullScreenMode);
                m_graphicSettingsChanged = true;
            }
        }

        /// <summary>
        /// Windowed goes to borderless; borderless and exclusive both go back to windowed.
        /// </summary>
        internal void ToggleFullscreen()
        {
            if (FULLSCREEN == FullscreenMode.Window)
            {
                FULLSCREEN = FullscreenMode.FullscreenWindowBorderless;
            }
            else
            {
                FULLSCREEN = FullscreenMode.Window;
            }
            SetGraphicsModeNextUpdate(WIDTH, HEIGHT, FULLSCREEN);
            m_graphicSettingsChanged = true;
        }
        #endregion Resolution
        #endregion Input

        #region Editor commands
        /// <summary>
        /// Created in LoadStartupContent and passed by reference to the StateEditor constructor in
        /// DoLoad.
        /// </summary>
        internal Queue<KeyValuePair<MapEditorCommands, object[]>> m_mapEditorCommandQueue;
        public void MapEditorCommand(MapEditorCommands cmd)
        {
            MapEditorCommand(cmd, null);
        }

        /// <summary>
        /// Queues a command with its arguments; the single-argument overload queues it with null
        /// arguments.
        /// </summary>
        public void MapEditorCommand(MapEditorCommands cmd, params object[] args)
        {
            m_mapEditorCommandQueue.Enqueue(new KeyValuePair<MapEditorCommands, object[]>(cmd, args));
        }
        #endregion Editor commands

        #region Fade Transition
        /// <summary>
        /// Black overlay that fades out over the loading screen: after Reset it stays opaque for
        /// 100 ms of elapsed time, then loses 0.00035 alpha per millisecond, so it is gone about
        /// 2.86 s later.
        /// </summary>
        public static class FadeTransition
        {
            static float m_preTimer = 0;
            static float m_alpha = 1;
            static float m_fadeSpeed = 0.00035f;

            public static void Reset()
            {
                m_preTimer = 0;
                m_alpha = 1.0f;
            }

            public static void Draw(SpriteBatch spriteBatch, float elapsed)
            {
                if (m_alpha > 0.0f)
                {
                    if (Constants.WhitePixel.IsDisposed)
                    {
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "WhitePixel is disposed");
                    }
                    // The colour's RGB terms are zero whatever the alpha, so this is always black
                    // at the current opacity.
                    spriteBatch.Draw(Constants.WhitePixel, new Rectangle(0, 0, GameSFD.WIDTH, GameSFD.HEIGHT), new Color(0.0f * m_alpha, 0.0f * m_alpha, 0.0f * m_alpha, m_alpha));

                    if (m_preTimer >= 100f)
                    {
                        // Alpha may drop below zero, which simply stops the overlay being drawn.
                        m_alpha -= m_fadeSpeed * elapsed;
                    }
                    else
                    {
                        m_preTimer += elapsed;
                        return;
                    }
                }
            }
        }
        #endregion Fade Transition

        #region Game background

        /// <summary>
        /// Tiles the grid texture in 40 px cells that drift diagonally at 0.075 px per millisecond,
        /// wrapping every 40 px; a 16 ms frame moves it 1.2 px.
        /// </summary>
        private class BackgroundGrid
        {
            private const float GRID_SPEED = 0.075f;
            private const int GRID_SIZE = 40;

            private Texture2D m_gridTexture;
            private float m_gridPos;

			public BackgroundGrid() 
            {
                LoadTexture();
            }

            private void LoadTexture()
            {
                m_gridTexture = Textures.LoadTexture(Constants.Paths.BuildContentRelativeAssetPath("Data\\Images\\Misc\\", "menu_grid"));
            }

			public void Draw(SpriteBatch spriteBatch, float elapsed) 
            {
                if(m_gridTexture == null)
                {
                    return;
                }

                // A disposed texture is reloaded once per draw; if reloading yields nothing the
                // grid is skipped.
                if (m_gridTexture.IsDisposed)
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "BackgroundGrid.GridTexture isDisposed - reloading...");
                    m_gridTexture = null;
                    LoadTexture();
                    if (m_gridTexture == null)
                    {
                        return;
                    }
                }

                m_gridPos = (m_gridPos + elapsed * GRID_SPEED) % GRID_SIZE;

                // Starting one cell before the edge and ending one past it keeps the screen
                // covered as the grid shifts by up to 40 px; at width 1024 that is 28 columns from
                // -40 to 1040.
                for (int i = -GRID_SIZE; i < GameSFD.WIDTH + GRID_SIZE; i += GRID_SIZE)
                {
                    for (int k = -GRID_SIZE; k < GameSFD.HEIGHT + GRID_SIZE; k += GRID_SIZE)
                    {
                        Rectangle drawRect = new Rectangle(i + (int)m_gridPos, k + (int)m_gridPos, GRID_SIZE, GRID_SIZE);
                        Color drawColor = Color.Gray * GRID_SPEED;
                        spriteBatch.Draw(m_gridTexture, drawRect, drawColor);
                    }
                }
            }
		}

        #endregion Game background
    #endregion Methods

    }
}
