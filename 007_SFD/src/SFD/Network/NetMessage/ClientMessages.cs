/*
 * Sends a player ID together with a ClientActionType under the ClientAction tag. Write emits the
 * tag, the ID as a full Int32 and then the action as a ranged integer. Read expects the tag to be
 * consumed already and reads the two fields back in the same order.
 */
using System;
using Lidgren.Network;

namespace SFD
{
    public static partial class NetMessage
    { 
        internal static partial class ClientAction
        {
            public struct Data
            {
                public int PlayerID;
                public ClientActionType Action;
            }

            public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.ReliableUnordered, 0);

            public static NetMessage.ClientAction.Data Read(NetIncomingMessage netIncomingMessage)
            {
                return new NetMessage.ClientAction.Data()
                {
                    PlayerID = netIncomingMessage.ReadInt32(),
                    Action = (ClientActionType)netIncomingMessage.ReadRangedInteger(-1, NetMessage.MESSAGE_TYPE_LENGTH)
                };
            }

            public static NetOutgoingMessage Write(ref NetMessage.ClientAction.Data dataToWrite, NetOutgoingMessage netOutgoingMessage)
            {
                NetMessage.WriteDataType(MessageType.ClientAction, netOutgoingMessage);
                
                netOutgoingMessage.Write(dataToWrite.PlayerID);
                // The action is packed into the bits needed for the range -1 to
                // MESSAGE_TYPE_LENGTH, so its value must lie in that range and both sides must use
                // the same bounds.
                netOutgoingMessage.WriteRangedInteger(-1, NetMessage.MESSAGE_TYPE_LENGTH, (int)dataToWrite.Action);

                return netOutgoingMessage;
            }
        }
    }
}
