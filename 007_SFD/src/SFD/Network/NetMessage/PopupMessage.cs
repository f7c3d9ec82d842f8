/*
 * Sends a text message with a display color to a user. Only the message text and the red, green
 * and blue bytes are written, in that order, and Read takes them back the same way.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace SFD
{
    public static partial class NetMessage
    {
        /// <summary>
        ///  Send an important message to a user telling him about important stuff
        /// </summary>
        public static class PopupMessage
        {
            /// <summary>
            /// ReliableOrdered, so popups arrive once and in send order.
            /// </summary>
            public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.ReliableOrdered, 30);

            public struct Data
            {
                public string Message;
                public Color Color;

                public Data(string msg)
                {
                    this.Message = msg;
                    // With no color given, the popup is white.
                    this.Color = Color.White;
                }

                public Data(string msg, Color c)
                {
                    this.Message = msg;
                    this.Color = c;
                }
            }

            public static Data Read(NetIncomingMessage netIncomingMessage)
            {
                Data data = new Data();
                data.Message = netIncomingMessage.ReadString();
                byte r = netIncomingMessage.ReadByte();
                byte g = netIncomingMessage.ReadByte();
                byte b = netIncomingMessage.ReadByte();
                // Alpha is never sent. XNA's three-int Color constructor sets alpha to 255, so a
                // translucent color arrives opaque.
                data.Color = new Color((int)r, (int)g, (int)b);
                return data;
            }

            public static NetOutgoingMessage Write(ref Data messageToWrite, NetOutgoingMessage netOutgoingMessage)
            {
                WriteDataType(MessageType.PopupMessage, netOutgoingMessage);
                
                netOutgoingMessage.Write(messageToWrite.Message);
                // Each channel is one byte, matching the three ReadByte calls.
                netOutgoingMessage.Write(messageToWrite.Color.R);
                netOutgoingMessage.Write(messageToWrite.Color.G);
                netOutgoingMessage.Write(messageToWrite.Color.B);

                return netOutgoingMessage;
            }
        }
    }
}
