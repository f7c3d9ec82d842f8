/*
 * Trigger variant that adds a readable and writable integer delay.
 */
namespace SFDGameScriptInterface
{
    public abstract class IObjectButtonTrigger : IObjectTrigger
    {
        public abstract int GetDelay();

        public abstract void SetDelay(int ms);
    }
}
