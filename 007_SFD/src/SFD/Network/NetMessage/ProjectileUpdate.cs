/*
 * Packs a batch of projectile states into a Lidgren message and unpacks it again. Write and Read
 * keep exactly the same field order and the same flag-gated optional sections. Write emits the
 * message type, a ranged count, then each Data in turn. Read starts at the count, so the caller
 * must already have consumed the type. Read fills a static array of Data that every call reuses,
 * so its results are valid only until the next Read. Data is built from a Projectile through its
 * constructors, or refilled in place through SetData.
 */
namespace SFD
{
    public static partial class NetMessage
    {
        public static partial class ProjectileUpdate
        {
            /// <summary>
            /// Shared buffer returned by every Read. Slots are created on first use and then
            /// overwritten in place, so entries at or beyond the returned count still hold data
            /// from earlier messages.
            /// </summary>
            private static Data[] m_readDataArr = new Data[MAX_COUNT];
            public static Data[] Read(Lidgren.Network.NetIncomingMessage netIncomingMessage, out int count)
            {
                // Lidgren encodes a ranged integer with just enough bits for the span
                // 0..MAX_COUNT, so this read must use the same bounds as the write in Write.
                count = netIncomingMessage.ReadRangedInteger(0, MAX_COUNT);

                for (int i = 0; i < count; i++)
                {
                    // Slots are created lazily, only up to the largest count seen so far.
                    if (m_readDataArr[i] == null)
                    {
                        m_readDataArr[i] = new Data();
                    }

                    Data data = m_readDataArr[i];

                    data.MessageCount = netIncomingMessage.ReadUInt16();
                    data.WorldID = netIncomingMessage.ReadInt32();
                    data.ProjectileID = netIncomingMessage.ReadInt16();
                    data.PlayerOwnerID = netIncomingMessage.ReadInt32();
                    data.ObjectIDToIgnore = netIncomingMessage.ReadInt32();

                    data.Remove = netIncomingMessage.ReadBoolean();
                    // When Remove is false, the hit fields are not read and keep whatever this
                    // reused slot held from a previous message.
                    if (data.Remove)
                    {
                        data.HitObjectID = netIncomingMessage.ReadInt32();
                        data.HitNormal.X = netIncomingMessage.ReadSingle();
                        data.HitNormal.Y = netIncomingMessage.ReadSingle();
                        data.HitFixtureIndex = netIncomingMessage.ReadInt16();
                    }

                    // Positions travel in Box2D units, quantized to 22 bits over [-4000, 4000], a
                    // step of 8000 / (2^22 - 1), about 0.0019 Box2D units. They are converted back
                    // to world units here.
                    data.Position.X = Converter.Box2DToWorld(netIncomingMessage.ReadRangedSingle(-4000f, 4000f, 22));
                    data.Position.Y = Converter.Box2DToWorld(netIncomingMessage.ReadRangedSingle(-4000f, 4000f, 22));

                    // Direction is quantized to 16 bits over [-2, 2], a step of about 0.000061,
                    // and gets no unit conversion.
                    data.Direction.X = netIncomingMessage.ReadRangedSingle(-2f, 2f, 16);
                    data.Direction.Y = netIncomingMessage.ReadRangedSingle(-2f, 2f, 16);

                    data.Velocity.X = Converter.Box2DToWorld(netIncomingMessage.ReadRangedSingle(-4000, 4000f, 22));
                    data.Velocity.Y = Converter.Box2DToWorld(netIncomingMessage.ReadRangedSingle(-4000f, 4000f, 22));

                    // DistanceTraveled is sent as a full 32-bit float, with no range limit or
                    // quantization.
                    data.DistanceTraveled = netIncomingMessage.ReadFloat();

                    // 8 bits over [0, 1] give 256 levels, a step of 1/255, about 0.0039.
                    data.NextDeflectionValue = netIncomingMessage.ReadRangedSingle(0f, 1f, 8);

                    data.CheckTunneling = netIncomingMessage.ReadBoolean();
                    // As with the hit fields, TunnelingPosition keeps its old value in this slot
                    // when the flag is false.
                    if (data.CheckTunneling)
                    {
                        data.TunnelingPosition.X = Converter.Box2DToWorld(netIncomingMessage.ReadRangedSingle(-4000f, 4000f, 22));
                        data.TunnelingPosition.Y = Converter.Box2DToWorld(netIncomingMessage.ReadRangedSingle(-4000f, 4000f, 22));
                    }

                    data.InWater = netIncomingMessage.ReadBoolean();

                    bool hasAdditionalData = netIncomingMessage.ReadBoolean();

                    if (hasAdditionalData)
                    {
                        // A fresh array is allocated for each entry, sized by the 16-bit length
                        // prefix.
                        data.AdditionalData = new byte[(int)netIncomingMessage.ReadUInt16()];
                        for (int k = 0; k < data.AdditionalData.Length; k++)
                        {
                            data.AdditionalData[k] = netIncomingMessage.ReadByte();
                        }
                    }
                    else
                    {
                        // Null here means the sender had no additional data. A zero-length array
                        // on the sender arrives as an empty array, not as null.
                        data.AdditionalData = null;
                    }
                }

                return m_readDataArr;
            }

