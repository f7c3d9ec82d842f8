/*
 * Projectile ids stored as short, with gaps between values; a number cast to this type that
 * matches no name still compiles.
 */
namespace SFDGameScriptInterface
{
    /// <remarks>
    /// Values as the game's projectile ids (SFD.Projectiles.ProjectileDatabase)
    /// </remarks>
    public enum ProjectileItem : short
    {
        /// <summary>
        /// Zero, the value an unset field of this type holds.
        /// </summary>
        NONE = 0,
        MAGNUM = 1,
        SHOTGUN = 2,
        TOMMYGUN = 5,
        M60 = 6,
        SNIPER = 9,
        SAWED_OFF = 10,
        UZI = 12,
        BAZOOKA = 17,
        ASSAULT = 19,
        CARBINE = 23,
        PISTOL = 24,
        FLAREGUN = 27,
        REVOLVER = 28,
        GRENADE_LAUNCHER = 29,
        SMG = 30,
        SILENCEDPISTOL = 39,
        SILENCEDUZI = 40
    }
}
