using System;
using System.Windows.Forms;

namespace SFD.DedicatedServer
{
    /// <summary>
    /// The dedicated server's window (no route in this version): the colour helper its list items use
    /// </summary>
    public partial class SFDDedicatedServerForm : Form
    {
        /// <summary>
        /// Darkens a game colour so it can be read on the list views' white background
        /// </summary>
        public static System.Drawing.Color NormalizeColor(System.Drawing.Color color)
        {
            float brightness = color.GetBrightness();
            if (brightness <= 0.5f)
            {
                return color;
            }
            // Scales every channel so brightness falls to about 0.5, and alpha becomes 255.
            // Brightness 0.8 gives factor 0.625, so R 200 becomes 125.
            float factor = 0.5f / brightness;
            return System.Drawing.Color.FromArgb(255, (int)(color.R * factor), (int)(color.G * factor), (int)(color.B * factor));
        }
    }
}