            /// <summary>
            /// Writes the first count entries of dataToWrite. The array is passed by ref but is not
            /// reassigned. Each of those entries must be non-null, and every ranged value must lie
            /// within the bounds Read uses, so that both sides stay in step.
            /// </summary>
            public static Lidgren.Network.NetOutgoingMessage Write(ref Data[] dataToWrite, int count, Lidgren.Network.NetOutgoingMessage netOutgoingMessage)
            {
                // A count above MAX_COUNT cannot be represented by the ranged integer below, so it
                // is rejected before anything is written.
                if (count > MAX_COUNT)
                {
                    throw new System.Exception("Error: NetMessage.ProjectileUpdate.Write() invalid size of data");
                }

                // This type tag lets the receiver pick Read; Read itself does not read the tag.
                NetMessage.WriteDataType(MessageType.ProjectileUpdate, netOutgoingMessage);

                netOutgoingMessage.WriteRangedInteger(0, MAX_COUNT, count);

                for (int i = 0; i < count; i++)
                {
                    Data data = dataToWrite[i];

                    netOutgoingMessage.Write(data.MessageCount);
                    netOutgoingMessage.Write(data.WorldID);
                    netOutgoingMessage.Write(data.ProjectileID);
                    netOutgoingMessage.Write(data.PlayerOwnerID);
                    netOutgoingMessage.Write(data.ObjectIDToIgnore);

                    netOutgoingMessage.Write(data.Remove);
                    if (data.Remove)
                    {
                        netOutgoingMessage.Write(data.HitObjectID);
                        netOutgoingMessage.Write(data.HitNormal.X);
                        netOutgoingMessage.Write(data.HitNormal.Y);
                        // HitFixtureIndex is an int but is sent as a short, so only values within
                        // the short range arrive unchanged.
                        netOutgoingMessage.Write((short)data.HitFixtureIndex);
                    }

                    // World coordinates are converted to Box2D units before quantizing, matching
                    // the Box2DToWorld conversion in Read.
                    netOutgoingMessage.WriteRangedSingle(Converter.WorldToBox2D(data.Position.X), -4000f, 4000f, 22);
                    netOutgoingMessage.WriteRangedSingle(Converter.WorldToBox2D(data.Position.Y), -4000f, 4000f, 22);

                    netOutgoingMessage.WriteRangedSingle(data.Direction.X, -2f, 2f, 16);
                    netOutgoingMessage.WriteRangedSingle(data.Direction.Y, -2f, 2f, 16);

                    netOutgoingMessage.WriteRangedSingle(Converter.WorldToBox2D(data.Velocity.X), -4000f, 4000f, 22);
                    netOutgoingMessage.WriteRangedSingle(Converter.WorldToBox2D(data.Velocity.Y), -4000f, 4000f, 22);

                    netOutgoingMessage.Write(data.DistanceTraveled);

                    netOutgoingMessage.WriteRangedSingle(data.NextDeflectionValue, 0f, 1f, 8);

                    netOutgoingMessage.Write(data.CheckTunneling);
                    if (data.CheckTunneling)
                    {
                        netOutgoingMessage.WriteRangedSingle(Converter.WorldToBox2D(data.TunnelingPosition.X), -4000f, 4000f, 22);
                        netOutgoingMessage.WriteRangedSingle(Converter.WorldToBox2D(data.TunnelingPosition.Y), -4000f, 4000f, 22);
                    }

                    netOutgoingMessage.Write(data.InWater);

                    // A bool flag separates null from present data, followed by a ushort length.
                    // Only arrays of up to 65535 bytes round-trip.
                    if (data.AdditionalData != null)
                    {
                        netOutgoingMessage.Write(true);

                        netOutgoingMessage.Write((ushort)data.AdditionalData.Length);
                        for (int k = 0; k < data.AdditionalData.Length; k++)
                        {
                            netOutgoingMessage.Write(data.AdditionalData[k]);
                        }
                    }
                    else
                    {
                        netOutgoingMessage.Write(false);
                    }
                }

                return netOutgoingMessage;
            }

