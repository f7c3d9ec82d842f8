/*
 * Revolute joint between two objects, A and B, each set separately. Its motor has a speed, a
 * maximum torque and an enabled flag. Its limit has an enabled flag and separate upper and lower
 * float bounds; the declarations do not tie the upper bound to the lower one.
 */
namespace SFDGameScriptInterface
{
    public abstract class IObjectRevoluteJoint : IObject
    {
        public abstract float GetMotorSpeed();

        public abstract void SetMotorSpeed(float value);

        public abstract float GetMaxMotorTorque();

        public abstract void SetMaxMotorTorque(float value);

        public abstract bool GetMotorEnabled();

        public abstract void SetMotorEnabled(bool enabled);

        public abstract bool GetLimitEnabled();

        public abstract void SetLimitEnabled(bool enabled);

        public abstract float GetJointUpperLimit();

        public abstract void SetJointUpperLimit(float value);

        public abstract float GetJointLowerLimit();

        public abstract void SetJointLowerLimit(float value);

        public abstract IObject GetTargetObjectA();

        public abstract void SetTargetObjectA(IObject objectA);

        public abstract IObject GetTargetObjectB();

        public abstract void SetTargetObjectB(IObject objectB);
    }
}
