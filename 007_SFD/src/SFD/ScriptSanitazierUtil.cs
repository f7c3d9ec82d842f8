using System;
using System.Collections.Generic;
using System.Linq;
using SFD.Objects;
using SFDGameScriptInterface;

namespace SFD
{
    /// <summary>
    /// Contains static code to help when sanitazing scripts and object references.
    /// </summary>
    public static class ScriptSanitazierUtil 
    {
        /// <summary>
        /// Returns the valid ObjectData from the script reference object.
        /// Returns null if input is null, or ObjectData is not of the correct type.
        /// Also returns null if ObjectData is disposed.
        /// </summary>
        public static ObjectData GetValidObjectOfTypeFromScript<T>(IObject scriptObject, GameWorld gameWorld)
        {
            // The single reference is wrapped so it gets the same null, disposed and type checks
            // as the list form. Any failure leaves the list empty and yields null.
            List<ObjectData> validObjects = GetValidObjectsOfTypeFromScript<T>(new IObject[] { scriptObject }, gameWorld);
            if (validObjects.Count >= 1)
            {
                return validObjects[0];
            }
            return null;
        }

        /// <summary>
        /// Returns the valid ObjectData from an array of script reference objects.
        /// Removes objects for the result if they are not of correct type, uniqueID does not exist
        /// or ObjectData is marked as disposed.
        /// </summary>
        public static List<ObjectData> GetValidObjectsOfTypeFromScript<T>(IEnumerable<IObject> scriptObjects, GameWorld gameWorld)
        {
            List<ObjectData> result = new List<ObjectData>();
            // A null collection or world gives an empty list, never null.
            if (scriptObjects != null && gameWorld != null)
            {
                foreach (IObject scriptObject in scriptObjects)
                {
                    if (scriptObject != null)
                    {
                        // The lookup goes by UniqueId; an ID with no object gives null and is
                        // skipped.
                        ObjectData objectData = gameWorld.GetObjectDataByID(scriptObject.UniqueId);
                        if (objectData != null && !objectData.IsDisposed && objectData is T)
                        {
                            result.Add(objectData);
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Unlike the list form, od is set whenever the lookup runs, even if it then fails the
        /// disposed or type test. Trust the return value, not od.
        /// </summary>
        public static bool CheckValidObjectOfTypeFromScript<T>(IObject scriptObject, GameWorld gameWorld, out ObjectData od)
        {
            if (scriptObject == null || gameWorld == null)
            {
                od = null;
                return false;
            }
            od = gameWorld.GetObjectDataByID(scriptObject.UniqueId);
            return od != null && !od.IsDisposed && od is T;
        }

        public static List<ObjectTriggerBase> ConvertToObjectTriggerBase(List<ObjectData> objects)
        {
            List<ObjectTriggerBase> result = new List<ObjectTriggerBase>(objects.Count);
            foreach (ObjectData objectData in objects)
            {
                // This is a hard cast, so any entry that is not an ObjectTriggerBase throws. Pass
                // lists already filtered with GetValidObjectsOfTypeFromScript<ObjectTriggerBase>.
                result.Add((ObjectTriggerBase)objectData);
            }
            return result;
        }
        
        /// <summary>
        /// Converts an array of ObjectTriggerBase instances to an array of IObjectTrigger instances.
        /// The new array only contain the script bridges (to ensure flexibility and version compatibility).
        /// </summary>
        public static IObjectTrigger[] ObjectTriggerBaseToIObjectTriggers(List<ObjectTriggerBase> triggers)
        {
            if (triggers == null)
            {
                return new IObjectTrigger[0];
            }
            IObjectTrigger[] result = new IObjectTrigger[triggers.Count];
            for (int i = 0; i < triggers.Count; i++)
            {
                // The cast throws if a trigger's ScriptBridge is not an IObjectTrigger.
                result[i] = (IObjectTrigger)triggers[i].ScriptBridge;
            }
            return result;
        }

        /// <summary>
        /// Converts an array of ObjectData instances to an array of IObject instances.
        /// The new array only contain the script bridges (to ensure flexibility and version compatibility).
        /// </summary>
        public static IObject[] ObjectToIObject(List<ObjectData> objects)
        {
            if (objects == null)
            {
                return new IObject[0];
            }
            IObject[] result = new IObject[objects.Count];
            for(int i = 0; i < objects.Count; i++)
            {
                // Entries are copied as they are; disposed objects are not dropped here as they
                // are in the single-object overload.
                result[i] = objects[i].ScriptBridge;
            }
            return result;
        }
        /// <summary>
        /// Converts an ObjectData instances to an IObject instance.
        /// The new object only contains the script bridge (to ensure flexibility and version compatibility).
        /// </summary>
        public static IObject ObjectToIObject(ObjectData od)
        {
            // A disposed object yields null instead of its bridge.
            if (od == null || od.IsDisposed)
            {
                return null;
            }
            return od.ScriptBridge;
        }
    }
}
