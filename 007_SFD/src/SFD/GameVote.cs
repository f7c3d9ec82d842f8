using System;
using System.Linq;
using System.Web;
using System.Threading;
using System.Windows.Forms;
using System.Timers;
using System.Collections.Generic;

using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.CSharp;

using Lidgren.Network;

namespace SFD
{
    /// <summary>
    /// Represents a vote that the majority of users should answer with one of the options
    /// </summary>
    public class GameVote
    {
        #region Constants
        /// <summary>
        /// How long an answered vote stays listed before it is dropped, so the chosen answer can be
        /// shown.
        /// </summary>
        public const float ANSWER_DELAY_TIME_MS = 3000.0f;
        /// <summary>
        /// Age in milliseconds after which the server or host times out an unanswered vote.
        /// </summary>
        public const float VOTE_TIMEOUT_MS = 30000.0f;
        /// <summary>
        /// How long a vote marked by Remove stays listed before it is dropped.
        /// </summary>
        public const float REMOVE_DELAY_TIME_MS = 3000.0f;
        #endregion

        #region Properties and Variables
        /// <summary>
        /// Shared by all votes and only changed through Interlocked, so IDs from GetNextVoteID stay
        /// unique across threads.
        /// </summary>
        private static int m_voteIDCount;

        public enum Type
        {
            MapVote = 1,
            KickVote = 2
        }

        /// <summary>
        /// Gets the selected alternative or null if no alternative has been selected
        /// </summary>
        public GameVoteAlternative SelectedAlternative { get; private set; }
        private double m_selectedAlternativeTime;
        /// <summary>
        /// Gets the time in milliseconds since SelectedAlternative was set
        /// </summary>
        public float SelectedTime
        {
            get
            {
                if (this.SelectedAlternative == null)
                {
                    return 0.0f;
                }
                // NetTime.Now is in seconds, so the difference is scaled to milliseconds. For
                // example, 2.5 s after selection this returns 2500.
                return (float)(NetTime.Now - m_selectedAlternativeTime) * 1000.0f;
            }
        }
        /// <summary>
        /// Sets the selected alternative and the time when the alternative was selected
        /// </summary>
        public void SetSelectedAlternative(GameVoteAlternative selectedAlternative)
        {
            this.SelectedAlternative = selectedAlternative;
            // Stamped together with the selection, so SelectedTime measures from the moment of
            // answering.
            m_selectedAlternativeTime = NetTime.Now;
        }

        private double m_removeTime;
        /// <summary>
        /// Removes this vote in a few seconds
        /// </summary>
        public void Remove()
        {
            this.IsRemoved = true;
            // The vote stays in the active list; the owning GameVoteInfo drops it once RemovedTime
            // passes REMOVE_DELAY_TIME_MS.
            m_removeTime = NetTime.Now;
        }
        /// <summary>
        /// Gets the time in milliseconds since the vote was removed
        /// </summary>
        public float RemovedTime
        {
            get
            {
                if (!this.IsRemoved)
                {
                    return 0.0f;
                }
                return (float)(NetTime.Now - m_removeTime) * 1000.0f;
            }
        }
        public bool IsRemoved { get; private set; }

        public Type VoteType { get; private set; }
        public int VoteID { get; private set; }
        public string DescriptionTextID { get; set; }
        public string[] DescriptionParameters { get; set; }
        public List<GameVoteAlternative> Alternatives { get; private set; }
        
        public List<GameVoteAnswer> Answers { get; private set; }
        /// <summary>
        /// Users allowed to vote. For a map vote, once every one of them is in
        /// VotedRemoteUniqueIdentifiers, the vote is decided early.
        /// </summary>
        public HashSet<long> ValidRemoteUniqueIdentifiers { get; private set; }
        public HashSet<long> VotedRemoteUniqueIdentifiers { get; private set; }

        public double CreateTime { get; private set; }
        public float AliveTime
        {
            get
            {
                // Milliseconds since construction, compared against VOTE_TIMEOUT_MS.
                return (float)(NetTime.Now - this.CreateTime) * 1000.0f;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets the next vote ID
        /// </summary>
        public static int GetNextVoteID()
        {
            // The first ID handed out is 1.
            return Interlocked.Increment(ref m_voteIDCount);
        }

        /// <summary>
        /// Creates a new instance of the GameVote
        /// </summary>
        public GameVote(int voteID, Type voteType)
        {
            this.VoteID = voteID;
            this.VoteType = voteType;
            this.Alternatives = new List<GameVoteAlternative>();
            this.Answers = new List<GameVoteAnswer>();
            this.ValidRemoteUniqueIdentifiers = new HashSet<long>();
            this.VotedRemoteUniqueIdentifiers = new HashSet<long>();
            // Empty rather than null, so GetText can be called before any parameters are set.
            this.DescriptionParameters = new string[0];
            this.CreateTime = NetTime.Now;
        }

        /// <summary>
        /// Gets called when the answers have been updated
        /// </summary>
        public virtual void AnswersUpdated(GameInfo gameInfo)
        {

        }

        /// <summary>
        /// Gets called when the vote has timed out
        /// </summary>
        public virtual void VoteTimeout(GameInfo gameInfo)
        {

        }

        /// <summary>
        /// Gets the vote text
        /// </summary>
        public string GetText()
        {
            return LanguageHelper.GetText(this.DescriptionTextID, this.DescriptionParameters);
        }

        /// <summary>
        /// Gets the vote answer of the specified user or null if no answer was found
        /// </summary>
        public GameVoteAnswer GetUserAnswer(long userID)
        {
            for(int i=0; i<this.Answers.Count; i++)
            {
                if (this.Answers[i].UserID == userID)
                {
                    return this.Answers[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the vote alternative of the specified vote index or null if no alternative was found
        /// </summary>
        public GameVoteAlternative GetAlternative(sbyte index)
        {
            // A negative sbyte is rejected here, so callers can pass any received index.
            if (index >= 0 && index < this.Alternatives.Count)
            {
                return this.Alternatives[(int)index];
            }
            return null;
        }

        /// <summary>
        /// Removes the specified user from the valid vote list and from all answers
        /// </summary>
        public void RemoveUser(GameInfo gameInfo, long userID)
        {
            // Removing the user from both sets keeps the two set counts comparable after the user
            // leaves.
            this.ValidRemoteUniqueIdentifiers.Remove(userID);
            this.VotedRemoteUniqueIdentifiers.Remove(userID);
            GameVoteAnswer answer = this.GetUserAnswer(userID);
            if (answer != null)
            {
                this.Answers.Remove(answer);
                // Raised only when an answer was actually removed.
                this.AnswersUpdated(gameInfo);
            }
        }

        /// <summary>
        /// Adds a new user vote if none exist from this user before
        /// </summary>
        public void AddUserVote(GameInfo gameInfo, long userID, sbyte voteIndex)
        {
            // Only one attempt per user is accepted, and only from users listed as valid.
            if (!this.VotedRemoteUniqueIdentifiers.Contains(userID) && this.ValidRemoteUniqueIdentifiers.Contains(userID))
            {
                // The user counts as voted before the index is checked, so an out-of-range index
                // uses up the vote without adding an answer.
                this.VotedRemoteUniqueIdentifiers.Add(userID);
                GameVoteAlternative alternative = this.GetAlternative(voteIndex);
                if (alternative != null)
                {
                    GameVoteAnswer answer = new GameVoteAnswer(userID, voteIndex);
                    this.Answers.Add(answer);
                    this.AnswersUpdated(gameInfo);
                }
            }
        }
        #endregion
    }
}
