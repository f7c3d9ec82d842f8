using System.Collections.Generic;

namespace SFD.Objects
{
    /// <summary>
    /// Script-facing wrapper for ObjectAreaTrigger. Area-trigger members use m_trigger and check
    /// IsRemoved first. Trigger and general object members forward to m_base.
    /// </summary>
    public class ObjectAreaTriggerScriptBridge : SFDGameScriptInterface.IObjectAreaTrigger
    {
        //Wrapper for the data the area trigger holds.
        private SFD.Objects.ObjectAreaTrigger m_trigger;

        //Wrapper for the ObjectTriggerBase of the object
        private SFD.Objects.ObjectTriggerBaseScriptBridge m_base;

        /// <summary>
        /// baseScriptBridge is the bridge the trigger had before this wrapper replaced it. Both are
        /// held until Dispose.
        /// </summary>
        public ObjectAreaTriggerScriptBridge(ObjectAreaTrigger objectData, ObjectTriggerBaseScriptBridge baseScriptBridge)
        {
            this.m_trigger = objectData;
            this.m_base = baseScriptBridge;
        }

        ~ObjectAreaTriggerScriptBridge()
        {
        }

        public override void Dispose()
        {
            // Does nothing while the object still exists. Once the object is removed, it drops
            // m_trigger and disposes the base bridge. A repeat call finds m_base null and only
            // clears the fields.
            if (this.IsRemoved)
            {
                this.m_trigger = null;

                if (this.m_base != null)
                {
                    this.m_base.Dispose();
                }

                this.m_base = null;
            }
        }


        public override SFDGameScriptInterface.AreaTriggerEnabledObjects GetEnabledObjects()
        {
            // A removed trigger reports None, the same as a trigger that nothing can activate.
            if (this.IsRemoved)
            {
                return SFDGameScriptInterface.AreaTriggerEnabledObjects.None;
            }

            // Mapped case by case instead of cast, so a stored value outside the four named ones
            // comes back to the script as None.
            switch (this.m_trigger.GetEnabledTriggerObjects())
            {
                case ObjectAreaTrigger.EnabledObjects.None:
                    return SFDGameScriptInterface.AreaTriggerEnabledObjects.None;
                case ObjectAreaTrigger.EnabledObjects.Players:
                    return SFDGameScriptInterface.AreaTriggerEnabledObjects.Players;
                case ObjectAreaTrigger.EnabledObjects.Objects:
                    return SFDGameScriptInterface.AreaTriggerEnabledObjects.Objects;
                case ObjectAreaTrigger.EnabledObjects.All:
                    return SFDGameScriptInterface.AreaTriggerEnabledObjects.All;
                default:
                    return SFDGameScriptInterface.AreaTriggerEnabledObjects.None;
            }
        }

        public override void SetEnabledObjects(SFDGameScriptInterface.AreaTriggerEnabledObjects areaTriggerEnabledObjects)
        {
            if (this.IsRemoved)
            {
                return;
            }

            // A value that matches none of the four cases leaves the stored setting as it was.
            switch (areaTriggerEnabledObjects)
            {
                case SFDGameScriptInterface.AreaTriggerEnabledObjects.None:
                    this.m_trigger.SetEnabledTriggerObjects(ObjectAreaTrigger.EnabledObjects.None);
                    break;
                case SFDGameScriptInterface.AreaTriggerEnabledObjects.Players:
                    this.m_trigger.SetEnabledTriggerObjects(ObjectAreaTrigger.EnabledObjects.Players);
                    break;
                case SFDGameScriptInterface.AreaTriggerEnabledObjects.Objects:
                    this.m_trigger.SetEnabledTriggerObjects(ObjectAreaTrigger.EnabledObjects.Objects);
                    break;
                case SFDGameScriptInterface.AreaTriggerEnabledObjects.All:
                    this.m_trigger.SetEnabledTriggerObjects(ObjectAreaTrigger.EnabledObjects.All);
                    break;
            }
        }

        public override SFDGameScriptInterface.IObjectTrigger[] GetActivateTriggersOnEnter()
        {
            // A removed trigger returns an empty array rather than null.
            if (this.IsRemoved)
            {
                return new SFDGameScriptInterface.IObjectTrigger[0];
            }

            // The stored on-enter targets are turned into script objects before being returned.
            var triggers = this.m_trigger.GetTriggerTargetNodes(ObjectPropertyID.ScriptAreaTriggerTargetsToActivateOnEnter);
            return ScriptSanitazierUtil.ObjectTriggerBaseToIObjectTriggers(triggers);
        }

