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
            objectData.MissileData = null;
            m_missileUpdateObjects.Remove(objectData);
        }
        #endregion
    }
}
