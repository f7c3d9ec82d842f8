using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SFD.Objects;
using SFD.Weapons;

namespace SFD
{
    /// <summary>
    /// Drops supply crates over the world's weapon spawn areas while there are few supply items in the world,
    /// and picks the weapons they hold by the spawn chances.
    /// </summary>
    public class WeaponSpawnManager
    {
        /// <summary>
        /// Time in ms between two supply drops with a total spawn area modifier of 1.
        /// </summary>
        public const float SPAWN_INTERVAL = 15000f;
        /// <summary>
        /// No supply is dropped while this many supply items are in the world.
        /// </summary>
        public const int MAX_SUPPLY_ITEMS = 4;
        private const string SUPPLY_CRATE_TILE = "SupplyCrate00";

        /// <summary>
        /// Both lists skip duplicates with a linear Contains check.
        /// </summary>
        private List<ObjectSpawnWeaponArea> m_spawnAreas = new List<ObjectSpawnWeaponArea>();
        private List<ObjectData> m_supplyItems = new List<ObjectData>();
        private float m_timeToNextSpawn = SPAWN_INTERVAL;

        public int SupplyItemCount
        {
            get { return m_supplyItems.Count; }
        }

        public void AddSpawnArea(ObjectSpawnWeaponArea spawnArea)
        {
            if (!m_spawnAreas.Contains(spawnArea))
            {
                m_spawnAreas.Add(spawnArea);
            }
        }

        public void RemoveSpawnArea(ObjectSpawnWeaponArea spawnArea)
        {
            m_spawnAreas.Remove(spawnArea);
        }

        public void AddSupplyItemTracking(ObjectData supplyItem)
        {
            if (!m_supplyItems.Contains(supplyItem))
            {
                m_supplyItems.Add(supplyItem);
            }
        }

        public void RemoveSupplyItemTracking(ObjectData supplyItem)
        {
            m_supplyItems.Remove(supplyItem);
        }

        /// <summary>
        /// Picks a weapon ID weighted by the default spawn chances, or -1 when none can spawn.
        /// </summary>
        public short GetRandomWeaponID()
        {
            // Both passes must apply the same filter and walk the same dictionary. Otherwise pick
            // could fall outside the weights. For example, chances {A:2, B:0, C:3} give total 5:
            // pick 0–1 returns A and 2–4 returns C.
            Dictionary<int, int> chances = WeaponItem.ID.DefaultWeaponSpawnChance();
            int total = 0;
            foreach (KeyValuePair<int, int> chance in chances)
            {
                if (chance.Value > 0 && WeaponDatabase.GetWeapon((short)chance.Key) != null)
                {
                    total += chance.Value;
                }
            }
            if (total <= 0)
            {
                return -1;
            }
            int pick = Constants.RANDOM.Next(total);
            foreach (KeyValuePair<int, int> chance in chances)
            {
                if (chance.Value > 0 && WeaponDatabase.GetWeapon((short)chance.Key) != null)
                {
                    if (pick < chance.Value)
                    {
                        return (short)chance.Key;
                    }
                    pick -= chance.Value;
                }
            }
            return -1;
        }

        /// <summary>
        /// Drops a supply crate above a random spawn area when the time has come (server and local games only).
        /// </summary>
        public void Update(float ms, GameWorld gameWorld)
        {
            // Disposed or terminating items are pruned first, so the cap below counts only live
            // ones.
            for (int i = m_supplyItems.Count - 1; i >= 0; i--)
            {
                if (m_supplyItems[i].IsDisposed || m_supplyItems[i].TerminationInitiated)
                {
                    m_supplyItems.RemoveAt(i);
                }
            }

            float modifier = 0f;
            foreach (ObjectSpawnWeaponArea area in m_spawnAreas)
            {
                modifier += area.GetSpawnWeaponFrequencyModifier();
            }
            // With no areas or a zero total modifier, the timer does not advance.
            if (modifier <= 0f)
            {
                return;
            }

            // The modifier speeds the countdown. A total of 2 drops a crate every 7500 ms.
            // Overshoot past zero is discarded when the timer resets.
            m_timeToNextSpawn -= ms * modifier;
            if (m_timeToNextSpawn > 0f)
            {
                return;
            }
            // The timer resets before the cap check. While the world is full, each interval is
            // used up without a drop.
            m_timeToNextSpawn = SPAWN_INTERVAL;

            if (m_supplyItems.Count >= MAX_SUPPLY_ITEMS)
            {
                return;
            }

            //Pick an area weighted by its modifier
            float pick = Constants.RANDOM.NextFloat() * modifier;
            foreach (ObjectSpawnWeaponArea area in m_spawnAreas)
            {
                pick -= area.GetSpawnWeaponFrequencyModifier();
                if (pick <= 0f)
                {
                    Vector2 position = area.GetSpawnAreaData().GetRandomPosition();
                    gameWorld.CreateTile(SUPPLY_CRATE_TILE, position, 0f);
                    break;
                }
            }
        }
    }
}
