/*
 * Holds one object's physics snapshot for position updates and reads the optional contact data for
 * each of its four sides. A Data instance is filled through SetData, which also clears the four
 * relative BodyIDs and the connected count. After that, RelativePositionData can be filled from a
 * player's contact data, and the preallocated connected entries can be filled in place. Each
 * relative entry uses BodyID 0 as its empty marker: both the player copy and ReadRelativeData set
 * only BodyID to 0 when nothing is present, leaving the other fields as they were.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace SFD
{
    public static partial class NetMessage
    {
        public static partial class ObjectPositionUpdate
        {
            /// <summary>
            /// Unreliable delivery: Lidgren does not resend a lost message, so an update may never
            /// arrive or may arrive out of order.
            /// </summary>
            public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.Unreliable, 0);
            /// <summary>
            /// ReliableOrdered counterpart of Delivery; Lidgren resends these messages and hands
            /// them over in send order.
            /// </summary>
            public static NET_DELIVERY SyncedDelivery = new NET_DELIVERY(NetDeliveryMethod.ReliableOrdered, 31);
            private static Data[] m_readDataArr = new Data[40];
            /// <summary>
            /// A class rather than a struct, so an instance is refilled in place and shared by
            /// reference; each connected entry is itself a Data.
            /// </summary>
            public class Data
            {
                public int ID;
                public ushort MessageCount;
                public byte MoveSequence;
                public Vector2 Position;
                public Vector2 Velocity;
                /// <summary>
                /// A struct field, so the calls that fill it change this instance's copy directly.
                /// </summary>
                public RelativeDirections RelativePositionData;
                public float Angle;
                public float AngularVelocity;
                public bool Awake;
                public bool IsDynamic;
                public float ObjectHP;
                public Data[] ConnectedObjectsPosData;
                /// <summary>
                /// Number of leading ConnectedObjectsPosData entries in use; SetData resets it to 0
                /// without clearing the entries themselves.
                /// </summary>
                public int ConnectedObjectsPosDataCount;
                public int IgnoreKickVelocityForPlayerID;
                public short FaceDirection;

                internal bool PlayerSameMovement;
                /// <summary>
                /// Allocates MAX_CONNECTED_COUNT blank entries up front so connected objects can be
                /// written into existing Data objects; the entries get no connected arrays of their
                /// own, so that field stays null in them.
                /// </summary>
                public void CreateConnectedObjectsArray()
                {
                    ConnectedObjectsPosData = new Data[MAX_CONNECTED_COUNT];
                    for (int index = 0; index < MAX_CONNECTED_COUNT; index++)
                    {
                        ConnectedObjectsPosData[index] = new Data();
                    }
                }
                public Data()
                {
                }
                /// <summary>
                /// Sets all data but does not set the connected objects data or read the relative position data
                /// </summary>
                public void SetData(int id, ushort msgCount, byte moveSequence, Vector2 pos, Vector2 vel, float angle, float angularVelocity, bool awake, bool isDynamic, float objectHP,
                    int ignoreKickVelocityForPlayerID, short faceDirection)
                {
                    // Clears the four BodyIDs first so contact data from an earlier fill of this
                    // instance does not carry over; the other relative fields keep their old
                    // values, with BodyID 0 marking the side as empty.
                    RelativePositionData.Up.BodyID = 0;
                    RelativePositionData.Down.BodyID = 0;
                    RelativePositionData.Left.BodyID = 0;
                    RelativePositionData.Right.BodyID = 0;
                    ID = id;
                    MessageCount = msgCount;
                    Position = pos;
                    Velocity = vel;
                    Angle = angle;
                    AngularVelocity = angularVelocity;
                    Awake = awake;
                    ObjectHP = objectHP;
                    IsDynamic = isDynamic;
                    MoveSequence = moveSequence;
                    ConnectedObjectsPosDataCount = 0;
                    IgnoreKickVelocityForPlayerID = ignoreKickVelocityForPlayerID;
                    FaceDirection = faceDirection;
                }
                public void FlagAsFree()
                {
                }
                public struct RelativeDirections
                {
                    public RelativeData Up;
                    public RelativeData Down;
                    public RelativeData Left;
                    public RelativeData Right;
                    /// <summary>
                    /// Copies all four sides from the player's contact data. Because
                    /// RelativeDirections is a value type, call this on the RelativePositionData
                    /// field itself; calling it on a local copy changes only that copy.
                    /// </summary>
                    public void SetPlayerRelativeBodyData(ref Player.RelativeBodyData relativeBodyPlayerData, Player player)
                    {
                        SetPlayerRelativeBodyData(ref relativeBodyPlayerData.Down, ref Down, player);
                        SetPlayerRelativeBodyData(ref relativeBodyPlayerData.Up, ref Up, player);
                        SetPlayerRelativeBodyData(ref relativeBodyPlayerData.Left, ref Left, player);
                        SetPlayerRelativeBodyData(ref relativeBodyPlayerData.Right, ref Right, player);
                    }
                    private void SetPlayerRelativeBodyData(ref Player.RelativeBodyData.RelativeBodyPosition relativeSourceData,
                        ref RelativeData relativeTargetData, Player player)
                    {
                        // With a body present, it stores the body's ID, the fixture's tile index,
                        // the body's angle and the fraction. It also stores the player's world
                        // position turned into the body's local frame by GetLocalPoint, so the
                        // position is relative to that body.
                        if (relativeSourceData.Body != null)
                        {
                            relativeTargetData.BodyID = relativeSourceData.Body.BodyID;
                            relativeTargetData.TileFixtureIndex = relativeSourceData.Fixture.TileFixtureIndex;
                            relativeTargetData.BodyAngle = relativeSourceData.Body.GetAngle();
                            relativeTargetData.Fraction = relativeSourceData.Fraction;
                            relativeTargetData.Position = relativeSourceData.Body.GetLocalPoint(player.WorldBody.GetPosition());
                        }
                        else
                        {
                            // Only BodyID is cleared; the remaining fields keep whatever they held
                            // before.
                            relativeTargetData.BodyID = 0;
                        }
                    }
                }
                public struct RelativeData
                {
                    public int BodyID;
                    public byte TileFixtureIndex;
                    public float BodyAngle;
                    public float Fraction;
                    public Vector2 Position;
                }
            }

            /// <summary>
            /// Reads one side's entry: a presence bit, a short ID, a byte tile index, the fraction
            /// in 20 bits over 0..1 (steps of about 0.00000095), the local position as two 22-bit
            /// values over -4000..4000 (steps of about 0.0019), and a full 32-bit angle. The writer
            /// must use the same order, ranges and bit counts, or every later field is misread.
            /// </summary>
            private static void ReadRelativeData(NetIncomingMessage netIncomingMessage, ref Data.RelativeData relativeData)
            {
                if (netIncomingMessage.ReadBoolean())
                {
                    relativeData.BodyID = ReadShortID(netIncomingMessage);
                    relativeData.TileFixtureIndex = netIncomingMessage.ReadByte();
                    relativeData.Fraction = netIncomingMessage.ReadRangedSingle(0.0f, 1.0f, 20);
                    relativeData.Position = new Vector2(
                        netIncomingMessage.ReadRangedSingle(-4000f, 4000f, 22),
                        netIncomingMessage.ReadRangedSingle(-4000f, 4000f, 22));
                    relativeData.BodyAngle = netIncomingMessage.ReadSingle();
                }
                else
                {
                    // Absent entry: only BodyID is zeroed, which matches the player-side copy
                    // above.
                    relativeData.BodyID = 0;
                }
            }
        }
    }
}
