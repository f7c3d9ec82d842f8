/*
 * Parses inline markup: "[#name]" or "[#hex]" starts a colour, "[#]" ends the latest colour,
 * "[ICO=name]" places an icon, and a backslash makes the next character literal. The constructor
 * strips markup and backslashes into EscapedText, recording each recognised tag as a Part at its
 * index in that stripped text; TextInfo.SetText consumes these. WordWrap goes the other way: it
 * lays out the plain text through TextInfo and GameChat.WrapText, then rebuilds each wrapped line
 * with markup put back so each line reopens the colours still active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace SFD
{
    #region Interpreted-text-to-description logic class
    public class TextMeta
    {
        public Part[] Parts
        {
            get;
            private set;
        }

        public String SourceText
        {
            get;
            private set;
        }

        public String EscapedText
        {
            get;
            private set;
        }

        #region Constructors
        public TextMeta(String text)
        {
            this.SourceText = text;
            this.EscapedText = text;
            // Only the first '[' is remembered, so a second '[' before ']' becomes part of the tag
            // text. A '[' that is never closed stays in the text.
            int indexOpen = -1;
            int indexClose = -1;
            bool escapeCharacter = false;

            List<Part> metaParts = new List<Part>();
            for (int i = 0; i < EscapedText.Length; i++)
            {
                // The backslash is kept for now and removed when the next character is seen. The
                // character after it is never treated as markup.
                if (EscapedText[i] == '\\' && !escapeCharacter) //Escape character
                {
                    escapeCharacter = true;
                    continue;
                }
                else if (!escapeCharacter)
                {
                    if (EscapedText[i] == '[')
                    {
                        if (indexOpen == -1)
                        {
                            indexOpen = i;
                        }
                    }
                    else if (EscapedText[i] == ']' && indexOpen != -1)
                    {
                        // The whole bracket span is removed even when ReadSubPart recognises
                        // nothing, so unknown tags disappear from the text.
                        indexClose = i + 1;
                        String toCut = EscapedText.Substring(indexOpen, indexClose - indexOpen);
                        EscapedText = EscapedText.Remove(indexOpen, indexClose - indexOpen);
                        Part metaPart = ReadSubPart(toCut, indexOpen);
                        if (metaPart != null)
                        {
                            metaParts.Add(metaPart);
                        }
                        // Later characters have shifted left into the removed span, so scanning
                        // resumes at indexOpen after the loop increments i.
                        i = indexOpen - 1;
                        indexOpen = -1;
                        indexClose = -1;
                    }
                }
                else
                {
                    // Example: "a\[b]" becomes "a[b]" with no parts. Stepping i back makes the
                    // loop continue right after the escaped character.
                    EscapedText = EscapedText.Remove(i - 1, 1); //Removes the backslash character
                    i--;
                }
                escapeCharacter = false;
            }

            Parts = metaParts.ToArray();
        }
        #endregion
        #region Static methods

        public static String ToPlain(String text)
        {
            TextMeta meta = new TextMeta(text);
            return meta.EscapedText;
        }

        /// <summary>
        /// Backslashes are doubled before brackets are escaped, so the newly added backslashes are
        /// not doubled again. A ']' without an open '[' is already literal, so it is left alone.
        /// </summary>
        public static String EscapeText(String text)
        {
            text = text.Replace("\\", "\\\\");
            text = text.Replace("[", "\\[");
            return text;
        }

        /// <summary>
        /// Reverses EscapeText in the opposite order.
        /// </summary>
        public static String UnescapeText(String text)
        {
            text = text.Replace("\\[", "[");
            text = text.Replace("\\\\", "\\");
            return text;
        }

        /// <summary>
        /// A maxLength of zero or less returns the original text as a single line. For each wrapped
        /// line it consumes line.Length characters of the parts. A part index and an offset within
        /// that part carry over between lines, and icon parts count as their space-string length.
        /// currentColorEscape holds the colour tags still open, so each new line starts with them.
        /// </summary>
        public static List<String> WordWrap(String text, int maxLength, SpriteFont font = null)
        {
            List<String> list = new List<string>();

            if (maxLength <= 0) { list.Add(text); return list; }
            if (font == null) { font = Constants.FontInGameChat; }

            TextMeta textMeta = new TextMeta(text);
            TextInfo textInfo = new TextInfo(font);
            textInfo.SetText(textMeta);
            List<String> wrappedWords = GameChat.WrapText(textInfo.ResultText, maxLength, font, false);

            int currenWrapLength = 0;
            int currentWrapAreaPartContentIndex = 0;
            int currentWrapAreaPartIndex = 0;
            String currentColorEscape = "";

            System.Text.StringBuilder builder = new StringBuilder();
            foreach (String line in wrappedWords)
            {
                TextInfo.TextInfoPart[] parts = textInfo.GetParts();
                for (int i = currentWrapAreaPartIndex; i < parts.Length; i++)
                {
                    currentWrapAreaPartIndex = i;
                    if (parts[i].TextIcon != null)
                    {
                        // The icon tag replaces its placeholder spaces, but the spaces still count
                        // toward the line length.
                        builder.Append(String.Format("[ICO={0}]", parts[i].TextIcon.Name));
                        currenWrapLength += parts[i].Text.Length;
                        continue;
                    }

                    //Add colorEscape
                    if (currentWrapAreaPartContentIndex == 0)
                    {
                        if (parts[i].Color == Color.Transparent)
                        {
                            builder.Append("[#]");
                            // Ending a colour also drops the latest colour tag from the prefix
                            // carried to later lines.
                            int indexOfColorDefine = currentColorEscape.LastIndexOf("[#");
                            if (indexOfColorDefine >= 0)
                            {
                                currentColorEscape = currentColorEscape.Remove(indexOfColorDefine);
                            }
                        }
                        else
                        {
                            builder.Append(String.Format("[{0}]", parts[i].Color.ToHex()));
                            currentColorEscape += String.Format("[{0}]", parts[i].Color.ToHex());
                        }
                    }

                    // This is the line's length if the rest of this part were added. Reaching the
                    // wrapped line's length means this part finishes the line.
                    int tempWrapLength = currenWrapLength + parts[i].Text.Length - currentWrapAreaPartContentIndex;
                    if (tempWrapLength >= line.Length)
                    {
                        // Takes exactly the characters still missing from the line. Example: a
                        // line of 10 with 7 already consumed takes 3 characters from the offset.
                        String appendText = parts[i].Text.Substring(currentWrapAreaPartContentIndex, line.Length - currenWrapLength);
                        builder.Append(TextMeta.EscapeText(appendText));

                        list.Add(builder.ToString());
                        builder.Clear();
                        builder.Append(currentColorEscape);
                        currenWrapLength = 0;

                        // If characters remain in this part, the next line resumes at the new
                        // offset in it; otherwise it moves on to the next part from its start.
                        if (currentWrapAreaPartContentIndex + appendText.Length < parts[i].Text.Length)
                        {
                            currentWrapAreaPartContentIndex += appendText.Length;
                            break; //inner for loop
                        }
                        else
                        {
                            currentWrapAreaPartContentIndex = 0;
                            currentWrapAreaPartIndex++;
                            break; //inner for loop
                        }
                    }
                    else
                    {
                        builder.Append(TextMeta.EscapeText(parts[i].Text.Substring(currentWrapAreaPartContentIndex)));
                        currentWrapAreaPartContentIndex = 0;
                        currenWrapLength = tempWrapLength;
                        continue; //inner for loop
                    }
                }
            }
            // A leftover line is added only if it holds characters beyond the carried colour
            // prefix.
            if (builder.Length > 0 && currenWrapLength > 0)
            {
                list.Add(builder.ToString());
            }

            return list;
        }
        #endregion
        #region Logic methods
        /// <summary>
        /// Strips the brackets. "[#]" gives Transparent, meaning end the colour. Colour names and
        /// hex are case-insensitive. Short hex is expanded: 1 digit is repeated to 2 and then
        /// tripled ("A" becomes "AAAAAA"), 2 digits are tripled, and 3 digits each double ("F80"
        /// becomes "FF8800"). Other lengths or non-hex digits return null, and so does any tag that
        /// is neither a colour nor an icon.
        /// </summary>
        private Part ReadSubPart(String subpart, int position)
        {
            subpart = subpart.Substring(1, subpart.Length - 2); //cut away '[' and ']'
            if (subpart.StartsWith("#"))
            {
                PartColor part = new PartColor();
                part.Position = position;
                if (subpart == "#")
                {
                    part.Color = Color.Transparent;
                    return part;
                }
                subpart = subpart.Remove(0, 1);
                subpart = subpart.ToUpperInvariant();
                #region Get Color
                switch (subpart)
                {
                    case "WHITE":
                        part.Color = Color.White;
                        return part;
                    case "BLACK":
                        part.Color = Color.Black;
                        return part;
                    case "RED":
                        part.Color = Color.Red;
                        return part;
                    case "GREEN":
                        part.Color = Color.Green;
                        return part;
                    case "BLUE":
                        part.Color = Color.Blue;
                        return part;
                    case "YELLOW":
                        part.Color = Color.Yellow;
                        return part;
                }

                if (subpart.Length == 1)
                {
                    subpart += subpart;
                }
                if (subpart.Length == 2)
                {
                    subpart += subpart + subpart;
                }
                if (subpart.Length == 3)
                {
                    subpart = String.Concat(subpart[0], subpart[0], subpart[1], subpart[1], subpart[2], subpart[2]);
                }

                if (subpart.Length == 6)
                {
                    String hexR = subpart.Substring(0, 2);
                    String hexG = subpart.Substring(2, 2);
                    String hexB = subpart.Substring(4, 2);

                    byte byteR;
                    byte byteG;
                    byte byteB;
                    if (Byte.TryParse(hexR, System.Globalization.NumberStyles.HexNumber, null, out byteR)
                        && Byte.TryParse(hexG, System.Globalization.NumberStyles.HexNumber, null, out byteG)
                        && Byte.TryParse(hexB, System.Globalization.NumberStyles.HexNumber, null, out byteB))
                    {
                        part.Color = new Color(byteR, byteG, byteB);
                        return part;
                    }
                }
                #endregion
            }
            else if (subpart.StartsWith("ICO="))
            {
                // The icon name is upper-cased so lookups ignore case.
                return new PartIcon()
                {
                    IconName = subpart.Substring(4, subpart.Length - 4).ToUpperInvariant(),
                    Position = position,
                };
            }

            return null;
        }
        #endregion

        #region Internal TextMetaParts
        public abstract class Part
        {
            /// <summary>
            /// The index in EscapedText where the tag stood, which is also where the following text
            /// begins.
            /// </summary>
            public int Position;
        }

        public class PartColor : Part
        {
            public Color Color;
        }

        public class PartIcon : Part
        {
            public String IconName;
        }
        #endregion
    }
    #endregion
}
