using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace SFD.Objects
{

    /// <summary>
    /// Script-facing wrapper for a destroy trigger. The target-list members read and write
    /// m_trigger's DestroyTargets property. Trigger and object members go to m_base, the base
    /// trigger bridge.
    /// </summary>
    public class ObjectDestroyTriggerScriptBridge : SFDGameScriptInterface.IObjectDestroyTrigger
    {
        private ObjectTriggerBase m_trigger;
        private ObjectTriggerBaseScriptBridge m_base;

        public ObjectDestroyTriggerScriptBridge( ObjectTriggerBase objectData, ObjectTriggerBaseScriptBridge baseScriptBridge) 
        {
            m_trigger = objectData;
            m_base = baseScriptBridge;
        }
        ~ObjectDestroyTriggerScriptBridge()
        {
        }

        /// <summary>
        /// Removes buffered references. No error will occur if any script reference this object afterwards, but an
        /// exception will be returned if any methods are accessed (unless they where already called before.)<para></para>
        /// Tip: Can be used to improve performance of worlds with a huge amount of object triggers. (experimental)
        /// </summary>
        public override void Dispose()
        {
            // Acts only once the object is removed; on a live object this is a no-op. Clearing
            // m_base makes IsRemoved permanently true for this bridge.
            if( this.IsRemoved )
            {
                m_trigger = null;
                if(m_base != null)
                    ((SFDGameScriptInterface.IObject)m_base).Dispose();
                m_base = null;
            }
        }

        /// <summary>
        /// Gets the objects to destroy.
        /// </summary>
        /// <returns></returns>
        public override SFDGameScriptInterface.IObject[] GetObjectsToDestroy()
        {
            // An empty array rather than null keeps script loops working after removal.
            if (this.IsRemoved)
            {
                return new SFDGameScriptInterface.IObject[0];
            }
            else
            {
                // Reads the property, not the trigger's cached list, so ids whose objects no
                // longer exist are handled by GetObjectsFromProperty.
                List<ObjectData> objects = m_trigger.GetObjectsFromProperty(ObjectPropertyID.DestroyTargets);
                return ScriptSanitazierUtil.ObjectToIObject(objects);
            }
        }

        /// <summary>
        /// Sets the objects to destroy.
        /// </summary>
        public override void SetObjectsToDestroy(IEnumerable<SFDGameScriptInterface.IObject> objectsToDestroy)
        {
            if (this.IsRemoved)
            {
                return;
            }

            // Objects failing the type or world check are left out, and the filtered list is
            // written in their place.
            List<ObjectData> objects = ScriptSanitazierUtil.GetValidObjectsOfTypeFromScript<ObjectData>(objectsToDestroy, m_trigger.GameWorld);
            m_trigger.SetObjectsToProperty(objects, ObjectPropertyID.DestroyTargets);
        }

        /// <summary>
        /// Adds an object to destroy.
        /// </summary>
        public override void AddObjectToDestroy(SFDGameScriptInterface.IObject objectToDestroy)
        {
            if (this.IsRemoved)
            {
                return;
            }

            ObjectData targetObject;
            // Invalid input is ignored without error, so scripts get no signal that nothing was
            // added.
            if( ScriptSanitazierUtil.CheckValidObjectOfTypeFromScript<ObjectData>( objectToDestroy, m_trigger.GameWorld, out targetObject ) )
            {
                m_trigger.AddObjectToProperty( targetObject, ObjectPropertyID.DestroyTargets );
            }
        }

        /// <summary>
        /// Removes an object from this object's destroy array.
        /// </summary>
        public override void RemoveObjectToDestroy(SFDGameScriptInterface.IObject objectToDestroy)
        {
            if (this.IsRemoved)
            {
                return;
            }

            ObjectData targetObject;
            // An object that fails validation is not looked up or removed.
            if (ScriptSanitazierUtil.CheckValidObjectOfTypeFromScript<ObjectData>(objectToDestroy, m_trigger.GameWorld, out targetObject))
            {
                m_trigger.RemoveObjectFromProperty(targetObject, ObjectPropertyID.DestroyTargets);
            }
        }

        /// <summary>
        /// Enables or disables the object.
        /// </summary>
        public override void SetEnabled(bool enabled)
        {
            // From here down, members have no IsRemoved guard. Once Dispose has nulled m_base,
            // each call throws NullReferenceException.
            m_base.SetEnabled( enabled );
        }
        public override bool IsEnabled
        {
            get { return m_base.IsEnabled; }
        }

        /// <summary>
        /// Script hook for triggering the object.
        /// </summary>
        public override bool Trigger()
        {
            // Whatever m_base.Trigger returns is passed straight to the script.
            return m_base.Trigger();
        }

        public override bool ActivateOnStartup
        {
            get { return m_base.ActivateOnStartup; }
        }
        /// <summary>Sets if the object should be activated once on world startup.</summary>
        public override void SetActivateOnStartup(bool value)
        {
            m_base.SetActivateOnStartup(value);
        }

        public override string GetScriptMethod()
        {
            return m_base.GetScriptMethod();
        }
        public override void SetScriptMethod(string method)
        {
            m_base.SetScriptMethod(method);
        }

        /// <summary>Gets all objects triggering this object.</summary>
        /// <returns></returns>
        public override SFDGameScriptInterface.IObjectTrigger[] GetTriggerObjects()
        {
            // The result comes from the base bridge, not from this trigger's DestroyTargets.
            return m_base.GetTriggerObjects();
        }
        /// <summary>Sets the object array triggers this object with.
        /// For enablers and disablers, AddTriggerObject and RemoveTriggerObject are the prefered methods.</summary>
        public override void SetTriggerObjects(IEnumerable<SFDGameScriptInterface.IObjectTrigger> triggers)
        {
            m_base.SetTriggerObjects( triggers );
        }
        /// <summary>Adds a trigger object to this object. The added object becomes a trigger for this object</summary>
        public override void AddTriggerObject(SFDGameScriptInterface.IObjectTrigger trigger)
        {
            m_base.AddTriggerObject( trigger );
        }
        /// <summary>Removes a specific object from the array object triggers this object with.
        /// For enablers and disablers, AddTriggerObject and RemoveTriggerObject are the prefered methods.</summary>
        public override void RemoveTriggerObject(SFDGameScriptInterface.IObjectTrigger trigger)
        {
            m_base.RemoveTriggerObject( trigger );
        }

        /// <summary>Sets the fire on this object to the maximum, causing spread and damage.</summary>
        public override void SetMaxFire()
        {
            ((SFDGameScriptInterface.IObject)m_base).SetMaxFire();
        }
        /// <summary>Removes all fire on this object.</summary>
        public override void ClearFire()
        {
            ((SFDGameScriptInterface.IObject)m_base).ClearFire();
        }

        /// <summary>Determines wether or not the object can burn. This, once specified, is a static property.
        /// e.g. Oil can burn, glass can not.</summary>
        public override bool CanBurn
        {
            get { return ((SFDGameScriptInterface.IObject)m_base).CanBurn; }
        }
        /// <summary>Determines wether or not the object is currently set aflame.</summary>
        public override bool IsBurning
        {
            get { return ((SFDGameScriptInterface.IObject)m_base).IsBurning; }
        }

        public override int GetTotalAnimationFrames()
        {
            return ((SFDGameScriptInterface.IObject)m_base).GetTotalAnimationFrames();
        }
        public override int GetAnimationFrame()
        {
            return ((SFDGameScriptInterface.IObject)m_base).GetAnimationFrame();
        }
        public override void SetAnimationFrame(int frame)
        {
            ((SFDGameScriptInterface.IObject)m_base).SetAnimationFrame( frame );
        }
        public override void SetAnimationFrame(int frame, bool paused)
        {
            ((SFDGameScriptInterface.IObject)m_base).SetAnimationFrame( frame, paused );
        }
        public override void PauseAnimation()
        {
            ((SFDGameScriptInterface.IObject)m_base).PauseAnimation();
        }
        public override void PlayAnimation()
        {
            ((SFDGameScriptInterface.IObject)m_base).PlayAnimation();
        }
        public override bool IsAnimationPaused()
        {
            return ((SFDGameScriptInterface.IObject)m_base).IsAnimationPaused();
        }

        public override void TrackAsMissile(bool value)
        {
            ((SFDGameScriptInterface.IObject)m_base).TrackAsMissile(value);
        }
        public override bool IsMissile
        {
            get { return ((SFDGameScriptInterface.IObject)m_base).IsMissile; }
        }

        public override bool GetStickyFeet()
        {
            return ((SFDGameScriptInterface.IObject)m_base).GetStickyFeet();
        }
        public override void SetStickyFeet(bool value)
        {
            ((SFDGameScriptInterface.IObject)m_base).SetStickyFeet( value );
        }

        public override SFDGameScriptInterface.Vector2 GetWorldPosition()
        {
            return ((SFDGameScriptInterface.IObject)m_base).GetWorldPosition();
        }
        /// <summary>
        /// Sets the objec's world position.
        /// </summary>
        public override void SetWorldPosition(SFDGameScriptInterface.Vector2 worldPosition)
        {
            ((SFDGameScriptInterface.IObject)m_base).SetWorldPosition( worldPosition );
        }
        /// <summary>
        /// Sets the objec's world position.
        /// </summary>
        public override void SetWorldPosition(SFDGameScriptInterface.Vector2 worldPosition, bool updateConnectedObjects)
        {
            ((SFDGameScriptInterface.IObject)m_base).SetWorldPosition( worldPosition, updateConnectedObjects );
        }

        /// <summary>
        /// Gets the angle in degrees.
        /// </summary>
        public override float GetAngle()
        {
            return ((SFDGameScriptInterface.IObject)m_base).GetAngle();
        }
        /// <summary>
        /// Sets the angle in degrees.
        /// </summary>
        public override void SetAngle(float value)
        {
            ((SFDGameScriptInterface.IObject)m_base).SetAngle( value );
        }
        /// <summary>
        /// Sets the angle in degrees.
        /// </summary>
        public override void SetAngle(float value, bool updateConnectedObjects)
        {
            ((SFDGameScriptInterface.IObject)m_base).SetAngle( value, updateConnectedObjects );
        }

        /// <summary>
        /// Gets the AABB of a object's world body.
        /// </summary>
        public override SFDGameScriptInterface.Area GetAABB()
        {
            return ((SFDGameScriptInterface.IObject)m_base).GetAABB();
        }

        /// <summary>
        /// Gets the object's health in percent (0-1)
        /// </summary>
        public override float GetHealth()
        {
            return ((SFDGameScriptInterface.IObject)m_base).GetHealth();
        }
        /// <summary>
        /// Sets the object's health in percent (0-1)
        /// </summary>
        public override void SetHealth(float value)
        {
            ((SFDGameScriptInterface.IObject)m_base).SetHealth( value );
        }

        /// <summary>
        /// If the object has been destroyed, this property will return true. Never returns false.
        /// </summary>
        public override bool IsRemoved
        {
            // The null check comes first, so a disposed bridge returns true instead of throwing on
            // the cast-and-read.
            get { return m_base == null || ((SFDGameScriptInterface.IObject)m_base).IsRemoved; }
        }
        public override bool RemovalInitiated
        {
            get { return ((SFDGameScriptInterface.IObject)m_base).RemovalInitiated; }
        }
        public override bool DestructionInitiated
        {
            get { return ((SFDGameScriptInterface.IObject)m_base).DestructionInitiated; }
        }
        public override void Remove()
        {
            ((SFDGameScriptInterface.IObject)m_base).Remove();
        }
        public override void Destroy()
        {
            ((SFDGameScriptInterface.IObject)m_base).Destroy();
        }

        public override string Name
        {
            get { return ((SFDGameScriptInterface.IObject)m_base).Name; }
        }
        /// <summary>
        /// CustomId and CustomID share one stored value, so setting either changes both.
        /// </summary>
        public override string CustomId
        {
            get { return ((SFDGameScriptInterface.IObject)m_base).CustomID; }
            set { ((SFDGameScriptInterface.IObject)m_base).CustomID = value; }
        }
        public override string CustomID
        {
            get { return ((SFDGameScriptInterface.IObject)m_base).CustomID; }
            set { ((SFDGameScriptInterface.IObject)m_base).CustomID = value; }
        }
        /// <summary>
        /// UniqueId and UniqueID return the same value.
        /// </summary>
        public override int UniqueId
        {
            get { return ((SFDGameScriptInterface.IObject)m_base).UniqueID; }
        }
        public override int UniqueID
        {
            get { return ((SFDGameScriptInterface.IObject)m_base).UniqueID; }
        }

        /// <summary>
        /// Gets the object's linear velocity.
        /// </summary>
        public override SFDGameScriptInterface.Vector2 GetLinearVelocity()
        {
            return ((SFDGameScriptInterface.IObject)m_base).GetLinearVelocity();
        }
        /// <summary>
        /// Sets the object's linear velocity.
        /// </summary>
        public override void SetLinearVelocity(SFDGameScriptInterface.Vector2 value)
        {
            ((SFDGameScriptInterface.IObject)m_base).SetLinearVelocity( value );
        }
        /// <summary>
        /// Sets the object's linear velocity.
        /// </summary>
        public override void SetLinearVelocity(SFDGameScriptInterface.Vector2 value, bool updateConnectedObjects)
        {
            ((SFDGameScriptInterface.IObject)m_base).SetLinearVelocity( value, updateConnectedObjects );
        }

        /// <summary>
        /// Gets the object's angular velocity.
        /// </summary>
        public override float GetAngularVelocity()
        {
            return ((SFDGameScriptInterface.IObject)m_base).GetAngularVelocity();
        }
        /// <summary>
        /// Sets the object's angular velocity.
        /// </summary>
        public override void SetAngularVelocity(float value)
        {
            ((SFDGameScriptInterface.IObject)m_base).SetAngularVelocity( value );
        }
        /// <summary>
        /// Sets the object's angular velocity.
        /// </summary>
        public override void SetAngularVelocity(float value, bool updateConnectedObjects)
        {
            ((SFDGameScriptInterface.IObject)m_base).SetAngularVelocity( value, updateConnectedObjects );
        }

        /// <summary>
        /// Gets the object's mass, including any object added as a dependency.
        /// </summary>
        public override float GetMass()
        {
            return ((SFDGameScriptInterface.IObject)m_base).GetMass();
        }
        public override void SetMass(float mass)
        {
            ((SFDGameScriptInterface.IObject)m_base).SetMass( mass );
        }

        public override SFDGameScriptInterface.BodyType GetBodyType()
        {
            return ((SFDGameScriptInterface.IObject)m_base).GetBodyType();
        }
        public override void SetBodyType(SFDGameScriptInterface.BodyType type)
        {
            ((SFDGameScriptInterface.IObject)m_base).SetBodyType( type );
        }

        /// <summary>
        /// Gets the sizeable type of this object. If SizeableType.None is returned, the object can not be resized.
        /// </summary>
        public override SFDGameScriptInterface.SizeableType Sizeable
        {
            get { return ((SFDGameScriptInterface.IObject)m_base).Sizeable; }
        }
        /// <summary>
        /// Gets the size factor the object has been extended by.
        /// </summary>
        public override SFDGameScriptInterface.Point GetSizeFactor()
        {
            return ((SFDGameScriptInterface.IObject)m_base).GetSizeFactor();
        }
        /// <summary>
        /// Sets the size factor the object should be extended by. This change triggers the same events and changes as extending an object in the map editor.
        /// </summary>
        public override void SetSizeFactor(SFDGameScriptInterface.Point size)
        {
            ((SFDGameScriptInterface.IObject)m_base).SetSizeFactor( size );
        }
    }
}
