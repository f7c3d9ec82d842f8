using Microsoft.Xna.Framework.Graphics;

namespace SFD
{
    /// <summary>
    /// An equipment item (skin, clothes, hair...) read by ItemsContentTypeReader.
    /// Female variants have the male item's ID followed by "_fem".
    /// </summary>
    public class Item
    {
        public const string FEMALE_SUFFIX = "_fem";

        public ItemPart[] Parts { get; private set; }
        public string ID { get; private set; }
        public string GameName { get; private set; }
        public int EquipmentLayer { get; private set; }
        public string ColorPalette { get; private set; }

        public Item(ItemPart[] parts, Texture2D overlay, string gameName, string id, int equipmentLayer, string colorPalette, bool feedHand, bool feetSlowdown, string model)
        {
            this.Parts = parts;
            this.ID = id;
            this.GameName = gameName;
            this.EquipmentLayer = equipmentLayer;
            this.ColorPalette = colorPalette;
        }

        public bool IsFemale
        {
            get { return this.ID.EndsWith(FEMALE_SUFFIX); }
        }

        public ColorPalette GetColorPalette()
        {
            return ColorPaletteDatabase.GetColorPalette(this.ColorPalette);
        }

        /// <summary>
        /// Whether the item's palette has colours for the given level
        /// </summary>
        public bool CanRecolorLevelPossible(int level)
        {
            ColorPalette palette = GetColorPalette();
            return palette != null && level >= 0 && level < SFD.ColorPalette.LEVELS && palette.Colors[level].Count > 0;
        }

        public override string ToString()
        {
            return this.ID;
        }
    }
}
