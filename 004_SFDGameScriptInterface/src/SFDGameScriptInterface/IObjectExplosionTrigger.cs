/*
 * Trigger variant that adds no members beyond those of IObjectTrigger.
 */
namespace SFDGameScriptInterface
{
    public abstract class IObjectExplosionTrigger : IObjectTrigger
    {
    }
}
