/*
 * Lays out a row of 64 by 64 MenuHorizontalItem entries centred across the parent panel and tracks
 * two indices. The selected item follows the mouse and the Left and Right keys; the checked item
 * is set by a click or by Enter. Initialize has to run before any input, because it sizes the
 * element, positions each item, and checks and then selects item 0. Up and Down, and Enter after
 * checking, pass focus to the parent panel's neighbour members, and drawing draws the base element
 * and then each item in order.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework.Input;
using SFD;

namespace SFD.MenuControls
{
    //   #####           ##     ##   ##  ##   ##   ##  ##    #####    ####   
    //  ##   ##         ####    ##   ##  ##   ###  ##  ##   ##   ##  ##  ##  
    //  ##              ##  ##   ##   ##  ##   #### ##  ##   ##      ##      
    //  ##          ### ##  ##  ##   ##  ##   #######  ##    #####   ##      
    //  ##              ######   ##   ##  ##   ## ####  ##        ##  #####  
    //  ##   ##   ##    ##  ##   ##  ###  ##   ##  ###  ##   ##   ##  ##  ##  
    //   #####   ##    ##  ##   ###  ######   ##   ##  ##    #####    #### 
    //  
    //  ##   ##   #####   ######  ######## #####      ######   ####### 
    //  ##   ##  ##   ##    ##    ##  ##   ##  ##       ##  ##   ##   # 
    //  ##   ##  ##         ##    ##  ##   ##  ##       ##  ##   ## #   
    //  ##   ##  ##         ##    ##  ##   #####        ##  ##   ####   
    //  ##   ##  ##         ##    ##  ##   ##  ##       ##  ##   ## #   
    //  ##   ##  ##  ##     ##    ##  ##   ##  ##   ##  ##  ##   ##   # 
    //   #####    #####     ##    ##  ##   #####     ## ##    ####### 
    /// <summary>
    /// Represents a horizontal menu.
    /// </summary>
    public class MenuHorizontal : Element
    {
        #region Class methods

        /// <summary>
        /// Initializes a new instance of the MenuHorizontal class.
        /// </summary>
        public MenuHorizontal(Vector2 localPosition, Panel parentPanel, params MenuHorizontalItem[] items)
            : base(new Vector2(localPosition.X, localPosition.Y), 0, 50, parentPanel)
        {
            // The items are only stored here; their positions depend on the parent panel's width
            // and are set in Initialize.
            this.items = items;
        }
        /// <summary>
        /// Initializes a new instance of the MenuHorizontal class.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            // The width spans all items, and the height adds 15 pixels below them.
            this.Width = this.items.Length * this.itemWidth;
            this.Height = this.itemHeight + 15;
            for (int i = 0; i < this.items.Length; i++)
            {
                // Centres the row in the panel: with 3 items in a 400-pixel panel, Width is 192,
                // so item 0 sits at x = 0 - 96 + 200 = 104 and item 2 at 232.
                this.items[i].Initialize(new Vector2(i * this.itemWidth - this.Width / 2 + this.ParentPanel.Width / 2, 0), this.itemWidth, this.itemHeight, this);
            }
            // Item 0 is checked first and then the checked item is selected, so both indices start
            // on the same item.
            this.CheckItem(0);
            this.SelectItem(this.checkedItemId);
        }
        /// <summary>
        /// Selects an item.
        /// </summary>
        /// <param name="id">The index of the item to select.</param>
        public void SelectItem(int id)
        {
            // Out-of-range ids are ignored, which is why Left at the first item and Right at the
            // last item do nothing.
            if (id < 0 || id > this.items.Length - 1)
            {
                return;
            }
            // The old item is deselected before the index moves, so selecting through this method
            // leaves one item with Selected focus.
            this.items[this.selectedItemId].Deselect();
            this.selectedItemId = id;
            this.items[this.selectedItemId].Select();
        }
        /// <summary>
        /// Checks an item. NOTE :: ONLY supports one item check atm. - Makes no sense to check for more than one atm either.
        /// </summary>
        /// <param name="id">The index of the item to check.</param>
        public void CheckItem(int id)
        {
            if (id < 0 || id > this.items.Length - 1)
            {
                return;
            }

            // The previously checked item is unchecked before the new one is checked; both indices
            // start at 0.
            this.items[this.checkedItemId].Uncheck();
            this.checkedItemId = id;
            this.items[this.checkedItemId].Check();
            this.ParentPanel.SetHeading(id.ToString() + id.ToString() + id.ToString());

        }
        /// <summary>
        /// Handles mouse moving events.
        /// </summary>
        /// <param name="currentSelection">The current mouse position.</param>
        /// <param name="previousSelection">The previous position of the mouse.</param>
        public override void MouseMove(Rectangle currentSelection, Rectangle previousSelection)
        {
            for(int i = 0; i < this.items.Length; i++)
            {
                if(currentSelection.Intersects(this.items[i].Area))
                {
                    // Hovering only selects an item that isn't already selected, so moving the
                    // mouse within one item has no further effect.
                    if(this.items[i].Focus == Focus.None)
                    {
                        this.SelectItem(i);
                    }
                }
            }
        }
        public override void MouseClick(Rectangle mouseSelection)
        {
            for (int i = 0; i < this.items.Length; i++)
            {
                if (mouseSelection.Intersects(this.items[i].Area))
                {
                    // A click checks the item under it but leaves the selection where the hover
                    // already put it.
                    this.CheckItem(i);
                }
            }
        }
        public override void KeyPress(Keys key)
        {
            switch (key)
            {
                case Keys.Down:
                    {
                        this.ParentPanel.SelectMember(this.NeighborDownId);
                        break;
                    }
                case Keys.Left:
                    {
                        this.SelectItem(this.selectedItemId - 1);
                        break;
                    }

                case Keys.Up:
                    {
                        this.ParentPanel.SelectMember(this.NeighborUpId);
                        break;
                    }

                case Keys.Right:
                    {
                        this.SelectItem(this.selectedItemId + 1);
                        break;
                    }

                case Keys.Enter:
                    {
                        this.CheckItem(this.selectedItemId);
                        // After Enter checks the item, focus moves down to the panel member below.
                        this.ParentPanel.SelectMember(this.NeighborDownId);
                        break;
                    }
            }
        }
        public override void Draw(SpriteBatch batch, float elapsed)
        {
            base.Draw(batch, elapsed);
            for (int i = 0; i < this.items.Length; i++)
            {
                this.items[i].Draw(batch, elapsed);
            }
        }
        #endregion
        #region Class members & propertie
        public override Rectangle Area
        {
            get
            {
                // The hit area uses the parent panel's full width rather than Width, so it covers
                // the whole row around the centred items.
                return new Rectangle((int)this.Position.X, (int)this.Position.Y, this.ParentPanel.Width, this.Height);
            }
        }

        /// <summary>
        /// Fixed item size, used by Initialize both for layout and for the element's own size.
        /// </summary>
        int itemWidth = 64;
        int itemHeight = 64;

        MenuHorizontalItem[] items;
        /// <summary>
        /// The currently selected item.
        /// </summary>
        MenuHorizontalItem selectedItem { get { return this.items[this.selectedItemId]; } }
        /// <summary>
        /// The index of the currently selected item.
        /// </summary>
        int selectedItemId;


        /// <summary>
        /// /// The currently checked item.
        /// </summary>
        MenuHorizontalItem checkedItem { get { return this.items[this.checkedItemId]; } }
        /// <summary>
        /// The index of the currently checked item.
        /// </summary>
        int checkedItemId;
        #endregion
    }
}