        public override void SetActivateTriggersOnEnter(IEnumerable<SFDGameScriptInterface.IObjectTrigger> triggers)
        {
            if (this.IsRemoved)
            {
                return;
            }

            // Script triggers are checked against this trigger's world first. Entries that fail
            // are left out of the stored list.
            var validObjects = ScriptSanitazierUtil.GetValidObjectsOfTypeFromScript<ObjectTriggerBase>(triggers, m_trigger.GameWorld);
            m_trigger.SetTriggerTargetNodes(ScriptSanitazierUtil.ConvertToObjectTriggerBase(validObjects), ObjectPropertyID.ScriptAreaTriggerTargetsToActivateOnEnter);
        }

        public override void AddActivateTriggerOnEnter(SFDGameScriptInterface.IObjectTrigger trigger)
        {
            if (this.IsRemoved)
            {
                return;
            }

            ObjectData trg;
            // Only a script object that resolves to an ObjectTriggerBase in this world is added.
            // Anything else is ignored without error.
            if (ScriptSanitazierUtil.CheckValidObjectOfTypeFromScript<ObjectTriggerBase>(trigger, m_trigger.GameWorld, out trg))
            {
                m_trigger.AddTriggerTargetNode((ObjectTriggerBase)trg, ObjectPropertyID.ScriptAreaTriggerTargetsToActivateOnEnter);
            }
        }

        public override void RemoveActivateTriggerOnEnter(SFDGameScriptInterface.IObjectTrigger trigger)
        {
            if (this.IsRemoved)
            {
                return;
            }

            ObjectData trg;
            // Same validation as adding: an object that does not resolve leaves the list
            // unchanged.
            if (ScriptSanitazierUtil.CheckValidObjectOfTypeFromScript<ObjectTriggerBase>(trigger, m_trigger.GameWorld, out trg))
            {
                m_trigger.RemoveTriggerTargetNode((ObjectTriggerBase)trg, ObjectPropertyID.ScriptAreaTriggerTargetsToActivateOnEnter);
            }
        }


        public override string GetOnEnterMethod()
        {
            // A removed trigger returns an empty string, not null.
            if (this.IsRemoved)
            {
                return "";
            }

            return this.m_trigger.GetOnEnterMethod();
        }

        public override void SetOnEnterMethod(string method)
        {

            // Writes to a removed trigger are dropped without error.
            if (this.IsRemoved)
            {
                return;
            }

            this.m_trigger.SetOnEnterMethod(method);
        }

        /// <summary>
        /// Mirrors GetActivateTriggersOnEnter for the on-leave list, including the empty array
        /// after removal.
        /// </summary>
        public override SFDGameScriptInterface.IObjectTrigger[] GetActivateTriggersOnLeave()
        {
            if (this.IsRemoved)
            {
                return new SFDGameScriptInterface.IObjectTrigger[0];
            }

            var triggers = this.m_trigger.GetTriggerTargetNodes(ObjectPropertyID.ScriptAreaTriggerTargetsToActivateOnLeave);
            return ScriptSanitazierUtil.ObjectTriggerBaseToIObjectTriggers(triggers);
        }

        public override void SetActivateTriggersOnLeave(IEnumerable<SFDGameScriptInterface.IObjectTrigger> triggers)
        {
            if (this.IsRemoved)
            {
                return;
            }

            // Same filtering as SetActivateTriggersOnEnter: entries that fail validation are left
            // out.
            var validObjects = ScriptSanitazierUtil.GetValidObjectsOfTypeFromScript<ObjectTriggerBase>(triggers, m_trigger.GameWorld);
            m_trigger.SetTriggerTargetNodes(ScriptSanitazierUtil.ConvertToObjectTriggerBase(validObjects), ObjectPropertyID.ScriptAreaTriggerTargetsToActivateOnLeave);
        }

        public override void AddActivateTriggerOnLeave(SFDGameScriptInterface.IObjectTrigger trigger)
        {
            if (this.IsRemoved)
            {
                return;
            }

            ObjectData trg;
            // Only a resolved ObjectTriggerBase from this world is added to the on-leave list.
            if (ScriptSanitazierUtil.CheckValidObjectOfTypeFromScript<ObjectTriggerBase>(trigger, m_trigger.GameWorld, out trg))
            {
                m_trigger.AddTriggerTargetNode((ObjectTriggerBase)trg, ObjectPropertyID.ScriptAreaTriggerTargetsToActivateOnLeave);
            }
        }

