/*
 * Trigger variant with no members of its own beyond IObjectTrigger's.
 */
namespace SFDGameScriptInterface
{
    public abstract class IObjectOnPlayerDeathTrigger : IObjectTrigger
    {
    }
}
