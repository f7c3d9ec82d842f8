// Stand-in for Lidgren.Network: plain networking replacement over UDP sockets, written for this project.
// NetUPnP is a plain stand-in: there is no router to talk to here, so no port can be forwarded.
using System;

namespace Lidgren.Network
{
    public class NetUPnP
    {
        private UPnPStatus m_status = UPnPStatus.NotAvailable;

        public UPnPStatus Status
        {
            get { return m_status; }
        }

        /// <summary>
        /// Asks the router to forward the port; with no router found this cannot be done
        /// </summary>
        public bool ForwardPort(int externalPort, string description, int internalPort = 0)
        {
            return false;
        }

        public bool DeleteForwardingRule(int externalPort)
        {
            return false;
        }
    }
}
