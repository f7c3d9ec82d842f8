/*
 * Keeps the queue of active votes for a game, runs their timeouts and removal, and shows the vote
 * at the head of the queue in a GameVoteGUI. Update is the per-frame entry point: it first runs
 * UpdateVoteTimeouts and then, unless the owner is the server, keeps the GUI in step with
 * ActiveVotes[0]. AddVote appends votes. RemoveVote takes a vote out at once, or marks it removed
 * so the head-of-queue check drops it a few seconds later. CheckVotes turns a key press into an
 * answer to the head vote.
 */
using System;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using System.Timers;
using System.Collections.Generic;

namespace SFD
{
    /// <summary>
    /// Represents current votes
    /// </summary>
    public class GameVoteInfo
    {
        #region Variables
        private GameInfo m_gameInfo;
        /// <summary>
        /// The vote the GUI is showing now; it is compared by reference with ActiveVotes[0], so a
        /// new head vote first ends the old GUI vote and then starts the new one.
        /// </summary>
        private GameVote m_lastGUIVote;
        #endregion

        #region Properties
        /// <summary>
        /// An ordered queue: only index 0 is shown, answered by key or checked for delayed removal,
        /// and later entries wait until the ones before them are gone.
        /// </summary>
        public List<GameVote> ActiveVotes { get; set; }
        public GameVoteGUI GUI { get; private set; }
        #endregion

        #region Methods
        /// <summary>
        /// Creates a new instance of the GameVoteInfo class
        /// </summary>
        public GameVoteInfo(GameInfo gameInfo)
        {
            m_gameInfo = gameInfo;
            this.ActiveVotes = new List<GameVote>();
            this.GUI = new GameVoteGUI();
        }

        /// <summary>
        /// Clears this GameVoteInfo instance
        /// </summary>
        public void Clear()
        {
            // Empties the queue and ends any shown vote but keeps the game info and the GUI, so
            // the instance can still be used, unlike after Dispose.
            if (this.ActiveVotes != null)
            {
                this.ActiveVotes.Clear();
            }
            if (this.GUI != null && m_lastGUIVote != null)
            {
                this.GUI.VoteOver(m_lastGUIVote);
            }
            m_lastGUIVote = null;
        }

        /// <summary>
        /// Disposes this GameVoteInfo instance
        /// </summary>
        public void Dispose()
        {
            m_gameInfo = null;
            if (this.ActiveVotes != null)
            {
                this.ActiveVotes.Clear();
                this.ActiveVotes = null;
            }
            if (this.GUI != null)
            {
                this.GUI.Dispose();
                this.GUI = null;
            }
        }

        /// <summary>
        /// Updates this GameVoteInfo instance
        /// </summary>
        public void Update(float elapsed)
        {
            this.UpdateVoteTimeouts();
            // A server has no vote GUI, so it stops here once timeouts have run.
            if (m_gameInfo.GameOwner == GameOwnerEnum.Server)
            {
                return;
            }
            if (this.ActiveVotes.Count > 0)
            {
                GameVote voteToHandle = this.ActiveVotes[0];

                // Runs once for each change of head vote, e.g. when the previous vote was removed
                // and the next queued one moved to index 0.
                if (m_lastGUIVote != voteToHandle)
                {
                    if (m_lastGUIVote != null)
                    {
                        this.GUI.VoteOver(m_lastGUIVote);
                    }
                    m_lastGUIVote = voteToHandle;
                    this.GUI.IncomingVote(m_lastGUIVote);
                }
                this.GUI.Update(m_lastGUIVote, elapsed);
            }
            else if (m_lastGUIVote != null)
            {
                // Once the queue is empty, the last shown vote is closed and forgotten, so this
                // branch does not run again.
                this.GUI.VoteOver(m_lastGUIVote);
                m_lastGUIVote = null;
            }
        }

        /// <summary>
        /// Draws this GameVoteInfo instance
        /// </summary>
        public void DrawGUI(float elapsed)
        {
            // Drawing follows the same rule as Update: nothing is drawn on a server, and only the
            // vote picked in Update is drawn.
            if (m_gameInfo.GameOwner != GameOwnerEnum.Server)
            {
                if (m_lastGUIVote != null)
                {
                    this.GUI.Draw(m_lastGUIVote, elapsed);
                }
            }
        }

        /// <summary>
        /// Updates vote timeouts
        /// </summary>
        public void UpdateVoteTimeouts(bool forceTimeoutMapVotes = false)
        {
            //Delayed vote-over, after result
            if (this.ActiveVotes.Count > 0)
            {
                // Only the head vote gets the delayed removal; a vote further back that was
                // answered or marked removed stays until it reaches index 0.
                GameVote voteToHandle = this.ActiveVotes[0];

                // SelectedTime is 0 until an alternative is chosen, so this fires only 3000 ms
                // after the local answer; RemovedTime likewise stays 0 until Remove() has been
                // called.
                if(voteToHandle.SelectedTime >= GameVote.ANSWER_DELAY_TIME_MS)
                {
                    this.RemoveVote(voteToHandle.VoteID, false);
                }
                else if (voteToHandle.RemovedTime >= GameVote.REMOVE_DELAY_TIME_MS)
                {
                    this.RemoveVote(voteToHandle.VoteID, false);
                }
            }

            // Clients only act on delayed removal here; deciding that a vote has timed out is left
            // to owners that are not clients.
            if (m_gameInfo.GameOwner == GameOwnerEnum.Client)
            {
                return;
            }

            //Vote timeout
            for(int i=0; i<this.ActiveVotes.Count; i++)
            {
                GameVote activeVote = this.ActiveVotes[i];
                // AliveTime counts from construction, so a vote times out 30000 ms after it was
                // created whatever its answers; forceTimeoutMapVotes ends map votes at once.
                if (activeVote.AliveTime > GameVote.VOTE_TIMEOUT_MS || (forceTimeoutMapVotes && activeVote.VoteType == GameVote.Type.MapVote))
                {
                    // The server tells clients the vote is over with the same (vote, true) message
                    // that DeleteVote sends.
                    if (m_gameInfo.GameOwner == GameOwnerEnum.Server)
                    {
                        GameSFD.Handle.Server.SendMessage(
                            MessageType.GameVote,
                            new Pair<GameVote, bool>(activeVote, true));
                    }
                    // VoteTimeout lets the subclass act on the answers so far, e.g. GameVoteMap
                    // picks the next map before the vote is dropped.
                    activeVote.VoteTimeout(m_gameInfo);
                    this.RemoveVote(activeVote.VoteID, false);
                    // Returning after one removal avoids going on through a list that RemoveAt
                    // just shortened; any other expired vote is handled on a later call.
                    return;
                }
            }
        }

