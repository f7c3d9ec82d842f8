/*
 * A trigger that is drawn only in edit mode and, when activated, fires its target nodes if the
 * script method check passes. The script bridge built by the base class is wrapped in a
 * script-trigger bridge, and that bridge is what gets passed to the check and to the target
 * triggering.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Effects;

namespace SFD.Objects
{
    public class ObjectScriptTrigger : ObjectTriggerBase
    {
        public ObjectScriptTrigger(ObjectDataStartParams startParams):base(startParams)
        {
            this.ScriptBridge = new ObjectScriptTriggerScriptBridge(this, (ObjectTriggerBaseScriptBridge)this.ScriptBridge);
            this.Use2XTexture();
        }

        public override void SetProperties()
        {
            this.SetBaseTriggerProperties();
        }

        public override bool TriggerNode(SFDGameScriptInterface.BaseObject sender)
        {
            if (this.GameWorld.CheckTriggerExecution(this, sender))
            {
                if (this.CheckScriptTriggerMethodToRunOK(this.ScriptBridge, sender))
                {
                    this.TriggerTargetNodes(this.ScriptBridge);
                }

                // A return of true only means the world allowed the execution; it is returned even
                // when the script check failed and no target fired.
                return true;
            }

            return false;
        }
        public override void Initialize()
        {
            this.DoDraw = this.GameWorld.EditMode;
        }
    }
}
