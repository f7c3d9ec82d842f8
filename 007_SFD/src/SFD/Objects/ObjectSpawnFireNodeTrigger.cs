/*
 * A trigger that throws one fire node from its position each time it runs outside edit mode, using
 * the type and speeds stored in its properties. After that, or in edit mode, it runs its script
 * method and triggers its target nodes.
 */
using System;
using SFDGameScriptInterface;

namespace SFD.Objects
{
    public class ObjectSpawnFireNodeTrigger : ObjectTriggerBase
    {
        public ObjectSpawnFireNodeTrigger(ObjectDataStartParams startParams)
            : base(startParams)
        {
            this.ScriptBridge = new ObjectSpawnFireNodeTriggerScriptBridge(this, (ObjectTriggerBaseScriptBridge)this.ScriptBridge);
            this.Use2XTexture();
        }

        public override void SetProperties()
        {
            // Only type and speeds are needed here: the node count comes from the caller of
            // SpawnFireNodes.
            this.Properties.Add(ObjectPropertyID.ScriptSpawnFireType, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.ScriptSpawnFireSpeed, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.ScriptSpawnFireRandomSpeed, ObjectPropertyID.NONE);
            this.SetBaseTriggerProperties();
        }

        public override bool TriggerNode(BaseObject sender)
        {
            if (!this.GameWorld.CheckTriggerExecution(this, sender))
            {
                return false;
            }
            if (!this.GameWorld.EditMode)
            {
                // Always one node per trigger; SpawnFireNodes is protected, so derived triggers
                // can pass another count.
                this.SpawnFireNodes(1);
            }
            if (this.CheckScriptTriggerMethodToRunOK(this.ScriptBridge, sender))
            {
                this.TriggerTargetNodes(this.ScriptBridge);
            }
            return true;
        }

        /// <summary>
        /// Throws fire nodes out from the trigger's place, faster by the speed property plus up to the random speed.
        /// </summary>
        protected void SpawnFireNodes(int nodes)
        {
            // Values are read at each call, so edits to the properties apply at the next spawn;
            // the casts require float speeds and an int type.
            float speed = (float)this.Properties.Get(ObjectPropertyID.ScriptSpawnFireSpeed).Value;
            float randomSpeed = (float)this.Properties.Get(ObjectPropertyID.ScriptSpawnFireRandomSpeed).Value;
            SFD.Fire.FireNodeTypeEnum type = (SFD.Fire.FireNodeTypeEnum)(int)this.Properties.Get(ObjectPropertyID.ScriptSpawnFireType).Value;
            // Converts the world position to Box2D coordinates, which is what the fire grid takes.
            this.GameWorld.FireGrid.AddFireNodes(Converter.ConvertWorldToBox2D(this.GetWorldPosition()), speed, randomSpeed, nodes, type);
        }
    }
}
