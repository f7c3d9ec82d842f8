using System;
using System.Web;
using System.Windows.Forms;
using System.Timers;

using Lidgren.Network;

namespace SFD
{
    /// <summary>
    /// Represents an alternative in a vote
    /// </summary>
    public class GameVoteAlternative
    {
        #region Properties
        /// <summary>
        /// Gets the index of this vote alternative
        /// </summary>
        public sbyte Index { get; private set; }
        /// <summary>
        /// Gets the id of the language text that describes this vote alternative
        /// </summary>
        public string DescriptionTextID { get; protected set; }
        /// <summary>
        /// Gets the language text parameters used to format the description text
        /// </summary>
        public string[] DescriptionParameters { get; protected set; }
        /// <summary>
        /// Gets the vote alternative description text
        /// </summary>
        public string GetText()
        {
            return LanguageHelper.GetText(this.DescriptionTextID, this.DescriptionParameters);
        }
        /// <summary>
        /// Gets the key which answers this vote alternative
        /// </summary>
        public VirtualKey GetVoteKey()
        {
            // Index doubles as the position in VOTE_MISC_KEYS, so it must be non-negative and
            // within that array, or the lookup throws.
            return VirtualKeyboard.GetFirstVirtualKeyFor(VirtualKeyboard.VOTE_MISC_KEYS[Index], 0);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Creates a new instance of the GameVoteAlternative class
        /// </summary>
        public GameVoteAlternative(sbyte index, string descriptionTextID, params string[] descriptionParameters)
        {
            // Index is expected to equal the alternative's position in GameVote.Alternatives,
            // because answers refer to alternatives by index.
            this.Index = index;
            this.DescriptionTextID = descriptionTextID;
            this.DescriptionParameters = descriptionParameters;
        }
        #endregion
    }
}
