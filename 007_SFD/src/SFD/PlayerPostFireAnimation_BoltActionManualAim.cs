/*
 * A post-fire upper-body override for manual aiming. It plays "ManualAimBoltAction" over the lower
 * "ManualAimBase" and keeps the current rotation. Frame events go to the weapon that fired, and
 * finishing calls the weapon's OnPostFireAnimationFinished. Both finish and abort drop the weapon
 * reference, so no frame event may arrive after either.
 */
using SFD.Weapons;

namespace SFD
{
    class PlayerPostFireAnimation_BoltActionManualAim : IPlayerUpperAnimationOverride
    {
        RWeapon m_weapon;
        public PlayerPostFireAnimation_BoltActionManualAim(Player player, RWeapon weapon)
        {
            m_weapon = weapon;
        }

        public string OverrideUpperAnimation()
        {
            return "ManualAimBoltAction";
        }
        public string OverrideLowerAnimation()
        {
            return "ManualAimBase";
        }
        public bool ResetRotation()
        {
            return false;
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
