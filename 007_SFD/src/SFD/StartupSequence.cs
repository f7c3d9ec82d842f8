/*
 * Draws a count-down over the screen: 3, 2, 1 and then the localized fight text, 750 ms per step.
 * Update marks it done at once when the world turns it off.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD
{
    /// <summary>
    /// The count-down shown when a fight starts (skipped when the map disables it)
    /// </summary>
    public class StartupSequence
    {
        private const float STEP_TIME = 750f;
        private const int STEPS = 3;

        private GameSFD m_game;
        private float m_time;
        private bool m_enabled = true;

        public bool IsDone { get; private set; }

        public StartupSequence(GameSFD game)
        {
            m_game = game;
        }

        public void Update(GameWorld gameWorld)
        {
            m_enabled = gameWorld.StartupSequenceEnabled;
            if (!m_enabled)
            {
                IsDone = true;
            }
        }

        public void Draw(SpriteBatch spriteBatch, float ms)
        {
            // Time only advances in Draw, so the count-down pauses whenever Draw is not called.
            m_time += ms;
            int step = (int)(m_time / STEP_TIME);
            // The steps are 0 to 3, so IsDone is set once m_time reaches 4 × 750 = 3000 ms; for
            // example, 2999 ms gives step 3, the fight text.
            if (step > STEPS)
            {
                IsDone = true;
                return;
            }
            // Without the font nothing is drawn, but the time has already advanced.
            if (Constants.FontBig == null)
            {
                return;
            }

            string text = step < STEPS ? (STEPS - step).ToString() : LanguageHelper.GetText("startupSequence.fight");
            float stepProgress = (m_time % STEP_TIME) / STEP_TIME;
            // Each step fades from full to half brightness; halfway through a step the colour is
            // White × 0.75.
            Color color = Color.White * (1f - stepProgress * 0.5f);
            Vector2 size = Constants.MeasureString(Constants.FontBig, text);
            // The text is centred horizontally and placed at 30% of the screen height, with the
            // position rounded to whole pixels.
            Vector2 position = new Vector2((float)System.Math.Round(GameSFD.WIDTH * 0.5f - size.X * 0.5f), (float)System.Math.Round(GameSFD.HEIGHT * 0.3f - size.Y * 0.5f));
            Constants.DrawString(spriteBatch, Constants.FontBig, text, position, color);
        }
    }
}
