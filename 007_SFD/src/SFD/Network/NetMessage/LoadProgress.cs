/*
 * Reports load progress: a map name, an official-map flag and parallel arrays pairing each user
 * identifier with a loading status. Write and Read use the same field order, and Read checks the
 * pair count against the remaining message bits before allocating.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace SFD
{
    public static partial class NetMessage
    {

        /// <summary>
        ///  Load progress of the server and others
        /// </summary>
        public static class LoadProgress
        {
            /// <summary>
            /// ReliableSequenced delivers reliably but drops a message that arrives after a newer
            /// one, so only the latest progress is applied.
            /// </summary>
            public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.ReliableSequenced, 12);

            public class Data
            {
                public string MapName = "";
                public bool MapIsOfficial = false;
                /// <summary>
                /// Id of the loading client. Currently JoinToken.
                /// </summary>
                public int[] UserIdentifiers = null;
                /// <summary>
                /// Percentage(1-100%) where 0 is a failed load
                /// </summary>
                public ushort[] LoadingStatuses = null;
            }

            public static Data Read(NetIncomingMessage netIncomingMessage)
            {
                Data data = new Data();
                data.MapName = netIncomingMessage.ReadString();
                data.MapIsOfficial = netIncomingMessage.ReadBoolean();
                // Each pair takes 48 bits, a 32-bit int plus a 16-bit ushort, so a count needing
                // more than the bits left throws.
                int count = ReadCount(netIncomingMessage, 48);
                data.UserIdentifiers = new int[count];
                data.LoadingStatuses = new ushort[count];
                for (int i = 0; i < count; i++)
                {
                    data.UserIdentifiers[i] = netIncomingMessage.ReadInt32();
                    data.LoadingStatuses[i] = netIncomingMessage.ReadUInt16();
                }
                return data;
            }

            /// <summary>
            /// Same check as GameWorldInformation.ReadCount: rejects a negative count or one whose
            /// minimum size exceeds the bits left.
            /// </summary>
            private static int ReadCount(NetIncomingMessage netIncomingMessage, int minBitsPerItem)
            {
                int count = netIncomingMessage.ReadInt32();
                long remainingBits = netIncomingMessage.LengthBits - netIncomingMessage.Position;
                if (count < 0 || (long)count * minBitsPerItem > remainingBits)
                {
                    throw new NetException("Invalid item count in LoadProgress message");
                }
                return count;
            }

            public static NetOutgoingMessage Write(ref Data dataToWrite, NetOutgoingMessage netOutgoingMessage)
            {
                WriteDataType(MessageType.LoadProgress, netOutgoingMessage);
                netOutgoingMessage.Write(dataToWrite.MapName);
                netOutgoingMessage.Write(dataToWrite.MapIsOfficial);
                // The length comes from UserIdentifiers alone. LoadingStatuses must be at least as
                // long, and both arrays, null by default, must be set before calling.
                netOutgoingMessage.Write(dataToWrite.UserIdentifiers.Length);
                for (int i = 0; i < dataToWrite.UserIdentifiers.Length; i++)
                {
                    netOutgoingMessage.Write(dataToWrite.UserIdentifiers[i]);
                    netOutgoingMessage.Write(dataToWrite.LoadingStatuses[i]);
                }
                return netOutgoingMessage;
            }
        }
    }
}
