/*
 * Tracks what a character wears and carries: nine layers, each with one equipped item and three
 * color strings, a grid of item parts indexed by layer and part type, and the current weapon
 * slots. Equip and Unequip rewrite a layer's part row and its item slot. Every change to equipped
 * items or their colors clears the texture cache, so textures stored by callers with AddTexture
 * and fetched with TryGetTexture never outlive the outfit they were built for. LAYER gives the
 * layer indexes and their localized names.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Weapons;

namespace SFD
{
    public class Equipment
    {
        /// <summary>
        /// Matches the nine LAYER constants, 0 through 8.
        /// </summary>
        public const int TOTAL_LAYERS = 9;
        /// <summary>
        /// Width of each layer's part row; a part's Type must be below 7, or Equip indexes past the
        /// row.
        /// </summary>
        private const int TOTAL_PARTS = 7;

        /// <summary>
        /// One slot per layer; null when nothing is equipped on that layer.
        /// </summary>
        private Item[] m_equippedItems;
        /// <summary>
        /// Three color strings per layer; each starts as empty strings.
        /// </summary>
        private string[][] m_equippedItemsColors;
        public Weapons.RWeapon HandgunWeapon { get; set; }
        public Weapons.RWeapon RifleWeapon { get; set; }
        public MWeapon MeleeWeapon { get; set; }
        public MWeapon MeleeMakeshiftWeapon { get; set; }
        public TWeapon ThrownWeapon { get; set; }
        public WeaponItemType WeaponDrawn { get; set; }
        public bool AutoSheatheWeapons { get; set; }

        public bool RenderMainInOffhand { get; set; }
        public bool InThrowingMode { get; set; }


        /// <summary>
        /// Indexed [layer][partType]; an entry is null when the layer holds no part of that type.
        /// </summary>
        private ItemPart[][] m_parts;
        public ItemPart GetItemPart(int layer, int partType) { return this.m_parts[layer][partType]; }
        public Item GetItem(int equipmentLayer) { return this.m_equippedItems[equipmentLayer]; }
        public string[] GetItemColors(int equipmentLayer) { return this.m_equippedItemsColors[equipmentLayer]; }
        /// <summary>
        /// Copies the first three entries of colors into the layer's existing array, so colors
        /// needs at least three elements and any extra ones are ignored.
        /// </summary>
        public void SetItemColors(int equipmentLayer, string[] colors) 
        {
            this.m_equippedItemsColors[equipmentLayer][0] = colors[0];
            this.m_equippedItemsColors[equipmentLayer][1] = colors[1];
            this.m_equippedItemsColors[equipmentLayer][2] = colors[2];
            this.m_cachedKeyTextures.Clear();
        }
        public void SetItemColors(int equipmentLayer, int colorLevelIndex, string colors)
        {
            // colorLevelIndex must be 0, 1 or 2, the length of each layer's color array.
            this.m_equippedItemsColors[equipmentLayer][colorLevelIndex] = colors;
            this.m_cachedKeyTextures.Clear();
        }

        public struct LAYER
        {
            public const int L0_SKIN = 0;
            public const int L1 = 1;
            public const int L2 = 2;
            public const int L3 = 3;
            public const int L4 = 4;
            public const int L5 = 5;
            public const int L6 = 6;
            public const int L7 = 7;
            public const int L8 = 8;

            /// <summary>
            /// Indexes outside 0–8 fall through to the default text key.
            /// </summary>
            public static string GetText(int layer)
            {
                switch (layer)
                {
                    case 0:
                        return LanguageHelper.GetText("equipment.layer.skin");
                    case 1:
                        return LanguageHelper.GetText("equipment.layer.chestUnder");
                    case 2:
                        return LanguageHelper.GetText("equipment.layer.legs");
                    case 3:
                        return LanguageHelper.GetText("equipment.layer.waist");
                    case 4:
                        return LanguageHelper.GetText("equipment.layer.feet");
                    case 5:
                        return LanguageHelper.GetText("equipment.layer.chestOver");
                    case 6:
                        return LanguageHelper.GetText("equipment.layer.accessory");
                    case 7:
                        return LanguageHelper.GetText("equipment.layer.hands");
                    case 8:
                        return LanguageHelper.GetText("equipment.layer.head");
                    default:
                        return LanguageHelper.GetText("genera.none");
                }
            }
        }
        
        public Equipment()
        {
            this.AutoSheatheWeapons = false;
            this.RenderMainInOffhand = false;

            this.MeleeWeapon = null;
            this.MeleeMakeshiftWeapon = null;
            this.HandgunWeapon = null;
            this.RifleWeapon = null;
            this.WeaponDrawn = WeaponItemType.NONE;

            this.m_equippedItemsColors = new string[TOTAL_LAYERS][];
            this.m_equippedItems = new Item[TOTAL_LAYERS];
            this.m_parts = new ItemPart[TOTAL_LAYERS][];

            for (int i = 0; i < TOTAL_LAYERS; i++)
            {
                this.m_equippedItems[i] = null;
                // Each layer gets its own array, because SetItemColors writes into these arrays in
                // place.
                this.m_equippedItemsColors[i] = new string[] {"", "", ""};
                for (int p = 0; p < TOTAL_PARTS; p++)
                {
                    this.m_parts[i] = new ItemPart[TOTAL_PARTS];
                }
            }

            IsDisposed = false;
        }

        ~Equipment()
        {
        }

        /// <summary>
        /// Property to check if this object is disposed
        /// </summary>
        public bool IsDisposed
        {
            get;
            private set;
        }

        /// <summary>
        /// Do not use. Used to dispose all game objects has been removed using the RemoveGameObject game world function.
        /// </summary>
        public void Dispose()
        {
            // Dispose only sets the flag; nothing is released, and a second call returns at once.
            if(IsDisposed)
            {
                return;
            }

            IsDisposed = true;
        }
        
        public void Equip(Item item)
        {
            if(item == null)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "Trying to equip a null item");
                return;
            }

            // Clearing the whole row first drops leftovers from the previous item on this layer.
            // For example, if the old item had parts of types 0 and 2 and the new one only type 0,
            // slot 2 would otherwise keep the old part.
            for (int i = 0; i < TOTAL_PARTS; i++)
            {
                m_parts[item.EquipmentLayer][i] = null;
            }

            for (int i = 0; i < item.Parts.Length; i++)
            {
                // If two of the item's parts share a Type, the later one overwrites the earlier
                // one.
                m_parts[item.EquipmentLayer][item.Parts[i].Type] = item.Parts[i];
            }
            m_equippedItems[item.EquipmentLayer] = item;
            this.m_cachedKeyTextures.Clear();
        }

        public bool IsEquipped(Item item)
        {
            // Only the first part is checked, so an item with an empty Parts array throws here.
            return m_parts[item.EquipmentLayer][item.Parts[0].Type] == item.Parts[0];
        }

        /// <summary>
        /// Clears the item's layer whether or not this item is the one currently on it.
        /// </summary>
        public void Unequip(Item item)
        {
            for (int i = 0; i < TOTAL_PARTS; i++)
            {
                m_parts[item.EquipmentLayer][i] = null;
            }
            m_equippedItems[item.EquipmentLayer] = null;
            this.m_cachedKeyTextures.Clear();
        }

        public void Unequip(int equipmentLayer)
        {
            for (int i = 0; i < TOTAL_PARTS; i++)
            {
                m_parts[equipmentLayer][i] = null;
            }
            m_equippedItems[equipmentLayer] = null;
            this.m_cachedKeyTextures.Clear();
        }

        /// <summary>
        /// Keyed by an int the caller supplies; the cache is emptied whenever equipped items or
        /// colors change.
        /// </summary>
        Dictionary<int, Texture2D> m_cachedKeyTextures = new Dictionary<int, Texture2D>();

        public bool TryGetTexture(int textureKey, out Texture2D texture)
        {
            if (this.m_cachedKeyTextures.TryGetValue(textureKey, out texture))
            { 
                // If the cached texture has been disposed, the whole cache is cleared, not just
                // this entry, and a miss is reported so the caller rebuilds. A cached null counts
                // as a hit.
                if(texture != null && texture.IsDisposed)
                {
                    this.m_cachedKeyTextures.Clear();
                    texture = null;
                    return false;
                }
                return true;
            }
            else
            {
                texture = null;
                return false;
            }
        }

        public void AddTexture(int textureKey, Texture2D texture)
        {
            // Add throws on an existing key, so callers check with TryGetTexture before adding.
            this.m_cachedKeyTextures.Add(textureKey, texture);
        }
    }
}
