namespace SFDGameScriptInterface
{
    /// <summary>
    /// Force and force-per-distance both use -1 as a sentinel meaning infinite and constant, so
    /// negative values are not plain magnitudes.
    /// </summary>
    public abstract class IObjectPullJoint : IObject
    {
        public abstract IObject GetTargetObject();

        public abstract void SetTargetObject(IObject targetObject);

        /// <summary>
        /// Target can be a direct object or a target-object joint.
        /// </summary>
        public abstract IObjectTargetObjectJoint GetTargetObjectJoint();

        public abstract void SetTargetObjectJoint(IObjectTargetObjectJoint targetObjectJoint);

        /// <returns>force in newtons. -1 means infinite force</returns>
        public abstract float GetForce();

        /// <param name="value">force in newtons. -1 means infinite force</param>
        public abstract void SetForce(float value);

        /// <returns>force per game unit. -1 means constant force</returns>
        public abstract float GetForcePerDistance();

        /// <param name="value">force per game unit. -1 means constant force</param>
        public abstract void SetForcePerDistance(float value);

        public abstract LineVisual GetLineVisual();

        public abstract void SetLineVisual(LineVisual value);
    }
}
