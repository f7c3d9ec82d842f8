/*
 * Loads the menu logo and computes where it is drawn: centred across the screen, with its centre a
 * quarter of the way down.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Tiles;

namespace SFD
{
    /// <summary>
    /// The game logo and where it stands on the screen
    /// </summary>
    public static class SFDLogo
    {
        public static Texture2D Logo { get; private set; }
        public static Rectangle Area { get; private set; }

        public static void Load(GameSFD game)
        {
            Logo = Textures.GetTexture("MenuLogo");
            PositionElements();
        }

        public static void PositionElements()
        {
            if (Logo == null)
            {
                return;
            }
            // The logo is doubled only when the screen is at least four logo widths wide. For
            // example, a 200-pixel logo on a 1280-wide screen is drawn 400 wide, starting at x
            // 440.
            int scale = GameSFD.WIDTH >= Logo.Width * 4 ? 2 : 1;
            Area = new Rectangle(GameSFD.WIDTH / 2 - Logo.Width * scale / 2, GameSFD.HEIGHT / 4 - Logo.Height * scale / 2, Logo.Width * scale, Logo.Height * scale);
        }
    }
}
