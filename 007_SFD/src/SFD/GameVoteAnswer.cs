using System.Linq;
using System.Web;
using System.Windows.Forms;
using System.Timers;

using Lidgren.Network;

namespace SFD
{
    /// <summary>
    /// Represents a single answer from a user in a game vote
    /// </summary>
    public class GameVoteAnswer
    {
        #region Properties
        /// <summary>
        /// Gets the user identifier of this answer
        /// </summary>
        public long UserID { get; private set; }
        /// <summary>
        /// Gets the selected alternative index
        /// </summary>
        public sbyte SelectedAlternativeIndex { get; private set; }
        #endregion

        #region Methods
        /// <summary>
        /// Creates a vote answer for the specified user
        /// </summary>
        public GameVoteAnswer(long userID, sbyte selectedIndex)
        {
            // SelectedAlternativeIndex is always a valid position in the vote's Alternatives when
            // created by AddUserVote, and GameVoteMap uses it directly as an array index.
            this.UserID = userID;
            this.SelectedAlternativeIndex = selectedIndex;
        }
        #endregion
    }
}
