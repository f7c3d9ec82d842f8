/*
 * Two choices, Drop as 0 and Nothing as 1, so Drop is the default value.
 */
namespace SFD.Weapons;

public enum TWeaponDeadlineAction
{
    Drop,
    Nothing
}
