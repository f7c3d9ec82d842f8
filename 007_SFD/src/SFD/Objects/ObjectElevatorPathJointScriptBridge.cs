/*
 * Exposes an elevator path joint to the scripting interface. Joint-specific calls (delay, next
 * joint, line visual, triggers to fire when entering the node, the reached callback) read or write
 * properties on the wrapped ObjectElevatorPathJoint. The general object members forward unchanged
 * to the base script bridge passed in at construction. IsRemoved is derived from that base bridge
 * and stays true once Dispose has cleared it. The joint-specific members check it first and return
 * a default instead of touching the joint.
 */
using System.Collections.Generic;
using SFD;
using SFD.Objects;

namespace SFD.Objects
{
    using Area = SFDGameScriptInterface.Area;
    using SFDGameScriptInterface;

    /// <summary>
    /// Holds two references: m_joint for joint data and m_base for everything shared with other
    /// objects.
    /// </summary>
    public class ObjectElevatorPathJointScriptBridge : IObjectElevatorPathJoint
    {
        private ObjectElevatorPathJoint m_joint;
        private ObjectDataScriptBridge m_base;
        /// <summary>
        /// Internal access to the wrapped joint as a plain ObjectData. Returns null after Dispose.
        /// </summary>
        internal ObjectData OwnerObjectData
        {
            get
            {
                return this.m_joint;
            }
        }

        /// <summary>
        /// baseScriptBridge is the object's general bridge. It is kept for forwarding and disposed
        /// together with this one.
        /// </summary>
        public ObjectElevatorPathJointScriptBridge(ObjectElevatorPathJoint objectData, ObjectDataScriptBridge baseScriptBridge)
        {
            this.m_joint = objectData;
            this.m_base = baseScriptBridge;
        }
        ~ObjectElevatorPathJointScriptBridge()
        {
        }
        /// <summary>
        /// Acts only once the base bridge reports the object removed. It then disposes the base
        /// bridge and drops both references, which makes IsRemoved true from then on. A call while
        /// the object is still live does nothing.
        /// </summary>
        public override void Dispose()
        {
            if (this.IsRemoved)
            {
                this.m_joint = null;
                if (this.m_base != null)
                {
                    this.m_base.Dispose();
                }
                this.m_base = null;
            }
        }

        /// <summary>
        /// Sets the delay value in indexes of activated before actually activating the elevator
        /// </summary>
        public override void SetDelay(int value)
        {
            if (this.IsRemoved) { return; }
            // Written directly to the Delay property, with no range check here.
            this.m_joint.Properties.Get(ObjectPropertyID.Delay).Value = value;
        }

        /// <summary>
        /// Gets the delay value in indexes of activated before actually activating the elevator
        /// </summary>
        public override int GetDelay()
        {
            if (this.IsRemoved) { return 0; }
            // A removed joint reports 0.
            return ((int)this.m_joint.Properties.Get(ObjectPropertyID.Delay).Value);
        }

        /// <summary>
        /// Gets the next path joint node
        /// </summary>
        public override IObjectElevatorPathJoint GetNextPathJoint()
        {
            if (this.IsRemoved) { return null; }
            // Returns the next joint's script bridge cast to this interface. Returns null when
            // there is no next joint or when this joint is removed.
            ObjectElevatorPathJoint nextJoint = this.m_joint.GetNextPathJoint();
            if (nextJoint != null) { return (IObjectElevatorPathJoint)nextJoint.ScriptBridge; }
            return null;
        }

        /// <summary>
        /// Sets the next path joint node
        /// </summary>
        public override void SetNextPathJoint(IObjectElevatorPathJoint nextPathJoint)
        {
            if (this.IsRemoved) { return; }
            // A null argument stores 0, which clears the link. Otherwise the link is stored as the
            // target's unique ID rather than as a reference.
            int uniqueID = 0;
            if (nextPathJoint != null)
            {
                uniqueID = nextPathJoint.UniqueId;
            }
            this.m_joint.Properties.Get(ObjectPropertyID.NextElevatorPathJoint).Value = uniqueID;
        }

        /// <summary>
        /// Gets the type of LineVisual to use for this node and the next node
        /// </summary>
        public override SFDGameScriptInterface.LineVisual GetLineVisual()
        {
            if (this.IsRemoved) { return SFDGameScriptInterface.LineVisual.NoLine; }
            // The two LineVisual enums are converted through their integer values, so both must
            // keep the same numbering. A removed joint reports NoLine.
            int visualID = (int)this.m_joint.GetLineVisual();
            return (SFDGameScriptInterface.LineVisual)visualID;
        }

        /// <summary>
        /// Sets the type of LineVisual to use for this node and the next node
        /// </summary>
        public override void SetLineVisual(SFDGameScriptInterface.LineVisual value)
        {
            if (this.IsRemoved) { return; }
            // Uses the same integer mapping as GetLineVisual, in the other direction.
            int visualID = (int)value;
            this.m_joint.SetLineVisual((SFD.Objects.LineVisual)visualID);
        }


