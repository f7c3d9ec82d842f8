// Stand-in for Lidgren.Network: plain networking replacement over UDP sockets, written for this project.
// NetTime: seconds since the library was first used; NetUtility: the bit helper the game calls.
using System;
using System.Diagnostics;

namespace Lidgren.Network
{
    public static class NetTime
    {
        private static readonly Stopwatch m_stopwatch = Stopwatch.StartNew();

        public static double Now
        {
            get { return m_stopwatch.Elapsed.TotalSeconds; }
        }
    }

    public static class NetUtility
    {
        /// <summary>
        /// Number of bits needed to hold the value (at least one)
        /// </summary>
        public static int BitsToHoldUInt(uint value)
        {
            int bits = 1;
            while ((value >>= 1) != 0)
            {
                bits++;
            }
            return bits;
        }
    }
}
