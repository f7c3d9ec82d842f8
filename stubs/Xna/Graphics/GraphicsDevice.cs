// Stand-in for XNA 4.0 GraphicsDevice: plain replacement written for this project. It draws nothing; it keeps its states and render target.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// The device keeps its adapter, presentation parameters, blend state and render target. Clear
    /// and Present do nothing, the status stays Normal, and Dispose only sets a flag, where XNA
    /// would clear, show the back buffer and release the device.
    /// </summary>
    public class GraphicsDevice : IDisposable
    {
        private RenderTarget2D m_renderTarget;
        private bool m_isDisposed;

        public GraphicsDevice(GraphicsAdapter adapter, PresentationParameters presentationParameters)
        {
            Adapter = adapter;
            PresentationParameters = presentationParameters;
            BlendState = BlendState.AlphaBlend;
            GraphicsDeviceStatus = GraphicsDeviceStatus.Normal;
        }

        public GraphicsAdapter Adapter { get; private set; }
        public PresentationParameters PresentationParameters { get; private set; }
        public GraphicsDeviceStatus GraphicsDeviceStatus { get; private set; }
        public BlendState BlendState { get; set; }

        public DisplayMode DisplayMode
        {
            get { return Adapter.CurrentDisplayMode; }
        }

        public bool IsDisposed
        {
            get { return m_isDisposed; }
        }

        public void SetRenderTarget(RenderTarget2D renderTarget)
        {
            m_renderTarget = renderTarget;
        }

        public void Clear(Color color)
        {
        }

        public void Present(Rectangle? sourceRectangle, Rectangle? destinationRectangle, IntPtr overrideWindowHandle)
        {
        }

        public void Dispose()
        {
            m_isDisposed = true;
        }
    }

    public class PresentationParameters
    {
        public PresentationParameters()
        {
            BackBufferWidth = GraphicsDeviceManager.DefaultBackBufferWidth;
            BackBufferHeight = GraphicsDeviceManager.DefaultBackBufferHeight;
            BackBufferFormat = SurfaceFormat.Color;
        }

        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public SurfaceFormat BackBufferFormat { get; set; }
        public bool IsFullScreen { get; set; }
        public IntPtr DeviceWindowHandle { get; set; }
    }

    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
    }

    public class DeviceLostException : Exception
    {
        public DeviceLostException()
        {
        }

        public DeviceLostException(string message)
            : base(message)
        {
        }
    }
}
