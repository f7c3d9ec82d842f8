/*
 * Switches the physics body type of each object linked through the joint-bodies property to static
 * or dynamic when fired, then runs the script callback and fires the target nodes.
 * ChangeConnectedBodies sets a flag and enables updates. If FinalizeProperties runs while the flag
 * is set, the change is applied again. The next UpdateObject clears the flag and disables updates.
 * The trigger is drawn only in edit mode, with orange arrows to the linked bodies.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Box2D.XNA;

namespace SFD.Objects
{
    public class ObjectChangeBodyTypeTrigger : ObjectTriggerBase
    {
        /// <summary>
        /// True from a body-type change until the next update, and makes FinalizeProperties repeat
        /// the change.
        /// </summary>
        private bool m_changeConnectedBodiesOnFinilize;

        public ObjectChangeBodyTypeTrigger(ObjectDataStartParams startParams) : base(startParams)
        {
            this.ScriptBridge = new ObjectChangeBodyTypeTriggerScriptBridge(this, (ObjectTriggerBaseScriptBridge)this.ScriptBridge);

            this.Use2XTexture();
        }

        public override void SetProperties()
        {
            this.Properties.Add(ObjectPropertyID.JointBodies, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.ScriptTargetsNewBodyType, ObjectPropertyID.NONE);

            SetBaseTriggerProperties();
        }

        private void ChangeConnectedBodies()
        {
            // A stored value of 0 means static; any other value means dynamic.
            BodyType bodyType = (int)Properties.Get(ObjectPropertyID.ScriptTargetsNewBodyType).Value == 0 ? BodyType.Static : BodyType.Dynamic;
            List<ObjectData> existingObjects = GetTargetNodes(ObjectPropertyID.JointBodies);
            for (int i = 0; i < existingObjects.Count; i++)
            {
                ObjectData existingObject = existingObjects[i];
                // Null entries in the target list are skipped.
                if (existingObject != null)
                {
                    existingObject.ChangeBodyType(bodyType);
                }
            }
            m_changeConnectedBodiesOnFinilize = true;
            this.EnableUpdateObject();
        }

        public void SetTargetNewBodyType(BodyType bodyType)
        {
            // Stored as 0 for static and 1 for any other body type, matching the read in
            // GetTargetNewBodyType.
            Properties.Get(ObjectPropertyID.ScriptTargetsNewBodyType).Value = bodyType == BodyType.Static ? 0 : 1;
        }

        public BodyType GetTargetNewBodyType()
        {
            int bodyType = (int)Properties.Get(ObjectPropertyID.ScriptTargetsNewBodyType).Value;
            return bodyType == 0 ? BodyType.Static : BodyType.Dynamic;
        }

        public override void FinalizeProperties()
        {
            if (m_changeConnectedBodiesOnFinilize)
            {
                ChangeConnectedBodies();
            }
        }

        public override void UpdateObject(float ms)
        {
            // One update ends the window in which finalization reapplies the change.
            m_changeConnectedBodiesOnFinilize = false;
            this.DisableUpdateObject();
        }

        public override bool TriggerNode(SFDGameScriptInterface.BaseObject sender)
        {
            if (!this.GameWorld.CheckTriggerExecution(this, sender)) return false;

            ChangeConnectedBodies();

            //Trigger
            if (this.CheckScriptTriggerMethodToRunOK(ScriptBridge, sender))
            {
                this.TriggerTargetNodes(ScriptBridge);
            }

            return true;
        }

        public override void Initialize()
        {
            this.DoDraw = this.GameWorld.EditMode;
        }

        internal override void EditDrawExtraData(SpriteBatch spriteBatch)
        {
            List<ObjectData> existingObjects = GetTargetNodes(ObjectPropertyID.JointBodies);
            for (int i = 0; i < existingObjects.Count; i++)
            {
                // Each linked body gets an orange arrow and is highlighted for this draw only.
                this.GameWorld.DrawEditArrowLine(spriteBatch, this, existingObjects[i], Color.Orange, 1.5f, 3);
                this.GameWorld.EditHighlightObjectsOnce.Add(existingObjects[i]);
            }

            base.EditDrawExtraData(spriteBatch);
        }
    }
}
