/*
 * Exposes a portal object to game scripts through the IObjectPortal interface. The portal members
 * translate between the script's PortalDirection values and the portal's integer directions. They
 * also translate between script portal handles and the Portal_Destination property, and they
 * return defaults once the object is removed. Every other member forwards unchanged to the wrapped
 * ObjectDataScriptBridge, which also decides IsRemoved. Dispose releases both references only
 * after removal, and from then on IsRemoved stays true.
 */
using System;
using System.Collections.Generic;
using SFD.Objects;

namespace SFD.Objects
{
    public class ObjectPortalScriptBridge : SFDGameScriptInterface.IObjectPortal
    {
        /// <summary>
        /// The portal whose directions and destination the portal members read and write; Dispose
        /// clears it.
        /// </summary>
        private ObjectPortal m_objectPortal;
        /// <summary>
        /// Shared bridge for generic object behaviour. Most members forward here, and a null value
        /// marks this bridge as removed.
        /// </summary>
        private ObjectDataScriptBridge m_base;

        public ObjectPortalScriptBridge(ObjectPortal objectData, ObjectDataScriptBridge baseScriptBridge)
        {
            this.m_objectPortal = objectData;
            this.m_base = baseScriptBridge;
        }

        ~ObjectPortalScriptBridge()
        {
        }

        public override void Dispose()
        {
            // Disposing a live object does nothing, so the script handle keeps working. Once the
            // object is removed, the base bridge is disposed as well, and nulling it keeps
            // IsRemoved true afterwards.
            if (IsRemoved)
            {
                m_objectPortal = null;
                if (m_base != null) m_base.Dispose();
                m_base = null;
            }
        }

        #region ObjectPortal

        public override SFDGameScriptInterface.PortalDirection GetEnterDirection()
        {
            // After removal the getter answers Right without touching the portal.
            if (IsRemoved) return SFDGameScriptInterface.PortalDirection.Right;
            // The portal stores 1 for right; any other stored value, such as -1, reads back as
            // Left.
            return m_objectPortal.GetEnterDirection() == 1 ? SFDGameScriptInterface.PortalDirection.Right : SFDGameScriptInterface.PortalDirection.Left;
        }
        public override void SetEnterDirection(SFDGameScriptInterface.PortalDirection value)
        {
            if (IsRemoved) return;
            // Right is written as 1 and any other value as -1, which the getters map back to Right
            // and Left.
            m_objectPortal.SetEnterDirection(value == SFDGameScriptInterface.PortalDirection.Right ? 1 : -1);
        }
        public override SFDGameScriptInterface.PortalDirection GetExitDirection()
        {
            if (IsRemoved) return SFDGameScriptInterface.PortalDirection.Right;
            return m_objectPortal.GetExitDirection() == 1 ? SFDGameScriptInterface.PortalDirection.Right : SFDGameScriptInterface.PortalDirection.Left;
        }
        public override void SetExitDirection(SFDGameScriptInterface.PortalDirection value)
        {
            if (IsRemoved) return;
            m_objectPortal.SetExitDirection(value == SFDGameScriptInterface.PortalDirection.Right ? 1 : -1);
        }

        public override SFDGameScriptInterface.IObjectPortal GetDestinationPortal()
        {
            if (IsRemoved) return null;
            // The destination is held as an object reference property and is looked up on each
            // call rather than cached here.
            ObjectData outObject = m_objectPortal.GetObjectFromProperty(ObjectPropertyID.Portal_Destination);
            // An empty property, or a destination whose script bridge is not a portal bridge,
            // yields null instead of a failed cast.
            if (outObject == null || !(outObject.ScriptBridge is SFDGameScriptInterface.IObjectPortal)) return null;
            return (SFDGameScriptInterface.IObjectPortal)outObject.ScriptBridge; 
        }

        public override void SetDestinationPortal(SFDGameScriptInterface.IObjectPortal portal)
        {
            if (IsRemoved) return;
            // ScriptSanitazierUtil turns the script handle into an ObjectPortal of this portal's
            // world, and that result is what the property stores.
            ObjectData destinationPortal = ScriptSanitazierUtil.GetValidObjectOfTypeFromScript<ObjectPortal>(portal, m_objectPortal.GameWorld);
            m_objectPortal.SetObjectToProperty(destinationPortal, ObjectPropertyID.Portal_Destination);
        }
        #endregion ObjectPortal

