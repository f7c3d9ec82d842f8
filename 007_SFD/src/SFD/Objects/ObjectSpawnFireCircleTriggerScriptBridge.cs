/*
 * Exposes a fire-spawning trigger object to game scripts through the IObjectSpawnFireCircleTrigger
 * members. The fire settings are read and written directly in the trigger's property store under
 * ObjectPropertyID keys: node type, node speed, random speed, node count and ignite radius. Every
 * other member, from enabling and triggering to physics, animation and identity, is passed through
 * to the shared ObjectTriggerBaseScriptBridge. Removal state comes from that shared bridge: once
 * it reports removed or has been cleared, the fire setters do nothing and the fire getters return
 * defaults. Dispose only releases the two references after removal.
 */
using System.Collections.Generic;

using SFDGameScriptInterface;

namespace SFD.Objects
{
    using Area = SFDGameScriptInterface.Area;
    public class ObjectSpawnFireCircleTriggerScriptBridge : IObjectSpawnFireCircleTrigger
    {
        /// <summary>
        /// Trigger whose Properties collection holds the fire settings; only the fire-specific
        /// getters and setters use it, and Dispose sets it to null.
        /// </summary>
        private ObjectTriggerBase m_baseTrigger = null;
        /// <summary>
        /// Shared bridge that carries out every non-fire member; whether it is null or reports
        /// removal decides IsRemoved for this object as well.
        /// </summary>
        private ObjectTriggerBaseScriptBridge m_base = null;

        /// <summary>
        /// Both references are stored as passed, without checks; a null bridge makes IsRemoved true
        /// from the start, so the fire accessors then fall back to their defaults.
        /// </summary>
        public ObjectSpawnFireCircleTriggerScriptBridge(ObjectTriggerBase objectData, ObjectTriggerBaseScriptBridge baseScriptBridge)
        {
            m_baseTrigger = objectData;
            m_base = baseScriptBridge;
        }

        ~ObjectSpawnFireCircleTriggerScriptBridge()
        {
        }

        /// <summary>
        /// Does nothing while the object is still live. Only after removal does it drop the trigger
        /// reference, dispose the shared bridge and clear it, so a second call finds m_base null
        /// and skips the inner Dispose.
        /// </summary>
        public override void Dispose()
        {
            if (this.IsRemoved)
            {
                m_baseTrigger = null;
                if (m_base != null)
                {
                    m_base.Dispose();
                }

                m_base = null;
            }
        }

        /// <summary>
        /// Translates the script-facing enum into the internal fire enum before storing it. For
        /// example, FireNodeType.Flamethrower becomes FireNodeTypeEnum.Flamethrower, and any value
        /// not named in the switch keeps the Default it was initialised with.
        /// </summary>
        public override void SetFireNodeType(FireNodeType fireNodeType)
        {
            if (this.IsRemoved) { return; }
            SFD.Fire.FireNodeTypeEnum internalType = SFD.Fire.FireNodeTypeEnum.Default;
            switch (fireNodeType)
            {
                case FireNodeType.Default:
                    internalType = SFD.Fire.FireNodeTypeEnum.Default;
                    break;
                case FireNodeType.Flamethrower:
                    internalType = SFD.Fire.FireNodeTypeEnum.Flamethrower;
                    break;
            }
            // The property holds the internal enum as a plain int, which GetFireNodeType reads
            // back with an int cast.
            m_baseTrigger.Properties.Get(ObjectPropertyID.ScriptSpawnFireType).Value = (int)internalType;
        }

        /// <summary>
        /// Reverses the mapping done in SetFireNodeType, returning Default if the object is
        /// removed.
        /// </summary>
        public override FireNodeType GetFireNodeType()
        {
            if (this.IsRemoved) { return FireNodeType.Default; }
            // The stored value is unboxed as int and then treated as the internal enum, so it must
            // have been written as an int, as SetFireNodeType does.
            SFD.Fire.FireNodeTypeEnum internalType = (SFD.Fire.FireNodeTypeEnum)((int)m_baseTrigger.Properties.Get(ObjectPropertyID.ScriptSpawnFireType).Value);
            switch (internalType)
            {
                case SFD.Fire.FireNodeTypeEnum.Default:
                    return FireNodeType.Default;
                case SFD.Fire.FireNodeTypeEnum.Flamethrower:
                    return FireNodeType.Flamethrower;
            }
            // Reached for any stored number that matches neither case, so an unknown value reads
            // back as Default rather than failing.
            return FireNodeType.Default;
        }

        /// <summary>
        /// Writes the speed as a float without range checks; after removal the call is ignored.
        /// </summary>
        public override void SetFireNodeSpeed(float speed)
        {
            if (this.IsRemoved) { return; }
            m_baseTrigger.Properties.Get(ObjectPropertyID.ScriptSpawnFireSpeed).Value = speed;
        }

