/*
 * Declares an area trigger's settings: which kinds of object it reacts to, and two parallel
 * reaction sets, one for entering and one for leaving. Each set pairs a list of other triggers
 * with the name of a script method stored as a string. The list can be replaced whole or edited
 * one trigger at a time.
 */
using System.Collections.Generic;

namespace SFDGameScriptInterface
{
    public abstract class IObjectAreaTrigger : IObjectTrigger
    {
        public abstract AreaTriggerEnabledObjects GetEnabledObjects();

        public abstract void SetEnabledObjects(AreaTriggerEnabledObjects areaTriggerEnabledObjects);

        public abstract IObjectTrigger[] GetActivateTriggersOnEnter();

        public abstract void SetActivateTriggersOnEnter(IEnumerable<IObjectTrigger> triggers);

        public abstract void AddActivateTriggerOnEnter(IObjectTrigger trigger);

        public abstract void RemoveActivateTriggerOnEnter(IObjectTrigger trigger);

        public abstract string GetOnEnterMethod();

        public abstract void SetOnEnterMethod(string method);

        public abstract IObjectTrigger[] GetActivateTriggersOnLeave();

        public abstract void SetActivateTriggersOnLeave(IEnumerable<IObjectTrigger> triggers);

        public abstract void AddActivateTriggerOnLeave(IObjectTrigger trigger);

        public abstract void RemoveActivateTriggerOnLeave(IObjectTrigger trigger);

        public abstract string GetOnLeaveMethod();

        public abstract void SetOnLeaveMethod(string method);
    }
}
