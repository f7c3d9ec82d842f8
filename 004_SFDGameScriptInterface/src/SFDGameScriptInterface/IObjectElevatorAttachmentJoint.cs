using System.Collections.Generic;

namespace SFDGameScriptInterface
{
    /// <summary>
    /// Links a target object to an elevator path joint, driven by a motor speed and a maximum
    /// torque.
    /// </summary>
    public abstract class IObjectElevatorAttachmentJoint : IObject
    {
        public abstract IObject GetTargetObject();

        public abstract void SetTargetObject(IObject targetObject);

        public abstract IObjectElevatorPathJoint GetElevatorPathJoint();

        public abstract void SetElevatorPathJoint(IObjectElevatorPathJoint elevatorPathJoint);

        public abstract float GetMotorSpeed();

        public abstract void SetMotorSpeed(float value);

        public abstract float GetMaxMotorTorque();

        public abstract void SetMaxMotorTorque(float value);

        /// <returns>The acceleration distance. Higher values will make the elevator ease in speed over a longer distance.</returns>
        public abstract int GetAccelerationDistance();

        /// <param name="value">The acceleration distance. Higher values will make the elevator ease in speed over a longer distance.</param>
        public abstract void SetAccelerationDistance(int value);

        /// <summary>
        /// On reaching its destination two hooks exist: this trigger list and a script method named
        /// by string.
        /// </summary>
        public abstract IObjectTrigger[] GetActivateTriggersOnDestination();

        public abstract void SetActivateTriggersOnDestination(IEnumerable<IObjectTrigger> triggers);

        public abstract void AddActivateTriggerOnDestination(IObjectTrigger trigger);

        public abstract void RemoveActivateTriggerOnDestination(IObjectTrigger trigger);

        public abstract string GetOnDestinationReachedMethod();

        public abstract void SetOnDestinationReachedMethod(string method);
    }
}
