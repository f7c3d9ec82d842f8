/*
 * Exposes an activate-type trigger object to game scripts by pairing the trigger's own object data
 * with a shared trigger-base script bridge. The highlight-object accessors read and write a
 * property on m_trigger. Every other script member is passed unchanged to m_base, so fire,
 * animation, physics, identity and trigger-link behaviour all live in that base bridge. Removal
 * state belongs to m_base: IsRemoved turns true once the base reports removal or has been
 * released, and Dispose tears down both references only after that point.
 */
namespace SFD.Objects
{
    using System.Collections.Generic;

    public class ObjectActivateTriggerScriptBridge : SFDGameScriptInterface.IObjectActivateTrigger
    {
        /// <summary>
        /// Object data of the trigger. Here it is used only for the highlight property and to reach
        /// its game world when resolving script objects. Dispose clears it.
        /// </summary>
        private ObjectTriggerBase m_trigger;
        /// <summary>
        /// Shared bridge that carries all behaviour common to triggers. IsRemoved treats its null
        /// state as the disposed marker.
        /// </summary>
        private ObjectTriggerBaseScriptBridge m_base;

        public ObjectActivateTriggerScriptBridge(ObjectTriggerBase objectData, ObjectTriggerBaseScriptBridge baseScriptBridge)
        {
            m_trigger = objectData;
            m_base = baseScriptBridge;
        }

        ~ObjectActivateTriggerScriptBridge()
        {
        }

        /// <summary>
        /// Does nothing while the object is still live, so an early call cannot detach the bridge
        /// from a running trigger. Once removed, it drops m_trigger, then disposes and releases
        /// m_base. Because m_base is then null, IsRemoved keeps returning true, and a repeated call
        /// only reassigns nulls since the null-conditional call skips the base.
        /// </summary>
        public override void Dispose()
        {
            if (IsRemoved)
            {
                m_trigger = null;
                m_base?.Dispose();
                m_base = null;
            }
        }

        /// <summary>
        /// Returns null both for a removed trigger and when no object is stored in the highlight
        /// property. Otherwise it hands back the stored object's script bridge rather than the
        /// internal ObjectData.
        /// </summary>
        public override SFDGameScriptInterface.IObject GetHighlightObject()
        {
            if (IsRemoved) return null;
            ObjectData obj = m_trigger.GetObjectFromProperty(ObjectPropertyID.ScriptButtonHighlightObject);
            return obj?.ScriptBridge;
        }

        public override void SetHighlightObject(SFDGameScriptInterface.IObject targetObject)
        {
            if (IsRemoved) return;
            // The script-supplied object is resolved against this trigger's game world before
            // storing. What gets written is the resolver's result for that world, not the script
            // object itself.
            ObjectData obj = ScriptSanitazierUtil.GetValidObjectOfTypeFromScript<ObjectData>(targetObject, m_trigger.GameWorld);
            m_trigger.SetObjectToProperty(obj, ObjectPropertyID.ScriptButtonHighlightObject);
        }

