/*
 * Holds one flag the finished callback may set through ref.
 */
namespace SFD
{
    public struct IPlayerUpperAnimFinishedArgs
    {
        public bool KeepOverrideAnimationAlive;
    }
}
