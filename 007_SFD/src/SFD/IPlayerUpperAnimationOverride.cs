/*
 * Declares what an upper-body animation override supplies: animation names, rotation reset, source
 * and type, plus frame, finish and abort callbacks, the finish callback taking its args by ref.
 */
namespace SFD
{
    public interface IPlayerUpperAnimationOverride
    {
        string OverrideUpperAnimation();
        string OverrideLowerAnimation();
        bool ResetRotation();
        IPlayerUpperAnimationSourceEnum OverrideUpperAnimationSource();
        IPlayerUpperAnimationTypeEnum OverrideUpperAnimationType();
        void OverrideUpperAnimationEnterFrame(Player player, AnimationEvent animEvent, SubAnimationPlayer subAnim);
        void OverrideUpperAnimationFinished(Player player, ref IPlayerUpperAnimFinishedArgs args);
        void OverrideUpperAnimationAborted(Player player, Animation abortAnimation);
    }
}
