using System;

namespace SFD
{
    /// <summary>
    /// Draw categories a tile is drawn in (a tile's DrawCategory is the index of its TYPE), back to front.
    /// </summary>
    public static class Category
    {
        public enum TYPE
        {
            FBG = 0,
            BG = 1,
            BGO = 2,
            STATIC = 3,
            OBJ = 4,
            PLR = 5,
            FG = 6,
            MARKER = 7
        }

        public static int PLAYERS = (int)TYPE.PLR;

        public static string ToName(int index)
        {
            return ((TYPE)index).ToString();
        }

        public static int ToIndex(string name)
        {
            TYPE type;
            if (Enum.TryParse<TYPE>(name, true, out type))
            {
                return (int)type;
            }
            return -1;
        }
    }
}
