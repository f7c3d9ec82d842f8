/*
 * Path node that links to another node of the same type through GetNextPathJoint and
 * SetNextPathJoint, so nodes can be chained into a route. Each node holds an integer delay and a
 * line visual. It also holds a reaction set named for the elevator reaching the node: a list of
 * triggers plus a script method name.
 */
using System.Collections.Generic;

namespace SFDGameScriptInterface
{
    public abstract class IObjectElevatorPathJoint : IObject
    {
        public abstract IObjectElevatorPathJoint GetNextPathJoint();

        public abstract void SetNextPathJoint(IObjectElevatorPathJoint nextPathJoint);

        public abstract int GetDelay();

        public abstract void SetDelay(int value);

        public abstract LineVisual GetLineVisual();

        public abstract void SetLineVisual(LineVisual value);

        public abstract IObjectTrigger[] GetActivateTriggersOnElevator();

        public abstract void SetActivateTriggersOnElevator(IEnumerable<IObjectTrigger> triggers);

        public abstract void AddActivateTriggerOnElevator(IObjectTrigger trigger);

        public abstract void RemoveActivateTriggerOnElevator(IObjectTrigger trigger);

        public abstract string GetOnElevatorReachedMethod();

        public abstract void SetOnElevatorReachedMethod(string method);
    }
}
