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
        public Texture2D Overlay { get; private set; }
        public string ID { get; private set; }
        public string GameName { get; private set; }
        public int EquipmentLayer { get; private set; }
        public string ColorPalette { get; private set; }
        public bool CanEquip { get; private set; }
        public bool CanScript { get; private set; }
        public string Model { get; private set; }

        public Item(ItemPart[] parts, Texture2D overlay, string id, string gameName, int equipmentLayer, string colorPalette, bool canEquip, bool canScript, string model)
        {
            this.Parts = parts;
            this.Overlay = overlay;
            this.ID = id;
            this.GameName = gameName;
            this.EquipmentLayer = equipmentLayer;
            this.ColorPalette = colorPalette;
            this.CanEquip = canEquip;
            this.CanScript = canScript;
            this.Model = model;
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
