namespace SFDGameScriptInterface
{
    public abstract class IObjectTimerTrigger : IObjectTrigger
    {
        /// <summary>
        /// Interval is in milliseconds. A repeat count of 0 or less makes the timer run without
        /// end.
        /// </summary>
        public abstract int GetIntervalTime();

        public abstract void SetIntervalTime(int ms);

        /// <returns>number of times to repeat. 0 or less repeats the timer infinitely</returns>
        public abstract int GetRepeatCount();

        /// <param name="repeatCount">number of times to repeat. 0 or less repeats the timer infinitely</param>
        public abstract void SetRepeatCount(int repeatCount);
    }
}