        /// <summary>
        /// Deletes the specified vote
        /// </summary>
        public void DeleteVote(GameVote gameVote)
        {
            // Unlike a timeout, deleting skips VoteTimeout, so the vote's answers are never
            // evaluated.
            if (m_gameInfo.GameOwner == GameOwnerEnum.Server)
            {
                GameSFD.Handle.Server.SendMessage(
                    MessageType.GameVote,
                    new Pair<GameVote, bool>(gameVote, true));
            }
            this.RemoveVote(gameVote.VoteID, false);
        }

        /// <summary>
        /// Gets the vote with the specified identifier or null if no vote exists
        /// </summary>
        public GameVote GetVote(int voteID)
        {
            for (int i = 0; i < this.ActiveVotes.Count; i++)
            {
                if (this.ActiveVotes[i].VoteID == voteID)
                {
                    return this.ActiveVotes[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Adds the given game vote if it does not exist
        /// </summary>
        public void AddVote(GameVote gameVote)
        {
            // Duplicate IDs are ignored, so receiving the same vote twice does not queue it twice.
            for (int i = 0; i < this.ActiveVotes.Count; i++)
            {
                if (this.ActiveVotes[i].VoteID == gameVote.VoteID)
                {
                    return;
                }
            }
            this.ActiveVotes.Add(gameVote);
        }

        /// <summary>
        /// Removes the game vote with the specified identifier if it exists or removes it with a delay
        /// </summary>
        public void RemoveVote(int voteID, bool delayedRemove)
        {
            for (int i = 0; i < this.ActiveVotes.Count; i++)
            {
                if (this.ActiveVotes[i].VoteID == voteID)
                {
                    //Hard remove, instantly
                    if(!delayedRemove)
                    {
                        this.ActiveVotes.RemoveAt(i);
                        return;
                    }
                    //Remove with a delay
                    else
                    {
                        //Do not remove vote if there has been an answer attempt
                        //instead trigger remove when answer is in
                        if(this.ActiveVotes[i].SelectedAlternative == null)
                        {
                            // This starts the RemovedTime clock that UpdateVoteTimeouts checks
                            // against REMOVE_DELAY_TIME_MS; an answered vote is left to the
                            // SelectedTime check.
                            this.ActiveVotes[i].Remove();
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Checks if one of the key votes was pressed and if so: make a vote
        /// </summary>
        public void CheckVotes(Microsoft.Xna.Framework.Input.Keys key)
        {
            if (this.ActiveVotes.Count > 0)
            {
                GameVote votePossibility = this.ActiveVotes[0];

                // This side answers a vote only once: after SelectedAlternative is set, further
                // key presses are ignored.
                if (votePossibility.SelectedAlternative == null)
                {
                    int keyVoteIndex = -1;
                    for (int i = 0; i < GameSFD.m_keyVotes.Length; i++)
                    {
                        if (GameSFD.m_keyVotes[i] == key)
                        {
                            keyVoteIndex = i;
                            break;
                        }
                    }
                    //Key vote answer
                    if (keyVoteIndex != -1 && keyVoteIndex < votePossibility.Alternatives.Count)
                    {
                        // The position of the key in m_keyVotes is the alternative index, and the
                        // bound check makes extra keys do nothing, e.g. a third key on a
                        // two-option kick vote.
                        GameVoteAlternative selectedAlternative = votePossibility.Alternatives[keyVoteIndex];

                        // Setting the selection also starts SelectedTime, so UpdateVoteTimeouts
                        // takes the vote out of the queue ANSWER_DELAY_TIME_MS later.
                        votePossibility.SetSelectedAlternative(selectedAlternative);

                        this.GUI.AnswerSelected(votePossibility, selectedAlternative);

                        if (m_gameInfo.GameOwner == GameOwnerEnum.Client)
                        {
                            // A client only sends its answer. Otherwise the answer is recorded
                            // directly, and AddUserVote counts it only if identifier 1 is in
                            // ValidRemoteUniqueIdentifiers.
                            GameSFD.Handle.Client.SendMessage(
                                MessageType.GameVoteAnswer,
                                new Pair<GameVote, GameVoteAlternative>(votePossibility, selectedAlternative));
                        }
                        else
                        {
                            //Provide identifier 1 which is our own GameSFD local player
                            votePossibility.AddUserVote(m_gameInfo, 1, (sbyte)keyVoteIndex);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
