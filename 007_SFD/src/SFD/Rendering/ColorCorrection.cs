using Microsoft.Xna.Framework;

namespace SFD
{
    /// <summary>
    /// Converts colors given with straight alpha into the premultiplied alpha colors the game draws with.
    /// </summary>
    public static class ColorCorrection
    {
        public static Color CreateCustom(Color color)
        {
            return ColorCorrection.PremultipliedAlphaColor(color, color.A / 255f);
        }

        public static Color FromXNAToCustom(Color color)
        {
            return ColorCorrection.CreateCustom(color);
        }

        public static Color PremultipliedAlphaColor(Color color, float alpha)
        {
            if (alpha < 0f) alpha = 0f;
            if (alpha > 1f) alpha = 1f;
            return new Color((int)(color.R * alpha + 0.5f), (int)(color.G * alpha + 0.5f), (int)(color.B * alpha + 0.5f), (int)(255 * alpha + 0.5f));
        }
    }
}
