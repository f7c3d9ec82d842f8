namespace SFD.Weapons
{
    /// <summary>
    /// Weapon IDs of the weapons that exist only as infinite variants.
    /// </summary>
    public static class WeaponItemID
    {
        /// <summary>
        /// Both IDs are short constants, matching the short WeaponID.
        /// </summary>
        public const short ColtInfinite = 1000;
        public const short ColtAkimboInfinite = 1001;
    }
}
