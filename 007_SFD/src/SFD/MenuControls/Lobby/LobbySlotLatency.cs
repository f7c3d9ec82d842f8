/*
 * A slot cell that shows Ping as a number centred in the cell, coloured by how high it is.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.MenuControls
{
    /// <summary>
    /// The ping cell of a slot
    /// </summary>
    public class LobbySlotLatency : LobbySlot
    {
        public int Ping { get; set; }

        public LobbySlotLatency(Vector2 localPosition, int width, Panel parentPanel)
            : base(localPosition, width, parentPanel)
        {
        }

        public override void Draw(SpriteBatch spriteBatch, float elapsed)
        {
            base.Draw(spriteBatch, elapsed);

            // Nothing is drawn when the cell is disabled or Font1 is not loaded.
            if (this.Enabled && Constants.Font1 != null)
            {
                string text = this.Ping.ToString();
                // Below 100 is light green, 100 to 199 is yellow, and 200 or more is red; a ping
                // of 150 is drawn in yellow.
                Color color = this.Ping < 100 ? Color.LightGreen : (this.Ping < 200 ? Color.Yellow : Color.Red);
                Vector2 sz = Constants.MeasureString(Constants.Font1, text);
                // Offsets the text by half its measured size so its centre sits on the cell's
                // centre.
                Vector2 p = new Vector2(this.Area.Center.X - sz.X * 0.5f, this.Area.Center.Y - sz.Y * 0.5f);
                Constants.DrawString(spriteBatch, Constants.Font1, text, p, color);
            }
        }
    }
}