        public override void RemoveActivateTriggerOnLeave(SFDGameScriptInterface.IObjectTrigger trigger)
        {
            if (this.IsRemoved)
            {
                return;
            }

            ObjectData trg;
            // An object that does not resolve leaves the on-leave list unchanged.
            if (ScriptSanitazierUtil.CheckValidObjectOfTypeFromScript<ObjectTriggerBase>(trigger, m_trigger.GameWorld, out trg))
            {
                m_trigger.RemoveTriggerTargetNode((ObjectTriggerBase)trg, ObjectPropertyID.ScriptAreaTriggerTargetsToActivateOnLeave);
            }
        }


        public override string GetOnLeaveMethod()
        {
            // Empty string when removed, like GetOnEnterMethod.
            if (this.IsRemoved)
            {
                return "";
            }

            return this.m_trigger.GetOnLeaveMethod();
        }

        public override void SetOnLeaveMethod(string method)
        {

            if (this.IsRemoved)
            {
                return;
            }

            this.m_trigger.SetOnLeaveMethod(method);
        }



        /// <summary>
        /// From here on, members forward to m_base with no IsRemoved check, so they need m_base to
        /// still be set. Dispose sets it to null.
        /// </summary>
        public override void SetEnabled(bool enabled)
        {
            this.m_base.SetEnabled(enabled);
        }

        /// <summary>
        /// Is the object enabled? Disabled objects do not activate their triggers.
        /// </summary>
        public override bool IsEnabled
        {
            get
            {
                return this.m_base.IsEnabled;
            }
        }

        /// <summary>
        /// Triggers the object if it's enabled.
        /// </summary>
        /// <returns>Returns true if the trigger was triggered correctly and false if the object is not enabled</returns>
        public override bool Trigger()
        {
            // The enabled check and the result both come from the base bridge.
            return this.m_base.Trigger();
        }

        /// <summary>
        /// What state should the trigger start off in when the map is loaded.
        /// </summary>
        public override bool ActivateOnStartup
        {
            get
            {
                return this.m_base.ActivateOnStartup;
            }
        }
        /// <summary>
        /// ActivateOnStartup has no setter, so changes go through this method.
        /// </summary>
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

        public override SFDGameScriptInterface.IObjectTrigger[] GetTriggerObjects()
        {
            return this.m_base.GetTriggerObjects();
        }

        public override void SetTriggerObjects(IEnumerable<SFDGameScriptInterface.IObjectTrigger> triggers)
        {
            this.m_base.SetTriggerObjects(triggers);
        }

        public override void AddTriggerObject(SFDGameScriptInterface.IObjectTrigger trigger)
        {
            this.m_base.AddTriggerObject(trigger);
        }

        public override void RemoveTriggerObject(SFDGameScriptInterface.IObjectTrigger trigger)
        {
            this.m_base.RemoveTriggerObject(trigger);
        }





        /// <summary>
        /// Sets the fire on the object to max
        /// </summary>
        public override void SetMaxFire()
        {
            this.m_base.SetMaxFire();
        }

        /// <summary>
        /// Removes all fire from the object
        /// </summary>
        public override void ClearFire()
        {
            this.m_base.ClearFire();
        }

        /// <summary>
        /// Can the object burn?
        /// </summary>
        public override bool CanBurn
        {
            get
            {
                return this.m_base.CanBurn;
            }
        }

        /// <summary>
        /// Is the object on fire?
        /// </summary>
        public override bool IsBurning
        {
            get
            {
                return this.m_base.IsBurning;
            }
        }

        /// <summary>
        /// Gets the total amount of animation frames
        /// </summary>
        public override int GetTotalAnimationFrames()
        {
            return this.m_base.GetTotalAnimationFrames();
        }

        /// <summary>
        /// Gets the animation frame
        /// </summary>
        public override int GetAnimationFrame()
        {
            return this.m_base.GetAnimationFrame();
        }

        /// <summary>
        /// Sets the animation frame
        /// </summary>
        public override void SetAnimationFrame(int frame)
        {
            this.m_base.SetAnimationFrame(frame);
        }

