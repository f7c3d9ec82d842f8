/*
 * Object exposing two float motor settings, speed and maximum torque, each with a getter and
 * setter.
 */
namespace SFDGameScriptInterface
{
    public abstract class IObjectConveyorBelt : IObject
    {
        public abstract float GetMotorSpeed();

        public abstract void SetMotorSpeed(float value);

        public abstract float GetMaxMotorTorque();

        public abstract void SetMaxMotorTorque(float value);
    }
}
