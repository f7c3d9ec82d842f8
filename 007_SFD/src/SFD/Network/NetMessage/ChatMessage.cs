/*
 * Carries one chat line between peers. Data holds the text, colour, sender and flags. Write
 * serialises them after a message type tag, and Read parses the same fields in the same order, so
 * the two methods must change together.
 */
using Microsoft.Xna.Framework;
using Lidgren.Network;

namespace SFD
{
    public static partial class NetMessage
    {
        public static class ChatMessage
        {
            /// <summary>
            /// Sent reliable and ordered on channel 30, so chat lines arrive once and in the order
            /// they were sent.
            /// </summary>
            public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.ReliableOrdered, 30);
            public struct Data
            {
                public string Message;
                public Color Color;
                public string SenderName;
                public bool IsMetaText;
                public int UserIdentifier;                

                /// <summary>
                /// The shorter constructors fill the remaining fields with defaults: white text, an
                /// empty sender name, not meta text, and -1 as the user identifier.
                /// </summary>
                public Data(string msg)
                {
                    Message = msg;
                    Color = Color.White;
                    SenderName = "";
                    IsMetaText = false;
                    UserIdentifier = -1;
                }

                public Data(string msg, Color c)
                {
                    Message = msg;
                    Color = c;
                    SenderName = "";
                    IsMetaText = false;
                    UserIdentifier = -1;
                }

                public Data(string msg, Color c, string name, bool isMetaText, int userIdentifier)
                {
                    Message = msg;
                    Color = c;
                    SenderName = name;
                    IsMetaText = isMetaText;
                    UserIdentifier = userIdentifier;
                }
            }

            /// <summary>
            /// Does not read the type tag that Write puts first, so the caller must consume the tag
            /// before calling this.
            /// </summary>
            public static Data Read(NetIncomingMessage netIncomingMessage)
            {
                Data dataToReadTo = new Data();
                // Field order here must match Write exactly: user identifier, text, three colour
                // bytes, sender name, meta flag.
                dataToReadTo.UserIdentifier = netIncomingMessage.ReadInt32();
                dataToReadTo.Message = netIncomingMessage.ReadString();
                byte red = netIncomingMessage.ReadByte();
                byte green = netIncomingMessage.ReadByte();
                byte blue = netIncomingMessage.ReadByte();
                dataToReadTo.Color = new Color(red, green, blue);
                dataToReadTo.SenderName = netIncomingMessage.ReadString();
                dataToReadTo.IsMetaText = netIncomingMessage.ReadBoolean();
                return dataToReadTo;
            }
            public static NetOutgoingMessage Write(ref Data messageToWrite, NetOutgoingMessage netOutgoingMessage)
            {
                NetMessage.WriteDataType(MessageType.ChatMessage, netOutgoingMessage);
                netOutgoingMessage.Write(messageToWrite.UserIdentifier);
                netOutgoingMessage.Write(messageToWrite.Message);
                // Colour goes out as three single bytes, red then green then blue; no alpha is
                // sent, so Read rebuilds an opaque colour.
                netOutgoingMessage.Write(messageToWrite.Color.R);
                netOutgoingMessage.Write(messageToWrite.Color.G);
                netOutgoingMessage.Write(messageToWrite.Color.B);
                netOutgoingMessage.Write(messageToWrite.SenderName);
                netOutgoingMessage.Write(messageToWrite.IsMetaText);
                return netOutgoingMessage;
            }
        }
    }
}
