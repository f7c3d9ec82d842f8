/*
 * A scrolling vertical list of MenuItems that tracks one selected index and a window of visible
 * rows from topItemId to bottomItemId. After construction Height counts rows, not pixels, and Area
 * multiplies it back by ITEM_HEIGHT. Input goes entirely to an item holding HardFocus; otherwise
 * it moves the selection, scrolls the window or fires an item's ChooseEvent. Down on the last item
 * and Up on the first hand focus to neighbor members of the parent panel. Initialize places the
 * items before the first draw, and Add, RemoveAt and RemoveAll refresh the scrollbar and positions
 * after each change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SFD.MenuControls
{
    public class Menu : Element
    {
        /// <summary>
        /// Pixel height of one row; converts between the pixel height given to the constructor and
        /// the row count kept in Height.
        /// </summary>
        public const int ITEM_HEIGHT = 28;

        /// <summary>
        /// Index of the item shown in the first row; Scroll moves it and Add resets it to 0.
        /// </summary>
        protected int topItemId;
        protected ScrollBar scrollBar;
        protected bool showScrollBar;

        protected virtual List<MenuItem> items { get; set; }
        public int SelectedIndex { get; set; }
        public int ItemCount { get { return items.Count; } }

        /// <summary>
        /// Returns null rather than throwing when the list is missing or SelectedIndex is out of
        /// range, for example after RemoveAll.
        /// </summary>
        protected MenuItem selectedItem
        {
            get
            {
                if (items == null || items.Count <= SelectedIndex || SelectedIndex < 0) { return null; }
                return items[SelectedIndex];
            }
        }

        /// <summary>
        /// Last visible index: with 12 rows, topItemId 4 and 20 items it is min(4 + 11, 19) = 15.
        /// With no items it is -1, so loops over the visible range do not run.
        /// </summary>
        protected int bottomItemId
        {
            get 
            {
                return Math.Min(topItemId + Height - 1, items.Count - 1);
            }
        }

        public override Rectangle Area
        {
            get 
            {
                // Height holds rows here, so a 350-pixel menu with 12 rows reports a 336-pixel
                // area.
                return new Rectangle((int)Position.X, (int)Position.Y, Width, Height * ITEM_HEIGHT);
            }
        }

        public int IndexOf(MenuItem item)
        {
            return items.IndexOf(item);
        }

        public Menu(Vector2 localPosition, int width, int height, Panel parentPanel, params MenuItem[] items)
            : base(localPosition, width, height, parentPanel)
        {            
            ShowBorder = false;
            // Integer division drops any partial row: 350 / 28 = 12.
            Height = height / ITEM_HEIGHT;

            if (items == null)
            {
                this.items = new List<MenuItem>();
            }
            else
            {
                this.items = items.ToList();
            }

            // Each item is tied to this menu before the scrollbar is sized and item 0 is selected;
            // positions are set later in Initialize.
            for (int i = 0; i < this.items.Count; i++)
            {
                this.items[i].Initialize(this);
            }
            scrollBar = new ScrollBar();
            UpdateScrollbar();
            // Selects item 0 even if it is a separator; an empty list leaves SelectedIndex at 0
            // with no item behind it.
            SelectItem(0);
        }

        public virtual void Add(MenuItem item)
        {
            // Adding jumps the view back to the top and re-initializes every item, not just the
            // new one, before positions are recomputed.
            topItemId = 0;
            items.Add(item);
            foreach (MenuItem i in items)
            {
                i.Initialize(this);
            }
            UpdateScrollbar();
            UpdatePositions();
        }

        public void RemoveAt(int id)
        {
            items.RemoveAt(id);
            UpdateScrollbar();
            UpdatePositions();
        }

        public void RemoveAll()
        {
            items.Clear();
            UpdateScrollbar();
            UpdatePositions();
        }

        public MenuItem ItemAt(int index)
        {
            if (index < 0 || index >= items.Count)
            {
                return null;
            }
            return items[index];
        }

        /// <summary>
        /// Places each visible item at its row offset from the menu top, with topItemId on row 0;
        /// hidden items keep their last position.
        /// </summary>
        public void UpdatePositions()
        {
            for (int i = 0; i <= bottomItemId - topItemId; i++)
            {
                items[topItemId + i].UpdatePosition(new Vector2(0, i * ITEM_HEIGHT));
            }
        }

        /// <summary>
        /// The bar is shown only when there are more items than rows. Width loses 12 pixels when
        /// the bar appears and regains them when it hides, and comparing with the previous state
        /// keeps repeated calls from shrinking it twice.
        /// </summary>
        public void UpdateScrollbar()
        {
            bool showScrollBarPrev = showScrollBar;
            showScrollBar = items.Count > Height;
            scrollBar.Visible = showScrollBar;

            if (showScrollBar && !showScrollBarPrev)
            {
                Width -= 12;
            }
            else if (!showScrollBar && showScrollBarPrev)
            {
                Width += 12;
            }            
        }

        public override void Initialize()
        {
            base.Initialize();

            // Items are positioned only after base.Initialize, and scrollbar visibility is
            // reapplied from the count computed earlier.
            UpdatePositions();
            scrollBar.Initialize(this);
            scrollBar.Visible = showScrollBar;
        }

        public void Scroll(int value)
        {
            // Refuses to move above the first item or past the point where the last item fills the
            // bottom row. Otherwise it shifts the window by value and repositions the visible
            // items. Example: with 20 items, 12 rows and topItemId 8, bottomItemId is 19, so
            // Scroll(1) returns.
            if (items.Count == 0)
            {
                return;
            }
            if (value < 0 && topItemId == 0)
            {
                return;
            }

            if (value > 0 && bottomItemId == items.Count - 1)
            {
                return;
            }

            topItemId += value;
            for (int i = 0; i <= bottomItemId - topItemId; i++)
            {
                items[topItemId + i].UpdatePosition(new Vector2(0, i * ITEM_HEIGHT));
            }

            if (showScrollBar)
            {
                scrollBar.Update(topItemId, items.Count);
            }
        }

        public void SelectItem(int id)
        {
            // Out-of-range ids are ignored. The old item is deselected before the new one is
            // selected, then the view scrolls one row at a time until id is visible: with 12 rows
            // and topItemId 0, selecting 15 scrolls four times to topItemId 4.
            if (id < 0 || id > items.Count - 1)
            {
                return;
            }

            if (items.Count == 0)
            {
                return;
            }

            if (selectedItem != null)
            {
                selectedItem.Deselect();
            }

            SelectedIndex = id;

            if (selectedItem != null)
            {
                selectedItem.Select();
            }

            while (id > bottomItemId)
            {
                Scroll(1);
            }

            while (id < topItemId)
            {
                Scroll(-1);
            }
        }

        public void OpenSubPanel(Panel subPanel)
        {
            ParentPanel.OpenSubPanel(subPanel);
        }

        public void CloseSubPanel()
        {
            ParentPanel.CloseSubPanel();
            // Calls Select on the current item again after the sub panel closes and scrolls it
            // back into view.
            SelectItem(SelectedIndex);
        }

        public override void MouseMove(Rectangle currentSelection, Rectangle previousSelection)
        {
            // Mouse movement is ignored while any item holds HardFocus.
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Focus == Focus.HardFocus)
                {
                    return;
                }
            }

            if (items.Count == 0)
            {
                return;
            }

            // Highlights the scrollbar while the pointer is over it and it is shown, and clears
            // the highlight once the pointer leaves.
            if (currentSelection.Intersects(scrollBar.Area) && showScrollBar)
            {
                scrollBar.Selected = true;
            }
            else if (!currentSelection.Intersects(scrollBar.Area) && scrollBar.Selected)
            {
                scrollBar.Selected = false;
            }

            for (int i = topItemId; i <= bottomItemId; i++)
            {
                // Hovering selects only items whose Focus is None, plays the move sound, then
                // forwards the movement to the newly selected item.
                if (currentSelection.Intersects(items[i].Area) && items[i].Focus == Focus.None)
                {
                    SelectItem(i);
                    SoundHandler.PlaySoundEffect("MenuMove");
                    if (selectedItem != null)
                    {
                        selectedItem.MouseMove(currentSelection, previousSelection);
                    }
                }
            }
        }

        public override void MouseScroll(Rectangle mouseSelection, int scrollValue)
        {
            if (mouseSelection.Intersects(this.Area))
            {
                if (items.Count == 0)
                {
                    return;
                }
                // A positive wheel value scrolls the list up by one row; any other value scrolls
                // it down by one row.
                if (scrollValue > 0)
                {
                    Scroll(-1);
                }
                else
                {
                    Scroll(1);
                }
            }
        }

        public override void MouseClick(Rectangle mouseSelection)
        {
            if (items.Count == 0)
            {
                return;
            }

            // An item with HardFocus takes the click alone; otherwise the scrollbar is checked
            // before the visible items.
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Focus == Focus.HardFocus)
                {
                    items[i].MouseClick(mouseSelection);
                    return;
                }
            }

            if (mouseSelection.Intersects(scrollBar.Area) && showScrollBar)
            {
                scrollBar.MouseClick(mouseSelection);
                return;
            }

            for (int i = topItemId; i <= bottomItemId; i++)
            {
                // Only enabled visible items are chosen; disabled ones are skipped with no sound.
                if (mouseSelection.Intersects(items[i].Area) && items[i].Enabled)
                {
                    items[i].ChooseEvent(items[i]);
                    SoundHandler.PlaySoundEffect("MenuOK");                    
                }
            }
        }

        public override void KeyPress(Keys key)
        {
            // An item with HardFocus receives every key, so menu navigation pauses until it
            // releases focus.
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Focus == Focus.HardFocus)
                {
                    items[i].KeyPress(key);
                    return;
                }
            }

            switch (key)
            {
                case Keys.Down:
                    // Down on the last item hands the selection to the member below in the parent
                    // panel.
                    if (SelectedIndex == items.Count - 1)
                    {
                        ParentPanel.SelectMember(NeighborDownId);
                        break;
                    }

                    if (SelectedIndex + 1 < items.Count)
                    {
                        // A separator below is skipped by selecting two ahead; if the separator is
                        // the last item, the selection stays where it is.
                        if (items[SelectedIndex + 1] is MenuItemSeparator)
                        {
                            if (SelectedIndex + 2 > items.Count - 1)
                            {
                                break;
                            }
                            SelectItem(SelectedIndex + 2);
                            SoundHandler.PlaySoundEffect("MenuMove");
                        }
                        else
                        {
                            SelectItem(SelectedIndex + 1);
                        }

                        SoundHandler.PlaySoundEffect("MenuMove");
                    }
                    break;
                case Keys.Left:
                    ParentPanel.SelectMember(NeighborLeftId);
                    break;
                case Keys.Up:
                    // Up on the first item hands the selection to the member above in the parent
                    // panel.
                    if (SelectedIndex == 0)
                    {
                        ParentPanel.SelectMember(NeighborUpId);
                        break;
                    }

                    if (SelectedIndex - 1 >= 0)
                    {
                        if (items[SelectedIndex - 1] is MenuItemSeparator)
                        {
                            if (SelectedIndex - 2 < 0)
                            {
                                break;
                            }
                            SelectItem(SelectedIndex - 2);
                            SoundHandler.PlaySoundEffect("MenuMove");
                        }
                        else
                        {
                            SelectItem(SelectedIndex - 1);

                            // If the newly selected item sits on the top row directly under a
                            // separator, one more scroll brings that separator heading into view.
                            if (SelectedIndex > 0 && items[SelectedIndex - 1] is MenuItemSeparator && topItemId == SelectedIndex)
                            {
                                Scroll(-1);
                            }
                        }

                        SoundHandler.PlaySoundEffect("MenuMove");
                    }
                    break;
                case Keys.Right:
                    // A right neighbor id of 0 or less counts as none, and the key is passed to
                    // the selected item instead.
                    if (NeighborRightId > 0)
                    {
                        ParentPanel.SelectMember(NeighborRightId);
                        break;
                    }

                    if (selectedItem != null)
                    {
                        selectedItem.KeyPress(key);
                    }
                    break;
                case Keys.Enter:
                    // Enter fires the choose event of the selected item only when that item is
                    // enabled.
                    if (selectedItem != null && selectedItem.Enabled)
                    {
                        selectedItem.ChooseEvent(selectedItem);
                        SoundHandler.PlaySoundEffect("MenuOK");
                    }
                    break;
                default:
                    break;
            }
        }

        public override void Draw(SpriteBatch batch, float elapsed)
        {
            if (ShowBorder)
            {
                batch.Draw(Constants.WhitePixel, this.BorderArea, Color.Black);
            }

            base.Draw(batch, elapsed);

            // Only rows from topItemId to bottomItemId are drawn, and the scrollbar is drawn over
            // them afterwards.
            for (int i = topItemId; i <= bottomItemId; i++)
            {
                items[i].Draw(batch, elapsed);
            }
            if (scrollBar.Visible)
            {
                scrollBar.Draw(batch, elapsed);
            }
        }

        public override void Dispose()
        {
            // The base element is disposed first, then each item in the list.
            base.Dispose();

            foreach (MenuItem c in items)
            {
                c.Dispose();
            }
        }
    }
}
