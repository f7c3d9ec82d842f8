namespace SFD
{
    public static class GameSave
    {
        /// <summary>The size of a tile (8 world units) in Box2D units</summary>
        public const float TILE_SIZE_IN_WORLD = 8f * Converter.WORLD_TO_BOX2D;
    }
}
