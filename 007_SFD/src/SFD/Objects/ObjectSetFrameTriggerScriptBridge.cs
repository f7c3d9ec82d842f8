/*
 * Makes a set-frame trigger usable from game scripts. The trigger's own settings are read and
 * written on the trigger itself: which objects it updates, the frame index it sets, and whether it
 * pauses or plays their animation. All general object and trigger members are forwarded to a
 * shared base bridge. Target objects pass through the script sanitizer utility in both directions.
 * Stored ObjectData lists become script IObject arrays, and incoming script objects are checked
 * against the trigger's game world before being stored under the ScriptSetFrameTargets property.
 * Once the base is gone or removed, the trigger-specific members return defaults or do nothing.
 */
using System.Collections.Generic;
using SFD.Objects;
using SFD.States;
using SFD.Tiles;
using SFDGameScriptInterface;
namespace SFD.Objects {
    using Area = SFDGameScriptInterface.Area;
    public class ObjectSetFrameTriggerScriptBridge : SFDGameScriptInterface.IObjectSetFrameTrigger {
        /// <summary>
        /// The wrapped trigger, which holds the target list, frame index and play/pause setting.
        /// Dispose clears it.
        /// </summary>
        private ObjectSetFrameTrigger m_trigger;

        /// <summary>
        /// The shared bridge for general behaviour. Whether it is null or removed decides IsRemoved
        /// for this wrapper.
        /// </summary>
        private ObjectTriggerBaseScriptBridge m_base;

        public ObjectSetFrameTriggerScriptBridge(ObjectSetFrameTrigger objectData, ObjectTriggerBaseScriptBridge baseScriptBridge) {
            m_trigger = objectData;
            m_base = baseScriptBridge;
        }

        ~ObjectSetFrameTriggerScriptBridge() {}

        /// <summary>
        /// Acts only after removal. It then drops the trigger, and disposes and drops the base
        /// bridge. Repeat calls skip the base because it is already null, and the null base keeps
        /// IsRemoved true afterwards.
        /// </summary>
        public override void Dispose() {
            if (IsRemoved)  {
                m_trigger = null;
                if (m_base != null) {
                    m_base.Dispose();
                }
                m_base = null;
            }
        }

        /// <summary>
        /// A removed object yields a fresh empty array rather than null, so scripts can loop over
        /// the result without a null check. Otherwise the ObjectData entries stored under
        /// ScriptSetFrameTargets are converted into script objects.
        /// </summary>
        public override IObject[] GetObjectsToUpdate() {
            if (IsRemoved)  {
                return new IObject[0];
            }
            List<ObjectData> objects = m_trigger.GetObjectsFromProperty(ObjectPropertyID.ScriptSetFrameTargets);
            return ScriptSanitazierUtil.ObjectToIObject(objects);
        }

        public override void SetObjectsToUpdate(IEnumerable<IObject> objectsToUpdate) {
            if (IsRemoved)  {
                return;
            }
            // The list the helper builds from the script objects and the trigger's game world is
            // handed to SetObjectsToProperty. It uses the same property ID that GetObjectsToUpdate
            // reads, so getter and setter work on one target list.
            List<ObjectData> objects = ScriptSanitazierUtil.GetValidObjectsOfTypeFromScript<ObjectData>(objectsToUpdate, m_trigger.GameWorld);
            m_trigger.SetObjectsToProperty(objects, ObjectPropertyID.ScriptSetFrameTargets);
        }

        public override void AddObjectToUpdate(IObject objectToUpdate) {
            if (IsRemoved)  {
                return;
            }
            ObjectData obj;
            // Only an object that passes the check and resolves to ObjectData is added. When the
            // check fails, the call quietly does nothing.
            if (ScriptSanitazierUtil.CheckValidObjectOfTypeFromScript<ObjectData>(objectToUpdate, m_trigger.GameWorld, out obj)) {
                m_trigger.AddObjectToProperty(obj, ObjectPropertyID.ScriptSetFrameTargets);
            }
        }

        public override void RemoveObjectToUpdate(IObject objectToUpdate) {
            if (IsRemoved)  {
                return;
            }
            ObjectData obj;
            // Uses the same check as AddObjectToUpdate, so an object that fails it leaves the
            // target list untouched.
            if (ScriptSanitazierUtil.CheckValidObjectOfTypeFromScript<ObjectData>(objectToUpdate, m_trigger.GameWorld, out obj)) {
                m_trigger.RemoveObjectFromProperty(obj, ObjectPropertyID.ScriptSetFrameTargets);
            }
        }

