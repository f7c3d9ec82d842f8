/*
 * Lists upper-animation sources: none, or a fire or reload phase.
 */
namespace SFD
{
    public enum IPlayerUpperAnimationSourceEnum
    {
        None,
        PostFire,
        PostReload,
        Reloading
    }
}
