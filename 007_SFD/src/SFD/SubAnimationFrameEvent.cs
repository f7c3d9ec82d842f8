/*
 * Delegate type for handlers that receive an animation event and the raising sub animation's
 * index.
 */
namespace SFD
{
    public delegate void SubAnimationFrameEvent(AnimationEvent animationEvent, int subAnimation);
}
