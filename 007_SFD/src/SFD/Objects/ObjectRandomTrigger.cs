/*
 * Fires one target chosen at random from its ScriptRandomTargets list, then acts like an ordinary
 * trigger. It runs its script method and, unless the script handled the call, fires its regular
 * targets. In the editor it draws yellow arrows to the random targets on top of the regular target
 * arrows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Tiles;
using SFD.Parser;
using SFDGameScriptInterface;

namespace SFD.Objects
{
    public class ObjectRandomTrigger : ObjectTriggerBase
    {
        public ObjectRandomTrigger(ObjectDataStartParams startParams)
            : base(startParams)
        {
            this.ScriptBridge = new ObjectRandomTriggerScriptBridge(this, (ObjectTriggerBaseScriptBridge)this.ScriptBridge);

            this.Use2XTexture();
        }

        public override void SetProperties()
        {
            // The random-target list is added before the shared trigger properties.
            this.Properties.Add(ObjectPropertyID.ScriptRandomTargets, ObjectPropertyID.NONE);

            this.SetBaseTriggerProperties();
        }

        public override bool TriggerNode(BaseObject sender)
        {
            if (!this.GameWorld.CheckTriggerExecution(this, sender))
            {
                return false;
            }

            List<ObjectTriggerBase> targetNodes = this.GetTriggerTargetNodes(ObjectPropertyID.ScriptRandomTargets);

            if(targetNodes.Count > 0)
            {
                // Next's upper bound is exclusive, so with three targets the index is 0, 1 or 2,
                // each equally likely; with no targets this step is skipped.
                int randomIndex = Constants.RANDOM.Next(0, targetNodes.Count);

                // The chosen target receives this trigger's script bridge as its sender.
                targetNodes[randomIndex].TriggerNode(this.ScriptBridge);
            }

            if (this.CheckScriptTriggerMethodToRunOK(this.ScriptBridge, sender))
            {
                this.TriggerTargetNodes(this.ScriptBridge);
            }

            return true;
        }

        public override void Initialize()
        {
            this.DoDraw = this.GameWorld.EditMode;
        }

        internal override void EditDrawExtraData(SpriteBatch spriteBatch)
        {
            List<ObjectTriggerBase> targetNodes = this.GetTriggerTargetNodes(ObjectPropertyID.ScriptRandomTargets);
            for (int i = 0; i < targetNodes.Count; i++)
            {
                this.GameWorld.DrawEditArrowLine(spriteBatch, this, targetNodes[i], Microsoft.Xna.Framework.Color.Yellow, 1.5f, 3.0f);
                this.GameWorld.EditHighlightObjectsOnce.Add(targetNodes[i]);
            }

            // The base call draws the regular target arrows as well.
            base.EditDrawExtraData(spriteBatch);
        }
    }
}
