/*
 * Trigger variant with a read-only ActivateAfterStartup property and a separate setter method.
 */
namespace SFDGameScriptInterface
{
    public abstract class IObjectStartupTrigger : IObjectTrigger
    {
        public abstract bool ActivateAfterStartup
        {
            get;
        }

        public abstract void SetActivateAfterStartup(bool value);
    }
}
