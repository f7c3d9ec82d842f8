/*
 * Animation states, numbered from zero in the order they are declared.
 */
namespace SFD
{
    public enum Animation
    {
        None,
        /// <summary>
        /// NONE is another name for None (0), so Idle continues from it as 1 and RocketRide ends at
        /// 26.
        /// </summary>
        NONE = None,
        Idle,
        Walk,
        Run,
        Sprint,
        Crouch,
        Jump,
        JumpFalling,
        Falling,
        FullLanding,
        Roll,
        Dive,
        CaughtInDive,
        Cover,
        Aiming,
        Kick,
        JumpKick,
        JumpAttack,
        Stagger,
        LadderClimb,
        LadderSlide,
        LedgeGrab,
        LedgeGrabTurn,
        LayOnGroundF,
        LayOnGroundB,
        DeathKneel,
        RocketRide
    }
}
