/*
 * Lets game scripts read and change an on-destroyed trigger through IObjectOnDestroyedTrigger. The
 * members specific to this trigger, the destroy target list and the destroy count, read and write
 * the wrapped ObjectOnDestroyedTrigger. Each of them first checks IsRemoved, so a removed or
 * disposed bridge returns an empty array or zero, or does nothing. All other members (enabling,
 * firing, animation, physics, health, identity) pass straight to the shared
 * ObjectTriggerBaseScriptBridge. Objects coming from scripts go through ScriptSanitazierUtil
 * against the trigger's GameWorld before they are stored, and stored ObjectData are turned back
 * into IObject before they are returned.
 */
using System.Collections.Generic;
using SFD.Tiles;
using SFD.States;
using System.Xml.Linq;
using SFDGameScriptInterface;
using SFD.Weapons;
using System.Collections;

namespace SFD.Objects
{
    using Area = SFDGameScriptInterface.Area;
    public class ObjectOnDestroyedTriggerScriptBridge : IObjectOnDestroyedTrigger
    {
        /// <summary>
        /// The game-side trigger whose TriggerDestroyTargets property and destroy count this bridge
        /// edits. Dispose sets it to null.
        /// </summary>
        private ObjectOnDestroyedTrigger m_trigger;
        /// <summary>
        /// Bridge for the general trigger and object behaviour that most members forward to.
        /// IsRemoved treats a null value here as removed.
        /// </summary>
        private ObjectTriggerBaseScriptBridge m_base;

        public ObjectOnDestroyedTriggerScriptBridge(ObjectOnDestroyedTrigger objectData, ObjectTriggerBaseScriptBridge baseScriptBridge)
        {
            this.m_trigger = objectData;
            this.m_base = baseScriptBridge;
        }

        ~ObjectOnDestroyedTriggerScriptBridge()
        {
        }

        /// <summary>
        /// Drops both references and disposes the base bridge, but only once IsRemoved is true. On
        /// a live object the call does nothing, so the bridge stays usable. After it runs m_base is
        /// null, which keeps IsRemoved true from then on.
        /// </summary>
        public override void Dispose()
        {
            if (this.IsRemoved)
            {
                this.m_trigger = null;
                // m_base may already be null from an earlier Dispose, so a second call skips
                // disposing the base bridge again.
                if (this.m_base != null)
                {
                    this.m_base.Dispose();
                }
                this.m_base = null;
            }
        }

        /// <summary>
        /// Reads the TriggerDestroyTargets property as ObjectData and converts that list into the
        /// IObject array that scripts see.
        /// </summary>
        public override IObject[] GetTriggerDestroyObjects()
        {
            if (this.IsRemoved)
            {
                // A removed trigger has no targets to report, so scripts get an empty array rather
                // than null.
                return new IObject[0];
            }
            List<ObjectData> triggerDestroyObjects = this.m_trigger.GetObjectsFromProperty(ObjectPropertyID.TriggerDestroyTargets);
            return ScriptSanitazierUtil.ObjectToIObject(triggerDestroyObjects);
        }

        /// <summary>
        /// Stores, as the new TriggerDestroyTargets list, whatever ScriptSanitazierUtil returns
        /// after checking the script's objects against this trigger's GameWorld.
        /// </summary>
        public override void SetTriggerDestroyObjects(IEnumerable<IObject> objectsToDestroy)
        {
            if (this.IsRemoved)
            {
                return;
            }
            // The game world is read from m_trigger, so the IsRemoved check above has to come
            // first. After Dispose, m_trigger is null and IsRemoved is true, and this line is
            // never reached.
            List<ObjectData> sanitizedObjects = ScriptSanitazierUtil.GetValidObjectsOfTypeFromScript<ObjectData>(objectsToDestroy, this.m_trigger.GameWorld);
            this.m_trigger.SetObjectsToProperty(sanitizedObjects, ObjectPropertyID.TriggerDestroyTargets);
        }

        /// <summary>
        /// Adds one script object to TriggerDestroyTargets only if the sanitizer accepts it as
        /// ObjectData in this trigger's GameWorld. A rejected object is ignored, and the script
        /// gets no error.
        /// </summary>
        public override void AddTriggerDestroyObject(IObject objectToDestroy)
        {
            if (this.IsRemoved)
            {
                return;
            }
            ObjectData sanitizedObject;
            if (ScriptSanitazierUtil.CheckValidObjectOfTypeFromScript<ObjectData>(objectToDestroy, this.m_trigger.GameWorld, out sanitizedObject))
            {
                this.m_trigger.AddObjectToProperty(sanitizedObject, ObjectPropertyID.TriggerDestroyTargets);
            }
        }

