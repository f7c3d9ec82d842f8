/*
 * Weld joint holding a list of target objects, returned as an array and changed whole or one at a
 * time, plus a WeldJointPlatformCollision setting.
 */
using System.Collections.Generic;

namespace SFDGameScriptInterface
{
    public abstract class IObjectWeldJoint : IObject
    {
        public abstract IObject[] GetTargetObjects();
        public abstract void SetTargetObjects(IEnumerable<IObject> targetObjects);
        public abstract void AddTargetObject(IObject targetObject);
        public abstract void RemoveTargetObject(IObject targetObject);

        public abstract WeldJointPlatformCollision GetPlatformCollision();

        public abstract void SetPlatformCollision(WeldJointPlatformCollision value);
    }
}
