/*
 * Builds a next-map vote with one alternative per map and, when voting ends, picks the most chosen
 * map and queues it on the server. Alternative indices match positions in the copied map list, so
 * an answer index leads straight to its map. The decision is made once, either when every valid
 * voter has answered or when the vote times out.
 */
using System;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using System.Timers;
using System.Collections.Generic;

using Lidgren.Network;

namespace SFD
{
    /// <summary>
    /// Represents a vote for the next map
    /// </summary>
    public class GameVoteMap : GameVote
    {
        #region Variables
        private List<MapInfo> m_maps;
        /// <summary>
        /// Guards VoteTimeout so the map is chosen only once, though it can be reached both from
        /// AnswersUpdated and from the timeout in GameVoteInfo.
        /// </summary>
        private bool m_voteHandled = false;
        #endregion

        #region Methods
        /// <summary>
        /// Creates a new instance of the GameVote
        /// </summary>
        public GameVoteMap(int voteID, List<MapInfo> maps)
            : base(voteID, Type.MapVote)
        {
            this.DescriptionTextID = "vote.nextmap";
            sbyte voteCounter = 0;
            // A private copy, so later changes to the caller's list cannot move maps away from the
            // alternative indices.
            m_maps = new List<MapInfo>(maps);
            foreach (MapInfo mapInfo in m_maps)
            {
                if (mapInfo.IsOfficial)
                {
                    this.Alternatives.Add(new GameVoteAlternative(voteCounter, "vote.nextmap.alternative.official", mapInfo.Name));
                }
                else
                {
                    this.Alternatives.Add(new GameVoteAlternative(voteCounter, "vote.nextmap.alternative.custom", mapInfo.Name));
                }
                voteCounter++;
            }
        }

        public override void AnswersUpdated(GameInfo gameInfo)
        {
            // Voters who sent an out-of-range index still count as having voted, so this can fire
            // with fewer answers than voters.
            if (this.ValidRemoteUniqueIdentifiers.Count == this.VotedRemoteUniqueIdentifiers.Count)
            {
                this.VoteTimeout(gameInfo);
                // Remove lets GameVoteInfo drop the vote REMOVE_DELAY_TIME_MS later, once it is at
                // the head of the queue.
                this.Remove();
            }
        }

        /// <summary>
        /// Gets called when the vote has timed out
        /// </summary>
        public override void VoteTimeout(GameInfo gameInfo)
        {
            if (!m_voteHandled)
            {
                m_voteHandled = true;

                int maxSelected = 0;

                int[] selectedCounters = new int[this.Alternatives.Count];
                for (int i = 0; i < selectedCounters.Length; i++)
                {
                    selectedCounters[i] = 0;
                }

                foreach (GameVoteAnswer answer in this.Answers)
                {
                    selectedCounters[answer.SelectedAlternativeIndex]++;
                    maxSelected = Math.Max(maxSelected, selectedCounters[answer.SelectedAlternativeIndex]);
                }

                List<MapInfo> selectedMaps = new List<MapInfo>();
                for (int i = 0; i < selectedCounters.Length; i++)
                {
                    // Ties are kept. Answers 0, 2, 2, 1 give counters [1, 1, 2] and a max of 2, so
                    // only map 2 is kept. With no answers, every counter is 0 and all maps tie.
                    if (selectedCounters[i] == maxSelected)
                    {
                        selectedMaps.Add(m_maps[i]);
                    }
                }

                // Reached only when the vote has no alternatives at all.
                if (selectedMaps.Count == 0)
                {
                    return;
                }
                // A random pick among the tied maps.
                MapInfo selectedMapInfo = selectedMaps[Constants.RANDOM.Next(0, selectedMaps.Count)];
                if (gameInfo.GameOwner == GameOwnerEnum.Server)
                {
                    GameSFD.Handle.Server.QueueMapInfo(selectedMapInfo, false);
                }
                else
                {
                    throw new NotImplementedException("GameVoteMap.VoteTimeout for " + gameInfo.GameOwner);
                }
            }
        }
        #endregion
    }
}
