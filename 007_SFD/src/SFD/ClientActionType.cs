/*
 * Six client actions, from Jump at zero to JumpKickHit at five.
 */
namespace SFD
{
    public enum ClientActionType
    {
        Jump,
        Dive,
        Roll,
        RecoveryRoll,
        JumpAttackHit,
        JumpKickHit
    }
}
