/*
 * Keeps a list of colour names for each of three colour levels and answers with the first name, a
 * random name or all names of a level, or with the Color arrays that ColorDatabase gives for them.
 * Copy duplicates the lists, and AdjustColorFields empties the levels that a texture's field table
 * marks as unused.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SFD
{
    /// <summary>
    /// The colour names an item or tile may take, for each of its three colour levels
    /// </summary>
    public class ColorPalette
    {
        public const int LEVELS = 3;

        public string Name { get; private set; }
        public List<string>[] Colors { get; private set; }

        public ColorPalette(string name)
        {
            this.Name = name;
            // Each level starts with its own empty list, so adding to one never shows in another.
            this.Colors = new List<string>[LEVELS];
            for (int i = 0; i < LEVELS; i++)
            {
                this.Colors[i] = new List<string>();
            }
        }

        public List<string> GetColorNamesFromLevel(int level)
        {
            // The live list is returned, so adding to it changes this palette; a level outside
            // 0..2 throws IndexOutOfRangeException.
            return this.Colors[level];
        }

        public List<Color[]> GetColorsFromLevel(int level)
        {
            List<Color[]> colors = new List<Color[]>(this.Colors[level].Count);
            foreach (string name in this.Colors[level])
            {
                // An unknown name adds null, so the result keeps one entry for each name, in the
                // same order.
                colors.Add(ColorDatabase.GetColor(name));
            }
            return colors;
        }

        public string GetFirstColorFromLevel(int level)
        {
            // An empty level gives the empty string rather than null.
            return this.Colors[level].Count > 0 ? this.Colors[level][0] : "";
        }

        public string[] GetFirstColorFromLevels()
        {
            return new string[] { GetFirstColorFromLevel(0), GetFirstColorFromLevel(1), GetFirstColorFromLevel(2) };
        }

        public string GetRandomColorFromLevel(int level)
        {
            if (this.Colors[level].Count == 0)
            {
                return "";
            }
            // The upper bound of Next is exclusive, so a level of three names yields index 0, 1 or
            // 2.
            return this.Colors[level][Constants.RANDOM.Next(0, this.Colors[level].Count)];
        }

        public ColorPalette Copy()
        {
            ColorPalette copy = new ColorPalette(this.Name);
            for (int i = 0; i < LEVELS; i++)
            {
                // AddRange copies the names into the copy's own lists, so the copy can change
                // without touching this palette.
                copy.Colors[i].AddRange(this.Colors[i]);
            }
            return copy;
        }

        /// <summary>
        /// Empties the levels that no field of the texture uses
        /// </summary>
        public void AdjustColorFields(bool[,] usedFields)
        {
            // usedFields needs at least LEVELS rows, and each column j is one field; if row 1 is
            // all false, level 1 is cleared.
            for (int i = 0; i < LEVELS; i++)
            {
                bool used = false;
                for (int j = 0; j < usedFields.GetLength(1); j++)
                {
                    used |= usedFields[i, j];
                }
                if (!used)
                {
                    this.Colors[i].Clear();
                }
            }
        }
    }
}
