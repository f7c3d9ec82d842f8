/*
 * Keeps up to eight recent on-screen notices and echoes each one to the console as it is added.
 * Show appends a message with six seconds to live and drops the oldest once the cap is passed.
 * Update counts every message down by the elapsed milliseconds and removes expired ones. Draw
 * lists the rest downward from the corner and fades each one during its last second. All three
 * work on one list under a shared lock, so calls from different threads do not interleave on it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD
{
    /// <summary>
    /// Short messages (errors, warnings, information) stacked at the top of the screen for a few seconds.
    /// </summary>
    public static class MessageStack
    {
        private const int MAX_MESSAGES = 8;
        /// <summary>
        /// Milliseconds, the same unit Update subtracts.
        /// </summary>
        private const double SHOW_TIME = 6000.0;
        private const double FADE_TIME = 1000.0;

        private class Message
        {
            public string Text;
            public MessageStackType Type;
            public double TimeLeft;
        }

        private static object m_lock = new object();
        private static List<Message> m_messages = new List<Message>();

        public static void Initialize()
        {
            lock (m_lock)
            {
                m_messages.Clear();
            }
        }

        public static void Show(string text, MessageStackType type)
        {
            // Error and Warning map to the console types of the same name, and Information goes to
            // the console as Information.
            ConsoleOutput.ShowMessage(type == MessageStackType.Error ? ConsoleOutputType.Error : (type == MessageStackType.Warning ? ConsoleOutputType.Warning : ConsoleOutputType.Information), text);
            lock (m_lock)
            {
                Message message = new Message();
                message.Text = text;
                message.Type = type;
                message.TimeLeft = SHOW_TIME;
                m_messages.Add(message);
                // When a ninth message arrives, index 0, the oldest, is removed.
                if (m_messages.Count > MAX_MESSAGES)
                {
                    m_messages.RemoveAt(0);
                }
            }
        }

        public static void Update(double ms)
        {
            lock (m_lock)
            {
                // Iterates backwards so that RemoveAt never shifts an entry not yet visited.
                for (int i = m_messages.Count - 1; i >= 0; i--)
                {
                    m_messages[i].TimeLeft -= ms;
                    if (m_messages[i].TimeLeft <= 0.0)
                    {
                        m_messages.RemoveAt(i);
                    }
                }
            }
        }

        public static void Draw(SpriteBatch spriteBatch)
        {
            SpriteFont font = Constants.Font1;
            if (font == null)
            {
                return;
            }
            lock (m_lock)
            {
                Vector2 position = new Vector2(8f, 8f);
                foreach (Message message in m_messages)
                {
                    Color color = message.Type == MessageStackType.Error ? Constants.COLORS.RED : (message.Type == MessageStackType.Warning ? Constants.COLORS.YELLOW : Color.White);
                    // Opacity stays at 1 until less than FADE_TIME remains. With 400 ms left alpha
                    // is 0.4, and each message sits 16 pixels below the one before it.
                    float alpha = (float)Math.Min(1.0, message.TimeLeft / FADE_TIME);
                    Constants.DrawString(spriteBatch, font, message.Text, position, color * alpha);
                    position.Y += 16f;
                }
            }
        }
    }
}
