/*
 * Holds the chat lines, the line being typed and whether typing is active, all as shared static
 * state. AddMessage appends a colored line with ten seconds to show and trims the history to 100
 * lines. Update counts each line down, and Draw shows up to eight lines ending at the scroll
 * offset, hiding expired ones unless the user is in the lobby or typing. KeyPress turns key
 * presses into input, and Enter raises EnterMessageEvent with the trimmed text. In the lobby,
 * typing stays active after a message is sent, and Escape does not close it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SFD
{
    /// <summary>
    /// The chat: the latest messages shown over the game or in the lobby, and the line the local user types
    /// </summary>
    public static class GameChat
    {
        public delegate void EnterMessage(string message);
        /// <summary>
        /// Subscribers receive the trimmed, non-empty line sent with Enter. Nothing is raised for
        /// blank input.
        /// </summary>
        public static event EnterMessage EnterMessageEvent;

        private class ChatLine
        {
            public string Text;
            public Color Color;
            /// <summary>
            /// Milliseconds left before the line hides outside the lobby and typing. It goes
            /// negative, because Update keeps subtracting.
            /// </summary>
            public float TimeLeft;
        }

        /// <summary>
        /// Oldest lines are removed beyond this count, so scrolling can reach at most 92 lines back
        /// from the newest.
        /// </summary>
        private const int MAX_LINES = 100;
        private const int VISIBLE_LINES = 8;
        private const int MAX_INPUT_LENGTH = 120;
        private const float LINE_SHOW_TIME = 10000f;

        /// <summary>
        /// Guards m_lines for AddMessage, ClearChat, ShowAllTexts, Scroll, Update and Draw.
        /// </summary>
        private static readonly object m_lock = new object();
        private static List<ChatLine> m_lines = new List<ChatLine>();
        /// <summary>
        /// How many lines back from the newest the drawn window ends; 0 shows the latest line.
        /// </summary>
        private static int m_scroll = 0;
        private static bool m_inLobby = false;
        /// <summary>
        /// Replaced by PositionElements, which Initialize calls.
        /// </summary>
        private static Vector2 m_position = new Vector2(10f, 300f);

        public static string CurrentInput { get; private set; } = "";
        public static bool ChatActive { get; private set; }

        /// <summary>
        /// Clears the lines and the input and resets the draw position. ChatActive and the lobby
        /// flag keep their current values.
        /// </summary>
        public static void Initialize()
        {
            ClearChat();
            ResetCurrentInput();
            PositionElements();
        }

        public static void InitializeKeys()
        {
            ChatActive = false;
        }

        public static void PositionElements()
        {
            m_position = new Vector2(10f, 568f);
        }

        /// <summary>
        /// Entering the lobby opens typing, and leaving it closes typing.
        /// </summary>
        public static void InLobby(bool inLobby)
        {
            m_inLobby = inLobby;
            ChatActive = inLobby;
        }

        #region Messages
        /// <summary>
        /// Text is stored as given, as meta text. ChatMessage.Show escapes plain text before
        /// calling this unless isMetaText is set.
        /// </summary>
        internal static void AddMessage(string text, Color color)
        {
            lock (m_lock)
            {
                m_lines.Add(new ChatLine() { Text = text, Color = color, TimeLeft = LINE_SHOW_TIME });
                if (m_lines.Count > MAX_LINES)
                {
                    m_lines.RemoveAt(0);
                }
            }
            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Chat: " + text);
        }

        public static void ClearChat()
        {
            lock (m_lock)
            {
                m_lines.Clear();
            }
        }

        /// <summary>
        /// Raises each line's remaining time to at least ms without shortening longer ones. For
        /// example, with ms 5000 a line with 1200 left goes to 5000, while one with 8000 keeps
        /// 8000.
        /// </summary>
        public static void ShowAllTexts(int ms)
        {
            lock (m_lock)
            {
                foreach (ChatLine line in m_lines)
                {
                    line.TimeLeft = Math.Max(line.TimeLeft, ms);
                }
            }
        }

        /// <summary>
        /// Clamps the offset to the range 0 to Count minus 8. With 20 lines the maximum is 12. With
        /// 8 or fewer lines the upper bound is zero or negative, so the offset becomes 0.
        /// </summary>
        public static void Scroll(int value)
        {
            lock (m_lock)
            {
                m_scroll = Math.Max(0, Math.Min(m_lines.Count - VISIBLE_LINES, m_scroll + value));
            }
        }

        public static void ResetScroll()
        {
            m_scroll = 0;
        }
        #endregion

        #region Meta text
        /// <summary>
        /// Builds a team color tag, the escaped sender name, the '[#]: ' separator and the escaped
        /// message. Only the name and the message pass through TextMeta.EscapeText.
        /// </summary>
        public static string ConstructMetaTextChatMessage(string message, string senderName, TeamIcon teamIcon)
        {
            return ColorTag(Constants.COLORS.GetTeamColor(teamIcon, Constants.COLORS.TeamColorType.ChatName)) + TextMeta.EscapeText(senderName) + "[#]: " + TextMeta.EscapeText(message);
        }

        public static string ConstructMetaTextTeamChatMessage(string message, string senderName, TeamIcon teamIcon)
        {
            // Same layout, with a '(TEAM) ' prefix drawn in the team's tag color before the name
            // color begins.
            return ColorTag(Constants.COLORS.GetTeamColor(teamIcon, Constants.COLORS.TeamColorType.ChatTag)) + "(TEAM) " + ColorTag(Constants.COLORS.GetTeamColor(teamIcon, Constants.COLORS.TeamColorType.ChatName)) + TextMeta.EscapeText(senderName) + "[#]: " + TextMeta.EscapeText(message);
        }

        /// <summary>
        /// Whisper variants give the '(TO) ' or '(FROM) ' prefix a fixed color and use the team
        /// color only for the other user's name.
        /// </summary>
        public static string ConstructMetaTextWhisperToChatMessage(string message, string receiverName, TeamIcon teamIcon)
        {
            return "[#FF88FF](TO) " + ColorTag(Constants.COLORS.GetTeamColor(teamIcon, Constants.COLORS.TeamColorType.ChatName)) + TextMeta.EscapeText(receiverName) + "[#]: " + TextMeta.EscapeText(message);
        }

        public static string ConstructMetaTextWhisperFromChatMessage(string message, string senderName, TeamIcon teamIcon)
        {
            return "[#FF88FF](FROM) " + ColorTag(Constants.COLORS.GetTeamColor(teamIcon, Constants.COLORS.TeamColorType.ChatName)) + TextMeta.EscapeText(senderName) + "[#]: " + TextMeta.EscapeText(message);
        }

        /// <summary>
        /// Formats the red, green and blue bytes as hex and ignores alpha. For example, R 255, G
        /// 136, B 0 gives '[#FF8800]'.
        /// </summary>
        private static string ColorTag(Color color)
        {
            return string.Format("[#{0:X2}{1:X2}{2:X2}]", color.R, color.G, color.B);
        }
        #endregion

        #region Input
        public static void ResetCurrentInput()
        {
            CurrentInput = "";
        }

        /// <summary>
        /// In the lobby this returns false, and both typing and the input are left as they are.
        /// </summary>
        public static bool EscCancelsChat()
        {
            if (ChatActive && !m_inLobby)
            {
                ResetCurrentInput();
                ChatActive = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles a key for the chat; returns true when the chat used it
        /// </summary>
        public static bool KeyPress(Keys key)
        {
            // The first Enter only opens typing. A second Enter sends the input and, outside the
            // lobby, closes typing.
            if (key == Keys.Enter)
            {
                if (!ChatActive)
                {
                    ChatActive = true;
                    return true;
                }
                // Input is cleared even when it holds only whitespace; that case sends nothing.
                string message = CurrentInput.Trim();
                ResetCurrentInput();
                if (!m_inLobby)
                {
                    ChatActive = false;
                }
                if (message.Length > 0 && EnterMessageEvent != null)
                {
                    EnterMessageEvent(message);
                }
                return true;
            }
            // While typing is inactive, every key except Enter is reported as unused.
            if (!ChatActive)
            {
                return false;
            }
            if (key == Keys.Escape)
            {
                return EscCancelsChat();
            }
            if (key == Keys.Back)
            {
                if (CurrentInput.Length > 0)
                {
                    CurrentInput = CurrentInput.Substring(0, CurrentInput.Length - 1);
                }
                return true;
            }
            // Shift is read from the live keyboard state at the moment of the key press.
            char c = KeyToChar(key, Keyboard.GetState().IsKeyDown(Keys.LeftShift) || Keyboard.GetState().IsKeyDown(Keys.RightShift));
            // Keys with no mapping return false. Once the input holds 120 characters, further
            // printable keys are refused and also reported as unused.
            if (c != '\0' && CurrentInput.Length < MAX_INPUT_LENGTH)
            {
                CurrentInput += c;
                return true;
            }
            return false;
        }

        private static char KeyToChar(Keys key, bool shift)
        {
            if (key >= Keys.A && key <= Keys.Z)
            {
                // Keys A to Z are consecutive, so the offset from Keys.A gives the letter. For
                // example, Keys.C has offset 2 and gives 'c'.
                char c = (char)('a' + (key - Keys.A));
                return shift ? char.ToUpperInvariant(c) : c;
            }
            if (key >= Keys.D0 && key <= Keys.D9)
            {
                // Shifted digits index the symbol string by digit value, so Shift+2 gives '@' and
                // Shift+0 gives ')'.
                return shift ? ")!@#$%^&*("[key - Keys.D0] : (char)('0' + (key - Keys.D0));
            }
            if (key >= Keys.NumPad0 && key <= Keys.NumPad9)
            {
                // Numpad digits ignore shift.
                return (char)('0' + (key - Keys.NumPad0));
            }
            switch (key)
            {
                case Keys.Space: return ' ';
                case Keys.OemPeriod: return shift ? '>' : '.';
                case Keys.OemComma: return shift ? '<' : ',';
                case Keys.OemQuestion: return shift ? '?' : '/';
                case Keys.OemMinus: return shift ? '_' : '-';
                case Keys.OemPlus: return shift ? '+' : '=';
                case Keys.OemSemicolon: return shift ? ':' : ';';
                case Keys.OemQuotes: return shift ? '"' : '\'';
            }
            // A null character marks a key with no character, and KeyPress then reports the key as
            // unused.
            return '\0';
        }
        #endregion

        #region Update and draw
        public static void Update(double elapsed)
        {
            lock (m_lock)
            {
                foreach (ChatLine line in m_lines)
                {
                    // Time keeps counting below zero; Draw only compares it with 0.
                    line.TimeLeft -= (float)elapsed;
                }
            }
        }

        public static void Draw(SpriteBatch spriteBatch, float elapsed)
        {
            Draw(spriteBatch, elapsed, m_position, ChatActive);
        }

        public static void Draw(SpriteBatch spriteBatch, float elapsed, Vector2 position, bool focus)
        {
            // Falls back to Font1 when the chat font is missing, and draws nothing if both are
            // missing.
            SpriteFont font = Constants.FontInGameChat ?? Constants.Font1;
            if (font == null)
            {
                return;
            }
            float lineHeight = font.LineSpacing;
            Vector2 pos = position;
            lock (m_lock)
            {
                // The window ends m_scroll lines before the newest line and covers up to
                // VISIBLE_LINES lines. For example, with 20 lines and a scroll of 3, indices 9 to
                // 16 are drawn.
                int last = m_lines.Count - 1 - m_scroll;
                for (int i = Math.Max(0, last - VISIBLE_LINES + 1); i <= last; i++)
                {
                    ChatLine line = m_lines[i];
                    if (m_inLobby || focus || ChatActive || line.TimeLeft > 0)
                    {
                        Constants.DrawString(spriteBatch, font, new TextMeta(line.Text).EscapedText, pos, line.Color);
                    }
                    // Advances even for hidden lines, so an expired line leaves a gap. The input
                    // row then lands directly below the last window slot that exists.
                    pos.Y += lineHeight;
                }
            }
            if (ChatActive || focus)
            {
                Constants.DrawString(spriteBatch, font, "> " + CurrentInput, pos, Color.White);
            }
        }

        /// <summary>
        /// Splits a text into lines not wider than maxWidth (in pixels of the font)
        /// </summary>
        public static List<string> WrapText(string text, int maxWidth, SpriteFont font = null, bool keepWords = true)
        {
            List<string> rows = new List<string>();
            if (font == null)
            {
                font = Constants.FontInGameChat ?? Constants.Font1;
            }
            // Without text, a font or a positive width, the text is returned as a single row, with
            // null becoming an empty string.
            if (string.IsNullOrEmpty(text) || font == null || maxWidth <= 0)
            {
                rows.Add(text ?? "");
                return rows;
            }
            string current = "";
            foreach (string word in text.Split(' '))
            {
                string candidate = current.Length == 0 ? word : current + " " + word;
                // Text splits only on spaces. A word is always accepted into an empty row, so a
                // single word wider than maxWidth gets a row of its own and is kept whole.
                if (font.MeasureString(candidate).X <= maxWidth || current.Length == 0)
                {
                    current = candidate;
                }
                else
                {
                    rows.Add(current);
                    current = word;
                }
            }
            rows.Add(current);
            return rows;
        }
        #endregion
    }
}
