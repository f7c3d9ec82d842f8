using System;

namespace SFD
{
    /// <summary>
    /// Represents a settings wrapper for kick from server in case of auto-kick because of being AFK
    /// </summary>
    public class AutoKickInfo
    {
        #region Constants
        /// <summary>
        /// Lower and upper bounds, in seconds, for the auto-kick time limit.
        /// </summary>
        public const int KICK_AFK_TIME_LIMIT_MIN_SECONDS = 10;
        public const int KICK_AFK_TIME_LIMIT_MAX_SECONDS = 600;
        #endregion

        #region Properties
        /// <summary>
        /// Gets a boolean value if auto kick should be active
        /// </summary>
        public bool Active { get; set; }
        /// <summary>
        /// Gets the auto kick time limit in seconds (10-600)
        /// </summary>
        public int TimeLimit { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Creates a new instance of the AutoKickInfo class
        /// </summary>
        public AutoKickInfo()
        {
            this.Active = false;
            // Starts at the lowest allowed limit, so the value is in range even while auto-kick is
            // inactive.
            this.TimeLimit = KICK_AFK_TIME_LIMIT_MIN_SECONDS;
        }

        /// <summary>
        /// Gets the time limit as a TimeSpan instance
        /// </summary>
        public TimeSpan GetTimeSpan()
        {
            return TimeSpan.FromSeconds((double)this.TimeLimit);
        }

        /// <summary>
        /// Sets the time limit from a TimeSpan instance
        /// </summary>
        public void SetTimeSpan(TimeSpan timeSpan)
        {
            // Math.Round rounds a midpoint to the nearest even number, so 12.5 s is stored as 12
            // and 13.5 s as 14.
            this.TimeLimit = (int)Math.Round(timeSpan.TotalSeconds);
        }

        /// <summary>
        /// Updates auto kick settings
        /// </summary>
        public bool UpdateTimeLimit(
            bool active,
            int timeLimit)
        {
            // Compared before assigning, so the return value reports whether either setting
            // differed from the stored one.
            bool changed =
                this.Active != active ||
                this.TimeLimit != timeLimit;

            this.Active = active;
            this.TimeLimit = timeLimit;

            return changed;
        }
        #endregion
    }
}
