/*
 * Lists two override types: abort on interrupt, or wait.
 */
namespace SFD
{
    public enum IPlayerUpperAnimationTypeEnum
    {
        AbortOnInterrupt,
        WaitToContinue
    }
}