        /// <summary>
        /// Reads the float written by SetFireNodeSpeed, or 0 once the object is removed.
        /// </summary>
        public override float GetFireNodeSpeed()
        {
            if (this.IsRemoved) { return 0; }
            return (float)m_baseTrigger.Properties.Get(ObjectPropertyID.ScriptSpawnFireSpeed).Value;
        }

        /// <summary>
        /// Stored under a separate property from the base speed and likewise taken as given, so
        /// negative or zero values pass through unchanged.
        /// </summary>
        public override void SetRandomFireNodeSpeed(float speed)
        {
            if (this.IsRemoved) { return; }
            m_baseTrigger.Properties.Get(ObjectPropertyID.ScriptSpawnFireRandomSpeed).Value = speed;
        }

        /// <summary>
        /// Returns 0 after removal, the same value a stored zero would give, so callers cannot tell
        /// the two apart from this getter alone.
        /// </summary>
        public override float GetRandomFireNodeSpeed()
        {
            if (this.IsRemoved) { return 0; }
            return (float)m_baseTrigger.Properties.Get(ObjectPropertyID.ScriptSpawnFireRandomSpeed).Value;
        }

        /// <summary>
        /// The count is stored as an int with no clamping; zero or negative counts are kept as they
        /// are.
        /// </summary>
        public override void SetFireNodesToSpawn(int fireNodeCount)
        {
            if (this.IsRemoved) { return; }
            m_baseTrigger.Properties.Get(ObjectPropertyID.ScriptSpawnFireNodesToSpawn).Value = fireNodeCount;
        }

        /// <summary>
        /// Read back with an int cast to match the setter; 0 after removal.
        /// </summary>
        public override int GetFireNodesToSpawn()
        {
            if (this.IsRemoved) { return 0; }
            return (int)m_baseTrigger.Properties.Get(ObjectPropertyID.ScriptSpawnFireNodesToSpawn).Value;
        }

        /// <summary>
        /// Float radius stored unchanged, ignored once removed.
        /// </summary>
        public override void SetIgniteRadius(float igniteRadius)
        {
            if (this.IsRemoved) { return; }
            m_baseTrigger.Properties.Get(ObjectPropertyID.ScriptSpawnFireIgniteRadius).Value = igniteRadius;
        }

        /// <summary>
        /// Returns the stored radius, or 0 after removal.
        /// </summary>
        public override float GetIgniteRadius()
        {
            if (this.IsRemoved) { return 0; }
            return (float)m_baseTrigger.Properties.Get(ObjectPropertyID.ScriptSpawnFireIgniteRadius).Value;
        }

        /// <summary>
        /// This and every member below delegate straight to m_base. Unlike the fire accessors, they
        /// skip the IsRemoved check and need m_base to be non-null.
        /// </summary>
        public override void SetEnabled(bool enabled)
        {
            m_base.SetEnabled(enabled);
        }

        public override bool IsEnabled
        {
            get { return m_base.IsEnabled; }
        }

        /// <summary>
        /// Returns whatever the shared bridge reports for the activation attempt.
        /// </summary>
        public override bool Trigger()
        {
            return m_base.Trigger();
        }

        public override bool ActivateOnStartup
        {
            get { return m_base.ActivateOnStartup; }
        }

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

        public override IObjectTrigger[] GetTriggerObjects()
        {
            return m_base.GetTriggerObjects();
        }

        public override void SetTriggerObjects(IEnumerable<IObjectTrigger> triggers)
        {
            m_base.SetTriggerObjects(triggers);
        }

        public override void AddTriggerObject(IObjectTrigger trigger)
        {
            m_base.AddTriggerObject(trigger);
        }

        public override void RemoveTriggerObject(IObjectTrigger trigger)
        {
            m_base.RemoveTriggerObject(trigger);
        }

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

        public override Vector2 GetWorldPosition()
        {
            return m_base.GetWorldPosition();
        }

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
        /// Tests for null before asking the bridge, so the property still answers true after
        /// Dispose has cleared m_base.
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
        /// CustomId and CustomID below are two names for the same shared CustomID value; setting
        /// either changes both.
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
        /// UniqueId and UniqueID both return the bridge's UniqueID.
        /// </summary>
        public override int UniqueId
        {
            get { return m_base.UniqueID; }
        }

        public override int UniqueID
        {
            get { return m_base.UniqueID; }
        }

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

        public override SizeableType Sizeable
        {
            get { return m_base.Sizeable; }
        }

        public override Point GetSizeFactor()
        {
            return m_base.GetSizeFactor();
        }

        public override void SetSizeFactor(Point size)
        {
            m_base.SetSizeFactor(size);
        }
    }
}
