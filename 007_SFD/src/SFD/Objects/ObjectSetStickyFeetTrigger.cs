/*
 * This trigger node, when fired, sets one configured sticky-feet value on every listed target
 * object that is not disposed. It then passes the activation on to its own chained triggers if the
 * script-method check allows. Its two properties hold the target list and the value. In edit mode
 * it draws arrows to its targets and highlights them.
 */
using System.Collections.Generic;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD;
using SFDGameScriptInterface;

namespace SFD.Objects
{
    public class ObjectSetStickyFeetTrigger : ObjectTriggerBase
    {
        public ObjectSetStickyFeetTrigger(ObjectDataStartParams startParams) : base(startParams)
        {
            // The base constructor creates a generic trigger bridge, and this wraps it in the
            // sticky-feet bridge. The cast requires the existing bridge to be an
            // ObjectTriggerBaseScriptBridge.
            ScriptBridge = new ObjectSetStickyFeetTriggerScriptBridge(this, (ObjectTriggerBaseScriptBridge)ScriptBridge);
            Use2XTexture();
        }

        public override void SetProperties()
        {
            // The target list and the value are registered before the shared trigger properties
            // that SetBaseTriggerProperties adds.
            Properties.Add(ObjectPropertyID.ScriptSetStickyFeetTargets, ObjectPropertyID.NONE);
            Properties.Add(ObjectPropertyID.ScriptSetStickyFeetValue, ObjectPropertyID.NONE);
            SetBaseTriggerProperties();
        }

        public bool GetStickyFeetUpdateValue()
        {
            return (bool)Properties.Get(ObjectPropertyID.ScriptSetStickyFeetValue).Value;
        }

        public void SetStickyFeetUpdateValue(bool value)
        {
            Properties.Get(ObjectPropertyID.ScriptSetStickyFeetValue).Value = value;
        }

        public override bool TriggerNode(BaseObject sender)
        {
            // When the world refuses this execution, nothing is changed and false is returned.
            if (!GameWorld.CheckTriggerExecution(this, sender))
            {
                return false;
            }

            bool stickyFeetValue = (bool)Properties.Get(ObjectPropertyID.ScriptSetStickyFeetValue).Value;
            List<ObjectData> targetNodes = GetTargetNodes(ObjectPropertyID.ScriptSetStickyFeetTargets);
            for (int i = 0; i < targetNodes.Count; i++)
            {
                // Disposed targets are skipped but stay in the list.
                if(!targetNodes[i].IsDisposed)
                {
                    targetNodes[i].SetStickyFeet(stickyFeetValue);
                }
            }

            // The chain continues only when the script-method check passes, with the script bridge
            // as sender. The sticky-feet change is applied either way, and true is returned in
            // both cases.
            if (CheckScriptTriggerMethodToRunOK((BaseObject)ScriptBridge, sender))
            {
                TriggerTargetNodes((BaseObject)ScriptBridge);
            }
            return true;
        }

        public override void Initialize()
        {
            // The node is drawn only in edit mode.
            DoDraw = GameWorld.EditMode;
        }

        internal override void EditDrawExtraData(SpriteBatch spriteBatch)
        {
            List<ObjectData> targetNodes = GetTargetNodes(ObjectPropertyID.ScriptSetStickyFeetTargets);
            for (int i = 0; i < targetNodes.Count; i++)
            {
                // Each target gets a white arrow line from this node and is added to the highlight
                // set.
                GameWorld.DrawEditArrowLine(spriteBatch, this, targetNodes[i], Microsoft.Xna.Framework.Color.White, 1.5f, 3.0f);
                GameWorld.EditHighlightObjectsOnce.Add(targetNodes[i]);
            }
            base.EditDrawExtraData(spriteBatch);
        }
    }
}
