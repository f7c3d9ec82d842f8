/*
 * A post-fire upper-body override that plays "UpperHipfireShotgunPump", the same animation the
 * post-reload empty-shotgun override uses, with a rotation reset and an empty lower animation
 * name. Frame events are forwarded to the weapon that fired, and finishing calls its
 * OnPostFireAnimationFinished. Both finish and abort drop the weapon reference.
 */
using SFD.Weapons;

namespace SFD
{
    class PlayerPostFireAnimation_ShotgunPumpHipFire : IPlayerUpperAnimationOverride
    {
        RWeapon m_weapon;
        public PlayerPostFireAnimation_ShotgunPumpHipFire(Player player, RWeapon weapon)
        {
            m_weapon = weapon;
        }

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
            return IPlayerUpperAnimationSourceEnum.PostFire;
        }

        public IPlayerUpperAnimationTypeEnum OverrideUpperAnimationType()
        {
            return IPlayerUpperAnimationTypeEnum.AbortOnInterrupt;
        }

        public void OverrideUpperAnimationEnterFrame(Player player, AnimationEvent animEvent, SubAnimationPlayer subAnim)
        {
            m_weapon.OnPostFireAnimationEvent(player, animEvent, subAnim);
        }

        public void OverrideUpperAnimationFinished(Player player, ref IPlayerUpperAnimFinishedArgs args)
        {
            m_weapon.OnPostFireAnimationFinished(player);
            m_weapon = null;
        }

        public void OverrideUpperAnimationAborted(Player player, Animation abortAnimation)
        {
            // An aborted animation releases the weapon without calling
            // OnPostFireAnimationFinished.
            m_weapon = null;
        }
    }
}
