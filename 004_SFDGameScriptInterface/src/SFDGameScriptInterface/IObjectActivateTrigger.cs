/*
 * Trigger variant that adds a getter and setter for one highlighted object.
 */
namespace SFDGameScriptInterface
{
    public abstract class IObjectActivateTrigger : IObjectTrigger
    {
        public abstract IObject GetHighlightObject();

        public abstract void SetHighlightObject(IObject targetObject);
    }
}
