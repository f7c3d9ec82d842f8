/*
 * Read-only running totals for one player: integer counts of jumps, dives, rolls, blocked attacks
 * and projectile hits, and float damage totals split by cause, plus an overall TotalDamageTaken.
 */
namespace SFDGameScriptInterface
{
    public abstract class IPlayerStatistics : BaseObject
    {
        public abstract int TotalJumps { get; }

        public abstract int TotalDives { get; }

        public abstract int TotalRolls { get; }

        public abstract int TotalBlockedAttacks { get; }

        public abstract int TotalProjectilesHitBy { get; }

        public abstract float TotalProjectileDamageTaken { get; }

        public abstract float TotalFallDamageTaken { get; }

        public abstract float TotalExplosionDamageTaken { get; }

        public abstract float TotalFireDamageTaken { get; }

        public abstract float TotalMeleeDamageTaken { get; }

        public abstract float TotalDamageTaken { get; }
    }
}
