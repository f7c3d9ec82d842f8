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
    /// Trigger that shows or hides the popup message when triggered.
    /// </summary>
    public class ObjectPopupMessageTrigger : ObjectTriggerBase
    {
        /// <summary>
        /// Initializes a new instance of the ObjectPopupMessageTrigger class
        /// </summary>
        /// <param name="startParams">The object data to create an instance object with</param>
        public ObjectPopupMessageTrigger(ObjectDataStartParams startParams) : base(startParams)
        {
            // Wraps the bridge set by the base constructor. The cast assumes it is an
            // ObjectTriggerBaseScriptBridge.
            ScriptBridge = new ObjectPopupMessageTriggerScriptBridge(this, (ObjectTriggerBaseScriptBridge)ScriptBridge);
            Use2XTexture();
        }

        /// <summary>
        /// Initializes the properties for the trigger popup message
        /// </summary>
        public override void SetProperties()
        {
            this.Properties.Add(ObjectPropertyID.ScriptPopupMessage, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.Color, ObjectPropertyID.NONE);
            base.SetBaseTriggerProperties();
        }

        public override string HandleCustomProperty(ObjectPropertyInstance opi)
        {
            // Only the Color property opens a dialog. Others get an empty name.
            if (opi.Base.PropertyID == (int)ObjectPropertyID.Color)
            {
                return "ColorDialog";
            }
            return "";
        }

        /// <summary>
        /// Gets the popup string that will display when the trigger is triggered
        /// </summary>
        public string GetPopupMessage()
        {
            return (string)this.Properties.Get(ObjectPropertyID.ScriptPopupMessage).Value;
        }

        /// <summary>
        /// Sets the popup string that will display when the trigger is triggered
        /// </summary>
        /// <param name="message">The message to be set</param>
        public void SetPopupMessage(string message)
        {
            this.Properties.Get(ObjectPropertyID.ScriptPopupMessage).Value = message;
        }
        
        /// <summary>
        /// Gets the color of the popup string that will display when the trigger is triggered
        /// </summary>
        public Color GetPopupMessageColor()
        {
            return Constants.ParseColorString((string)this.Properties.Get(ObjectPropertyID.Color).Value);
        }

        /// <summary>
        /// Sets the color of the popup string that will display when the trigger is triggered
        /// </summary>
        /// <param name="color">The color to be set</param>
        public void SetPopupMessageColor(Color color)
        {
            this.Properties.Get(ObjectPropertyID.Color).Value = Constants.ToColorString(color);
        }

        /// <summary>
        /// Triggers the object
        /// </summary>
        /// <param name="sender">The object that sended this message to the node</param>
        /// <returns>Returns true if the node could be triggered, otherwise false</returns>
        public override bool TriggerNode(SFDGameScriptInterface.BaseObject sender)
        {
            // When the world rejects this execution, nothing is shown and no target nodes run.
            if (!this.GameWorld.CheckTriggerExecution(this, sender))
            {
                return false;
            }
            string popup = (string)this.Properties.Get(ObjectPropertyID.ScriptPopupMessage).Value;
            // An empty or null message hides any current popup instead of showing blank text.
            if (string.IsNullOrEmpty(popup))
            {
                this.GameWorld.ScriptBridge.HidePopupMessage();
            }
            else
            {
                Color color = Constants.ParseColorString((string)this.Properties.Get(ObjectPropertyID.Color).Value);
                // Only red, green and blue are passed on. The parsed alpha is dropped.
                this.GameWorld.ScriptBridge.ShowPopupMessage(popup, new SFDGameScriptInterface.Color(color.R, color.G, color.B));
            }


            // The popup has already changed by now. True is returned even when this check fails
            // and targets are skipped.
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
            // Drawn only in the editor.
            this.DoDraw = this.GameWorld.EditMode;
        }
    }
}
