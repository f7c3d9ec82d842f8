// Stand-in for XNA 4.0 GraphicsAdapter and DisplayMode: plain replacement written for this project.
// The display modes are the common sizes that fit the screen, and the screen's own size.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Reports the primary screen's size as the current mode. The supported modes are the listed
    /// width and height pairs that fit on the screen, followed by the screen's own size, which is
    /// added once at the end. Unlike XNA, which asks the driver, these modes come from a fixed
    /// table.
    /// </summary>
    public sealed class GraphicsAdapter
    {
        private static readonly int[] s_commonSizes = new int[] { 800, 600, 1024, 768, 1152, 864, 1280, 720, 1280, 800, 1280, 960, 1280, 1024, 1360, 768, 1366, 768, 1440, 900, 1600, 900, 1600, 1200, 1680, 1050, 1920, 1080, 1920, 1200 };
        private static GraphicsAdapter s_defaultAdapter = new GraphicsAdapter();

        private GraphicsAdapter()
        {
        }

        public static GraphicsAdapter DefaultAdapter
        {
            get { return s_defaultAdapter; }
        }

        public DisplayMode CurrentDisplayMode
        {
            get
            {
                System.Drawing.Rectangle bounds = Screen.PrimaryScreen.Bounds;
                return new DisplayMode(bounds.Width, bounds.Height, SurfaceFormat.Color);
            }
        }

        public DisplayModeCollection SupportedDisplayModes
        {
            get
            {
                DisplayMode current = CurrentDisplayMode;
                List<DisplayMode> modes = new List<DisplayMode>();
                for (int i = 0; i < s_commonSizes.Length; i += 2)
                {
                    if (s_commonSizes[i] <= current.Width && s_commonSizes[i + 1] <= current.Height
                        && !(s_commonSizes[i] == current.Width && s_commonSizes[i + 1] == current.Height))
                    {
                        modes.Add(new DisplayMode(s_commonSizes[i], s_commonSizes[i + 1], SurfaceFormat.Color));
                    }
                }
                modes.Add(current);
                return new DisplayModeCollection(modes);
            }
        }
    }

    public class DisplayMode
    {
        internal DisplayMode(int width, int height, SurfaceFormat format)
        {
            Width = width;
            Height = height;
            Format = format;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public SurfaceFormat Format { get; private set; }

        public float AspectRatio
        {
            get { return (float)Width / (float)Height; }
        }

        public override string ToString()
        {
            return string.Format("{{Width:{0} Height:{1} Format:{2}}}", Width, Height, Format);
        }
    }

    public class DisplayModeCollection : IEnumerable<DisplayMode>
    {
        private List<DisplayMode> m_modes;

        internal DisplayModeCollection(List<DisplayMode> modes)
        {
            m_modes = modes;
        }

        public IEnumerator<DisplayMode> GetEnumerator()
        {
            return m_modes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_modes.GetEnumerator();
        }
    }
}
