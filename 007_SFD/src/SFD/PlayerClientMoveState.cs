/*
 * Client move states: none, a ledge grab while falling, or a forced ledge grab.
 */
namespace SFD
{
    public enum PlayerClientMoveState
    {
        None,
        FallingLedgeGrabPerformed,
        LedgeGrabForced
    }
}