        /// <summary>
        /// Works like AddTriggerDestroyObject. The object is checked the same way, and only an
        /// accepted one is passed to RemoveObjectFromProperty; otherwise the call has no effect.
        /// </summary>
        public override void RemoveTriggerDestroyObject(IObject objectToDestroy)
        {
            if (this.IsRemoved)
            {
                return;
            }
            ObjectData sanitizedObject;
            if (ScriptSanitazierUtil.CheckValidObjectOfTypeFromScript<ObjectData>(objectToDestroy, this.m_trigger.GameWorld, out sanitizedObject))
            {
                this.m_trigger.RemoveObjectFromProperty(sanitizedObject, ObjectPropertyID.TriggerDestroyTargets);
            }
        }

        /// <summary>
        /// Returns the trigger's own destroy count. Once the bridge is removed it returns 0, so the
        /// cleared m_trigger is never reached.
        /// </summary>
        public override int GetTriggerDestroyCount()
        {
            if (this.IsRemoved)
            {
                return 0;
            }
            return this.m_trigger.GetTriggerDestroyCount();
        }

        /// <summary>
        /// Passes the value straight to the trigger, with no range check in this method. On a
        /// removed trigger the new count is dropped.
        /// </summary>
        public override void SetTriggerDestroyCount(int value)
        {
            if (this.IsRemoved)
            {
                return;
            }
            this.m_trigger.SetTriggerDestroyCount(value);
        }

        /// <summary>
        /// This is the only forwarded member that checks m_base for null, so enabling or disabling
        /// after Dispose silently does nothing.
        /// </summary>
        public override void SetEnabled(bool enabled)
        {
            if (this.m_base == null)
            {
                return;
            }
            this.m_base.SetEnabled(enabled);
        }

        /// <summary>
        /// From here on, members forward to m_base without an IsRemoved or null check. They need
        /// m_base to be set, meaning Dispose must not have cleared it yet.
        /// </summary>
        public override bool IsEnabled
        {
            get
            {
                return this.m_base.IsEnabled;
            }
        }

        /// <summary>
        /// The base bridge handles firing entirely, and its return value is passed back unchanged.
        /// </summary>
        public override bool Trigger()
        {
            return this.m_base.Trigger();
        }

        public override bool ActivateOnStartup
        {
            get
            {
                return this.m_base.ActivateOnStartup;
            }
        }

        public override void SetActivateOnStartup(bool value)
        {
            this.m_base.SetActivateOnStartup(value);
        }

        public override string GetScriptMethod()
        {
            return this.m_base.GetScriptMethod();
        }

        public override void SetScriptMethod(string method)
        {
            this.m_base.SetScriptMethod(method);
        }

        public override IObjectTrigger[] GetTriggerObjects()
        {
            return this.m_base.GetTriggerObjects();
        }

        public override void SetTriggerObjects(IEnumerable<IObjectTrigger> triggers)
        {
            this.m_base.SetTriggerObjects(triggers);
        }

        public override void AddTriggerObject(IObjectTrigger trigger)
        {
            this.m_base.AddTriggerObject(trigger);
        }

        public override void RemoveTriggerObject(IObjectTrigger trigger)
        {
            this.m_base.RemoveTriggerObject(trigger);
        }

        public override void SetMaxFire()
        {
            this.m_base.SetMaxFire();
        }

        public override void ClearFire()
        {
            this.m_base.ClearFire();
        }

        public override bool CanBurn
        {
            get { return this.m_base.CanBurn; }
        }

        public override bool IsBurning
        {
            get { return this.m_base.IsBurning; }
        }

        public override int GetTotalAnimationFrames()
        {
            return this.m_base.GetTotalAnimationFrames();
        }

        public override int GetAnimationFrame()
        {
            return this.m_base.GetAnimationFrame();
        }

        public override void SetAnimationFrame(int frame)
        {
            this.m_base.SetAnimationFrame(frame);
        }

        public override void SetAnimationFrame(int frame, bool paused)
        {
            this.m_base.SetAnimationFrame(frame, paused);
        }

        public override void PauseAnimation()
        {
            this.m_base.PauseAnimation();
        }

