using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Threading;

namespace SFD.MenuControls
{
    /// <summary>
    /// Wraps a lazily created SFD.TextInfo and copies this label's settings onto it whenever a
    /// setting changes and on every Draw. The static counters track how many labels exist across
    /// threads.
    /// </summary>
    public class Label
    {
        /// <summary>
        /// Updated only through Interlocked, because the finalizer runs on the finalizer thread.
        /// LabelInstances equals LabelInstancesCreated minus LabelInstancesDisposed.
        /// </summary>
        public static int LabelInstances;
        public static int LabelInstancesCreated;
        public static int LabelInstancesDisposed;

        /// <summary>
        /// Gets the metadata for the label's text display.
        /// </summary>
        public TextInfo TextInfo
        {
            get
            {
                // The first read creates the TextInfo, so this getter never returns null.
                this.CheckTextInfoData();
                return m_textInfo;
            }
        }
        /// <summary>
        /// Gets the width of the text to be displayed in pixels. If only width is required, this instance's 
        /// InnerText can be checked against Font's EllipseString for measurement.
        /// </summary>
        public int Width 
        {
            get
            {
                return m_width;
            }
            set
            {
                // Settings are only resynced when the value actually changes. Setting the same
                // width again costs nothing.
                if (m_width != value)
                {
                    m_width = value;
                    this.CheckTextInfoData();
                }
            }
        }

        /// <summary>
        /// Gets the full, non-parsed text to be displayed.
        /// </summary>
        public string Text { get; protected set; }
        /// <summary>
        /// Gets or sets the alignment of the text.
        /// </summary>
        public Align TextAlign 
        {
            get
            {
                return m_textAlign;
            }
            set
            {
                if (m_textAlign != value)
                {
                    m_textAlign = value;
                    this.CheckTextInfoData();
                }
            }
        }
        /// <summary>
        /// Gets or sets whether or not the text should be displayed as a looping, scrolling text
        /// </summary>
        public bool ScrollingText { get; protected set; }
        /// <summary>
        /// Gets or sets whether or not the label should push the text along with offsetting drawing
        /// </summary>
        public bool PushOffsetText { get; set; }
        /// <summary>
        /// Gets or sets whether or not the trancuated text must be able to show ... as end character on trancuated text
        /// </summary>
        public bool ShowEndDotsOnLimitedText { get; set; }
        /// <summary>
        /// Gets or sets the character that is to be added at the end of the text. Set to '\0' to disable.
        /// </summary>
        public char CursorCharacter { get; set; }
        /// <summary>
        /// Gets or sets the color of the output text.
        /// </summary>
        public Color Color 
        {
            get
            {
                return m_color;
            }
            set
            {
                if (m_color != value)
                {
                    m_color = value;
                    this.CheckTextInfoData();
                }
            }
        }

        public const int HEIGHT = 32;
        const int FONT_Y_OFFSET = 2;
        const int SCROLL_INTERVAL = 250;

        Color m_color = Color.White;

        TextInfo m_textInfo;

        int m_width;
        Align m_textAlign;

        public bool ShowLast;

        protected SpriteFont Font;

        public Label(string text, Color color) : this(text, SFD.Constants.Font1, color, false)
        {
        }

        public Label(string text)
            : this(text, SFD.Constants.Font1, Color.White, false)
        {
        }

        public Label(string text, SpriteFont font, Color color, bool scrollingText)
        {
            this.Text = text;
            this.Font = font;
            // Font must already be assigned here. The Color, Width and TextAlign setters can call
            // CheckTextInfoData, which builds the TextInfo from this.Font.
            this.Color = color;
            this.ScrollingText = scrollingText;
            this.CursorCharacter = '\0';
            this.ShowEndDotsOnLimitedText = true;
            this.PushOffsetText = false;

            // By default the width equals the measured pixel width of the text, so a new label
            // fits its text exactly until Width is changed.
            this.Width = (int)SFD.Constants.MeasureString(font, text).X;

            this.TextAlign = Align.Left;

            this.textToDraw = this.Text;

            Interlocked.Increment(ref LabelInstances);
            Interlocked.Increment(ref LabelInstancesCreated);
        }

        ~Label()
        {
            // The TextInfo is queued on GameSFD.TextInfoToDispose rather than released here, since
            // this code runs on the finalizer thread.
            if (m_textInfo != null)
            {
                SFD.GameSFD.TextInfoToDispose.Enqueue(m_textInfo);
            }

            Interlocked.Decrement(ref LabelInstances);
            Interlocked.Increment(ref LabelInstancesDisposed);
        }

