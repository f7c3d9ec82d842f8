/*
 * Exposes a pulley end joint object to game scripts through IObjectPulleyEndJoint. Each instance
 * pairs the game-side joint (m_joint) with a general object bridge (m_base). The only
 * joint-specific setting is the target object joint, which is read from and written to the joint's
 * TargetObjectJoint property. Fire, animation, position, velocity, mass, health, naming and
 * removal calls are passed straight to m_base, which also decides whether the object counts as
 * removed. The joint-specific members check that state first, so a removed object yields null or
 * ignores the set instead of touching the joint.
 */
using System.Collections.Generic;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD;
using SFD.Weapons;
using SFDGameScriptInterface;

namespace SFD.Objects
{
    public class ObjectPulleyEndJointScriptBridge : IObjectPulleyEndJoint
    {
        /// <summary>
        /// Game-side joint whose object properties the joint-specific members read and write;
        /// Dispose sets it to null once the object is removed.
        /// </summary>
        private ObjectPulleyEndJoint m_joint;
        /// <summary>
        /// General object bridge that every inherited member forwards to; a null value here, or its
        /// own IsRemoved, makes this bridge count as removed.
        /// </summary>
        private ObjectDataScriptBridge m_base;

        /// <summary>
        /// Both references are stored as given, with no null check, so later calls depend on the
        /// caller passing the joint and base bridge of the same object.
        /// </summary>
        public ObjectPulleyEndJointScriptBridge(ObjectPulleyEndJoint objectData, ObjectDataScriptBridge baseScriptBridge)
        {
            this.m_joint = objectData;
            this.m_base = baseScriptBridge;
        }

        /// <summary>
        /// The finalizer has an empty body and clears nothing; the references are dropped only
        /// through Dispose.
        /// </summary>
        ~ObjectPulleyEndJointScriptBridge()
        {
        }

        #region Methods

        /// <summary>
        /// Acts only when IsRemoved is true; for a live object the call returns without effect, so
        /// both references stay in place and the bridge keeps working.
        /// </summary>
        public override void Dispose()
        {
            if (IsRemoved)
            {
                this.m_joint = null;

                if (m_base != null)
                {
                    // The base bridge is disposed before its field is cleared, after which
                    // IsRemoved keeps reporting true through the null test.
                    m_base.Dispose();
                }
                this.m_base = null;
            }
        }

        #region PulleyEndJoint specific

        /**
         * @brief Gets the target object joint to which the pulley end object should be attached.
         * @return IObjectTargetObjectJoint for the target object joint to which the pulley end object should be attached.
         */
        public override IObjectTargetObjectJoint GetTargetObjectJoint()
        {
            // A removed object yields null rather than reading a property from a joint that
            // Dispose may already have cleared.
            if (IsRemoved)
            {
                return null;
            }

            ObjectData targetObjectJoint = this.m_joint.GetObjectFromProperty(ObjectPropertyID.TargetObjectJoint);

            // The stored object is returned only when its script bridge implements
            // IObjectTargetObjectJoint; an empty property and an object of another kind both give
            // null, so scripts see one result for both cases.
            if (targetObjectJoint != null && targetObjectJoint.ScriptBridge is IObjectTargetObjectJoint)
            {
                return (IObjectTargetObjectJoint)targetObjectJoint.ScriptBridge;
            }
            else
            {
                return null;
            }
        }

        /**
         * @brief Sets the target object joint to which the pulley end object should be attached.
         * @param targetObjectJoint (IObjectTargetObjectJoint) specifies the target object joint to which the pulley end object should be attached.
         */
        public override void SetTargetObjectJoint(IObjectTargetObjectJoint targetObjectJoint)
        {
            // Setting a target on a removed object is silently ignored.
            if (IsRemoved)
            {
                return;
            }

            // The script value is mapped back to game data by the sanitizer, limited to
            // ObjectTargetObjectJoint, with this joint's game world passed in; whatever the
            // sanitizer returns is written to the property unchanged, replacing any earlier
            // target.
            ObjectData targetObjectJointObjectData = ScriptSanitazierUtil.GetValidObjectOfTypeFromScript<ObjectTargetObjectJoint>(targetObjectJoint, this.m_joint.GameWorld);
            this.m_joint.SetObjectToProperty(targetObjectJointObjectData, ObjectPropertyID.TargetObjectJoint);
        }
        
