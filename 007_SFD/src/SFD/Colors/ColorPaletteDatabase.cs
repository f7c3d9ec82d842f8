/*
 * Loads every colour palette found in the palettes content folder into one name lookup, which
 * GetColorPalette then reads. Load must run first, since the lookup starts empty. Each Load clears
 * and refills the lookup. A palette whose name repeats one read earlier, in the same file or
 * another, replaces the earlier one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SFD.Parser;

namespace SFD
{
    /// <summary>
    /// The colour palettes read from Data\Colors\Palettes\*.sfdx:
    /// <code>ColorPalette(Clothing) { level0 = ClothingBlue,ClothingRed; level1 = ...; level2 = ...; }</code>
    /// </summary>
    public static class ColorPaletteDatabase
    {
        /// <summary>
        /// Keyed by palette name with case ignored, so "Clothing" and "CLOTHING" reach the same
        /// palette.
        /// </summary>
        private static Dictionary<string, ColorPalette> m_palettes = new Dictionary<string, ColorPalette>(StringComparer.InvariantCultureIgnoreCase);

        public static void Load(GameSFD game)
        {
            m_palettes.Clear();
            // The path constant is written with backslashes, which are swapped for the platform's
            // separator before the path is combined with the content path.
            string path = Path.Combine(Constants.Paths.ContentPath, Constants.Paths.DATA_COLORS_PALETTES.Replace('\\', Path.DirectorySeparatorChar));
            if (!Directory.Exists(path))
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Error: Color palettes folder missing " + path);
                return;
            }
            // Subfolders are searched too. Files are read in the order Directory.GetFiles returns
            // them, and that order decides which palette wins when two share a name.
            foreach (string file in Directory.GetFiles(path, "*.sfdx", SearchOption.AllDirectories))
            {
                foreach (DataNode node in SFDXReader.ReadDataNodesFromSFDXFile(file))
                {
                    // Other nodes in the same files are skipped, whatever the case of their
                    // property name.
                    if (node.Property.ToUpperInvariant() != "COLORPALETTE")
                    {
                        continue;
                    }
                    ColorPalette palette = new ColorPalette(node.Value);
                    foreach (DataNode level in node.ChildNodes)
                    {
                        int index;
                        // Only children named "level" plus a number from 0 to LEVELS-1 are kept.
                        // For example, "level1" gives index 1 from the text after the five
                        // letters. "levelX", "level-1" and an index of LEVELS or more are ignored
                        // without a message.
                        if (level.Property.StartsWith("level", StringComparison.InvariantCultureIgnoreCase) && int.TryParse(level.Property.Substring(5), out index) && index >= 0 && index < ColorPalette.LEVELS)
                        {
                            foreach (string name in level.Value.Split(','))
                            {
                                // Entries left empty by doubled or trailing commas are dropped,
                                // and names are stored trimmed, so "A, B," adds A and B.
                                if (name.Trim().Length > 0)
                                {
                                    palette.Colors[index].Add(name.Trim());
                                }
                            }
                        }
                    }
                    m_palettes[palette.Name] = palette;
                }
            }
        }

        /// <summary>
        /// Gets a palette by name, null for an unknown or empty name
        /// </summary>
        public static ColorPalette GetColorPalette(string name)
        {
            ColorPalette palette;
            // The empty check comes first so a null name never reaches TryGetValue, which throws
            // on a null key.
            if (string.IsNullOrEmpty(name) || !m_palettes.TryGetValue(name, out palette))
            {
                return null;
            }
            return palette;
        }
    }
}
