/*
 * Exposes a timer trigger to scripts. Interval and repeat count are read and written straight on
 * the trigger's properties, while every trigger and object member is passed on to the wrapped base
 * trigger bridge, which holds the shared trigger state. IsRemoved turns true when the base bridge
 * reports removal or has been released by Dispose; the timer accessors then return 0 or do
 * nothing. Forwarded members use m_base directly, so they need it still set.
 */
using System.Collections.Generic;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFDGameScriptInterface;

namespace SFD.Objects
{
    public class ObjectTimerTriggerScriptBridge : IObjectTimerTrigger
    {
        /// <summary>
        /// The timer trigger whose properties hold the interval and repeat count.
        /// </summary>
        private ObjectTimerTrigger m_trigger;
        /// <summary>
        /// The base bridge that every IObjectTrigger and IObject member is passed on to.
        /// </summary>
        private ObjectTriggerBaseScriptBridge m_base;

        /// <summary>
        /// The cast requires the base bridge to be an ObjectTriggerBaseScriptBridge; any other
        /// IObject throws InvalidCastException here.
        /// </summary>
        public ObjectTimerTriggerScriptBridge(ObjectTimerTrigger objectData, IObject baseScriptBridge)
        {
            m_trigger = objectData;
            m_base = (ObjectTriggerBaseScriptBridge)baseScriptBridge;
        }
        ~ObjectTimerTriggerScriptBridge() { }

        /// <summary>
        /// Releases only once the object is removed, so disposing a live bridge leaves it usable;
        /// the base bridge is disposed before its reference is dropped.
        /// </summary>
        public override void Dispose()
        {
            if (IsRemoved)
            {
                m_trigger = null;
                if (m_base != null) { ((IObject)m_base).Dispose(); }
                m_base = null;
            }
        }

        #region IObjectTimerTrigger

        /// <summary>
        /// The interval is stored as an int property in milliseconds; a removed bridge reports 0
        /// instead of touching the trigger.
        /// </summary>
        public override int GetIntervalTime()
        {
            if (this.IsRemoved) { return 0; }
            return (int)m_trigger.Properties.Get(ObjectPropertyID.ScriptTimerInterval).Value;
        }

        /// <summary>
        /// Writes the property on the trigger itself, so the change is seen by anything reading the
        /// property afterwards; ignored once removed.
        /// </summary>
        public override void SetIntervalTime(int ms)
        {
            if (this.IsRemoved) { return; }
            m_trigger.Properties.Get(ObjectPropertyID.ScriptTimerInterval).Value = ms;
        }

        /// <summary>
        /// Read from the repeat count property; 0 once removed, which is the same value a stored
        /// count of 0 gives.
        /// </summary>
        public override int GetRepeatCount()
        {
            if (this.IsRemoved) { return 0; }
            return (int)m_trigger.Properties.Get(ObjectPropertyID.ScriptTimerRepeatCount).Value;
        }

        /// <summary>
        /// Stored straight into the property as given; ignored once removed.
        /// </summary>
        public override void SetRepeatCount(int repeatCount)
        {
            if (this.IsRemoved) { return; }
            m_trigger.Properties.Get(ObjectPropertyID.ScriptTimerRepeatCount).Value = repeatCount;
        }

        #endregion

        #region IObjectTrigger

        /// <summary>
        /// Enabled state, activation, script method and target triggers are kept on the base
        /// bridge, so this bridge adds no trigger state of its own.
        /// </summary>
        public override void SetEnabled(bool enabled) { m_base.SetEnabled(enabled); }
        public override bool IsEnabled { get { return m_base.IsEnabled; } }
        public override bool Trigger() { return m_base.Trigger(); }
        public override bool ActivateOnStartup { get { return m_base.ActivateOnStartup; } }
        public override void SetActivateOnStartup(bool value) { m_base.SetActivateOnStartup(value); }
        public override string GetScriptMethod() { return m_base.GetScriptMethod(); }
        public override void SetScriptMethod(string method) { m_base.SetScriptMethod(method); }
        public override IObjectTrigger[] GetTriggerObjects() { return m_base.GetTriggerObjects(); }
        public override void SetTriggerObjects(IEnumerable<IObjectTrigger> triggers) { m_base.SetTriggerObjects(triggers); }
        public override void AddTriggerObject(IObjectTrigger trigger) { m_base.AddTriggerObject(trigger); }
        public override void RemoveTriggerObject(IObjectTrigger trigger) { m_base.RemoveTriggerObject(trigger); }

        #endregion

        #region IObject

