/*
 * Shows the custom maps from MapHandler as buttons in a sub panel and stores the chosen one in the
 * static SelectedCustomMap before closing back to the parent panel. Each button's Tag holds its
 * index in m_customMaps, which mapSelected uses to look the map up, so both lists must keep the
 * same order; Cancel closes with SelectedCustomMap left null.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace SFD.MenuControls
{    
    public class CustomMapPanel : Panel
    {
        //Select map panel

        public static MapInfo SelectedCustomMap;
        private List<MapInfo> m_customMaps = MapHandler.GetAllCustomMaps(false);

        public CustomMapPanel()
            : base("CUSTOM MAPS", 300, 400)
        {
            // Cleared on every construction so a map picked earlier is not reported after a
            // cancel.
            SelectedCustomMap = null;
            string[] customMapNames;

            if (m_customMaps.Count > 0)
            {
                customMapNames = new string[m_customMaps.Count];
                for (int i = 0; i < customMapNames.Length; i++)
                {
                    customMapNames[i] = m_customMaps[i].Name;
                }
            }
            else
            {
                // Placeholder button; its Tag of 0 is ignored by mapSelected because the map list
                // is empty.
                customMapNames = new string[] { "[NONE]" };
            }

            // Menu turns the remaining 350 pixels into 350 / 28 = 12 rows, and the separator takes
            // row 0.
            Menu menu = new Menu(new Vector2(0, 50), Width, Height - 50, this, new MenuItem[] { new MenuItemSeparator("CUSTOM MAPS") });

            for (int i = 0; i < customMapNames.Length; i++)
            {
                MenuItemButton levelButton = new MenuItemButton(customMapNames[i], mapSelected);
                levelButton.Tag = i;
                menu.Add(levelButton);
            } 
                       
            menu.Add(new MenuItemButton("CANCEL", cancel, "micon_cancel"));
            members.Add(menu);
        }

        private void mapSelected(object sender)
        {
            MenuItemButton menuItem = (MenuItemButton)sender;            
            int selectedLevelId = (int)menuItem.Tag;

            if (m_customMaps.Count > 0)
            {
                SelectedCustomMap = m_customMaps[selectedLevelId];
                selectMap(this);
            }
        }

        private void selectMap(object sender)
        {
            ParentPanel.CloseSubPanel();
        }

        private void cancel(object sender)
        {
            ParentPanel.CloseSubPanel();
        }
    }
}
