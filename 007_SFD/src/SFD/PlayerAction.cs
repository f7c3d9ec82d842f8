/*
 * Lists the actions a player can be doing, from idle and aiming to melee, kicks, blocking and
 * throwing.
 */
namespace SFD
{
    public enum PlayerAction
    {
        None,
        Idle,
        Disabled,
        ManualAim,
        HipFire,
        DrawWeapon,
        MeleeAttack1,
        MeleeAttack2,
        MeleeAttack3,
        JumpAttack,
        Kick,
        JumpKick,
        Block,
        ThrowThrowing
    }
}
