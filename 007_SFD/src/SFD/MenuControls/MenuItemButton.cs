using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD;
using SFD.Tiles;

namespace SFD.MenuControls
{
    //  ##  ##  #####     #####   ##  ##  #######  #######   #####    #####  
    //  ##  ##   ## ##    ##       ####    ##   #   ##   #  ##   ##  ##   ## 
    //  ##  ##   ##  ##   ##        ##     ## #    ## #    ##   ##  ##      
    //  ##  ##   ##  ##   ##        ##     ####    ####    ##   ##   #####  
    //  ##  ##   ##  ##   ##        ##     ## #    ##      ##   ##      ##  
    //  ##  ##   ## ##    ##   #    ##     ##      ##      ##   ##  ##   ## 
    //   ####   #####      ####    ####   ####    ####      #####    #####  
    //
    /// <summary>
    /// Represents a single button in a menu.
    /// </summary>
    public class MenuItemButton : MenuItem
    {
        #region Class methods

        /// <summary>
        /// Initializes a new instance of the MenuItemButton class.
        /// </summary>
        /// <param name="name">The text displayed by the item.</param>
        /// <param name="chooseEvent">The event to be called on select.</param>
        public MenuItemButton(string name, ControlEvents.ChooseEvent chooseEvent)
            : this(name, chooseEvent, "")
        {
        }

        /// <summary>
        /// Initializes a new instance of the MenuItemButton class.
        /// </summary>
        /// <param name="name">The text displayed by the item.</param>
        /// <param name="chooseEvent">The event to be called on select.</param>
        /// <param name="iconId">The id of the icon texture, or an empty string for no icon.</param>
        public MenuItemButton(string name, ControlEvents.ChooseEvent chooseEvent, string iconId)
        {
            this.lblName = new Label(name);
            this.ChooseEvent += chooseEvent;

            // Only an empty string means no icon.
            if (iconId != "")
            {
                this.icon = Textures.GetTexture(iconId);
            }
        }
        /// <summary>
        /// Called when an item is selected.
        /// </summary>
        public override void Select() 
        {
            base.Select();
            // The name scrolls only while the item is selected, and Deselect stops it again.
            this.lblName.SetScrollingText(true);
        }
        /// <summary>
        /// Called when an item is deselected.
        /// </summary>
        public override void Deselect()
        {
            base.Deselect();
            this.lblName.SetScrollingText(false);
        }

        /// <summary>
        /// Initializes the menu item.
        /// </summary>
        public override void Initialize(Menu parentMenu)
        {
            base.Initialize(parentMenu);
            // The label is as wide as the menu, so longer names are limited at the menu's edge.
            this.lblName.Width = parentMenu.Width;
        }

        /// <summary>
        /// Draws this instance of MenuItemButton.
        /// </summary>
        public override void Draw(SpriteBatch batch, float elapsed)
        {

            // Runs on every frame the parent menu is unfocused. Each call resets the scroll state
            // and resyncs the label.
            if (this.ParentMenu != null && this.ParentMenu.Focus == Focus.None)
            {
                //Disable scrolling if we don't have focus.
                this.lblName.SetScrollingText(false);
            }

            base.Draw(batch, elapsed);

            Vector2 labelPos = this.Position;

            if (this.icon != null)
            {
                // A 16×16 icon at Y + 6, centered on Y + 14. The label moves right by the icon
                // width.
                batch.Draw(this.icon, new Rectangle((int)this.Position.X, (int)this.Position.Y + 14 - 8, 16, 16), Color.White);
                labelPos.X += 16; //Only move x pos, label is in center of y pos anyway.
            }

            this.lblName.Draw(batch, elapsed, labelPos);
        }
        #endregion
        #region Class members & properties

        protected Label lblName;
        protected Texture2D icon;
        #endregion
    }

    //   #####     ##      ##    ##   ##  
    //  ##   ##   ####     ###  ###   ##  
    //  ##       ##  ##    #### ####   ##  
    //  ##       ##  ##    # ### # #  ##  
    //  ##       ######    ##  ##  #  ##  
    //  ##   ##  ##  ##    ##      #  ##  
    //   #####   ##  ##    ##      #  ###
    //  
    //  #####     ##      ##    ##   #####   ######  
    //  ##  ##   ####     ###   ##  ##   ##    ##    
    //  ##  ##  ##  ##    ####  ##  ##         ##    
    //  #####   ##  ##    ## ## ##  ##         ##    
    //  ##      ##  ##    ##  ####  ##         ##    
    //  ##      ####  ## ##   ###  ##   ##     ##    
    //  ##       ####   ##    ##    #####      ##    
    /// <summary>
    /// Represents an item in the main menu.
    /// </summary>
    public class MainMenuItem : MenuItemButton
    {
        /// <summary>
        /// Initializes a new instance of the MainMenuItem class.
        /// </summary>
        /// <param name="name">The text to be displayed.</param>
        /// <param name="chooseEvent">The event to call if selected.</param>
        public MainMenuItem(string name, ControlEvents.ChooseEvent chooseEvent)
            : base(name, chooseEvent)
        {
            // The texture is looked up once per item, in the constructor.
            this.m_magnumM = Textures.GetTexture("MagnumM");
        }
        /// <summary>
        /// Called when an item is selected.
        /// </summary>
        public override void Select()
        {
            // Overrides without calling the base methods, so main menu labels never switch
            // scrolling on or off here.
            this.Focus = MenuControls.Focus.Selected;
        }
        /// <summary>
        /// Called when an item is deselected.
        /// </summary>
        public override void Deselect()
        {
            this.Focus = Focus.None;
        }
        /// <summary>
        /// Draws this instance of MainMenuItem.
        /// </summary>
        public override void Draw(SpriteBatch batch, float elapsed)
        {
            // Does not call the base Draw, so no icon or base item visuals are drawn, only the
            // label and the marker.
            Vector2 position = this.Position;
            Color color = Color.White;

            // Highlighted only when both the item and its parent menu are selected. The marker is
            // drawn at double size directly left of the item; for example, an 8-pixel-wide texture
            // occupies Position.X - 16 to Position.X.
            if (this.Focus == Focus.Selected && this.ParentMenu.Focus == Focus.Selected)
            {
                color = new Color(255, 64, 0);
                batch.Draw(this.m_magnumM, new Rectangle((int)this.Position.X - this.m_magnumM.Width * 2, (int)this.Position.Y + 4, this.m_magnumM.Width * 2, this.m_magnumM.Height * 2), Color.White);
            }

            // Assigned on every frame. The Color setter resyncs the label only when the color
            // actually changes.
            this.lblName.Color = color;
            this.lblName.Draw(batch, elapsed, position);    
        }

        private Texture2D m_magnumM;
    }
}
