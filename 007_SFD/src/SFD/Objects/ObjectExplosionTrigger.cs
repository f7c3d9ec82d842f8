/*
 * A trigger that sets off a fixed-damage explosion at its own world position when it runs outside
 * edit mode, then runs its script method and triggers its target nodes.
 */
using System;
using SFDGameScriptInterface;

namespace SFD.Objects
{
    public class ObjectExplosionTrigger : ObjectTriggerBase
    {
        private const float EXPLOSION_DAMAGE = 100f;

        public ObjectExplosionTrigger(ObjectDataStartParams startParams)
            : base(startParams)
        {
            // Wraps the bridge set by the base constructor, so scripts reach this object through
            // the explosion bridge.
            this.ScriptBridge = new ObjectExplosionTriggerScriptBridge(this, (ObjectTriggerBaseScriptBridge)this.ScriptBridge);
            this.Use2XTexture();
        }

        public override void SetProperties()
        {
            this.SetBaseTriggerProperties();
        }

        public override bool TriggerNode(BaseObject sender)
        {
            // When the world refuses execution, nothing happens and the caller gets false.
            if (!this.GameWorld.CheckTriggerExecution(this, sender))
            {
                return false;
            }
            // In edit mode the explosion is skipped, but the script and target nodes still run.
            if (!this.GameWorld.EditMode)
            {
                this.GameWorld.TriggerExplosion(this.GetWorldPosition(), EXPLOSION_DAMAGE);
            }
            if (this.CheckScriptTriggerMethodToRunOK(this.ScriptBridge, sender))
            {
                this.TriggerTargetNodes(this.ScriptBridge);
            }
            return true;
        }
    }
}
