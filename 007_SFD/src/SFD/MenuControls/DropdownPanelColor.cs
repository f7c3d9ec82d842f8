/*
 * Builds a popup grid of colour swatches for a MenuItemColor, five per row and 28 pixels square,
 * placed at the parent item's position. The constructor creates one DropdownPanelColorItem for
 * each entry in the parent's Colors and wires keyboard neighbours between them, setting any id
 * that falls outside the grid to -1. Each change of selection is reported back to the parent
 * through TriggerColorHighlightedEvent, so the parent can preview that colour. Escape, or a click
 * outside the panel, reports a cancel and asks the parent's panel to close this sub panel.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SFD;

namespace SFD.MenuControls
{
    //  ##  ##   #####   ######  ####### 
    //  ##  ##  ##   ##    ##    ##   ## 
    //  ##  ##  ##         ##    ##   ## 
    //  ######  ##         ##    ######  
    //  ##  ##  ##  ###    ##    ##   ## 
    //  ##  ##  ##   ##    ##    ##   ## 
    //  ##  ##   #####     ##    ####### 
    //  
    //  #####     ##      ##    ##   #####   ######   ######  ####### 
    //  ##  ##   ####     ###   ##  ##   ##  ##  ##   ##  ##   ##   # 
    //  ##  ##  ##  ##    ####  ##  ##         ##      ##      ## #   
    //  #####   ##  ##    ## ## ##  ##         ##      ##      ####   
    //  ##      ##  ##    ##  ####  ##         ##      ##      ## #   
    //  ##      ####  ## ##   ###  ##   ##  ##  ##  ##  ##  ##  ##   # 
    //  ##       ####   ##    ##    #####     ####     ####   ####### 
    /// <summary>
    /// Represents a dropdown panel.
    /// </summary>
    public class DropdownPanelColor : Panel
    {
        #region Class methods
        /// <summary>
        /// Width 140 fits five 28-pixel columns; the height allows one 28-pixel row per full group
        /// of five plus one more, so 7 colours give (7 / 5 + 1) * 28 = 56.
        /// </summary>
        public DropdownPanelColor(MenuItemColor parentItem)
            : base(140, (parentItem.Colors.Count / ITEMS_PER_ROW + 1) * 28)
        {
            this.ParentItem = parentItem;
            this.m_colorCount = this.ParentItem.Colors.Count;

            for (int colorIndex = 0; colorIndex < m_colorCount; colorIndex++)
            {
                // Members start empty, so the new member id equals colorIndex and neighbour ids
                // can be worked out by arithmetic.
                int newMemberId = members.Count;
                int col = colorIndex % ITEMS_PER_ROW;
                int row = colorIndex / ITEMS_PER_ROW;
                DropdownPanelColorItem item;
                // For colour 6 of 8: col 1 and row 1 put it at (28, 28), with left 5, right 7, up
                // 1 and down 11; the checks below then set down to -1 because 11 is past the last
                // colour.
                item = new DropdownPanelColorItem(new Vector2(col * 28, row * 28), this, colorIndex)
                {
                    NeighborLeftId  = col > 0 ? newMemberId - 1 : -1,
                    NeighborRightId = col < 4 ? newMemberId + 1 : -1,
                    NeighborDownId  = newMemberId + ITEMS_PER_ROW,
                    NeighborUpId    = newMemberId - ITEMS_PER_ROW,
                };

                this.members.Add(item);

                if (item.NeighborLeftId < 0 || item.NeighborLeftId > this.m_colorCount)
                {
                    item.NeighborLeftId = -1;
                }

                if (item.NeighborRightId < 0 || item.NeighborRightId >= this.m_colorCount)
                {
                    item.NeighborRightId = -1;
                }

                if (item.NeighborUpId < 0 || item.NeighborUpId > this.m_colorCount)
                {
                    item.NeighborUpId = -1;
                }

                if (item.NeighborDownId < 0 || item.NeighborDownId >= this.m_colorCount)
                {
                    item.NeighborDownId = -1;
                }
            }

            // The panel opens with the first swatch selected and reports it as highlighted
            // straight away, so the parent can preview it.
            this.selectedMemberId = 0;
            if (this.ParentItem != null)
            {
                this.ParentItem.TriggerColorHighlightedEvent(0);
            }
        }
        /// <summary>
        /// Raises the highlight event only when the selection actually changes, and before the base
        /// panel moves focus.
        /// </summary>
        public override void SelectMember(int id)
        {
            if (this.selectedMemberId != id)
            {
                this.ParentItem.TriggerColorHighlightedEvent(id);
            }
            base.SelectMember(id);
        }
        public override void UpdatePosition()
        {
            // Keeps the panel anchored on the colour item it belongs to, so its top-left swatch
            // sits over that item.
            this.Position = this.ParentItem.Position;
        }
        public override void MouseClick(Rectangle mouseSelection)
        {
            // A click anywhere outside the panel counts as cancelling the choice.
            if (mouseSelection.Intersects(this.Area) == false)
            {
                this.Close();
                return;
            }
            base.MouseClick(mouseSelection);
        }
        /// <summary>
        /// Closes the panel.
        /// </summary>
        public void Close()
        {
            // The cancel event is raised before the sub panel closes, while this panel is still
            // open.
            this.ParentItem.TriggerSelectionCancelEvent();
            this.ParentItem.ParentPanel.CloseSubPanel();
        }
        public override void KeyPress(Keys key)
        {
            if (key == Keys.Escape)
            {
                this.Close();
                return;
            }

            base.KeyPress(key);
        }
        public override void Draw(SpriteBatch batch, float elapsed)
        {
            // Draws a 2-pixel MENU_BLUE frame by filling the enlarged area, then filling the real
            // area black over it.
            Rectangle rect = this.Area;
            rect.Inflate(2, 2);
            batch.Draw(Constants.WhitePixel, rect, Constants.COLORS.MENU_BLUE);

            rect.Inflate(-2, -2);
            batch.Draw(Constants.WhitePixel, rect, Color.Black);

            // Paints black over the strip of frame to the left of the first row, where the panel
            // sits on top of its parent item.
            rect = new Rectangle((int)this.Position.X - 2, (int)this.Position.Y, 2, 28);
            batch.Draw(Constants.WhitePixel, rect, Color.Black);

            base.Draw(batch, elapsed);
        }
        #endregion
        #region Class members & properties

        const int ITEMS_PER_ROW = 5;
        /// <summary>
        /// Gets the parent item.
        /// </summary>
        public MenuItemColor ParentItem { get; set; }

        List<DropdownPanelColorItem> m_items = new List<DropdownPanelColorItem>();

        int m_colorCount;
        #endregion
    }
}
