/*
 * Seven animation event kinds, valued 0 for EnterFrame through 6 for Swing.
 */
namespace SFD
{
    public enum AnimationEvent
    {
        EnterFrame,
        AnimationRestart,
        MeleeHit,
        KickHit,
        Throw,
        Step,
        Swing
    }
}
