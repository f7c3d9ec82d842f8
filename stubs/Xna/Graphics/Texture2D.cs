// Stand-in for XNA 4.0 Texture and Texture2D: plain replacement written for this project.
// A texture holds its pixels (SurfaceFormat.Color: R, G, B, A bytes per pixel); SaveAsPng writes a real PNG through System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// A texture keeps its pixels in a byte array with four bytes per pixel. SetData and GetData
    /// copy a whole array whose size in bytes must match exactly. SaveAsPng scales to the asked
    /// size by taking the nearest lower source pixel, then writes the image through System.Drawing.
    /// </summary>
    public abstract class Texture : GraphicsResource
    {
        public SurfaceFormat Format { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private int m_width;
        private int m_height;
        private byte[] m_data;

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentOutOfRangeException(width <= 0 ? "width" : "height");
            }
            GraphicsDevice = graphicsDevice;
            Format = SurfaceFormat.Color;
            m_width = width;
            m_height = height;
            m_data = new byte[width * height * 4];
        }

        public int Width
        {
            get { return m_width; }
        }

        public int Height
        {
            get { return m_height; }
        }

        public Rectangle Bounds
        {
            get { return new Rectangle(0, 0, m_width, m_height); }
        }

        public void SetData<T>(T[] data) where T : struct
        {
            CopyData(data, true);
        }

        public void GetData<T>(T[] data) where T : struct
        {
            CopyData(data, false);
        }

        private void CopyData<T>(T[] data, bool set) where T : struct
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            int bytes = data.Length * Marshal.SizeOf(typeof(T));
            if (bytes != m_data.Length)
            {
                throw new ArgumentException("The size of the data passed in is too large or too small for this resource.");
            }
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                if (set)
                {
                    Marshal.Copy(handle.AddrOfPinnedObject(), m_data, 0, bytes);
                }
                else
                {
                    Marshal.Copy(m_data, 0, handle.AddrOfPinnedObject(), bytes);
                }
            }
            finally
            {
                handle.Free();
            }
        }

        public void SaveAsPng(Stream stream, int width, int height)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                BitmapData bits = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                byte[] row = new byte[width * 4];
                for (int y = 0; y < height; y++)
                {
                    int sy = y * m_height / height;
                    for (int x = 0; x < width; x++)
                    {
                        int s = (sy * m_width + x * m_width / width) * 4;
                        row[x * 4] = m_data[s + 2];
                        row[x * 4 + 1] = m_data[s + 1];
                        row[x * 4 + 2] = m_data[s];
                        row[x * 4 + 3] = m_data[s + 3];
                    }
                    Marshal.Copy(row, 0, bits.Scan0 + y * bits.Stride, row.Length);
                }
                bitmap.UnlockBits(bits);
                bitmap.Save(stream, ImageFormat.Png);
            }
        }
    }

    public class RenderTarget2D : Texture2D
    {
        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height)
            : base(graphicsDevice, width, height)
        {
        }

        /// <summary>
        /// This is always false here, because no device is ever lost. In XNA it becomes true when
        /// the device discards the target's contents.
        /// </summary>
        public bool IsContentLost
        {
            get { return false; }
        }
    }
}
