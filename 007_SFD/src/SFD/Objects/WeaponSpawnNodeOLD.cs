using System.Collections.Generic;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using SFD.Weapons;

namespace SFD
{
    /// <summary>
    /// A point of the old weapon spawn objects: spawns a weapon, picked by its chances, when the last one spawned there is gone.
    /// </summary>
    public class WeaponSpawnNodeOLD
    {
        private GameWorld m_gameWorld;
        private Vector2 m_worldPosition;
        private int m_minSpawnTime;
        private int m_maxSpawnTime;
        private float m_timeToSpawn;
        private List<KeyValuePair<string, int>> m_chances = new List<KeyValuePair<string, int>>();
        private ObjectData m_spawnedItem;

        /// <param name="firstSpawnTime">Time in ms before the first weapon spawns</param>
        /// <param name="minSpawnTime">Least time in ms before the next weapon spawns</param>
        /// <param name="maxSpawnTime">Most time in ms before the next weapon spawns</param>
        public WeaponSpawnNodeOLD(GameWorld gameWorld, Vector2 worldPosition, int firstSpawnTime, int minSpawnTime, int maxSpawnTime)
        {
            m_gameWorld = gameWorld;
            m_worldPosition = worldPosition;
            m_minSpawnTime = minSpawnTime;
            m_maxSpawnTime = maxSpawnTime;
            m_timeToSpawn = firstSpawnTime;
        }

        /// <summary>
        /// Adds a weapon (by its name) with its spawn chance.
        /// </summary>
        public void Add(string weaponName, int chance)
        {
            if (chance > 0)
            {
                m_chances.Add(new KeyValuePair<string, int>(weaponName, chance));
            }
        }

        public void Update(float ms)
        {
            if (m_spawnedItem != null)
            {
                if (!m_spawnedItem.IsDisposed && !m_spawnedItem.TerminationInitiated)
                {
                    return;
                }
                m_spawnedItem = null;
            }
            m_timeToSpawn -= ms;
            if (m_timeToSpawn > 0f)
            {
                return;
            }
            m_timeToSpawn = Constants.RANDOM.Next(m_minSpawnTime, m_maxSpawnTime + 1);

            WeaponItem weapon = this.PickWeapon();
            if (weapon != null)
            {
                SpawnObjectInformation soi = new SpawnObjectInformation(m_gameWorld.CreateObjectData(weapon.BaseProperties.ModelID), m_worldPosition, 0f, 1, Vector2.Zero, 0f);
                Body body = m_gameWorld.CreateWeaponItem(soi, true, true, true);
                m_spawnedItem = ObjectData.Read(body);
            }
        }

        private WeaponItem PickWeapon()
        {
            int total = 0;
            foreach (KeyValuePair<string, int> chance in m_chances)
            {
                total += chance.Value;
            }
            if (total <= 0)
            {
                return null;
            }
            int pick = Constants.RANDOM.Next(total);
            foreach (KeyValuePair<string, int> chance in m_chances)
            {
                if (pick < chance.Value)
                {
                    return WeaponDatabase.GetWeapon(chance.Key);
                }
                pick -= chance.Value;
            }
            return null;
        }
    }
}
