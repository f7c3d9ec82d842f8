/*
 * Outside edit mode, fires its script callback and target nodes from UpdateObject on each update,
 * passing a null sender. Calls that come with a sender go through the normal argument path.
 */
using Box2D.XNA;
using SFDGameScriptInterface;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.Objects
{
    public class ObjectOnUpdateTrigger : ObjectTriggerBase
    {
        /// <summary>
        /// One argument object reused for every call without a sender. It is built in Initialize
        /// after the script bridge exists.
        /// </summary>
        private SFDGameScriptInterface.TriggerArgs m_nullArgs;

        public ObjectOnUpdateTrigger(ObjectDataStartParams startParams)
            : base(startParams)
        {
            this.ScriptBridge = new ObjectOnUpdateTriggerScriptBridge(this, (ObjectTriggerBaseScriptBridge)this.ScriptBridge);

            this.Use2XTexture();
        }

        public override void Initialize()
        {
            this.DoDraw = this.GameWorld.EditMode;

            // In edit mode updates stay off, so the trigger never fires on its own.
            if (!this.GameWorld.EditMode)
            {
                this.EnableUpdateObject();
            }
            this.m_nullArgs = new TriggerArgs(this.ScriptBridge, (SFDGameScriptInterface.BaseObject)null, false);
        }

        public override void SetProperties()
        {
            SetBaseTriggerProperties();
        }

        public override void UpdateObject(float ms)
        {
            this.TriggerNode(null);
        }

        public override bool TriggerNode(SFDGameScriptInterface.BaseObject sender)
        {
            return TriggerNodeInner(sender);
        }

        private bool TriggerNodeInner(SFDGameScriptInterface.BaseObject sender)
        {
            if (!this.GameWorld.CheckTriggerExecution(this, sender)) return false;

            if (sender == null)
            {
                // Handled is reset before each call, so a value set by the previous script run
                // does not carry into the next one.
                this.m_nullArgs.Handled = false;
                if (this.CheckScriptTriggerMethodToRunOK(ScriptBridge, sender, this.m_nullArgs))
                {
                    this.TriggerTargetNodes(ScriptBridge);
                }
            }
            else
            {
                if (this.CheckScriptTriggerMethodToRunOK(ScriptBridge, sender))
                {
                    this.TriggerTargetNodes(ScriptBridge);
                }
            }

            return true;
        }
    }
}