        /// <summary>
        /// Sets the animation frame
        /// </summary>
        public override void SetAnimationFrame(int frame, bool paused)
        {
            this.m_base.SetAnimationFrame(frame, paused);
        }

        /// <summary>
        /// Pauses the animation of the object
        /// </summary>
        public override void PauseAnimation()
        {
            this.m_base.PauseAnimation();
        }

        /// <summary>
        /// Plays the animation of the object
        /// </summary>
        public override void PlayAnimation()
        {
            this.m_base.PlayAnimation();
        }

        /// <summary>
        /// Gets the pause animation state of this object
        /// </summary>
        public override bool IsAnimationPaused()
        {
            return this.m_base.IsAnimationPaused();
        }

        /// <summary>
        /// Tracks the object as a missile and affects missile weapons like the rocket launcher and flamethrower
        /// </summary>
        public override void TrackAsMissile(bool value)
        {
            this.m_base.TrackAsMissile(value);
        }

        /// <summary>
        /// Is the object tracked as a missile?
        /// </summary>
        public override bool IsMissile
        {
            get
            {
                return this.m_base.IsMissile;
            }
        }

        /// <summary>
        /// Gets whether or not the feet of the object will stick to the ground. (Used when it comes to decreasingly effectiveness of slope angles on stability of objects/players)
        /// </summary>
        public override bool GetStickyFeet()
        {
            return this.m_base.GetStickyFeet();
        }

        /// <summary>
        /// Sets whether or not the feet of the object will stick to the ground. (Used when it comes to decreasingly effectiveness of slope angles on stability of objects/players)
        /// </summary>
        public override void SetStickyFeet(bool value)
        {
            this.m_base.SetStickyFeet(value);
        }


        /// <summary>
        /// Gets the world position
        /// </summary>
        public override SFDGameScriptInterface.Vector2 GetWorldPosition()
        {
            return this.m_base.GetWorldPosition();
        }

        /// <summary>
        /// Sets the world position
        /// </summary>
        public override void SetWorldPosition(SFDGameScriptInterface.Vector2 worldPosition)
        {
            this.m_base.SetWorldPosition(worldPosition);
        }

        /// <summary>
        /// Sets the world position
        /// </summary>
        public override void SetWorldPosition(SFDGameScriptInterface.Vector2 worldPosition, bool updateConnectedObjects)
        {
            this.m_base.SetWorldPosition(worldPosition, updateConnectedObjects);
        }


        /// <summary>
        /// Gets the angle rotation in radians (0-2pi)
        /// </summary>
        public override float GetAngle()
        {
            return this.m_base.GetAngle();
        }

        /// <summary>
        /// Sets the angle rotation in radians (0-2pi)
        /// </summary>
        public override void SetAngle(float value)
        {
            this.m_base.SetAngle(value);
        }

        /// <summary>
        /// Sets the angle rotation in radians (0-2pi)
        /// </summary>
        public override void SetAngle(float value, bool updateConnectedObjects)
        {
            this.m_base.SetAngle(value, updateConnectedObjects);
        }

        /// <summary>
        /// Gets the axis aligned bounding box/area
        /// </summary>
        public override SFDGameScriptInterface.Area GetAABB()
        {
            return this.m_base.GetAABB();
        }



        /// <summary>
        /// Health value of the object (Clamped by the maximum health)
        /// </summary>
        public override float GetHealth()
        {
            return this.m_base.GetHealth();
        }
        public override void SetHealth(float value)
        {
            this.m_base.SetHealth(value);
        }


        /// <summary>
        /// Has the object been removed?
        /// </summary>
        public override bool IsRemoved
        {
            get
            {
                // A null m_base means Dispose has already run, so the object reports removed. This
                // is why the checked members above return their defaults afterwards.
                return this.m_base == null || this.m_base.IsRemoved;
            }
        }

        /// <summary>
        /// Has removal of the object been initiated?
        /// </summary>
        public override bool RemovalInitiated
        {
            get
            {
                return this.m_base.RemovalInitiated;
            }
        }

        /// <summary>
        /// Has destruction of the object been initiated?
        /// </summary>
        public override bool DestructionInitiated
        {
            get
            {
                return this.m_base.DestructionInitiated;
            }
        }

        /// <summary>
        /// Initiates removal of the object if it's not already removed
        /// </summary>
        public override void Remove()
        {
            this.m_base.Remove();
        }