        /// <summary>
        /// A removed object reports frame 0 instead of reading the cleared trigger.
        /// </summary>
        public override int GetNewFrameIndex() {
            if (IsRemoved)  {
                return 0;
            }
            return m_trigger.GetNewFrameIndex();
        }

        public override void SetNewFrameIndex(int frameIndex) {
            if (IsRemoved)  {
                return;
            }
            m_trigger.SetNewFrameIndex(frameIndex);
        }

        /// <summary>
        /// Translates the trigger's own enum into the scripting enum case by case rather than by
        /// casting, so the two enums need not share numeric values. A removed object gives
        /// Unchanged, and so does any value outside the three known cases.
        /// </summary>
        public override SetFrameTriggerPlayPauseAction GetPlayPauseAction() {
            if (IsRemoved)  {
                return SetFrameTriggerPlayPauseAction.Unchanged;
            }
            var action = m_trigger.GetPausePlayAction();
            switch (action) {
                case ObjectSetFrameTrigger.PausePlayAction.Unchanged:
                    return SetFrameTriggerPlayPauseAction.Unchanged;
                case ObjectSetFrameTrigger.PausePlayAction.Pause:
                    return SetFrameTriggerPlayPauseAction.Pause;
                case ObjectSetFrameTrigger.PausePlayAction.Play:
                    return SetFrameTriggerPlayPauseAction.Play;
            }
            return SetFrameTriggerPlayPauseAction.Unchanged;
        }

        public override void SetPlayPauseAction(SetFrameTriggerPlayPauseAction playPauseAction) {
            if (IsRemoved)  {
                return;
            }
            var action = playPauseAction;
            // Mirrors the mapping in GetPlayPauseAction. A value matching none of the three cases
            // falls through the switch, so the stored action stays as it was.
            switch (action) {
                case SetFrameTriggerPlayPauseAction.Unchanged:
                    m_trigger.SetPausePlayAction(ObjectSetFrameTrigger.PausePlayAction.Unchanged);
                    break;
                case SetFrameTriggerPlayPauseAction.Pause:
                    m_trigger.SetPausePlayAction(ObjectSetFrameTrigger.PausePlayAction.Pause);
                    break;
                case SetFrameTriggerPlayPauseAction.Play:
                    m_trigger.SetPausePlayAction(ObjectSetFrameTrigger.PausePlayAction.Play);
                    break;
            }
        }

        /// <summary>
        /// From here on, each member forwards straight to the base bridge with the same arguments
        /// and result, with no removed check of its own.
        /// </summary>
        public override void SetEnabled(bool enabled) {
            m_base.SetEnabled(enabled);
        }

        public override bool IsEnabled {
            get { return m_base.IsEnabled; }
        }

        public override bool Trigger() {
            return m_base.Trigger();
        }

        public override bool ActivateOnStartup {
            get { return m_base.ActivateOnStartup; }
        }

        public override void SetActivateOnStartup(bool value) {
            m_base.SetActivateOnStartup(value);
        }

        public override string GetScriptMethod() {
            return m_base.GetScriptMethod();
        }

        public override void SetScriptMethod(string method) {
            m_base.SetScriptMethod(method);
        }

        public override IObjectTrigger[] GetTriggerObjects() {
            return m_base.GetTriggerObjects();
        }

        public override void SetTriggerObjects(IEnumerable<IObjectTrigger> triggers) {
            m_base.SetTriggerObjects(triggers);
        }

        public override void AddTriggerObject(IObjectTrigger trigger) {
            m_base.AddTriggerObject(trigger);
        }

        public override void RemoveTriggerObject(IObjectTrigger trigger) {
            m_base.RemoveTriggerObject(trigger);
        }

        public override void SetMaxFire() {
            m_base.SetMaxFire();
        }

        public override void ClearFire() {
            m_base.ClearFire();
        }

        public override bool CanBurn {
            get { return m_base.CanBurn; }
        }

        public override bool IsBurning {
            get { return m_base.IsBurning; }
        }

        public override int GetTotalAnimationFrames() {
            return m_base.GetTotalAnimationFrames();
        }

        public override int GetAnimationFrame() {
            return m_base.GetAnimationFrame();
        }

        public override void SetAnimationFrame(int frame) {
            m_base.SetAnimationFrame(frame);
        }

