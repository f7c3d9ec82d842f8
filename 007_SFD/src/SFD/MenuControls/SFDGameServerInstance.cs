/*
 * Wraps a listed game server together with a ping tag built from its IPv4 address and port.
 * CompareTo orders instances by game name and casts its argument, so comparing against any other
 * type throws.
 */
using SFD.SFDOnlineServices;
using System;

namespace SFD.MenuControls
{
    public class SFDGameServerInstance : IComparable
    {
        public SFDGameServer SFDGameServer { get; private set; }

        public PingTag PingTag { get; private set; }

        public SFDGameServerInstance(SFDGameServer game)
        {
            this.SFDGameServer = game;
            this.PingTag = new PingTag(this.SFDGameServer.AddressIPv4, this.SFDGameServer.Port);
        }

        public bool IsIPv4
        {
            get
            {
                return this.SFDGameServer.AddressIPv4 != "";
            }
        }

        public int CompareTo(object obj)
        {
            return this.SFDGameServer.GameName.CompareTo(((SFDGameServerInstance)obj).SFDGameServer.GameName);
        }

    }/* SFDGameServerInstance */
}
