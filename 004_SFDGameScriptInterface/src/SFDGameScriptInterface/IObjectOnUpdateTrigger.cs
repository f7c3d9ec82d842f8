/*
 * Trigger variant that declares nothing beyond the base trigger members.
 */
namespace SFDGameScriptInterface
{
    public abstract class IObjectOnUpdateTrigger : IObjectTrigger
    {
    }
}