        /// <summary>
        /// Object members are called through the base bridge's IObject interface, so fire,
        /// animation, physics and identity all reflect the same underlying object.
        /// </summary>
        public override void SetMaxFire() { ((IObject)m_base).SetMaxFire(); }
        public override void ClearFire() { ((IObject)m_base).ClearFire(); }
        public override bool CanBurn { get { return ((IObject)m_base).CanBurn; } }
        public override bool IsBurning { get { return ((IObject)m_base).IsBurning; } }
        public override int GetTotalAnimationFrames() { return ((IObject)m_base).GetTotalAnimationFrames(); }
        public override int GetAnimationFrame() { return ((IObject)m_base).GetAnimationFrame(); }
        public override void SetAnimationFrame(int frame) { ((IObject)m_base).SetAnimationFrame(frame); }
        public override void SetAnimationFrame(int frame, bool paused) { ((IObject)m_base).SetAnimationFrame(frame, paused); }
        public override void PauseAnimation() { ((IObject)m_base).PauseAnimation(); }
        public override void PlayAnimation() { ((IObject)m_base).PlayAnimation(); }
        public override bool IsAnimationPaused() { return ((IObject)m_base).IsAnimationPaused(); }
        public override void TrackAsMissile(bool value) { ((IObject)m_base).TrackAsMissile(value); }
        public override bool IsMissile { get { return ((IObject)m_base).IsMissile; } }
        public override bool GetStickyFeet() { return ((IObject)m_base).GetStickyFeet(); }
        public override void SetStickyFeet(bool value) { ((IObject)m_base).SetStickyFeet(value); }
        /// <summary>
        /// Position and angle overloads with updateConnectedObjects pass the flag through
        /// unchanged.
        /// </summary>
        public override SFDGameScriptInterface.Vector2 GetWorldPosition() { return ((IObject)m_base).GetWorldPosition(); }
        public override void SetWorldPosition(SFDGameScriptInterface.Vector2 worldPosition) { ((IObject)m_base).SetWorldPosition(worldPosition); }
        public override void SetWorldPosition(SFDGameScriptInterface.Vector2 worldPosition, bool updateConnectedObjects) { ((IObject)m_base).SetWorldPosition(worldPosition, updateConnectedObjects); }
        public override float GetAngle() { return ((IObject)m_base).GetAngle(); }
        public override void SetAngle(float value) { ((IObject)m_base).SetAngle(value); }
        public override void SetAngle(float value, bool updateConnectedObjects) { ((IObject)m_base).SetAngle(value, updateConnectedObjects); }
        public override SFDGameScriptInterface.Area GetAABB() { return ((IObject)m_base).GetAABB(); }
        public override float GetHealth() { return ((IObject)m_base).GetHealth(); }
        public override void SetHealth(float value) { ((IObject)m_base).SetHealth(value); }
        /// <summary>
        /// Checks null first so it still answers true after Dispose has released the base bridge,
        /// which the timer accessors rely on.
        /// </summary>
        public override bool IsRemoved { get { return m_base == null || ((IObject)m_base).IsRemoved; } }
        public override bool RemovalInitiated { get { return ((IObject)m_base).RemovalInitiated; } }
        public override bool DestructionInitiated { get { return ((IObject)m_base).DestructionInitiated; } }
        public override void Remove() { ((IObject)m_base).Remove(); }
        public override void Destroy() { ((IObject)m_base).Destroy(); }
        public override string Name { get { return ((IObject)m_base).Name; } }
        /// <summary>
        /// CustomId and CustomID both read and write the base bridge's single CustomID value.
        /// </summary>
        public override string CustomId { get { return ((IObject)m_base).CustomID; } set { ((IObject)m_base).CustomID = value; } }
        public override string CustomID { get { return ((IObject)m_base).CustomID; } set { ((IObject)m_base).CustomID = value;  } }
        /// <summary>
        /// UniqueId and UniqueID both return the base bridge's UniqueID, so the two always agree.
        /// </summary>
        public override int UniqueId { get { return ((IObject)m_base).UniqueID; } }
        public override int UniqueID { get { return ((IObject)m_base).UniqueID; } }
        /// <summary>
        /// Velocity overloads pass updateConnectedObjects through unchanged, the same as the
        /// position and angle setters.
        /// </summary>
        public override SFDGameScriptInterface.Vector2 GetLinearVelocity() { return ((IObject)m_base).GetLinearVelocity(); }
        public override void SetLinearVelocity(SFDGameScriptInterface.Vector2 value) { ((IObject)m_base).SetLinearVelocity(value); }
        public override void SetLinearVelocity(SFDGameScriptInterface.Vector2 value, bool updateConnectedObjects) { ((IObject)m_base).SetLinearVelocity(value, updateConnectedObjects); }
        public override float GetAngularVelocity() { return ((IObject)m_base).GetAngularVelocity(); }
        public override void SetAngularVelocity(float value) { ((IObject)m_base).SetAngularVelocity(value); }
        public override void SetAngularVelocity(float value, bool updateConnectedObjects) { ((IObject)m_base).SetAngularVelocity(value, updateConnectedObjects); }
        public override float GetMass() { return ((IObject)m_base).GetMass(); }
        public override void SetMass(float mass) { ((IObject)m_base).SetMass(mass); }
        public override SFDGameScriptInterface.BodyType GetBodyType() { return ((IObject)m_base).GetBodyType(); }
        public override void SetBodyType(SFDGameScriptInterface.BodyType type) { ((IObject)m_base).SetBodyType(type); }
        public override SFDGameScriptInterface.SizeableType Sizeable { get { return ((IObject)m_base).Sizeable; } }
        public override SFDGameScriptInterface.Point GetSizeFactor() { return ((IObject)m_base).GetSizeFactor(); }
        public override void SetSizeFactor(SFDGameScriptInterface.Point size) { ((IObject)m_base).SetSizeFactor(size); }

        #endregion
    }
}
