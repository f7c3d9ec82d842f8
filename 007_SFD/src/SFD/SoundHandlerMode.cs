namespace SFD
{
    /// <summary>
    /// Sound thread modes; the value is the thread's sleep time in milliseconds (SoundHandler.SetSoundMode)
    /// </summary>
    public enum SoundHandlerMode
    {
        Normal = 1
    }
}
