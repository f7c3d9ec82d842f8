/*
 * Describes one participant in a game: a connected user, a bot, a local test player or a dedicated
 * preview, along with its profile, slot, score and role flags. Identifiers come from one counter
 * shared by the whole process, which both template factories draw from. Most derived properties
 * read the slot, the type and the spectator flags, so assigning GameSlot changes the reported
 * index, team and icon. Dispose drops the connection tag, the slot and the profile and sets
 * IsDisposed.
 */
using System.Threading;
using Lidgren.Network;

namespace SFD
{
    /// <summary>
    /// A user taking part in a game (a player on a connection, a bot or the server itself)
    /// </summary>
    public class GameUser
    {
        public enum Type
        {
            User,
            Bot,
            LocalTest,
            DedicatedPreview
        }

        /// <summary>
        /// Incremented atomically, so identifiers from GetNextUserIdentifier start at 1 and do not
        /// repeat within the process unless the int wraps around.
        /// </summary>
        private static int m_nextUserIdentifier = 0;
        private GameConnectionTag m_gameConnectionTag;

        #region Properties
        public int UserIdentifier { get; private set; }
        public int LocalUserIndex { get; private set; }
        public Type UserType { get; set; }
        public Profile Profile { get; set; }
        public GameSlot GameSlot { get; set; }
        public GameUserScore Score { get; private set; }
        public bool IsHost { get; set; }
        public bool IsModerator { get; set; }
        public bool IsSpectator { get; set; }
        public bool Spectating { get; set; }
        public bool IsLocal { get; set; }
        public int Ping { get; set; }
        public bool AFKHasMadeAction { get; set; }
        public float AFKTotalTime { get; set; }
        public ushort LastLoadingProgress { get; set; }
        public bool IsDisposed { get; private set; }

        public bool IsBot { get { return this.UserType == Type.Bot; } }
        /// <summary>
        /// DedicatedPreview counts as a user for CanVote and ShowLoadingProgress; LocalTest and Bot
        /// do not.
        /// </summary>
        public bool IsUser { get { return this.UserType == Type.User || this.UserType == Type.DedicatedPreview; } }
        public bool IsDedicatedPreview { get { return this.UserType == Type.DedicatedPreview; } }
        /// <summary>
        /// A spectator is not playing even with a slot, and neither is a user without a slot.
        /// </summary>
        public bool IsPlaying { get { return !this.IsSpectator && this.GameSlot != null; } }
        public bool CanVote { get { return this.IsUser && !this.IsSpectator; } }
        /// <summary>
        /// Checks both IsSpectator and Spectating, so either flag on its own rules the user out of
        /// winning.
        /// </summary>
        public bool CanWin { get { return !this.IsSpectator && !this.Spectating; } }
        public bool ShowLoadingProgress { get { return this.IsUser && !this.IsSpectator; } }
        /// <summary>
        /// Returns -1 when no slot is assigned.
        /// </summary>
        public int GameSlotIndex { get { return this.GameSlot != null ? this.GameSlot.GameSlotIndex : -1; } }
        public Team GameSlotTeam { get { return this.GameSlot != null ? this.GameSlot.CurrentTeam : Team.Independent; } }
        /// <summary>
        /// Identifier 0, or a host who is a spectator, gets the server icon. Otherwise the slot
        /// team is cast straight to TeamIcon, so each Team maps to the TeamIcon with the same
        /// numeric value.
        /// </summary>
        public TeamIcon TeamIcon { get { return this.UserIdentifier == 0 || (this.IsHost && this.IsSpectator) ? TeamIcon.Server : (TeamIcon)this.GameSlotTeam; } }
        #endregion

        public GameUser(int localUserIndex, int userIdentifier)
        {
            this.LocalUserIndex = localUserIndex;
            this.UserIdentifier = userIdentifier;
            this.UserType = Type.User;
            this.Score = new GameUserScore();
            this.IsDisposed = false;
        }

        public static int GetNextUserIdentifier()
        {
            return Interlocked.Increment(ref m_nextUserIdentifier);
        }

        public static GameUser CreateTemplateBotGameUser(Profile profile)
        {
            // Bots get local index 0 and are left neither local nor host.
            GameUser gameUser = new GameUser(0, GetNextUserIdentifier());
            gameUser.UserType = Type.Bot;
            gameUser.Profile = profile;
            return gameUser;
        }

        public static GameUser CreateTemplateLocalTestGameUser(Profile profile, int localUserIndex)
        {
            GameUser gameUser = new GameUser(localUserIndex, GetNextUserIdentifier());
            gameUser.UserType = Type.LocalTest;
            gameUser.Profile = profile;
            gameUser.IsLocal = true;
            // Only the local test user at index 0 becomes host.
            gameUser.IsHost = localUserIndex == 0;
            return gameUser;
        }

        public string GetProfileName()
        {
            if (this.Profile == null || this.Profile.Name == null)
            {
                // With no profile or no name, bots are called 'CPU' and anyone else '?'.
                return this.IsBot ? "CPU" : "?";
            }
            return this.Profile.Name;
        }

        #region Connection
        public GameConnectionTag GetGameConnectionTag()
        {
            return m_gameConnectionTag;
        }

        public void SetGameConnectionTag(GameConnectionTag gameConnectionTag)
        {
            m_gameConnectionTag = gameConnectionTag;
        }

        public long GetGameConnectionTagRemoteUniqueIdentifier()
        {
            // Returns 0 when no connection tag is attached.
            return m_gameConnectionTag != null ? m_gameConnectionTag.RemoteUniqueIdentifier : 0;
        }

        public string GetNetIP()
        {
            // Returns an empty string when there is no tag, no connection or no remote endpoint.
            NetConnection netConnection = m_gameConnectionTag != null ? m_gameConnectionTag.NetConnection : null;
            if (netConnection == null || netConnection.RemoteEndPoint == null)
            {
                return "";
            }
            return netConnection.RemoteEndPoint.Address.ToString();
        }
        #endregion

        /// <summary>
        /// Score, type and flags stay in place. Afterwards the derived properties report slot index
        /// -1 and team Independent.
        /// </summary>
        public void Dispose()
        {
            m_gameConnectionTag = null;
            this.GameSlot = null;
            this.Profile = null;
            this.IsDisposed = true;
        }
    }
}
