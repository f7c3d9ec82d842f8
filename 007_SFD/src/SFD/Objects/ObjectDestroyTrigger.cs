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
    /// When triggered, destroys every object listed in its DestroyTargets property, then passes the
    /// trigger on to its own target nodes.
    /// </summary>
    public class ObjectDestroyTrigger : ObjectTriggerBase
    {
        /// <summary>
        /// Cache of resolved targets, rebuilt from the property by UpdateDestroyObjects. It stays
        /// null until the first rebuild.
        /// </summary>
        List<ObjectData> m_destroyObjects;
        
        public ObjectDestroyTrigger(ObjectDataStartParams startParams) : base(startParams)
        {
            // Must run after the base constructor, which leaves the trigger bridge in
            // ScriptBridge; that bridge is then wrapped here.
            ScriptBridge = new ObjectDestroyTriggerScriptBridge(this, (ObjectTriggerBaseScriptBridge)ScriptBridge);
            Use2XTexture();
        }

        /// <summary>
        /// Initializes the properties for the trigger
        /// </summary>
        public override void SetProperties()
        {
            this.Properties.Add(ObjectPropertyID.DestroyTargets, ObjectPropertyID.NONE);
            base.SetBaseTriggerProperties();
        }

        
        /// <summary>
        /// Triggers the object
        /// </summary>
        /// <param name="sender">The object that sended this message to the node</param>
        /// <returns>Returns true if the node could be triggered, otherwise false</returns>
        public override bool TriggerNode(SFDGameScriptInterface.BaseObject sender)
        {
            // If the world rejects this execution, nothing is destroyed and no chained node fires.
            if (!this.GameWorld.CheckTriggerExecution(this, sender))
            {
                return false;
            }
            for (int i = 0; i < m_destroyObjects.Count; i++)
            {
                ObjectData target = m_destroyObjects[i];
                // Disposed targets stay cached until the next rebuild, so they are skipped here.
                if (!target.IsDisposed)
                {
                    target.Destroy();
                }
            }
            // Destruction has already happened by this point. A failed script check only stops the
            // chained nodes, and the method still returns true.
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
            // The trigger itself is visible only in the editor.
            this.DoDraw = this.GameWorld.EditMode;
        }

        /// <summary>
        /// Invoked by Set_X when a property value has been changed
        /// </summary>
        /// <param name="propertyChanged">The property instance that is being modified</param>
        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged) //Property value changed
        {
            UpdateDestroyObjects();
        }

        /// <summary>
        /// Invoked by FinalizePropertyReferences in the ObjectDataMap class
        /// </summary>
        public override void FinalizeProperties()
        {
            UpdateDestroyObjects();
        }

        /// <summary>
        /// Updates the destroy objects based on the property values
        /// </summary>
        public void UpdateDestroyObjects()
        {
            if (m_destroyObjects == null)
            {
                m_destroyObjects = new List<ObjectData>();
            }
            // Every rebuild starts from empty, so ids removed from the property also leave the
            // cache.
            m_destroyObjects.Clear();
            int[] values = Converter.StringToIntArray((string)Properties.Get(ObjectPropertyID.DestroyTargets).Value);
            ObjectData targetObject;
            for (int i = 0; i < values.Length; i++)
            {
                // Ids with no matching object are dropped. For example, ids 3 and 7 with only 3
                // present give one target, and the property keeps both ids.
                targetObject = GameWorld.GetObjectDataByID(values[i]);
                if (targetObject != null)
                {
                    m_destroyObjects.Add(targetObject);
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
            if (m_destroyObjects != null)
            {
                for (int i = 0; i < m_destroyObjects.Count; i++)
                {
                    ObjectData data = m_destroyObjects[i];
                    if (!data.IsDisposed && !data.TerminationInitiated)
                    {
                        this.GameWorld.DrawEditArrowLine(spriteBatch, this, m_destroyObjects[i], Microsoft.Xna.Framework.Color.Red, 1.5f, 3f);
                        this.GameWorld.EditHighlightObjectsOnce.Add(m_destroyObjects[i]);
                    }
                    else
                    {
                        //Update when done
                        radiusDirty = true;
                    }
                }
            }

            // The rebuild runs after the loop because UpdateDestroyObjects clears the list being
            // iterated.
            if (radiusDirty)
            {
                UpdateDestroyObjects();
            }

            base.EditDrawExtraData(spriteBatch);
        }

        public override void Dispose()
        {
            if (!IsDisposed && m_destroyObjects != null)
            {
                m_destroyObjects.Clear();
                m_destroyObjects = null;
            }
            base.Dispose();
        }
    }
}
