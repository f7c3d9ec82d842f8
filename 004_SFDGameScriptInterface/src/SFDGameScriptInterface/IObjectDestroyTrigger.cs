/*
 * Trigger variant holding one list of objects to destroy, returned as an array and changed whole
 * or one entry at a time.
 */
using System.Collections.Generic;

namespace SFDGameScriptInterface
{
    public abstract class IObjectDestroyTrigger : IObjectTrigger
    {
        public abstract IObject[] GetObjectsToDestroy();

        public abstract void SetObjectsToDestroy(IEnumerable<IObject> objectsToDestroy);

        public abstract void AddObjectToDestroy(IObject objectToDestroy);

        public abstract void RemoveObjectToDestroy(IObject objectToDestroy);
    }
}
