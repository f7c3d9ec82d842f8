/*
 * Four categories numbered 0 to 3, so Primary is the default value.
 */
namespace SFD.Weapons;

public enum WeaponCategory
{
    Primary,
    Secondary,
    Melee,
    Supply
}
