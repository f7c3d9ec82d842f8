/*
 * Trigger variant that declares no members of its own.
 */
namespace SFDGameScriptInterface
{
    public abstract class IObjectScriptTrigger : IObjectTrigger
    {
    }
}
