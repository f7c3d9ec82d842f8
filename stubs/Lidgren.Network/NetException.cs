// Stand-in for Lidgren.Network: plain networking replacement over UDP sockets, written for this project.
using System;

namespace Lidgren.Network
{
    public class NetException : Exception
    {
        public NetException(string message)
            : base(message)
        {
        }
    }
}
