/*
 * Keeps a process-wide cache of textures keyed by name, fills it from .xnb files under the content
 * path, and builds recolored copies on demand. Initialize must run first, because every other
 * member goes through the store and the two key sets it creates. Colored copies are recorded in a
 * key set. LoadingDone moves the keys created so far into a base set, and Cleanup later unloads
 * only the keys recorded after that point. The three-color overload of GetTexture and Cleanup both
 * lock GameSFD.SpriteBatchResourceObject, so unloading cannot overlap that overload's recoloring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD;
using System.IO;

namespace SFD.Tiles
{
    public static class Textures
    {
        /// <summary>
        /// Single store behind every lookup, load, add and unload in this class; it is null before
        /// Initialize and after Dispose.
        /// </summary>
        private static TileTextures m_tileTextures;
        /// <summary>
        /// Keys of colored copies created before the last LoadingDone; Cleanup never touches them.
        /// </summary>
        private static HashSet<string> m_baseColoredTextures;
        /// <summary>
        /// Keys of colored copies created since the last LoadingDone; Cleanup unloads these once
        /// their count passes its limit.
        /// </summary>
        private static HashSet<string> m_coloredTextures;

        public static void Initialize(GameSFD game)
        {
            m_tileTextures = new TileTextures(game);

            m_coloredTextures = new HashSet<string>(); //Keep track of colored textures
            m_baseColoredTextures = new HashSet<string>(); //Textures colored and solidly colored ones in content folder
        }

        public static void Load()
        {
            Load("Data\\Images\\");
        }

        /// <summary>
        /// Returns the cached texture when the given key is already present. Otherwise it loads the
        /// .xnb file found at ContentPath combined with the given relative path, passing true as
        /// the load flag, and then looks the result up by bare file name.
        /// </summary>
        public static Texture2D LoadTexture(string texture)
        {

            if (m_tileTextures.TextureExists(texture))
            {
                return m_tileTextures.GetTexture(texture);
            }

            string textureLoadPath = Constants.GetLoadPath(texture);
            textureLoadPath = Path.Combine(Constants.Paths.ContentPath, texture);
            textureLoadPath = Path.ChangeExtension(textureLoadPath, ".xnb");

            //Well there it is, time to load that texture
            m_tileTextures.Load(textureLoadPath, true);
            // For example "Tiles\\Crate.png" is fetched back under the key "Crate", without folder
            // or extension.
            string textureName = Path.GetFileNameWithoutExtension(texture);
            return GetTexture(textureName);
        }

        /// <summary>
        /// Walks every subfolder and loads each .xnb file found, passing false as the flag that
        /// LoadTexture passes as true.
        /// </summary>
        private static void Load(string path)
        {
            //Always build path with: content/path (+ optional filename, and you can add as many subfolders in the path as you want)
            string loadPath = Constants.Paths.GetPath(Constants.Paths.ContentPath, path);
            string[] texturePaths = Directory.GetFiles(loadPath, "*.xnb", SearchOption.AllDirectories);
            for (int i = 0; i < texturePaths.Length; i++)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "Loading texture: " + texturePaths[i]);
                m_tileTextures.Load(texturePaths[i], false);
            }
        }

        /// <summary>
        /// Nothing happens until there are more than limit copies, so at exactly 1000 with the
        /// default limit, no copy is unloaded.
        /// </summary>
        internal static void Cleanup(int limit = 1000)
        {
            if (m_coloredTextures.Count > limit)
            {
                lock (GameSFD.SpriteBatchResourceObject)
                {
                    foreach (string textureKey in m_coloredTextures)
                    {
                        m_tileTextures.Unload(textureKey);
                    }
                    // Clearing restarts the count, so the same keys are not unloaded twice.
                    m_coloredTextures.Clear();
                }
            }
        }

        public static void AddTexture(Texture2D texture, string name)
        {
            m_tileTextures.AddTexture(texture, name);
        }

        public static Texture2D GetTexture(string textureKey)
        {
            return m_tileTextures.GetTexture(textureKey);
        }

        public static bool TextureExist(string textureKey)
        {
            return m_tileTextures.TextureExists(textureKey);
        }

        public static bool TextureIsSolidColor(string textureKey)
        {
            return m_tileTextures.CheckColoringSolid(textureKey);
        }

        /// <summary>
        /// Returns a recolored copy, cached under a key made from the texture key and three color
        /// names. A null array, or one whose first three entries are all null or empty, yields the
        /// plain texture.
        /// </summary>
        public static Texture2D GetTexture(string textureKey, string[] colors)
        {
            //Color doesn't exist, return standard texture
            if (colors == null)
            {
                return GetTexture(textureKey);
            }

            //Check if array item count is either 0 or all items are non-existing
            bool firstColorValid = false;
            // Only entries 0 to 2 are read, so the array must hold at least three items.
            for (int i = 0; i < 3; i++)
            {
                if (!String.IsNullOrEmpty(colors[i]))
                {
                    firstColorValid = true;
                    break;
                }
            }
            if(!firstColorValid)
            {
                return GetTexture(textureKey);
            }
            
            // For example "Crate" with {"red", null, "Blue"} gives "CRATE_1:RED_2:_3:BLUE".
            // Upper-casing makes "red" and "Red" share one copy.
            string coloredKey = String.Format("{0}_1:{1}_2:{2}_3:{3}", textureKey,
                colors[0] != null ? colors[0] : "",
                colors[1] != null ? colors[1] : "",
                colors[2] != null ? colors[2] : "").ToUpper();
            //Color exists, return the texture if it already exists
            if (m_tileTextures.TextureExists(coloredKey))
            {
                return m_tileTextures.GetTexture(coloredKey);
            }

            //Color doesn't exist, create the new one
            ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "Creating colored texture " + coloredKey);
            // The key is recorded before the texture exists, so Cleanup can later find and unload
            // it.
            m_coloredTextures.Add(coloredKey);
            Texture2D texture = null;
            lock (GameSFD.SpriteBatchResourceObject)
            {
                // The recolored copy is built and stored inside the lock, so Cleanup cannot unload
                // in between.
                texture = RecolorTexture(GetTexture(textureKey), colors);
                AddTexture(texture, coloredKey);
            }
            return texture;
        }

        /// <summary>
        /// Builds a new texture of the same size in which marker pixels are replaced by shades from
        /// the three named colors. The source texture itself is left unchanged.
        /// </summary>
        public static Texture2D RecolorTexture(Texture2D texture, string[] colors)
        {

            Color[] primaryColors = ColorDatabase.GetColor(colors[0]);
            Color[] secondaryColors = ColorDatabase.GetColor(colors[1]);
            Color[] tertiaryColors = ColorDatabase.GetColor(colors[2]);
            Color[][] referenceColors = new Color[][] { primaryColors, secondaryColors, tertiaryColors };

            // data is written to, while referenceMap keeps the original pixels. A pixel already
            // replaced by an earlier shade therefore is not matched again, even if its new color
            // equals a later marker.
            Color[] data = new Color[texture.Width * texture.Height];
            Color[] referenceMap = new Color[texture.Width * texture.Height];
            texture.GetData<Color>(data);
            texture.GetData<Color>(referenceMap);

            // Shade i of group k replaces pixels whose channel k (R, G, B) equals ids[i] while the
            // other two channels are 0; alpha is not compared. For example, colors[1] shade 2
            // replaces pixels with value (0,128,0).
            int[] ids = new int[] { 255, 192, 128, 64, 32 };
            for (int k = 0; k < referenceColors.Length; k++)
            {
                Color[] colorGroup = referenceColors[k];
                // A null group leaves that channel's marker pixels as they are.
                if (colorGroup != null)
                {
                    // A group with fewer than five shades leaves the remaining markers unchanged,
                    // and shades past the fifth are ignored.
                    int iLength = Math.Min(colorGroup.Length, ids.Length);
                    for (int i = 0; i < iLength; i++)
                    {
                        for (int pixelIndex = 0; pixelIndex < data.Length; pixelIndex++)
                        {
                            Color color = referenceMap[pixelIndex];
                            if (k == 0)
                            {
                                if (color.R == ids[i] && color.G == 0 && color.B == 0)
                                {
                                    data[pixelIndex] = colorGroup[i];
                                }
                            }
                            else if (k == 1)
                            {
                                if (color.R == 0 && color.G == ids[i] && color.B == 0)
                                {
                                    data[pixelIndex] = colorGroup[i];
                                }
                            }
                            else if (k == 2)
                            {
                                if (color.R == 0 && color.G == 0 && color.B == ids[i])
                                {
                                    data[pixelIndex] = colorGroup[i];
                                }
                            }
                        }
                    }
                }
            }
            referenceMap = null;

            //Wait for graphics device to be done before creating texture
            Utils.WaitForGraphicsDevice();
            Texture2D newTexture = Utils.NewTexture2D(GameSFD.Handle.GraphicsDevice, texture.Width, texture.Height);

            newTexture.SetData<Color>(data);

            return newTexture;
        }

        /// <summary>
        /// Returns a [channel, shade] map that is true where some pixel matches marker ids[shade]
        /// in that channel, using the same rule as RecolorTexture. A null texture or palette gives
        /// an all-false map.
        /// </summary>
        public static bool[,] GetTextureColorableFields(Texture2D texture, ColorPalette colorPalette)
        {
            bool[,] exsistMap = new bool[3, 5];

            //Initialize
            for (int id = 0; id < 5; id++)
            {
                exsistMap[0, id] = false;
                exsistMap[1, id] = false;
                exsistMap[2, id] = false;
            }

            if(texture == null || colorPalette == null)
            {
                return exsistMap;
            }

            Color[] map = new Color[texture.Width * texture.Height];
            texture.GetData<Color>(map);
            int[] ids = new int[] { 255, 192, 128, 64, 32 };

            for (int k = 0; k < 3; k++)
            {
               List<Color[]> referenceColors = new List<Color[]>();
                int i;
                for(i = 0; i < colorPalette.Colors[k].Count; i++)
                {
                    referenceColors.Add(ColorDatabase.GetColor(colorPalette.Colors[k][i]));
                }
                int jLength = 0;
                for (int referenceIndex = 0; referenceIndex < referenceColors.Count; referenceIndex++)
                {
                    // jLength is the largest shade count among the palette's color names for this
                    // channel. Shades at or past it stay false even when they appear in the
                    // texture.
                    jLength = Math.Max(jLength, referenceColors[referenceIndex].Length);
                }

                for (int j = 0; j < jLength; j++)
                {
                    for (int pixelIndex = 0; pixelIndex < map.Length; pixelIndex++)
                    {
                        Color color = map[pixelIndex];
                        if (k == 0)
                        {
                            if (color.R == ids[j] && color.G == 0 && color.B == 0)
                            {
                                exsistMap[k, j] = true;
                                // One matching pixel is enough, so the scan for this shade stops
                                // there.
                                break;
                            }
                        }
                        else if (k == 1)
                        {
                            if (color.R == 0 && color.G == ids[j] && color.B == 0)
                            {
                                exsistMap[k, j] = true;
                                break;
                            }
                        }
                        else if (k == 2)
                        {
                            if (color.R == 0 && color.G == 0 && color.B == ids[j])
                            {
                                exsistMap[k, j] = true;
                                break;
                            }
                        }
                    }
                }
                referenceColors.Clear();
            }

            map = null;
            return exsistMap;
        }

        /// <summary>
        /// Returns a copy in which every fully opaque pixel becomes the given color, while pixels
        /// with alpha below 255 are kept. The cache key is, for example, "CRATE_CR:255_CG:0_CB:0".
        /// </summary>
        public static Texture2D GetTextureColored(string textureKey, Color color)
        {
            string coloredKey = String.Format("{0}_CR:{1}_CG:{2}_CB:{3}", textureKey, color.R, color.G, color.B).ToUpper();
            
            //Color exists, return the texture if it already exists
            if (m_tileTextures.TextureExists(coloredKey))
            {
                return m_tileTextures.GetTexture(coloredKey);
            }

            //Color doesn't exist, create the new one
            ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "Creating colored texture " + coloredKey);
            m_coloredTextures.Add(coloredKey);

            Texture2D texture = GetTexture(textureKey);
            Color[] data = new Color[texture.Width * texture.Height];
            texture.GetData<Color>(data);

            for (int i = 0; i < data.Length; i++)
            {
                if (data[i].A == 255)
                {
                    data[i] = color;
                }
            }

            Texture2D newTexture = Utils.NewTexture2D(GameSFD.Handle.GraphicsDevice, texture.Width, texture.Height);
            newTexture.SetData<Color>(data);
            AddTexture(newTexture, coloredKey);
            return newTexture;
        }

        /// <summary>
        /// Ends the loading phase: the keys of the colored copies made so far replace the base set,
        /// and tracking of later copies starts empty.
        /// </summary>
        internal static void LoadingDone()
        {
            m_tileTextures.LoadingDone();

            //Any previously loaded colored texture copy is to be marked as a basic version
            m_baseColoredTextures = new HashSet<string>(m_coloredTextures);
            m_coloredTextures.Clear();
        }

        public static TileTextures GetTextures()
        {
            return m_tileTextures;
        }

        /// <summary>
        /// Returns the live set itself, so any change a caller makes also changes what Cleanup
        /// counts and unloads.
        /// </summary>
        public static HashSet<string> GetColoredTextureKeys()
        {
            return m_coloredTextures;
        }

        /// <summary>
        /// A second call does nothing, because the store is set to null after being disposed.
        /// </summary>
        public static void Dispose()
        {
            if(m_tileTextures != null)
            {
                m_tileTextures.Dispose();
                m_tileTextures = null;
            }
        }
    }
}
