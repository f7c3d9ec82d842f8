/*
 * Resolves each cheat value from two Cheats sets. A value the User set has marked as set wins;
 * otherwise the World value is used. If World never set it either, the Cheats default applies.
 */
using System.Collections.Generic;
using SFD.Weapons;

namespace SFD
{
    /// <summary>
    /// The active cheats: the map's start commands (World) overridden by commands given by users (User)
    /// </summary>
    public static class Cheat
    {
        public static Cheats World = new Cheats();
        public static Cheats User = new Cheats();

        public static bool InfiniteLife { get { return User.InfiniteLifeIsSet ? User.InfiniteLife : World.InfiniteLife; } }
        public static bool InfiniteAmmo { get { return User.InfiniteAmmoIsSet ? User.InfiniteAmmo : World.InfiniteAmmo; } }
        public static bool InfiniteEnergy { get { return User.InfiniteEnergyIsSet ? User.InfiniteEnergy : World.InfiniteEnergy; } }
        public static float SlomoTime { get { return User.SlomoTimeIsSet ? User.SlomoTime : World.SlomoTime; } }
        public static float StartHealth { get { return User.StartHealthIsSet ? User.StartHealth : World.StartHealth; } }
        /// <summary>
        /// Returns the stored list reference itself. It is null when neither set assigned one.
        /// </summary>
        public static List<WeaponItem> StartWeapons { get { return User.StartWeaponsIsSet ? User.StartWeapons : World.StartWeapons; } }
    }
}
