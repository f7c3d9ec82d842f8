/*
 * An upper-body animation override that plays "UpperHipfireShotgunPump" with the source PostReload
 * and the type AbortOnInterrupt. It returns an empty lower animation name and asks for a rotation
 * reset. Finishing and aborting do nothing, so this override holds no state.
 */
namespace SFD
{
    class PlayerEmptyShotgunPumpAnimation : IPlayerUpperAnimationOverride
    {
        public string OverrideUpperAnimation()
        {
            return "UpperHipfireShotgunPump";
        }
        public string OverrideLowerAnimation()
        {
            return "";
        }
        public bool ResetRotation()
        {
            return true;
        }

        public IPlayerUpperAnimationSourceEnum OverrideUpperAnimationSource()
        {
            return IPlayerUpperAnimationSourceEnum.PostReload;
        }

        public IPlayerUpperAnimationTypeEnum OverrideUpperAnimationType()
        {
            return IPlayerUpperAnimationTypeEnum.AbortOnInterrupt;
        }

        public void OverrideUpperAnimationEnterFrame(Player player, AnimationEvent animEvent, SubAnimationPlayer subAnim)
        {
            // Sounds are skipped on the server, and only EnterFrame events count: the first pump
            // sound plays when frame 2 is entered and the second when frame 3 is entered.
            if(player.GameOwner != GameOwnerEnum.Server && animEvent == AnimationEvent.EnterFrame)
            {
                if(subAnim.GetCurrentFrameIndex() == 2)
                {
                    SoundHandler.PlaySound("ShotgunPump1", player.GameWorld);
                }

                if(subAnim.GetCurrentFrameIndex() == 3)
                {
                    SoundHandler.PlaySound("ShotgunPump2", player.GameWorld);
                }
            }
        }

        public void OverrideUpperAnimationFinished(Player player, ref IPlayerUpperAnimFinishedArgs args)
        {
        }

        public void OverrideUpperAnimationAborted(Player player, Animation abortAnimation)
        {
        }
    }
}
