/*
 * Tells the receiver that a player gained a weapon item, had ammo or durability restored, or lost
 * a weapon. Each constructor builds the Data for one case. The give-item ones set WeaponItemId and
 * leave WeaponToRemove as NONE, while the removal one sets WeaponItemId to -1. Weapon state
 * travels in a variable-length list of 16-bit Fields plus a melee durability value. Write and Read
 * share one fixed field order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lidgren.Network;
using SFD.Weapons;

namespace SFD
{
    public static partial class NetMessage
    {
        public static class PlayerReceiveItem
        {
            public static NET_DELIVERY Delivery = new NET_DELIVERY(NetDeliveryMethod.ReliableOrdered, 15);
            /// <summary>
            /// Reason the item is sent; it goes over the wire as a 16-bit short.
            /// </summary>
            public enum ReceiveSourceType
            {
                Other = 0,
                ReloadStart = 1,
                Reload = 2,
                ConsumeAmmo = 3,
                ConsumeAmmoInfinite = 4,
                GrabWeaponAmmo = 5
            }
            public struct Data
            {
                public int PlayerID;

                public WeaponItemType WeaponToRemove;
                public bool WeaponToRemoveIsMakeshift;
                public bool MeleeWeaponBroken;

                public short WeaponItemId;

                public ReceiveSourceType SourceType;

                /// <summary>
                /// Ranged weapons fill, in order: mags in weapon, rounds in active mag, spare mags,
                /// lazer upgrade. Thrown weapons fill only throwables left, and other kinds leave
                /// the list empty.
                /// </summary>
                public List<ushort> Fields;
                public float MeleeDurability;

                /// <summary>
                /// Builds from a generic WeaponItem by switching on its Type. Powerup and
                /// InstantPickup carry only the ID, and an unhandled type logs an error and leaves
                /// Fields empty.
                /// </summary>
                public Data(int playerID, WeaponItem weaponToGive, ReceiveSourceType sourceType)
                {
                    PlayerID = playerID;
                    WeaponItemId = weaponToGive.BaseProperties.WeaponID;

                    WeaponToRemove = WeaponItemType.NONE;
                    WeaponToRemoveIsMakeshift = false;

                    Fields = new List<ushort>();
                    MeleeDurability = 0;
                    MeleeWeaponBroken = false;
                    SourceType = sourceType;

                    switch (weaponToGive.Type)
                    {
                        case WeaponItemType.Handgun:
                        case WeaponItemType.Rifle:
                            Fields.Add(weaponToGive.RWeaponData.CurrentMagsInWeapon);
                            Fields.Add(weaponToGive.RWeaponData.CurrentRoundsInActiveMag);
                            Fields.Add(weaponToGive.RWeaponData.CurrentSpareMags);
                            Fields.Add(weaponToGive.RWeaponData.LazerUpgrade);
                            break;
                        case WeaponItemType.Melee:
                            MeleeDurability = weaponToGive.MWeaponData.Durability.CurrentValue;
                            break;
                        case WeaponItemType.Thrown:
                            Fields.Add(weaponToGive.TWeaponData.NumberOfThrowablesLeft);
                            break;
                        case WeaponItemType.Powerup:
                        case WeaponItemType.InstantPickup:
                            break;
                        default:
                            ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "TODO: NetMessage.PlayerReceiveItem.Data - WeaponItem.Type" + weaponToGive.Type);
                            break;
                    }
                }
                /// <summary>
                /// Melee case: sends durability with no Fields and source Other.
                /// </summary>
                public Data(int playerID, MWeapon weaponToGive)
                {
                    PlayerID = playerID;
                    WeaponItemId = weaponToGive.Properties.WeaponID;

                    WeaponToRemove = WeaponItemType.NONE;
                    WeaponToRemoveIsMakeshift = false;

                    Fields = new List<ushort>();

                    MeleeDurability = weaponToGive.Durability.CurrentValue;
                    MeleeWeaponBroken = false;
                    SourceType = ReceiveSourceType.Other;
                }
                /// <summary>
                /// Used when restoring ammo while reloading and such
                /// </summary>
                public Data(int playerID, RWeapon weaponToGive, ReceiveSourceType sourceType)
                {
                    // Same four Fields in the same order as the Handgun/Rifle case above, but read
                    // straight from an RWeapon; the caller chooses the source type.
                    PlayerID = playerID;
                    WeaponItemId = weaponToGive.Properties.WeaponID;

                    WeaponToRemove = WeaponItemType.NONE;
                    WeaponToRemoveIsMakeshift = false;

                    Fields = new List<ushort>();
                    Fields.Add(weaponToGive.CurrentMagsInWeapon);
                    Fields.Add(weaponToGive.CurrentRoundsInActiveMag);
                    Fields.Add(weaponToGive.CurrentSpareMags);
                    Fields.Add(weaponToGive.LazerUpgrade);

                    MeleeDurability = 0;
                    MeleeWeaponBroken = false;
                    SourceType = sourceType;
                }
                /// <summary>
                /// Thrown case: one field holding the throwables left, source Other.
                /// </summary>
                public Data(int playerID, TWeapon weaponToGive)
                {
                    PlayerID = playerID;
                    WeaponItemId = weaponToGive.Properties.WeaponID;

                    WeaponToRemove = WeaponItemType.NONE;
                    WeaponToRemoveIsMakeshift = false;

                    Fields = new List<ushort>();
                    Fields.Add(weaponToGive.NumberOfThrowablesLeft);

                    MeleeDurability = 0;
                    MeleeWeaponBroken = false;
                    SourceType = ReceiveSourceType.Other;
                }

                /// <summary>
                /// Removal case: WeaponItemId -1 with no Fields and zero durability, carrying the
                /// caller's makeshift and broken flags.
                /// </summary>
                public Data(int playerID, WeaponItemType weaponToRemove, bool isMakeshiftWeapon, bool meleeWeaponBroken)
                {
                    PlayerID = playerID;

                    WeaponToRemove = weaponToRemove;
                    WeaponToRemoveIsMakeshift = isMakeshiftWeapon;
                    WeaponItemId = -1;

                    Fields = new List<ushort>();

                    MeleeDurability = 0;
                    MeleeWeaponBroken = meleeWeaponBroken;
                    SourceType = ReceiveSourceType.Other;
                }
            }

            public static Data Read(NetIncomingMessage netIncomingMessage)
            {
                Data data;
                data = new Data();
                data.PlayerID = netIncomingMessage.ReadInt32();

                // Removal kind in -1..10 takes 4 bits; every WeaponItemType sent, NONE included,
                // must fit that range.
                data.WeaponToRemove = (WeaponItemType)netIncomingMessage.ReadRangedInteger(-1, 10);
                data.WeaponToRemoveIsMakeshift = netIncomingMessage.ReadBoolean();
                data.MeleeWeaponBroken = netIncomingMessage.ReadBoolean();

                data.WeaponItemId = netIncomingMessage.ReadInt16();
                // The count comes first, then that many 16-bit values; a count of 0 gives an empty
                // list.
                ushort fieldCount = netIncomingMessage.ReadUInt16();
                data.Fields = new List<ushort>(fieldCount);
                for (int i = 0; i < fieldCount; i++)
                {
                    data.Fields.Add(netIncomingMessage.ReadUInt16());
                }

                data.SourceType = (ReceiveSourceType)netIncomingMessage.ReadInt16();
                // Durability in 16 bits over 0..100, steps of about 0.0015; non-melee messages
                // send 0.
                data.MeleeDurability = netIncomingMessage.ReadRangedSingle(0, 100.0f, 16);
                return data;
            }

            public static NetOutgoingMessage Write(ref Data messageToWrite, NetOutgoingMessage netOutgoingMessage)
            {
                NetMessage.WriteDataType(MessageType.PlayerReceiveItem, netOutgoingMessage);

                netOutgoingMessage.Write(messageToWrite.PlayerID);

                netOutgoingMessage.WriteRangedInteger(-1, 10, (int)messageToWrite.WeaponToRemove);

                netOutgoingMessage.Write(messageToWrite.WeaponToRemoveIsMakeshift);
                netOutgoingMessage.Write(messageToWrite.MeleeWeaponBroken);

                netOutgoingMessage.Write(messageToWrite.WeaponItemId);
                // The count is cast to ushort, so Fields can hold at most 65535 entries.
                netOutgoingMessage.Write((ushort)messageToWrite.Fields.Count);
                for (int i = 0; i < messageToWrite.Fields.Count; i++)
                {
                    netOutgoingMessage.Write(messageToWrite.Fields[i]);
                }

                netOutgoingMessage.Write((short)messageToWrite.SourceType);
                netOutgoingMessage.WriteRangedSingle(messageToWrite.MeleeDurability, 0, 100.0f, 16);
                return netOutgoingMessage;
            }
        }
    }
}
