/*
 * Horizontal direction as a sign: Left -1, Right 1, while None and Standing alias Idle 0.
 */
namespace SFD
{
    public enum PlayerMovement
    {
        Left = -1,
        Idle = 0,
        None = Idle,
        Standing = Idle,
        Right = 1
    }
}
