/*
 * Remotable user record holding a name, several identifiers, host and spectator flags, game
 * totals, and links to an IPlayer and an IProfile. The player link can be both read and written,
 * while the profile can only be read.
 */
using System;

namespace SFDGameScriptInterface
{
    public abstract class IUser : MarshalByRefObject
    {
        public abstract String Name { get; }

        public abstract Int64 UserID { get; }

        public abstract Int64 UserId { get; }

        public abstract Int32 UserIdentifier { get; }

        public abstract Boolean IsHost { get; }

        public abstract Boolean IsSpectator { get; }

        public abstract Boolean Spectating { get; }

        public abstract Int32 TotalGames { get; }

        public abstract Int32 TotalWins { get; }

        public abstract Int32 TotalLosses { get; }

        public abstract IPlayer GetPlayer();

        public abstract void SetPlayer(IPlayer player);

        public abstract IProfile GetProfile();

        public abstract Gender Gender { get; }

        public abstract Boolean IsRemoved { get; }

        /// <summary>
        /// A null lease keeps this remoted object alive for as long as a remote caller holds a
        /// reference to it.
        /// </summary>
        public override Object InitializeLifetimeService()
        {
            return null;
        }
    }
}
