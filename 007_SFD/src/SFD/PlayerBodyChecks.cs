using System.Collections.Generic;
using Box2D.XNA;

namespace SFD
{
    public partial class Player
    {
        /// <summary>
        /// Gets the player's Box2D body.
        /// </summary>
        public Body GetBody()
        {
            return this.WorldBody;
        }

        /// <summary>
        /// Ensures the timing sequence is sent to the server after a movement of the given kind.
        /// </summary>
        internal void ForceClientMovementState(PlayerClientMoveState moveState)
        {
            this.ForceClientMovementState();
        }

        /// <summary>
        /// Fixture filter of the kick ray cast: a kickable fixture that is not the player's own.
        /// </summary>
        private bool KickRayCastFixtureCheck(Fixture fixture)
        {
            // Fixtures on the player's own body are rejected first, so the kick ray never reports
            // the kicking player.
            return fixture.GetBody() != this.WorldBody && this.IsKickableFixture(fixture);
        }

        /// <summary>
        /// Player filter of the kick ray cast: another player that can be kicked.
        /// </summary>
        private bool KickRayCastPlayerCheck(Player player)
        {
            // The kicking player is always rejected, whatever IsKickablePlayer returns for it.
            return player != this && this.IsKickablePlayer(player);
        }

        /// <summary>
        /// Gets the fixtures found in the ledge grab area that can block a ledge grab.
        /// </summary>
        private List<Fixture> clientActiveBodyLedgeGrabFixtures
        {
            // Returns the list instance itself, so a caller that changes it changes
            // m_ledgeGrabaabbFixtures.
            get { return m_ledgeGrabaabbFixtures; }
        }
    }
}
