/*
 * Rail joint that links one target-object joint and has a flag switching its limit on or off.
 */
namespace SFDGameScriptInterface
{
    public abstract class IObjectRailJoint : IObject
    {
        public abstract IObjectTargetObjectJoint GetTargetObjectJoint();

        public abstract void SetTargetObjectJoint(IObjectTargetObjectJoint targetObjectJoint);

        public abstract bool GetLimitEnabled();

        public abstract void SetLimitEnabled(bool enabled);
    }
}
