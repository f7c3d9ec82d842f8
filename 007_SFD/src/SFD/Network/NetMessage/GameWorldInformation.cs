/*
 * Gives a joining client the world properties and layer setup of the game world, and encodes both
 * to and from a Lidgren message. Data(GameWorld) walks 30 render categories. For each layer it
 * records the tagged map object's id and a property array, or an empty string and null. Write
 * sends an optional block of world properties, then each category's layer count, and for each
 * layer its id and an optional list of typed values. Read mirrors that order and checks every
 * count against the remaining bits with ReadCount before allocating arrays. Each typed value
 * carries a code: 0 string, 1 float, 2 int, 3 bool.
 */
using System;
using System.Collections.Generic;

using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace SFD
{
    public static partial class NetMessage
    {

        /// <summary>
        /// Contains all the basic and important information about initating the game on a client. 
        /// </summary>
        public static class GameWorldInformation
        {
            public class Data
            {
                /// <summary>
                /// Seriealized properties of the world
                /// </summary>
                public object[] WorldProperties;
                /// <summary>
                /// Essential layer information of this map
                /// </summary>
                public DataLayersInfo[] CategoryLayersInfo;

                /// <summary>
                /// Assumes gameWorld.RenderCategories has at least 30 entries.
                /// </summary>
                public Data(GameWorld gameWorld)
                {
                    this.WorldProperties = gameWorld.PropertiesWorld.ToObjectArray();
                    // The count of 30 is fixed and repeated in Read and Write; all three must stay
                    // the same.
                    this.CategoryLayersInfo = new DataLayersInfo[30];
                    for (int i = 0; i < 30; i++)
                    {
                        DataLayersInfo data = new DataLayersInfo();
                        data.TotalLayers = gameWorld.RenderCategories[i].TotalLayers;
                        data.LayerObjectId = new string[data.TotalLayers];
                        data.LayerProperties = new object[data.TotalLayers][];
                        for (int l = 0; l < gameWorld.RenderCategories[i].TotalLayers; l++)
                        {
                            // A layer with no tag, or a tag without an Object, gets an empty id
                            // and null properties. Write then still has a string to send and
                            // writes false for the properties.
                            GameWorld.SFDLayerTag tag = (GameWorld.SFDLayerTag)gameWorld.RenderCategories[i].GetLayer(l).Tag;
                            if (tag != null && tag.Object != null)
                            {
                                data.LayerObjectId[l] = tag.Object.MapObjectID;
                                data.LayerProperties[l] = tag.Properties.ToObjectArray();
                            }
                            else
                            {
                                data.LayerObjectId[l] = "";
                                data.LayerProperties[l] = null;
                            }
                        }
                        this.CategoryLayersInfo[i] = data;
                    }
                }

                public Data()
                {

                }

                public class DataLayersInfo
                {
                    /// <summary>
                    /// Total layers in this layer group
                    /// </summary>
                    public int TotalLayers;
                    /// <summary>
                    /// List of SFD.MapObject identifiers as MapObjectId that will be synchronized to the clients
                    /// </summary>
                    public string[] LayerObjectId;
                    /// <summary>
                    /// expects null or objects[]{bool,float,int,string} that represents properties of the layertag
                    /// </summary>
                    public object[][] LayerProperties;
                }
            }

            public static Data Read(NetIncomingMessage netIncomingMessage)
            {
                Data data = new Data();

                // When the flag is false, WorldProperties stays null, matching Write's null case.
                if (netIncomingMessage.ReadBoolean())
                {
                    // Each entry costs at least its one-bit presence flag, hence 1 bit per item in
                    // the check.
                    int totalWorldProperties = ReadCount(netIncomingMessage, 1);
                    object[] worldProperties = new object[totalWorldProperties];
                    for (int i = 0; i < worldProperties.Length; i++)
                    {
                        if (netIncomingMessage.ReadBoolean())
                        {
                            // The type code is a full 32-bit int. An unknown code yields null, and
                            // no value is read for it.
                            int dataType = netIncomingMessage.ReadInt32();
                            switch (dataType)
                            {
                                case 0: worldProperties[i] = netIncomingMessage.ReadString(); break;
                                case 1: worldProperties[i] = netIncomingMessage.ReadSingle(); break;
                                case 2: worldProperties[i] = netIncomingMessage.ReadInt32(); break;
                                case 3: worldProperties[i] = netIncomingMessage.ReadBoolean(); break;
                                default: worldProperties[i] = null; break;
                            }
                        }
                        else
                        {
                            worldProperties[i] = null;
                        }
                    }
                    data.WorldProperties = worldProperties;
                }
                // Always 30 categories, whatever the sender's array held.
                data.CategoryLayersInfo = new Data.DataLayersInfo[30];
                for (int i = 0; i < 30; i++)
                {
                    // Each layer costs at least 9 bits: the string's length prefix (at least one
                    // byte) plus the properties flag.
                    int totalLayers = ReadCount(netIncomingMessage, 9);
                    data.CategoryLayersInfo[i] = new Data.DataLayersInfo();
                    data.CategoryLayersInfo[i].TotalLayers = totalLayers;
                    data.CategoryLayersInfo[i].LayerObjectId = new string[totalLayers];
                    data.CategoryLayersInfo[i].LayerProperties = new object[totalLayers][];
                    for (int l = 0; l < totalLayers; l++)
                    {
                        data.CategoryLayersInfo[i].LayerObjectId[l] = netIncomingMessage.ReadString();
                        // A false flag restores a null property array, as Write sends for layers
                        // without properties.
                        if (netIncomingMessage.ReadBoolean())
                        {
                            int totalProperties = ReadCount(netIncomingMessage, 1);
                            object[] properties = new object[totalProperties];
                            for (int k = 0; k < properties.Length; k++)
                            {
                                if (netIncomingMessage.ReadBoolean())
                                {
                                    int dataType = netIncomingMessage.ReadInt32();
                                    switch (dataType)
                                    {
                                        case 0: properties[k] = netIncomingMessage.ReadString(); break;
                                        case 1: properties[k] = netIncomingMessage.ReadSingle(); break;
                                        case 2: properties[k] = netIncomingMessage.ReadInt32(); break;
                                        case 3: properties[k] = netIncomingMessage.ReadBoolean(); break;
                                        default: properties[k] = null; break;
                                    }
                                }
                                else
                                {
                                    properties[k] = null;
                                }
                            }
                            data.CategoryLayersInfo[i].LayerProperties[l] = properties;
                        }
                        else
                        {
                            data.CategoryLayersInfo[i].LayerProperties[l] = null;
                        }
                    }
                }

                return data;
            }

            /// <summary>
            /// Reads a 32-bit count and rejects it if it is negative or if count × minBitsPerItem
            /// exceeds the bits left. The product is taken in long so a huge count cannot wrap.
            /// Example: 800 bits left with 9 bits per item allows up to 88 layers; 89 throws before
            /// any array is allocated.
            /// </summary>
            private static int ReadCount(NetIncomingMessage netIncomingMessage, int minBitsPerItem)
            {
                int count = netIncomingMessage.ReadInt32();
                long remainingBits = netIncomingMessage.LengthBits - netIncomingMessage.Position;
                if (count < 0 || (long)count * minBitsPerItem > remainingBits)
                {
                    throw new NetException("Invalid item count in GameWorldInformation message");
                }
                return count;
            }

            /// <summary>
            /// Writes the message to a outgoing netmessage ready to be sent.
            /// </summary>
            public static NetOutgoingMessage Write(ref Data messageToWrite, NetOutgoingMessage netOutgoingMessage)
            {
                WriteDataType(MessageType.GameWorldInformation, netOutgoingMessage);

                object[] map = messageToWrite.WorldProperties;
                // A null array is sent as a single false bit, so Read leaves WorldProperties null.
                if (map == null)
                {
                    netOutgoingMessage.Write(false);
                }
                else
                {
                    netOutgoingMessage.Write(true);
                    // The length is written as a 32-bit int, which Read passes to ReadCount.
                    netOutgoingMessage.Write(map.Length);
                    for (int i = 0; i < map.Length; i++)
                    {
                        if (map[i] != null)
                        {
                            netOutgoingMessage.Write(true);
                            // The type checks run in code order 0..3, the same codes Read's switch
                            // expects.
                            if (map[i] is string) { netOutgoingMessage.Write(0); netOutgoingMessage.Write((string)map[i]); }
                            if (map[i] is float) { netOutgoingMessage.Write(1); netOutgoingMessage.Write((float)map[i]); }
                            if (map[i] is int) { netOutgoingMessage.Write(2); netOutgoingMessage.Write((int)map[i]); }
                            if (map[i] is bool) { netOutgoingMessage.Write(3); netOutgoingMessage.Write((bool)map[i]); }
                        }
                        else
                        {
                            netOutgoingMessage.Write(false);
                        }
                    }
                }

                // Assumes CategoryLayersInfo has 30 non-null entries.
                for (int i = 0; i < 30; i++)
                {
                    int totalLayers = messageToWrite.CategoryLayersInfo[i].TotalLayers;
                    // TotalLayers is sent, not the arrays' length. Both arrays are indexed by it,
                    // so they must be at least that long.
                    netOutgoingMessage.Write(totalLayers);
                    for (int l = 0; l < totalLayers; l++)
                    {
                        netOutgoingMessage.Write(messageToWrite.CategoryLayersInfo[i].LayerObjectId[l]);
                        map = messageToWrite.CategoryLayersInfo[i].LayerProperties[l];
                        if (map == null)
                        {
                            netOutgoingMessage.Write(false);
                        }
                        else
                        {
                            netOutgoingMessage.Write(true);
                            // Same encoding as the world properties: a length, then a flag and a
                            // typed value per entry.
                            netOutgoingMessage.Write(map.Length);
                            for (int k = 0; k < map.Length; k++)
                            {
                                if (map[k] != null)
                                {
                                    netOutgoingMessage.Write(true);
                                    if (map[k] is string) { netOutgoingMessage.Write(0); netOutgoingMessage.Write((string)map[k]); }
                                    if (map[k] is float) { netOutgoingMessage.Write(1); netOutgoingMessage.Write((float)map[k]); }
                                    if (map[k] is int) { netOutgoingMessage.Write(2); netOutgoingMessage.Write((int)map[k]); }
                                    if (map[k] is bool) { netOutgoingMessage.Write(3); netOutgoingMessage.Write((bool)map[k]); }
                                }
                                else
                                {
                                    netOutgoingMessage.Write(false);
                                }
                            }
                        }
                    }
                }

                // The caller receives the same message it passed in.
                return netOutgoingMessage;
            }
        }
    }
}
