/*
 * Shared base for the client and server sides of a network game. It holds the game reference, a
 * GameInfo created for the given owner, the ID counter, the current state (starting in Lobby), a
 * queue of update events, and run counters. The three protected thread fields are not started
 * here; each is paired with a volatile terminate flag that CloseThreads uses to stop it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net.Sockets;
using Lidgren.Network;

namespace SFD
{
    public class ClientServerBase
    {
        internal Queue<UpdateEventData> updateEventsQueue;
        internal GameSFD m_game;
        internal RunCounter m_upsUpdate;
        internal RunCounter m_udpUpdate = new RunCounter();
        internal RunCounter m_tcpUpdate = new RunCounter();
        internal volatile bool WaitingForCleanup;

        public IDCounter IDCounter { get; set; }
        /// <summary>
        /// Reads through GameInfo, so replacing GameInfo also changes the world returned.
        /// </summary>
        public GameWorld GameWorld { get { return this.GameInfo.GameWorld; } }
        public GameInfo GameInfo { get; set; }
        public ServerClientState CurrentState { get; set; }

        protected Thread m_readThread;
        protected Thread m_pingThread;
        protected Thread m_updateThread;

        protected volatile bool m_readThreadTerminate;
        protected volatile bool m_pingThreadTerminate;
        protected volatile bool m_updateThreadTerminate;

        public GameOwnerEnum GameOwner { get; private set; }

        public ClientServerBase(GameSFD game, GameOwnerEnum gameOwner)
        {
            WaitingForCleanup = false;
            m_readThreadTerminate = false;
            m_pingThreadTerminate = false;
            m_updateThreadTerminate = false;
            m_game = game;
            GameOwner = gameOwner;
            this.GameInfo = new GameInfo(gameOwner);
            m_upsUpdate = new RunCounter();
            CurrentState = ServerClientState.Lobby;
            updateEventsQueue = new Queue<UpdateEventData>();
        }

        ~ClientServerBase()
        {
            WaitingForCleanup = false;
        }

        /// <summary>
        /// Join blocks until each thread returns, so a thread that never checks its terminate flag
        /// makes this call wait indefinitely.
        /// </summary>
        protected void CloseThreads()
        {
            WaitingForCleanup = false;
            m_readThreadTerminate = true;
            m_pingThreadTerminate = true;
            m_updateThreadTerminate = true;

            if (m_readThread != null)
            {
                m_readThread.Join();
                m_readThread = null;
            }

            if (m_pingThread != null)
            {
                m_pingThread.Join();
                m_pingThread = null;
            }

            if (m_updateThread != null)
            {
                m_updateThread.Join();
                m_updateThread = null;
            }

            // The flags are cleared only after all joins, so threads started later do not see a
            // stale stop request and exit at once.
            m_readThreadTerminate = false;
            m_pingThreadTerminate = false;
            m_updateThreadTerminate = false;
        }
    }
}
