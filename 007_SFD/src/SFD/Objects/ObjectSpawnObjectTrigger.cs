/*
 * When fired, spawns a map object at the trigger's position, using the id stored in a property. It
 * then runs the script callback with create arguments that carry the spawned object's script
 * bridge, or null if nothing was spawned, and fires the target nodes.
 */
using System;
using SFDGameScriptInterface;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.Objects
{
    public class ObjectSpawnObjectTrigger : ObjectTriggerBase
    {
        public ObjectSpawnObjectTrigger(ObjectDataStartParams startParams)
            : base(startParams)
        {
            this.ScriptBridge = new ObjectSpawnObjectTriggerScriptBridge(this, (ObjectTriggerBaseScriptBridge)this.ScriptBridge);

            this.Use2XTexture();
        }

        public override void SetProperties()
        {
            this.Properties.Add(ObjectPropertyID.ScriptSpawnObjectID, ObjectPropertyID.NONE);

            SetBaseTriggerProperties();
        }

        public string GetSpawnObjectID()
        {
            return (string)this.Properties.Get(ObjectPropertyID.ScriptSpawnObjectID).Value;
        }

        public void SetSpawnObjectID(string value)
        {
            this.Properties.Get(ObjectPropertyID.ScriptSpawnObjectID).Value = value;
        }

        public override bool TriggerNode(BaseObject sender)
        {
            //Make sure that the trigger can be executed
            if (!this.GameWorld.CheckTriggerExecution(this, sender)) return false;

            ObjectData spawnedObject = SpawnObject();

            //Trigger
            CreateTriggerArgs args = new CreateTriggerArgs(ScriptBridge, sender, spawnedObject != null ? spawnedObject.ScriptBridge : null, false);
            if (this.CheckScriptTriggerMethodToRunOK(ScriptBridge, sender, args))
            {
                this.TriggerTargetNodes(ScriptBridge);
            }

            return true;
        }

        public ObjectData SpawnObject()
        {
            string mapObjectID = (string)this.Properties.Get(ObjectPropertyID.ScriptSpawnObjectID).Value;
            // A null, empty or whitespace id spawns nothing and returns null.
            if (!string.IsNullOrWhiteSpace(mapObjectID))
            {
                // The new object takes the trigger's center position, angle, facing and body
                // velocities, and gets the next object id from the world's counter.
                SpawnObjectInformation objectInfo = new SpawnObjectInformation(this.GameWorld.IDCounter.NextObjectData(mapObjectID), this.GetWorldCenterPosition(), this.GetAngle(), this.FaceDirection, this.Body.GetLinearVelocity(), this.Body.GetAngularVelocity());
                Box2D.XNA.Body spawnedObjectBody = this.GameWorld.CreateTile(objectInfo);
                // If no body is created, null is returned; otherwise the object is read from the
                // body's data.
                if (spawnedObjectBody != null)
                {
                    return SFD.BodyData.Read(spawnedObjectBody).Object;
                }
            }

            return null;
        }

        public override void Initialize()
        {
            this.DoDraw = this.GameWorld.EditMode;
        }
    }
}