        /// <summary>
        /// Each member from here on passes straight to m_base with no IsRemoved check of its own,
        /// so it relies on m_base still being assigned.
        /// </summary>
        public override void SetEnabled(bool enabled) => m_base.SetEnabled(enabled);
        public override bool IsEnabled => m_base.IsEnabled;
        public override bool Trigger() => m_base.Trigger();
        public override bool ActivateOnStartup => m_base.ActivateOnStartup;
        public override void SetActivateOnStartup(bool value) => m_base.SetActivateOnStartup(value);
        public override string GetScriptMethod() => m_base.GetScriptMethod();
        public override void SetScriptMethod(string method) => m_base.SetScriptMethod(method);
        public override SFDGameScriptInterface.IObjectTrigger[] GetTriggerObjects() => m_base.GetTriggerObjects();
        public override void SetTriggerObjects(System.Collections.Generic.IEnumerable<SFDGameScriptInterface.IObjectTrigger> triggers) => m_base.SetTriggerObjects(triggers);
        public override void AddTriggerObject(SFDGameScriptInterface.IObjectTrigger trigger) => m_base.AddTriggerObject(trigger);
        public override void RemoveTriggerObject(SFDGameScriptInterface.IObjectTrigger trigger) => m_base.RemoveTriggerObject(trigger);
        public override void SetMaxFire() => m_base.SetMaxFire();
        public override void ClearFire() => m_base.ClearFire();
        public override bool CanBurn => m_base.CanBurn;
        public override bool IsBurning => m_base.IsBurning;
        public override int GetTotalAnimationFrames() => m_base.GetTotalAnimationFrames();
        public override int GetAnimationFrame() => m_base.GetAnimationFrame();
        public override void SetAnimationFrame(int frame) => m_base.SetAnimationFrame(frame);
        public override void SetAnimationFrame(int frame, bool paused) => m_base.SetAnimationFrame(frame, paused);
        public override void PauseAnimation() => m_base.PauseAnimation();
        public override void PlayAnimation() => m_base.PlayAnimation();
        public override bool IsAnimationPaused() => m_base.IsAnimationPaused();
        public override void TrackAsMissile(bool value) => m_base.TrackAsMissile(value);
        public override bool IsMissile => m_base.IsMissile;
        public override bool GetStickyFeet() => m_base.GetStickyFeet();
        public override void SetStickyFeet(bool value) => m_base.SetStickyFeet(value);
        public override SFDGameScriptInterface.Vector2 GetWorldPosition() => m_base.GetWorldPosition();
        public override void SetWorldPosition(SFDGameScriptInterface.Vector2 worldPosition) => m_base.SetWorldPosition(worldPosition);
        public override void SetWorldPosition(SFDGameScriptInterface.Vector2 worldPosition, bool updateConnectedObjects) => m_base.SetWorldPosition(worldPosition, updateConnectedObjects);
        public override float GetAngle() => m_base.GetAngle();
        public override void SetAngle(float value) => m_base.SetAngle(value);
        public override void SetAngle(float value, bool updateConnectedObjects) => m_base.SetAngle(value, updateConnectedObjects);
        public override SFDGameScriptInterface.Area GetAABB() => m_base.GetAABB();
        public override float GetHealth() => m_base.GetHealth();
        public override void SetHealth(float value) => m_base.SetHealth(value);
        /// <summary>
        /// True when Dispose has released the base bridge (m_base null) or the base reports removal
        /// itself. The null test comes first, so this property still answers after disposal.
        /// </summary>
        public override bool IsRemoved => m_base == null || m_base.IsRemoved;
        public override bool RemovalInitiated => m_base.RemovalInitiated;
        public override bool DestructionInitiated => m_base.DestructionInitiated;
        public override void Remove() => m_base.Remove();
        public override void Destroy() => m_base.Destroy();
        public override string Name => m_base.Name;
        /// <summary>
        /// CustomID and CustomId are two spellings of one value, both read and written through
        /// m_base.CustomID. UniqueID and UniqueId below likewise share m_base.UniqueID.
        /// </summary>
        public override string CustomID { get => m_base.CustomID; set => m_base.CustomID = value; }
        public override string CustomId { get => m_base.CustomID; set => m_base.CustomID = value; }
        public override int UniqueID => m_base.UniqueID;
        public override int UniqueId => m_base.UniqueID;
        public override SFDGameScriptInterface.Vector2 GetLinearVelocity() => m_base.GetLinearVelocity();
        public override void SetLinearVelocity(SFDGameScriptInterface.Vector2 value) => m_base.SetLinearVelocity(value);
        public override void SetLinearVelocity(SFDGameScriptInterface.Vector2 value, bool updateConnectedObjects) => m_base.SetLinearVelocity(value, updateConnectedObjects);
        public override float GetAngularVelocity() => m_base.GetAngularVelocity();
        public override void SetAngularVelocity(float value) => m_base.SetAngularVelocity(value);
        public override void SetAngularVelocity(float value, bool updateConnectedObjects) => m_base.SetAngularVelocity(value, updateConnectedObjects);
        public override float GetMass() => m_base.GetMass();
        public override void SetMass(float mass) => m_base.SetMass(mass);
        public override SFDGameScriptInterface.BodyType GetBodyType() => m_base.GetBodyType();
        public override void SetBodyType(SFDGameScriptInterface.BodyType type) => m_base.SetBodyType(type);
        public override SFDGameScriptInterface.SizeableType Sizeable => m_base.Sizeable;
        public override SFDGameScriptInterface.Point GetSizeFactor() => m_base.GetSizeFactor();
        public override void SetSizeFactor(SFDGameScriptInterface.Point size) => m_base.SetSizeFactor(size);
    }
}
