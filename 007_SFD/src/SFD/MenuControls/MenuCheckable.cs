/*
 * Keeps at most one item of a Menu checked, tracked by checkedItemId, which starts at -1 and
 * becomes 0 when Initialize runs. A mouse click on a visible item and Enter on the selected item
 * both go through CheckItem, which unchecks the previous item before checking the new one. Up and
 * Down move the selection within the list and pass focus to the parent panel's neighbour ids at
 * either end, while Left and Right always leave the menu. The items are stored by the base Menu
 * and cast to MenuCheckableItem when they are checked or unchecked.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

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
    //  #####     ##      ##    ##   #####   ######   ######  ####### 
    //  ##  ##   ####     ###   ##  ##   ##  ##  ##   ##  ##   ##   # 
    //  ##  ##  ##  ##    ####  ##  ##         ##      ##      ## #   
    //  #####   ##  ##    ## ## ##  ##         ##      ##      ####   
    //  ##      ##  ##    ##  ####  ##         ##      ##      ## #   
    //  ##      ####  ## ##   ###  ##   ##  ##  ##  ##  ##  ##  ##   # 
    //  ##       ####   ##    ##    #####     ####     ####   ####### 
    //  
    /// <summary>
    /// Represents a menu with a single selectable item. The previously selected item will be de-selected.
    /// </summary>
    public class MenuCheckable : Menu
    {
        #region Class methods

        /// <summary>
        /// Initializes a new instance of the MenuCheckable class
        /// </summary>
        /// <param name="items">The items in the menu.</param>
        public MenuCheckable(Vector2 localPosition,  int width, int height, Panel parentPanel, params MenuCheckableItem[] items)
            : base(localPosition, width, height, parentPanel, items)
        {

        }
        /// <summary>
        /// Initializes the menu.
        /// </summary>
        public override void Initialize()
        {
            // Base initialization has to run first so the items are set up before item 0 is
            // checked.
            base.Initialize();
            this.CheckItem(0);
        }
        /// <summary>
        /// Checks a single item in the menu.
        /// </summary>
        /// <param name="id">The id of the menu item.</param>
        public void CheckItem(int id)
        {
            // Passing -1 clears the check entirely; if nothing was checked, -1 falls through to
            // the range test and is ignored.
            if(id == -1 && this.checkedItemId != -1)
            {
                ((MenuCheckableItem)(object)this.items[this.checkedItemId]).Uncheck();
                this.checkedItemId = id;
                return;
            }

            // Any other index outside 0 to Count - 1 leaves the current check as it is.
            if (id < 0 || id > this.items.Count - 1)
            {
                return;
            }

            // Only the previously checked item needs unchecking, which keeps a single item
            // checked.
            if (this.checkedItemId != -1)
            {
                ((MenuCheckableItem)(object)this.items[this.checkedItemId]).Uncheck();
            }

            this.checkedItemId = id;
            ((MenuCheckableItem)(object)this.items[this.checkedItemId]).Check();
        }
        /// <summary>
        /// Executed on mouse click.
        /// </summary>
        /// <param name="mouseSelection">The current mouse position.</param>
        public override void MouseClick(Rectangle mouseSelection)
        {
            // A click on a visible scroll bar goes only to the scroll bar and never checks an
            // item.
            if (mouseSelection.Intersects(this.scrollBar.Area) && this.showScrollBar)
            {
                this.scrollBar.MouseClick(mouseSelection);
                return;
            }

            // Only the items from topItemId to bottomItemId, the ones scrolled into view, are
            // tested against the click.
            for (int i = this.topItemId; i <= this.bottomItemId; i++)
            {
                if (mouseSelection.Intersects(this.items[i].Area))
                {
                    this.CheckItem(i);
                    SFD.SoundHandler.PlaySoundEffect("MenuCheckItem");
                }
            }
        }
        public override void KeyPress(Keys key)
        {
            switch (key)
            {
                case Keys.Down:
                    {
                        // At the last item, Down leaves the menu for the panel member below;
                        // otherwise it moves one item down and plays the move sound.
                        if (this.SelectedIndex == this.items.Count - 1)
                        {
                            this.ParentPanel.SelectMember(this.NeighborDownId);
                        }
                        else
                        {
                            this.SelectItem(this.SelectedIndex + 1);
                            SFD.SoundHandler.PlaySoundEffect("MenuMove");
                        }
                        break;
                    }
                case Keys.Left:
                    {
                        this.ParentPanel.SelectMember(this.NeighborLeftId);
                        break;
                    }
                case Keys.Up:
                    {
                        // At the first item, Up leaves the menu for the panel member above.
                        if (this.SelectedIndex == 0)
                        {
                            this.ParentPanel.SelectMember(this.NeighborUpId);
                        }
                        else
                        {
                            this.SelectItem(this.SelectedIndex - 1);
                            SFD.SoundHandler.PlaySoundEffect("MenuMove");
                        }
                        break;
                    }

                case Keys.Right:
                    {
                        this.ParentPanel.SelectMember(this.NeighborRightId);
                        break;
                    }
                case Keys.Enter:
                    {
                        // Enter checks whichever item the keyboard selection is on.
                        this.CheckItem(this.SelectedIndex);
                        SFD.SoundHandler.PlaySoundEffect("MenuCheckItem");
                        break;
                    }
            }
        }
        #endregion
        #region Class members & properties
        /// <summary>
        /// Both helpers index items directly; checkedItem is only valid while checkedItemId is not
        /// -1, which it is before Initialize and after CheckItem(-1).
        /// </summary>
        protected MenuCheckableItem checkedItem { get { return (MenuCheckableItem)(object)this.items[this.checkedItemId]; } }
        protected MenuCheckableItem selectedItem { get { return (MenuCheckableItem)(object)this.items[this.SelectedIndex]; } }

        /// <summary>
        /// The index of the currently checked item.
        /// </summary>
        public int CheckedItemId { get { return this.checkedItemId;}}
        /// <summary>
        /// -1 means no item is checked.
        /// </summary>
        private int checkedItemId = -1;
        #endregion

    }
}
