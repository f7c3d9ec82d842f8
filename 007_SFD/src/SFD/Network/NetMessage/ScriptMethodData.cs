/*
 * Encodes a synced script method call on an object: object id, method enum as an int, timestamp,
 * an argument count byte, then each argument as a 2-bit type tag and its value. Read rebuilds an
 * ObjectDataSyncedMethod from the same sequence. Only bool, int, float and string arguments can be
 * written; Write throws on any other type.
 */
using System;

using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace SFD
{
    public static partial class NetMessage
    {
        public static class ScriptMethodData
        {
            public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.ReliableOrdered, 31);

            public static ObjectDataSyncedMethod Read(NetIncomingMessage netIncomingMessage, out int objectId)
            {
                int method = 0;
                float timestamp = 0f;
                // Stays null when the count is 0, so null Args and an empty Args array both arrive
                // as null.
                object[] arg = null;

                objectId = netIncomingMessage.ReadInt32();
                method = netIncomingMessage.ReadInt32();
                timestamp = netIncomingMessage.ReadSingle();
                // A byte count, so at most 255 on the wire. Write rejects 255 and above, leaving
                // at most 254.
                byte args = netIncomingMessage.ReadByte();
                
                if (args > 0)
                {
                    arg = new object[args];
                    for (int i = 0; i < args; i++)
                    {
                        // A ranged 0..3 value takes 2 bits. All four tags are handled, so every
                        // value read here picks a case.
                        int readType = netIncomingMessage.ReadRangedInteger(0, 3);
                        switch (readType)
                        {
                            case 0: //bool
                                arg[i] = netIncomingMessage.ReadBoolean();
                                // continue moves on to the next argument. The tag order here (0
                                // bool, 1 int, 2 float, 3 string) must match Write's.
                                continue;
                            case 1: //int
                                arg[i] = netIncomingMessage.ReadInt32();
                                continue;
                            case 2: //float
                                arg[i] = netIncomingMessage.ReadSingle();
                                continue;
                            case 3: //string
                                arg[i] = netIncomingMessage.ReadString();
                                continue;
                        }

                    }
                }

                // The int is cast straight to the Methods enum without checking its range.
                return new ObjectDataSyncedMethod((ObjectDataSyncedMethod.Methods)method, timestamp, arg);
            }

            public static NetOutgoingMessage Write(ObjectDataSyncedMethod scriptMethod, int objectId, NetOutgoingMessage netOutgoingMessage)
            {

                NetMessage.WriteDataType(MessageType.ScriptMethodData, netOutgoingMessage);

                netOutgoingMessage.Write(objectId);
                netOutgoingMessage.Write((int)scriptMethod.Method);
                netOutgoingMessage.Write(scriptMethod.Timestamp);
                if (scriptMethod.Args != null)
                {
                    // The count must fit in the byte written next. Rejecting 255 caps it at 254.
                    if (scriptMethod.Args.Length >= 255)
                    {
                        throw new NotSupportedException("Too many ScriptMethod arguments");
                    }
                    
                    netOutgoingMessage.Write((byte)scriptMethod.Args.Length);
                    for(int i = 0; i < scriptMethod.Args.Length; i++)
                    {
                        // Checked in order bool, int, float, string. Any other type, including a
                        // null argument, throws.
                        if (scriptMethod.Args[i] is bool)
                        {
                            netOutgoingMessage.WriteRangedInteger(0, 3, 0);
                            netOutgoingMessage.Write((bool)scriptMethod.Args[i]);
                        }
                        else if (scriptMethod.Args[i] is int)
                        {
                            netOutgoingMessage.WriteRangedInteger(0, 3, 1);
                            netOutgoingMessage.Write((int)scriptMethod.Args[i]);
                        }
                        else if (scriptMethod.Args[i] is float)
                        {
                            netOutgoingMessage.WriteRangedInteger(0, 3, 2);
                            netOutgoingMessage.Write((float)scriptMethod.Args[i]);
                        }
                        else if (scriptMethod.Args[i] is string)
                        {
                            netOutgoingMessage.WriteRangedInteger(0, 3, 3);
                            netOutgoingMessage.Write((string)scriptMethod.Args[i]);
                        }
                        else
                        {
                            throw new NotSupportedException("Only bool, int, float, string are supported params for ScriptMethodData");
                        }

                    }

                }
                else
                {
                    // Null Args is sent as a count of 0, which Read turns back into a null array.
                    netOutgoingMessage.Write((byte)0);
                }


                return netOutgoingMessage;
            }
        }
    }
}
