/*
 * Trigger variant holding a list of candidate triggers, returned as an array and changed whole or
 * one trigger at a time.
 */
using System.Collections.Generic;

namespace SFDGameScriptInterface
{
    public abstract class IObjectRandomTrigger : IObjectTrigger
    {
        public abstract IObjectTrigger[] GetRandomTriggers();

        public abstract void SetRandomTriggers(IEnumerable<IObjectTrigger> triggers);

        public abstract void AddRandomTrigger(IObjectTrigger trigger);

        public abstract void RemoveRandomTrigger(IObjectTrigger trigger);
    }
}
