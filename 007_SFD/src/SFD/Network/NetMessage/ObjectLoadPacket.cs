/*
 * Spreads a list of NewObjectData over several messages. Each message holds a start index, the
 * total count, then objects each followed by a bool that says whether another follows. Read
 * numbers objects consecutively from the start index into SyncIndex and reports EndIndex as one
 * past the last. The list overload of Write packs objects until the next one would take the
 * message to 1400 bytes or more, or until the list or total count runs out. The PackageNOD
 * overload writes a prebuilt group. Both return through endIndex the position one past the last
 * object written.
 */
using System;
using System.Collections.Generic;

using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace SFD
{
    public static partial class NetMessage
    {

        /// <summary>
        ///  Loads new objects on a NetClient or some other PC
        /// </summary>
        public static class ObjectLoadPacket
        {
            /// <summary>
            /// ReliableOrdered keeps the parts of a load in send order.
            /// </summary>
            public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.ReliableOrdered, 31);

            public class Data
            {
                /// <summary>
                /// List of NewObjectData in this Message
                /// </summary>
                public List<NewObjectData> NewObjectData;

                /// <summary>
                /// End package: Start index of the NewObjectData in the Array of the sender
                /// </summary>
                public int StartIndex;

                /// <summary>
                /// End package: End index of the NewObjectData in the Array of the sender
                /// </summary>
                public int EndIndex;
                /// <summary>
                /// End package: Total amount of new objects being loaded
                /// </summary>
                public int TotalLoadCount;

                public Data()
                {

                }
            }
            
            public static Data Read(NetIncomingMessage netIncomingMessage)
            {
                List<NewObjectData> objectData = new List<NewObjectData>();
                int startIndex = netIncomingMessage.ReadInt32();
                int totalLoadCount = netIncomingMessage.ReadInt32();
                int endIndex = startIndex;

                // A do-while, so at least one object is read even before the first continuation
                // flag.
                do
                {
                    NewObjectData newObjectData = ReadOne(netIncomingMessage);
                    // Example: a start index of 10 and three objects give SyncIndex 10, 11 and 12,
                    // and EndIndex 13.
                    newObjectData.SyncIndex = endIndex;
                    objectData.Add(newObjectData);
                    endIndex++;
                }
                while (netIncomingMessage.ReadBoolean());

                return new Data
                {
                    NewObjectData = objectData,
                    StartIndex = startIndex,
                    EndIndex = endIndex,
                    TotalLoadCount = totalLoadCount
                };
            }

            public static NetOutgoingMessage Write(List<NewObjectData> newObjectDataListToWrite, int startIndex, int totalCount, out int endIndex, NetOutgoingMessage netOutgoingMessage)
            {
                WriteDataType(MessageType.LoadObjectData, netOutgoingMessage);
                netOutgoingMessage.Write(startIndex);
                netOutgoingMessage.Write(totalCount);
                endIndex = startIndex;

                int expectedObjectDataSize = 0;
                // At least one object is written, so startIndex must be below the list's Count.
                do
                {
                    WriteOne(newObjectDataListToWrite[endIndex], netOutgoingMessage);
                    endIndex++;

                    // The size of the next object, or 0 when the list is exhausted.
                    expectedObjectDataSize = (endIndex < newObjectDataListToWrite.Count ? newObjectDataListToWrite[endIndex].ObjectDataSizeBytes : 0);
                    // Continue only if the next object keeps the message under 1400 bytes, and
                    // objects remain both in the list and below totalCount. Example: with 1200
                    // bytes written and a next object of 250, 1450 is not under 1400, so false is
                    // written and the loop ends. An object over 1400 bytes is still sent alone,
                    // because the check comes after writing.
                    if (netOutgoingMessage.LengthBytes + expectedObjectDataSize < 1400 && endIndex < newObjectDataListToWrite.Count && endIndex < totalCount)
                    {
                        netOutgoingMessage.Write(true);
                    }
                    else
                    {
                        netOutgoingMessage.Write(false);
                        break;
                    }
                } while(true);
                return netOutgoingMessage;
            }

            public static NetOutgoingMessage Write(PackageNOD packageNOD, int totalCount, out int endIndex, NetOutgoingMessage netOutgoingMessage)
            {
                WriteDataType(MessageType.LoadObjectData, netOutgoingMessage);
                netOutgoingMessage.Write(packageNOD.StartIndex);
                netOutgoingMessage.Write(totalCount);
                endIndex = packageNOD.StartIndex;

                for (int i = 0; i < packageNOD.NODs.Count; i++)
                {
                    WriteOne(packageNOD.NODs[i], netOutgoingMessage);
                    endIndex++;
                    // The last object in the package always ends the message, even if totalCount
                    // is not yet reached.
                    bool delegateEnd = i == packageNOD.NODs.Count - 1;
                    if (endIndex < totalCount && !delegateEnd)
                    {
                        netOutgoingMessage.Write(true);
                    }
                    else
                    {
                        netOutgoingMessage.Write(false);
                        break;
                    }
                }
                return netOutgoingMessage;
            }

            public static NewObjectData ReadOne(NetIncomingMessage netIncomingMessage)
            {
                // Per-object encoding lives in ObjectData, so the format is shared with other
                // users of ObjectData.
                return ObjectData.Read(netIncomingMessage);
            }

            public static NetOutgoingMessage WriteOne(NewObjectData messageToWrite, NetOutgoingMessage netOutgoingMessage)
            {
                ObjectData.Write(ref messageToWrite, netOutgoingMessage);
                return netOutgoingMessage;
            }
        }
    }
}
