/*
 * Draws one 28x28 color swatch inside a DropdownPanelColor and lets the player pick it with Enter
 * or a click. Choosing passes the stored index to the dropdown's ParentItem through
 * SetSelectedColor and closes the sub panel held by the dropdown's own parent. Escape calls Close
 * on the dropdown and closes the same sub panel without choosing. Arrow keys move the selection to
 * the neighbor members named by the Neighbor ids.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;

namespace SFD.MenuControls
{    
    public class DropdownPanelColorItem : Element
    {
        /// <summary>
        /// Index into ParentItem.Colors, used both to draw the swatch and as the value reported on
        /// selection.
        /// </summary>
        private int m_colorIndex;

        public DropdownPanelColorItem(Vector2 localPosition, Panel parentPanel, int colorIndex)
            : base(localPosition, 28, 28, parentPanel)
        {
            m_colorIndex = colorIndex;
        }

        public override void KeyPress(Keys key)
        {
            switch (key)
            {
                case Keys.Down:
                    ParentPanel.SelectMember(NeighborDownId);
                    break;
                case Keys.Left:
                    ParentPanel.SelectMember(NeighborLeftId);
                    break;
                case Keys.Up:
                    ParentPanel.SelectMember(NeighborUpId);
                    break;
                case Keys.Right:
                    ParentPanel.SelectMember(NeighborRightId);
                    break;
                case Keys.Enter:
                    SelectColor();
                    break;
                case Keys.Escape:
                    {
                        DropdownPanelColor parent = (DropdownPanelColor)ParentPanel;
                        parent.Close();
                        ParentPanel.ParentPanel.CloseSubPanel();
                        break;
                    }
            }
        }

        public override void MouseClick(Rectangle mouseSelection)
        {
            SelectColor();
        }

        private void SelectColor()
        {
            DropdownPanelColor parent = (DropdownPanelColor)ParentPanel;
            parent.ParentItem.SetSelectedColor(m_colorIndex);

            ParentPanel.ParentPanel.CloseSubPanel();
        }

        public override void Draw(SpriteBatch batch, float elapsed)
        {
            DropdownPanelColor parent = (DropdownPanelColor)ParentPanel;
            List<Color[]> colors = parent.ParentItem.Colors;

            Color color = Color.DarkViolet;
            // Only the entry at position 1 of the chosen color array is shown, so each array needs
            // at least two entries.
            color = colors[m_colorIndex][1];

            switch (Focus)
            {
                case Focus.Selected:
                    // Shrinking the 28-pixel area by 2 on each side gives a 24-pixel white frame,
                    // and shrinking again gives the 20-pixel swatch inside it.
                    Rectangle area = this.Area;
                    area.Inflate(-2, -2);
                    batch.Draw(Constants.WhitePixel, area, Color.White);
                    area.Inflate(-2, -2);
                    batch.Draw(Constants.WhitePixel, area, color);
                    break;
                default:
                    // Unselected swatches use the same layout with a dark gray frame instead of
                    // white.
                    area = this.Area;
                    area.Inflate(-2, -2);
                    batch.Draw(Constants.WhitePixel, area, new Color(64, 64, 64));
                    area.Inflate(-2, -2);
                    batch.Draw(Constants.WhitePixel, area, color);
                    break;
            }
        }
    }
}
