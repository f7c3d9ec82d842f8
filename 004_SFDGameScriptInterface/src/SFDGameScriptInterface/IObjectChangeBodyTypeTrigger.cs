/*
 * Trigger variant holding a list of target objects and the BodyType they are to take. The list can
 * be replaced whole or edited one object at a time.
 */
using System.Collections.Generic;

namespace SFDGameScriptInterface
{
    public abstract class IObjectChangeBodyTypeTrigger : IObjectTrigger
    {
        public abstract IObject[] GetTargetObjects();
        public abstract void SetTargetObjects(IEnumerable<IObject> targetObjects);
        public abstract void AddTargetObject(IObject targetObject);
        public abstract void RemoveTargetObject(IObject targetObject);

        public abstract BodyType GetTargetBodyType();
        public abstract void SetTargetBodyType(BodyType bodyType);
    }
}
