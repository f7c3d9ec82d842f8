/*
 * Immutable value snapshots of a player's weapon slots, one struct per weapon category. Each
 * struct pairs a WeaponItem with a WeaponItemType derived from it, plus state specific to that
 * slot, such as durability or ammo. Each constructor sets WeaponItemType to NONE when the item is
 * WeaponItem.NONE and to its own category otherwise, so an empty slot reads NONE on both fields.
 * The rifle and handgun structs also compute TotalAmmo once, at construction, from the loaded
 * rounds and the spare magazines.
 */
using System;

namespace SFDGameScriptInterface
{
    [Serializable]
    public struct MeleeWeaponItem
    {
        public readonly WeaponItemType WeaponItemType;
        public readonly WeaponItem WeaponItem;

        public readonly float Durability;
        public readonly bool IsMakeshift;

        public MeleeWeaponItem(WeaponItem weaponItem, float durability, bool isMakeshift)
        {
            // An empty slot is recognised only by comparison with WeaponItem.NONE; any other item
            // passed in is tagged MELEE, whatever it actually is.
            WeaponItemType = weaponItem == WeaponItem.NONE ? WeaponItemType.NONE : WeaponItemType.MELEE;
            WeaponItem = weaponItem;

            Durability = durability;
            IsMakeshift = isMakeshift;
        }
    }

    [Serializable]
    public struct RifleWeaponItem
    {
        public readonly WeaponItemType WeaponItemType;
        public readonly WeaponItem WeaponItem;

        public readonly int TotalAmmo;
        public readonly int CurrentAmmo;
        public readonly int SpareMags;
        public readonly int MagSize;

        public RifleWeaponItem(WeaponItem weaponItem, int currentAmmo, int spareMags, int magSize)
        {
            WeaponItemType = weaponItem == WeaponItem.NONE ? WeaponItemType.NONE : WeaponItemType.RIFLE;
            WeaponItem = weaponItem;

            CurrentAmmo = currentAmmo;
            SpareMags = spareMags;
            MagSize = magSize;

            // Loaded rounds plus full spare magazines: currentAmmo 12, spareMags 2 and magSize 30
            // give 12 + 2 * 30 = 72. The value is fixed here because every field is readonly.
            TotalAmmo = CurrentAmmo + SpareMags * MagSize;
        }
    }

    [Serializable]
    public struct HandgunWeaponItem
    {
        public readonly WeaponItemType WeaponItemType;
        public readonly WeaponItem WeaponItem;

        public readonly int TotalAmmo;
        public readonly int CurrentAmmo;
        public readonly int SpareMags;
        public readonly int MagSize;

        public HandgunWeaponItem(WeaponItem weaponItem, int currentAmmo, int spareMags, int magSize)
        {
            // The same NONE rule as the other structs, except that any real item is tagged
            // HANDGUN.
            WeaponItemType = weaponItem == WeaponItem.NONE ? WeaponItemType.NONE : WeaponItemType.HANDGUN;
            WeaponItem = weaponItem;

            CurrentAmmo = currentAmmo;
            SpareMags = spareMags;
            MagSize = magSize;

            // The same formula as the rifle: 7 loaded rounds plus 3 spare magazines of 7 gives 28.
            TotalAmmo = CurrentAmmo + SpareMags * MagSize;
        }
    }

    [Serializable]
    public struct PowerupWeaponItem
    {
        public readonly WeaponItemType WeaponItemType;
        public readonly WeaponItem WeaponItem;

        public PowerupWeaponItem(WeaponItem weaponItem)
        {
            WeaponItemType = weaponItem == WeaponItem.NONE ? WeaponItemType.NONE : WeaponItemType.POWERUP;
            WeaponItem = weaponItem;
        }
    }

    [Serializable]
    public struct ThrownWeaponItem
    {
        public readonly WeaponItemType WeaponItemType;
        public readonly WeaponItem WeaponItem;

        /// <summary>
        /// Thrown items carry only a current count and no magazine data, so this struct has no
        /// TotalAmmo.
        /// </summary>
        public readonly int CurrentAmmo;

        public ThrownWeaponItem(WeaponItem weaponItem, int currentAmmo)
        {
            WeaponItemType = weaponItem == WeaponItem.NONE ? WeaponItemType.NONE : WeaponItemType.THROWN;
            WeaponItem = weaponItem;

            CurrentAmmo = currentAmmo;
        }
    }
}