        /// <summary>
        /// Initiates destruction of the object if it's not already destroyed
        /// </summary>
        public override void Destroy()
        {
            this.m_base.Destroy();
        }




        /// <summary>
        /// Name of the object (Invalid after removal initiated)
        /// </summary>
        public override string Name
        {
            get
            {
                return this.m_base.Name;
            }
        }

        //Compensation for older scripts using this lower case version.
        public override string CustomId
        {
            get
            {
                // CustomId and CustomID share one value on m_base, so a write through either
                // spelling is seen by both.
                return this.m_base.CustomID;
            }
            set
            {
                this.m_base.CustomID = value;
            }
        }

        /// <summary>
        /// Custom ID of the object
        /// </summary>
        public override string CustomID
        {
            get
            {
                return this.m_base.CustomID;
            }
            set
            {
                this.m_base.CustomID = value;
            }
        }

        //Compensation for older scripts using this lower case version.
        public override int UniqueId
        {
            get
            {
                // Same value as UniqueID.
                return this.m_base.UniqueID;
            }
        }

        /// <summary>
        /// Unique ID of the object
        /// </summary>
        public override int UniqueID
        {
            get
            {
                return this.m_base.UniqueID;
            }
        }




        /// <summary>
        /// Gets the linear velocity of the object (center of mass displacement in meters per second)
        /// </summary>
        public override SFDGameScriptInterface.Vector2 GetLinearVelocity()
        {
            return this.m_base.GetLinearVelocity();
        }

        /// <summary>
        /// Sets the linear velocity of the object (center of mass displacement in meters per second)
        /// </summary>
        public override void SetLinearVelocity(SFDGameScriptInterface.Vector2 value)
        {
            this.m_base.SetLinearVelocity(value);
        }

        /// <summary>
        /// Sets the linear velocity of the object (center of mass displacement in meters per second)
        /// </summary>
        public override void SetLinearVelocity(SFDGameScriptInterface.Vector2 value, bool updateConnectedObjects)
        {
            this.m_base.SetLinearVelocity(value, updateConnectedObjects);
        }




        /// <summary>
        /// Gets the angular velocity of the object (radians per second)
        /// </summary>
        public override float GetAngularVelocity()
        {
            return this.m_base.GetAngularVelocity();
        }

        /// <summary>
        /// Sets the angular velocity of the object (radians per second)
        /// </summary>
        public override void SetAngularVelocity(float value)
        {
            this.m_base.SetAngularVelocity(value);
        }

        /// <summary>
        /// Sets the angular velocity of the object (radians per second)
        /// </summary>
        public override void SetAngularVelocity(float value, bool updateConnectedObjects)
        {
            this.m_base.SetAngularVelocity(value, updateConnectedObjects);
        }



        /// <summary>
        /// Gets the mass of the object
        /// </summary>
        public override float GetMass()
        {
            return this.m_base.GetMass();
        }

        /// <summary>
        /// Sets the mass of the object.
        /// High density fixtures will have less of an effect on the mass than before.
        /// </summary>
        public override void SetMass(float mass)
        {
            this.m_base.SetMass(mass);
        }

        /// <summary>
        /// Gets the body type of the object (Dynamic, Kinematic or Static)
        /// </summary>
        public override SFDGameScriptInterface.BodyType GetBodyType()
        {
            return this.m_base.GetBodyType();
        }

        /// <summary>
        /// Sets the body type of the object (Dynamic, Kinematic or Static)
        /// </summary>
        public override void SetBodyType(SFDGameScriptInterface.BodyType type)
        {
            this.m_base.SetBodyType(type);
        }

        /// <summary>
        /// Indicates if the object is sizeable by the current player and if so, how.
        /// </summary>
        public override SFDGameScriptInterface.SizeableType Sizeable
        {
            get
            {
                return this.m_base.Sizeable;
            }
        }

        /// <summary>
        /// Gets the size factor of the object (No image limitation caused by the sizeable type settings)
        /// </summary>
        public override SFDGameScriptInterface.Point GetSizeFactor()
        {
            return this.m_base.GetSizeFactor();
        }

        /// <summary>
        /// Sets the size factor of the object. Image size will be enforced by the sizeable type settings (Check "Sizeable")
        /// </summary>
        public override void SetSizeFactor(SFDGameScriptInterface.Point size)
        {
            this.m_base.SetSizeFactor(size);
        }

    }
}