        public void SetText(string text)
        {
            // Identical text returns early and skips re-parsing.
            if (this.Text == text) {  return; }

            this.Text = text;
            this.textToDraw = this.Text;

            // CheckTextInfoData must run first because UpdateTextInfoText dereferences m_textInfo.
            // When it has just created the TextInfo, the text is pushed twice.
            this.CheckTextInfoData();
            this.UpdateTextInfoText();
        }

        public void ForceLabelReset()
        {
            m_textInfo.ForceRedraw();
        }

        private void UpdateTextInfoText()
        {
            // Only the escaped copy is parsed into TextMeta. Text itself keeps the original
            // string.
            string escapedText = SFD.TextMeta.EscapeText(this.Text);
            SFD.TextMeta textMeta = new SFD.TextMeta(escapedText);
            m_textInfo.SetText(textMeta);
        }

        /// <summary>
        /// Creates the TextInfo on first use, then always pushes every label setting onto it.
        /// Changes to properties without change-checking setters, such as PushOffsetText, reach the
        /// TextInfo on the next call.
        /// </summary>
        private void CheckTextInfoData()
        {
            if (m_textInfo == null)
            {
                m_textInfo = new SFD.TextInfo(this.Font);
                m_textInfo.ScrollDisabledBehavior = SFD.TextInfo.ScrollDisabledBehaviorType.ResetText;
                this.UpdateTextInfoText();
            }

            m_textInfo.MaxWidth = this.Width;
            switch (this.TextAlign)
            {
                case Align.Left:
                    m_textInfo.TextAlign = SFD.TextInfo.Align.Left; break;
                case Align.Center:
                    m_textInfo.TextAlign = SFD.TextInfo.Align.Center; break;
                case Align.Right:
                    m_textInfo.TextAlign = SFD.TextInfo.Align.Right; break;
            }
            m_textInfo.ScrollContent = this.ScrollingText;
            m_textInfo.ShowEndDotsOnLimitedText = this.ShowEndDotsOnLimitedText;
            m_textInfo.CursorCharacher = this.CursorCharacter;
            m_textInfo.BaseFontColor = this.Color;
            m_textInfo.PushOffsetText = this.PushOffsetText;

            // The default " | " separator is applied only while scrolling and only if no separator
            // is set yet, so an existing separator is kept.
            if (m_textInfo.ScrollContent && m_textInfo.LoopSeparatorText == "") { m_textInfo.SetLoopSeparator(new SFD.TextMeta(" | ")); }
        }

        /// <summary>
        /// Changes the ScrollingText property of this instance of Label.
        /// </summary>
        /// <param name="value"></param>
        public void SetScrollingText(bool value)
        {
            // Resets the scroll state; the drawTimer restart value is SCROLL_INTERVAL, 250.
            // CheckTextInfoData then passes the new ScrollContent value to the TextInfo.
            this.ScrollingText = value;
            if (this.ScrollingText) { this.textToDraw = ""; }
            this.startChar = 0;
            this.drawTimer = Label.SCROLL_INTERVAL;

            this.CheckTextInfoData();
        }

        /// <summary>
        /// Tests if the supplied text can be supported by the current font.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public bool TestText(string text)
        {
            // The font support result comes back through the out parameter of MeasureString. Any
            // exception while measuring counts as unsupported.
            try
            {
                bool result = false;
                SFD.Constants.MeasureString(this.Font, text, out result);
                return result;
            }
            catch
            {
                return false;
            }
        }

        int startChar = 0;
        float drawTimer = 0;
        string textToDraw;

        public void Draw(SpriteBatch batch, float elapsed, Vector2 position)
        {
            this.CheckTextInfoData();

            // The position is an anchor point. For example, with Width 200 and Center alignment at
            // x = 400, drawing starts at x = 300; with Right alignment it starts at x = 200.
            switch (this.TextAlign)
            {
                case Align.Center:
                    position.X -= (this.Width * 0.5f);
                    break;

                case Align.Right:
                    position.X -= this.Width;
                    break;
            }

            m_textInfo.Draw(batch, position);
            // The TextInfo is queued on GameSFD.TextInfoToUpdate instead of being updated inside
            // Draw. It is queued again on every frame where an update is still required.
            if (m_textInfo.CheckUpdateRequired())
            {             
                SFD.GameSFD.TextInfoToUpdate.Enqueue(m_textInfo);
            }
        }

        /// <summary>
        /// Measures the whole Text, ignoring Width, truncation and scrolling.
        /// </summary>
        public int GetTextLength()
        {
            return (int)SFD.Constants.MeasureString(this.Font, this.Text).X;
        }
    }
}
