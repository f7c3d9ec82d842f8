/*
 * Pulley end joint whose only setting is a link to one target-object joint.
 */
namespace SFDGameScriptInterface
{
    public abstract class IObjectPulleyEndJoint : IObject
    {
        public abstract IObjectTargetObjectJoint GetTargetObjectJoint();

        public abstract void SetTargetObjectJoint(IObjectTargetObjectJoint targetObjectJoint);
    }
}
