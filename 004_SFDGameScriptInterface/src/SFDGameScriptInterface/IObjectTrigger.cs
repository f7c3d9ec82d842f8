/*
 * Common base for the trigger variants. Its enabled state and startup flag are each read through a
 * property and written through a separate Set method. It also declares a Trigger call that returns
 * a bool, a script method name, and a list of further triggers that can be replaced whole or
 * edited one trigger at a time.
 */
using System.Collections.Generic;

namespace SFDGameScriptInterface
{
    public abstract class IObjectTrigger : IObject
    {
        public abstract bool IsEnabled
        {
            get;
        }

        public abstract void SetEnabled(bool enabled);

        public abstract bool ActivateOnStartup
        {
            get;
        }

        public abstract void SetActivateOnStartup(bool value);

        public abstract bool Trigger();

        public abstract string GetScriptMethod();

        public abstract void SetScriptMethod(string method);

        public abstract IObjectTrigger[] GetTriggerObjects();

        public abstract void SetTriggerObjects(IEnumerable<IObjectTrigger> triggers);

        public abstract void AddTriggerObject(IObjectTrigger trigger);

        public abstract void RemoveTriggerObject(IObjectTrigger trigger);
    }
}
