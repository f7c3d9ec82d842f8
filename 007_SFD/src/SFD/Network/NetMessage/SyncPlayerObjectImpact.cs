/*
 * Syncs a player's impacts with objects. Each entry holds the object ID, the damage dealt, the
 * object's health before and after, the player's damage, and the player's velocity and Box2D
 * position. Write emits the SyncPlayerObjectImpact tag, the player ID, an Int32 count and nine
 * 32-bit values per impact. Read runs after the tag is consumed; it checks the count against the
 * bits left and builds a new list on each call.
 */
using System;
using System.Collections.Generic;
using Lidgren.Network;
using SFDGameScriptInterface;

namespace SFD
{
    public static partial class NetMessage
    {
        public static partial class SyncPlayerObjectImpact
        {
            public struct Data
            {
                public int PlayerID;
                public List<Player.ObjectImpactData> ObjectImpacts;
            }

            public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.ReliableOrdered, 16);

            public static NetMessage.SyncPlayerObjectImpact.Data Read(NetIncomingMessage netIncomingMessage)
            {
                NetMessage.SyncPlayerObjectImpact.Data data = new NetMessage.SyncPlayerObjectImpact.Data();
                data.PlayerID = netIncomingMessage.ReadInt32();
                data.ObjectImpacts = new List<Player.ObjectImpactData>();
                int impactsCount = netIncomingMessage.ReadInt32();
                // Each impact is nine 32-bit values, 9 × 32 = 288 bits, so 2 impacts need 576 bits
                // after Position. A negative count, or one needing more bits than remain, throws
                // before the loop starts. The long arithmetic avoids int overflow.
                if (impactsCount < 0 || (long)impactsCount * 288 > (long)netIncomingMessage.LengthBits - (long)netIncomingMessage.Position)
                {
                    throw new NetException("Invalid object impacts count: " + impactsCount);
                }

                for (int i = 0; i < impactsCount; i++)
                {
                    Player.ObjectImpactData ioi = new Player.ObjectImpactData();
                    // IsNew is not part of the wire data; every received impact is marked new on
                    // arrival.
                    ioi.IsNew = true;
                    ioi.ObjectID = netIncomingMessage.ReadInt32();
                    ioi.ObjectDamage = netIncomingMessage.ReadFloat();
                    ioi.ObjectHealthBefore = netIncomingMessage.ReadFloat();
                    ioi.ObjectHealthAfter = netIncomingMessage.ReadFloat();

                    ioi.PlayerDamage = netIncomingMessage.ReadFloat();
                    // Vectors are split into X and then Y, matching the order Write uses.
                    ioi.PlayerVelocityAfter.X = netIncomingMessage.ReadFloat();
                    ioi.PlayerVelocityAfter.Y = netIncomingMessage.ReadFloat();
                    ioi.PlayerBox2DPosition.X = netIncomingMessage.ReadFloat();
                    ioi.PlayerBox2DPosition.Y = netIncomingMessage.ReadFloat();
                    data.ObjectImpacts.Add(ioi);
                }

                return data;
            }

            public static NetOutgoingMessage Write(ref NetMessage.SyncPlayerObjectImpact.Data dataToWrite, NetOutgoingMessage netOutgoingMessage)
            {
                NetMessage.WriteDataType(MessageType.SyncPlayerObjectImpact, netOutgoingMessage);
                netOutgoingMessage.Write(dataToWrite.PlayerID);
                netOutgoingMessage.Write(dataToWrite.ObjectImpacts.Count);
                for (int i = 0; i < dataToWrite.ObjectImpacts.Count; i++)
                {
                    Player.ObjectImpactData data = dataToWrite.ObjectImpacts[i];
                    netOutgoingMessage.Write(data.ObjectID);
                    netOutgoingMessage.Write(data.ObjectDamage);
                    netOutgoingMessage.Write(data.ObjectHealthBefore);
                    netOutgoingMessage.Write(data.ObjectHealthAfter);
                    netOutgoingMessage.Write(data.PlayerDamage);
                    netOutgoingMessage.Write(data.PlayerVelocityAfter.X);
                    netOutgoingMessage.Write(data.PlayerVelocityAfter.Y);
                    netOutgoingMessage.Write(data.PlayerBox2DPosition.X);
                    netOutgoingMessage.Write(data.PlayerBox2DPosition.Y);
                }

                return netOutgoingMessage;
            }
        }
    }
}
