using System;
using Microsoft.Xna.Framework;

namespace SFD
{
    /// <summary>
    /// Colours written into text meta as [#RRGGBB]
    /// </summary>
    public static class ColorExtensions
    {
        public static string ToHex(this Color color)
        {
            return String.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }
    }
}
