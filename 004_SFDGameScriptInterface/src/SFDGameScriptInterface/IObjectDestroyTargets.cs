/*
 * A plain object, not a trigger, that holds two separate object lists. The first is a
 * trigger-destroy list paired with an integer count; the second is a list of objects to destroy,
 * kept alongside an integer delay. Each list is read as an array and can be written whole or one
 * entry at a time.
 */
using System.Collections.Generic;

namespace SFDGameScriptInterface
{
    public abstract class IObjectDestroyTargets : IObject
    {
        public abstract IObject[] GetTriggerDestroyObjects();

        public abstract void SetTriggerDestroyObjects(IEnumerable<IObject> objectsToDestroy);

        public abstract void AddTriggerDestroyObject(IObject objectToDestroy);

        public abstract void RemoveTriggerDestroyObject(IObject objectToDestroy);

        public abstract int GetTriggerDestroyCount();

        public abstract void SetTriggerDestroyCount(int value);

        public abstract IObject[] GetObjectsToDestroy();

        public abstract void SetObjectsToDestroy(IEnumerable<IObject> objectsToDestroy);

        public abstract void AddObjectToDestroy(IObject objectToDestroy);

        public abstract void RemoveObjectToDestroy(IObject objectToDestroy);

        public abstract int GetDelay();

        public abstract void SetDelay(int ms);
    }
}
