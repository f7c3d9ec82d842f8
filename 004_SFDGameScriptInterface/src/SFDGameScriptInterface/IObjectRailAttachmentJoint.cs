/*
 * Attachment that ties a target object to an IObjectRailJoint and drives it with a motor. The
 * motor's speed, maximum torque and on/off state are each set separately. It also carries a
 * destination reaction: a list of triggers, editable whole or one at a time, and a script method
 * name stored as a string.
 */
using System.Collections.Generic;

namespace SFDGameScriptInterface
{
    public abstract class IObjectRailAttachmentJoint : IObject
    {
        public abstract IObject GetTargetObject();

        public abstract void SetTargetObject(IObject targetObject);

        public abstract IObjectRailJoint GetRailJoint();

        public abstract void SetRailJoint(IObjectRailJoint railJoint);

        public abstract float GetMotorSpeed();

        public abstract void SetMotorSpeed(float value);

        public abstract float GetMaxMotorTorque();

        public abstract void SetMaxMotorTorque(float value);

        public abstract bool GetMotorEnabled();

        public abstract void SetMotorEnabled(bool enabled);

        public abstract IObjectTrigger[] GetActivateTriggersOnDestination();

        public abstract void SetActivateTriggersOnDestination(IEnumerable<IObjectTrigger> triggers);

        public abstract void AddActivateTriggerOnDestination(IObjectTrigger trigger);

        public abstract void RemoveActivateTriggerOnDestination(IObjectTrigger trigger);

        public abstract string GetOnDestinationReachedMethod();

        public abstract void SetOnDestinationReachedMethod(string method);
    }
}
