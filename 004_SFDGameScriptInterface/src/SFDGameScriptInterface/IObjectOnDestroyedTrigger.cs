/*
 * Trigger variant holding a list of objects and an integer count, the same pair that
 * IObjectDestroyTargets declares, but on a trigger rather than a plain object.
 */
using System.Collections.Generic;

namespace SFDGameScriptInterface
{
    public abstract class IObjectOnDestroyedTrigger : IObjectTrigger
    {
        public abstract IObject[] GetTriggerDestroyObjects();

        public abstract void SetTriggerDestroyObjects(IEnumerable<IObject> objectsToDestroy);

        public abstract void AddTriggerDestroyObject(IObject objectToDestroy);

        public abstract void RemoveTriggerDestroyObject(IObject objectToDestroy);

        public abstract int GetTriggerDestroyCount();

        public abstract void SetTriggerDestroyCount(int value);
    }
}
