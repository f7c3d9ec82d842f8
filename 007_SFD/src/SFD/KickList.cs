/*
 * Keeps a static map from an IP address string to an expiry time two minutes after that address
 * was last added. OnTimeout only checks whether the address is present, so Update must run
 * periodically to drop entries whose expiry has passed. Until it does, an expired address still
 * counts as timed out.
 */
using System;
using System.Collections.Generic;
using Lidgren.Network;

namespace SFD
{
    #region Kick List and Requests
    public static class KickList
    {
        /// <summary>
        /// The value is when the timeout ends, not when the kick happened.
        /// </summary>
        private static Dictionary<String, DateTime> m_kickedUsers = new Dictionary<string, DateTime>();

        public static void Update()
        {
            if (m_kickedUsers.Count > 0)
            {
                // Keys are collected first and removed afterwards, because removing from the
                // dictionary while enumerating its Keys would throw. The list is only allocated
                // when something has expired.
                List<String> removeableIP = null;
                foreach (String ip in m_kickedUsers.Keys)
                {
                    // Now minus expiry is zero or more once the expiry time has been reached.
                    if ((DateTime.Now - m_kickedUsers[ip]).TotalMinutes >= 0)
                    {
                        if (removeableIP == null)
                        {
                            removeableIP = new List<string>();
                        }
                        removeableIP.Add(ip);
                    }
                }
                if (removeableIP != null)
                {
                    foreach (String ip in removeableIP)
                    {
                        m_kickedUsers.Remove(ip);
                    }
                }
            }
        }

        public static void Remove(String ip)
        {
            m_kickedUsers.Remove(ip);
        }

        public static void Add(NetConnection con, String comment)
        {
            // Connections with no remote address are skipped, and so are those for which
            // IsLocalHost() returns true.
            if (con != null && con.RemoteEndPoint != null && con.RemoteEndPoint.Address != null && !con.IsLocalHost())
            {
                Add(con.RemoteEndPoint.Address.ToString(), comment);
            }
        }

        /// <summary>
        /// Adding an address that is already listed resets its expiry to two minutes from now; it
        /// does not extend the existing time.
        /// </summary>
        public static void Add(String ip, String comment)
        {
            if (!m_kickedUsers.ContainsKey(ip))
            {
                m_kickedUsers.Add(ip, DateTime.Now.AddMinutes(2));
            }
            else
            {
                m_kickedUsers[ip] = DateTime.Now.AddMinutes(2);
            }
        }

        public static bool OnTimeout(String ip)
        {
            return m_kickedUsers.ContainsKey(ip);
        }
    }
    #endregion
}
