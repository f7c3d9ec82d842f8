using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace SFD.MenuControls
{
    //  ##  ##  #####     ##   ##   #####   ######   ######  ####### 
    //  ##  ##  ##  ##    ###  ##  ##   ##  ##  ##   ##  ##   ##   # 
    //  ##  ##  ##  ##    #### ##  ##       ##       ##  ##   ## #   
    //  ######  #####     ## ####  ##       ##       ####     ####   
    //  ##  ##  ##        ##  ###  ##       ##       ## ##    ## #   
    //  ##  ##  ##        ##   ##  ##   ##  ##  ##   ##  ##   ##   # 
    //  ##  ##  ##        ##   ##   #####   ######   ##   ##  ####### 
    //  
    //  ##   ##   #####   ######  ######## ######## ######  
    //  ##   ##  ##   ##    ##    ##  ##   ##        ##   ## 
    //  ##   ##  ##         ##    ##  ##   ##        ##   ## 
    //  ##   ##  ##         ##    ##  ##   ##        ##   ## 
    //  ##   ##  ##         ##    ##  ##   ##        ####### 
    //  ##   ##  ##  ##     ##    ##  ##   ##        ##   ## 
    //   #####    #####     ##    ##  ##   ######## ##   ## 
    /// <summary>
    /// Represents a single selectable items within the horizontal menu.
    /// </summary>
    public class MenuHorizontalItem
    {
        #region Class members & propertie
        /// <summary>
        /// The local position of this instance relative to parentmenu coordinates.
        /// </summary>
        public Vector2 LocalPosition { get; protected set; }
        /// <summary>
        /// The position of this instance relative to world coordinates.
        /// </summary>
        public Vector2 Position { get { return this.parentMenu.Position + this.LocalPosition; } }
        /// <summary>
        /// The width of this instance.
        /// </summary>
        public int Width { get; protected set; }
        /// <summary>
        /// The height of this instance.
        /// </summary>
        public int Height { get; protected set; }
        /// <summary>
        /// The bounding hitbox of the instance.
        /// </summary>
        public Rectangle Area
        {
            // In world coordinates. Initialize must have set parentMenu before Position or Area is
            // read.
            get
            {
                return new Rectangle((int)this.Position.X, (int)this.Position.Y, this.Width, this.Height);
            }
        }
        #endregion
        #region Class properties
        /// <summary>
        /// The focus of the item.
        /// </summary>
        public Focus Focus { get; protected set; }
        /// <summary>
        /// Selects this instance of the item.
        /// </summary>
        public void Select()
        {
            this.Focus = Focus.Selected;
        }
        /// <summary>
        /// Deselects this instance of the item.
        /// </summary>
        public void Deselect()
        {
            this.Focus = Focus.None;
        }

        /// <summary>
        /// Gets whether or not this instance is checked.
        /// </summary>
        public bool Checked { get; protected set; }
        /// <summary>
        /// Checks this instance of the item.
        /// </summary>
        public void Check()
        {
            this.Checked = true;
        }
        /// <summary>
        /// Unchecks this instance of the item.
        /// </summary>
        public void Uncheck()
        {
            this.Checked = false;
        }
        #endregion
        #region Class methods

        /// <summary>
        /// Initializes this instance of MenuItem.
        /// </summary>
        public void Initialize(Vector2 localPosition, int width, int height, MenuHorizontal parentMenu)
        {
            this.LocalPosition = localPosition;
            this.parentMenu = parentMenu;
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// Draws this instance of MenuHorizontalItem.
        /// </summary>
        public void Draw(SpriteBatch batch, float elapsed)
        {
            Rectangle rect = this.Area;
            // The selection frame appears only while the parent menu has focus. The white fill is
            // then covered in black except for an 8-pixel-long, 2-pixel-thick L in each corner:
            // inset 8 horizontally, inset 8 vertically, then everything inside a 2-pixel border.
            if(this.Focus == Focus.Selected && this.parentMenu.Focus != Focus.None)
            {
                batch.Draw(Constants.WhitePixel, rect, Color.White);
                rect.Inflate(-8, 0);
                batch.Draw(Constants.WhitePixel, rect, Color.Black);
                rect.Inflate(8, -8);
                batch.Draw(Constants.WhitePixel, rect, Color.Black);
                rect = this.Area;
                rect.Inflate(-2, -2);
                batch.Draw(Constants.WhitePixel, rect, Color.Black);
            }

            if (this.Checked)
            {

                rect = this.Area;
                // Blue at inset 4 followed by black at inset 6 leaves a 2-pixel blue ring. On a
                // 64×64 item the ring is 56×56.
                rect.Inflate(-4, -4);
                batch.Draw(Constants.WhitePixel, rect, Constants.COLORS.MENU_BLUE);
                rect.Inflate(-2, -2);
                batch.Draw(Constants.WhitePixel, rect, Color.Black);
            }

            rect = this.Area;
            // Always drawn last, on top: a red square inset 8 on every side, 48×48 on a 64×64
            // item.
            rect.Inflate(-8, -8);
            batch.Draw(Constants.WhitePixel, rect, Color.Red);
        }
        #endregion

        MenuHorizontal parentMenu;
    }
}
