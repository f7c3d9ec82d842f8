/*
 * Stores one group of cheat values, each paired with an IsSet flag that its setter turns on. Reset
 * returns every value to its default and clears every flag. The constructor calls Reset, so a
 * fresh instance reports nothing as set. Cheat reads these flags to decide whether the User values
 * override the World ones.
 */
using System.Collections.Generic;
using SFD.Weapons;

namespace SFD
{
    /// <summary>
    /// A set of cheat values; giving a value marks it as set (a set user value overrides the world's)
    /// </summary>
    public class Cheats
    {
        private bool m_infiniteLife;
        private bool m_infiniteAmmo;
        private bool m_infiniteEnergy;
        private float m_slomoTime;
        private float m_startHealth;
        private List<WeaponItem> m_startWeapons;

        /// <summary>
        /// Assigning through a property marks the value as set even when it equals the default.
        /// Reset writes the backing fields directly so that it can clear the flags.
        /// </summary>
        public bool InfiniteLife { get { return m_infiniteLife; } set { m_infiniteLife = value; this.InfiniteLifeIsSet = true; } }
        public bool InfiniteLifeIsSet { get; set; }
        public bool InfiniteAmmo { get { return m_infiniteAmmo; } set { m_infiniteAmmo = value; this.InfiniteAmmoIsSet = true; } }
        public bool InfiniteAmmoIsSet { get; set; }
        public bool InfiniteEnergy { get { return m_infiniteEnergy; } set { m_infiniteEnergy = value; this.InfiniteEnergyIsSet = true; } }
        public bool InfiniteEnergyIsSet { get; set; }
        public float SlomoTime { get { return m_slomoTime; } set { m_slomoTime = value; this.SlomoTimeIsSet = true; } }
        public bool SlomoTimeIsSet { get; set; }
        public float StartHealth { get { return m_startHealth; } set { m_startHealth = value; this.StartHealthIsSet = true; } }
        public bool StartHealthIsSet { get; set; }
        public List<WeaponItem> StartWeapons { get { return m_startWeapons; } set { m_startWeapons = value; this.StartWeaponsIsSet = true; } }
        public bool StartWeaponsIsSet { get; set; }

        public Cheats()
        {
            this.Reset();
        }

        public void Reset()
        {
            m_infiniteLife = false;
            this.InfiniteLifeIsSet = false;
            m_infiniteAmmo = false;
            this.InfiniteAmmoIsSet = false;
            m_infiniteEnergy = false;
            this.InfiniteEnergyIsSet = false;
            // These defaults, 1 for SlomoTime and 100 for StartHealth, are what Cheat returns when
            // neither set has assigned a value.
            m_slomoTime = 1.0f;
            this.SlomoTimeIsSet = false;
            m_startHealth = 100.0f;
            this.StartHealthIsSet = false;
            m_startWeapons = null;
            this.StartWeaponsIsSet = false;
        }
    }
}