            /// <summary>
            /// All three deliveries are unreliable on channel 0, so first sends, updates and
            /// removals can each be lost or arrive out of order.
            /// </summary>
            public static NetMessage.NET_DELIVERY DeliveryFirst = new NetMessage.NET_DELIVERY(Lidgren.Network.NetDeliveryMethod.Unreliable, 0);
            public static NetMessage.NET_DELIVERY DeliveryUpdate = new NetMessage.NET_DELIVERY(Lidgren.Network.NetDeliveryMethod.Unreliable, 0);
            public static NetMessage.NET_DELIVERY DeliveryRemoval = new NetMessage.NET_DELIVERY(Lidgren.Network.NetDeliveryMethod.Unreliable, 0);

            /// <summary>
            /// Plain field holder for one projectile's network state. The same instance can be
            /// refilled by SetData or by Read.
            /// </summary>
            public class Data
            {
                public bool Remove;
                public Microsoft.Xna.Framework.Vector2 Direction;
                public Microsoft.Xna.Framework.Vector2 Velocity;
                public Microsoft.Xna.Framework.Vector2 Position;
                public Microsoft.Xna.Framework.Vector2 TunnelingPosition;
                public float NextDeflectionValue;
                public bool CheckTunneling;
                public bool InWater;
                public float DistanceTraveled;
                public int WorldID;
                public int PlayerOwnerID;
                public int HitObjectID;
                public Microsoft.Xna.Framework.Vector2 HitNormal;
                public int HitFixtureIndex;
                public short ProjectileID;
                public ushort MessageCount;
                public int ObjectIDToIgnore;
                public byte[] AdditionalData;

                /// <summary>
                /// Leaves every field at its default; Read uses it to create buffer slots.
                /// </summary>
                public Data()
                {
                }

                /// <summary>
                /// Copies the projectile's current state with Remove set to false. AdditionalData
                /// is whatever WriteAdditionalData returns, and a null result makes Write send no
                /// additional block.
                /// </summary>
                public Data(SFD.Projectiles.Projectile projectile, ushort msCount)
                {
                    this.Remove = false;
                    this.Position = projectile.Position;
                    this.TunnelingPosition = projectile.TunnelingPosition;
                    this.CheckTunneling = projectile.CheckTunneling;
                    this.InWater = projectile.InWater;
                    this.Direction = projectile.Direction;
                    this.Velocity = projectile.Velocity;
                    this.DistanceTraveled = projectile.DistanceTraveled;
                    this.WorldID = projectile.WorldID;
                    this.PlayerOwnerID = projectile.PlayerOwnerID;
                    this.ObjectIDToIgnore = projectile.ObjectIDToIgnore;
                    this.HitObjectID = projectile.HitObjectID;
                    this.HitFixtureIndex = projectile.HitFixtureIndex;
                    this.ProjectileID = projectile.Properties.ProjectileID;
                    this.HitNormal = projectile.HitNormal;
                    this.MessageCount = msCount;
                    this.AdditionalData = projectile.WriteAdditionalData();
                    this.NextDeflectionValue = projectile.NextDeflectionValue;
                }

