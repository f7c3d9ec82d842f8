/*
 * A lobby slot that, after the base slot drawing, can print a loading percentage centered in its
 * area. Callers set Percent and turn on ShowLoadingProgress; nothing is drawn while the flag is
 * off or Font1 is not loaded.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.MenuControls
{
    public class LobbySlotLoadingProgress : LobbySlot
    {
        public int Percent = -1;
        public bool ShowLoadingProgress = false;

        public LobbySlotLoadingProgress(Vector2 localPosition, int width, Panel parentPanel)
            : base(localPosition, width, parentPanel)
        {
        }

        public override void Draw(SpriteBatch spriteBatch, float elapsed)
        {
            base.Draw(spriteBatch, elapsed);

            if (this.ShowLoadingProgress && Constants.Font1 != null)
            {
                string progress = string.Format("{0}%", this.Percent);
                Vector2 sz = Constants.MeasureString(Constants.Font1, progress);
                // The text is centered by moving back from the area's center by half of its
                // measured size.
                Vector2 p = new Vector2(this.Area.Center.X - sz.X * 0.5f, this.Area.Center.Y - sz.Y * 0.5f);
                Constants.DrawString(spriteBatch, Constants.Font1, progress, p, Color.White);
            }

        }

    }
}
