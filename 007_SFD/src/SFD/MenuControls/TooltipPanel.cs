/*
 * Shows a small boxed list of text rows below a parent element, one white label per 28-pixel row.
 * Draw moves the panel each frame to follow the element and keep itself on screen, then paints a
 * white frame, a black fill and the labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.MenuControls
{
    public class TooltipPanel : Panel
    {
        private Element m_parentElement;

        private List<Label> m_labels = new List<Label>();

        public TooltipPanel(Element parentElement, string[] rows, int width)
            : base(width, rows.Length * 28)
        {
            m_parentElement = parentElement;

            for (int i = 0; i < rows.Length; i++)
            {
                string row = rows[i];
                Label lblInformation = new Label(row, Color.White);
                lblInformation.Width = width;
                m_labels.Add(lblInformation);
            }
        }

        public override void Draw(SpriteBatch batch, float elapsed)
        {
            // Starts at the element's left edge and just below it, but moves left or up so the
            // right and bottom edges stay inside the screen.
            float x = Math.Min(m_parentElement.Position.X, GameSFD.WIDTH - Width);
            float y = Math.Min(m_parentElement.Position.Y + m_parentElement.Height, GameSFD.HEIGHT - Height);

            this.Position = new Microsoft.Xna.Framework.Vector2(x, y);

            Rectangle innerRect = this.Area;
            // Inflating by 2 and then shrinking back leaves a 2-pixel white border around a black
            // interior.
            innerRect.Inflate(2, 2);
            batch.Draw(Constants.WhitePixel, innerRect, Color.White);
            innerRect.Inflate(-2, -2);
            batch.Draw(Constants.WhitePixel, innerRect, Color.Black);

            for (int i = 0; i < m_labels.Count; i++)
            {
                Label currLabel = m_labels[i];
                currLabel.Draw(batch, elapsed, new Vector2(Position.X, Position.Y + i * 28));
            }
        }
    }
}
