/*
 * Reads named colour rows from the .sfdx files in the content colours folder and its subfolders
 * into a case-insensitive table. Each child value, "r,g,b" or "r,g,b,a", becomes an XNA Color, and
 * GetColor hands back the stored array for a name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using SFD.Parser;

namespace SFD
{
    /// <summary>
    /// The named colours (each a row of up to five shades) read from Data\Colors\Colors\*.sfdx:
    /// <code>Color(ClothingBlue) { shade = 0,0,255; shade = 0,0,192; }</code>
    /// </summary>
    public static class ColorDatabase
    {
        private static Dictionary<string, Color[]> m_colors = new Dictionary<string, Color[]>(StringComparer.InvariantCultureIgnoreCase);

        public static void Load(GameSFD game)
        {
            m_colors.Clear();
            // The content path joined to the colours path, with backslashes turned into the
            // platform's separator.
            string path = Path.Combine(Constants.Paths.ContentPath, Constants.Paths.DATA_COLORS_COLORS.Replace('\\', Path.DirectorySeparatorChar));
            if (!Directory.Exists(path))
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Error: Colors folder missing " + path);
                return;
            }
            foreach (string file in Directory.GetFiles(path, "*.sfdx", SearchOption.AllDirectories))
            {
                foreach (DataNode node in SFDXReader.ReadDataNodesFromSFDXFile(file))
                {
                    // Only COLOR nodes, in any letter case, are taken; other top-level nodes are
                    // skipped.
                    if (node.Property.ToUpperInvariant() == "COLOR")
                    {
                        List<Color> shades = new List<Color>();
                        foreach (DataNode shade in node.ChildNodes)
                        {
                            // Child property names are not checked: each child's value is parsed
                            // as a shade, in file order.
                            shades.Add(ParseColor(shade.Value));
                        }
                        // A colour name that appears again, even in another file, keeps the last
                        // row read.
                        m_colors[node.Value] = shades.ToArray();
                    }
                }
            }
        }

        internal static Color ParseColor(string value)
        {
            string[] parts = value.Split(',');
            // Alpha defaults to 255, so "0,0,255" gives opaque blue and "0,0,255,128" gives alpha
            // 128; fewer than three parts throws IndexOutOfRangeException.
            int a = parts.Length > 3 ? int.Parse(parts[3].Trim(), CultureInfo.InvariantCulture) : 255;
            return new Color(int.Parse(parts[0].Trim(), CultureInfo.InvariantCulture), int.Parse(parts[1].Trim(), CultureInfo.InvariantCulture), int.Parse(parts[2].Trim(), CultureInfo.InvariantCulture), a);
        }

        /// <summary>
        /// Gets the shades of a named colour, null for an unknown or empty name
        /// </summary>
        public static Color[] GetColor(string name)
        {
            Color[] colors;
            if (string.IsNullOrEmpty(name) || !m_colors.TryGetValue(name, out colors))
            {
                return null;
            }
            // The stored array itself is returned, so changing its elements changes the table for
            // every later caller.
            return colors;
        }
    }
}