        #endregion

        #region ObjectBase inherited

        /// <summary>
        /// Unlike the joint-specific members, these forwarders do not check IsRemoved themselves;
        /// any handling of a removed object is left to m_base.
        /// </summary>
        public override void SetMaxFire()
        {
            m_base.SetMaxFire();
        }

        public override void ClearFire()
        {
            m_base.ClearFire();
        }

        public override bool CanBurn
        {
            get { return m_base.CanBurn; }
        }

        public override bool IsBurning
        {
            get { return m_base.IsBurning; }
        }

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

        public override bool IsMissile
        {
            get { return m_base.IsMissile; }
        }

        public override bool GetStickyFeet()
        {
            return m_base.GetStickyFeet();
        }

        public override void SetStickyFeet(bool value)
        {
            m_base.SetStickyFeet(value);
        }

        public override SFDGameScriptInterface.Vector2 GetWorldPosition()
        {
            return m_base.GetWorldPosition();
        }

        /// <summary>
        /// The one-argument form leaves connected objects to m_base's own one-argument overload;
        /// the two-argument form passes the caller's flag through.
        /// </summary>
        public override void SetWorldPosition(SFDGameScriptInterface.Vector2 worldPosition)
        {
            m_base.SetWorldPosition(worldPosition);
        }

        public override void SetWorldPosition(SFDGameScriptInterface.Vector2 worldPosition, bool updateConnectedObjects)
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

        public override SFDGameScriptInterface.Area GetAABB()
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
        /// True when Dispose has already cleared m_base or when the base bridge reports its object
        /// removed; the null test comes first so this can still be read after disposal.
        /// </summary>
        public override bool IsRemoved
        {
            get { return m_base == null || m_base.IsRemoved; }
        }

        public override bool RemovalInitiated
        {
            get { return m_base.RemovalInitiated; }
        }

        public override bool DestructionInitiated
        {
            get { return m_base.DestructionInitiated; }
        }

        public override void Remove()
        {
            m_base.Remove();
        }

        public override void Destroy()
        {
            m_base.Destroy();
        }

        public override string Name
        {
            get { return m_base.Name; }
        }

        /// <summary>
        /// CustomId and CustomID are two spellings backed by the same value on m_base, so writing
        /// either one changes what both return.
        /// </summary>
        public override string CustomId
        {
            get { return m_base.CustomID; }
            set { m_base.CustomID = value; }
        }

        public override string CustomID
        {
            get { return m_base.CustomID; }
            set { m_base.CustomID = value; }
        }

        /// <summary>
        /// UniqueId mirrors UniqueID; both read m_base.UniqueID.
        /// </summary>
        public override int UniqueId
        {
            get { return m_base.UniqueID; }
        }

        public override int UniqueID
        {
            get { return m_base.UniqueID; }
        }

        public override SFDGameScriptInterface.Vector2 GetLinearVelocity()
        {
            return m_base.GetLinearVelocity();
        }

        public override void SetLinearVelocity(SFDGameScriptInterface.Vector2 value)
        {
            m_base.SetLinearVelocity(value);
        }

        public override void SetLinearVelocity(SFDGameScriptInterface.Vector2 value, bool updateConnectedObjects)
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

        public override float GetMass()
        {
            return m_base.GetMass();
        }

        public override void SetMass(float mass)
        {
            m_base.SetMass(mass);
        }

        public override SFDGameScriptInterface.BodyType GetBodyType()
        {
            return m_base.GetBodyType();
        }

        public override void SetBodyType(SFDGameScriptInterface.BodyType type)
        {
            m_base.SetBodyType(type);
        }

        public override SFDGameScriptInterface.SizeableType Sizeable
        {
            get { return m_base.Sizeable; }
        }

        public override SFDGameScriptInterface.Point GetSizeFactor()
        {
            return m_base.GetSizeFactor();
        }

        public override void SetSizeFactor(SFDGameScriptInterface.Point size)
        {
            m_base.SetSizeFactor(size);
        }

        #endregion

        #endregion
    }
}
