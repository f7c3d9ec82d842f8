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
    public class ObjectEnableTrigger : ObjectTriggerBase
    {
        public ObjectEnableTrigger(ObjectDataStartParams startParams) : base(startParams)
        {
            // The base constructor has already set ScriptBridge, and the cast assumes it is an
            // ObjectTriggerBaseScriptBridge. The new bridge wraps it, so this must run after base
            // construction.
            ScriptBridge = new ObjectEnableTriggerScriptBridge(this, (ObjectTriggerBaseScriptBridge)ScriptBridge);
            Use2XTexture();
        }

        /// <summary>
        /// Initializes the properties for the enable trigger
        /// </summary>
        public override void SetProperties()
        {
            // The target list starts out empty.
            this.Properties.Add(ObjectPropertyID.ScriptEnableTriggerTargets, ObjectPropertyID.NONE);
            base.SetBaseTriggerProperties();
        }

        
        /// <summary>
        /// Triggers the object
        /// </summary>
        /// <param name="sender">The object that sended this message to the node</param>
        /// <returns>Returns true if the node could be triggered, otherwise false</returns>
        public override bool TriggerNode(SFDGameScriptInterface.BaseObject sender)
        {
            // When the world rejects this execution, the method returns false without enabling
            // targets, running the script method or firing chained targets.
            if (!this.GameWorld.CheckTriggerExecution(this, sender))
            {
                return false;
            }
            List<ObjectTriggerBase> targets = GetTriggerTargetNodes(ObjectPropertyID.ScriptEnableTriggerTargets);
            for (int i = 0; i < targets.Count; i++)
            {
                // Disposed targets can remain in the list, so they are skipped rather than
                // enabled.
                if (!targets[i].IsDisposed)
                {
                    targets[i].SetEnabled(true);
                }
            }
            // Targets are enabled before the script method and chained targets run, so those
            // already see them enabled.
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
            // The trigger is only visible in edit mode.
            this.DoDraw = this.GameWorld.EditMode;
        }

        /// <summary>
        /// Draws extra texture objects in edit mode on top of the objects
        /// </summary>
        /// <param name="spriteBatch">The SpriteBatch used to draw the extra textures</param>
        internal override void EditDrawExtraData(SpriteBatch spriteBatch)
        {
            List<ObjectTriggerBase> targets = GetTriggerTargetNodes(ObjectPropertyID.ScriptEnableTriggerTargets);
            for (int i = 0; i < targets.Count; i++)
            {
                this.GameWorld.DrawEditArrowLine(spriteBatch, this, targets[i], Microsoft.Xna.Framework.Color.Green, 1.5f, 3f);
                this.GameWorld.EditHighlightObjectsOnce.Add(targets[i]);
            }
            base.EditDrawExtraData(spriteBatch);
        }
    }
}
