/*
 * Trigger variant holding a list of other triggers to enable, with the same array and add/remove
 * access as the disable trigger.
 */
using System.Collections.Generic;

namespace SFDGameScriptInterface
{
    public abstract class IObjectEnableTrigger : IObjectTrigger
    {
        public abstract IObjectTrigger[] GetTriggersToEnable();

        public abstract void SetTriggersToEnable(IEnumerable<IObjectTrigger> triggers);

        public abstract void AddTriggerToEnable(IObjectTrigger trigger);

        public abstract void RemoveTriggerToEnable(IObjectTrigger trigger);
    }
}
