using System;

namespace SFD
{
    /// <summary>
    /// Start and stop times of a server
    /// </summary>
    public class ServerTimes
    {
        public DateTime StartDateTime { get; private set; }
        public DateTime StopDateTime { get; private set; }

        public ServerTimes()
        {
            this.StartDateTime = DateTime.Now;
            this.StopDateTime = this.StartDateTime;
        }

        public void SetStartDates()
        {
            this.StartDateTime = DateTime.Now;
            this.StopDateTime = this.StartDateTime;
        }

        public void SetStopDates()
        {
            this.StopDateTime = DateTime.Now;
        }

        /// <summary>
        /// Gets the time since the start (until the stop when the server isn't running)
        /// </summary>
        public TimeSpan GetRunningTime(bool running)
        {
            return (running ? DateTime.Now : this.StopDateTime).Subtract(this.StartDateTime);
        }
    }
}
