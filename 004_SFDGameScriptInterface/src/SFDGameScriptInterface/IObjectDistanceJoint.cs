/*
 * Joint object that links both to a target object and to a separate target-object joint. It also
 * has a length type and a line visual, each with its own getter and setter pair.
 */
namespace SFDGameScriptInterface
{
    public abstract class IObjectDistanceJoint : IObject
    {
        public abstract DistanceJointLengthType GetLengthType();

        public abstract void SetLengthType(DistanceJointLengthType value);

        public abstract LineVisual GetLineVisual();

        public abstract void SetLineVisual(LineVisual value);

        public abstract IObject GetTargetObject();

        public abstract void SetTargetObject(IObject targetObject);

        public abstract IObjectTargetObjectJoint GetTargetObjectJoint();

        public abstract void SetTargetObjectJoint(IObjectTargetObjectJoint targetObjectJoint);
    }
}
