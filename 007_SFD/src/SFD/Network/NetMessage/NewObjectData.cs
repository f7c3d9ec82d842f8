using System;
using System.Collections.Generic;
using System.Linq;

using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace SFD
{
    public static partial class NetMessage
    {
        public static class ObjectCreatePacket
        {
            /// <summary>
            /// Reliable ordered delivery on sequence channel 31, so every create packet arrives,
            /// and in the order sent.
            /// </summary>
            public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.ReliableOrdered, 31);

            /// <summary>
            /// Reads an array of NewObjectData
            /// </summary>
            /// <param name="netIncomingMessage"></param>
            /// <returns></returns>
            public static List<NewObjectData> Read(NetIncomingMessage netIncomingMessage)
            {
                // Wire layout: an Int32 starting index, then one object, with a true bit before
                // each further object and a false bit after the last. At least one object is
                // always read.
                List<NewObjectData> correctOrderList = new List<NewObjectData>();

                //Read the index of the first object in the package, all objects in this packet will have indices following this
                int startingIndex = netIncomingMessage.ReadInt32();

                //Loop onwards read all of the objects into the list, until the remaining bit is set to zero
                do
                {
                    NewObjectData newObjectData = ReadOne(netIncomingMessage);
                    // SyncIndex is not sent per object; it is rebuilt from position, e.g. a start
                    // of 10 with three objects gives 10, 11, 12.
                    newObjectData.SyncIndex = startingIndex;
                    correctOrderList.Add(newObjectData);
                    startingIndex++;
                } while (netIncomingMessage.ReadBoolean());

                return correctOrderList;

            }

            /// <summary>
            /// Writes a list of NewObjectData, starting at the provided index, ending when the list has no more units in it or when the limit of bytes is reached
            /// </summary>
            /// <param name="newObjectDataListToWrite"></param>
            /// <param name="startIndex"></param>
            /// <param name="endIndex"></param>
            /// <param name="netOutgoingMessage"></param>
            /// <returns></returns>
            public static NetOutgoingMessage Write(List<NewObjectData> newObjectDataListToWrite, int startIndex, out int endIndex, NetOutgoingMessage netOutgoingMessage)
            {
                int originalListSize = newObjectDataListToWrite.Count;

                //Write message type
                NetMessage.WriteDataType(MessageType.NewObjectData, netOutgoingMessage);

                // startIndex must be a valid list index, or the next line throws. On return
                // endIndex is one past the last entry written, ready to pass as the next
                // startIndex.
                endIndex = startIndex;

                //Write the index of the first object in the package to be sent, all objects in this packet will have indices following this
                netOutgoingMessage.Write(newObjectDataListToWrite[endIndex].SyncIndex);

                while (true)
                {
                    // The entry is written before any size check, so the first one always goes out
                    // even if it alone passes the limit.
                    WriteOne(newObjectDataListToWrite[endIndex], netOutgoingMessage);
                    endIndex++; //Step onwards

                    int bytesForNextEntry;
                    if (endIndex < newObjectDataListToWrite.Count)
                        bytesForNextEntry = newObjectDataListToWrite[endIndex].ObjectDataSizeBytes;
                    else
                        bytesForNextEntry = 0;

                    //Evaluate whether to stop loading another item or not
                    if ( netOutgoingMessage.LengthBytes + bytesForNextEntry >= 1400 || endIndex >= newObjectDataListToWrite.Count || endIndex >= originalListSize)
                        break;
                    else
                        netOutgoingMessage.Write(true); //Indicate more messages are to be read
                }

                // Read's do-while consumes this bit; without it the reader would take the
                // following bits as another object.
                netOutgoingMessage.Write(false); //Indicate the loop should not go on

                return netOutgoingMessage;
            }

            public static NewObjectData ReadOne(NetIncomingMessage netIncomingMessage)
            {
                return NetMessage.ObjectData.Read(netIncomingMessage);
            }

            public static NetOutgoingMessage WriteOne(NewObjectData messageToWrite, NetOutgoingMessage netOutgoingMessage)
            {
                NetMessage.ObjectData.Write(ref messageToWrite, netOutgoingMessage);
                return netOutgoingMessage;
            }
        }

        public static class ObjectData
        {
            public static NewObjectData Read(NetIncomingMessage netIncomingMessage)
            {
                NewObjectData result = new NewObjectData();

                // Type takes 4 bits, so only values 0 to 15 fit.
                result.Type = (NewObjectType)netIncomingMessage.ReadRangedInteger(0, 15);

                // Sections are read as floats, ints, strings, bools, then write order, matching
                // Write. A false presence bit leaves the list null, so an empty list given to
                // Write comes back as null.
                int length;

                //Read floats
                if (netIncomingMessage.ReadBoolean())
                {
                    length = netIncomingMessage.ReadByte();
                    result.FParams = new List<float>(length);
                    for (int i = 0; i < length; i++)
                    {
                        result.FParams.Add(netIncomingMessage.ReadFloat());
                    }
                }
                //Read integers
                if (netIncomingMessage.ReadBoolean())
                {
                    length = netIncomingMessage.ReadByte();
                    result.IParams = new List<int>(length);
                    for (int i = 0; i < length; i++)
                    {
                        result.IParams.Add(netIncomingMessage.ReadInt32());
                    }
                }
                //Read strings
                if (netIncomingMessage.ReadBoolean())
                {
                    length = netIncomingMessage.ReadByte();
                    result.SParams = new List<string>(length);
                    for (int i = 0; i < length; i++)
                    {
                        result.SParams.Add(netIncomingMessage.ReadString());
                    }
                }
                //Read booleans
                if (netIncomingMessage.ReadBoolean())
                {
                    length = netIncomingMessage.ReadByte();
                    result.BParams = new List<bool>(length);
                    for (int i = 0; i < length; i++)
                    {
                        result.BParams.Add(netIncomingMessage.ReadBoolean());
                    }
                }

                //Read write order
                if (netIncomingMessage.ReadBoolean())
                {
                    length = netIncomingMessage.ReadByte();
                    result.WriteOrder = new List<NewObjectData.ParamType>(length);
                    for (int i = 0; i < length; i++)
                    {
                        result.WriteOrder.Add((NewObjectData.ParamType)netIncomingMessage.ReadRangedInteger(0, 15));
                    }
                }

                return result;
            }

            public static NetOutgoingMessage Write(ref NewObjectData messageToWrite, NetOutgoingMessage netOutgoingMessage)
            {
                netOutgoingMessage.WriteRangedInteger(0, 15, (int)messageToWrite.Type);

                //Write floats if any
                if (messageToWrite.FParams != null && messageToWrite.FParams.Count > 0)
                {
                    netOutgoingMessage.Write(true);
                    // Each count goes out as one byte, so lists must hold at most 255 entries;
                    // (byte)256 is 0, yet the loop would still write all 256 values.
                    netOutgoingMessage.Write((byte)messageToWrite.FParams.Count);
                    for (int i = 0; i < messageToWrite.FParams.Count; i++)
                    {
                        netOutgoingMessage.Write(messageToWrite.FParams[i]);
                    }
                }
                else
                {
                    netOutgoingMessage.Write(false);
                }

                //Write integers if any
                if (messageToWrite.IParams != null && messageToWrite.IParams.Count > 0)
                {
                    netOutgoingMessage.Write(true);
                    netOutgoingMessage.Write((byte)messageToWrite.IParams.Count);
                    for (int i = 0; i < messageToWrite.IParams.Count; i++)
                    {
                        netOutgoingMessage.Write(messageToWrite.IParams[i]);
                    }
                }
                else
                {
                    netOutgoingMessage.Write(false);
                }

                //Write strings if any
                if (messageToWrite.SParams != null && messageToWrite.SParams.Count > 0)
                {
                    netOutgoingMessage.Write(true);
                    netOutgoingMessage.Write((byte)messageToWrite.SParams.Count);
                    for (int i = 0; i < messageToWrite.SParams.Count; i++)
                    {
                        netOutgoingMessage.Write(messageToWrite.SParams[i]);
                    }
                }
                else
                {
                    netOutgoingMessage.Write(false);
                }

                //Write booleans if any
                if (messageToWrite.BParams != null && messageToWrite.BParams.Count > 0)
                {
                    netOutgoingMessage.Write(true);
                    netOutgoingMessage.Write((byte)messageToWrite.BParams.Count);
                    for (int i = 0; i < messageToWrite.BParams.Count; i++)
                    {
                        netOutgoingMessage.Write(messageToWrite.BParams[i]);
                    }
                }
                else
                {
                    netOutgoingMessage.Write(false);
                }

                //Write write order if any
                if (messageToWrite.WriteOrder != null && messageToWrite.WriteOrder.Count > 0)
                {
                    netOutgoingMessage.Write(true);
                    netOutgoingMessage.Write((byte)messageToWrite.WriteOrder.Count);
                    for (int i = 0; i < messageToWrite.WriteOrder.Count; i++)
                    {
                        netOutgoingMessage.WriteRangedInteger(0, 15, (int)messageToWrite.WriteOrder[i]);
                    }
                }
                else
                {
                    netOutgoingMessage.Write(false);
                }

                return netOutgoingMessage;
            }

            /// <summary>
            /// Returns the amount of bytes a new object data packet would take
            /// </summary>
            /// <param name="messageToWrite"></param>
            /// <returns></returns>
            public static int AnalyzeSize(NewObjectData messageToWrite)
            {
                // The result is an estimate for packing decisions, not an exact size.
                int bitLength = 0;

                // Type field: BitsToHoldUInt(16) gives 5 bits.
                bitLength += NetUtility.BitsToHoldUInt(16u);
                // One presence bit for each of the five lists.
                bitLength += 5;

                //Write floats if any
                if (messageToWrite.FParams != null && messageToWrite.FParams.Count > 0)
                {
                    bitLength += 8; //Write a byte for the payload size (max value 255)
                    bitLength += 32 * messageToWrite.FParams.Count;
                }

                //Write integers if any
                if (messageToWrite.IParams != null && messageToWrite.IParams.Count > 0)
                {
                    bitLength += 8; //Write a byte for the payload size (max value 255)
                    bitLength += 32 * messageToWrite.IParams.Count;
                }

                //Write strings if any
                if (messageToWrite.SParams != null && messageToWrite.SParams.Count > 0)
                {
                    bitLength += 8; //Write a byte for the payload size (max value 255)
                    for (int i = 0; i < messageToWrite.SParams.Count; i++)
                    {
                        // A null entry in SParams throws here.
                        bitLength += messageToWrite.SParams[i].Length * 2 * 8; //All chars are atleast 2 bytes
                    }
                }

                //Write booleans if any
                if (messageToWrite.BParams != null && messageToWrite.BParams.Count > 0)
                {
                    bitLength += 8; //Write a byte for the payload size (max value 255)
                    bitLength += messageToWrite.BParams.Count; //1 bit per boolean
                }

                //Write write order if any
                if (messageToWrite.WriteOrder != null && messageToWrite.WriteOrder.Count > 0)
                {
                    bitLength += 8; //Write a byte for the payload size (max value 255)
                    bitLength += 4 * messageToWrite.WriteOrder.Count; //4 bits per enum entry
                }

                // Rounds bits up to whole bytes, e.g. a single float alone is 5 + 5 + 8 + 32 = 50
                // bits, giving (50 + 7) >> 3 = 7 bytes.
                int byteLenght = ((bitLength + 7) >> 3);

                return byteLenght;
            }

        }
    }
}
