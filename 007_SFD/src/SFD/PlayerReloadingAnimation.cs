/*
 * An upper-body reload override that plays whatever animation the weapon's visuals name in
 * AnimReloadUpper and reports the type WaitToContinue. Each frame event is forwarded to the
 * weapon's reload handler. On finish, any owner other than Client tells the player the reload is
 * done and releases the weapon, while a client sets KeepOverrideAnimationAlive so the override
 * stays in place. Abort clears player.Reloading and drops the weapon.
 */
using SFD.Weapons;

namespace SFD
{
    class PlayerReloadingAnimation : IPlayerUpperAnimationOverride
    {
        RWeapon m_weapon;
        public PlayerReloadingAnimation(Player player, RWeapon weapon)
        {
            m_weapon = weapon;
        }

        public string OverrideUpperAnimation()
        {
            return m_weapon.Visuals.AnimReloadUpper;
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
            return IPlayerUpperAnimationSourceEnum.Reloading; 
        }
        public IPlayerUpperAnimationTypeEnum OverrideUpperAnimationType()
        {
            return IPlayerUpperAnimationTypeEnum.WaitToContinue;
        }

        public void OverrideUpperAnimationEnterFrame(Player player, AnimationEvent animEvent, SubAnimationPlayer subAnim)
        {
            m_weapon.OnReloadAnimationEvent(player, animEvent, subAnim);
        }

        public void OverrideUpperAnimationFinished(Player player, ref IPlayerUpperAnimFinishedArgs args)
        {
            if (player.GameOwner != GameOwnerEnum.Client)//A client doesn't reload
            {
                player.ReloadAnimationDone();
                m_weapon = null;
            }
            else
            {
                // The weapon reference is kept in this branch, so frame events can still reach the
                // weapon while the override stays alive.
                args.KeepOverrideAnimationAlive = true;
            }
        }

        public void OverrideUpperAnimationAborted(Player player, Animation abortAnimation)
        {
            player.Reloading = false;
            m_weapon = null;
        }
    }
}
