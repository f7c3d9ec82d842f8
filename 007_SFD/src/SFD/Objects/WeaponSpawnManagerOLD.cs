/*
 * Holds old-style weapon spawn nodes, each added at most once, and advances every one of them by
 * the elapsed milliseconds on each Update.
 */
using System.Collections.Generic;

namespace SFD
{
    /// <summary>
    /// Runs the spawn points of the old weapon spawn objects.
    /// </summary>
    public class WeaponSpawnManagerOLD
    {
        private List<WeaponSpawnNodeOLD> m_nodes = new List<WeaponSpawnNodeOLD>();

        public void AddNode(WeaponSpawnNodeOLD node)
        {
            if (!m_nodes.Contains(node))
            {
                m_nodes.Add(node);
            }
        }

        public void RemoveNode(WeaponSpawnNodeOLD node)
        {
            m_nodes.Remove(node);
        }

        public void Update(float ms)
        {
            // Iterating backward means a node that removes itself during its own Update does not
            // shift the nodes still to be visited.
            for (int i = m_nodes.Count - 1; i >= 0; i--)
            {
                m_nodes[i].Update(ms);
            }
        }
    }
}
