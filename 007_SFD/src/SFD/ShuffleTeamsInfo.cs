namespace SFD
{
    /// <summary>
    /// Represents a settings wrapper for shuffling teams
    /// </summary>
    public class ShuffleTeamsInfo
    {
        #region Properties
        /// <summary>
        /// Gets a boolean value if shuffling teams should be enabled
        /// </summary>
        public bool Active { get; set; }
        /// <summary>
        /// Gets a boolean value if shuffling teams should take place after next round
        /// </summary>
        public bool ShuffleQueued { get; set; }
        /// <summary>
        /// Gets the team shuffle interval in fights (0-100)
        /// </summary>
        public int Interval { get; set; }
        /// <summary>
        /// Gets the number of rounds left until teams are shuffled
        /// </summary>
        public int IntervalFightsLeft { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Creates a new instance of the ShuffleTeamsInfo class
        /// </summary>
        public ShuffleTeamsInfo()
        {
            this.Active = false;
            this.ShuffleQueued = false;
            this.Interval = 1;
            // Matches the default interval of 1, so a shuffle is due after the first fight once
            // enabled.
            this.IntervalFightsLeft = 1;
        }

        /// <summary>
        /// Updates shuffle teams settings
        /// </summary>
        public bool UpdateShuffleTeams(
            bool active,
            int interval,
            bool queueShuffle,
            bool forceUpdateFightsLeft)
        {
            // The interval is clamped to 0-100, matching the documented range.
            if (interval < 0)
            {
                interval = 0;
            }
            else if (interval > 100)
            {
                interval = 100;
            }

            // The fights-left counter is reset only when shuffling switches from inactive to
            // active.
            forceUpdateFightsLeft = this.Active != active ? active : false;

            // Computed before any assignment, so the result reflects differences from the previous
            // settings.
            bool changed =
                this.Active != active ||
                this.Interval != interval ||
                this.ShuffleQueued != queueShuffle ||
                (forceUpdateFightsLeft && this.IntervalFightsLeft != interval);

            this.Active = active;
            this.ShuffleQueued = queueShuffle;

            // A new interval always restarts the countdown from the full interval.
            if (this.Interval != interval)
            {
                this.Interval = interval;
                this.IntervalFightsLeft = interval;
            }
            if (forceUpdateFightsLeft)
            {
                this.IntervalFightsLeft = interval;
            }

            return changed;
        }
        #endregion
    }
}
