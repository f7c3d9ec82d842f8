/*
 * Joint that refers to a single target object through a getter and setter.
 */
namespace SFDGameScriptInterface
{
    public abstract class IObjectTargetObjectJoint : IObject
    {
        public abstract IObject GetTargetObject();

        public abstract void SetTargetObject(IObject obj);
    }
}
