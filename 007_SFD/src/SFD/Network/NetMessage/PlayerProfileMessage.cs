/*
 * Serializes a player profile: the name, a gender bit, then for each equipped slot an optional
 * item ID and three color strings. Read rebuilds items by looking up their IDs with Items.GetItem
 * and calls ValidateProfileIntegrity(true) on the result before returning it. Write adds no
 * message-type header, only the profile fields.
 */
using Lidgren.Network;

namespace SFD
{
    public static partial class NetMessage
    {
        public static class PlayerProfileMessage
        {
            public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.ReliableOrdered, 31);
            public static Profile Read(NetIncomingMessage netIncomingMessage)
            {
                Profile profile = new Profile();
                profile.Name = netIncomingMessage.ReadString();
                // true means Female; any other gender is written as false and comes back as Male.
                profile.Gender = netIncomingMessage.ReadBoolean() ? Player.GenderType.Female : Player.GenderType.Male;

                // Read assumes 9 slots, so the sender's EquippedItems must have exactly 9 entries
                // for the stream to line up.
                profile.EquippedItems = new Item[9];
                for (int i = 0; i < profile.EquippedItems.Length; i++)
                {
                    if (netIncomingMessage.ReadBoolean())
                    {
                        profile.EquippedItems[i] = Items.GetItem(netIncomingMessage.ReadString());
                    }
                    else
                    {
                        profile.EquippedItems[i] = null;
                    }
                    // Three colors per slot are read even when the slot is empty, matching Write;
                    // EquippedItemsColors on a new Profile must already have room for them.
                    for (int j = 0; j < 3; j++)
                    {
                        profile.EquippedItemsColors[i][j] = netIncomingMessage.ReadString();
                    }
                }

                profile.ValidateProfileIntegrity(true);

                return profile;
            }

            public static NetOutgoingMessage Write(Profile profileToWrite, NetOutgoingMessage netOutgoingMessage)
            {
                netOutgoingMessage.Write(profileToWrite.Name);
                netOutgoingMessage.Write(profileToWrite.Gender == Player.GenderType.Female);

                for (int i = 0; i < profileToWrite.EquippedItems.Length; i++)
                {
                    if (profileToWrite.EquippedItems[i] != null)
                    {
                        netOutgoingMessage.Write(true);
                        // The item is sent by its ID string, which Read resolves again through
                        // Items.GetItem.
                        netOutgoingMessage.Write(profileToWrite.EquippedItems[i].ID);
                    }
                    else
                    {
                        netOutgoingMessage.Write(false);
                    }
                    for (int j = 0; j < 3; j++)
                    {
                        netOutgoingMessage.Write(profileToWrite.EquippedItemsColors[i][j]);
                    }
                }


                return netOutgoingMessage;
            }
        }
    }
}
