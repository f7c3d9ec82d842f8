/*
 * Encodes and decodes player state updates for Lidgren network messages. PlayerStatusUpdate.Data
 * is filled from a Player by SetData. Its Write and Read turn it into a compact bit stream and
 * back, and send many fields only when the action, a States entry or a leading presence bit says
 * they apply. PlayerServerWorldUpdate packs up to 15 players, each as a short ID, a status block,
 * an optional position block and two ushort counters, while PlayerClientWorldUpdate packs one
 * player in the same layout. Both reuse static read buffers and per-entry position objects, so
 * returned objects are overwritten by later calls. Each Write must keep exact field order with its
 * Read, or every later field is misread.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Box2D.XNA;
using Lidgren.Network;
using SFD.Tiles;
using SFD.Weapons;
using SFD.States;
namespace SFD
{
    public static partial class NetMessage
    {
        public static class PlayerStatusUpdate
        {
            /// <summary>
            /// One player's status snapshot, filled by SetData on the sending side and by Read on
            /// the receiving side. Fields whose condition is off on the wire come back as fixed
            /// defaults such as 0 or -1, not the sender's value.
            /// </summary>
            public class Data
            {
                /// <summary>
                /// Sent as a ranged integer over -1..1, which takes 2 bits, so only values in that
                /// range survive the round trip.
                /// </summary>
                public PlayerMovement Movement;
                /// <summary>
                /// Sent over 0..127 in 7 bits; its value also decides whether aim values and block
                /// time follow in the stream.
                /// </summary>
                public PlayerAction PlayerAction;
                /// <summary>
                /// Sent as one bit: 1 maps to true, and any other value reads back as -1.
                /// </summary>
                public int LastDirectionX;
                public PlayerMovement VirtualKeyboardLastMovement;
                /// <summary>
                /// -1 means none. It travels as a pair with HoldingPlayer, and the pair is left out
                /// only when both are -1.
                /// </summary>
                public int CaughtByPlayerID;
                /// <summary>
                /// Sent only when above 0; otherwise Read sets it to 0.
                /// </summary>
                public int RocketRideProjectile;
                public int HoldingPlayer;
                public int ClimbingDirection;
                /// <summary>
                /// 0 when there is no cover object; sent only when States[14] is set.
                /// </summary>
                public int CoverObjectID;
                /// <summary>
                /// Sent over -1..126, a span of 127 that fits in 7 bits, as is WeaponQueued.
                /// </summary>
                public WeaponItemType WeaponDrawn;
                public WeaponItemType WeaponQueued;
                /// <summary>
                /// Write sends one bit per entry using the array's own length, while Read always
                /// reads 32, so the array must hold exactly 32 entries. Entries 0, 1, 7, 12, 14 and
                /// 17 also gate optional fields later in the stream.
                /// </summary>
                public bool[] States;
                public float AimAngle;
                public float AimSpeed;
                public float DiveRotation;
                public float CurrentTargetSpeedX;
                public float CurrentSpeedX;
                /// <summary>
                /// Sent only when States[12] is set, quantized like the timers below.
                /// </summary>
                public float LastTimeStagger;
                /// <summary>
                /// Quantized over 0..10000 in 16 bits, a step of 10000/65535, about 0.15. It is
                /// sent only when above 0, behind its own presence bit, as is TimeBlockCooldown.
                /// </summary>
                public float TimeDazed;
                /// <summary>
                /// Sent only when PlayerAction is Block, with no presence bit of its own.
                /// </summary>
                public float TimeBlock;
                public float TimeBlockCooldown;
                /// <summary>
                /// Clamped to 0..500 and sent in 8 bits, a step of about 1.96.
                /// </summary>
                public float ShakeTimerTotal;
                /// <summary>
                /// 0 when not standing on a body; sent only when States[0] is set.
                /// </summary>
                public int StandingOnBodyID;
                /// <summary>
                /// -1 marks no ledge, and then none of the LedgeGrab fields are sent.
                /// </summary>
                public int LedgeGrabBodyID;
                /// <summary>
                /// Fixture and vertex indices go out as full bytes.
                /// </summary>
                public byte LedgeGrabFixtureIndex;
                public byte LedgeGrabVertexIndex;
                /// <summary>
                /// Sent as a single bit, so only 0 or 1 survive.
                /// </summary>
                public byte LedgeGrabVertexNormalIndex;
                /// <summary>
                /// Sent over 0..3 in 2 bits.
                /// </summary>
                public byte ClimbDropCount;
                public int LedgeGrabDirectionX;
                /// <summary>
                /// Two full floats, sent only when States[1] is set; otherwise Read leaves the zero
                /// vector.
                /// </summary>
                public Vector2 AirControlBaseVelocity;
                /// <summary>
                /// Only each meter's CurrentValue is sent, over 0..100 in 10 bits, a step of about
                /// 0.098. Read rebuilds the meters from 100 and that value.
                /// </summary>
                public BarMeter Health;
                public BarMeter Energy;
                public BarMeter Armor;
                /// <summary>
                /// Frame indices of the first two sub-animations, each sent over 0..15 in 4 bits.
                /// </summary>
                public int AnimFrameA;
                public int AnimFrameB;
                /// <summary>
                /// Sent over 0..7 in 3 bits.
                /// </summary>
                public byte WallDivingCount;

                public Data()
                {
                }



                /// <summary>
                /// Captures the player's current state for sending. Reference fields such as States
                /// and the three meters are assigned from what the player returns. Every field
                /// Write reads is set here, so SetData must run before Write on a fresh Data.
                /// </summary>
                public void SetData(Player player)
                {
                    this.Movement = player.Movement;
                    this.PlayerAction = player.CurrentAction;
                    this.LastDirectionX = player.LastDirectionX;
                    this.VirtualKeyboardLastMovement = player.VirtualKeyboardLastMovement;
                    this.CaughtByPlayerID = player.CaughtByPlayerID;
                    // No cover object maps to 0, which is also what Read produces when States[14]
                    // is off.
                    this.CoverObjectID = player.CoverObject != null ? player.CoverObject.ObjectID : 0;
                    this.HoldingPlayer = player.HoldingPlayerID;
                    this.RocketRideProjectile = player.RocketRideProjectileWorldID;
                    this.ClimbingDirection = player.ClimbingDirection;
                    this.WeaponDrawn = player.CurrentWeaponDrawn;
                    this.WeaponQueued = player.CurrentWeaponQueued;
                    this.LastTimeStagger = player.LastStaggerTime;
                    this.TimeDazed = player.TimeSequence.TimeDazed;
                    this.TimeBlock = player.TimeSequence.TimeBlock;
                    this.TimeBlockCooldown = player.TimeSequence.TimeBlockCooldown;
                    this.ShakeTimerTotal = player.Shake.TimerTotal;
                    this.States = player.GetStates();
                    this.AimAngle = player.AimAngle;
                    this.AimSpeed = player.AimSpeed;
                    this.DiveRotation = player.DiveRotation;
                    this.CurrentTargetSpeedX = player.CurrentTargetSpeed.X;
                    this.CurrentSpeedX = player.CurrentSpeed.X;
                    this.AirControlBaseVelocity = player.AirControlBaseVelocity;
                    // Without a ledge body, the fields get the same defaults Read uses when the
                    // ledge bit is clear, and -1 is the marker Write tests for.
                    if (player.LedgeGrabData.Body != null)
                    {
                        this.LedgeGrabBodyID = player.LedgeGrabData.Body.BodyID;
                        this.LedgeGrabFixtureIndex = player.LedgeGrabData.FixtureIndex;
                        this.LedgeGrabVertexIndex = player.LedgeGrabData.VertexIndex;
                        this.LedgeGrabVertexNormalIndex = player.LedgeGrabData.VertexNormalIndex;
                        this.LedgeGrabDirectionX = player.LedgeGrabData.GrabDirectionX;
                    }
                    else
                    {
                        this.LedgeGrabBodyID = -1;
                        this.LedgeGrabFixtureIndex = 0;
                        this.LedgeGrabVertexIndex = 0;
                        this.LedgeGrabVertexNormalIndex = 0;
                        this.LedgeGrabDirectionX = 1;
                    }
                    this.ClimbDropCount = player.GetClimbDropCount();
                    this.Health = player.Health;
                    this.Energy = player.Energy;
                    this.Armor = player.Armor;
                    if (player.StandingOnBody != null)
                    {
                        // The ID comes from the BodyData read off the body, not from the Body
                        // object.
                        this.StandingOnBodyID = BodyData.Read(player.StandingOnBody).BodyID;
                    }
                    else
                    {
                        this.StandingOnBodyID = 0;
                    }
                    // Needs at least two sub-animations; entries 0 and 1 feed AnimFrameA and
                    // AnimFrameB.
                    this.AnimFrameA = player.GetSubAnimations()[0].GetCurrentFrameIndex();
                    this.AnimFrameB = player.GetSubAnimations()[1].GetCurrentFrameIndex();
                    this.WallDivingCount = player.GetWallDivingCount();
                }

                public void FlagAsFree()
                {
                }
            }

            /// <summary>
            /// Decodes one status block in the exact order Write emits it, and always allocates a
            /// new Data. Each conditional field is read only when the same test Write used holds
            /// here. That test is either a presence bit just read or a value decoded earlier, such
            /// as PlayerAction or a States entry, so PlayerAction and States must be decoded before
            /// the fields they gate.
            /// </summary>
            public static Data Read(NetIncomingMessage netIncomingMessage)
            {
                Data returnData = new Data();
                returnData.Movement = (PlayerMovement)netIncomingMessage.ReadRangedInteger(-1, 1);
                returnData.PlayerAction = (PlayerAction)netIncomingMessage.ReadRangedInteger(0, 127);
                if(returnData.PlayerAction == PlayerAction.ManualAim)
                {
                    // Present only for ManualAim. The angle span of about 5.14 over 16 bits gives
                    // a step near 0.0000785, and the speed span of 2.272 a step near 0.0000347.
                    returnData.AimAngle = netIncomingMessage.ReadRangedSingle(-2.5707965f, 2.5707965f, 16);
                    returnData.AimSpeed = netIncomingMessage.ReadRangedSingle(-1.136f, 1.136f, 16);
                }
                else
                {
                    returnData.AimAngle = 0;
                    returnData.AimSpeed = 0;
                }
                returnData.LastDirectionX = netIncomingMessage.ReadBoolean() ? 1 : -1;
                returnData.VirtualKeyboardLastMovement = (PlayerMovement)netIncomingMessage.ReadRangedInteger(-1, 1);
                returnData.WeaponDrawn = (WeaponItemType)netIncomingMessage.ReadRangedInteger(-1, 126);
                returnData.WeaponQueued = (WeaponItemType)netIncomingMessage.ReadRangedInteger(-1, 126);
                // Fixed at 32 entries; the loop always consumes 32 bits.
                returnData.States = new bool[32];
                for (int i = 0; i < returnData.States.Length; i++)
                {
                    returnData.States[i] = netIncomingMessage.ReadBoolean();
                }
                // One presence bit covers both IDs; when it is clear, both fall back to -1.
                if (netIncomingMessage.ReadBoolean())
                {
                    returnData.CaughtByPlayerID = netIncomingMessage.ReadInt32();
                    returnData.HoldingPlayer = netIncomingMessage.ReadInt32();
                }
                else
                {
                    returnData.CaughtByPlayerID = -1;
                    returnData.HoldingPlayer = -1;
                }
                if (netIncomingMessage.ReadBoolean())
                {
                    returnData.RocketRideProjectile = netIncomingMessage.ReadInt32();
                }
                else
                {
                    returnData.RocketRideProjectile = 0;
                }
                // A cleared bit means the sender's timer was 0 or less, and it becomes exactly 0
                // here.
                if(netIncomingMessage.ReadBoolean())
                {
                    returnData.TimeDazed = netIncomingMessage.ReadRangedSingle(0, 10000, 16);
                }
                else
                {
                    returnData.TimeDazed = 0;
                }
                if (netIncomingMessage.ReadBoolean())
                {
                    returnData.TimeBlockCooldown = netIncomingMessage.ReadRangedSingle(0, 10000, 16);
                }
                else
                {
                    returnData.TimeBlockCooldown = 0;
                }
                if (netIncomingMessage.ReadBoolean())
                {
                    returnData.ShakeTimerTotal = netIncomingMessage.ReadRangedSingle(0, 500f, 8);
                }
                else
                {
                    returnData.ShakeTimerTotal = 0;
                }
                // No presence bit: the block time follows only when the decoded action is Block.
                if (returnData.PlayerAction == PlayerAction.Block)
                {
                    returnData.TimeBlock = netIncomingMessage.ReadRangedSingle(0, 10000, 16);
                }
                else
                {
                    returnData.TimeBlock = 0;
                }
                // States[12], [7] and [17] gate stagger time, dive rotation and climbing direction
                // without extra bits. DiveRotation is read as a full 32-bit float.
                if (returnData.States[12])
                {
                    returnData.LastTimeStagger = netIncomingMessage.ReadRangedSingle(0, 10000, 16);
                }
                else
                {
                    returnData.LastTimeStagger = 0;
                }
                if (returnData.States[7])
                {
                    returnData.DiveRotation = netIncomingMessage.ReadFloat();
                }
                else
                {
                    returnData.DiveRotation = 0;
                }
                if (returnData.States[17])
                {
                    returnData.ClimbingDirection = netIncomingMessage.ReadRangedInteger(-1, 1);
                }
                else
                {
                    returnData.ClimbingDirection = 0;
                }
                // A set bit brings body ID, fixture and vertex bytes, then one bit each for the
                // normal index and the grab direction.
                if (netIncomingMessage.ReadBoolean())
                {
                    returnData.LedgeGrabBodyID = netIncomingMessage.ReadInt32();
                    returnData.LedgeGrabFixtureIndex = netIncomingMessage.ReadByte();
                    returnData.LedgeGrabVertexIndex = netIncomingMessage.ReadByte();
                    returnData.LedgeGrabVertexNormalIndex = netIncomingMessage.ReadBoolean() ? (byte)1 : (byte)0;
                    returnData.LedgeGrabDirectionX = netIncomingMessage.ReadBoolean() ? 1 : -1;
                }
                else
                {
                    returnData.LedgeGrabBodyID = -1;
                    returnData.LedgeGrabFixtureIndex = 0;
                    returnData.LedgeGrabVertexIndex = 0;
                    returnData.LedgeGrabVertexNormalIndex = 0;
                    returnData.LedgeGrabDirectionX = 1;
                }
                returnData.ClimbDropCount = (byte)netIncomingMessage.ReadRangedInteger(0, 3);
                // A leading bit picks the half range: true decodes over 0..100 and false over
                // -100..0, each in 15 bits, a step of about 0.003.
                if (netIncomingMessage.ReadBoolean())
                {
                    returnData.CurrentTargetSpeedX = netIncomingMessage.ReadRangedSingle(0, 100, 15);
                }
                else
                {
                    returnData.CurrentTargetSpeedX = netIncomingMessage.ReadRangedSingle(-100, 0, 15);
                }
                if (netIncomingMessage.ReadBoolean())
                {
                    returnData.CurrentSpeedX = netIncomingMessage.ReadRangedSingle(0, 100, 15);
                }
                else
                {
                    returnData.CurrentSpeedX = netIncomingMessage.ReadRangedSingle(-100, 0, 15);
                }
                // Skipped when States[1] is off, leaving the vector at zero.
                if (returnData.States[1])
                {
                    returnData.AirControlBaseVelocity.X = netIncomingMessage.ReadFloat();
                    returnData.AirControlBaseVelocity.Y = netIncomingMessage.ReadFloat();
                }
                // Both IDs default to 0 and are overwritten only when States[0] or States[14] says
                // they follow.
                returnData.StandingOnBodyID = 0;
                if (returnData.States[0])
                {
                    returnData.StandingOnBodyID = netIncomingMessage.ReadInt32();
                }
                returnData.CoverObjectID = 0;
                if (returnData.States[14])
                {
                    returnData.CoverObjectID = netIncomingMessage.ReadInt32();
                }
                // Health, Energy and Armor are read in this fixed order, matching Write.
                if (returnData.Health == null)
                {
                    returnData.Health = new BarMeter(100, netIncomingMessage.ReadRangedSingle(0, 100, 10));
                }
                else
                {
                    returnData.Health.SetData(100, netIncomingMessage.ReadRangedSingle(0, 100, 10));
                }
                if (returnData.Energy == null)
                {
                    returnData.Energy = new BarMeter(100, netIncomingMessage.ReadRangedSingle(0, 100, 10));
                }
                else
                {
                    returnData.Energy.SetData(100, netIncomingMessage.ReadRangedSingle(0, 100, 10));
                }
                if (returnData.Armor == null)
                {
                    returnData.Armor = new BarMeter(100, netIncomingMessage.ReadRangedSingle(0, 100, 10));
                }
                else
                {
                    returnData.Armor.SetData(100, netIncomingMessage.ReadRangedSingle(0, 100, 10));
                }
                // Frame indices and the wall-diving count close the block, with no conditions.
                returnData.AnimFrameA = netIncomingMessage.ReadRangedInteger(0, 15);
                returnData.AnimFrameB = netIncomingMessage.ReadRangedInteger(0, 15);
                returnData.WallDivingCount = (byte)netIncomingMessage.ReadRangedInteger(0, 7);

                return returnData;
            }

            /// <summary>
            /// Appends one status block to the message and returns that same message. It writes no
            /// message type tag, so it is used inside a larger message. States, Health, Energy and
            /// Armor are dereferenced and must be non-null.
            /// </summary>
            public static NetOutgoingMessage Write(ref Data dataToWrite, NetOutgoingMessage netOutgoingMessage)
            {
                netOutgoingMessage.WriteRangedInteger(-1, 1, (int)dataToWrite.Movement);
                netOutgoingMessage.WriteRangedInteger(0, 127, (int)dataToWrite.PlayerAction);
                // Read checks the same action after decoding PlayerAction, so both sides agree on
                // whether the aim values are there.
                if(dataToWrite.PlayerAction == PlayerAction.ManualAim)
                {
                    netOutgoingMessage.WriteRangedSingle(dataToWrite.AimAngle, -2.5707965f, 2.5707965f, 16);
                    netOutgoingMessage.WriteRangedSingle(dataToWrite.AimSpeed, -1.136f, 1.136f, 16);
                }
                netOutgoingMessage.Write(dataToWrite.LastDirectionX == 1);
                netOutgoingMessage.WriteRangedInteger(-1, 1, (int)dataToWrite.VirtualKeyboardLastMovement);
                netOutgoingMessage.WriteRangedInteger(-1, 126, (int)dataToWrite.WeaponDrawn);
                netOutgoingMessage.WriteRangedInteger(-1, 126, (int)dataToWrite.WeaponQueued);
                for (int i = 0; i < dataToWrite.States.Length; i++)
                {
                    netOutgoingMessage.Write(dataToWrite.States[i]);
                }
                // The pair is sent if either ID differs from -1. For example, HoldingPlayer 5 with
                // CaughtByPlayerID -1 still writes both.
                if (dataToWrite.HoldingPlayer != -1 || dataToWrite.CaughtByPlayerID != -1)
                {
                    netOutgoingMessage.Write(true);
                    netOutgoingMessage.Write(dataToWrite.CaughtByPlayerID);
                    netOutgoingMessage.Write(dataToWrite.HoldingPlayer);
                }
                else
                {
                    netOutgoingMessage.Write(false);
                }
                // Only positive IDs are sent; 0 or a negative value goes out as a clear bit and
                // reads back as 0.
                if (dataToWrite.RocketRideProjectile > 0)
                {
                    netOutgoingMessage.Write(true);
                    netOutgoingMessage.Write(dataToWrite.RocketRideProjectile);
                }
                else
                {
                    netOutgoingMessage.Write(false);
                }
                // A timer at or below 0 costs one bit, and a positive one adds 16 bits. For
                // example, TimeDazed 250 gives 65535 × 0.025 = 1638.375, truncated to 1638, which
                // decodes to about 249.94.
                if (dataToWrite.TimeDazed > 0)
                {
                    netOutgoingMessage.Write(true);
                    netOutgoingMessage.WriteRangedSingle(Math.Max(dataToWrite.TimeDazed, 0), 0, 10000, 16);
                }
                else
                {
                    netOutgoingMessage.Write(false);
                }
                if (dataToWrite.TimeBlockCooldown > 0)
                {
                    netOutgoingMessage.Write(true);
                    netOutgoingMessage.WriteRangedSingle(Math.Max(dataToWrite.TimeBlockCooldown, 0), 0, 10000, 16);
                }
                else
                {
                    netOutgoingMessage.Write(false);
                }
                if (dataToWrite.ShakeTimerTotal > 0)
                {
                    netOutgoingMessage.Write(true);
                    // 600 would be clamped and sent as 500. The 8-bit encoding maps 0..500 onto
                    // 0..255.
                    netOutgoingMessage.WriteRangedSingle(Math.Max(Math.Min(dataToWrite.ShakeTimerTotal, 500f),0), 0, 500f, 8);
                }
                else
                {
                    netOutgoingMessage.Write(false);
                }
                // These four fields have no presence bit. Read knows they follow from PlayerAction
                // and the States entries it decoded earlier.
                if (dataToWrite.PlayerAction == PlayerAction.Block)
                {
                    netOutgoingMessage.WriteRangedSingle(Math.Max(dataToWrite.TimeBlock, 0), 0, 10000, 16);
                }
                if (dataToWrite.States[12])
                {
                    netOutgoingMessage.WriteRangedSingle(Math.Max(dataToWrite.LastTimeStagger, 0), 0, 10000, 16);
                }
                if (dataToWrite.States[7])
                {
                    netOutgoingMessage.Write(dataToWrite.DiveRotation);
                }
                if (dataToWrite.States[17])
                {
                    netOutgoingMessage.WriteRangedInteger(-1, 1, dataToWrite.ClimbingDirection);
                }
                // -1 is the only no-ledge marker; any other ID, including 0, sends the full ledge
                // block.
                if (dataToWrite.LedgeGrabBodyID != -1)
                {
                    netOutgoingMessage.Write(true);
                    netOutgoingMessage.Write(dataToWrite.LedgeGrabBodyID);
                    netOutgoingMessage.Write(dataToWrite.LedgeGrabFixtureIndex);
                    netOutgoingMessage.Write(dataToWrite.LedgeGrabVertexIndex);
                    // Any normal index other than 1 goes out as false and reads back as 0.
                    netOutgoingMessage.Write(dataToWrite.LedgeGrabVertexNormalIndex == 1 ? true : false);
                    netOutgoingMessage.Write(dataToWrite.LedgeGrabDirectionX == 1 ? true: false);
                }
                else
                {
                    netOutgoingMessage.Write(false);
                }
                // Must stay within 0..3 to fit the 2-bit field.
                netOutgoingMessage.WriteRangedInteger(0, 3, dataToWrite.ClimbDropCount);
                // A magnitude below 0.0001 is sent as exactly 0 in the positive half. Otherwise
                // the sign bit picks 0..100 or -100..0, so magnitudes must stay within 100. For
                // example, -3.5 writes false, then 32767 × 0.965 truncated to 31620, which Read
                // turns back into about -3.5005.
                if (Math.Abs(dataToWrite.CurrentTargetSpeedX) < 0.0001)
                {
                    netOutgoingMessage.Write(true);
                    netOutgoingMessage.WriteRangedSingle(0f, 0, 100, 15);
                }
                else if(dataToWrite.CurrentTargetSpeedX > 0)
                {
                    netOutgoingMessage.Write(true);
                    netOutgoingMessage.WriteRangedSingle(dataToWrite.CurrentTargetSpeedX, 0f, 100, 15);
                }
                else
                {
                    netOutgoingMessage.Write(false);
                    netOutgoingMessage.WriteRangedSingle(dataToWrite.CurrentTargetSpeedX, -100, 0f, 15);
                }
                // Same sign-bit scheme as the target speed above.
                if (Math.Abs(dataToWrite.CurrentSpeedX) < 0.0001)
                {
                    netOutgoingMessage.Write(true);
                    netOutgoingMessage.WriteRangedSingle(0f, 0, 100, 15);
                }
                else if (dataToWrite.CurrentSpeedX > 0)
                {
                    netOutgoingMessage.Write(true);
                    netOutgoingMessage.WriteRangedSingle(dataToWrite.CurrentSpeedX, 0f, 100, 15);
                }
                else
                {
                    netOutgoingMessage.Write(false);
                    netOutgoingMessage.WriteRangedSingle(dataToWrite.CurrentSpeedX, -100, 0f, 15);
                }
                // Full floats, so no quantization applies to the air-control velocity.
                if (dataToWrite.States[1])
                {
                    netOutgoingMessage.Write(dataToWrite.AirControlBaseVelocity.X);
                    netOutgoingMessage.Write(dataToWrite.AirControlBaseVelocity.Y);
                }
                if (dataToWrite.States[0])
                {
                    netOutgoingMessage.Write(dataToWrite.StandingOnBodyID);
                }
                if (dataToWrite.States[14])
                {
                    netOutgoingMessage.Write(dataToWrite.CoverObjectID);
                }
                // Only the current values are sent; Read builds new meters from them.
                netOutgoingMessage.WriteRangedSingle(dataToWrite.Health.CurrentValue, 0, 100, 10);
                netOutgoingMessage.WriteRangedSingle(dataToWrite.Energy.CurrentValue, 0, 100, 10);
                netOutgoingMessage.WriteRangedSingle(dataToWrite.Armor.CurrentValue, 0, 100, 10);
                // Frames must be 0..15 and the wall-diving count 0..7 to fit their bit widths.
                netOutgoingMessage.WriteRangedInteger(0, 15, dataToWrite.AnimFrameA);
                netOutgoingMessage.WriteRangedInteger(0, 15, dataToWrite.AnimFrameB);
                netOutgoingMessage.WriteRangedInteger(0, 7, (int)dataToWrite.WallDivingCount);
                return netOutgoingMessage;
            }
        }

        /// <summary>
        /// Batches status and optional position for up to MAX_COUNT players into one message tagged
        /// PlayerWorldUpdate.
        /// </summary>
        public static class PlayerServerWorldUpdate
        {
            /// <summary>
            /// Unreliable delivery on channel 0: packets may be lost, duplicated or reordered, and
            /// nothing here resends them.
            /// </summary>
            public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.Unreliable, 0);

            /// <summary>
            /// Caps entries per message and fixes the count field at 0..15, which takes 4 bits.
            /// </summary>
            public const int MAX_COUNT = 15;
            /// <summary>
            /// Shared buffer returned by Read. Each Read overwrites its slots, so callers must take
            /// what they need before the next Read, and only the first count slots belong to the
            /// current message.
            /// </summary>
            private static Data[] m_readDataArr = new Data[MAX_COUNT]; //NEVER WRITE DATA ON THIS

            /// <summary>
            /// One player's entry: ID, both counters, a status block and an optional position
            /// block.
            /// </summary>
            public class Data
            {
                public int PlayerID;
                public ushort MessageCount; //Client side keeps track of the latest message count to remove duplicates
                public ushort ClientMovementMasterSequenceCount; //Player.ClientMovementMasterSequenceCount
                /// <summary>
                /// Reused across SetDataFromServer calls. On the receiving side, Read replaces it
                /// with a new object each time.
                /// </summary>
                public PlayerStatusUpdate.Data StatusData;
                public ObjectPositionUpdate.Data PositionData;

                private ObjectPositionUpdate.Data m_internalPosDataInMemory; //This is to prevent recreating new data for every function call (better load to GC)


                public Data()
                {

                }

                /// <summary>
                /// Fills the entry for sending. It stores the ID and both counters and refreshes
                /// StatusData in place. When the player has a world body, it fills the reused
                /// position object from body position, velocity, angle and angular velocity plus
                /// relative body data. PositionData then refers to that internal object, so a later
                /// call on the same entry overwrites what earlier callers saw. With no world body,
                /// PositionData is null, which Write sends as one false bit.
                /// </summary>
                public void SetDataFromServer(Player player, ushort msgCount, ushort msgClientMasterMovementSequenceCount)
                {
                    PlayerID = player.GetID();
                    this.MessageCount = msgCount;
                    this.ClientMovementMasterSequenceCount = msgClientMasterMovementSequenceCount;

                    if (StatusData == null) { StatusData = new PlayerStatusUpdate.Data(); }
                    StatusData.SetData(player);

                    if (player.WorldBody != null)
                    {
                        if (m_internalPosDataInMemory == null) { m_internalPosDataInMemory = new ObjectPositionUpdate.Data(); }
                        
                        m_internalPosDataInMemory.SetData(player.GetID(), this.MessageCount, player.ObjectData.BodyData.MoveSequence,
                                              player.WorldBody.GetPosition(), player.WorldBody.GetLinearVelocity(), player.WorldBody.GetAngle(), player.WorldBody.GetAngularVelocity(), 
                                              true, true, 
                                              player.Health.CurrentValue, 0, 1);

                        // The relative body data is gathered into a local struct, then handed by
                        // reference to the position object's relative data.
                        Player.RelativeBodyData rbdata = new Player.RelativeBodyData();
                        player.GetRelativeBodyData(out rbdata);
                        m_internalPosDataInMemory.RelativePositionData.SetPlayerRelativeBodyData(ref rbdata, player);

                        PositionData = m_internalPosDataInMemory;
                    }
                    else
                    {
                        PositionData = null;
                    }
                }
            }

            /// <summary>
            /// Reads the count, then refills that many slots of the shared buffer in the order
            /// Write used. The message type tag must already have been consumed. Slots are created
            /// on first use and kept across calls.
            /// </summary>
            public static Data[] Read(NetIncomingMessage netIncomingMessage, out int count)
            {
                // The ranged read cannot exceed MAX_COUNT, so the loop stays inside the 15-slot
                // buffer.
                count = netIncomingMessage.ReadRangedInteger(0, MAX_COUNT);
                Data data = null;
                for (int i = 0; i < count; i++)
                {
                    if (m_readDataArr[i] == null) { m_readDataArr[i] = new Data(); }
                    data = m_readDataArr[i];
                    data.PlayerID = NetMessage.ReadShortID(netIncomingMessage);
                    if (data.StatusData != null) { data.StatusData.FlagAsFree(); }
                    // PlayerStatusUpdate.Read always returns a new object, which replaces the
                    // slot's previous status.
                    data.StatusData = PlayerStatusUpdate.Read(netIncomingMessage);
                    if (netIncomingMessage.ReadBoolean())
                    {
                        data.PositionData = ObjectPositionUpdate.ReadOne(netIncomingMessage, null, 0);
                    }
                    else
                    {
                        data.PositionData = null;
                    }
                    // The two counters come after the optional position block, as unsigned 16-bit
                    // values.
                    data.MessageCount = netIncomingMessage.ReadUInt16();
                    data.ClientMovementMasterSequenceCount = netIncomingMessage.ReadUInt16();
                }
                return m_readDataArr;
            }

            /// <summary>
            /// Writes the PlayerWorldUpdate tag, the count and then the first count entries of
            /// dataToWrite; later entries are ignored. It throws when count exceeds MAX_COUNT,
            /// because the ranged count field only covers 0..15.
            /// </summary>
            public static NetOutgoingMessage Write(ref Data[] dataToWrite, int count, NetOutgoingMessage netOutgoingMessage)
            {
                if (count > MAX_COUNT) { throw new Exception("Error: NetMessage.PlayerWorldUpdate.Write() invalid size of data"); }

                Data data = null;

                NetMessage.WriteDataType(MessageType.PlayerWorldUpdate, netOutgoingMessage);
                netOutgoingMessage.WriteRangedInteger(0, MAX_COUNT, count);

                for (int i = 0; i < count; i++)
                {
                    // Each entry written must have non-null StatusData with its meters and States
                    // set.
                    data = dataToWrite[i];

                    NetMessage.WriteShortID(netOutgoingMessage, data.PlayerID);
                    PlayerStatusUpdate.Write(ref data.StatusData, netOutgoingMessage);
                    // A presence bit tells Read whether a position block follows.
                    if (data.PositionData != null)
                    {
                        netOutgoingMessage.Write(true);
                        ObjectPositionUpdate.WriteOne(ref data.PositionData, netOutgoingMessage);
                    }
                    else
                    {
                        netOutgoingMessage.Write(false);
                    }

                    // Counters go last, matching the order Read consumes them.
                    netOutgoingMessage.Write(data.MessageCount);
                    netOutgoingMessage.Write(data.ClientMovementMasterSequenceCount);
                }

                return netOutgoingMessage;
            }
        }

        /// <summary>
        /// Single-player form of the same entry layout, tagged PlayerClientWorldUpdate and sent
        /// without a count.
        /// </summary>
        public static class PlayerClientWorldUpdate
        {
            /// <summary>
            /// Unreliable delivery on channel 0, as for the server batch.
            /// </summary>
            public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.Unreliable, 0);

            public const int MAX_COUNT = 15;
            /// <summary>
            /// One reusable Data returned by every Read, created on first use; each Read overwrites
            /// it.
            /// </summary>
            private static Data m_readDataArr = null; //NEVER WRITE DATA ON THIS

            public class Data
            {
                public int PlayerID;
                public ushort MessageCount; //Client side keeps track of the latest message count to remove duplicates
                public ushort ClientMovementMasterSequenceCount; //Player.ClientMovementMasterSequenceCount
                public PlayerStatusUpdate.Data StatusData;
                public ObjectPositionUpdate.Data PositionData;

                private ObjectPositionUpdate.Data m_internalPosDataInMemory; //This is to prevent recreating new data for every function call (better load to GC)

                public Data()
                {

                }

                /// <summary>
                /// Fills the entry the same way as the server entry's SetDataFromServer, reusing
                /// StatusData and the internal position object. PositionData points at that object
                /// or is null when there is no world body.
                /// </summary>
                public void SetData(Player player, ushort msgCount, ushort msgClientMovementMasterSequenceCount)
                {
                    PlayerID = player.GetID();
                    this.MessageCount = msgCount;
                    this.ClientMovementMasterSequenceCount = msgClientMovementMasterSequenceCount;

                    if (StatusData == null) { StatusData = new PlayerStatusUpdate.Data(); }
                    StatusData.SetData(player);

                    if (player.WorldBody != null)
                    {
                        if (m_internalPosDataInMemory == null) { m_internalPosDataInMemory = new ObjectPositionUpdate.Data(); }
                        
                        m_internalPosDataInMemory.SetData(player.GetID(), this.MessageCount, player.ObjectData.BodyData.MoveSequence,
                                              player.WorldBody.GetPosition(), player.WorldBody.GetLinearVelocity(), player.WorldBody.GetAngle(), player.WorldBody.GetAngularVelocity(),
                                              true, true,
                                              player.Health.CurrentValue, 0, 1);

                        Player.RelativeBodyData rbdata = new Player.RelativeBodyData();
                        player.GetRelativeBodyData(out rbdata);
                        m_internalPosDataInMemory.RelativePositionData.SetPlayerRelativeBodyData(ref rbdata, player);

                        PositionData = m_internalPosDataInMemory;
                    }
                    else
                    {
                        PositionData = null;
                    }
                }
            }

            /// <summary>
            /// Decodes the short ID, the status block, the optional position and the two counters
            /// into the shared instance. The type tag must already have been read.
            /// </summary>
            public static Data Read(NetIncomingMessage netIncomingMessage)
            {
                if (m_readDataArr == null) { m_readDataArr = new Data(); }
                
                m_readDataArr.PlayerID = NetMessage.ReadShortID(netIncomingMessage);
                m_readDataArr.StatusData = PlayerStatusUpdate.Read(netIncomingMessage);
                if (netIncomingMessage.ReadBoolean())
                {
                    m_readDataArr.PositionData = ObjectPositionUpdate.ReadOne(netIncomingMessage, null, 0);
                }
                else
                {
                    m_readDataArr.PositionData = null;
                }
                m_readDataArr.MessageCount = netIncomingMessage.ReadUInt16();
                m_readDataArr.ClientMovementMasterSequenceCount = netIncomingMessage.ReadUInt16();
                return m_readDataArr;
            }

            /// <summary>
            /// Writes the PlayerClientWorldUpdate tag and then one entry in the order Read expects.
            /// </summary>
            public static NetOutgoingMessage Write(ref Data dataToWrite, NetOutgoingMessage netOutgoingMessage)
            {
                NetMessage.WriteDataType(MessageType.PlayerClientWorldUpdate, netOutgoingMessage);

                NetMessage.WriteShortID(netOutgoingMessage, dataToWrite.PlayerID);
                PlayerStatusUpdate.Write(ref dataToWrite.StatusData, netOutgoingMessage);
                if (dataToWrite.PositionData != null)
                {
                    netOutgoingMessage.Write(true);
                    ObjectPositionUpdate.WriteOne(ref dataToWrite.PositionData, netOutgoingMessage);
                }
                else
                {
                    netOutgoingMessage.Write(false);
                }
                netOutgoingMessage.Write(dataToWrite.MessageCount);
                netOutgoingMessage.Write(dataToWrite.ClientMovementMasterSequenceCount);

                return netOutgoingMessage;
            }
        }

        public static partial class ProjectileUpdate
        {
            public const int MAX_COUNT = 20;
        }
    }
}
