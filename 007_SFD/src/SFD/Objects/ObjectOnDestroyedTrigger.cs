using System;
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
    /// <summary>
    /// Fires its targets once enough of the listed objects have been destroyed or are being
    /// destroyed.
    /// </summary>
    public class ObjectOnDestroyedTrigger : ObjectTriggerBase
    {
        List<ObjectData> m_trackingObjects;
        int m_triggerDestroyCount = 1;
        
        public ObjectOnDestroyedTrigger(ObjectDataStartParams startParams) : base(startParams)
        {
            // Wraps the bridge the base constructor created, so this must run after the base has
            // set ScriptBridge.
            ScriptBridge = new ObjectOnDestroyedTriggerScriptBridge(this, (ObjectTriggerBaseScriptBridge)ScriptBridge);
            Use2XTexture();
        }

        /// <summary>
        /// Initializes the properties for the trigger
        /// </summary>
        public override void SetProperties()
        {
            this.Properties.Add(ObjectPropertyID.TriggerDestroyTargets, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.TriggerDestroyCount, ObjectPropertyID.NONE);
            base.SetBaseTriggerProperties();

            this.Properties.Get(ObjectPropertyID.TriggerDestroyCount).ObjectPropertyInstanceValueChangingEvent += new ObjectPropertyInstanceValueChangingEvent(MObjectPropertyInstanceValueChangingEvent);
        }

        void MObjectPropertyInstanceValueChangingEvent(ObjectPropertyInstanceValueChangingEventArgs args)
        {
            // Negative counts are stored as 0. UpdateOnDestroyedObjects then reads 0 as 1.
            if (args.Item.Base.PropertyID == (int)ObjectPropertyID.TriggerDestroyCount && (int)args.NewValue < 0)
            {
                args.NewValue = 0;
            }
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
            // Returns true even when the script method check blocks the targets. Only the world's
            // execution check returns false.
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
            // Only the authority counts destructions, and clients never update this object.
            if (GameOwner != GameOwnerEnum.Client)
            {
                EnableUpdateObject();
            }
            this.DoDraw = this.GameWorld.EditMode;
        }

        /// <summary>
        /// Invoked by Set_X when a property value has been changed
        /// </summary>
        /// <param name="propertyChanged">The property instance that is being modified</param>
        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged) //Property value changed
        {
            // Any property change rebuilds the list, not only changes to the targets or the count.
            UpdateOnDestroyedObjects();
        }

        /// <summary>
        /// Invoked by FinalizePropertyReferences in the ObjectDataMap class
        /// </summary>
        public override void FinalizeProperties()
        {
            // Runs once references are finalized, so the target IDs resolve to existing objects.
            UpdateOnDestroyedObjects();
        }

        /// <summary>
        /// Gets the destroy count trigger
        /// </summary>
        public int GetTriggerDestroyCount()
        {
            return (int)Properties.Get(ObjectPropertyID.TriggerDestroyCount).Value;
        }

        /// <summary>
        /// Sets the destroy count trigger
        /// </summary>
        public void SetTriggerDestroyCount(int value)
        {
            Properties.Get(ObjectPropertyID.TriggerDestroyCount).Value = value;
        }

        /// <summary>
        /// Updates the list of on destroyed objects based on the property instance values
        /// </summary>
        public void UpdateOnDestroyedObjects()
        {
            this.m_triggerDestroyCount = (int)Properties.Get(ObjectPropertyID.TriggerDestroyCount).Value;
            // A count of 0 or less means 1, so the first destruction fires.
            if (this.m_triggerDestroyCount <= 0)
            {
                this.m_triggerDestroyCount = 1;
            }

            if (m_trackingObjects == null)
            {
                m_trackingObjects = new List<ObjectData>();
            }
            // The list is rebuilt from the ID list. IDs that no longer resolve are dropped, so the
            // count only applies to objects still found.
            m_trackingObjects.Clear();
            int[] values = Converter.StringToIntArray((string)Properties.Get(ObjectPropertyID.TriggerDestroyTargets).Value);
            ObjectData targetObject;
            for (int i = 0; i < values.Length; i++)
            {
                targetObject = GameWorld.GetObjectDataByID(values[i]);
                if (targetObject != null)
                {
                    m_trackingObjects.Add(targetObject);
                }
            }
        }




        /// <summary>
        /// Updates the object
        /// </summary>
        /// <param name="ms">Number of milliseconds since the last update</param>
        public override void UpdateObject(float ms)
        {
            if (GameOwner != GameOwnerEnum.Client)
            {
                if (m_trackingObjects != null)
                {
                    // A disabled trigger returns without stopping its update, so counting resumes
                    // once it is enabled again.
                    if (!this.IsEnabled)
                    {
                        return;
                    }
                    if (m_trackingObjects.Count == 0)
                    {
                        //No objects attached. Disable.
                        DisableUpdateObject();
                        return;
                    }


                    // Recounted on every update. With three targets and a count of 2, it fires
                    // once two are disposed or terminating; a count above the number of targets is
                    // never reached.
                    int destroyedObjects = 0;
                    for (int i = 0; i < m_trackingObjects.Count; i++)
                    {
                        ObjectData data = m_trackingObjects[i];
                        if (data.IsDisposed || data.TerminationInitiated)
                        {
                            destroyedObjects++;
                        }
                    }

                    if (destroyedObjects >= m_triggerDestroyCount)
                    {
                        TriggerNode(null);
                        // Fires once, then stops updating.
                        DisableUpdateObject();
                    }
                }
            }
        }


        /// <summary>
        /// Draws extra texture objects in edit mode on top of the objects
        /// </summary>
        /// <param name="spriteBatch">The SpriteBatch used to draw the extra textures</param>
        internal override void EditDrawExtraData(SpriteBatch spriteBatch)
        {
            bool radiusDirty = false;
            if (m_trackingObjects != null)
            {
                for (int i = 0; i < m_trackingObjects.Count; i++)
                {
                    ObjectData data = m_trackingObjects[i];
                    // Dead targets get no arrow or highlight.
                    if (!data.IsDisposed && !data.TerminationInitiated)
                    {
                        GameWorld.DrawEditArrowLine(spriteBatch, this, m_trackingObjects[i], Microsoft.Xna.Framework.Color.LightBlue, 1.5f, 3f);
                        GameWorld.EditHighlightObjectsOnce.Add(m_trackingObjects[i]);
                    }
                    else
                    {
                        //Update when done
                        radiusDirty = true;
                    }
                }
            }

            // The rebuild waits until after the loop because it clears the list being iterated.
            if (radiusDirty)
            {
                UpdateOnDestroyedObjects();
            }

            base.EditDrawExtraData(spriteBatch);
        }
        
        public override void Dispose()
        {
            if (!IsDisposed)
            {
                if (m_trackingObjects != null)
                {
                    m_trackingObjects.Clear();
                    m_trackingObjects = null;
                }
                // A new delegate with the same target and method removes the handler added in
                // SetProperties.
                Properties.Get(ObjectPropertyID.TriggerDestroyCount).ObjectPropertyInstanceValueChangingEvent -= new ObjectPropertyInstanceValueChangingEvent(MObjectPropertyInstanceValueChangingEvent);
                
            }
            base.Dispose();
        }
    }
}
