using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SFD.MenuControls;

namespace SFD.MenuControls
{
    /// <summary>
    /// Base class for one menu row. It is 28 px tall and as wide as its parent menu.
    /// </summary>
    public class MenuItem
    {
        /// <summary>
        /// The position of the menu item. This position is relative to its parent.
        /// </summary>
        public Vector2 LocalPosition { get; protected set; }

        /// <summary>
        /// The global position of the menu item.
        /// </summary>
        public Vector2 Position
        {
            // Without a parent, the local position is used as the global one.
            get { return (ParentMenu == null ? Vector2.Zero : ParentMenu.Position) + LocalPosition; }
        }

        /// <summary>
        /// The parent menu.
        /// </summary>
        public Menu ParentMenu;

        /// <summary>
        /// Represents the current focus
        /// </summary>
        public Focus Focus { get; set; }

        /// <summary>
        /// The width of this item. If the parent is null then zero is retuned
        /// </summary>
        public int Width
        {
            get
            {
                if (ParentMenu != null) { return ParentMenu.Width; }
                return 0;
            }
        }

        /// <summary>
        /// The ClientArea of this Menu, which is the area that can receive mouseclicks etc. (global position)
        /// </summary>
        public Rectangle Area
        {
            // The height is fixed at 28. The width is 0 without a parent, which gives an empty hit
            // area.
            get { return new Rectangle((int)Position.X, (int)Position.Y, Width, 28); }
        }

        /// <summary>
        /// A custom object tag
        /// </summary>
        public object Tag { get; set; }

        public bool Enabled = true;

        public string Tooltip;
        public int TooltipWidth = -1; //-1 represents the menu width (width = menu width)
        public ControlEvents.ChooseEvent ChooseEvent;
      
        public MenuItem()
        {
        }

        /// <summary>
        /// The item is selected which means it will be drawn with the appropriate methods.
        /// </summary>
        public virtual void Select()
        {
            this.Focus = Focus.Selected;
        }

        /// <summary>
        /// The item is not selected
        /// </summary>
        public virtual void Deselect()
        {
            this.Focus = Focus.None;
        }

        /// <summary>
        /// Closes the subpanel of the parent panel. It will also deselect the item
        /// </summary>
        public void CloseSubPanel()
        {
            Deselect();
            // Throws if Initialize has not set ParentMenu.
            ParentMenu.CloseSubPanel();
        }

        public virtual void Initialize(Menu parentMenu)
        {
            ParentMenu = parentMenu;
        }

        /// <summary>
        /// Updates the position of the menu item
        /// </summary>
        /// <param name="localPosition"></param>
        public virtual void UpdatePosition(Vector2 localPosition)
        {
            LocalPosition = localPosition;
        }

        /// <summary>
        /// Draws the menuitem.
        /// </summary>
        /// <param name="batch">The sprite batch to draw with</param>
        /// <param name="elapsed">The elapsed time</param>
        public virtual void Draw(SpriteBatch batch, float elapsed)
        {
            // Nothing is drawn while the parent menu has no focus, so highlights do not show on
            // inactive menus.
            if (ParentMenu != null && ParentMenu.Focus == Focus.None) { return; }
            if (Focus == Focus.Selected)
            {
                batch.Draw(Constants.WhitePixel, Area, Constants.COLORS.MENU_BLUE);

                if (!string.IsNullOrWhiteSpace(Tooltip))
                {
                    int rowHeight = 24;

                    // The tooltip goes 10 px right of the parent menu, level with this item's top.
                    int tooltipX = (int)ParentMenu.Position.X + ParentMenu.Width + 10;
                    int tooltipY = (int)Position.Y;
                    // A negative TooltipWidth makes the tooltip span from tooltipX to the right
                    // screen edge. Example: a menu at X 34 that is 240 wide gives tooltipX 284 and
                    // width WIDTH-284.
                    int tooltipWidth = TooltipWidth < 0 ? GameSFD.WIDTH - tooltipX : TooltipWidth;

                    List<String> rows = GameChat.WrapText(Tooltip, tooltipWidth, null, false);

                    // The background is 24 px per wrapped row; three rows give 72 px.
                    Rectangle tooltipArea = new Rectangle(tooltipX, tooltipY, tooltipWidth, rowHeight * rows.Count);
                    batch.Draw(Constants.WhitePixel, tooltipArea, Color.Black);

                    for (int i = 0; i < rows.Count; i++)
                    {
                        Constants.DrawString(batch, Constants.Font1, rows[i], new Vector2(tooltipX, tooltipY + i * rowHeight), Color.Gray);
                    }
                }
            }
            else if (Focus == Focus.HardFocus)
            {
                // Hard focus draws a 2 px blue frame. The black fill must be drawn after the
                // inflated blue one, or the frame covers the item.
                Rectangle innerRect = Area;
                innerRect.Inflate(2, 2);
                batch.Draw(Constants.WhitePixel, innerRect, Constants.COLORS.MENU_BLUE);
                innerRect.Inflate(-2, -2);
                batch.Draw(Constants.WhitePixel, innerRect, Color.Black);
            }

        }

        /// <summary>
        /// Dropping the handler means the item can no longer fire its choose action.
        /// </summary>
        public virtual void Dispose()
        {
            ChooseEvent = null;
        }
        public virtual void KeyPress(Keys key)
        {
            return;
        }
        public virtual void MouseClick(Rectangle mouseSelection)
        {
            return;
        }
        public virtual void MouseMove(Rectangle currentSelection, Rectangle previousSelection)
        {
            return;
        }
    }
}
