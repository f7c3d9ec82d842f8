/*
 * Holds per-player running totals of movement actions and of damage taken by source, and exposes
 * them read-only through the script interface's property overrides. The counters are internal
 * fields, so code in the same assembly updates them directly while scripts can only read them.
 */
namespace SFD
{
    public class PlayerStatistics : SFDGameScriptInterface.IPlayerStatistics
    {
        internal int m_TotalJumps;

        internal int m_TotalDives;

        internal int m_TotalRolls;

        internal int m_TotalBlockedAttacks;

        /// <summary>
        /// A count of hits, kept apart from the float damage in m_TotalProjectileDamageTaken.
        /// </summary>
        internal int m_TotalProjectilesHitBy;

        internal float m_TotalProjectileDamageTaken;

        internal float m_TotalFallDamageTaken;

        internal float m_TotalExplosionDamageTaken;

        internal float m_TotalFireDamageTaken;

        internal float m_TotalMeleeDamageTaken;

        public override int TotalJumps
        {
            get { return m_TotalJumps; }
        }

        public override int TotalDives
        {
            get { return m_TotalDives; }
        }

        public override int TotalRolls
        {
            get { return m_TotalRolls; }
        }

        public override int TotalBlockedAttacks
        {
            get { return m_TotalBlockedAttacks; }
        }

        public override int TotalProjectilesHitBy
        {
            get { return m_TotalProjectilesHitBy; }
        }

        public override float TotalProjectileDamageTaken
        {
            get { return m_TotalProjectileDamageTaken; }
        }

        public override float TotalFallDamageTaken
        {
            get { return m_TotalFallDamageTaken; }
        }

        public override float TotalExplosionDamageTaken
        {
            get { return m_TotalExplosionDamageTaken; }
        }

        public override float TotalFireDamageTaken
        {
            get { return m_TotalFireDamageTaken; }
        }

        public override float TotalMeleeDamageTaken
        {
            get { return m_TotalMeleeDamageTaken; }
        }

        /// <summary>
        /// Computed on every read as the sum of the five damage categories; counts such as jumps or
        /// blocked attacks are not included. For example, melee 10, fall 5 and fire 2.5 with
        /// nothing else gives 17.5.
        /// </summary>
        public override float TotalDamageTaken
        {
            get
            {
                return m_TotalMeleeDamageTaken + m_TotalFallDamageTaken + m_TotalExplosionDamageTaken + m_TotalFireDamageTaken + m_TotalProjectileDamageTaken;
            }
        }
    }
}
