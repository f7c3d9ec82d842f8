using Microsoft.Xna.Framework.Graphics;

namespace SFD
{
    /// <summary>
    /// One part (head, body, arm...) of an equipment item: its textures by local index.
    /// </summary>
    public class ItemPart
    {
        /// <summary>
        /// Number of global part indices reserved for each part type.
        /// </summary>
        public const int TYPE_SIZE = 50;

        /// <summary>
        /// Part type of the markers where the next sub animation is drawn.
        /// </summary>
        public const int TYPE_SUBANIMATION = 6;

        public Texture2D[] Textures { get; private set; }
        public int Type { get; private set; }

        /// <summary>
        /// Keeps the given array itself, not a copy.
        /// </summary>
        public ItemPart(Texture2D[] textures, int type)
        {
            this.Textures = textures;
            this.Type = type;
        }

        /// <summary>
        /// A global index is type * TYPE_SIZE + local index, so 306 is type 6 with local index 6.
        /// </summary>
        public static int GlobalIndexToType(int globalIndex)
        {
            return globalIndex / TYPE_SIZE;
        }

        public static int GlobalIndexToLocalIndex(int globalIndex)
        {
            // Same example: 306 gives local index 6.
            return globalIndex % TYPE_SIZE;
        }
    }
}
