/*
 * Encodes and decodes batches of fire node state for sending over Lidgren. SetData copies one
 * Fire.FireNode into a Data entry. Write puts up to MAX_COUNT entries after a message-type header:
 * a ranged count, quantized positions and velocities, full floats, and a one-bit presence flag
 * before each of three ids. Read takes the same fields in the same order into a static array of
 * cached Data objects, which is reused and overwritten on every call. The field order in Read and
 * Write must match exactly, or every later field is misread.
 */
using System;

using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace SFD
{
    public static partial class NetMessage
    {
        /// <summary>
        ///  Sends fire updates that server already knows about of
        /// </summary>
        public static class FireUpdate
        {
            /// <summary>
            /// Unreliable delivery means a lost update is not resent.
            /// </summary>
            public static NET_DELIVERY DeliveryUpdate = new NET_DELIVERY(NetDeliveryMethod.Unreliable, 0);
            /// <summary>
            /// Caps entries per message and sizes the read cache. It is also the upper bound of the
            /// ranged count on both sides, so it sets the bit width of that count. Sender and
            /// receiver must agree on it.
            /// </summary>
            public const int MAX_COUNT = 40;
            
            /// <summary>
            ///  Cache of Data used by this NetMessage type
            /// </summary>
            private static Data[] m_readDataArr = new Data[MAX_COUNT];

            /// <summary>
            /// A fire update for one FireNode
            /// </summary>
            public class Data
            {
                public ushort MessageCount;
                public int FireID;
                public Fire.FireNodeTypeEnum Type;
                public Vector2 Position = Vector2.Zero;
                public Vector2 StartPosition = Vector2.Zero;
                public Vector2 Velocity = Vector2.Zero;
                public int OwnerBodyID; // Has its body position adjusted if this is valid
                public Vector2 OwnerBodyLocalNormal = Vector2.Zero;
                public float Lifetime;
                public int IgnoreBodyId;
                public int PlayerOwnerId;
                public short CloudsToIgnore;
                public bool SlowingDown;


                public Data()
                {

                }

                public Data(Fire.FireNode fireNode, ushort msCount)
                {
                    this.SetData(fireNode, msCount);
                }


                /// <summary>
                /// When the node has an OwnerBody, Position is replaced by OwnerBodyPosition and
                /// the body's id is stored. Otherwise OwnerBodyID is 0, which Write encodes as "no
                /// owner body".
                /// </summary>
                public void SetData(Fire.FireNode fireNode, ushort msCount)
                {
                    this.MessageCount = msCount;
                    this.FireID = fireNode.FireID;
                    this.PlayerOwnerId = fireNode.PlayerOwnerId;
                    this.Type = fireNode.Type;
                    this.Position = fireNode.Position;
                    this.StartPosition = fireNode.StartPosition;
                    this.Velocity = fireNode.Velocity;
                    if (fireNode.OwnerBody != null)
                    {
                        this.OwnerBodyID = fireNode.OwnerBody.BodyID;
                        this.Position = fireNode.OwnerBodyPosition;
                    }
                    else
                    {
                        this.OwnerBodyID = 0;
                    }
                    this.OwnerBodyLocalNormal = fireNode.OwnerBodyLocalNormal;
                    this.Lifetime = fireNode.Lifetime;
                    this.IgnoreBodyId = fireNode.IgnoreBodyId;
                    this.PlayerOwnerId = fireNode.PlayerOwnerId;
                    this.CloudsToIgnore = fireNode.CloudsToIgnore;
                    this.SlowingDown = fireNode.SlowingDown;
                }
            }

            /// <summary>
            /// Reads all the fires of the received message and outputs the count of how many was in the message.
            /// <para>Note: The instances of the Data is cached, so it wont survive until next Read!</para>
            /// </summary>
            public static Data[] Read(NetIncomingMessage netIncomingMessage, out int count)
            {
                // Ranged between 0 and MAX_COUNT, matching Write, so a count above 40 cannot come
                // out of this read.
                count = netIncomingMessage.ReadRangedInteger(0, MAX_COUNT);

                Data data;
                // Only the first count slots are refilled; slots past count keep data from earlier
                // reads. Callers must stop at count, not at the array length.
                for (int i = 0; i < count; ++i)
                {
                    //Using fires cached instance
                    if (m_readDataArr[i] == null)
                    {
                        m_readDataArr[i] = new Data();
                    }
                    data = m_readDataArr[i];

                    //Read it all
                    data.MessageCount = netIncomingMessage.ReadUInt16();
                    data.FireID = netIncomingMessage.ReadInt32();
                    // The type goes as a ranged 0..5 value (3 bits), so enum values above 5 cannot
                    // be sent.
                    data.Type = (Fire.FireNodeTypeEnum)netIncomingMessage.ReadRangedInteger(0, 5);
                    
                    // Each coordinate is quantized to 22 bits across -4000..4000: a step of 8000 /
                    // (2^22 - 1), about 0.0019 units.
                    data.Position.X = netIncomingMessage.ReadRangedSingle(-4000, 4000, 22);
                    data.Position.Y = netIncomingMessage.ReadRangedSingle(-4000, 4000, 22);
                    data.StartPosition.X = netIncomingMessage.ReadRangedSingle(-4000, 4000, 22);
                    data.StartPosition.Y = netIncomingMessage.ReadRangedSingle(-4000, 4000, 22);
                    data.Velocity.X = netIncomingMessage.ReadRangedSingle(-4000, 4000, 22);
                    data.Velocity.Y = netIncomingMessage.ReadRangedSingle(-4000, 4000, 22);
                    // The normal uses the same 22 bits over -1..1, a step of about 4.8e-7.
                    data.OwnerBodyLocalNormal.X = netIncomingMessage.ReadRangedSingle(-1, 1, 22);
                    data.OwnerBodyLocalNormal.Y = netIncomingMessage.ReadRangedSingle(-1, 1, 22);
                    // Lifetime is sent as a full 32-bit float, not quantized.
                    data.Lifetime = netIncomingMessage.ReadSingle();
                    data.SlowingDown = netIncomingMessage.ReadBoolean();

                    // A false flag means the id was 0 on the sender. Restoring 0 here keeps 0
                    // meaning "none" at both ends.
                    if (netIncomingMessage.ReadBoolean())
                    {
                        data.OwnerBodyID = netIncomingMessage.ReadInt32();
                    }
                    else
                    {
                        data.OwnerBodyID = 0;
                    }
                    if (netIncomingMessage.ReadBoolean())
                    {
                        data.IgnoreBodyId = netIncomingMessage.ReadInt32();
                    }
                    else
                    {
                        data.IgnoreBodyId = 0;
                    }
                    if (netIncomingMessage.ReadBoolean())
                    {
                        data.PlayerOwnerId = netIncomingMessage.ReadInt32();
                    }
                    else
                    {
                        data.PlayerOwnerId = 0;
                    }

                    // Read last, matching the last write in Write.
                    data.CloudsToIgnore = netIncomingMessage.ReadInt16();
                }

                // Returns the whole cache. Only the first count entries belong to this message.
                return m_readDataArr;
            }

            /// <summary>
            /// Writes the specified fireObjects Data to a netMessage ready to be sent.
            /// </summary>
            public static NetOutgoingMessage Write(ref Data[] dataToWrite, int count, NetOutgoingMessage netOutgoingMessage)
            {
                // Checked before the type header is written, so an oversized batch leaves the
                // message untouched.
                if (count > MAX_COUNT)
                {
                    throw new Exception("Error: NetMessage.FireUpdate.Write() invalid size of data");
                }

                // Read starts at the count and does not read this header.
                NetMessage.WriteDataType(MessageType.FireUpdate, netOutgoingMessage);

                //Write amount of fires
                netOutgoingMessage.WriteRangedInteger(0, MAX_COUNT, count);

                Data data;
                for (int i = 0; i < count; ++i)
                {
                    // dataToWrite must hold at least count entries. The ref parameter is never
                    // reassigned.
                    data = dataToWrite[i];

                    //Write it all
                    netOutgoingMessage.Write(data.MessageCount);
                    netOutgoingMessage.Write(data.FireID);
                    netOutgoingMessage.WriteRangedInteger(0, 5, (int)data.Type);
                    
                    netOutgoingMessage.WriteRangedSingle(data.Position.X, -4000, 4000, 22);
                    netOutgoingMessage.WriteRangedSingle(data.Position.Y, -4000, 4000, 22);
                    netOutgoingMessage.WriteRangedSingle(data.StartPosition.X, -4000, 4000, 22);
                    netOutgoingMessage.WriteRangedSingle(data.StartPosition.Y, -4000, 4000, 22);
                    netOutgoingMessage.WriteRangedSingle(data.Velocity.X, -4000, 4000, 22);
                    netOutgoingMessage.WriteRangedSingle(data.Velocity.Y, -4000, 4000, 22);
                    netOutgoingMessage.WriteRangedSingle(data.OwnerBodyLocalNormal.X, -1, 1, 22);
                    netOutgoingMessage.WriteRangedSingle(data.OwnerBodyLocalNormal.Y, -1, 1, 22);
                    netOutgoingMessage.Write(data.Lifetime);
                    netOutgoingMessage.Write(data.SlowingDown);

                    // An id of 0 costs one bit. A nonzero id costs 33: the flag plus 32 bits. For
                    // example, OwnerBodyID 17 writes true and then 17.
                    if (data.OwnerBodyID != 0)
                    {
                        netOutgoingMessage.Write(true);
                        netOutgoingMessage.Write(data.OwnerBodyID);
                    }
                    else
                    {
                        netOutgoingMessage.Write(false);
                    }

                    if (data.IgnoreBodyId != 0)
                    {
                        netOutgoingMessage.Write(true); //Not using = 0
                        netOutgoingMessage.Write(data.IgnoreBodyId);
                    }
                    else
                    {
                        netOutgoingMessage.Write(false);
                    }

                    if (data.PlayerOwnerId != 0)
                    {
                        netOutgoingMessage.Write(true); //Not using = 0
                        netOutgoingMessage.Write(data.PlayerOwnerId);
                    }
                    else
                    {
                        netOutgoingMessage.Write(false);
                    }

                    // Written last to match the read order.
                    netOutgoingMessage.Write(data.CloudsToIgnore);
                }

                return netOutgoingMessage;
            }
        }
    }
}
