/*
 * Sends changes to object properties as a counted batch of entries, each carrying an object ID, a
 * message count, a property ID, a type code and the value. The Data constructor turns a property
 * instance into an entry by mapping its declared type to a code: string 0, float 1, int 2, bool 3.
 * Any other type throws. Write emits the message type, a 16-bit entry count and the entries. Read
 * starts at the count, so the caller must already have consumed the type. The type code tells both
 * sides how to handle the value.
 */
using System;
using Lidgren.Network;

namespace SFD
{
    public static partial class NetMessage
    {
        public static class ObjectProperty
        {
            public struct Data
            {
                public ushort MessageCount;
                public int PropertyId;
                public int ObjectId;
                public int ValueType;
                public object Value;
                /// <summary>
                /// Value keeps the property's boxed value as is; only the type code decides how
                /// Write casts it back, so the runtime value must match the declared type or
                /// Write's unboxing cast throws.
                /// </summary>
                public Data(ObjectPropertyInstance propertyChanged, ushort msgCount)
                {
                    MessageCount = msgCount;
                    PropertyId = propertyChanged.Base.PropertyID;
                    ObjectId = propertyChanged.ObjectOwner.ObjectID;
                    // -1 means not yet set; the four checks below are separate ifs, and at most
                    // one matches because the declared type is a single Type.
                    ValueType = -1;
                    Value = 0;
                    if (propertyChanged.Base.ValueType == typeof(string))
                    {
                        ValueType = 0;
                        Value = propertyChanged.Value;
                    }
                    if (propertyChanged.Base.ValueType == typeof(float))
                    {
                        ValueType = 1;
                        Value = propertyChanged.Value;
                    }
                    if (propertyChanged.Base.ValueType == typeof(int))
                    {
                        ValueType = 2;
                        Value = propertyChanged.Value;
                    }
                    if (propertyChanged.Base.ValueType == typeof(bool))
                    {
                        ValueType = 3;
                        Value = propertyChanged.Value;
                    }
                    // Reached when the declared type is none of string, float, int or bool.
                    if (ValueType == -1)
                    {
                        throw new Exception("Error: NetMessage.ObjectProperty.Data ValueType not set (this should never happen)");
                    }
                }
            }

            public static Data[] Read(NetIncomingMessage netIncomingMessage)
            {
                // The count is 16 bits, so a batch holds at most 65535 entries; a count of 0
                // returns an empty array.
                ushort length = netIncomingMessage.ReadUInt16();
                Data[] objectPropertyDataArr = new Data[length];

                for (int i = 0; i < length; i++)
                {
                    objectPropertyDataArr[i] = new Data();
                    objectPropertyDataArr[i].ObjectId = netIncomingMessage.ReadInt32();
                    objectPropertyDataArr[i].MessageCount = netIncomingMessage.ReadUInt16();
                    objectPropertyDataArr[i].PropertyId = netIncomingMessage.ReadInt32();
                    // The type code takes 2 bits, range 0..3, with the same bounds as
                    // WriteRangedInteger in Write.
                    objectPropertyDataArr[i].ValueType = netIncomingMessage.ReadRangedInteger(0, 3);
                    switch (objectPropertyDataArr[i].ValueType)
                    {
                        case 0:
                            objectPropertyDataArr[i].Value = netIncomingMessage.ReadString(); break;
                        case 1:
                            objectPropertyDataArr[i].Value = netIncomingMessage.ReadFloat(); break;
                        case 2:
                            objectPropertyDataArr[i].Value = netIncomingMessage.ReadInt32(); break;
                        case 3:
                            objectPropertyDataArr[i].Value = netIncomingMessage.ReadBoolean(); break;
                    }
                }

                return objectPropertyDataArr;
            }
            /// <summary>
            /// Two delivery settings for this message: ReliableOrdered here and Unreliable below.
            /// </summary>
            public static NET_DELIVERY DeliveryTCP = new NET_DELIVERY(NetDeliveryMethod.ReliableOrdered, 31);
            public static NET_DELIVERY DeliveryUDP = new NET_DELIVERY(NetDeliveryMethod.Unreliable, 0);
            public static NetOutgoingMessage Write(ref Data[] messageToWrite, NetOutgoingMessage netOutgoingMessage)
            {
                NetMessage.WriteDataType(MessageType.ObjectProperty, netOutgoingMessage);
                // The length is cast to ushort, so arrays over 65535 entries do not fit the count.
                netOutgoingMessage.Write((ushort)messageToWrite.Length);
                for (int i = 0; i < messageToWrite.Length; i++)
                {
                    netOutgoingMessage.Write(messageToWrite[i].ObjectId);
                    netOutgoingMessage.Write(messageToWrite[i].MessageCount);
                    netOutgoingMessage.Write(messageToWrite[i].PropertyId);
                    netOutgoingMessage.WriteRangedInteger(0, 3, messageToWrite[i].ValueType);
                    switch (messageToWrite[i].ValueType)
                    {
                        case 0:
                            netOutgoingMessage.Write((String)messageToWrite[i].Value); break;
                        case 1:
                            netOutgoingMessage.Write((float)messageToWrite[i].Value); break;
                        case 2:
                            netOutgoingMessage.Write((int)messageToWrite[i].Value); break;
                        case 3:
                            netOutgoingMessage.Write((bool)messageToWrite[i].Value); break;
                    }
                }
                return netOutgoingMessage;
            }
        }
    }
}
