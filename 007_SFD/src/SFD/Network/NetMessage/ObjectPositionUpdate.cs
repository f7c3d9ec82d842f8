/*
 * Serialises batches of physics state for world objects. Write sends a count of up to 40 entries
 * and then calls WriteOne for each; Read and ReadOne mirror this bit for bit. Each entry carries
 * an id, counters, four optional relative records (down, up, left, right), quantised position,
 * velocity and angular velocity, flags, health, an optional player id, facing, and a nested list
 * of connected objects written recursively through WriteOne. WriteOne clamps ranged values into
 * their encodable ranges and stores the clamped values back into the caller's data. Every range
 * and bit count on the write path must equal its partner on the read path.
 */
using System;
using System.Linq;
using Lidgren.Network;

using Microsoft.Xna.Framework;

namespace SFD
{
    public static partial class NetMessage
    {

        /// <summary>
        /// Represents a message that transmits information about the change in position and rotation for a certain object in the world
        /// </summary>
        public static partial class ObjectPositionUpdate
        {
            /// <summary>
            /// Upper bound for entries in one batch; the count is encoded with WriteRangedInteger
            /// over 0 to 40, which takes 6 bits.
            /// </summary>
            public const int MAX_COUNT = 40;
            public const int MAX_CONNECTED_COUNT = 14;

            /// <summary>
            /// Each entry is newly allocated by ReadOne and stored into the shared m_readDataArr.
            /// That same array is returned on every call, so only the first count slots belong to
            /// this message, and a caller that keeps the data must copy it before the next Read.
            /// </summary>
            public static NetMessage.ObjectPositionUpdate.Data[] Read(NetIncomingMessage netIncomingMessage, out int count)
            {
                count = netIncomingMessage.ReadRangedInteger(0, MAX_COUNT);

                for (int i = 0; i < count; i++)
                {
                    m_readDataArr[i] = NetMessage.ObjectPositionUpdate.ReadOne(netIncomingMessage, null, 0);
                }

                return m_readDataArr;
            }

            public static NetOutgoingMessage Write(ref NetMessage.ObjectPositionUpdate.Data[] dataToWrite, int count, NetOutgoingMessage netOutgoingMessage)
            {
                // Rejects counts above 40 because the ranged integer below cannot encode them, and
                // Read bounds its count by the same limit.
                if (count > MAX_COUNT)
                {
                    throw new Exception("Error: NetMessage.ObjectPositionUpdate.Write() invalid size of data");
                }

                netOutgoingMessage.WriteRangedInteger(0, MAX_COUNT, count);

                for (int i = 0; i < count; i++)
                {
                    NetMessage.ObjectPositionUpdate.WriteOne(ref dataToWrite[i], netOutgoingMessage);
                }

                return netOutgoingMessage;
            }

