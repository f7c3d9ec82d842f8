using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SFD
{
    /// <summary>
    /// The colour table of a compressed texture: pixels refer to colours by index.
    /// </summary>
    public class DynamicColorTable
    {
        private List<Color> m_colors = new List<Color>();

        public void AddColor(Color color)
        {
            m_colors.Add(color);
        }

        public Color GetColor(int index)
        {
            return m_colors[index];
        }
    }
}
