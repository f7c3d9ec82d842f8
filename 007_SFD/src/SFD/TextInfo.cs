/*
 * Turns a parsed TextMeta into coloured runs and icon placeholders, measures them, and draws them
 * with alignment, end dots on truncated text, horizontal looping scroll and an optional blinking
 * cursor character. When MaxWidth is set and the text plus cursor reaches it,
 * CalculateRenderTargetSize picks a power-of-two RenderTarget size. Update recreates that target
 * as needed, advances the scroll and cursor timers, and redraws into the target only while
 * m_redrawNeeded is set. Draw then copies a MaxWidth-wide crop of the target, or draws the parts
 * directly when there is no target. Property setters mark the text dirty and reset
 * m_mainAlignmentAdjustment, and Dispose releases the target and the loop separator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace SFD
{
    #region Info and Part classes
    public class TextInfo : IDisposable
    {
        #region Nested types
        public enum Align
        {
            Left    = 0,
            Center  = 1,
            Right   = 2
        }

        /// <summary>
        /// With ResetText the scroll snaps back to zero as soon as scrolling stops being needed.
        /// With FinishScroll it keeps moving until the current loop wraps, and only then stops at
        /// zero.
        /// </summary>
        public enum ScrollDisabledBehaviorType
        {
            ResetText,
            FinishScroll
        }
        #endregion
        #region Constants
        private static Color RENDER_TARGET_BACKGROUND = Color.Transparent;
        private static Color END_DOT_DOT_COLOR = Color.LightBlue;
        private static String END_DOT_DOT = "...";
        /// <summary>
        /// Pixels per millisecond. For example, an ms of 16 moves the text 1.6 px, which is 100 px
        /// per second.
        /// </summary>
        public const float SCROLL_SPEED_PER_MS = 0.1f;
        /// <summary>
        /// The cursor toggles every 250 ms, so one full on/off cycle takes 500 ms.
        /// </summary>
        public const float CURSOR_CHARACTER_BLINK_INTERVAL = 250.0f;
        #endregion
        #region Members
        private Align           m_textAlign;

        private bool            m_showEndDotsOnLimitedText = true;

        private char            m_cursorCharacher;
        /// <summary>
        /// Added to the text width in the overflow and render target checks, so the cursor has room
        /// inside MaxWidth.
        /// </summary>
        private float           m_cursorCharacterWidth;

        private SpriteFont      m_font;
        /// <summary>
        /// Measured on "Fj" so that it covers both ascender and descender height; it is used to
        /// centre the line vertically inside the render target.
        /// </summary>
        private float           m_fontHeight;

        private String          m_resultText = "";
        private Vector2         m_resultSize = Vector2.Zero;

        private Color           m_baseFontColor = Color.White;
        private int             m_maxWidth = 0;
        private ScrollDisabledBehaviorType  m_scrollDisabledBehaviorType;

        private bool            m_pushOffsetText = true;
        private bool            m_scrollContent = false;
        private float           m_scrollPosX = 0.0f;
        /// <summary>
        /// The scroll position at the last scroll-triggered redraw. A redraw is only requested once
        /// the text has moved at least 1 px from it.
        /// </summary>
        private float           m_scrollLastUpdatePosX = 0.0f;

        private bool            m_redrawNeeded = true;

        private float           m_dotdotWidth;

        private float           m_cursorCharacterTimer = 0.0f;
        private bool            m_cursorCharacterVisible = false;

        /// <summary>
        /// A separate TextInfo drawn between the end of the text and its repeated copy while the
        /// text is scrolled.
        /// </summary>
        private TextInfo        m_loopSeparator = null;
        #endregion

        #region Properties
        public Align TextAlign
        {
            get { return m_textAlign; }
            set
            {
                if (m_textAlign != value)
                {
                    m_textAlign = value;
                    // Clearing the adjustment lets DrawInnerParts recompute the right-aligned
                    // truncation offset on the next truncated draw.
                    m_mainAlignmentAdjustment = 0.0f;
                    m_redrawNeeded = true;
                }
            }
        }

        public bool ShowEndDotsOnLimitedText
        {
            get { return m_showEndDotsOnLimitedText; }
            set
            {
                if (m_showEndDotsOnLimitedText != value)
                {
                    m_showEndDotsOnLimitedText = value;
                    m_mainAlignmentAdjustment = 0.0f;
                    m_redrawNeeded = true;
                }
            }
        }

        public char CursorCharacher
        {
            get { return m_cursorCharacher; }
            set
            {
                if (m_cursorCharacher != value)
                {
                    m_cursorCharacher = value;

                    // Zero means no cursor, and a zero width then leaves the overflow calculations
                    // unaffected.
                    if (m_cursorCharacher != 0)
                    {
                        m_cursorCharacterWidth = Constants.MeasureString(Font, m_cursorCharacher.ToString()).X;
                    }
                    else
                    {
                        m_cursorCharacterWidth = 0.0f;
                    }

                    m_mainAlignmentAdjustment = 0.0f;
                    m_redrawNeeded = true;
                }
            }
        }

        public SpriteFont Font
        {
            get { return m_font; }
            private set { m_font = value; }
        }

        public String ResultText
        {
            get { return m_resultText; }
            private set { m_resultText = value; }
        }

        public Vector2 ResultSize
        {
            get { return m_resultSize; }
            private set { m_resultSize = value; }
        }

        public Color BaseFontColor
        {
            get { return m_baseFontColor; }
            set
            {
                if (m_baseFontColor != value)
                {
                    m_baseFontColor = value;
                    m_redrawNeeded = true;
                }
            }
        }

        /// <summary>
        /// Zero means unlimited width, which means no render target, no truncation and no
        /// scrolling. Changing it re-sizes the render target.
        /// </summary>
        public int MaxWidth
        {
            get { return m_maxWidth; }
            set
            {
                if (m_maxWidth != value)
                {
                    m_maxWidth = value;
                    m_mainAlignmentAdjustment = 0.0f;
                    CalculateRenderTargetSize();
                    m_redrawNeeded = true;
                }
            }
        }

        public ScrollDisabledBehaviorType ScrollDisabledBehavior
        {
            get { return m_scrollDisabledBehaviorType; }
            set { m_scrollDisabledBehaviorType = value; }
        }

        public bool ScrollContent
        {
            get { return m_scrollContent; }
            set
            {
                if (m_scrollContent != value)
                {
                    m_scrollContent = value;
                    m_redrawNeeded = true;
                }
            }
        }

        public bool PushOffsetText
        {
            get { return m_pushOffsetText; }
            set
            {
                if (m_pushOffsetText != value)
                {
                    m_pushOffsetText = value;
                    m_mainAlignmentAdjustment = 0.0f;
                    m_redrawNeeded = true;
                }
            }
        }

        /// <summary>
        /// Any previous separator is disposed first, and null leaves no separator. The new
        /// separator uses this text's font.
        /// </summary>
        public void SetLoopSeparator(TextMeta textMeta)
        {
            if (m_loopSeparator != null)
            {
                m_loopSeparator.Dispose();
                m_loopSeparator = null;
            }
            if (textMeta != null)
            {
                m_loopSeparator = new TextInfo(Font);
                m_loopSeparator.SetText(textMeta);
            }
        }

        public String LoopSeparatorText
        {
            get
            {
                if (m_loopSeparator == null) { return ""; }
                return m_loopSeparator.ResultText;
            }
        }

        /// <summary>
        /// Example: with ScrollContent on, a MaxWidth of 100 and a text width of 140, this is true;
        /// the same text at a width of 90 is not scrollable.
        /// </summary>
        private bool ContentIsScrollable
        {
            get
            {
                return m_scrollContent && MaxWidth > 0 && m_resultSize.X > MaxWidth;
            }
        }
        #endregion

        #region TextInfoPart
        /// <summary>
        /// One run of text in a single colour, or one icon placeholder whose Text is spaces
        /// reserving room for the icon. A Color of Transparent means BaseFontColor is used when
        /// drawing.
        /// </summary>
        public struct TextInfoPart
        {
            public String           Text;
            public Vector2          Size;
            public Color            Color;
            public TextIcon         TextIcon;

            /// <summary>
            /// Returns the whole part when limiting is off or it fits. Otherwise it grows a prefix
            /// one character at a time and keeps the longest one narrower than widthLeft. An icon
            /// that does not fit returns false, so it is skipped. The returned width is 1.5 px less
            /// than measured, so the next part starts slightly overlapped. Example: with widthLeft
            /// 30 and 8 px characters, "abc" measures 24 and "abcd" measures 32, so the result is
            /// "abc" with a width of 22.5.
            /// </summary>
            public bool GetDrawableContentFromLimit(bool limitText, float widthLeft, SpriteFont font, out String resultText, out Vector2 resultSize)
            {
                if (!limitText || widthLeft <= 0 || Size.X <= widthLeft)
                {
                    //Stop. Return entire text
                    resultText = Text;
                    resultSize = Size;
                    resultSize.X -= 1.5f;
                    return true;
                }
                else
                {
                    if (TextIcon != null)
                    {
                        resultText = "";
                        resultSize = Vector2.Zero;
                        return false;
                    }
                    String substr = "";
                    Vector2 substrResultSize = Vector2.Zero;
                    String addr = "";
                    Vector2 addrResultSize = Vector2.Zero;
                    for (int i = 0; i < Text.Length; i++)
                    {
                        addr += Text[i];
                        addrResultSize = Constants.MeasureString(font, addr);
                        if (addrResultSize.X >= widthLeft)
                        {
                            //Stop. Next addr too long.
                            break;
                        }
                        else
                        {
                            substr = addr;
                            substrResultSize = addrResultSize;
                        }
                    }
                    resultText = substr;
                    resultSize = substrResultSize;
                    resultSize.X -= 1.5f;
                    return true;
                }
            }

            public override string ToString()
            {
                // Prints the colour as RGB hex, then the size and the text, for debugging.
                return String.Format("C:({0}{1}{2}) S:({3:00},{4:00}) T:{5}", Color.R.ToString("X2"), Color.G.ToString("X2"), Color.B.ToString("X2"), Size.X, Size.Y, Text);
            }
        }
        #endregion

        #region RenderTarget
        /// <summary>
        /// Null whenever the computed target size is zero, that is when MaxWidth is 0 or the text
        /// fits.
        /// </summary>
        public RenderTarget2D RenderTarget
        {
            get;
            private set;
        }


        /// <summary>
        /// Forces the text to be completely redrawn upon update
        /// </summary>
        public void ForceRedraw()
        {
            // m_forceRedraw makes the next Update dispose and recreate the render target, not just
            // redraw it.
            m_forceRedraw = true;
            m_redrawNeeded = true;
        }
        #endregion
        #region Constructors
        public TextInfo(SpriteFont font)
        {
            m_font = font;
            // Starting with an empty array means drawing before SetText draws nothing but the
            // cursor.
            m_parts = new TextInfoPart[0];
            m_fontHeight = Constants.MeasureString(font, "Fj").Y;
            // Cached once, because the end-dots width is taken out of the truncation budget on
            // every draw.
            m_dotdotWidth = Constants.MeasureString(font, END_DOT_DOT).X;
        }
        #endregion

        #region Release
        public void Dispose()
        {
            //Dispose renderTarget
            this.DisposeRenderTarget();

            //Clear remaining objects
            m_font = null;
            m_parts = null;

            if (m_loopSeparator != null)
            {
                m_loopSeparator.Dispose();
                m_loopSeparator = null;
            }
        }
        #endregion

        #region RenderTarget
        /// <summary>
        /// Gives a size of 0×0 (no target) when width is unlimited or text plus cursor is narrower
        /// than MaxWidth. Otherwise the width doubles from 1 until it covers the text, reaches
        /// MaxWidth or hits 1024, and the height doubles until it covers the text or hits 64.
        /// Example: MaxWidth 100 and a text of 150×20 give a width of 128 (the first power of two
        /// at or above 100) and a height of 32.
        /// </summary>
        private void CalculateRenderTargetSize()
        {
            if (MaxWidth == 0 || m_resultSize.X + m_cursorCharacterWidth < MaxWidth)
            {
                m_renderTargetWidth = 0;
                m_renderTargetHeight = 0;
                return;
            }

            m_renderTargetWidth = 1;
            m_renderTargetHeight = 1;

            while (m_renderTargetWidth < ResultSize.X && m_renderTargetWidth != 1024)
            {
                if (MaxWidth != 0 && m_renderTargetWidth >= MaxWidth)
                {
                    break;
                }
                m_renderTargetWidth *= 2;
            }
            while (m_renderTargetHeight < ResultSize.Y && m_renderTargetHeight != 64)
            {
                m_renderTargetHeight *= 2;
            }

            // A width or height still at 1 means the text had no extent there, so it becomes 0 and
            // no target is made. Sizes of 2 or 4 are raised to a minimum of 8.
            if (m_renderTargetWidth == 1)
            {
                m_renderTargetWidth = 0;
            }
            else if (m_renderTargetWidth < 8)
            {
                m_renderTargetWidth = 8;
            }
            if (m_renderTargetHeight == 1)
            {
                m_renderTargetHeight = 0;
            }
            else if (m_renderTargetHeight < 8)
            {
                m_renderTargetHeight = 8;
            }
        }
        #endregion
        #region SetText
        /// <summary>
        /// A null argument is treated as empty text. The text between consecutive markup positions
        /// becomes a run coloured by the top of the colour stack. The markup part then pushes a
        /// colour, pops on "[#]", or adds an icon placeholder. Example: "[#RED]a[#BLUE]b[#]c"
        /// yields the runs a (red), b (blue) and c (red). Scroll state is reset, and the result is
        /// measured and the render target re-sized.
        /// </summary>
        public void SetText(TextMeta textMeta)
        {
            if (textMeta == null) { textMeta = new TextMeta(""); }

            m_redrawNeeded = true;
            m_mainAlignmentAdjustment = 0.0f;
            m_scrollPosX = 0.0f;
            m_scrollLastUpdatePosX = 0.0f;

            String escapedText = textMeta.EscapedText;
            Stack<Color> colorStack = new Stack<Color>();
            List<TextInfoPart> partList = new List<TextInfoPart>();
            int startIndex = 0;
            int endIndex = -1;
            for (int i = 0; i < textMeta.Parts.Length; i++)
            {
                TextMeta.Part part = textMeta.Parts[i];
                endIndex = part.Position;
                // The section before this markup part is cut first, so it takes the colour stack
                // as it stood before this part is applied.
                TextInfoPart infopart = TextInfoPartFromSection(escapedText, startIndex, endIndex, colorStack);
                partList.Add(infopart);
                if (part is TextMeta.PartColor)
                {
                    TextMeta.PartColor colorPart = (TextMeta.PartColor)part;
                    // Transparent comes from "[#]" and returns to the previous colour. A pop on an
                    // empty stack is ignored.
                    if (colorPart.Color == Color.Transparent)
                    {
                        if (colorStack.Count > 0)
                        {
                            colorStack.Pop();
                        }
                    }
                    else
                    {
                        colorStack.Push(colorPart.Color);
                    }
                }
                else if (part is TextMeta.PartIcon)
                {
                    TextMeta.PartIcon iconPart = (TextMeta.PartIcon)part;
                    TextIcon icon = TextIcons.Get(iconPart.IconName);
                    infopart = new TextInfoPart();
                    if (icon != null)
                    {
                        // A known icon becomes spaces as wide as the icon, so following text
                        // leaves room for it. An unknown icon becomes a plain "?" run with a null
                        // TextIcon.
                        infopart.Text = icon.IconAsSpaces(Font);
                        infopart.Size = Constants.MeasureString(Font, infopart.Text);
                    }
                    else
                    {
                        infopart.Text = Constants.ReplaceInvalidFontCharacters(Font, "?");
                        infopart.Size = Constants.MeasureString(Font, infopart.Text);
                    }
                    infopart.Color = Color.Transparent;
                    infopart.TextIcon = icon;
                    partList.Add(infopart);
                }
                else
                {
                    // Any Part subclass other than colour or icon stops parsing here.
                    throw new System.NotImplementedException("Unknown TextMeta.Part object");
                }
                // Markup occupies no characters in EscapedText, so the next section starts exactly
                // at this part's position.
                startIndex = endIndex;
            }
            endIndex = escapedText.Length;
            if (startIndex < endIndex)
            {
                TextInfoPart infopart = TextInfoPartFromSection(escapedText, startIndex, endIndex, colorStack);
                partList.Add(infopart);
            }
            // Iterating backwards keeps RemoveAt from shifting entries that have not been checked
            // yet. Empty runs come from adjacent markup, such as a tag at position 0.
            for (int i = partList.Count - 1; i >= 0; i--)
            {
                if (partList[i].Text == "") { partList.RemoveAt(i); }
            }

            m_parts = partList.ToArray();

            String resultText = "";
            for (int i = 0; i < m_parts.Length; i++)
            {
                resultText += m_parts[i].Text;
            }

            ResultText = resultText;
            // The size is measured on the joined string, not summed from the parts, so it can
            // differ slightly from the sum of the part widths.
            ResultSize = Constants.MeasureString(Font, resultText);

            CalculateRenderTargetSize();
        }

        /// <summary>
        /// Cuts the range from startIndex up to but not including endIndex, and replaces characters
        /// the font cannot draw. Its colour is the stack top, or Transparent (the base colour) when
        /// the stack is empty.
        /// </summary>
        private TextInfoPart TextInfoPartFromSection(String escapedText, int startIndex, int endIndex, Stack<Color> colorStack)
        {
            TextInfoPart part = new TextInfoPart();

            part.Text = escapedText.Substring(startIndex, endIndex - startIndex);
            part.Text = Constants.ReplaceInvalidFontCharacters(Font, part.Text);
            part.Size = Constants.MeasureString(Font, part.Text);
            if (colorStack.Count > 0)
            {
                part.Color = colorStack.Peek();
            }
            else
            {
                part.Color = Color.Transparent;
            }

            return part;
        }
        #endregion

        #region GetParts
        private TextInfoPart[] m_parts;

        /// <summary>
        /// Returns the internal array itself. SetText replaces it instead of changing it, so a
        /// caller's reference stays valid but goes stale.
        /// </summary>
        public TextInfoPart[] GetParts()
        {
            return m_parts;
        }
        #endregion

        #region RenderTarget
        /// <summary>
        /// The property is cleared even when the target was already disposed, so the next size
        /// check creates a new one.
        /// </summary>
        private void DisposeRenderTarget()
        {
            if (RenderTarget != null)
            {
                if (!RenderTarget.IsDisposed)
                {
                    RenderTarget.Dispose();
                }
                RenderTarget = null;
            }
        }

        /// <summary>
        /// A fresh target is blank, so it must be drawn into at least once.
        /// </summary>
        private void CreateRenderTarget(GraphicsDevice graphicsDevice)
        {
            DisposeRenderTarget();
            RenderTarget = new RenderTarget2D(graphicsDevice, m_renderTargetWidth, m_renderTargetHeight);
            m_redrawNeeded = true;
        }
        #endregion

        #region Update
        private int m_renderTargetWidth = 0;
        private int m_renderTargetHeight = 0;
        private bool m_forceRedraw = false;
        private bool m_firstUpdatePerformed = false;

        /// <summary>
        /// Returns false only when nothing is dirty, no scroll is active or finishing, no cursor is
        /// set, the first update is done and no render target size is set. Any text that uses a
        /// render target always reports true.
        /// </summary>
        public bool CheckUpdateRequired()
        {
            //Force
            if (m_forceRedraw) { return true; }

            //Changes in textinfo
            if (m_redrawNeeded) { return true; }

            //RenderTarget disposed
            if (RenderTarget != null && RenderTarget.IsDisposed) { return true; }

            //Scrolling used by the text?
            bool scrollPosNeeded = ContentIsScrollable;
            if (scrollPosNeeded || (m_scrollDisabledBehaviorType == ScrollDisabledBehaviorType.FinishScroll && m_scrollPosX != 0))
            {
                return true;
            }

            //Cursor character
            if (CursorCharacher != 0) { return true; }

            //First update perform
            if (!m_firstUpdatePerformed) { return true; }

            //Text without a RenderTarget ready to be drawn?
            if (!scrollPosNeeded && m_renderTargetHeight == 0 && m_renderTargetWidth == 0)
            {
                return false;
            }

            return true;
        }

        private void CheckAndUpdateRenderTarget(GraphicsDevice graphicsDevice)
        {
            // A zero size in either dimension means the text is drawn directly, so any old target
            // is released. m_forceRedraw is cleared on every path.
            if (m_renderTargetHeight == 0 || m_renderTargetWidth == 0)
            {
                DisposeRenderTarget();
            }
            else
            {
                //Check RenderTarget size
                if (m_forceRedraw)
                {
                    DisposeRenderTarget();
                }
                if (RenderTarget != null && RenderTarget.IsDisposed)
                {
                    DisposeRenderTarget();
                }
                // The target is recreated when it is missing, was disposed elsewhere, or no longer
                // matches the size from CalculateRenderTargetSize.
                if (RenderTarget == null || RenderTarget.Width != m_renderTargetWidth || RenderTarget.Height != m_renderTargetHeight)
                {
                    CreateRenderTarget(graphicsDevice);
                }
            }
            m_forceRedraw = false;
        }

        /// <summary>
        /// Moves the text left by ms times the speed. Once it passes minus (text width + separator
        /// width), one loop length is added back, keeping the remainder so the motion stays smooth.
        /// Example: with a text of 150, a separator of 20 and a position of -169, an ms of 16 gives
        /// -170.6 and then -0.6.
        /// </summary>
        private void CheckAndUpdateScrolling(float ms)
        {
            bool scrollPosNeeded = ContentIsScrollable;
            if (scrollPosNeeded || (m_scrollDisabledBehaviorType == ScrollDisabledBehaviorType.FinishScroll && m_scrollPosX != 0))
            {
                m_scrollPosX -= ms * SCROLL_SPEED_PER_MS;
                //Scroll
                float loopSeperatorWidth = m_resultSize.X + (m_loopSeparator != null ? m_loopSeparator.ResultSize.X : 0);
                if (m_scrollPosX < -loopSeperatorWidth)
                {
                    m_scrollPosX += loopSeperatorWidth;
                    // Under FinishScroll with scrolling no longer needed, the wrap point is where
                    // scrolling ends, at zero.
                    if (!scrollPosNeeded && m_scrollDisabledBehaviorType == ScrollDisabledBehaviorType.FinishScroll)
                    {
                        m_scrollPosX = 0;
                        m_scrollLastUpdatePosX = 0;
                        m_redrawNeeded = true;
                    }
                }

                if (Math.Abs(m_scrollLastUpdatePosX - m_scrollPosX) >= 1)
                {
                    m_scrollLastUpdatePosX = m_scrollPosX;
                    m_redrawNeeded = true;
                }
            }
            else if (m_scrollPosX != 0)
            {
                m_scrollLastUpdatePosX = 0;
                m_scrollPosX = 0;
                m_redrawNeeded = true;
            }
        }

        /// <summary>
        /// Updates the text.
        /// </summary>
        /// <param name="ms">Time since the last time Update was called</param>
        public void Update(float ms, SpriteBatch spriteBatch)
        {
            GraphicsDevice graphicsDevice = spriteBatch.GraphicsDevice;
            bool wasScrollingContent = ScrollContent;

            // During the first update ScrollContent is forced off, so the scroll does not advance
            // and the first render treats the text as not scrollable. Restoring it at the end sets
            // m_redrawNeeded again when it had been on.
            if (!m_firstUpdatePerformed)
            {
                ScrollContent = false;
            }

            //Check RenderTarget size
            CheckAndUpdateRenderTarget(graphicsDevice);

            //Check update scrolling
            CheckAndUpdateScrolling(ms);

            if (RenderTarget != null && m_redrawNeeded)
            {
                //Draw to RenderTarget
                graphicsDevice.SetRenderTarget(RenderTarget);
                graphicsDevice.Clear(RENDER_TARGET_BACKGROUND);

                spriteBatch.Begin();
                // Centres the font's line height vertically within the target; Draw undoes the
                // same offset.
                Vector2 position = new Vector2(0, RenderTarget.Height * 0.5f - m_fontHeight * 0.5f);
                DrawInner(spriteBatch, position);
                spriteBatch.End();
            }
            // Cleared even without a target, because the direct path in Draw redraws on every call
            // anyway.
            m_redrawNeeded = false;

            if (CursorCharacher != 0)
            {
                // The timer carries over any overshoot, so the blink rate does not drift with
                // frame time.
                m_cursorCharacterTimer -= ms;
                if (m_cursorCharacterTimer < 0)
                {
                    m_cursorCharacterTimer += CURSOR_CHARACTER_BLINK_INTERVAL;
                    m_cursorCharacterVisible = !m_cursorCharacterVisible;
                    m_redrawNeeded = true;
                }
            }

            if (!m_firstUpdatePerformed)
            {
                ScrollContent = wasScrollingContent;
                m_firstUpdatePerformed = true;
            }
        }
        #endregion

        #region DrawInner
        private float m_mainAlignmentAdjustment = 0.0f;

        private void DrawInner(SpriteBatch spriteBatch, Vector2 position)
        {
            //Start alignment
            position.X += GetAlignmentOffset();

            //Scroll if enabled
            position.X += m_scrollPosX;
            // Set by DrawInnerParts for right-aligned truncated text; subtracting it shifts the
            // text right to close the gap before the dots.
            position.X -= m_mainAlignmentAdjustment;

            DrawInnerParts(spriteBatch, position);

            // While scrolled, a second copy is drawn after the text and separator, so the loop has
            // no gap. DrawInnerParts reads m_scrollPosX when deciding whether to truncate, so the
            // copy is drawn as unscrolled and the value is restored afterwards.
            if (m_scrollPosX != 0)
            {
                position.X += m_resultSize.X;
                if (m_loopSeparator != null)
                {
                    m_loopSeparator.DrawInnerParts(spriteBatch, position);
                    position.X += m_loopSeparator.ResultSize.X;
                }

                //Backup previous scroll settings
                float scrollPosXCopy = m_scrollPosX;
                m_scrollPosX = 0;

                //Actually draw
                DrawInnerParts(spriteBatch, position);

                //Restore previous scroll settings
                m_scrollPosX = scrollPosXCopy;
            }
        }

        /// <summary>
        /// Returns the x offset of the text start relative to the MaxWidth box, counting the cursor
        /// width when it decides overflow. Left example: MaxWidth 100, text 140 and cursor 8 give
        /// -40 and then -8, for -48, so the end of the text and the cursor stay visible. Right
        /// example: the same sizes give -40 + 48 - 8 = 0, so the start of the text is shown.
        /// </summary>
        private float GetAlignmentOffset()
        {
            bool overFlowing = false;
            float alignmentPosX = 0;
            switch (TextAlign)
            {
                case Align.Left:
                    alignmentPosX = 0;
                    if (PushOffsetText && MaxWidth > 0 && ResultSize.X + m_cursorCharacterWidth > MaxWidth)
                    {
                        overFlowing = true;
                        alignmentPosX -= ResultSize.X - MaxWidth;
                    }
                    break;
                case Align.Center:
                    // Without a width limit there is no box to centre in, so the offset stays 0.
                    if (MaxWidth > 0)
                    {
                        alignmentPosX = MaxWidth * 0.5f - ResultSize.X * 0.5f;
                        if (ResultSize.X + m_cursorCharacterWidth > MaxWidth)
                        {
                            overFlowing = true;
                            alignmentPosX += (ResultSize.X + m_cursorCharacterWidth - MaxWidth) * 0.5f;
                        }
                    }
                    break;
                case Align.Right:
                    if (PushOffsetText && MaxWidth > 0)
                    {
                        alignmentPosX = MaxWidth - ResultSize.X;
                        if (ResultSize.X + m_cursorCharacterWidth > MaxWidth)
                        {
                            overFlowing = true;
                            alignmentPosX += ResultSize.X + m_cursorCharacterWidth - MaxWidth;
                        }
                    }
                    break;
            }
            if (overFlowing && m_cursorCharacterWidth > 0)
            {
                alignmentPosX -= m_cursorCharacterWidth;
            }
            return alignmentPosX;
        }

        private void DrawInnerParts(SpriteBatch spriteBatch, Vector2 position)
        {
            // The budget is MaxWidth minus the dots width, and then minus the alignment offset.
            // Truncation only applies when dots are enabled, the width is limited and overflowing,
            // and the text is neither scrollable nor scrolled.
            float widthLeft = this.MaxWidth - (ShowEndDotsOnLimitedText ? m_dotdotWidth : 0);
            Color fontColorTemp = this.BaseFontColor;
            Vector2 substrResultSize = Vector2.Zero;
            String substr = "";
            bool limitText = ShowEndDotsOnLimitedText && !ContentIsScrollable && MaxWidth > 0 && m_resultSize.X > MaxWidth && m_scrollPosX == 0;

            //Remove currently applied alignment
            //Ugly, but does the trick
            widthLeft -= GetAlignmentOffset();

            //Draw parts
            for (int p = 0; p < m_parts.Length; p++)
            {
                TextInfoPart part = m_parts[p];
                // A Transparent part colour falls back to BaseFontColor at draw time.
                fontColorTemp = (part.Color == Color.Transparent) ? BaseFontColor : part.Color;
                if (part.GetDrawableContentFromLimit(limitText, widthLeft, Font, out substr, out substrResultSize))
                {
                    Constants.DrawString(spriteBatch, Font, substr, position, fontColorTemp);
                    if (part.TextIcon != null)
                    {
                        part.TextIcon.Draw(spriteBatch, position + part.Size * 0.5f);
                    }
                    position.X += substrResultSize.X;
                    widthLeft -= substrResultSize.X;
                }

                if (limitText)
                {
                    // Truncation ends once the remaining budget is no wider than the dots, or at
                    // the last part, and the dots are drawn right after what was drawn.
                    if (widthLeft <= m_dotdotWidth || p + 1 == m_parts.Length)
                    {
                        //Missing characters here, align accordingly
                        if (m_mainAlignmentAdjustment == 0 && TextAlign == Align.Right && PushOffsetText)
                        {
                            // This equals minus widthLeft. Because 0 marks it as unset, it is
                            // computed only once until a setter or SetText clears it. Example: a
                            // widthLeft of 6 makes DrawInner shift the text 6 px right.
                            m_mainAlignmentAdjustment = (m_dotdotWidth - widthLeft) - m_dotdotWidth;
                        }

                        // The dots take the part's own colour, or light blue when the part uses
                        // the base colour.
                        fontColorTemp = (part.Color == Color.Transparent) ? END_DOT_DOT_COLOR : part.Color;
                        Constants.DrawString(spriteBatch, Font, END_DOT_DOT, position, fontColorTemp);
                        break;
                    }
                }

                // The cursor follows the last part only while it is in its visible blink phase.
                if (CursorCharacher != 0 && p + 1 == m_parts.Length && m_cursorCharacterVisible)
                {
                    Constants.DrawString(spriteBatch, Font, CursorCharacher.ToString(), position, fontColorTemp);
                    break;
                }
            }

            // With no parts, the cursor is drawn at the start position.
            if (m_parts.Length == 0 && CursorCharacher != 0 && m_cursorCharacterVisible)
            {
                Constants.DrawString(spriteBatch, Font, CursorCharacher.ToString(), position, fontColorTemp);
            }
        }
        #endregion
        #region Draw
        /// <summary>
        /// The given position is the top of the text line. With a target, the crop is MaxWidth wide
        /// and the y offset from Update's vertical centring is undone. Without one, the parts are
        /// drawn directly every call.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Vector2 position)
        {
            if (RenderTarget != null)
            {
                if (!RenderTarget.IsDisposed)
                {
                    Rectangle crop = new Rectangle(0, 0, this.MaxWidth, RenderTarget.Height);
                    position.Y -= RenderTarget.Height * 0.5f - m_fontHeight * 0.5f;
                    spriteBatch.Draw(RenderTarget, position, crop, Color.White);
                }
            }
            else
            {
                DrawInner(spriteBatch, position);
            }
        }
        #endregion
    }
    #endregion
}
