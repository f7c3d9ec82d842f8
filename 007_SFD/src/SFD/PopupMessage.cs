/*
 * Holds one popup line of text and its color, set from any thread under a lock and drawn centered
 * near the top of the screen. SetText stores the text (null becomes empty) and the color together;
 * Draw copies the text under the same lock, then skips drawing while hidden, empty or without a
 * font. SetText does not touch Visible, so callers show the message separately; ClearAndHide
 * resets the text, the color and the visibility.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD
{
    /// <summary>
    /// The message a map shows at the top of the screen (ShowPopupMessage)
    /// </summary>
    public static class PopupMessage
    {
        private static object m_textLock = new object();
        private static string m_text = "";

        public static bool Visible { get; set; }
        public static Color Color { get; private set; }

        static PopupMessage()
        {
            Color = Color.White;
        }

        public static void SetText(string text, Color color)
        {
            lock (m_textLock)
            {
                m_text = text ?? "";
                Color = color;
            }
        }

        public static void ClearAndHide()
        {
            SetText("", Color.White);
            Visible = false;
        }

        public static void Draw(SpriteBatch spriteBatch)
        {
            string text;
            lock (m_textLock)
            {
                text = m_text;
            }
            if (!Visible || string.IsNullOrEmpty(text) || Constants.Font1 == null)
            {
                return;
            }
            Vector2 size = Constants.MeasureString(Constants.Font1, text);
            Constants.DrawString(spriteBatch, Constants.Font1, text, new Vector2((float)Math.Floor((GameSFD.WIDTH - size.X) * 0.5f), 48f), Color);
        }
    }
}
