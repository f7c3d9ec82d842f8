using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Lidgren.Network;

namespace SFD
{
    /// <summary>
    /// The game's helpers on Lidgren's connections and messages
    /// </summary>
    public static class LidgrenExtensions
    {
        /// <summary>
        /// Gets the GameConnectionTag the server stored on the connection (null until the connection's users are created)
        /// </summary>
        public static GameConnectionTag GameConnectionTag(this NetConnection netConnection)
        {
            return netConnection != null ? netConnection.Tag as GameConnectionTag : null;
        }

        /// <summary>
        /// Gets the GameConnectionTag of the connection that sent the message
        /// </summary>
        public static GameConnectionTag GameConnectionTag(this NetIncomingMessage netIncomingMessage)
        {
            return netIncomingMessage != null ? netIncomingMessage.SenderConnection.GameConnectionTag() : null;
        }

        /// <summary>
        /// Gets whether the connection comes from this machine
        /// </summary>
        public static bool IsLocalHost(this NetConnection netConnection)
        {
            return netConnection != null && IsLocalAddress(netConnection.RemoteEndPoint);
        }

        /// <summary>
        /// Gets whether the message was sent from this machine
        /// </summary>
        public static bool IsLocalHost(this NetIncomingMessage netIncomingMessage)
        {
            if (netIncomingMessage == null)
            {
                return false;
            }
            if (netIncomingMessage.SenderEndPoint != null)
            {
                return IsLocalAddress(netIncomingMessage.SenderEndPoint);
            }
            return netIncomingMessage.SenderConnection.IsLocalHost();
        }

        private static bool IsLocalAddress(IPEndPoint endPoint)
        {
            if (endPoint == null)
            {
                return false;
            }
            IPAddress address = endPoint.Address;
            if (address.IsIPv4MappedToIPv6)
            {
                address = address.MapToIPv4();
            }
            if (IPAddress.IsLoopback(address))
            {
                return true;
            }
            try
            {
                foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    foreach (UnicastIPAddressInformation info in networkInterface.GetIPProperties().UnicastAddresses)
                    {
                        if (info.Address.Equals(address))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (NetworkInformationException)
            {
            }
            return false;
        }
    }
}
