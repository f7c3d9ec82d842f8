/*
 * Fires the trigger's general script method and target nodes when triggered, but only outside edit
 * mode. It stores a flag for activating after startup, and the ScriptActivateOnStartup property's
 * initial value is set to true.
 */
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
    public class ObjectStartupTrigger : ObjectTriggerBase
    {
        public ObjectStartupTrigger(ObjectDataStartParams startParams) : base(startParams)
        {
            ScriptBridge = new ObjectStartupTriggerScriptBridge(this, (ObjectTriggerBaseScriptBridge)ScriptBridge);
            Use2XTexture();
        }

        /// <summary>
        /// Initializes the properties for the trigger
        /// </summary>
        public override void SetProperties()
        {
            base.SetBaseTriggerProperties();
            // The base trigger properties are added first, then the after-startup property is
            // added with ScriptActivateOnStartup as its second argument. After that, the
            // ScriptActivateOnStartup instance is fetched and its initial value is set to true.
            this.Properties.Add(ObjectPropertyID.ScriptActivateAfterStartup, ObjectPropertyID.ScriptActivateOnStartup);
            this.Properties.Get(ObjectPropertyID.ScriptActivateOnStartup).SetInitialValue(true);
        }

        internal void SetActivateAfterStartup(bool value)
        {
            this.Properties.Get(ObjectPropertyID.ScriptActivateAfterStartup).Value = value;
        }
        
        internal bool ActivateAfterStartup
        {
            get
            {
                // A client always reads false, so only the non-client side ever acts on the stored
                // flag.
                if (GameOwner != GameOwnerEnum.Client)
                {
                    return (bool)Properties.Get(ObjectPropertyID.ScriptActivateAfterStartup).Value;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Invoked by FinalizePropertyReferences in the ObjectDataMap class
        /// </summary>
        public override void FinalizeProperties()
        {
            base.FinalizeProperties();
        }
        
        /// <summary>
        /// Triggers the object
        /// </summary>
        /// <param name="sender">The object that sended this message to the node</param>
        /// <returns>Returns true if the node could be triggered, otherwise false</returns>
        public override bool TriggerNode(SFDGameScriptInterface.BaseObject sender)
        {
            if (!this.GameWorld.CheckTriggerExecution(this, sender))
            {
                return false;
            }
            // In edit mode the execution check still runs and true is returned, but no script
            // method or target node is fired.
            if (!this.GameWorld.EditMode)
            {
                if (CheckScriptTriggerMethodToRunOK(ScriptBridge, sender))
                {
                    TriggerTargetNodes(ScriptBridge);
                }
            }
            return true;
        }
    }
}
