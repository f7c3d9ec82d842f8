/*
 * Spawns a recorded group of objects around a marker that is visible only in the editor, and
 * exposes that marker to scripts. ObjectGroupMarker gets a GroupSpawnInfo through SetGroupInfo.
 * Each SpawnGroup call, from TriggerNode or from the script bridge's Spawn, recreates every
 * recorded member, shifted and turned by how far the marker has moved and rotated since the group
 * was recorded. ObjectGroupMarkerScriptBridge wraps the trigger bridge built by the base
 * constructors. It forwards nearly every member to that bridge and adds only the spawning members.
 * On the server each spawn also queues a group sync record for clients.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Tiles;
using SFDGameScriptInterface;

namespace SFD.Objects
{
    using Area = SFDGameScriptInterface.Area;
    /// <summary>
    /// Script-facing view of a group marker; every member except Spawn and SpawnOnLoad forwards to
    /// m_base, so those calls behave as they do for any trigger object.
    /// </summary>
    public class ObjectGroupMarkerScriptBridge : IObjectGroupMarker
    {
        /// <summary>
        /// Marker whose group Spawn creates; Dispose clears it once the object is removed.
        /// </summary>
        private ObjectGroupMarker m_trigger;
        /// <summary>
        /// Inner trigger bridge that nearly every member forwards to; IsRemoved treats a null value
        /// as removed.
        /// </summary>
        private ObjectTriggerBaseScriptBridge m_base;

        public ObjectGroupMarkerScriptBridge(ObjectGroupMarker objectData, ObjectTriggerBaseScriptBridge baseScriptBridge)
        {
            m_trigger = objectData;
            m_base = baseScriptBridge;
        }

        ~ObjectGroupMarkerScriptBridge()
        {

        }

        /// <summary>
        /// Releases both references only when the object is already removed; on a live object the
        /// call does nothing, and the inner bridge is disposed before its reference is dropped.
        /// </summary>
        public override void Dispose()
        {
            if (this.IsRemoved)
            {
                this.m_trigger = null;
                if (m_base != null)
                {
                    m_base.Dispose();
                }
                m_base = null;
            }
        }

        /// <summary>
        /// Spawns the group again on demand and is ignored once the object is removed; it passes
        /// onLoadStart false, so a call right after an on-load spawn is swallowed, as SpawnGroup
        /// describes.
        /// </summary>
        public override void Spawn()
        {
            if (!this.IsRemoved)
            {                        
                this.m_trigger.SpawnGroup();
            }
        }

        /// <summary>
        /// False once removed, otherwise the marker's ActivateOnStartup, which is always false on a
        /// client.
        /// </summary>
        public override bool SpawnOnLoad
        {
            get { return this.IsRemoved ? false : this.m_trigger.ActivateOnStartup; }
        }

        public override void SetEnabled(bool enabled)
        {
            m_base.SetEnabled(enabled);
        }

        public override bool IsEnabled
        {
            get { return m_base.IsEnabled; }
        }
        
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
        /// True both after Dispose has dropped the inner bridge and when the inner bridge reports
        /// removal, so this check needs no separate null test.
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
                
        [Obsolete("OBSOLETE 19.03.2015: Use CustomID instead.")]
        public override string CustomId
        {
            get { return m_base.CustomID; }
            set { m_base.CustomID = value; }
        }
        
        /// <summary>
        /// The obsolete CustomId above reads and writes this same value through the inner bridge.
        /// </summary>
        public override string CustomID
        {
            get { return m_base.CustomID; }
            set { m_base.CustomID = value; }
        }

        [Obsolete("OBSOLETE 19.03.2015: Use UniqueID instead.")]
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

        public override SFDGameScriptInterface.Point GetSizeFactor()
        {
            return m_base.GetSizeFactor();
        }

        public override void SetSizeFactor(SFDGameScriptInterface.Point size)
        {
            m_base.SetSizeFactor(size);
        }
    }

    /// <summary>
    /// Editor-only trigger that recreates a recorded group of objects relative to its own position,
    /// angle and motion each time it fires.
    /// </summary>
    public class ObjectGroupMarker : ObjectTriggerBase
    {
        /// <summary>
        /// Set by an on-load spawn so that the next ordinary SpawnGroup call clears it and returns
        /// without spawning.
        /// </summary>
        bool m_skipCheckActivateOnStartupObjects = false;
        /// <summary>
        /// Recorded marker and member objects; null until SetGroupInfo is called, and SpawnGroup
        /// does nothing while it is null.
        /// </summary>
        GroupSpawnInfo m_groupInfo = null;
        /// <summary>
        /// The first spawn keeps each member's recorded ObjectID; later spawns draw new IDs, so
        /// each copy gets IDs of its own.
        /// </summary>
        private bool m_isFirstSpawn = true;

        public ObjectGroupMarker(ObjectDataStartParams startParams)
            : base(startParams)
        {
            // The base constructors have already set ScriptBridge to an
            // ObjectTriggerBaseScriptBridge, so the cast holds and the group bridge wraps it.
            // Use2XTexture draws the marker from its double-resolution texture at half scale.
            this.ScriptBridge = new ObjectGroupMarkerScriptBridge(this, (ObjectTriggerBaseScriptBridge)this.ScriptBridge);
            this.Use2XTexture();
        }

        /// <summary>
        /// Replaces the trigger Initialize: the marker is marked editor-only, drawn only in edit
        /// mode, and its body is taken off the world's sync list.
        /// </summary>
        public override void Initialize()
        {
            this.EditorOnly = true;
            this.DoDraw = this.GameWorld.EditMode;
            this.GameWorld.RemoveBodyToSync(this.BodyData);
        }

        /// <summary>
        /// Returns false without acting when the world refuses the execution. Otherwise it spawns
        /// the group first, then runs the script method, and fires the target nodes only if the
        /// script did not mark the call handled.
        /// </summary>
        public override bool TriggerNode(BaseObject sender)
        {
            if (!this.GameWorld.CheckTriggerExecution(this, sender))
            {
                return false;
            }

            this.SpawnGroup();

            if (this.CheckScriptTriggerMethodToRunOK(this.ScriptBridge, sender))
            {
                this.TriggerTargetNodes(this.ScriptBridge);
            }

            return true;
        }

        public override void SetProperties()
        {
            this.SetBaseTriggerProperties();
            // Markers start with activate-on-startup switched on unless the map sets otherwise.
            this.Properties.Get(ObjectPropertyID.ScriptActivateOnStartup).SetInitialValue(true);
        }

        internal void SetGroupInfo(GroupSpawnInfo groupInfo)
        {
            m_groupInfo = groupInfo;
        }

        /// <summary>
        /// Works in three passes: build spawn info for each member, then remap IDs and create the
        /// tiles, then finalize properties. onLoadStart true always spawns and arms the skip flag.
        /// False with the flag set clears it and returns, so of the calls (true, false, false) only
        /// the first and third spawn.
        /// </summary>
        public void SpawnGroup(bool onLoadStart = false)
        {
            if(onLoadStart)
            {
                m_skipCheckActivateOnStartupObjects = true;
            }
            else if (m_skipCheckActivateOnStartupObjects)
            {
                m_skipCheckActivateOnStartupObjects = false;
                return;
            }

            if (m_groupInfo != null)
            {
                Microsoft.Xna.Framework.Vector2 offset = Microsoft.Xna.Framework.Vector2.Zero;
                Microsoft.Xna.Framework.Vector2 newPosition = Microsoft.Xna.Framework.Vector2.Zero;
                float newAngle = 0;

                // Without recorded marker info there is no reference point, and nothing spawns.
                SpawnObjectInformation markerInfo = m_groupInfo.Marker;
                if (markerInfo != null)
                {
                    Dictionary<int, int> objectIdCompressions = new Dictionary<int, int>();
                    List<SpawnObjectInformation> spawnableObjects = new List<SpawnObjectInformation>();

                    foreach (SpawnObjectInformation objectInfo in m_groupInfo.Objects)
                    {
                        // How far the marker has turned since recording. For example, a current
                        // angle of 1.0 rad minus a recorded 0.25 rad gives 0.75 rad, which is also
                        // added to each member's own rotation below.
                        float angleOffset = this.GetAngle() - m_groupInfo.Marker.Rotation;

                        // The member's recorded offset from the marker is rotated by the angle
                        // change and added to the marker's current position. A recorded marker at
                        // (100,50) and member at (110,50) give an offset of (10,0); with no turn
                        // and the marker now at (300,80), the member spawns at (310,80).
                        offset = objectInfo.WorldPosition - markerInfo.WorldPosition;
                        SFDMath.RotatePosition(ref offset, angleOffset, out offset);
                        newPosition = (this.GetWorldPosition() + offset);
                        newAngle = objectInfo.Rotation + angleOffset;

                        int newObjectID = 0;
                        // The recorded ID is used on the first spawn, and a fresh one from the
                        // world's counter on every later spawn.
                        if(m_isFirstSpawn)
                        {
                            newObjectID = objectInfo.ObjectData.ObjectID;
                        }
                        else
                        {
                            newObjectID = this.GameWorld.IDCounter.NextID();
                        }

                        // Each copy is built from the member's map object type and custom ID with
                        // the chosen ID. It then takes the member's colours, layer, group ID and a
                        // copy of its property values.
                        SpawnObjectInformation spawnInfo = new SpawnObjectInformation(GameWorld.CreateObjectData(
                            objectInfo.ObjectData.MapObjectID, 
                            objectInfo.ObjectData.CustomID,
                            newObjectID),
                            newPosition, newAngle, objectInfo.ObjectData.FaceDirection);

                        spawnInfo.Colors = objectInfo.Colors;
                        // Members inherit the marker body's spin and the velocity of the marker
                        // body at each member's new point, so a moving or spinning marker spawns
                        // its group moving with it.
                        spawnInfo.InitialAngularVelocity = this.Body.GetAngularVelocity();
                        spawnInfo.InitialLinearVelocity = this.Body.GetLinearVelocityFromWorldPoint(Converter.WorldToBox2D(newPosition));
                        spawnInfo.Layer = objectInfo.Layer;
                        spawnInfo.GroupID = objectInfo.GroupID;
                        spawnInfo.PropertyValues = objectInfo.CopyPropertyValues();
                        spawnableObjects.Add(spawnInfo);
                        // Maps each recorded ID to its new ID; Dictionary.Add throws if two
                        // members share a recorded ID.
                        objectIdCompressions.Add(objectInfo.ObjectData.ObjectID, newObjectID);
                    }

                    List<ObjectData> arrayedObjects = new List<ObjectData>();
                    foreach (SpawnObjectInformation spawnInfo in spawnableObjects)
                    {
                        // Remapping runs only after the map holds an entry for every member of the
                        // group.
                        spawnInfo.ObjectIDCompression(objectIdCompressions, true);
                        // Creates the tile in the world and reads it back as an ObjectData.
                        ObjectData objectData = ObjectData.Read(this.GameWorld.CreateTile(spawnInfo));
                        arrayedObjects.Add(objectData);
                    }

                    // Properties are finalized only after every member of the group has been
                    // created.
                    foreach (ObjectData data in arrayedObjects)
                    {
                        data.FinalizeProperties();
                    }

                    // Only the server queues a group-spawn sync record, which carries the recorded
                    // marker's group ID.
                    if (this.GameOwner == GameOwnerEnum.Server)
                    {
                        NewObjectData newData = new NewObjectData(NewObjectType.GroupSpawnSync);
                        newData.Write(markerInfo.GroupID);
                        this.GameWorld.NewObjectsCollection.AddNewObject(newData);
                    }

                    // From here on, spawns draw new IDs.
                    m_isFirstSpawn = false;
                }
            }
        }
    }
}
