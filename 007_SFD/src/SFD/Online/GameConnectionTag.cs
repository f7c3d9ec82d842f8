using Lidgren.Network;
using System;
using System.Linq;

namespace SFD
{
    /// <summary>
    /// Per-connection state stored with a network connection: its users, loading progress, ping and
    /// chat rate limit.
    /// </summary>
    public class GameConnectionTag
    {
        /// <summary>
        /// Gets if the loading status is invalid (progress less than 1)
        /// </summary>
        public bool IsLoading { get { return LoadingProgress < 1f; } }

        /// <summary>
        /// Gets or sets the time of the last received message during the loading step. This is only used by the host
        /// to detect connections that has been lost.
        /// </summary>
        public DateTime LastLoadingMessageReceived { get; set; }

        /// <summary>
        /// Gets or sets the loading progress of the map (only used if 'LoadingStep' is 'MapLoad')
        /// </summary>
        public float LoadingProgress { get; set; }

        /// <summary>
        /// Gets or sets the total count of objects loading in the map (only used if 'LoadingStep' is 'MapLoad')
        /// </summary>
        public int LoadingObjectTotalCount { get; set; }

        /// <summary>
        /// Gets or sets the ping to the connection retrieved from Peer.AverageRoundTrip(Connection)
        /// </summary>
        public float Ping { get; set; }

        /// <summary>
        /// Gets the number of ping samples sent from the client.
        /// </summary>
        public int PingCount { get; set; }

        /// <summary>
        /// Gets the connection users.
        /// </summary>
        public GameUser[] GameUsers { get; private set; }

        /// <summary>
        /// Gets the first connection user.
        /// </summary>
        public GameUser FirstGameUser
        {
            get
            {
                // Returns null both after Dispose and when there are no users.
                if (GameUsers != null && GameUsers.Length > 0)
                {
                    return GameUsers[0];
                }
                return null;
            }
        }

        public string GetFirstGameUserProfileName()
        {
            GameUser user = FirstGameUser;
            if (user != null)
            {
                return user.GetProfileName();
            }
            // Returns "?" when there is no user.
            return "?";
        }

        /// <summary>
        /// Gets or sets the temporary 'Ready' value
        /// </summary>
        public bool IsReady { get; set; }

        /// <summary>
        /// Gets whether the connection is the host
        /// </summary>
        public bool IsHost { get { return GameUsers.Length > 0 ? GameUsers[0].IsHost : false; } }

        /// <summary>
        /// Gets whether the connection is a moderator
        /// </summary>
        public bool IsModerator { get { return GameUsers.Length > 0 ? GameUsers[0].IsModerator : false; } }

        /// <summary>
        /// Gets whether the connection can do votes
        /// </summary>
        public bool CanVote { get { return GameUsers.Length > 0 ? GameUsers[0].CanVote : false; } }

        /// <summary>
        /// Gets the associated network connection
        /// </summary>
        public NetConnection NetConnection { get; private set; }

        /// <summary>
        /// Gets the remote net connection identifier
        /// </summary>
        public Int64 RemoteUniqueIdentifier { get { return NetConnection == null ? 0 : NetConnection.RemoteUniqueIdentifier; } }

        public bool ConsumeFreeChatTicket()
        {
            return m_freeChatTicket.ConsumeFreeChatTicket();
        }

        /// <summary>
        /// Initializes a new instance of the GameConnectionTag class for a host player.
        /// </summary>
        public GameConnectionTag(GameUser[] gameUsers, NetConnection netConnection)
        {
            this.IsDisposed = false;

            this.GameUsers = gameUsers;
            this.NetConnection = netConnection;
            this.PingCount = 0;
            this.IsReady = false;
            
            this.LastLoadingMessageReceived = DateTime.MinValue;
            this.LoadingProgress = 0f;
            this.LoadingObjectTotalCount = 0;

            m_maxPingKicker = new MaxPingKicker();
            m_freeChatTicket = new FreeChatTicket();
        }

        ~GameConnectionTag()
        {
        }

        public bool IsDisposed { get; private set; }
        
        /// <summary>
        /// Clears the connection's Tag so that the connection no longer points back to this object.
        /// Users are then detached from their slots and disposed.
        /// </summary>
        public void Dispose()
        {
            if (NetConnection != null)
            {
                NetConnection.Tag = null;
                NetConnection = null;
            }

            if (GameUsers != null)
            {
                for (int i = 0; i < GameUsers.Length; ++i)
                {
                    GameUser gameUser = GameUsers[i];
                    // Clearing the slot before disposing the user keeps the slot from holding a
                    // disposed user.
                    if (gameUser.GameSlot != null)
                    {
                        gameUser.GameSlot.ClearGameUser();
                        gameUser.GameSlot = null;
                    }
                    gameUser.Dispose();
                }
                GameUsers = null;
            }

            m_maxPingKicker = null;
            m_freeChatTicket = null;

            IsDisposed = true;
        }