        public override void SetAnimationFrame(int frame, bool paused) {
            m_base.SetAnimationFrame(frame, paused);
        }

        public override void PauseAnimation() {
            m_base.PauseAnimation();
        }

        public override void PlayAnimation() {
            m_base.PlayAnimation();
        }

        public override bool IsAnimationPaused() {
            return m_base.IsAnimationPaused();
        }

        public override void TrackAsMissile(bool value) {
            m_base.TrackAsMissile(value);
        }

        public override bool IsMissile {
            get { return m_base.IsMissile; }
        }

        public override bool GetStickyFeet() {
            return m_base.GetStickyFeet();
        }

        public override void SetStickyFeet(bool value) {
            m_base.SetStickyFeet(value);
        }

        /// <summary>
        /// Vector2, Point, BodyType and SizeableType here are the scripting interface's types. This
        /// file imports no XNA namespace, and Area is aliased to the scripting type above.
        /// </summary>
        public override Vector2 GetWorldPosition() {
            return m_base.GetWorldPosition();
        }

        public override void SetWorldPosition(Vector2 worldPosition) {
            m_base.SetWorldPosition(worldPosition);
        }

        public override void SetWorldPosition(Vector2 worldPosition, bool updateConnectedObjects) {
            m_base.SetWorldPosition(worldPosition, updateConnectedObjects);
        }

        public override float GetAngle() {
            return m_base.GetAngle();
        }

        public override void SetAngle(float value) {
            m_base.SetAngle(value);
        }

        public override void SetAngle(float value, bool updateConnectedObjects) {
            m_base.SetAngle(value, updateConnectedObjects);
        }

        public override Area GetAABB() {
            return m_base.GetAABB();
        }

        public override float GetHealth() {
            return m_base.GetHealth();
        }

        public override void SetHealth(float value) {
            m_base.SetHealth(value);
        }

        /// <summary>
        /// True when the base reference is null, as Dispose leaves it, or when the base reports
        /// removal. Every guarded trigger-specific member above depends on this.
        /// </summary>
        public override bool IsRemoved {
            get { return m_base == null || m_base.IsRemoved; }
        }

        public override bool RemovalInitiated {
            get { return m_base.RemovalInitiated; }
        }

        public override bool DestructionInitiated {
            get { return m_base.DestructionInitiated; }
        }

        public override void Remove() {
            m_base.Remove();
        }

        public override void Destroy() {
            m_base.Destroy();
        }

        public override string Name {
            get { return m_base.Name; }
        }

        /// <summary>
        /// This alternate spelling routes through CustomID, so both names share the value stored on
        /// the base bridge.
        /// </summary>
        public override string CustomId {
            get {
                return CustomID;
            }
            set {
                CustomID = value;
            }
        }

        public override string CustomID {
            get { return m_base.CustomID; }
            set { m_base.CustomID = value; }
        }

        /// <summary>
        /// Both spellings read the base bridge's UniqueID, so they always return the same number.
        /// </summary>
        public override int UniqueId {
            get { return m_base.UniqueID; }
        }

        public override int UniqueID {
            get { return m_base.UniqueID; }
        }

        public override Vector2 GetLinearVelocity() {
            return m_base.GetLinearVelocity();
        }

        public override void SetLinearVelocity(Vector2 value) {
            m_base.SetLinearVelocity(value);
        }

        public override void SetLinearVelocity(Vector2 value, bool updateConnectedObjects) {
            m_base.SetLinearVelocity(value, updateConnectedObjects);
        }

        public override float GetAngularVelocity() {
            return m_base.GetAngularVelocity();
        }

        public override void SetAngularVelocity(float value) {
            m_base.SetAngularVelocity(value);
        }

        public override void SetAngularVelocity(float value, bool updateConnectedObjects) {
            m_base.SetAngularVelocity(value, updateConnectedObjects);
        }

        public override float GetMass() {
            return m_base.GetMass();
        }

        public override void SetMass(float mass) {
            m_base.SetMass(mass);
        }

        public override BodyType GetBodyType() {
            return m_base.GetBodyType();
        }

        public override void SetBodyType(BodyType type) {
            m_base.SetBodyType(type);
        }

        public override SizeableType Sizeable {
            get { return m_base.Sizeable; }
        }

        public override Point GetSizeFactor() {
            return m_base.GetSizeFactor();
        }

        public override void SetSizeFactor(Point size) {
            m_base.SetSizeFactor(size);
        }
    }
}
