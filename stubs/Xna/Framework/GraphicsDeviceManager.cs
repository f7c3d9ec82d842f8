// Stand-in for XNA 4.0 GraphicsDeviceManager: plain replacement written for this project.
// There is no renderer; ApplyChanges gives the preferred back-buffer size to the game window.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class GraphicsDeviceManager : IGraphicsDeviceService, IDisposable
    {
        public const int DefaultBackBufferWidth = 800;
        public const int DefaultBackBufferHeight = 480;

        private Game m_game;
        private GraphicsDevice m_graphicsDevice;

        public GraphicsDeviceManager(Game game)
        {
            if (game == null)
            {
                throw new ArgumentNullException("game");
            }
            m_game = game;
            PreferredBackBufferWidth = DefaultBackBufferWidth;
            PreferredBackBufferHeight = DefaultBackBufferHeight;
            PreferredBackBufferFormat = SurfaceFormat.Color;
            SynchronizeWithVerticalRetrace = true;
            // Here the device exists from construction, while in XNA it is created only when the
            // game starts running.
            m_graphicsDevice = new GraphicsDevice(GraphicsAdapter.DefaultAdapter, new PresentationParameters());
            m_game.m_graphicsDeviceManager = this;
            m_game.Services.AddService(typeof(IGraphicsDeviceService), this);
        }

        public GraphicsDevice GraphicsDevice
        {
            get { return m_graphicsDevice; }
        }

        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public SurfaceFormat PreferredBackBufferFormat { get; set; }
        public bool PreferMultiSampling { get; set; }
        public bool SynchronizeWithVerticalRetrace { get; set; }
        public bool IsFullScreen { get; set; }

        public event EventHandler<EventArgs> DeviceReset;

        public void ApplyChanges()
        {
            PresentationParameters pp = m_graphicsDevice.PresentationParameters;
            pp.BackBufferWidth = PreferredBackBufferWidth;
            pp.BackBufferHeight = PreferredBackBufferHeight;
            pp.BackBufferFormat = PreferredBackBufferFormat;
            // Full screen is only recorded; the display mode is never switched as in XNA.
            pp.IsFullScreen = IsFullScreen;
            pp.DeviceWindowHandle = m_game.Window.Handle;
            System.Windows.Forms.Form form = m_game.Window.Form;
            if (!form.IsDisposed && form.WindowState == System.Windows.Forms.FormWindowState.Normal
                && (form.ClientSize.Width != PreferredBackBufferWidth || form.ClientSize.Height != PreferredBackBufferHeight))
            {
                form.ClientSize = new System.Drawing.Size(PreferredBackBufferWidth, PreferredBackBufferHeight);
            }
            EventHandler<EventArgs> reset = DeviceReset;
            if (reset != null)
            {
                reset(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            if (m_graphicsDevice != null && !m_graphicsDevice.IsDisposed)
            {
                m_graphicsDevice.Dispose();
            }
        }
    }
}