                /// <summary>
                /// Performs the same copy as the two-argument constructor, but refills an existing
                /// instance instead of allocating a new one.
                /// </summary>
                public void SetData(SFD.Projectiles.Projectile projectile, ushort msCount)
                {
                    this.Remove = false;
                    this.Position = projectile.Position;
                    this.TunnelingPosition = projectile.TunnelingPosition;
                    this.CheckTunneling = projectile.CheckTunneling;
                    this.InWater = projectile.InWater;
                    this.Direction = projectile.Direction;
                    this.Velocity = projectile.Velocity;
                    this.DistanceTraveled = projectile.DistanceTraveled;
                    this.WorldID = projectile.WorldID;
                    this.PlayerOwnerID = projectile.PlayerOwnerID;
                    this.ObjectIDToIgnore = projectile.ObjectIDToIgnore;
                    this.HitObjectID = projectile.HitObjectID;
                    this.HitFixtureIndex = projectile.HitFixtureIndex;
                    this.ProjectileID = projectile.Properties.ProjectileID;
                    this.HitNormal = projectile.HitNormal;
                    this.MessageCount = msCount;
                    this.AdditionalData = projectile.WriteAdditionalData();
                    this.NextDeflectionValue = projectile.NextDeflectionValue;
                }

                /// <summary>
                /// Same as the two-argument constructor, except that the caller sets Remove. When
                /// Remove is true, Write also sends the hit object, normal and fixture index.
                /// </summary>
                public Data(SFD.Projectiles.Projectile projectile, ushort msCount, bool remove)
                {
                    this.Remove = remove;
                    this.Position = projectile.Position;
                    this.TunnelingPosition = projectile.TunnelingPosition;
                    this.CheckTunneling = projectile.CheckTunneling;
                    this.InWater = projectile.InWater;
                    this.Direction = projectile.Direction;
                    this.Velocity = projectile.Velocity;
                    this.DistanceTraveled = projectile.DistanceTraveled;
                    this.WorldID = projectile.WorldID;
                    this.PlayerOwnerID = projectile.PlayerOwnerID;
                    this.ObjectIDToIgnore = projectile.ObjectIDToIgnore;
                    this.HitObjectID = projectile.HitObjectID;
                    this.HitFixtureIndex = projectile.HitFixtureIndex;
                    this.ProjectileID = projectile.Properties.ProjectileID;
                    this.HitNormal = projectile.HitNormal;
                    this.MessageCount = msCount;
                    this.AdditionalData = projectile.WriteAdditionalData();
                    this.NextDeflectionValue = projectile.NextDeflectionValue;
                }

                /// <summary>
                /// In-place form of the three-argument constructor.
                /// </summary>
                public void SetData(SFD.Projectiles.Projectile projectile, ushort msCount, bool remove)
                {
                    this.Remove = remove;
                    this.Position = projectile.Position;
                    this.TunnelingPosition = projectile.TunnelingPosition;
                    this.CheckTunneling = projectile.CheckTunneling;
                    this.InWater = projectile.InWater;
                    this.Direction = projectile.Direction;
                    this.Velocity = projectile.Velocity;
                    this.DistanceTraveled = projectile.DistanceTraveled;
                    this.WorldID = projectile.WorldID;
                    this.PlayerOwnerID = projectile.PlayerOwnerID;
                    this.ObjectIDToIgnore = projectile.ObjectIDToIgnore;
                    this.HitObjectID = projectile.HitObjectID;
                    this.HitFixtureIndex = projectile.HitFixtureIndex;
                    this.ProjectileID = projectile.Properties.ProjectileID;
                    this.HitNormal = projectile.HitNormal;
                    this.MessageCount = msCount;
                    this.AdditionalData = projectile.WriteAdditionalData();
                    this.NextDeflectionValue = projectile.NextDeflectionValue;
                }
            }
        }
    }
}
