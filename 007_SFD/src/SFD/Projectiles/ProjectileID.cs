namespace SFD.Projectiles
{
    /// <summary>
    /// Projectile IDs named by the code.
    /// </summary>
    public static class ProjectileID
    {
        /// <summary>
        /// A compile-time constant, so it can be used as a switch case label.
        /// </summary>
        public const short Canister_Energy = 1000;
    }
}
