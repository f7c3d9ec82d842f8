/*
 * Destroys a set of target objects once enough trigger objects are gone, with the check running
 * each update on owners other than Client. UpdateConnectedObjects turns the two ID-list properties
 * into cached object lists and rereads the count and the delay. It runs on FinalizeProperties, on
 * every property change, and whenever edit drawing finds a cached object gone. UpdateObject counts
 * disposed or terminating triggers, or the targets themselves when no trigger is cached. After the
 * delay it destroys the targets and removes them from the target property, and with no cached
 * targets left the object removes itself.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.States;
using System;
using System.Collections.Generic;

namespace SFD.Objects
{
    /// <summary>
    /// Used to create objects that destroys targeted objects when all trigger targets have been destroyed
    /// </summary>
    public class ObjectDestroyTargets : ObjectTransparent
    {
        /// <summary>
        /// Milliseconds left before destruction. It is reset from the Delay property on each
        /// UpdateConnectedObjects call and only counted down while the trigger threshold is met.
        /// </summary>
        float m_delayTime;
        /// <summary>
        /// Number of dead triggers needed, kept at least 1 so that a stored 0 or negative count
        /// behaves as 1.
        /// </summary>
        int m_triggerDestroyCount = 1;
        /// <summary>
        /// Cached trigger objects from TriggerDestroyTargets; when this list is empty, the destroy
        /// targets serve as their own triggers.
        /// </summary>
        List<ObjectData> m_trackingMainObjectDatas;
        /// <summary>
        /// Cached objects to destroy from DestroyTargets; IDs that resolve to no object are left
        /// out.
        /// </summary>
        List<ObjectData> m_trackingObjectDatas;

        public ObjectDestroyTargets(ObjectDataStartParams startParams) :
            base(startParams, 0.5f)
        {
            this.ScriptBridge = new ObjectDestroyTargetsScriptBridge(this, (ObjectDataScriptBridge)this.ScriptBridge);
            this.Use2XTexture();
        }

        public override void Initialize()
        {
            this.GameWorld.RemoveBodyToSync(this.BodyData);

            // Only non-client owners count and destroy, so clients never run UpdateObject here.
            if (this.GameOwner != GameOwnerEnum.Client)
            {
                this.EnableUpdateObject();
            }

            // Drawn only in the editor, and Draw checks edit mode again.
            this.DoDraw = this.GameWorld.EditMode;
        }

        public override void SetProperties()
        {
            this.Properties.Remove(ObjectPropertyID.Object_BodyType);
            this.Properties.Add(ObjectPropertyID.TriggerDestroyTargets, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.DestroyTargets, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.TriggerDestroyCount, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.Delay, ObjectPropertyID.NONE);

            // Only the trigger count gets the changing handler, so it alone is adjusted before
            // being stored.
            this.Properties.Get(ObjectPropertyID.TriggerDestroyCount).ObjectPropertyInstanceValueChangingEvent += ObjectDestroyTargets_ObjectPropertyInstanceValueChangingEvent;
        }

        private void ObjectDestroyTargets_ObjectPropertyInstanceValueChangingEvent(ObjectPropertyInstanceValueChangingEventArgs args)
        {
            // Negative new values are raised to 0 when the property ID is 69, and
            // UpdateConnectedObjects then treats that 0 as 1.
            if (args.Item.Base.PropertyID == 69 && (int)args.NewValue < 0)
            {
                args.NewValue = 0;
            }
        }

        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
        {
            // Any property change rebuilds both caches and also restarts the delay countdown.
            this.UpdateConnectedObjects();
        }

        public override void FinalizeProperties()
        {
            this.UpdateConnectedObjects();
        }

        public void SetTriggerDestroyCount(int value)
        {
            this.Properties.Get(ObjectPropertyID.TriggerDestroyCount).Value = value;
        }

        public int GetTriggerDestroyCount()
        {
            return (int)this.Properties.Get(ObjectPropertyID.TriggerDestroyCount).Value;
        }

        public void SetDelay(int ms)
        {
            this.Properties.Get(ObjectPropertyID.Delay).Value = ms;
        }

        public int GetDelay()
        {
            return (int)this.Properties.Get(ObjectPropertyID.Delay).Value;
        }

        public void UpdateConnectedObjects()
        {
            m_triggerDestroyCount = (int)this.Properties.Get(ObjectPropertyID.TriggerDestroyCount).Value;
            // Example: a count of 0 or -3 becomes 1, so destruction needs at least one dead
            // trigger.
            if (m_triggerDestroyCount <= 0)
            {
                m_triggerDestroyCount = 1;
            }

            // Reading the delay here restarts any countdown already in progress.
            m_delayTime = (int)this.Properties.Get(ObjectPropertyID.Delay).Value;

            if (m_trackingObjectDatas == null)
            {
                m_trackingObjectDatas = new List<ObjectData>();
            }
            // The list is cleared and refilled rather than replaced, so it persists across calls.
            m_trackingObjectDatas.Clear();

            //Peform cache on all target objects
            int[] targetsIDs = Converter.StringToIntArray((string)this.Properties.Get(ObjectPropertyID.DestroyTargets).Value);
            ObjectData objectData;
            foreach (int ID in targetsIDs)
            {
                objectData = GameWorld.GetObjectDataByID(ID);
                if (objectData != null)
                {
                    m_trackingObjectDatas.Add(objectData);
                }
            }

            if (m_trackingMainObjectDatas == null)
            {
                m_trackingMainObjectDatas = new List<ObjectData>();
            }
            m_trackingMainObjectDatas.Clear();

            //Peform cache on all trigger objects
            targetsIDs = Converter.StringToIntArray((string)this.Properties.Get(ObjectPropertyID.TriggerDestroyTargets).Value);
            foreach (int ID in targetsIDs)
            {
                objectData = GameWorld.GetObjectDataByID(ID);
                if (objectData != null)
                {
                    m_trackingMainObjectDatas.Add(objectData);
                }
            }
        }

        internal override void EditDrawExtraData(SpriteBatch spriteBatch)
        {
            // Set when a cached object is disposed or terminating, so that both caches are rebuilt
            // after drawing.
            bool invalidated = false;

            if (m_trackingObjectDatas != null)
            {
                foreach (ObjectData targetObject in m_trackingObjectDatas)
                {
                    if (!targetObject.IsDisposed && !targetObject.TerminationInitiated)
                    {
                        // Orange lines mark destroy targets, and the red lines below mark
                        // triggers.
                        GameWorld.DrawLine(spriteBatch, this.GetWorldCenterPosition(), targetObject.GetWorldCenterPosition(), Color.Orange, 1.5f);
                        GameWorld.EditHighlightObjectsOnce.Add(targetObject);
                    }
                    else
                    {
                        invalidated = true;
                    }
                }
            }
            if (m_trackingMainObjectDatas != null)
            {
                foreach (ObjectData targetObject in m_trackingMainObjectDatas)
                {
                    if (!targetObject.IsDisposed && !targetObject.TerminationInitiated)
                    {
                        GameWorld.DrawLine(spriteBatch, this.GetWorldCenterPosition(), targetObject.GetWorldCenterPosition(), Color.Red, 1.5f);
                        GameWorld.EditHighlightObjectsOnce.Add(targetObject);
                    }
                    else
                    {
                        invalidated = true;
                    }
                }
            }

            if (invalidated)
            {
                // Rebuilding drops dead objects from later drawing; it also rereads the delay.
                this.UpdateConnectedObjects();
            }
        }

        public override void UpdateObject(float ms)
        {
            if (this.GameOwner != GameOwnerEnum.Client && m_trackingObjectDatas != null)
            {
                // An empty target cache means nothing is left to destroy, so the object stops
                // updating and removes itself.
                if (m_trackingObjectDatas.Count == 0)
                {
                    this.DisableUpdateObject();
                    this.Remove();
                }
                else
                {
                    int targetDeadCount = 0;
                    // With no triggers, the targets act as triggers. Example: with three targets
                    // and a count of 2, the countdown starts once two of them are dead.
                    if ((m_trackingMainObjectDatas == null || m_trackingMainObjectDatas.Count == 0))
                    {
                        for (int i = 0; i < m_trackingObjectDatas.Count; i++)
                        {
                            if (m_trackingObjectDatas[i].IsDisposed || m_trackingObjectDatas[i].TerminationInitiated)
                            {
                                targetDeadCount++;
                            }
                        }
                    }
                    else
                    { 
                        for (int i = 0; i < m_trackingMainObjectDatas.Count; i++)
                        {
                            if (m_trackingMainObjectDatas[i].IsDisposed || m_trackingMainObjectDatas[i].TerminationInitiated)
                            {
                                targetDeadCount++;
                            }
                        }
                    }

                    // The countdown only advances while the threshold holds. Example: a Delay of
                    // 500 with 16 ms updates needs 32 such updates. Once m_delayTime reaches 0 it
                    // stays there, so every later update destroys whatever is still not disposed.
                    if (targetDeadCount >= m_triggerDestroyCount)
                    {
                        m_delayTime -= ms;
                        if (m_delayTime <= 0)
                        {
                            List<ObjectData> destroyObjects = new List<ObjectData>();
                            for (int i = 0; i < m_trackingObjectDatas.Count; i++)
                            {
                                // Objects that are terminating but not yet disposed still get
                                // Destroy called.
                                if (!m_trackingObjectDatas[i].IsDisposed)
                                {
                                    destroyObjects.Add(m_trackingObjectDatas[i]);
                                    m_trackingObjectDatas[i].Destroy();
                                }
                            }

                            // Removal runs after the loop because a property change runs
                            // UpdateConnectedObjects, which clears and refills
                            // m_trackingObjectDatas.
                            foreach (ObjectData o in destroyObjects)
                            {
                                this.RemoveObjectFromProperty(o, ObjectPropertyID.DestroyTargets);
                            }
                        }
                    }
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            // The sprite is drawn only in the editor.
            if (this.GameWorld.EditMode)
            {
                base.Draw(spriteBatch, ms);
            }
        }

        public override void Dispose()
        {
            if (!this.IsDisposed)
            {
                // The caches are dropped and the handler is detached only once, guarded by
                // IsDisposed.
                if (m_trackingObjectDatas != null)
                {
                    m_trackingObjectDatas.Clear();
                    m_trackingObjectDatas = null;
                }
                if (m_trackingMainObjectDatas != null)
                {
                    m_trackingMainObjectDatas.Clear();
                    m_trackingMainObjectDatas = null;
                }

                this.Properties.Get(ObjectPropertyID.TriggerDestroyCount).ObjectPropertyInstanceValueChangingEvent -= ObjectDestroyTargets_ObjectPropertyInstanceValueChangingEvent;
            }
            base.Dispose();
        }
    }
}