        public override void PlayAnimation()
        {
            this.m_base.PlayAnimation();
        }

        public override bool IsAnimationPaused()
        {
            return this.m_base.IsAnimationPaused();
        }

        public override void TrackAsMissile(bool value)
        {
            this.m_base.TrackAsMissile(value);
        }

        public override bool IsMissile
        {
            get { return this.m_base.IsMissile; }
        }

        public override bool GetStickyFeet()
        {
            return this.m_base.GetStickyFeet();
        }

        public override void SetStickyFeet(bool value)
        {
            this.m_base.SetStickyFeet(value);
        }

        public override Vector2 GetWorldPosition()
        {
            return this.m_base.GetWorldPosition();
        }

        public override void SetWorldPosition(Vector2 worldPosition)
        {
            this.m_base.SetWorldPosition(worldPosition);
        }

        public override void SetWorldPosition(Vector2 worldPosition, bool updateConnectedObjects)
        {
            this.m_base.SetWorldPosition(worldPosition, updateConnectedObjects);
        }

        public override float GetAngle()
        {
            return this.m_base.GetAngle();
        }

        public override void SetAngle(float value)
        {
            this.m_base.SetAngle(value);
        }

        public override void SetAngle(float value, bool updateConnectedObjects)
        {
            this.m_base.SetAngle(value, updateConnectedObjects);
        }

        public override Area GetAABB()
        {
            return this.m_base.GetAABB();
        }

        public override float GetHealth()
        {
            return this.m_base.GetHealth();
        }

        public override void SetHealth(float value)
        {
            this.m_base.SetHealth(value);
        }

        /// <summary>
        /// True after Dispose (when m_base is null) or whenever the base bridge reports its object
        /// removed. The trigger-specific members above use it as their guard.
        /// </summary>
        public override bool IsRemoved
        {
            get { return this.m_base == null || this.m_base.IsRemoved; }
        }

        public override bool RemovalInitiated
        {
            get { return this.m_base.RemovalInitiated; }
        }

        public override bool DestructionInitiated
        {
            get { return this.m_base.DestructionInitiated; }
        }

        public override void Remove()
        {
            this.m_base.Remove();
        }

        public override void Destroy()
        {
            this.m_base.Destroy();
        }

        public override string Name
        {
            get { return this.m_base.Name; }
        }

        /// <summary>
        /// CustomId and CustomID are two spellings of one value: both read and write the base
        /// bridge's CustomID.
        /// </summary>
        public override string CustomId
        {
            get { return this.m_base.CustomID; }
            set { this.m_base.CustomID = value; }
        }

        public override string CustomID
        {
            get { return this.m_base.CustomID; }
            set { this.m_base.CustomID = value; }
        }

        /// <summary>
        /// Like CustomId, UniqueId and UniqueID both return the same base UniqueID.
        /// </summary>
        public override int UniqueId
        {
            get { return this.m_base.UniqueID; }
        }

        public override int UniqueID
        {
            get { return this.m_base.UniqueID; }
        }

        public override Vector2 GetLinearVelocity()
        {
            return this.m_base.GetLinearVelocity();
        }

        public override void SetLinearVelocity(Vector2 value)
        {
            this.m_base.SetLinearVelocity(value);
        }

        public override void SetLinearVelocity(Vector2 value, bool updateConnectedObjects)
        {
            this.m_base.SetLinearVelocity(value, updateConnectedObjects);
        }

        public override float GetAngularVelocity()
        {
            return this.m_base.GetAngularVelocity();
        }

        public override void SetAngularVelocity(float value)
        {
            this.m_base.SetAngularVelocity(value);
        }

        public override void SetAngularVelocity(float value, bool updateConnectedObjects)
        {
            this.m_base.SetAngularVelocity(value, updateConnectedObjects);
        }

        public override float GetMass()
        {
            return this.m_base.GetMass();
        }

        public override void SetMass(float mass)
        {
            this.m_base.SetMass(mass);
        }

        public override BodyType GetBodyType()
        {
            return this.m_base.GetBodyType();
        }

        public override void SetBodyType(BodyType type)
        {
            this.m_base.SetBodyType(type);
        }

        public override SizeableType Sizeable
        {
            get { return this.m_base.Sizeable; }
        }

        public override Point GetSizeFactor()
        {
            return this.m_base.GetSizeFactor();
        }

        public override void SetSizeFactor(Point size)
        {
            this.m_base.SetSizeFactor(size);
        }
    }
}
