/*
 * Exposes a rail attachment joint to game scripts through the IObjectRailAttachmentJoint surface.
 * Joint-specific calls read and write the joint's properties or its object and trigger references.
 * Each of them checks IsRemoved first and returns a neutral value once the object is gone: false,
 * 0, null, an empty array or an empty string. Everything in the IObjectBase region is forwarded
 * unchanged to the general script bridge in m_base, which IsRemoved also consults. Objects passed
 * in by scripts are resolved through ScriptSanitazierUtil with the joint's game world before they
 * are stored.
 */
using SFDGameScriptInterface;
using SFD;
using System.Collections.Generic;

namespace SFD.Objects
{
    using Area = SFDGameScriptInterface.Area;
    public class ObjectRailAttachmentJointScriptBridge : IObjectRailAttachmentJoint
    {
        #region Constructors

        /// <summary>
        /// The joint supplies the rail-specific properties, and the base bridge handles all shared
        /// object behavior.
        /// </summary>
        public ObjectRailAttachmentJointScriptBridge(ObjectRailAttachmentJoint objectData, ObjectDataScriptBridge baseScriptBridge)
        {
            m_joint = objectData;
            m_base = baseScriptBridge;
        }

        #endregion
        #region Destructor

        ~ObjectRailAttachmentJointScriptBridge()
        {

        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Does nothing while the object still exists. Once it is removed, Dispose drops the joint,
        /// disposes the base bridge and clears it, after which IsRemoved stays true.
        /// </summary>
        public override void Dispose()
        {
            if (IsRemoved == true)
            {
                m_joint = null;
                if (m_base != null)
                {
                    m_base.Dispose();
                }
                m_base = null;
            }
        }

        #region IObjectRailAttachmentJoint

        /// <summary>
        /// Motor settings are plain joint properties stored as boxed values, so each getter casts
        /// them back to bool or float.
        /// </summary>
        public override void SetMotorEnabled(bool enabled)
        {
            if (IsRemoved == true) { return; }
            m_joint.Properties.Get(ObjectPropertyID.JointEnableMotor).Value = enabled;
        }

        /// <summary>
        /// Returns false rather than reading the property once the object is removed.
        /// </summary>
        public override bool GetMotorEnabled()
        {
            if (IsRemoved == true) { return false; }
            return (bool)m_joint.Properties.Get(ObjectPropertyID.JointEnableMotor).Value;
        }

        public override void SetMotorSpeed(float value)
        {
            if (IsRemoved == true) { return; }
            m_joint.Properties.Get(ObjectPropertyID.JointMotorSpeed).Value = value;
        }

        /// <summary>
        /// Returns 0 after removal; the same neutral default applies to the torque getter below.
        /// </summary>
        public override float GetMotorSpeed()
        {
            if (IsRemoved == true) { return 0; }
            return (float)m_joint.Properties.Get(ObjectPropertyID.JointMotorSpeed).Value;
        }

        public override void SetMaxMotorTorque(float value)
        {
            if (IsRemoved == true) { return; }
            m_joint.Properties.Get(ObjectPropertyID.JointMaxMotorTorque).Value = value;
        }

        public override float GetMaxMotorTorque()
        {
            if (IsRemoved == true) { return 0; }
            return (float)m_joint.Properties.Get(ObjectPropertyID.JointMaxMotorTorque).Value;
        }

        /// <summary>
        /// The attached object is stored in the joint's body A property and converted to its script
        /// form before it is returned.
        /// </summary>
        public override IObject GetTargetObject()
        {
            if (IsRemoved == true) { return null; }
            ObjectData objectData = m_joint.GetObjectFromProperty(ObjectPropertyID.JointBodyA);
            return ScriptSanitazierUtil.ObjectToIObject(objectData);
        }

        public override void SetTargetObject(IObject targetObject)
        {
            if (IsRemoved == true) { return; }
            // The script object is resolved as ObjectData in the joint's own game world, and the
            // result is stored as body A.
            ObjectData objectData = ScriptSanitazierUtil.GetValidObjectOfTypeFromScript<ObjectData>(targetObject, m_joint.GameWorld);
            m_joint.SetObjectToProperty(objectData, ObjectPropertyID.JointBodyA);
        }

        public override IObjectRailJoint GetRailJoint()
        {
            if (IsRemoved == true) { return null; }
            ObjectData objectData = m_joint.GetObjectFromProperty(ObjectPropertyID.RailJoint);
            // Returns the rail only when the referenced object's bridge implements
            // IObjectRailJoint; an empty reference or any other object gives null.
            if (objectData != null && objectData.ScriptBridge is IObjectRailJoint)
            {
                return (IObjectRailJoint)objectData.ScriptBridge;
            }

            return null;
        }

        public override void SetRailJoint(IObjectRailJoint railJoint)
        {
            if (IsRemoved == true) { return; }
            // Only objects of type ObjectRailJoint are accepted as the rail, unlike body A, which
            // accepts any ObjectData.
            ObjectData objectData = ScriptSanitazierUtil.GetValidObjectOfTypeFromScript<ObjectRailJoint>(railJoint, m_joint.GameWorld);
            m_joint.SetObjectToProperty(objectData, ObjectPropertyID.RailJoint);
        }

        public override IObjectTrigger[] GetActivateTriggersOnDestination()
        {
            // Returns a fresh empty array rather than null after removal, so callers can iterate
            // without checking.
            if (IsRemoved == true) { return new IObjectTrigger[0]; }

            // The triggers to fire on arrival are kept in the joint's path-node trigger property.
            List<ObjectTriggerBase> triggerData = m_joint.GetTriggerTargetNodes(ObjectPropertyID.ScriptEleAttachJointTriggersToActivateOnEnterPathNode);
            return ScriptSanitazierUtil.ObjectTriggerBaseToIObjectTriggers(triggerData);
        }
        public override void SetActivateTriggersOnDestination(IEnumerable<IObjectTrigger> triggers)
        {
            if (IsRemoved) { return; }

            // Replaces the whole list: the script's triggers are filtered to valid trigger objects
            // in this world, then converted and stored.
            List<ObjectData> triggerData = ScriptSanitazierUtil.GetValidObjectsOfTypeFromScript<ObjectTriggerBase>(triggers, m_joint.GameWorld);
            m_joint.SetTriggerTargetNodes(
                ScriptSanitazierUtil.ConvertToObjectTriggerBase(triggerData),
                ObjectPropertyID.ScriptEleAttachJointTriggersToActivateOnEnterPathNode);
        }

        public override void AddActivateTriggerOnDestination(IObjectTrigger trigger)
        {
            if (IsRemoved) { return; }

            ObjectData objectData;
            // A trigger is added only if it passes the check; one that fails is ignored without
            // error.
            bool success = ScriptSanitazierUtil.CheckValidObjectOfTypeFromScript<ObjectTriggerBase>(trigger, m_joint.GameWorld, out objectData);
            if (success)
            {
                m_joint.AddTriggerTargetNode((ObjectTriggerBase)objectData, ObjectPropertyID.ScriptEleAttachJointTriggersToActivateOnEnterPathNode);
            }
        }

        public override void RemoveActivateTriggerOnDestination(IObjectTrigger trigger)
        {
            if (IsRemoved) { return; }

            ObjectData objectData;
            // Uses the same check as adding, so an invalid trigger is neither removed nor
            // reported.
            bool success = ScriptSanitazierUtil.CheckValidObjectOfTypeFromScript<ObjectTriggerBase>(trigger, m_joint.GameWorld, out objectData);
            if (success)
            {
                m_joint.RemoveTriggerTargetNode((ObjectTriggerBase)objectData, ObjectPropertyID.ScriptEleAttachJointTriggersToActivateOnEnterPathNode);
            }
        }

        public override string GetOnDestinationReachedMethod()
        {
            // Returns an empty string rather than null after removal.
            if (IsRemoved) { return ""; }

            return m_joint.GetOnDestinationReachedMethod();
        }

        public override void SetOnDestinationReachedMethod(string method)
        {
            if (IsRemoved) { return; }

            // The method name is passed to the joint as is.
            m_joint.SetOnDestinationReachedMethod(method);
        }

        #endregion

        #region IObjectBase
        /// <summary>
        /// From here on, every call goes straight to m_base without an IsRemoved check.
        /// </summary>
        public override void SetMaxFire()
        {
            m_base.SetMaxFire();
        }

        public override void ClearFire()
        {
            m_base.ClearFire();
        }

        public override bool CanBurn { get { return m_base.CanBurn; } }
        public override bool IsBurning { get { return m_base.IsBurning; } }

        /// <summary>
        /// Animation queries and controls all belong to the base bridge.
        /// </summary>
        public override int GetTotalAnimationFrames()
        {
            return m_base.GetTotalAnimationFrames();
        }

        public override int GetAnimationFrame()
        {
            return m_base.GetAnimationFrame();
        }

        public override void SetAnimationFrame(int frame)
        {
            m_base.SetAnimationFrame(frame);
        }

        public override void SetAnimationFrame(int frame, bool paused)
        {
            m_base.SetAnimationFrame(frame, paused);
        }

        public override void PauseAnimation()
        {
            m_base.PauseAnimation();
        }

        public override void PlayAnimation()
        {
            m_base.PlayAnimation();
        }

        public override bool IsAnimationPaused()
        {
            return m_base.IsAnimationPaused();
        }

        public override void TrackAsMissile(bool value)
        {
            m_base.TrackAsMissile(value);
        }
        public override bool IsMissile { get { return m_base.IsMissile; } }

        public override bool GetStickyFeet()
        {
            return m_base.GetStickyFeet();
        }

        public override void SetStickyFeet(bool value)
        {
            m_base.SetStickyFeet(value);
        }

        public override Vector2 GetWorldPosition()
        {
            return m_base.GetWorldPosition();
        }

        /// <summary>
        /// The overloads that take updateConnectedObjects pass the flag through, and the short
        /// forms leave the choice to the base bridge.
        /// </summary>
        public override void SetWorldPosition(Vector2 worldPosition)
        {
            m_base.SetWorldPosition(worldPosition);
        }

        public override void SetWorldPosition(Vector2 worldPosition, bool updateConnectedObjects)
        {
            m_base.SetWorldPosition(worldPosition, updateConnectedObjects);
        }

        public override float GetAngle()
        {
            return m_base.GetAngle();
        }

        public override void SetAngle(float value)
        {
            m_base.SetAngle(value);
        }

        public override void SetAngle(float value, bool updateConnectedObjects)
        {
            m_base.SetAngle(value, updateConnectedObjects);
        }

        public override Area GetAABB()
        {
            return m_base.GetAABB();
        }

        public override float GetHealth()
        {
            return m_base.GetHealth();
        }

        public override void SetHealth(float value)
        {
            m_base.SetHealth(value);
        }

        /// <summary>
        /// True when Dispose has cleared the base bridge or when the base bridge reports removal
        /// itself; every joint-specific member above relies on this.
        /// </summary>
        public override bool IsRemoved { get { return m_base == null || m_base.IsRemoved; } }
        public override bool RemovalInitiated { get { return m_base.RemovalInitiated; } }
        public override bool DestructionInitiated { get { return m_base.DestructionInitiated; } }

        public override void Remove()
        {
            m_base.Remove();
        }

        public override void Destroy()
        {
            m_base.Destroy();
        }

        public override string Name { get { return m_base.Name; } }
        /// <summary>
        /// Both spellings of the custom ID and the unique ID map to the same values on the base
        /// bridge.
        /// </summary>
        public override string CustomId { get { return m_base.CustomID; } set { m_base.CustomID = value; } }
        public override string CustomID { get { return m_base.CustomID; } set { m_base.CustomID = value; } }
        public override int UniqueId { get { return m_base.UniqueID; } }
        public override int UniqueID { get { return m_base.UniqueID; } }

        public override Vector2 GetLinearVelocity()
        {
            return m_base.GetLinearVelocity();
        }
        public override void SetLinearVelocity(Vector2 value)
        {
            m_base.SetLinearVelocity(value);
        }
        public override void SetLinearVelocity(Vector2 value, bool updateConnectedObjects)
        {
            m_base.SetLinearVelocity(value, updateConnectedObjects);
        }

        public override float GetAngularVelocity()
        {
            return m_base.GetAngularVelocity();
        }
        public override void SetAngularVelocity(float value)
        {
            m_base.SetAngularVelocity(value);
        }
        public override void SetAngularVelocity(float value, bool updateConnectedObjects)
        {
            m_base.SetAngularVelocity(value, updateConnectedObjects);
        }

        /// <summary>
        /// Mass and body type, like every physics value here, come from the base bridge.
        /// </summary>
        public override float GetMass()
        {
            return m_base.GetMass();
        }
        public override void SetMass(float mass)
        {
            m_base.SetMass(mass);
        }

        public override BodyType GetBodyType()
        {
            return m_base.GetBodyType();
        }

        public override void SetBodyType(BodyType type)
        {
            m_base.SetBodyType(type);
        }
        /// <summary>
        /// Size support and the size factor are likewise read and set on the base bridge.
        /// </summary>
        public override SizeableType Sizeable { get { return m_base.Sizeable; } }
        public override Point GetSizeFactor()
        {
            return m_base.GetSizeFactor();
        }

        public override void SetSizeFactor(Point size)
        {
            m_base.SetSizeFactor(size);
        }
        #endregion

        #endregion

        #region Private Variables

        /// <summary>
        /// Set in the constructor and cleared by Dispose once the object is removed.
        /// </summary>
        private ObjectRailAttachmentJoint m_joint;
        private ObjectDataScriptBridge m_base;
        #endregion
    }
}
