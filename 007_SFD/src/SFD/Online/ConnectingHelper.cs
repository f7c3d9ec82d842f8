/*
 * Runs a client connection attempt and its teardown on background threads, so the caller does not
 * block on the network. StartConnecting first waits for any earlier connect or stop work to
 * finish, then records the target and starts a thread. That thread makes sure the game has a
 * Client, starts it, connects, and sets CurrentStatus to Running or Stopped. StopConnecting waits
 * for any connect thread to end and then starts a thread that stops the client. Two volatile
 * flags, polled every 100 ms, are the only coordination between callers and threads.
 */
using System.Threading;

namespace SFD
{
    public static class ConnectingHelper
    {
        /// <summary>
        /// Raised by StartConnecting just before its thread starts and lowered as that thread's
        /// final step.
        /// </summary>
        private static volatile bool InitialConnectingThreadAlive = false;
        /// <summary>
        /// Raised as soon as StopConnecting is called, before its thread exists, so a following
        /// StartConnecting waits until the stop has finished.
        /// </summary>
        private static volatile bool StoppingThreadAlive = false;

        public enum Status : int
        {
            SettingUp = 0,
            Running = 1,
            Stopped = 2
        }

        /// <summary>
        /// Stores the current connecting status
        /// </summary>
        public static Status CurrentStatus { get; set; }

        /// <summary>
        /// Starts a connecting thread with the given destination ip address
        /// </summary>
        /// <param name="ip">The destination ip address</param>
        public static void StartConnecting(string ip, int port)
        {
            ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, "Connecting Thread: Starting with ip:" + ip + ", port:" + port);

            // Blocks the calling thread with no time limit until the previous connect thread
            // finishes.
            while (InitialConnectingThreadAlive)
            {
                Thread.Sleep(100);
            }

            while (StoppingThreadAlive)
            {
                Thread.Sleep(100);
            }

            // Reset before the thread starts, so anyone polling CurrentStatus does not mistake the
            // previous attempt's outcome for this one.
            CurrentStatus = Status.SettingUp;

            // Raised on the calling thread rather than inside the new thread, so a StopConnecting
            // issued right after this returns already waits for the attempt.
            InitialConnectingThreadAlive = true;
            m_ip = ip;
            m_port = port;

            m_connectingThread = new Thread(new ThreadStart(initialConnectingThreadRun));

            Constants.SetThreadCultureInfo(m_connectingThread);

            m_connectingThread.TrySetApartmentState(System.Threading.ApartmentState.MTA);

            if (m_connectingThread.Name == null)
            {
                m_connectingThread.Name = "connecting_thread";
            }
            m_connectingThread.Start();
        }

        /// <summary>
        /// Starts the connecting thread.
        /// </summary>
        private static void initialConnectingThreadRun()
        {
            ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, "Connecting Thread: Thread started with ip:" + m_ip + ", port:" + m_port);

            //Get reference to game.
            GameSFD sfdGame = GameSFD.Handle;

            // Reuses the existing Client and creates one only when none exists yet.
            if (sfdGame.Client == null)
            {
                sfdGame.Client = new Client(sfdGame);
            }

            ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, "Connecting Thread: Starting client with ip:" + m_ip + ", port:" + m_port);
            //Start the client.
            sfdGame.Client.Start();

            ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, "Connecting Thread: Connecting to ip:" + m_ip + ", port:" + m_port);

            //Try to connect to the server.
            bool connectionResult = false;
            // A port of 0 means no port was given, so the overload that takes only the address is
            // used.
            if (m_port != 0)
            {
                connectionResult = sfdGame.Client.Connect(m_ip, m_port);
            }
            else
            {
                connectionResult = sfdGame.Client.Connect(m_ip);
            }
            // On failure, the client is told to stop connecting so the failed attempt does not
            // keep talking to the server, and the status becomes Stopped.
            if (!connectionResult)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, "Connecting Thread: Result FALSE. Stopping connecting ip:" + m_ip + ", port:" + m_port);
                //Make sure we are not talking to the server.
                sfdGame.Client.StopConnecting();
                CurrentStatus = Status.Stopped;
            }
            else
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, "Connecting Thread: Result TRUE. ip:" + m_ip + ", port:" + m_port);
                CurrentStatus = Status.Running;
            }

            // The flag is lowered only after the status is set, so waiting callers resume only
            // once the outcome is recorded.
            m_connectingThread = null;
            InitialConnectingThreadAlive = false;
        }

        /// <summary>
        /// Stops the client from connecting.
        /// </summary>
        public static void StopConnecting()
        {
            ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, "Stop Connecting Thread: Starting thread ip:" + m_ip + ", port:" + m_port);

            // Set before waiting for the connect thread, so a StartConnecting made meanwhile
            // cannot begin a new attempt ahead of this stop.
            StoppingThreadAlive = true;
            while (InitialConnectingThreadAlive)
            {
                Thread.Sleep(100);
            }

            m_stopConnectingThread = new Thread(new ThreadStart(stopConnectingThreadRun));

            Constants.SetThreadCultureInfo(m_stopConnectingThread);

            m_stopConnectingThread.TrySetApartmentState(System.Threading.ApartmentState.MTA);

            if (m_stopConnectingThread.Name == null)
            {
                m_stopConnectingThread.Name = "stop_connecting_thread";
            }
            m_stopConnectingThread.Start();

        }

        private static void stopConnectingThreadRun()
        {
            ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, "Stop Connecting Thread: Stopping... ip:" + m_ip + ", port:" + m_port);

            GameSFD sfdGame = GameSFD.Handle;

            // With no client there is nothing to stop; a warning is logged, and the flag below is
            // still lowered so later calls do not hang.
            if (sfdGame.Client != null)
            {
                sfdGame.Client.StopConnecting();
            }
            else
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "GameClient shouldn't be NULL when stopping connection is called");
            }

            ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, "Stop Connecting Thread: Stopped! ip:" + m_ip + ", port:" + m_port);

            m_stopConnectingThread = null;
            StoppingThreadAlive = false;
        }

        private static Thread m_connectingThread = null;
        private static Thread m_stopConnectingThread = null;
        /// <summary>
        /// Target written by StartConnecting and read by the connect thread; both threads also use
        /// it in their log lines.
        /// </summary>
        private static string m_ip = "";
        private static int m_port = 0;
    }
}
