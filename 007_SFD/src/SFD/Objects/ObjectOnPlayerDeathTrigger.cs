/*
 * Provides a trigger that, when fired and allowed by the game world, runs its script callback and
 * then fires its target nodes; it adds only the base trigger properties and is drawn only in edit
 * mode.
 */
using SFDGameScriptInterface;
using SFD.Tiles;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.Objects
{
    public class ObjectOnPlayerDeathTrigger : ObjectTriggerBase
    {
        public ObjectOnPlayerDeathTrigger(ObjectDataStartParams startParams)
            : base(startParams)
        {
            this.ScriptBridge = new ObjectOnPlayerDeathTriggerScriptBridge(this, (ObjectTriggerBaseScriptBridge)this.ScriptBridge);

            this.Use2XTexture();
        }

        public override void Initialize()
        {
            this.DoDraw = this.GameWorld.EditMode;
        }

        public override void SetProperties()
        {
            SetBaseTriggerProperties();
        }

        public override bool TriggerNode(SFDGameScriptInterface.BaseObject sender)
        {
            // If the world refuses, false is returned before any script runs.
            if (!this.GameWorld.CheckTriggerExecution(this, sender)) return false;

            if (this.CheckScriptTriggerMethodToRunOK(ScriptBridge, sender))
            {
                this.TriggerTargetNodes(ScriptBridge);
            }

            return true;
        }
    }
}
