/*
 * Melee kinds numbered 0 to 3, so Fists is the default value.
 */
namespace SFD.Weapons;

public enum MeleeWeaponTypeEnum
{
    Fists,
    Feet,
    OneHanded,
    TwoHanded
}
