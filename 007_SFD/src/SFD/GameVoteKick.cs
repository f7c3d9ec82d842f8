using System;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using System.Timers;

using Lidgren.Network;

namespace SFD
{
    /// <summary>
    /// Represents a vote for kicking a user from the server
    /// </summary>
    public class GameVoteKick : GameVote
    {
        #region Properties and variables
        /// <summary>
        /// Gets the user identifier
        /// </summary>
        public long UserIDToKick;
        #endregion

        #region Methods
        /// <summary>
        /// Creates a new instance of the GameVote
        /// </summary>
        public GameVoteKick(int voteID, GameUser gameUserToKick)
            : base(voteID, Type.KickVote)
        {
            this.UserIDToKick = gameUserToKick.UserIdentifier;
            this.DescriptionTextID = "vote.kick";
            this.DescriptionParameters = new string[1];
            // The profile name fills the single parameter of the "vote.kick" text.
            this.DescriptionParameters[0] = gameUserToKick.GetProfileName();
            // Alternative 0 is yes and 1 is no, so the first vote key answers yes.
            this.Alternatives.Add(new GameVoteAlternative(0, "general.yes"));
            this.Alternatives.Add(new GameVoteAlternative(1, "general.no"));
        }

        public override void AnswersUpdated(GameInfo gameInfo)
        {
        }

        /// <summary>
        /// Gets called when the vote has timed out
        /// </summary>
        public override void VoteTimeout(GameInfo gameInfo)
        {
        }
        #endregion
    }
}