        #region BurningData

        /// <summary>
        /// The members from here on forward to m_base without the IsRemoved check used above. They
        /// therefore need m_base to be set, and Dispose clears it only for removed objects.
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
            get {return m_base.CanBurn;}
        }

        public override bool IsBurning
        {
            get {return m_base.IsBurning;}
        }
        #endregion BurningData

        #region AnimatedData

        /// <summary>
        /// Frame numbers and pause flags pass through unchanged; any range handling is left to
        /// m_base.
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
        #endregion AnimatedData

        #region TileProperties

        /// <summary>
        /// Missile tracking and sticky feet are read and set through the base bridge, and this
        /// wrapper keeps no copy of them.
        /// </summary>
        public override void TrackAsMissile(bool value)
        {
            m_base.TrackAsMissile(value);
        }

        public override bool IsMissile
        {
            get {return m_base.IsMissile;}
        }

        public override bool GetStickyFeet()
        {
            return m_base.GetStickyFeet();
        }

        public override void SetStickyFeet(bool value)
        {
            m_base.SetStickyFeet(value);
        }
        #endregion TileProperties

        #region Object

        /// <summary>
        /// The position and angle overloads map one to one onto the base bridge, including the
        /// updateConnectedObjects flag.
        /// </summary>
        public override SFDGameScriptInterface.Vector2 GetWorldPosition()
        {
            return m_base.GetWorldPosition();
        }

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

        public override bool IsRemoved
        {
            // Tests for a null m_base first, so it can still be read after Dispose, and it then
            // reports true.
            get {return m_base == null || m_base.IsRemoved;}
        }

        public override bool RemovalInitiated
        {
            get {return m_base.RemovalInitiated;}
        }

        public override bool DestructionInitiated
        {
            get { return m_base.DestructionInitiated;}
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
            get
            {
                return m_base.Name;
            }
        }

        /// <summary>
        /// CustomId and CustomID are two spellings of one value; both read and write
        /// m_base.CustomID.
        /// </summary>
        public override string CustomId
        {
            get
            {
                return m_base.CustomID;
            }
            set
            {
                m_base.CustomID = value;
            }
        }

        public override string CustomID
        {
            get
            {
                return m_base.CustomID;
            }
            set
            {
                m_base.CustomID = value;
            }
        }

        /// <summary>
        /// UniqueId and UniqueID likewise both return m_base.UniqueID.
        /// </summary>
        public override int UniqueId
        {
            get
            {
                return m_base.UniqueID;
            }
        }

        public override int UniqueID
        {
            get
            {
                return m_base.UniqueID;
            }
        }
        #endregion Object

        #region ObjectData

        /// <summary>
        /// The velocity overloads pass the script vector and the updateConnectedObjects flag
        /// straight through without conversion here.
        /// </summary>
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

        /// <summary>
        /// Mass is read and set through m_base in the same way as the velocities.
        /// </summary>
        public override float GetMass()
        {
            return m_base.GetMass();
        }

        public override void SetMass(float mass)
        {
            m_base.SetMass(mass);
        }

        /// <summary>
        /// Gets the object's body physics type
        /// </summary>
        /// <returns>Body physics type</returns>
        public override SFDGameScriptInterface.BodyType GetBodyType()
        {
            return m_base.GetBodyType();
        }

        /// <summary>
        /// Set the object's body physics type
        /// </summary>
        public override void SetBodyType(SFDGameScriptInterface.BodyType type)
        {
            m_base.SetBodyType(type);
        }

        /// <summary>
        /// Sizeable and the size factor come from m_base; this wrapper keeps no size state of its
        /// own.
        /// </summary>
        public override SFDGameScriptInterface.SizeableType Sizeable
        {
            get
            {
                return m_base.Sizeable;
            }
        }

        public override SFDGameScriptInterface.Point GetSizeFactor()
        {
            return m_base.GetSizeFactor();
        }

        public override void SetSizeFactor(SFDGameScriptInterface.Point size)
        {
            m_base.SetSizeFactor(size);
        }

        #endregion ObjectData
    }
}
