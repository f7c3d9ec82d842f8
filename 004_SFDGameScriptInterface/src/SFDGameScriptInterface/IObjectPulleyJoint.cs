/*
 * Pulley joint that links a target-object joint to an IObjectPulleyEndJoint, so a pulley is set up
 * as this joint plus one end joint. It also has a float ratio and a line visual.
 */
namespace SFDGameScriptInterface
{
    public abstract class IObjectPulleyJoint : IObject
    {
        public abstract IObjectTargetObjectJoint GetTargetObjectJoint();

        public abstract void SetTargetObjectJoint(IObjectTargetObjectJoint targetObjectJoint);

        public abstract IObjectPulleyEndJoint GetPulleyEndJoint();

        public abstract void SetPulleyEndJoint(IObjectPulleyEndJoint pulleyEndJoint);

        public abstract float GetPulleyRatio();

        public abstract void SetPulleyRatio(float value);

        public abstract LineVisual GetLineVisual();

        public abstract void SetLineVisual(LineVisual value);
    }
}
