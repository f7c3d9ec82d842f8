/*
 * Registers every projectile template once in a fixed array, where the index is the projectile ID.
 * Callers then look templates up by that ID. Load must run before GetProjectile, because the array
 * is null until then.
 */
namespace SFD.Projectiles
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using SFD;
    using SFD.Projectiles;
    using SFD.Tiles;

    public static class ProjectileDatabase
    {
        /// <summary>
        /// Fallback trace textures read by projectile constructors whose own textures are missing.
        /// </summary>
        internal static Texture2D BulletCommonTexture = null;
        internal static Texture2D BulletCommonSlowmoTexture = null;
        /// <summary>
        /// Sparse table of 100 slots. Only the IDs set in Load are filled, and every other slot
        /// stays null.
        /// </summary>
        private static Projectile[] projectiles;

        /// <summary>
        /// Returns the table's capacity, empty slots included, so 100 after Load and 0 before it.
        /// It is not the number of registered projectiles.
        /// </summary>
        public static int TotalProjectiles()
        {
            if (ProjectileDatabase.projectiles != null)
            {
                return ProjectileDatabase.projectiles.Length;
            }
            return 0;
        }

        public static void Load(SFD.GameSFD game)
        {
            // These are set before any projectile is built, because the constructors may fall back
            // to them.
            ProjectileDatabase.BulletCommonTexture = SFD.Tiles.Textures.GetTexture("BulletCommon");
            ProjectileDatabase.BulletCommonSlowmoTexture = SFD.Tiles.Textures.GetTexture("BulletCommonSlowmo");
            // Indexes are written in both hex and decimal. For example, 0x13 is 19, the Assault
            // Rifle's own ID.
            ProjectileDatabase.projectiles = new Projectile[100];
            ProjectileDatabase.projectiles[0x13] = new ProjectileAssaultRifle();
            ProjectileDatabase.projectiles[0x11] = new ProjectileBazooka();
            ProjectileDatabase.projectiles[0x17] = new ProjectileCarbine();
            ProjectileDatabase.projectiles[0x1b] = new ProjectileFlare();
            ProjectileDatabase.projectiles[0x1d] = new ProjectileGrenadeLauncher();
            ProjectileDatabase.projectiles[6] = new ProjectileM60();
            ProjectileDatabase.projectiles[1] = new ProjectileMagnum();
            ProjectileDatabase.projectiles[0x18] = new ProjectilePistol();
            ProjectileDatabase.projectiles[0x27] = new ProjectileSilencedPistol();
            ProjectileDatabase.projectiles[0x1c] = new ProjectileRevolver();
            ProjectileDatabase.projectiles[10] = new ProjectileSawedOff();
            ProjectileDatabase.projectiles[2] = new ProjectileShotgun();
            ProjectileDatabase.projectiles[30] = new ProjectileSMG();
            ProjectileDatabase.projectiles[9] = new ProjectileSniper();
            ProjectileDatabase.projectiles[5] = new ProjectileTommygun();
            ProjectileDatabase.projectiles[12] = new ProjectileUzi();
            ProjectileDatabase.projectiles[40] = new ProjectileSilencedUzi();
        }

        /// <summary>
        /// IDs that are negative or 100 or higher give null, and so do empty slots. The stored
        /// template itself is returned, not a copy.
        /// </summary>
        public static Projectile GetProjectile(short projectileID)
        {
            if ((projectileID < 0) || (projectileID >= ProjectileDatabase.projectiles.Length))
            {
                return null;
            }
            return ProjectileDatabase.projectiles[projectileID];
        }
    }
}
