/*
 * Trigger variant holding a list of other triggers to disable, returned as an array and changed
 * whole or one trigger at a time.
 */
using System.Collections.Generic;

namespace SFDGameScriptInterface
{
    public abstract class IObjectDisableTrigger : IObjectTrigger
    {
        public abstract IObjectTrigger[] GetTriggersToDisable();

        public abstract void SetTriggersToDisable(IEnumerable<IObjectTrigger> triggers);

        public abstract void AddTriggerToDisable(IObjectTrigger trigger);

        public abstract void RemoveTriggerToDisable(IObjectTrigger trigger);
    }
}
