/*
 * Whether a weld joint adjusts platform collision or leaves it as it is.
 */
namespace SFDGameScriptInterface
{
    public enum WeldJointPlatformCollision
    {
        DoNotAdjustCollision,
        AdjustCollision
    }
}
