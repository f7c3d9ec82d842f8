/*
 * Trigger variant holding a list of objects to update, a frame index to apply to them, and a
 * SetFrameTriggerPlayPauseAction. The list is returned as an array and changed whole or one object
 * at a time.
 */
using System.Collections.Generic;

namespace SFDGameScriptInterface
{
    public abstract class IObjectSetFrameTrigger : IObjectTrigger
    {
        public abstract IObject[] GetObjectsToUpdate();

        public abstract void SetObjectsToUpdate(IEnumerable<IObject> objectsToUpdate);

        public abstract void AddObjectToUpdate(IObject objectToUpdate);

        public abstract void RemoveObjectToUpdate(IObject objectToUpdate);

        public abstract int GetNewFrameIndex();

        public abstract void SetNewFrameIndex(int frameIndex);

        public abstract SetFrameTriggerPlayPauseAction GetPlayPauseAction();

        public abstract void SetPlayPauseAction(SetFrameTriggerPlayPauseAction playPauseAction);
    }
}
