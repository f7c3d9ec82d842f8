namespace SFD
{
    /// <summary>
    /// Represents a settings wrapper for kick from server in case of a too high ping
    /// </summary>
    public class MaxPingInfo
    {
        #region Constants
        public const int MAX_PING_MIN_VALUE = 50;
        public const int MAX_PING_MAX_VALUE = 500;
        #endregion

        #region Properties
        /// <summary>
        /// Gets a boolean value if the max ping kick should be active
        /// </summary>
        public bool Active { get; set; }
        /// <summary>
        /// Gets the max ping in milliseconds (50-500)
        /// </summary>
        public int MaxPingValue { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Creates a new instance of the MaxPingInfo class
        /// </summary>
        public MaxPingInfo()
        {
            this.Active = false;
            this.MaxPingValue = MAX_PING_MAX_VALUE;
        }

        /// <summary>
        /// Updates max ping settings
        /// </summary>
        public bool UpdateMaxLimit(
            bool active,
            int maxPingValue)
        {
            bool changed =
                this.Active != active ||
                this.MaxPingValue != maxPingValue;

            this.Active = active;
            this.MaxPingValue = maxPingValue;

            return changed;
        }
        #endregion
    }
}
