/*
 * Whether setting a frame leaves the play state unchanged, plays or pauses.
 */
namespace SFDGameScriptInterface
{
    public enum SetFrameTriggerPlayPauseAction
    {
        Unchanged,
        Play,
        Pause
    }
}