            /// <summary>
            /// When an array is given, the slot at indexToReadTo is filled in place and is created
            /// first if it is null. When the array is null, a new Data is returned.
            /// </summary>
            public static NetMessage.ObjectPositionUpdate.Data ReadOne(NetIncomingMessage netIncomingMessage, NetMessage.ObjectPositionUpdate.Data[] arrToReadTo, int indexToReadTo)
            {
                NetMessage.ObjectPositionUpdate.Data dataToReadTo = null;

                if (arrToReadTo != null)
                {
                    if (arrToReadTo[indexToReadTo] == null)
                    {
                        arrToReadTo[indexToReadTo] = new NetMessage.ObjectPositionUpdate.Data();
                    }
                    dataToReadTo = arrToReadTo[indexToReadTo];
                }
                else
                {
                    dataToReadTo = new NetMessage.ObjectPositionUpdate.Data();
                }

                dataToReadTo.ID = NetMessage.ReadShortID(netIncomingMessage);

                dataToReadTo.MessageCount = netIncomingMessage.ReadUInt16();
                dataToReadTo.MoveSequence = netIncomingMessage.ReadByte();

                NetMessage.ObjectPositionUpdate.ReadRelativeDirections(netIncomingMessage, ref dataToReadTo.RelativePositionData);

                // Position uses 22 bits per axis over ±4000 (step ≈ 0.0019), and velocity uses 18
                // bits over ±2000 (step ≈ 4000 / 262143 ≈ 0.0153). The angle is a full 32-bit
                // float with no range.
                dataToReadTo.Position = new Vector2(netIncomingMessage.ReadRangedSingle(-4000.0f, 4000.0f, 22),
                    netIncomingMessage.ReadRangedSingle(-4000.0f, 4000.0f, 22));

                dataToReadTo.Velocity = new Vector2(netIncomingMessage.ReadRangedSingle(-2000.0f, 2000.0f, 18),
                    netIncomingMessage.ReadRangedSingle(-2000.0f, 2000.0f, 18));

                dataToReadTo.Angle = netIncomingMessage.ReadSingle();
                // Angular velocity takes 16 bits over ±200, a step of about 400 / 65535 ≈ 0.0061;
                // health takes 16 bits over -1 to 1000.
                dataToReadTo.AngularVelocity = netIncomingMessage.ReadRangedSingle(-200.0f, 200.0f, 16);
                dataToReadTo.Awake = netIncomingMessage.ReadBoolean();
                dataToReadTo.IsDynamic = netIncomingMessage.ReadBoolean();
                dataToReadTo.ObjectHP = netIncomingMessage.ReadRangedSingle(-1.0f, 1000.0f, 16);

                //Only read the player id if the bit was written
                if (netIncomingMessage.ReadBoolean())
                    dataToReadTo.IgnoreKickVelocityForPlayerID = netIncomingMessage.ReadInt32();
                else
                    dataToReadTo.IgnoreKickVelocityForPlayerID = 0;

                //Read the face direction
                if (netIncomingMessage.ReadBoolean())
                    dataToReadTo.FaceDirection = 1;
                else
                    dataToReadTo.FaceDirection = -1;

                // The connected count is read as 0 to 1000 (10 bits). A count of zero leaves any
                // existing ConnectedObjectsPosData untouched.
                dataToReadTo.ConnectedObjectsPosDataCount = netIncomingMessage.ReadRangedInteger(0, 1000);
                if (dataToReadTo.ConnectedObjectsPosDataCount > 0)
                {
                    //If we haven't created an array of data yet, do so
                    if (dataToReadTo.ConnectedObjectsPosData == null)
                        dataToReadTo.CreateConnectedObjectsArray();

                    // The array's length bounds how many connected entries can be decoded; a
                    // larger count throws instead of writing past the end.
                    if (dataToReadTo.ConnectedObjectsPosDataCount > dataToReadTo.ConnectedObjectsPosData.Length)
                    {
                        throw new Exception("Error: NetMessage.ObjectPositionUpdate.ReadOne() invalid size of data");
                    }

                    for (int i = 0; i < dataToReadTo.ConnectedObjectsPosDataCount; i++)
                    {
                        if (dataToReadTo.ConnectedObjectsPosData[i] == null)
                            dataToReadTo.ConnectedObjectsPosData[i] = new NetMessage.ObjectPositionUpdate.Data();
                        // Recurses with the connected array, so each nested entry is decoded in
                        // place, including its own connected list.
                        NetMessage.ObjectPositionUpdate.ReadOne(netIncomingMessage, dataToReadTo.ConnectedObjectsPosData, i);
                    }
                }

                return dataToReadTo;
            }

            public static NetOutgoingMessage WriteOne(ref NetMessage.ObjectPositionUpdate.Data dataToWrite, NetOutgoingMessage netOutgoingMessage)
            {
                // Field order from here down is the wire format and must stay in step with
                // ReadOne.
                NetMessage.WriteShortID(netOutgoingMessage, dataToWrite.ID);

                netOutgoingMessage.Write(dataToWrite.MessageCount);

                netOutgoingMessage.Write(dataToWrite.MoveSequence);

                NetMessage.ObjectPositionUpdate.WriteRelativeDirections(netOutgoingMessage, ref dataToWrite.RelativePositionData);

                // Clamping first keeps the quantiser in range, and the ref parameter writes the
                // clamped value back. For example, a position of (5000, -10) is sent and stored as
                // (4000, -10).
                dataToWrite.Position = AssureValue(dataToWrite.Position, new Vector2(-4000.0f, -4000.0f), new Vector2(4000.0f, 4000.0f));
                netOutgoingMessage.WriteRangedSingle(dataToWrite.Position.X, -4000.0f, 4000.0f, 22);
                netOutgoingMessage.WriteRangedSingle(dataToWrite.Position.Y, -4000.0f, 4000.0f, 22);

                dataToWrite.Velocity = AssureValue(dataToWrite.Velocity, new Vector2(-2000.0f, -2000.0f), new Vector2(2000.0f, 2000.0f));
                netOutgoingMessage.WriteRangedSingle(dataToWrite.Velocity.X, -2000.0f, 2000.0f, 18);
                netOutgoingMessage.WriteRangedSingle(dataToWrite.Velocity.Y, -2000.0f, 2000.0f, 18);

                netOutgoingMessage.Write(dataToWrite.Angle);

                dataToWrite.AngularVelocity = AssureValue(dataToWrite.AngularVelocity, -200.0f, 200.0f);
                netOutgoingMessage.WriteRangedSingle(dataToWrite.AngularVelocity, -200.0f, 200.0f, 16);

                netOutgoingMessage.Write(dataToWrite.Awake);
                netOutgoingMessage.Write(dataToWrite.IsDynamic);

                // Health is written without clamping here, so it must already lie between -1 and
                // 1000.
                netOutgoingMessage.WriteRangedSingle(dataToWrite.ObjectHP, -1.0f, 1000.0f, 16);

                //If the id is something other than 0, write that this value is valid and write the player id
                if (dataToWrite.IgnoreKickVelocityForPlayerID != 0)
                {
                    // A single true bit is followed by the full 32-bit id; an id of zero costs
                    // only the false bit, and ReadOne restores 0.
                    netOutgoingMessage.Write(true);
                    netOutgoingMessage.Write(dataToWrite.IgnoreKickVelocityForPlayerID);
                }
                else
                {
                    netOutgoingMessage.Write(false);
                }

                //Write the face direction
                if (dataToWrite.FaceDirection == 1)
                {
                    // Only 1 is sent as true; any other value, including 0, goes out false and is
                    // read back as -1.
                    netOutgoingMessage.Write(true);
                }
                else
                {
                    netOutgoingMessage.Write(false);
                }


                //If an array exists, write it, otherwise write that the array was null
                if (dataToWrite.ConnectedObjectsPosData != null)
                {
                    // Writes the count and then the entries. A null array is sent as count 0,
                    // which ReadOne treats as no connected objects.
                    netOutgoingMessage.WriteRangedInteger(0, 1000, dataToWrite.ConnectedObjectsPosDataCount);

                    //Write each connected object
                    for (int i = 0; i < (int)dataToWrite.ConnectedObjectsPosDataCount; i++)
                    {
                        NetMessage.ObjectPositionUpdate.Data connectedObjectData = dataToWrite.ConnectedObjectsPosData[i];
                        // Each connected object goes through this same method, so its clamping and
                        // its own nested list are handled the same way.
                        NetMessage.ObjectPositionUpdate.WriteOne(ref connectedObjectData, netOutgoingMessage);
                    }
                }
                else
                {
                    //Indicate we did not write an array
                    netOutgoingMessage.WriteRangedInteger(0, 1000, 0);
                }

                return netOutgoingMessage;
            }

