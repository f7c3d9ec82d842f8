/*
 * Syncs fire state per object, where each entry holds an object ID plus ignition, smoke and burn
 * values. Write emits the FireObjectUpdate tag, an Int32 count and then four 32-bit fields per
 * entry. Read is entered after the tag is consumed; it checks the count against the bits left and
 * fills one shared static Data instance, which it clears and reuses on every call. A caller must
 * therefore finish with the returned object before the next Read overwrites it.
 */
using System;
using System.Collections.Generic;
using Lidgren.Network;

namespace SFD
{
    public static partial class NetMessage
    {
        public static partial class FireObjectUpdate
        {
            public struct FireValues
            {
                public int ObjectID;
                public float IgnitionValue;
                public float SmokeTime;
                public float BurnTime;

                public FireValues(int objectID, float ignitionValue, float smokeTime, float burnTime)
                {
                    this.ObjectID = objectID;
                    this.IgnitionValue = ignitionValue;
                    this.SmokeTime = smokeTime;
                    this.BurnTime = burnTime;
                }
            }

            public class Data
            {
                public List<FireValues> FireObjectValues;

                /// <summary>
                /// Creating the list here lets Read clear and fill it without a null check.
                /// </summary>
                public Data()
                {
                    FireObjectValues = new List<FireValues>();
                }
            }

            public static NET_DELIVERY DeliveryUpdate = new NET_DELIVERY(NetDeliveryMethod.Unreliable, 0);

            private static NetMessage.FireObjectUpdate.Data m_readData = null;

            public static NetMessage.FireObjectUpdate.Data Read(NetIncomingMessage netIncomingMessage)
            {
                int count = netIncomingMessage.ReadInt32();
                // Each entry takes 4 × 32 = 128 bits, so a count is rejected when it is negative
                // or needs more bits than remain after Position. For example, with 300 bits left a
                // count of 3 needs 384 bits and throws. The product is computed as long so large
                // counts can't overflow.
                if (count < 0 || (long)count * 128 > (long)netIncomingMessage.LengthBits - (long)netIncomingMessage.Position)
                {
                    throw new NetException("Invalid fire objects count: " + count);
                }
                if (m_readData == null)
                {
                    m_readData = new NetMessage.FireObjectUpdate.Data();
                }

                // Clearing drops the previous message's entries, since the same list is returned
                // every time.
                m_readData.FireObjectValues.Clear();

                for (int i = 0; i < count; i++)
                {
                    int objectID = netIncomingMessage.ReadInt32();
                    float ignitionValue = netIncomingMessage.ReadFloat();
                    float smokeTime = netIncomingMessage.ReadFloat();
                    float burnTime = netIncomingMessage.ReadFloat();
                    m_readData.FireObjectValues.Add(new NetMessage.FireObjectUpdate.FireValues(objectID, ignitionValue, smokeTime, burnTime));
                }

                return m_readData;
            }

            public static NetOutgoingMessage Write(ref NetMessage.FireObjectUpdate.Data dataToWrite, NetOutgoingMessage netOutgoingMessage)
            {
                NetMessage.WriteDataType(MessageType.FireObjectUpdate, netOutgoingMessage);

                netOutgoingMessage.Write(dataToWrite.FireObjectValues.Count);
                for (int i = 0; i < dataToWrite.FireObjectValues.Count; i++)
                {
                    NetMessage.FireObjectUpdate.FireValues fireObjectInfo = dataToWrite.FireObjectValues[i];

                    netOutgoingMessage.Write(fireObjectInfo.ObjectID);
                    netOutgoingMessage.Write(fireObjectInfo.IgnitionValue);
                    netOutgoingMessage.Write(fireObjectInfo.SmokeTime);
                    netOutgoingMessage.Write(fireObjectInfo.BurnTime);
                }

                return netOutgoingMessage;
            }
        }
    }
}
