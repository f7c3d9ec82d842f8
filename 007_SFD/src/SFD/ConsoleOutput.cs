/*
 * Collects timestamped messages from any thread, echoes them to the process console, and draws the
 * newest as coloured lines over the game while visible. ShowMessage adds each message, under a
 * lock, to a capped history and to an incoming list. Update, called from the game loop, moves the
 * incoming messages into the list that Draw walks, trimmed to the same cap. Load only supplies the
 * game, whose back buffer width sizes the drawn background.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD
{
    /// <summary>
    /// The console (F11): keeps the latest messages and draws them over the game
    /// </summary>
    public static class ConsoleOutput
    {
        /// <summary>
        /// Cap for both the history and the drawn list; the oldest entries are dropped first.
        /// </summary>
        private const int MAX_MESSAGES = 40;
        private const float LINE_HEIGHT = 12f;

        /// <summary>
        /// Guards m_messages and m_incomingMessages, which ShowMessage may reach from other
        /// threads.
        /// </summary>
        private static object m_messagesLock = new object();
        private static List<KeyValuePair<ConsoleOutputType, string>> m_messages = new List<KeyValuePair<ConsoleOutputType, string>>();
        /// <summary>
        /// Messages not yet handed over to the drawn list; Update empties it.
        /// </summary>
        private static List<KeyValuePair<ConsoleOutputType, string>> m_incomingMessages = new List<KeyValuePair<ConsoleOutputType, string>>();
        private static List<KeyValuePair<ConsoleOutputType, string>> m_drawMessages = new List<KeyValuePair<ConsoleOutputType, string>>();
        private static Game m_game = null;

        public static bool IsVisible { get; private set; }

        public static void Load(Game game)
        {
            m_game = game;
        }

        public static void Show()
        {
            IsVisible = true;
        }

        public static void Hide()
        {
            IsVisible = false;
        }

        public static void ShowMessage(ConsoleOutputType type, string message)
        {
            // Each line holds the time of day, the type's name in brackets and the message. The
            // same text goes to the process console and to both lists.
            string line = String.Format("{0:HH:mm:ss} [{1}] {2}", DateTime.Now, type, message);
            Console.WriteLine(line);
            lock (m_messagesLock)
            {
                m_messages.Add(new KeyValuePair<ConsoleOutputType, string>(type, line));
                // Only one entry is added per call, so removing one entry keeps the history at
                // MAX_MESSAGES.
                if (m_messages.Count > MAX_MESSAGES) { m_messages.RemoveAt(0); }
                m_incomingMessages.Add(new KeyValuePair<ConsoleOutputType, string>(type, line));
            }
        }

        public static string GetLatestMessages()
        {
            StringBuilder sb = new StringBuilder();
            // Returns the whole history as one text, under a heading line, with CRLF line ends.
            sb.Append("Latest console messages:\r\n");
            lock (m_messagesLock)
            {
                foreach (KeyValuePair<ConsoleOutputType, string> message in m_messages)
                {
                    sb.Append(message.Value);
                    sb.Append("\r\n");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Moves the messages shown since the last update (from any thread) to the drawn list
        /// </summary>
        public static void Update(double elapsedTotalTime)
        {
            lock (m_messagesLock)
            {
                m_drawMessages.AddRange(m_incomingMessages);
                m_incomingMessages.Clear();
            }
            // Several messages can arrive between updates, so the whole excess is removed from the
            // front at once. For example, with 40 drawn and 3 new, the first 3 go.
            if (m_drawMessages.Count > MAX_MESSAGES) { m_drawMessages.RemoveRange(0, m_drawMessages.Count - MAX_MESSAGES); }
        }

        public static void Draw(SpriteBatch spriteBatch)
        {
            if (!IsVisible || Constants.FontSimple == null) { return; }

            // Without a game or graphics device the width falls back to 1024.
            int width = (m_game != null && m_game.GraphicsDevice != null) ? m_game.GraphicsDevice.PresentationParameters.BackBufferWidth : 1024;
            // The background is always as high as a full list, 12 × 40 + 8 = 488 pixels, however
            // few messages there are.
            int height = (int)(LINE_HEIGHT * MAX_MESSAGES) + 8;
            if (Constants.WhitePixel != null)
            {
                // Black at alpha 180 of 255 darkens the game behind the text.
                spriteBatch.Draw(Constants.WhitePixel, new Rectangle(0, 0, width, height), new Color(0, 0, 0, 180));
            }

            Vector2 position = new Vector2(4f, 4f);
            foreach (KeyValuePair<ConsoleOutputType, string> message in m_drawMessages)
            {
                // Lines run top to bottom in arrival order, starting 4 pixels in and spaced 12
                // pixels apart.
                Constants.DrawString(spriteBatch, Constants.FontSimple, message.Value, position, GetColor(message.Key));
                position.Y += LINE_HEIGHT;
            }
        }

        private static Color GetColor(ConsoleOutputType type)
        {
            switch (type)
            {
                case ConsoleOutputType.Error: return Color.Red;
                case ConsoleOutputType.Warning: return Color.Yellow;
                case ConsoleOutputType.Loading: return Color.LightBlue;
                case ConsoleOutputType.GameStatus: return Color.LightGreen;
                case ConsoleOutputType.PlayerAction: return Color.Orange;
                // Information, Script and TextureLookup messages are drawn white.
                default: return Color.White;
            }
        }
    }
}
