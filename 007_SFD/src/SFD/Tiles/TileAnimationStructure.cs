/*
 * Holds one tile animation's id, per-frame times, width and sync flag; Copy shares the frameTimes
 * array with the original.
 */
namespace SFD
{
    public class TileAnimationStructure
    {
        public string id;
        public int[] frameTimes;
        public int width;
        public bool isSynced;

        public TileAnimationStructure Copy()
        {
            return new TileAnimationStructure() { id = id, width = width, frameTimes = frameTimes, isSynced = isSynced};
        }
    }
}
