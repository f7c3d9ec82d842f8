/*
 * Object exposing a WeaponItem and its WeaponItemType as read-only properties.
 */
namespace SFDGameScriptInterface
{
    public abstract class IObjectWeaponItem : IObject
    {
        public abstract WeaponItem WeaponItem { get; }

        public abstract WeaponItemType WeaponItemType { get; }
    }
}
