// Stand-in for XNA 4.0 Game: plain replacement written for this project.
// Run shows the WinForms window, calls Initialize (which calls LoadContent) and then Update/Draw with GameTime until Exit or the window closes.
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class Game : IDisposable
    {
        private const int MAX_CATCH_UP_UPDATES = 5;

        private GameServiceContainer m_services;
        private ContentManager m_content;
        private GameWindow m_window;
        private bool m_exitRequested;
        private bool m_isDisposed;
        private TimeSpan m_targetElapsedTime = TimeSpan.FromTicks(166667);
        private bool m_isFixedTimeStep = true;
        private GameTime m_gameTime = new GameTime();
        internal GraphicsDeviceManager m_graphicsDeviceManager;
        private IMessageFilter m_keyPreProcessor = new KeyMessagePreProcessor();

        public Game()
        {
            m_services = new GameServiceContainer();
            m_content = new ContentManager(m_services);
            m_window = new GameWindow();
            m_window.Form.FormClosed += new FormClosedEventHandler(Form_FormClosed);
            Microsoft.Xna.Framework.Input.Keyboard.Attach(m_window.Form);
            Microsoft.Xna.Framework.Input.Mouse.Attach(m_window.Form);
        }

        ~Game()
        {
            Dispose(false);
        }

        #region Properties
        public GameServiceContainer Services
        {
            get { return m_services; }
        }

        public ContentManager Content
        {
            get { return m_content; }
            set { m_content = value; }
        }

        public GraphicsDevice GraphicsDevice
        {
            get
            {
                IGraphicsDeviceService service = (IGraphicsDeviceService)m_services.GetService(typeof(IGraphicsDeviceService));
                return service != null ? service.GraphicsDevice : null;
            }
        }

        public GameWindow Window
        {
            get { return m_window; }
        }

        public bool IsFixedTimeStep
        {
            get { return m_isFixedTimeStep; }
            set { m_isFixedTimeStep = value; }
        }

        public TimeSpan TargetElapsedTime
        {
            get { return m_targetElapsedTime; }
            set
            {
                if (value <= TimeSpan.Zero)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                m_targetElapsedTime = value;
            }
        }

        /// <summary>
        /// The value is only stored; XNA shows or hides the cursor over the game window when this
        /// is set.
        /// </summary>
        public bool IsMouseVisible { get; set; }

        public bool IsActive
        {
            get
            {
                Form form = m_window.Form;
                if (form.IsDisposed || !form.Visible || form.WindowState == FormWindowState.Minimized)
                {
                    return false;
                }
                // Without a window manager (Xvfb) no form is ever the active one; the game window counts as active then.
                Form active = Form.ActiveForm;
                return active == null || active == form || active.IsDisposed || !active.Visible;
            }
        }
        #endregion

        #region Run
        public void Run()
        {
            try
            {
                if (m_graphicsDeviceManager != null)
                {
                    m_graphicsDeviceManager.ApplyChanges();
                }
                m_window.Form.Show();
                Initialize();
                Application.AddMessageFilter(m_keyPreProcessor);
                RunLoop();
            }
            catch (NoAudioHardwareException e)
            {
                if (!ShowMissingRequirementMessage(e))
                {
                    throw;
                }
            }
            finally
            {
                Application.RemoveMessageFilter(m_keyPreProcessor);
                if (!m_window.Form.IsDisposed)
                {
                    m_window.Form.Hide();
                }
            }
        }

        /// <summary>
        /// Application.DoEvents dispatches key messages without the preprocessing a message loop gives them
        /// (menu shortcuts, accept and cancel buttons of the game's other windows): done here.
        /// </summary>
        private class KeyMessagePreProcessor : IMessageFilter
        {
            public bool PreFilterMessage(ref Message m)
            {
                if (m.Msg < 0x100 || m.Msg > 0x109)
                {
                    return false;
                }
                Control control = Control.FromHandle(m.HWnd);
                return control != null && control.PreProcessControlMessage(ref m) == PreProcessControlState.MessageProcessed;
            }
        }

        private void RunLoop()
        {
            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan last = clock.Elapsed;
            TimeSpan accumulated = TimeSpan.Zero;
            TimeSpan total = TimeSpan.Zero;
            TimeSpan frameTime = TimeSpan.FromTicks(166667);

            while (!m_exitRequested)
            {
                Application.DoEvents();
                if (m_exitRequested || m_window.Form.IsDisposed)
                {
                    break;
                }

                TimeSpan now = clock.Elapsed;
                TimeSpan elapsed = now - last;

                if (m_isFixedTimeStep)
                {
                    accumulated += elapsed;
                    last = now;
                    if (accumulated < m_targetElapsedTime)
                    {
                        int sleep = (int)(m_targetElapsedTime - accumulated).TotalMilliseconds;
                        Thread.Sleep(sleep > 0 ? sleep : 0);
                        continue;
                    }
                    int steps = 0;
                    while (accumulated >= m_targetElapsedTime && steps < MAX_CATCH_UP_UPDATES && !m_exitRequested)
                    {
                        accumulated -= m_targetElapsedTime;
                        total += m_targetElapsedTime;
                        steps++;
                        m_gameTime.TotalGameTime = total;
                        m_gameTime.ElapsedGameTime = m_targetElapsedTime;
                        m_gameTime.IsRunningSlowly = steps > 1 || accumulated >= m_targetElapsedTime;
                        Update(m_gameTime);
                    }
                    if (accumulated >= m_targetElapsedTime)
                    {
                        // Too far behind: drop the rest, as XNA does when it runs slowly.
                        accumulated = TimeSpan.Zero;
                    }
                }
                else
                {
                    bool vsync = m_graphicsDeviceManager != null && m_graphicsDeviceManager.SynchronizeWithVerticalRetrace;
                    // Without a renderer, vertical sync is imitated by sleeping to a fixed
                    // sixtieth of a second, while XNA waits on the display's actual retrace when
                    // it presents a frame.
                    if (vsync && elapsed < frameTime)
                    {
                        Thread.Sleep((int)(frameTime - elapsed).TotalMilliseconds);
                        continue;
                    }
                    if (elapsed.Ticks <= 0)
                    {
                        Thread.Sleep(1);
                        continue;
                    }
                    last = now;
                    total += elapsed;
                    m_gameTime.TotalGameTime = total;
                    m_gameTime.ElapsedGameTime = elapsed;
                    m_gameTime.IsRunningSlowly = false;
                    Update(m_gameTime);
                }

                if (!m_exitRequested)
                {
                    // Draw is called directly, with no BeginDraw or EndDraw around it as XNA's
                    // Game has, so nothing is ever presented.
                    Draw(m_gameTime);
                }
            }

            OnExiting(this, EventArgs.Empty);
            UnloadContent();
        }

        public void Exit()
        {
            m_exitRequested = true;
        }

        private void Form_FormClosed(object sender, FormClosedEventArgs e)
        {
            m_exitRequested = true;
        }
        #endregion

        #region Overridables
        /// <summary>
        /// This only calls LoadContent; XNA's Game also initializes its game components here, and
        /// this stub has no components.
        /// </summary>
        protected virtual void Initialize()
        {
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        /// <summary>
        /// The body is empty here, while XNA's Update and Draw also run the enabled and visible
        /// game components.
        /// </summary>
        protected virtual void Update(GameTime gameTime)
        {
        }

        protected virtual void Draw(GameTime gameTime)
        {
        }

        public event EventHandler<EventArgs> Exiting;

        protected virtual void OnExiting(object sender, EventArgs args)
        {
            EventHandler<EventArgs> handler = Exiting;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        protected virtual bool ShowMissingRequirementMessage(Exception exception)
        {
            MessageBox.Show(exception.Message, m_window.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return true;
        }
        #endregion

        #region Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (m_isDisposed)
            {
                return;
            }
            m_isDisposed = true;
            if (disposing)
            {
                if (m_content != null)
                {
                    m_content.Unload();
                }
                if (m_graphicsDeviceManager != null)
                {
                    m_graphicsDeviceManager.Dispose();
                }
                Microsoft.Xna.Framework.Input.Keyboard.Detach(m_window.Form);
                Microsoft.Xna.Framework.Input.Mouse.Detach(m_window.Form);
                if (!m_window.Form.IsDisposed)
                {
                    m_window.Form.Dispose();
                }
            }
        }
        #endregion
    }
}
