namespace SFDGameScriptInterface
{
    /// <remarks>
    /// Values as the game's SFD.Weapons.WeaponItemType
    /// </remarks>
    public enum WeaponItemType
    {
        /// <summary>
        /// NONE and NULL are separate values. Keep both numbers, to match the game's type.
        /// </summary>
        NONE = -1,
        NULL = 0,
        HANDGUN = 1,
        RIFLE = 2,
        THROWN = 3,
        MELEE = 4,
        POWERUP = 5
    }
}
