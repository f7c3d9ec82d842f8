/*
 * A trigger that, outside edit mode, can set fire to what lies within an ignite radius and throw a
 * chosen number of fire nodes from its position. Its five fire properties are read each time it
 * runs, so changes made between runs take effect at the next trigger. After spawning, or in edit
 * mode, it runs its script method and triggers its target nodes.
 */
using System;
using SFDGameScriptInterface;

namespace SFD.Objects
{
    public class ObjectSpawnFireCircleTrigger : ObjectTriggerBase
    {
        public ObjectSpawnFireCircleTrigger(ObjectDataStartParams startParams)
            : base(startParams)
        {
            this.ScriptBridge = new ObjectSpawnFireCircleTriggerScriptBridge(this, (ObjectTriggerBaseScriptBridge)this.ScriptBridge);
            this.Use2XTexture();
        }

        public override void SetProperties()
        {
            // The fire properties are added before the base trigger properties.
            this.Properties.Add(ObjectPropertyID.ScriptSpawnFireType, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.ScriptSpawnFireSpeed, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.ScriptSpawnFireRandomSpeed, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.ScriptSpawnFireNodesToSpawn, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.ScriptSpawnFireIgniteRadius, ObjectPropertyID.NONE);
            this.SetBaseTriggerProperties();
        }

        /// <summary>
        /// Sets what is within the ignite radius on fire and throws a ring of fire nodes out from the trigger's place.
        /// </summary>
        public override bool TriggerNode(BaseObject sender)
        {
            if (!this.GameWorld.CheckTriggerExecution(this, sender))
            {
                return false;
            }
            if (!this.GameWorld.EditMode)
            {
                // The casts require the stored values to be a float for the speeds and radius and
                // an int for the node count.
                float speed = (float)this.Properties.Get(ObjectPropertyID.ScriptSpawnFireSpeed).Value;
                float randomSpeed = (float)this.Properties.Get(ObjectPropertyID.ScriptSpawnFireRandomSpeed).Value;
                int nodes = (int)this.Properties.Get(ObjectPropertyID.ScriptSpawnFireNodesToSpawn).Value;
                float igniteRadius = (float)this.Properties.Get(ObjectPropertyID.ScriptSpawnFireIgniteRadius).Value;
                // The type is stored as an int and cast to the fire grid's node type enum.
                SFD.Fire.FireNodeTypeEnum type = (SFD.Fire.FireNodeTypeEnum)(int)this.Properties.Get(ObjectPropertyID.ScriptSpawnFireType).Value;
                // Each step has its own guard: with radius 0 and nodes 8, nothing is ignited and 8
                // nodes are thrown; with radius 0 and nodes 0, nothing spawns.
                if (igniteRadius > 0f)
                {
                    this.GameWorld.TriggerFireplosion(this.GetWorldPosition(), igniteRadius);
                }
                if (nodes > 0)
                {
                    // The position is converted from world to Box2D coordinates before it goes to
                    // the fire grid.
                    this.GameWorld.FireGrid.AddFireNodes(Converter.ConvertWorldToBox2D(this.GetWorldPosition()), speed, randomSpeed, nodes, type);
                }
            }
            // This runs even when nothing was spawned, so target nodes fire in edit mode too.
            if (this.CheckScriptTriggerMethodToRunOK(this.ScriptBridge, sender))
            {
                this.TriggerTargetNodes(this.ScriptBridge);
            }
            return true;
        }
    }
}
