/*
 * Exposes a GameUser to scripts: name, identifiers, host and spectator flags, gender, game totals,
 * profile and the player bound to the user. The constructor registers the bridge in the world's
 * UserScriptBridges list. Dispose clears the world and user references, and members that need them
 * null-check and fall back to an empty string, false, zero, Male or null.
 */
namespace SFD
{
    public class UserScriptBridge : SFDGameScriptInterface.IUser
    {
        private GameWorld m_gameWorld;

        private GameUser m_gameUser;

        private int m_userIdentifier;

        public UserScriptBridge(GameWorld gameWorld, GameUser gameUser)
        {
            m_gameWorld = gameWorld;
            m_gameWorld.UserScriptBridges.Add(this);
            m_gameUser = gameUser;
            // Cached so that UserID, UserId and UserIdentifier still answer once m_gameUser is
            // cleared.
            m_userIdentifier = m_gameUser.UserIdentifier;
        }

        public void Dispose()
        {
            m_gameWorld = null;
            m_gameUser = null;
        }

        ~UserScriptBridge()
        {
        }

        public override string Name
        {
            get
            {
                if (m_gameUser != null)
                {
                    return m_gameUser.GetProfileName();
                }
                return "";
            }
        }

        /// <summary>
        /// Widens the int identifier to long; UserId and UserIdentifier return the same value.
        /// </summary>
        public override long UserID
        {
            get { return m_userIdentifier; }
        }

        public override long UserId
        {
            get { return m_userIdentifier; }
        }

        public override int UserIdentifier
        {
            get { return m_userIdentifier; }
        }

        public override bool IsHost
        {
            get { return m_gameUser != null && m_gameUser.IsHost; }
        }

        public override bool IsSpectator
        {
            get
            {
                if (m_gameUser == null)
                {
                    return false;
                }
                return m_gameUser.IsSpectator;
            }
        }

        public override bool Spectating
        {
            get
            {
                if (m_gameUser == null)
                {
                    return false;
                }
                return m_gameUser.Spectating;
            }
        }

        public override bool IsRemoved
        {
            // True after Dispose or once the underlying user is disposed; the game totals below
            // check it before reading Score.
            get { return m_gameUser == null || m_gameUser.IsDisposed; }
        }

        public override SFDGameScriptInterface.Gender Gender
        {
            get
            {
                if (m_gameUser != null && m_gameUser.Profile != null)
                {
                    switch (m_gameUser.Profile.Gender)
                    {
                        case Player.GenderType.Male:
                            return SFDGameScriptInterface.Gender.Male;
                        case Player.GenderType.Female:
                            return SFDGameScriptInterface.Gender.Female;
                    }
                }
                return SFDGameScriptInterface.Gender.Male;
            }
        }

        public override int TotalGames
        {
            get
            {
                if (!IsRemoved)
                {
                    return m_gameUser.Score.TotalGames;
                }
                return 0;
            }
        }

        public override int TotalWins
        {
            get
            {
                if (!IsRemoved)
                {
                    return m_gameUser.Score.TotalWins;
                }
                return 0;
            }
        }

        public override int TotalLosses
        {
            get
            {
                if (!IsRemoved)
                {
                    return m_gameUser.Score.TotalLosses;
                }
                return 0;
            }
        }

        /// <summary>
        /// Hands back the profile's own ScriptBridge rather than a new bridge; null when the user
        /// or its profile is gone.
        /// </summary>
        public override SFDGameScriptInterface.IProfile GetProfile()
        {
            if (m_gameUser == null || m_gameUser.Profile == null)
            {
                return null;
            }
            return m_gameUser.Profile.ScriptBridge;
        }

        public override SFDGameScriptInterface.IPlayer GetPlayer()
        {
            if (m_gameWorld != null)
            {
                // Looked up by identifier on each call, so a rebinding made through SetPlayer
                // shows up immediately; null when the lookup finds no player.
                Player player = m_gameWorld.GetPlayerByUserIdentifier(m_userIdentifier);
                if (player != null)
                {
                    return player.ScriptBridge;
                }
            }
            return null;
        }

        /// <summary>
        /// Rebinds this user's identifier from the player currently holding it to the given player,
        /// which is resolved by UniqueID in this world.
        /// </summary>
        public override void SetPlayer(SFDGameScriptInterface.IPlayer player)
        {
            if (m_gameWorld != null)
            {
                Player currentPlayer = m_gameWorld.GetPlayerByUserIdentifier(m_userIdentifier);
                Player newPlayer = null;
                if (player != null)
                {
                    // A null argument leaves newPlayer null, so the call then only unbinds the
                    // current player.
                    newPlayer = m_gameWorld.GetPlayer(player.UniqueID);
                }
                // Same player or both null: nothing changes, so a player is never cleared and then
                // given the same identifier again.
                if (!object.ReferenceEquals(currentPlayer, newPlayer))
                {
                    if (currentPlayer != null)
                    {
                        // The old player is given 0 before the new one receives the identifier.
                        currentPlayer.SetUser(0);
                    }
                    if (newPlayer != null)
                    {
                        newPlayer.SetUser(m_userIdentifier);
                    }
                }
            }
        }
    }
}
