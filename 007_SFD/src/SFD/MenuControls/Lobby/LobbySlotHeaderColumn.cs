/*
 * Draws a heading 28 pixels tall over a scoreboard column. Its label is as wide as the column and
 * uses centre alignment.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.MenuControls
{
    /// <summary>
    /// A column heading above the scoreboard slots
    /// </summary>
    public class LobbySlotHeaderColumn : Element
    {
        public const int HEIGHT = 28;

        private Label m_label;

        public LobbySlotHeaderColumn(string text, Vector2 localPosition, int width, Panel parentPanel)
            : base(localPosition, width, HEIGHT, parentPanel)
        {
            this.m_label = new Label(text);
            this.m_label.Width = width;
            this.m_label.TextAlign = Align.Center;
        }

        public override void Draw(SpriteBatch batch, float elapsed)
        {
            base.Draw(batch, elapsed);
            // The label is placed at the column's horizontal midpoint, matching its Center
            // alignment.
            this.m_label.Draw(batch, elapsed, new Vector2(this.Position.X + this.Width / 2, this.Position.Y));
        }
    }
}
