/*
 * NONE is -1 and the others run 1 to 6, so default value 0 matches no member.
 */
namespace SFD.Weapons
{
    public enum WeaponItemType
    {
        NONE = -1,
        Handgun = 1,
        Rifle,
        Thrown,
        Melee,
        Powerup,
        InstantPickup
    }
}
