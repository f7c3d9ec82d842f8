namespace SFD {
    /// <summary>
    /// Implementers receive each dedicated-server log message through Log.
    /// </summary>
    public interface ILogMessage
    {
        /// <summary>
        /// Processes the DSLogMessage.
        /// </summary>
        /// <param name="log">The log message.</param>
        void Log(DSLogMessage log);
    }
}