        /// <summary>
        /// Sets the triggers to activate when the elevator is about to enter this node
        /// </summary>
        public override void SetActivateTriggersOnElevator(IEnumerable<IObjectTrigger> triggers)
        {
            if (this.IsRemoved)
            {
                return;
            }

            // Only the entries the sanitizer accepts as ObjectTriggerBase objects of this game
            // world are kept. That filtered list then replaces the stored triggers for this
            // property.
            List<ObjectData> validObjDataList = ScriptSanitazierUtil.GetValidObjectsOfTypeFromScript<ObjectTriggerBase>(triggers, this.m_joint.GameWorld);
            this.m_joint.SetTriggerTargetNodes(ScriptSanitazierUtil.ConvertToObjectTriggerBase(validObjDataList), ObjectPropertyID.ScriptElePathJointTriggersToActivateOnEnterPathNode);
        }
        /// <summary>
        /// Gets the triggers to activate when the elevator is about to enter this node
        /// </summary>
        public override IObjectTrigger[] GetActivateTriggersOnElevator()
        {
            if (this.IsRemoved)
            {
                // A removed joint yields an empty array rather than null.
                return new IObjectTrigger[] { };
            }

            // Reads the same property that the setter and the Add and Remove methods write.
            List<ObjectTriggerBase> triggerBase = this.m_joint.GetTriggerTargetNodes(ObjectPropertyID.ScriptElePathJointTriggersToActivateOnEnterPathNode);
            return ScriptSanitazierUtil.ObjectTriggerBaseToIObjectTriggers(triggerBase);
        }
        /// <summary>
        /// Adds a trigger to activate when the elevator is about to enter this node
        /// </summary>
        public override void AddActivateTriggerOnElevator(IObjectTrigger trigger)
        {
            if (this.IsRemoved)
            {
                return;
            }

            ObjectData validObjData;
            // A trigger that fails validation is skipped without error; only a valid one is
            // appended.
            if (ScriptSanitazierUtil.CheckValidObjectOfTypeFromScript<ObjectTriggerBase>(trigger, this.m_joint.GameWorld, out validObjData))
            {
                this.m_joint.AddTriggerTargetNode((ObjectTriggerBase)validObjData, ObjectPropertyID.ScriptElePathJointTriggersToActivateOnEnterPathNode);
            }
        }
        /// <summary>
        /// Removes a trigger to activate when the elevator is about to enter this node
        /// </summary>
        public override void RemoveActivateTriggerOnElevator(IObjectTrigger trigger)
        {
            if (this.IsRemoved)
            {
                return;
            }

            ObjectData validObjData;
            // Mirrors AddActivateTriggerOnElevator: a trigger that fails validation leaves the
            // stored list unchanged.
            if (ScriptSanitazierUtil.CheckValidObjectOfTypeFromScript<ObjectTriggerBase>(trigger, this.m_joint.GameWorld, out validObjData))
            {
                this.m_joint.RemoveTriggerTargetNode((ObjectTriggerBase)validObjData, ObjectPropertyID.ScriptElePathJointTriggersToActivateOnEnterPathNode);
            }
        }
        /// <summary>
        /// Sets the OnElevatorReached callback method
        /// </summary>
        public override void SetOnElevatorReachedMethod(string method)
        {
            if (this.IsRemoved) { return; }
            this.m_joint.SetOnElevatorReachedMethod(method);
        }
        /// <summary>
        /// Gets the OnElevatorReached callback method
        /// </summary>
        public override string GetOnElevatorReachedMethod()
        {
            // A removed joint reports an empty string.
            if (this.IsRemoved) { return ""; }
            return this.m_joint.GetOnElevatorReachedMethod();
        }

        //IObject
        public override void SetMaxFire()
        {
            // Members from here on belong to the general object interface and forward to the base
            // bridge unchanged.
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
            get
            {
                return this.m_base.IsMissile;
            }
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
        public override bool IsRemoved
        {
            get
            {
                // True after Dispose has cleared m_base, or whenever the base bridge itself
                // reports removal.
                return this.m_base == null || this.m_base.IsRemoved;
            }
        }
        public override bool RemovalInitiated
        {
            get
            {
                return this.m_base.RemovalInitiated;
            }
        }
        public override bool DestructionInitiated
        {
            get
            {
                return this.m_base.DestructionInitiated;
            }
        }
        /// <summary>
        /// Neither Remove nor Destroy clears this bridge. The guards above react through the base
        /// bridge's IsRemoved.
        /// </summary>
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
            get
            {
                return this.m_base.Name;
            }
        }
        /// <summary>
        /// CustomId and CustomID are two spellings backed by the same base value, and UniqueId and
        /// UniqueID likewise.
        /// </summary>
        public override string CustomId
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
        public override int UniqueId
        {
            get
            {
                return this.m_base.UniqueID;
            }
        }
        public override int UniqueID
        {
            get
            {
                return this.m_base.UniqueID;
            }
        }

        /// <summary>
        /// Velocity, mass and body type calls pass through with the same arguments, including the
        /// updateConnectedObjects flag.
        /// </summary>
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
        /// <summary>
        /// Size members are forwarded in the same way.
        /// </summary>
        public override SizeableType Sizeable
        {
            get
            {
                return this.m_base.Sizeable;
            }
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
