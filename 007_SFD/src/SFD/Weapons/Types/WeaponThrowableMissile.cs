/*
 * Base type offering an empty virtual hook that subclasses override to alter a thrown weapon item.
 */
using SFD.Objects;

namespace SFD.Weapons
{
    public class WeaponThrowableMissile
    {
        public virtual void OnThrowWeaponItem(Player player, ObjectWeaponItem thrownWeaponItem)
        {
        }
    }
}
