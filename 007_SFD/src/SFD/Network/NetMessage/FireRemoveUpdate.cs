/*
 * Lists fire nodes and fire objects that were removed, sent under the FireRemoveUpdate tag. Write
 * emits an Int32 count and that many Int32 IDs for nodes, then does the same for objects. Read
 * follows that order after the tag is consumed and fills one static Data instance that it reuses,
 * so the next Read overwrites a returned object.
 */
using System;
using System.Collections.Generic;
using Lidgren.Network;

namespace SFD
{
    public static partial class NetMessage
    {
        public static partial class FireRemoveUpdate
        {
            public partial class Data
            {
                public List<int> RemovedFireNodes;
                public List<int> RemovedFireObjects;
            }

            public static NET_DELIVERY DeliveryUpdate = new NET_DELIVERY(NetDeliveryMethod.ReliableUnordered, 0);

            private static NetMessage.FireRemoveUpdate.Data m_readData = null;

            public static NetMessage.FireRemoveUpdate.Data Read(NetIncomingMessage netIncomingMessage)
            {
                if (m_readData == null)
                {
                    m_readData = new NetMessage.FireRemoveUpdate.Data();
                }

                // Both lists are cleared before filling so that no IDs from the previous message
                // remain.
                m_readData.RemovedFireNodes.Clear();
                m_readData.RemovedFireObjects.Clear();

                int count = netIncomingMessage.ReadInt32();
                // Each ID is 32 bits, so the count must be non-negative and count × 32 must not
                // exceed the bits remaining; for example, 10 IDs need 320 bits. The long
                // arithmetic keeps the product from overflowing.
                if (count < 0 || (long)count * 32 > (long)netIncomingMessage.LengthBits - (long)netIncomingMessage.Position)
                {
                    throw new NetException("Invalid removed fire nodes count: " + count);
                }
                for (int i = 0; i < count; i++)
                {
                    m_readData.RemovedFireNodes.Add(netIncomingMessage.ReadInt32());
                }

                count = netIncomingMessage.ReadInt32();
                // The second count is checked against only the bits left after the node IDs were
                // read.
                if (count < 0 || (long)count * 32 > (long)netIncomingMessage.LengthBits - (long)netIncomingMessage.Position)
                {
                    throw new NetException("Invalid removed fire objects count: " + count);
                }
                for (int i = 0; i < count; i++)
                {
                    m_readData.RemovedFireObjects.Add(netIncomingMessage.ReadInt32());
                }

                return m_readData;
            }

            public static NetOutgoingMessage Write(ref NetMessage.FireRemoveUpdate.Data dataToWrite, NetOutgoingMessage netOutgoingMessage)
            {
                NetMessage.WriteDataType(MessageType.FireRemoveUpdate, netOutgoingMessage);

                netOutgoingMessage.Write(dataToWrite.RemovedFireNodes.Count);
                for (int i = 0; i < dataToWrite.RemovedFireNodes.Count; i++)
                {
                    netOutgoingMessage.Write(dataToWrite.RemovedFireNodes[i]);
                }

                netOutgoingMessage.Write(dataToWrite.RemovedFireObjects.Count);
                for (int i = 0; i < dataToWrite.RemovedFireObjects.Count; i++)
                {
                    netOutgoingMessage.Write(dataToWrite.RemovedFireObjects[i]);
                }

                return netOutgoingMessage;
            }
        }
    }
}
