using System;
using System.Collections.Generic;

namespace SFD
{
    /// <summary>
    /// Picks an item at random, each item's chance in proportion to its number of tickets.
    /// </summary>
    public class TicketShare<T> : IDisposable
    {
        private List<KeyValuePair<T, int>> m_items = new List<KeyValuePair<T, int>>();
        private int m_totalTickets = 0;

        public void Add(T item, int tickets)
        {
            if (tickets > 0)
            {
                m_items.Add(new KeyValuePair<T, int>(item, tickets));
                m_totalTickets += tickets;
            }
        }

        /// <summary>An item drawn by its tickets; default(T) when nothing holds tickets</summary>
        public T GetRandom()
        {
            if (m_totalTickets <= 0)
            {
                return default(T);
            }
            int ticket = Constants.RANDOM.Next(0, m_totalTickets);
            foreach (KeyValuePair<T, int> item in m_items)
            {
                if (ticket < item.Value)
                {
                    return item.Key;
                }
                ticket -= item.Value;
            }
            return default(T);
        }

        public void Dispose()
        {
            m_items.Clear();
            m_totalTickets = 0;
        }
    }
}
