using System;
using System.Collections.Generic;
using System.IO;

namespace SFD
{
    /// <summary>
    /// All equipment items, loaded from Content\Data\Items through ItemsContentTypeReader
    /// </summary>
    public static class Items
    {
        private static Dictionary<string, Item> m_items = new Dictionary<string, Item>(StringComparer.InvariantCultureIgnoreCase);
        private static List<Item> m_itemList = new List<Item>();

        public static void Load(GameSFD game)
        {
            m_items.Clear();
            m_itemList.Clear();
            string path = Path.Combine(Constants.Paths.ContentPath, Constants.Paths.DATA_ITEMS.Replace('\\', Path.DirectorySeparatorChar));
            if (!Directory.Exists(path))
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Error: Items folder missing " + path);
                return;
            }
            string[] files = Directory.GetFiles(path, "*.xnb", SearchOption.AllDirectories);
            Array.Sort(files, StringComparer.InvariantCultureIgnoreCase);
            foreach (string file in files)
            {
                Item item;
                lock (GameSFD.SpriteBatchResourceObject)
                {
                    item = game.Content.Load<Item>(Constants.Paths.GetContentAssetPathFromFullPath(file));
                }
                if (m_items.ContainsKey(item.ID))
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Error: Item '" + item.ID + "' exists twice");
                    continue;
                }
                m_items.Add(item.ID, item);
                m_itemList.Add(item);
            }
            ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "Items loaded: " + m_itemList.Count);
        }

        /// <summary>
        /// Gets an item by ID, null if it doesn't exist
        /// </summary>
        public static Item GetItem(string id)
        {
            Item item;
            if (string.IsNullOrEmpty(id) || !m_items.TryGetValue(id, out item))
            {
                return null;
            }
            return item;
        }

        /// <summary>
        /// Gets the variant of the item for the gender: female items end with "_fem"; an item without a female variant fits both
        /// </summary>
        public static Item GetItemForGender(Item item, Player.GenderType gender)
        {
            if (item == null)
            {
                return null;
            }
            if (gender == Player.GenderType.Female && !item.IsFemale)
            {
                return GetItem(item.ID + Item.FEMALE_SUFFIX) ?? item;
            }
            if (gender == Player.GenderType.Male && item.IsFemale)
            {
                return GetItem(item.ID.Substring(0, item.ID.Length - Item.FEMALE_SUFFIX.Length)) ?? item;
            }
            return item;
        }

        /// <summary>
        /// Gets the items a profile of the gender may equip on the layer, sorted by name
        /// </summary>
        public static List<Item> GetEquipableItems(Player.GenderType gender, int equipmentLayer)
        {
            List<Item> items = new List<Item>();
            foreach (Item item in m_itemList)
            {
                if (item.EquipmentLayer == equipmentLayer && GetItemForGender(item, gender) == item)
                {
                    items.Add(item);
                }
            }
            items.Sort((a, b) => a.GameName.CompareTo(b.GameName));
            return items;
        }

        /// <summary>
        /// Frees memory when more than the given number of items have been loaded
        /// </summary>
        public static void Cleanup(int maxItems)
        {
            if (m_itemList.Count > maxItems)
            {
                GC.Collect();
            }
        }

        public static void Dispose()
        {
            m_items.Clear();
            m_itemList.Clear();
        }
    }
}
