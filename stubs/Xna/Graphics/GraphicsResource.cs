// Stand-in for XNA 4.0 GraphicsResource: plain replacement written for this project.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// The resource base holds the device, name, tag and a disposed flag. Dispose only sets that
    /// flag.
    /// </summary>
    public abstract class GraphicsResource : IDisposable
    {
        private bool m_isDisposed;

        public GraphicsDevice GraphicsDevice { get; internal set; }

        public bool IsDisposed
        {
            get { return m_isDisposed; }
        }

        public string Name { get; set; }

        public object Tag { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            m_isDisposed = true;
        }
    }
}