        /// <summary>
        /// Returns whether the user owns the player
        /// </summary>
        public bool CheckOwnsPlayer(Player player)
        {
            // Matches on UserIdentifier against any of this connection's users.
            for(int i=0;i<GameUsers.Length;i++)
            {
                if (GameUsers[i].UserIdentifier == player.UserIdentifier)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the connection should be kicked for high ping. The round-trip time is
        /// recorded on every call, but it is only added to the average when takeSample is true.
        /// </summary>
        public bool CheckAutoKickPing(double now, double averageRoundtripTime, bool takeSample, bool currentlyLoading)
        {
            // Only sample/kick pinging users that are not loading maps
            if (!Constants.HOST_GAME_KICK_MAX_PING_SAMPLE_DURING_LOADING)
            {
                // Also returns false for 3 time units after loading ends. This gives the average
                // time to recover from pings taken during loading.
                if (currentlyLoading || now - m_loadingLastSampleTime < 3)
                {
                    m_loadingLastSampleTime = now; //Note! During loading also keep track of the sample time. If we are leaving loading mode soon after the timeout is overdue and we instant kick.
                    return false;
                }
            }

            m_maxPingKicker.RecordSample((float)averageRoundtripTime);
            if (takeSample)
            {
                m_maxPingKicker.StoreSample();
            }

            // The limit is scaled by 0.001, so a value of 250 gives 0.25. That fits round-trip
            // times given in seconds.
            return Constants.HOST_GAME_KICK_MAX_PING_ENABLED && m_maxPingKicker.Average > Constants.HOST_GAME_KICK_MAX_PING_VALUE * 0.001f;
        }

        /// <summary>
        /// Stores the highest round-trip seen between StoreSample calls in a ring buffer. Average
        /// is the mean of the whole buffer.
        /// </summary>
        class MaxPingKicker
        {
            private int m_sampleIndex;
            private float[] m_samples;
            private float m_recordingSample;
            private float m_sampleAverage;
            public MaxPingKicker()
            {
                m_recordingSample = 0;
                m_samples = new float[Constants.HOST_GAME_KICK_MAX_PING_SAMPLE_COUNT];
                for (int i = 0; i < m_samples.Length; ++i)
                {
                    m_samples[i] = 0;
                }
            }

            public void RecordSample(float ping)
            {
                // Keeps the worst ping of the current interval rather than the latest one.
                m_recordingSample = Math.Max(ping, m_recordingSample);
            }

            public void StoreSample()
            {
                m_samples[m_sampleIndex] = m_recordingSample;
                m_sampleIndex++;
                if (m_sampleIndex >= m_samples.Length)
                {
                    m_sampleIndex = 0;
                }
                m_recordingSample = 0;

                m_sampleAverage = 0;
                for (int i = 0; i < m_samples.Length; ++i)
                {
                    m_sampleAverage += m_samples[i];
                }
                // Slots that were never written count as 0, so the average starts low. With 4
                // slots and one stored sample of 0.4, the average is 0.1.
                m_sampleAverage /= m_samples.Length;
            }

            public float Average { get { return m_sampleAverage; } }
        }

        /// <summary>
        /// Limits chat to a burst of 3 messages, refilled at one ticket every 4 seconds.
        /// </summary>
        class FreeChatTicket
        {
            private float m_freeTickets = MAX_FREE_TICKETS;
            private float m_lastConsumeTime;

            public bool ConsumeFreeChatTicket()
            {
                float currTime = (float)NetTime.Now;
                // The last consume time starts at 0, so the first call refills to the cap.
                float dt = currTime - m_lastConsumeTime;
                m_lastConsumeTime = currTime;

                // One ticket per 4 seconds of NetTime. For example, 0.5 tickets plus 2 seconds of
                // waiting gives 1.0, which allows one message and leaves 0.
                float addedTickets = dt / 4f;
                m_freeTickets = Math.Min(MAX_FREE_TICKETS, m_freeTickets + addedTickets);

                // A refused message still updates the consume time, and the fraction earned so far
                // is kept.
                if (m_freeTickets >= 1f)
                {
                    m_freeTickets = m_freeTickets - 1f;
                    return true;
                }
                return false;
            }

            private const float TICKET_RECHARGE_RATE_MS = 4000f;
            private const float MAX_FREE_TICKETS = 3f;
        }
        
        private MaxPingKicker m_maxPingKicker;
        private FreeChatTicket m_freeChatTicket;
        private double m_loadingLastSampleTime;
    }
}
