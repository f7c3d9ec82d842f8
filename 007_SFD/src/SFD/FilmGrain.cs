/*
 * Builds a 128x128 texture of random grey pixels once, then each draw tiles it over the screen in
 * white at alpha 8 from a fresh random offset, so the faint noise shifts every frame. Load fills
 * the texture and then calls PositionElements, which sizes the tile grid from the screen size.
 * Draw does nothing until Load has created the texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD
{
    /// <summary>
    /// A faint moving noise drawn over the screen
    /// </summary>
    public static class FilmGrain
    {
        private const int SIZE = 128;

        private static Texture2D m_grain;
        private static int m_tilesX;
        private static int m_tilesY;

        public static void Load(GameSFD game)
        {
            Color[] data = new Color[SIZE * SIZE];
            for (int i = 0; i < data.Length; i++)
            {
                int v = Constants.RANDOM.Next(0, 256);
                data[i] = new Color(v, v, v, 255);
            }
            // The texture is created and filled under the same shared lock that Items.Load holds
            // while loading content.
            lock (GameSFD.SpriteBatchResourceObject)
            {
                m_grain = Utils.NewTexture2D(game.GraphicsDevice, SIZE, SIZE);
                m_grain.SetData<Color>(data);
            }
            PositionElements();
        }

        public static void PositionElements()
        {
            // Offsets run from 0 to -127, so two extra tiles per axis cover the shift and any
            // remainder; e.g. width 1280 gives 1280/128 + 2 = 12 columns.
            m_tilesX = GameSFD.WIDTH / SIZE + 2;
            m_tilesY = GameSFD.HEIGHT / SIZE + 2;
        }

        public static void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            if (m_grain == null)
            {
                return;
            }
            // Both offsets are drawn again on every call.
            int offsetX = -Constants.RANDOM.Next(0, SIZE);
            int offsetY = -Constants.RANDOM.Next(0, SIZE);
            Color color = new Color(255, 255, 255, 8);
            for (int x = 0; x < m_tilesX; x++)
            {
                for (int y = 0; y < m_tilesY; y++)
                {
                    spriteBatch.Draw(m_grain, new Rectangle(offsetX + x * SIZE, offsetY + y * SIZE, SIZE, SIZE), color);
                }
            }
        }
    }
}
