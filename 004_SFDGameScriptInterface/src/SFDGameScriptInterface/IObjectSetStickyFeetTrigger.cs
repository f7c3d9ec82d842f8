/*
 * Trigger variant holding a list of objects to update and a single boolean sticky-feet value, with
 * the same array and add/remove access as the other list triggers.
 */
using System.Collections.Generic;

namespace SFDGameScriptInterface
{
    public abstract class IObjectSetStickyFeetTrigger : IObjectTrigger
    {
        public abstract IObject[] GetObjectsToUpdate();

        public abstract void SetObjectsToUpdate(IEnumerable<IObject> objectsToUpdate);

        public abstract void AddObjectToUpdate(IObject objectToUpdate);

        public abstract void RemoveObjectToUpdate(IObject objectToUpdate);

        public abstract bool GetStickyFeetUpdateValue();

        public abstract void SetStickyFeetUpdateValue(bool value);
    }
}
