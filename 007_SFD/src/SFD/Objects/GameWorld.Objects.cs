/*
 * Removes objects from missile tracking and looks up objects by several map object IDs at once.
 */
using System.Collections.Generic;

namespace SFD
{
    public partial class GameWorld
    {
        #region Missiles
        /// <summary>
        /// Stops tracking an object as a missile.
        /// </summary>
        public void RemoveMissileObject(ObjectData objectData)
        {
            if (objectData == null)
            {
                return;
            }
            // Clears the object's missile data as well as dropping it from the missile update
            // list; a null object is ignored.
            objectData.MissileData = null;
            m_missileUpdateObjects.Remove(objectData);
        }
        #endregion

        #region Lookups
        public List<ObjectData> GetObjectDataByMapObjectID(string[] mapObjectIDs)
        {
            List<ObjectData> list = new List<ObjectData>();
            // Results are concatenated in the order of the given IDs, so a repeated ID adds its
            // objects twice.
            foreach (string mapObjectID in mapObjectIDs)
            {
                list.AddRange(this.GetObjectDataByMapObjectID(mapObjectID));
            }
            return list;
        }
        #endregion
    }
}
