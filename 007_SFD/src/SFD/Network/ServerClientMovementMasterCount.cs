using System.Collections.Generic;

namespace SFD
{
    /// <summary>
    /// The server's movement master sequence count per user: raised when the server forces a player's movement,
    /// so that client updates sent before that (with an older count) no longer move the player
    /// </summary>
    internal class ServerClientMovementMasterCount
    {
        public enum MessageStatusType
        {
            Older,
            Same,
            Newer,
            Wrap
        }

        private const int WRAP_MARGIN = 500;
        private Dictionary<int, ushort> m_counts = new Dictionary<int, ushort>();

        public void EnsureExist(int userIdentifier)
        {
            lock (m_counts)
            {
                if (!m_counts.ContainsKey(userIdentifier))
                {
                    m_counts.Add(userIdentifier, 0);
                }
            }
        }

        public ushort GetMessageCount(int userIdentifier)
        {
            lock (m_counts)
            {
                ushort count;
                return m_counts.TryGetValue(userIdentifier, out count) ? count : (ushort)0;
            }
        }

        public void IncreaseSequenceCount(int userIdentifier, ushort increaseCount)
        {
            lock (m_counts)
            {
                ushort count;
                m_counts.TryGetValue(userIdentifier, out count);
                m_counts[userIdentifier] = unchecked((ushort)(count + increaseCount));
            }
        }

        public void RemoveClientMovementMasterCount(int userIdentifier)
        {
            lock (m_counts)
            {
                m_counts.Remove(userIdentifier);
            }
        }

        /// <summary>
        /// Compares the count a client sent with the server's count for the user (with ushort wrap around)
        /// </summary>
        public MessageStatusType MovementMasterSequenceIsNewer(int userIdentifier, ushort clientCount, bool ensureExist)
        {
            if (ensureExist)
            {
                this.EnsureExist(userIdentifier);
            }
            ushort serverCount = this.GetMessageCount(userIdentifier);
            if (clientCount == serverCount)
            {
                return MessageStatusType.Same;
            }
            if (clientCount > serverCount)
            {
                return clientCount - serverCount > ushort.MaxValue - WRAP_MARGIN ? MessageStatusType.Older : MessageStatusType.Newer;
            }
            return serverCount - clientCount > ushort.MaxValue - WRAP_MARGIN ? MessageStatusType.Wrap : MessageStatusType.Older;
        }
    }
}