            /// <summary>
            /// Clamps to [min, max]; for example, 250 against ±200 gives 200, and -250 gives -200.
            /// </summary>
            private static float AssureValue(float value, float min, float max)
            {
                if (value < min)
                    return min;
                else if (value > max)
                    return max;

                return value;
            }

            /// <summary>
            /// Clamps each axis independently.
            /// </summary>
            private static Vector2 AssureValue(Vector2 value, Vector2 min, Vector2 max)
            {
                Vector2 valueNew;
                valueNew.X = value.X < min.X ? min.X : value.X > max.X ? max.X : value.X;
                valueNew.Y = value.Y < min.Y ? min.Y : value.Y > max.Y ? max.Y : value.Y;
                return valueNew;
            }

            private static void WriteRelativeDirections(NetOutgoingMessage netOutgoingMessage, ref NetMessage.ObjectPositionUpdate.Data.RelativeDirections relativeDirections)
            {
                WriteRelativeData(netOutgoingMessage, ref relativeDirections.Down);
                WriteRelativeData(netOutgoingMessage, ref relativeDirections.Up);
                WriteRelativeData(netOutgoingMessage, ref relativeDirections.Left);
                WriteRelativeData(netOutgoingMessage, ref relativeDirections.Right);
            }

            private static void WriteRelativeData(NetOutgoingMessage netOutgoingMessage, ref NetMessage.ObjectPositionUpdate.Data.RelativeData relativeData)
            {
                // A BodyID of 0 marks the record as absent and costs one false bit. Otherwise the
                // id, fixture index, fraction, position and body angle follow.
                if (relativeData.BodyID != 0)
                {
                    netOutgoingMessage.Write(true);
                    NetMessage.WriteShortID(netOutgoingMessage, relativeData.BodyID);

                    netOutgoingMessage.Write(relativeData.TileFixtureIndex);

                    // The fraction is forced into 0 to 1 and sent in 20 bits, a step of about
                    // 0.00000095.
                    netOutgoingMessage.WriteRangedSingle(Math.Max(0, Math.Min(relativeData.Fraction, 1.0f)), 0.0f, 1.0f, 20);

                    relativeData.Position = AssureValue(relativeData.Position, new Vector2(-4000.0f, -4000.0f), new Vector2(4000.0f, 4000.0f));
                    netOutgoingMessage.WriteRangedSingle(relativeData.Position.X, -4000.0f, 4000.0f, 22);
                    netOutgoingMessage.WriteRangedSingle(relativeData.Position.Y, -4000.0f, 4000.0f, 22);

                    netOutgoingMessage.Write(relativeData.BodyAngle);
                }
                else
                {
                    netOutgoingMessage.Write(false);
                }
            }

            /// <summary>
            /// Must read the four directions in the same order WriteRelativeDirections writes them:
            /// down, up, left, right.
            /// </summary>
            private static void ReadRelativeDirections(NetIncomingMessage netIncomingMessage, ref NetMessage.ObjectPositionUpdate.Data.RelativeDirections relativeDirections)
            {
                ReadRelativeData(netIncomingMessage, ref relativeDirections.Down);
                ReadRelativeData(netIncomingMessage, ref relativeDirections.Up);
                ReadRelativeData(netIncomingMessage, ref relativeDirections.Left);
                ReadRelativeData(netIncomingMessage, ref relativeDirections.Right);
            }

        }
    }
}
