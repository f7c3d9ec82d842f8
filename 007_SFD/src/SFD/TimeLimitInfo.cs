using System;

namespace SFD
{
    /// <summary>
    /// Represents a settings wrapper for a server setting time limit
    /// </summary>
    public class TimeLimitInfo
    {
        #region Constants
        /// <summary>
        /// Bounds and sudden death length, in seconds.
        /// </summary>
        public const int TIME_LIMIT_MAX_SECONDS = 600;
        public const int TIME_LIMIT_MIN_SECONDS = 15;
        /// <summary>
        /// Length of the closing sudden death period, matching the 45 seconds in the
        /// SuddenDeathEnabled description.
        /// </summary>
        public const int TIME_SUDDEN_DEATH_SECONDS = 45;
        #endregion

        #region Properties
        /// <summary>
        /// Gets a boolean value if the time limit should be active
        /// </summary>
        public bool Active { get; set; }
        /// <summary>
        /// Gets the time limit in seconds
        /// </summary>
        public int TimeLimit { get; set; }
        /// <summary>
        /// Gets a boolean value if the last 45 seconds to be sudden death
        /// </summary>
        public bool SuddenDeathEnabled { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Creates a new instance of the TimeLimitInfo class
        /// </summary>
        public TimeLimitInfo()
        {
            this.Active = false;
            this.TimeLimit = 0;
            this.SuddenDeathEnabled = false;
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
            // Math.Round rounds a midpoint to the nearest even number, so 90.5 s is stored as 90
            // and 91.5 s as 92.
            this.TimeLimit = (int)Math.Round(timeSpan.TotalSeconds);
        }

        /// <summary>
        /// Updates time limit settings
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

        /// <summary>
        /// Updates sudden death setting
        /// </summary>
        public bool UpdateSuddenDeath(
            bool suddenDeathEnabled)
        {
            // Returns true only when the flag actually flips.
            bool changed = this.SuddenDeathEnabled != suddenDeathEnabled;

            this.SuddenDeathEnabled = suddenDeathEnabled;

            return changed;
        }
        #endregion
    }
}
