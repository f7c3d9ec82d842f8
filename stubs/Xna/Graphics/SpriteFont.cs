// Stand-in for XNA 4.0 SpriteFont: plain replacement written for this project.
// A font is its glyph widths: MeasureString adds the widths and Spacing along a line, and LineSpacing per line.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Measures text from a table of glyph widths. The width is that of the widest line, where
    /// glyph widths are summed with Spacing between neighbours, and the height is LineSpacing times
    /// the number of lines. XNA also adds each glyph's side bearings and kerning, which this table
    /// lacks.
    /// </summary>
    public sealed class SpriteFont
    {
        private Dictionary<char, float> m_glyphWidths;

        internal SpriteFont(Dictionary<char, float> glyphWidths, int lineSpacing, float spacing, char? defaultCharacter)
        {
            m_glyphWidths = glyphWidths;
            LineSpacing = lineSpacing;
            Spacing = spacing;
            DefaultCharacter = defaultCharacter;
        }

        public int LineSpacing { get; set; }
        public float Spacing { get; set; }
        public char? DefaultCharacter { get; set; }

        public Vector2 MeasureString(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }
            if (text.Length == 0)
            {
                return Vector2.Zero;
            }
            float width = 0f;
            float lineWidth = 0f;
            bool firstInLine = true;
            int lines = 1;
            foreach (char c in text)
            {
                if (c == '\r')
                {
                    continue;
                }
                if (c == '\n')
                {
                    lines++;
                    lineWidth = 0f;
                    firstInLine = true;
                    continue;
                }
                if (!firstInLine)
                {
                    lineWidth += Spacing;
                }
                lineWidth += GetGlyphWidth(c);
                firstInLine = false;
                if (lineWidth > width)
                {
                    width = lineWidth;
                }
            }
            return new Vector2(width, lines * LineSpacing);
        }

        private float GetGlyphWidth(char c)
        {
            float glyphWidth;
            if (m_glyphWidths.TryGetValue(c, out glyphWidth))
            {
                return glyphWidth;
            }
            if (DefaultCharacter.HasValue && m_glyphWidths.TryGetValue(DefaultCharacter.Value, out glyphWidth))
            {
                return glyphWidth;
            }
            throw new ArgumentException(string.Format("The character '{0}' (0x{1:x4}) is not available in this SpriteFont.", c, (int)c), "text");
        }
    }
}
