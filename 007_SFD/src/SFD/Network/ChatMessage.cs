using Microsoft.Xna.Framework;

namespace SFD
{
    /// <summary>
    /// Shows a message in the local chat
    /// </summary>
    public static class ChatMessage
    {
        public static void Show(string message, Color color, string senderName = "", bool isMetaText = false)
        {
            GameChat.AddMessage(isMetaText ? message : TextMeta.EscapeText(message), color);
        }
    }
}
