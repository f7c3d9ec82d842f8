/*
 * Keeps one current gameplay tip and draws its localized text centred in an 80-pixel dark strip
 * along the bottom of the screen while TipsActive is set. Initialize supplies the font, and Draw
 * does nothing before it. SetTip picks an index and looks up the text for it, and ReadKeyPress
 * moves on to the next tip when the configured key arrives.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SFD
{
    /// <summary>
    /// The gameplay tip shown at the bottom of the loading screen and between fights; player 1's right key shows the next tip
    /// </summary>
    public static class GameplayTips
    {
        public const int TIP_COUNT = 10;
        public const int HEIGHT = 80;

        public enum Tip
        {
            /// <summary>
            /// The only named member; other tips are passed as casts of their index.
            /// </summary>
            Random = -1
        }

        public static bool TipsActive { get; set; }

        private static SpriteFont m_font;
        private static int m_currentTip;
        private static string m_text = "";
        private static Keys m_keyNextTip = Keys.Right;

        public static void Initialize(SpriteFont font)
        {
            m_font = font;
        }

        public static void InitializeKeys()
        {
            // Replaces the default Right key with player 1's first key bound to aim-run-right.
            m_keyNextTip = (Keys)VirtualKeyboard.GetFirstVirtualKeyFor(VIRTUAL_KEY.K_AIM_RUN_RIGHT, VirtualKeyboard.PLAYER_1_KEYS).PhysicalKeyValue;
        }

        public static void SetTip(Tip tip)
        {
            int index = (int)tip;
            if (tip == Tip.Random)
            {
                index = Constants.RANDOM.Next(0, TIP_COUNT);
            }
            // Modulo keeps explicit indices in range, e.g. tip 12 becomes 2; Random already yields
            // 0 to 9.
            m_currentTip = index % TIP_COUNT;
            m_text = LanguageHelper.GetText("gameplayTip." + m_currentTip);
        }

        public static void ReadKeyPress(Keys key)
        {
            if (TipsActive && key == m_keyNextTip)
            {
                // Wraps around, e.g. from tip 9 back to 0.
                SetTip((Tip)((m_currentTip + 1) % TIP_COUNT));
            }
        }

        public static void Draw(SpriteBatch spriteBatch)
        {
            if (!TipsActive || m_font == null)
            {
                return;
            }
            Rectangle area = new Rectangle(0, GameSFD.HEIGHT - HEIGHT, GameSFD.WIDTH, HEIGHT);
            spriteBatch.Draw(Constants.WhitePixel, area, new Color(0, 0, 0, 192));
            Vector2 size = Constants.MeasureString(m_font, m_text);
            // Rounding puts the centred text on whole pixels.
            Constants.DrawString(spriteBatch, m_font, m_text, new Vector2((float)System.Math.Round(area.Center.X - size.X * 0.5f), (float)System.Math.Round(area.Center.Y - size.Y * 0.5f)), Color.White);
        }
    }
}
