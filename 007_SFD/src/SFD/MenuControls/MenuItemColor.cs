/*
 * A single 28-pixel colour swatch in a three-column grid, holding a list of colour palettes and
 * the index of the one in use. Enter or a click opens a DropdownPanelColor over it when it has
 * colours; that panel reports highlights and cancels back through TriggerColorHighlightedEvent and
 * TriggerSelectionCancelEvent, which raise this item's events. SetSelectedColor stores a choice
 * and raises ColorSelected. Arrow keys move between grid neighbours by index, and Left from the
 * first column returns focus to panel member 0 and re-selects the related MenuItemProfile in its
 * menu.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SFD;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.MenuControls
{
    //  ##  ##  #####     ##   ##  ######   ######  ##   ##
    //  ##  ##  ##  ##    ###  ##  ##       ##      ###  ##
    //  ##  ##  ##  ##    #### ##  ##       ##      #### ##
    //  ######  #####     ## ####  ####     ####    ## ####
    //  ##  ##  ##  ##    ##  ###  ##       ##      ##  ###
    //  ##  ##  ##  ##    ##   ##  ##       ##      ##   ##
    //  ##  ##  #####     ##   ##  ######   ######  ##   ##
    //  
    //   #####   ######   ##       ######   #####   #######
    //  ##   ##   ##  ##  ##        ##    ##   ##  ##   ##
    //  ##        ##  ##  ##        ##    ##   ##  ##
    //  ##        ####    ##        ##    ##   ##  ## ###
    //  ##        ##  ##  ##        ##    ##   ##  ##   ##
    //  ##   ##   ##  ##  ##        ##    ##   ##  ##   ##
    //   #####   ######   ######  ######   #####   #######
    //  
    /// <summary>
    /// Represents a menu item in a MenuProfile.
    /// </summary>
    public class MenuItemColor : Element
    {
        #region Class methods

        /// <summary>
        /// The width and height arguments aren't used; the swatch is always 28 by 28.
        /// </summary>
        public MenuItemColor( Vector2 localPosition, int width, int height, Panel parentPanel, MenuItemProfile menuItem ,int menuItemID, int col, int index) : base(  localPosition,  28,  28,  parentPanel)
        {
            this.m_menuItem = menuItem;
            this.m_menuItemID = menuItemID;

            int colCount = 3; // Hardcoded value because it just doesn't seem worthwhile to calculate at this point..

            // Column 0 gets no left neighbour here, because Left from that column is handled
            // separately in KeyPress; up and down step by the three columns, so index 5 gives up 2
            // and down 8.
            if (col > 0)
            {
                this.NeighborLeftId = index - 1;
            }
            this.NeighborUpId = index - colCount;
            this.NeighborDownId = index + colCount;
            this.NeighborRightId = index + 1;
            m_index = index;
            m_col = col;
        }

        public void SetSelectableColors(List<String> colorNames, List<Color[]> colors)
        {
            // Null or empty input leaves Colors as an empty list rather than null, so HasColors
            // becomes false.
            if (colors == null || colors.Count == 0)
            {
                if (this.Colors != null)
                {
                    this.Colors.Clear();
                }
                else
                {
                    this.Colors = new List<Color[]>();
                }               
            }
            else
            {
                // The given list is kept by reference, not copied, so later changes to it show up
                // here.
                this.Colors = colors;           
            }
        }

        public void SetSelectedColor(int colorIndex)
        {
            // -1 is stored to mean no colour, but it raises no event.
            this.SelectedColorIndex = colorIndex;
            if (this.SelectedColorIndex == -1)
            {
                return;
            }
            if (ColorSelected != null)
            {
                ColorSelected(this, colorIndex);
            }
        }

        public override void KeyPress(Keys key)
        {
            // Base handling runs before the grid navigation below.
            base.KeyPress(key);

            switch (key)
            {
                case Keys.Up:
                    {
                        // Up only moves when the index is above 3; lower indices stay where they
                        // are.
                        if (m_index > 3)
                        {
                            this.ParentPanel.SelectMember(this.NeighborUpId);
                        }
                        break;
                    }

                case Keys.Down:
                    {
                        this.ParentPanel.SelectMember(this.NeighborDownId);
                        break;
                    }

                case Keys.Left:
                    {
                        // From the first column, Left hands focus back to panel member 0 and
                        // selects this swatch's related item, at m_menuItemID, in that profile
                        // item's menu.
                        if (m_col == 0)
                        {
                            Menu menu = m_menuItem.ParentMenu;
                            this.ParentPanel.SelectMember(0);
                            menu.SelectItem(m_menuItemID);
                        }
                        else
                        {
                            this.ParentPanel.SelectMember(this.NeighborLeftId);
                        }
                        break;
                    }
                case Keys.Right:
                    {
                        // Column 2 is the last of three columns, so Right there does nothing.
                        if (m_col != 2)
                        {
                            this.ParentPanel.SelectMember(this.NeighborRightId);                           
                        }
                        break;
                    }

                case Keys.Enter:
                    {
                        this.OpenColorPanel();
                        break;
                    }
            }
        }

        /// <summary>
        /// Trigger an event when a color element is highlighted (e.g. a selectbox option is hovered over)
        /// </summary>
        /// <param name="colorIndex">Which index we hovered over</param>
        public void TriggerColorHighlightedEvent(int colorIndex)
        {
            if (ColorHighlighted != null)
            {
                ColorHighlighted(this, colorIndex);
            }
        }

        /// <summary>
        /// Trigger an event when a color selection is cancelled (e.g. we pressed escape or clicked outside of the color panel)        
        /// </summary>
        public void TriggerSelectionCancelEvent()
        {
            if (SelectionCancelEvent != null)
            {
                SelectionCancelEvent(this);
            }
        }

        /// <summary>
        /// Executed on mouse click only.
        /// </summary>
        /// <param name="mouseSelection">The current mouse position.</param>
        public override void MouseClick(Rectangle mouseSelection)
        {
            this.OpenColorPanel();
        }

        private void OpenColorPanel()
        {
            // Without colours no dropdown opens, so a swatch with no colours ignores Enter and
            // clicks.
            if (this.HasColors)
            {
                this.ParentPanel.OpenSubPanel(new DropdownPanelColor(this));
            }
        }

        public override void Draw(SpriteBatch batch, float elapsed)
        {
            if (this.HasColors)
            {

                // With no selected colour, nothing is drawn at all.
                if (this.SelectedColorIndex == -1)
                {
                    return;
                }               
                // Each palette entry is an array, and index 1 of it is the colour shown on the
                // swatch.
                Color color = this.Colors[this.SelectedColorIndex != -1 ? this.SelectedColorIndex : 0][1];

                // An unfocused swatch gets a dark gray 2-pixel frame and the selected one a white
                // frame, both set in 2 pixels from the area.
                switch (this.Focus)
                {
                    default:
                        {
                            Rectangle rect = this.Area;
                            rect.Inflate(-2, -2);
                            batch.Draw(Constants.WhitePixel, rect, new Color(64, 64, 64));
                            rect.Inflate(-2, -2);
                            batch.Draw(Constants.WhitePixel, rect, color);
                            break;
                        }

                    case Focus.Selected:
                        {
                            Rectangle rect = this.Area;
                            rect.Inflate(-2, -2);
                            batch.Draw(Constants.WhitePixel, rect, Color.White);
                            rect.Inflate(-2, -2);
                            batch.Draw(Constants.WhitePixel, rect, color);
                            break;
                        }
                }
            }
        }
        #endregion
        #region Class members & properties
        MenuItemProfile m_menuItem;
        /// <summary>
        /// Gets or sets custom data associated with this instance.
        /// </summary>
        public object Tag;
        int m_menuItemID = -1;

        /// <summary>
        /// Grid index and column from the constructor, used by KeyPress for navigation.
        /// </summary>
        int m_index = -1;
        int m_col = -1;
        #endregion
        #region Members used currently
        public List<Color[]> Colors { get; set; }
        public int SelectedColorIndex { get; set; }
        public event MenuItemColorHighlightedEvent ColorHighlighted;
        public event MenuItemColorSelectedEvent ColorSelected;
        public event MenuItemColorSelectionCancelEvent SelectionCancelEvent;
        /// <summary>
        /// True only for a non-null, non-empty Colors list; it guards both opening the dropdown and
        /// drawing.
        /// </summary>
        public bool HasColors { get { return this.Colors != null && this.Colors.Count != 0; } }
        #endregion
    }
}
