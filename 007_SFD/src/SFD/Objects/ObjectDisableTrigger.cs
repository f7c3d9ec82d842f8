using System.Collections.Generic;
using System.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Color = Microsoft.Xna.Framework.Color;
using SFD.Effects;
using SFDGameScriptInterface;
using Box2D.XNA;
using Microsoft.Xna.Framework.Media;

namespace SFD.Objects
{
    public class ObjectDisableTrigger : ObjectTriggerBase
    {
        public ObjectDisableTrigger(ObjectDataStartParams startParams)
            : base(startParams)
        {
            // The bridge made by the base constructor is wrapped rather than replaced. The new
            // bridge forwards all generic trigger and object calls to it, so this must run after
            // base construction.
            ScriptBridge = new ObjectDisableTriggerScriptBridge(this, (ObjectTriggerBaseScriptBridge)ScriptBridge);
            Use2XTexture();
        }

        /// <summary>
        /// Initializes the properties for the disable trigger
        /// </summary>
        public override void SetProperties()
        {
            this.Properties.Add(ObjectPropertyID.ScriptDisableTriggerTargets, ObjectPropertyID.NONE);
            base.SetBaseTriggerProperties();
        }

        /// <summary>
        /// Triggers the object
        /// </summary>
        /// <param name="sender">The object that sended this message to the node</param>
        /// <returns>Returns true if the node could be triggered, otherwise false</returns>
        public override bool TriggerNode(SFDGameScriptInterface.BaseObject sender)
        {
            // If the world refuses the execution, no target is disabled and neither the script
            // method nor the chained targets run.
            if (!this.GameWorld.CheckTriggerExecution(this, sender))
            {
                return false;
            }
            List<ObjectTriggerBase> targets = GetTriggerTargetNodes(ObjectPropertyID.ScriptDisableTriggerTargets);
            for (int i = 0; i < targets.Count; i++)
            {
                // The target list can still hold disposed triggers, so those are skipped.
                if (!targets[i].IsDisposed)
                {
                    targets[i].SetEnabled(false);
                }
            }
            // Targets are disabled before the script method and the chained targets run, so both
            // already see them disabled.
            if (CheckScriptTriggerMethodToRunOK(ScriptBridge, sender))
            {
                TriggerTargetNodes(ScriptBridge);
            }
            return true;
        }

        /// <summary>
        /// Initializes the object for a new game session
        /// </summary>
        public override void Initialize()
        {
            // The trigger is drawn only in the editor.
            this.DoDraw = this.GameWorld.EditMode;
        }


        /// <summary>
        /// Draws extra texture objects in edit mode on top of the objects
        /// </summary>
        /// <param name="spriteBatch">The SpriteBatch used to draw the extra textures</param>
        internal override void EditDrawExtraData(SpriteBatch spriteBatch)
        {
            List<ObjectTriggerBase> targets = GetTriggerTargetNodes(ObjectPropertyID.ScriptDisableTriggerTargets);
            for (int i = 0; i < targets.Count; i++)
            {
                this.GameWorld.DrawEditArrowLine(spriteBatch, this, targets[i], Microsoft.Xna.Framework.Color.Red, 1.5f, 3f);
                this.GameWorld.EditHighlightObjectsOnce.Add(targets[i]);
            }
            base.EditDrawExtraData(spriteBatch);

        }
    }
}
