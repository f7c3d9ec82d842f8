using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SFD.DedicatedServer
{
    /// <summary>
    /// Holds a list view's context menu, its menu items and the rows it was opened for; only rows
    /// of type T can be selected.
    /// </summary>
    public class ContextMenuWrapper<T> where T : ListViewItem
    {
        public ContextMenu ContextMenu;
        public List<MenuItem> MenuItems;
        public List<T> SelectedItems;

        public ListView ListView;

        public ContextMenuWrapper(ListView listView)
        {
            this.ListView = listView;
        }

        public void CleanContextMenu()
        {            
            //Clear the selected items
            if (SelectedItems != null)
            {
                SelectedItems.Clear();
                SelectedItems = null;
            }

            //Clean up all the menu items
            if (MenuItems != null)
            {
                //Dispose all items to make sure it releases memory for the icons etc.
                foreach (MenuItem item in MenuItems)
                {
                    // Each item is disposed before the list is dropped, so nothing else may still
                    // use these MenuItems after cleanup.
                    item.Dispose();
                }

                MenuItems.Clear();
                MenuItems = null;
            }

            //Clean up context menu
            if (ContextMenu != null)
            {
                ContextMenu.Dispose();
                ContextMenu = null;
            }

            if (ListView != null)
            {
                if (ListView.ContextMenu != null)
                {
                    // This disposes whatever menu the list view holds, even one not created
                    // through this wrapper.
                    ListView.ContextMenu.Dispose();
                    ListView.ContextMenu = null;
                }
            }
        }


        /// <summary>
        /// Set the selected items based on provided mouse event and current selected items in listview.
        /// </summary>
        /// <param name="e"></param>
        /// <returns>Returns number of items in selection</returns>
        public int SetSelectedItems(MouseEventArgs e)
        {
            if (SelectedItems != null)
            {
                SelectedItems.Clear();
            }
            else
            {
                SelectedItems = new List<T>();
            }
            

            //Add the item under the mouse
            foreach (ListViewItem item in ListView.Items)
            {
                if(item != null) 
                {
                    if (item.Bounds.Contains(new System.Drawing.Point(e.X, e.Y)))
                    {
                        //Check if the type is ListViewItem
                        if (item is T)
                        {
                            SelectedItems.Add((T)item);
                            // Only the first T row whose bounds contain the click point is taken.
                            break;
                        }
                    }
                }
            }
            
            //Add other selected items (if there are any selected)
            if (SelectedItems.Count > 0)
            {
                foreach (ListViewItem item in this.ListView.SelectedItems)
                {
                    //Make sure type is List<Type>
                    if (item is T)
                    {
                        // The clicked row is usually selected too, so this check keeps it from
                        // being added twice.
                        if (!SelectedItems.Contains((T)item))
                        {
                            SelectedItems.Add((T)item);
                        }
                    }
                }
            }

            return SelectedItems.Count;
        }


        /// <summary>
        /// SetSelectedItems must not be called after this, since it reads ListView.Items.
        /// </summary>
        public void Dispose()
        {
            this.CleanContextMenu();
            this.ListView = null;
        }
    }
}
