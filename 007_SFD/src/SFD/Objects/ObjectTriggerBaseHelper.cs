/*
 * Shared behaviour for trigger objects: their trigger properties, the optional script method run
 * on each trigger, and the lists of target triggers they fire. A derived trigger adds its
 * properties through SetBaseTriggerProperties and implements TriggerNode. From TriggerNode it
 * calls CheckScriptTriggerMethodToRunOK and then TriggerTargetNodes. When a method name is set
 * through SetScriptMethodName, the script instance active at that moment is remembered per
 * property, so later calls go to that instance.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Tiles;
using SFDGameScriptInterface;
namespace SFD.Objects
{
    public abstract class ObjectTriggerBaseHelper : ObjectTransparent
    {
        /// <summary>
        /// Maps a property ID, as an int, to the unique ID of the script instance that was active
        /// when that property's method was set; created on first use.
        /// </summary>
        private Dictionary<int, string> m_scriptMethodInstances = null;

        public ObjectTriggerBaseHelper(ObjectDataStartParams startParams)
            :base(startParams, 0.5f)
        {
        }

        /// <summary>
        /// Fires this trigger; the implementations here return false when the world refuses the
        /// execution.
        /// </summary>
        public abstract bool TriggerNode(BaseObject sender);

        internal void SetEnabled(bool value)
        {
            this.Properties.Get(ObjectPropertyID.ScriptTriggerEnabled).Value = value;
        }

        /// <summary>
        /// Always false on a client, whatever the property holds; ActivateOnStartup below follows
        /// the same rule.
        /// </summary>
        internal bool IsEnabled
        {
            get { return this.GameOwner != GameOwnerEnum.Client && (bool)this.Properties.Get(ObjectPropertyID.ScriptTriggerEnabled).Value; }
        }

        internal void SetActivateOnStartup(bool value)
        {
            this.Properties.Get(ObjectPropertyID.ScriptActivateOnStartup).Value = value;
        }

        internal bool ActivateOnStartup
        {
            get { return this.GameOwner != GameOwnerEnum.Client && (bool)this.Properties.Get(ObjectPropertyID.ScriptActivateOnStartup).Value; }
        }

        /// <summary>
        /// Adds the four trigger properties, then the ObjectData properties through
        /// base.SetProperties. Derived classes call this instead of SetProperties, which throws
        /// here.
        /// </summary>
        protected void SetBaseTriggerProperties()
        {
            this.Properties.Add(ObjectPropertyID.ScriptActivateOnStartup, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.ScriptTriggersToActivate, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.ScriptMethodToRun, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.ScriptTriggerEnabled, ObjectPropertyID.NONE);
            base.SetProperties();
        }

        public override void SetProperties()
        {
            throw new Exception("Do not call this method. Use the other instead. Special for this class.");
        }

        public override void Initialize()
        {
            this.DoDraw = this.GameWorld.EditMode;
        }

        /// <summary>
        /// Returns an empty string when this object lacks the property.
        /// </summary>
        protected string GetScriptTriggerMethodToRun(ObjectPropertyID scriptPropertyID)
        {
            if (this.Properties.Exists(scriptPropertyID))
            {
                return (string)this.Properties.Get(scriptPropertyID).Value;
            }
            else
            {
                return "";
            }
        }

        protected bool CheckScriptTriggerMethodToRunOK(BaseObject caller, BaseObject sender)
        {
            return this.CheckScriptTriggerMethodToRunOK(caller, sender, ObjectPropertyID.ScriptMethodToRun);
        }

        protected bool CheckScriptTriggerMethodToRunOK(BaseObject caller, BaseObject sender, TriggerArgs args)
        {
            return this.CheckScriptTriggerMethodToRunOK(caller, sender, ObjectPropertyID.ScriptMethodToRun, args);
        }

        /// <summary>
        /// Returns true, meaning carry on, when no method is set (null, empty or whitespace).
        /// Otherwise it calls the method in its recorded script instance with TriggerArgs, built
        /// from caller and sender when none is passed. It returns false if the script set Handled,
        /// which stops callers from firing their targets.
        /// </summary>
        protected bool CheckScriptTriggerMethodToRunOK(BaseObject caller, BaseObject sender, ObjectPropertyID scriptPropertyID, TriggerArgs args = null)
        {
            string method = this.GetScriptTriggerMethodToRun(scriptPropertyID);

            if (String.IsNullOrWhiteSpace(method))
            {
                return true;
            }

            if (args == null)
            {
                args = new TriggerArgs(caller, sender, false);
            }

            this.GameWorld.CallScriptInstance(this.GetScriptMethodInstance(scriptPropertyID), method, new object[] { args });

            return !args.Handled;
        }

        internal string GetScriptMethodName(ObjectPropertyID scriptPropertyID = ObjectPropertyID.ScriptMethodToRun)
        {
            return this.GetScriptTriggerMethodToRun(scriptPropertyID);
        }

        /// <summary>
        /// Does nothing if the property does not exist; otherwise it also records the current
        /// script instance for that property.
        /// </summary>
        internal void SetScriptMethodName(string method, ObjectPropertyID scriptPropertyID = ObjectPropertyID.ScriptMethodToRun)
        {
            if (this.Properties.Exists(scriptPropertyID))
            {
                this.Properties.Get(scriptPropertyID).Value = method;
                this.SetScriptMethodInstance(method, scriptPropertyID);
            }
        }

        private void SetScriptMethodInstance(string method, ObjectPropertyID scriptPropertyID)
        {
            if (this.m_scriptMethodInstances == null)
            {
                this.m_scriptMethodInstances = new Dictionary<int, string>();
            }

            if (m_scriptMethodInstances.ContainsKey((int)scriptPropertyID))
            {
                m_scriptMethodInstances[(int)scriptPropertyID] = this.GameWorld.CurrentActiveScriptInstanceUniqueID;
            }
            else
            {
                m_scriptMethodInstances.Add((int)scriptPropertyID, this.GameWorld.CurrentActiveScriptInstanceUniqueID);
            }
        }

        /// <summary>
        /// Returns an empty string when no method was ever set through SetScriptMethodName for this
        /// property.
        /// </summary>
        private string GetScriptMethodInstance(ObjectPropertyID scriptPropertyID)
        {
            if (m_scriptMethodInstances != null && m_scriptMethodInstances.ContainsKey((int)scriptPropertyID))
            {
                return m_scriptMethodInstances[(int)scriptPropertyID];
            }
            else
            {
                return "";
            }
        }

        public virtual void TriggerTargetNodes(BaseObject sender)
        {
            this.TriggerTargetNodes(sender, ObjectPropertyID.ScriptTriggersToActivate);
        }

        /// <summary>
        /// Fires the targets from last to first and skips any that are disposed.
        /// </summary>
        public virtual void TriggerTargetNodes(BaseObject sender, ObjectPropertyID scriptTargetsToActivatePropertyID)
        {
            List<ObjectTriggerBase> targetNodes = this.GetTriggerTargetNodes(scriptTargetsToActivatePropertyID);
            for (int i = targetNodes.Count - 1; i >= 0; i--)
            {
                if (!targetNodes[i].IsDisposed)
                {
                    targetNodes[i].TriggerNode(sender);
                }
            }
        }


        /// <summary>
        /// Objects in the property that are not triggers are dropped, so the result can be shorter
        /// than the stored list.
        /// </summary>
        public List<ObjectTriggerBase> GetTriggerTargetNodes(ObjectPropertyID propertyID = ObjectPropertyID.ScriptTriggersToActivate)
        {
            List<ObjectData> objects = this.GetObjectsFromProperty(propertyID);

            List<ObjectTriggerBase> targets = new List<ObjectTriggerBase>();

            foreach (ObjectData data in objects)
            {
                if (data is ObjectTriggerBase)
                {
                    targets.Add((ObjectTriggerBase)data);
                }
            }

            return targets;
        }

        public void SetTriggerTargetNodes(IEnumerable<ObjectTriggerBase> triggers, ObjectPropertyID propertyID = ObjectPropertyID.ScriptTriggersToActivate)
        {
            base.SetObjectsToProperty(triggers, propertyID);
        }

        public void AddTriggerTargetNode(ObjectTriggerBase trigger, ObjectPropertyID propertyID = ObjectPropertyID.ScriptTriggersToActivate)
        {
            base.AddObjectToProperty(trigger, propertyID);
        }

        public void RemoveTriggerTargetNode(ObjectTriggerBase trigger, ObjectPropertyID propertyID = ObjectPropertyID.ScriptTriggersToActivate)
        {
            base.RemoveObjectFromProperty(trigger, propertyID);
        }

        internal override void EditDrawExtraData(SpriteBatch spriteBatch)
        {
            this.EditDrawExtraData(spriteBatch, ObjectPropertyID.ScriptTriggersToActivate);
        }

        /// <summary>
        /// Draws a light blue arrow to each target and highlights it once in the editor.
        /// </summary>
        protected void EditDrawExtraData(SpriteBatch spriteBatch, ObjectPropertyID triggersToActivateProperty)
        {
            List<ObjectTriggerBase> targetNodes = this.GetTriggerTargetNodes(triggersToActivateProperty);
            for (int i = 0; i < targetNodes.Count; i++)
            {
                this.GameWorld.DrawEditArrowLine(spriteBatch, this, targetNodes[i], Microsoft.Xna.Framework.Color.LightBlue, 1.5f, 3.0f);
                this.GameWorld.EditHighlightObjectsOnce.Add(targetNodes[i]);
            }
        }
    }
}
