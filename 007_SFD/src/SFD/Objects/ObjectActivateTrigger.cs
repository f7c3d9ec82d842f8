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
    /// <summary>
    /// Trigger that is fired when something activates it within range. It is drawn only in the
    /// editor.
    /// </summary>
    public class ObjectActivateTrigger : ObjectTriggerBase
    {
        ObjectData m_highlightObject;

        /// <summary>
        /// Initializes a new instance of the ObjectActivateTrigger class
        /// </summary>
        /// <param name="startParams">The object data to create an instance object with</param>
        public ObjectActivateTrigger(ObjectDataStartParams startParams) : base(startParams)
        {
            // Must run after the base constructor has created the trigger-base bridge. The cast
            // throws if the base set any other bridge type.
            ScriptBridge = new ObjectActivateTriggerScriptBridge(this, (ObjectTriggerBaseScriptBridge)ScriptBridge);
            Use2XTexture();
        }
        
        /// <summary>
        /// Initializes the object for a new game session
        /// </summary>
        public override void Initialize()
        {
            this.DoDraw = this.GameWorld.EditMode;
            this.Activateable = true;
            this.ActivateableHighlightning = true;
            this.ActivateRange = 12;
        }

        /// <summary>
        /// Initializes the properties for the activate trigger
        /// </summary>
        public override void SetProperties()
        {
            // NONE is the default, meaning no highlight target.
            this.Properties.Add(ObjectPropertyID.ScriptButtonHighlightObject, ObjectPropertyID.NONE);
            base.SetBaseTriggerProperties();
        }


        /// <summary>
        /// Triggers the object
        /// </summary>
        /// <param name="sender">The object that sended this message to the node</param>
        /// <returns>Returns true if the node could be triggered, otherwise false</returns>
        public override bool TriggerNode(SFDGameScriptInterface.BaseObject sender)
        {
            return TriggerNodeInner(sender);
        }
        /// <summary>
        /// Returns false only when the world blocks execution. A true result does not mean the
        /// targets ran, because the script method check can still stop them.
        /// </summary>
        private bool TriggerNodeInner(SFDGameScriptInterface.BaseObject sender)
        {
            if (!this.GameWorld.CheckTriggerExecution(this, sender))
            {
                return false;
            }
            if (CheckScriptTriggerMethodToRunOK(ScriptBridge, sender))
            {
                TriggerTargetNodes(ScriptBridge);
            }
            return true;
        }




        /// <summary>
        /// Invoked by FinalizePropertyReferences in the ObjectDataMap class
        /// </summary>
        public override void FinalizeProperties()
        {
            UpdateHightlightObject();
        }

        /// <summary>
        /// Invoked by Set_X when a property value has been changed
        /// </summary>
        /// <param name="propertyChanged">The property instance that is being modified</param>
        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged) //Property value changed
        {
            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.ScriptButtonHighlightObject)
            {
                UpdateHightlightObject();
            }
            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.ScriptTriggerEnabled)
            {
                // Availability and highlighting follow the enabled state, so a disabled trigger
                // can be neither activated nor highlighted.
                this.Activateable = IsEnabled;
                this.ActivateableHighlightning = IsEnabled;
            }
        }
        private void UpdateHightlightObject()
        {
            // The cache is filled only outside edit mode. In the editor m_highlightObject can be
            // null or stale, and drawing looks the target up fresh instead.
            if (!GameWorld.EditMode)
            {
                m_highlightObject = GetTargetedHighlightObject();
            }
        }
        private ObjectData GetTargetedHighlightObject()
        {
            // The property must hold a boxed int; any other stored type throws on unboxing.
            int id = (int)Properties.Get(ObjectPropertyID.ScriptButtonHighlightObject).Value;
            return GameWorld.GetObjectDataByID(id);
        }
        
        /// <summary>
        /// Gets the object to highlight while the trigger can be activated
        /// </summary>
        public override ObjectData GetActivateableHighlightObject()
        {
            // A disabled trigger hides its highlight even when a target is cached.
            if (!(bool)this.Properties.Get(ObjectPropertyID.ScriptTriggerEnabled).Value)
            {
                return null;
            }
            return m_highlightObject;
        }
        
        /// <summary>
        /// Activates an activateable node (if possible)
        /// </summary>
        public override void Activate(ObjectData sender)
        {
            // A null sender reaches the world check as a null script object.
            TriggerNodeInner(sender != null ? sender.GetScriptBridge() : null);
        }

        /// <summary>
        /// Draws extra texture objects in edit mode on top of the objects
        /// </summary>
        /// <param name="spriteBatch">The SpriteBatch used to draw the extra textures</param>
        internal override void EditDrawExtraData(SpriteBatch spriteBatch)
        {
            ObjectData targetHighlight = GetTargetedHighlightObject();
            if (targetHighlight != null)
            {
                this.GameWorld.DrawLine(spriteBatch, this.GetWorldCenterPosition(), targetHighlight.GetWorldCenterPosition(), Color.White, 1.5f);
                // Registers the target for highlighting in this draw only, so it has to be added
                // again every frame.
                this.GameWorld.EditHighlightObjectsOnce.Add(targetHighlight);
            }
            base.EditDrawExtraData(spriteBatch);
        }
    }
}
