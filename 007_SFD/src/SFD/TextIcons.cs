/*
 * Holds named textures as icons that can be placed inline in text. TextIcons keeps them in a
 * dictionary keyed by upper-cased names, so lookups ignore case, and Init must run before Add or
 * Get. Each TextIcon can report how many spaces its scaled, padded width takes in a font, and can
 * draw itself centered on a position.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SFD
{
    public class TextIcon : IDisposable
    {
        private Texture2D m_texture;
        private Vector2 m_textureOrigin = Vector2.Zero;
        public float IconScale { get; set; }

        public int PaddingLeft { get; set; }
        public int PaddingRight { get; set; }
        public int PaddingTop { get; set; }      
        public string Name { get; set; }

        public TextIcon(Texture2D texture, string name)
        {
            m_texture = texture;
            IconScale = 1.0f;
            PaddingLeft = 1;
            PaddingRight = 1;
            PaddingTop = 1;
            Name = name;
            // The origin is the texture center, so the position passed to Draw is the icon's
            // center.
            m_textureOrigin = new Vector2(texture.Width*0.5f, texture.Height*0.5f);
        }

        public string IconAsSpaces(SpriteFont font)
        {
            Vector2 spaceSize = Constants.MeasureString(font, " ");
            Vector2 iconSize = new Vector2(((float)m_texture.Width) * IconScale +PaddingLeft+PaddingRight, ((float)m_texture.Height) * IconScale);
            // Width is texture width times scale plus left and right padding, divided by the space
            // width and rounded up. For example, a 16 px texture at scale 1 with padding 1+1 gives
            // 18; with a 5 px space that is ceil(3.6) = 4 spaces.
            int newWidth = (int)((float)Math.Ceiling(iconSize.X / spaceSize.X));
            
            return "".PadLeft((int)newWidth);
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 iconCenterPosition)
        {
            // Top padding shifts the icon down. Left and right padding only affect the space
            // count.
            iconCenterPosition.Y += PaddingTop;
            spriteBatch.Draw(m_texture, iconCenterPosition, null, Color.White, 0.0f, m_textureOrigin, IconScale, SpriteEffects.None, 0f);
        }

        public void Dispose()
        {
            m_texture = null;
        }
    }

    public static class TextIcons
    {
        private static Dictionary<string, TextIcon> m_icons;

        public static void Init()
        {
            m_icons = new Dictionary<string, TextIcon>();
        }

        public static void Add(string name, Texture2D texture)
        {
            TextIcon icon = new TextIcon(texture, name.ToUpperInvariant());
            // Dictionary.Add throws on a duplicate key, so registering the same name twice in
            // different case also throws.
            m_icons.Add(name.ToUpperInvariant(), icon);
        }
                    
        public static TextIcon Get(string name)
        {
            TextIcon icon = null;
            // Returns null when no icon has that name.
            m_icons.TryGetValue(name.ToUpperInvariant(), out icon);
            return icon;
        }
    }

}
