/*
 * Hands out object IDs from two separate counters and builds ObjectData for one game owner. NextID
 * counts up and returns 1 on its first call. NextLocalID counts down, so the two ranges stay
 * apart. The ObjectData helpers use group ID 0, and custom ID 0 unless one is passed.
 */
namespace SFD
{
    public class IDCounter
    {
        private int m_count = 0;
        private SFD.GameOwnerEnum m_gameOwner;
        /// <summary>
        /// Starts at -1, so the first local ID returned is -2, and -1 itself is never handed out.
        /// </summary>
        private int m_localCount = -1;

        public IDCounter(SFD.GameOwnerEnum gameOwner)
        {
            this.m_gameOwner = gameOwner;
        }

        public int NextID()
        {
            this.m_count++;
            return this.m_count;
        }

        public int NextLocalID()
        {
            this.m_localCount--;
            return this.m_localCount;
        }

        public ObjectData NextLocalObjectData(string mapObjectID)
        {
            return ObjectData.CreateNew(new ObjectDataStartParams(this.NextLocalID(), 0, 0, mapObjectID, this.m_gameOwner));
        }

        public ObjectData NextLocalObjectData(string mapObjectID, int customID)
        {
            return ObjectData.CreateNew(new ObjectDataStartParams(this.NextLocalID(), customID, 0, mapObjectID, this.m_gameOwner));
        }

        public ObjectData NextObjectData(string mapObjectID)
        {
            return ObjectData.CreateNew(new ObjectDataStartParams(this.NextID(), 0, 0, mapObjectID, this.m_gameOwner));
        }

        public ObjectData NextObjectData(string mapObjectID, int customID)
        {
            return ObjectData.CreateNew(new ObjectDataStartParams(this.NextID(), customID, 0, mapObjectID, this.m_gameOwner));
        }
    }
}
