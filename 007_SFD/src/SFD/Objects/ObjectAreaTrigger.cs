/*
 * Turns a sensor region into a script trigger. Sensor contacts are counted per object, and when an
 * object's first fixture enters or its last fixture leaves, that object is queued, but only if the
 * trigger is enabled and its enabled-objects flags admit that kind of object. The queues are
 * drained in UpdateObjectBeforeBox2DStep. For each queued object that is not terminating or
 * disposed, it runs the on-enter or on-leave method and targets, then the trigger's general method
 * and targets. Clients skip both contact tracking and triggering. TriggerNode fires only the
 * general method and targets, and edit mode draws arrows to the enter and leave targets.
 */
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
    public class ObjectAreaTrigger : ObjectTriggerBase
    {
        /// <summary>
        /// Determines which type of object can activate the trigger
        /// </summary>
        [Flags]
        public enum EnabledObjects
        {
            None = 0,
            Players = 1,
            Objects = 2,
            /// <summary>
            /// All is 3, the bitwise OR of Players (1) and Objects (2), so it passes both flag
            /// tests in the sensor handlers; None (0) passes neither, so nothing is queued.
            /// </summary>
            All = 3
        }

        /// <summary>
        /// Counts how many of each object's fixtures currently touch the sensor; an entry exists
        /// only while the count is positive. It is created lazily on the first contact.
        /// </summary>
        Dictionary<ObjectData, int> m_currentOverlappingObjects;
        /// <summary>
        /// Enter and leave events wait here from the contact callbacks until the next pre-step
        /// update; the leave queue is drained after the enter queue.
        /// </summary>
        Queue<ObjectData> m_beginOverlapObjects = new Queue<ObjectData>();
        Queue<ObjectData> m_endOverlapObjects = new Queue<ObjectData>();

        public ObjectAreaTrigger(ObjectDataStartParams startParams) : base(startParams)
        {
            ScriptBridge = new ObjectAreaTriggerScriptBridge(this, (ObjectTriggerBaseScriptBridge)ScriptBridge);
        }

        /// <summary>
        /// Initializes the object for a new game session
        /// </summary>
        public override void Initialize()
        {
            this.DoDraw = this.GameWorld.EditMode;

            // Outside edit mode, per-frame updating is switched on and both queues are replaced
            // with empty ones, so events left over from an earlier session are not replayed.
            if (!this.GameWorld.EditMode)
            {
                EnableUpdateObject();
                m_beginOverlapObjects = new Queue<ObjectData>();
                m_endOverlapObjects = new Queue<ObjectData>();
            }
        }

        /// <summary>
        /// Initializes the properties for the trigger area
        /// </summary>
        public override void SetProperties()
        {
            this.Properties.Add(ObjectPropertyID.ScriptAreaTriggerEnabledObjects, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.ScriptAreaTriggerTargetsToActivateOnEnter, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.ScriptAreaTriggerMethodToRunOnEnter, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.ScriptAreaTriggerTargetsToActivateOnLeave, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.ScriptAreaTriggerMethodToRunOnLeave, ObjectPropertyID.NONE);
            base.SetBaseTriggerProperties();
        }
        
        /// <summary>
        /// Fires when the object fixture has been resized
        /// </summary>
        public override void AfterResizeFixture()
        {
            // Only the head of the body's fixture list is made a sensor. A Box2D sensor reports
            // begin and end contacts but produces no collision response, so objects pass through
            // the area.
            Body.GetFixtureList().SetSensor(true);     //Make sure fixture is a sensor
        }

        /// <summary>
        /// Gets which enabled objects are allowed to activate the area trigger
        /// </summary>
        public ObjectAreaTrigger.EnabledObjects GetEnabledTriggerObjects()
        {
            // The property holds a plain int, so any stored value is cast to the flags enum as is;
            // a value of 3 reads back as All.
            return (ObjectAreaTrigger.EnabledObjects)(int)this.Properties.Get(ObjectPropertyID.ScriptAreaTriggerEnabledObjects).Value;
        }

        /// <summary>
        /// Sets which enabled objects are allowed to activate the area trigger
        /// </summary>
        public void SetEnabledTriggerObjects(ObjectAreaTrigger.EnabledObjects enabledObjects)
        {
            this.Properties.Get(ObjectPropertyID.ScriptAreaTriggerEnabledObjects).Value = (int)enabledObjects;
        }

        /// <summary>
        /// Gets the script method that runs when an object enters the area
        /// </summary>
        public string GetOnEnterMethod()
        {
            return (string)Properties.Get(ObjectPropertyID.ScriptAreaTriggerMethodToRunOnEnter).Value;
        }

        /// <summary>
        /// Sets the script method that runs when an object enters the area
        /// </summary>
        public void SetOnEnterMethod(string method)
        {
            Properties.Get(ObjectPropertyID.ScriptAreaTriggerMethodToRunOnEnter).Value = method;
        }

        /// <summary>
        /// Gets the script method that runs when an object leaves the area
        /// </summary>
        public string GetOnLeaveMethod()
        {
            return (string)Properties.Get(ObjectPropertyID.ScriptAreaTriggerMethodToRunOnLeave).Value;
        }

        /// <summary>
        /// Sets the script method that runs when an object leaves the area
        /// </summary>
        public void SetOnLeaveMethod(string method)
        {
            Properties.Get(ObjectPropertyID.ScriptAreaTriggerMethodToRunOnLeave).Value = method;
        }
        
        /// <summary>
        /// Triggers the object
        /// </summary>
        /// <param name="sender">The object that sended this message to the node</param>
        /// <returns>Returns true if the node could be triggered, otherwise false</returns>
        public override bool TriggerNode(SFDGameScriptInterface.BaseObject sender)
        {
            // The world's execution check gates every trigger; a refusal returns false and fires
            // nothing.
            if (!this.GameWorld.CheckTriggerExecution(this, sender))
            {
                return false;
            }

            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "ObjectAreaTrigger: Triggering through OnEnter/OnLeave");
            // Only the base method and target properties are used here; the on-enter and on-leave
            // pairs run solely from the sensor queues.
            if (CheckScriptTriggerMethodToRunOK(ScriptBridge, sender))
            {
                TriggerTargetNodes(ScriptBridge);
            }
            return true;
        }

        /// <summary>
        /// Gets the trigger target nodes when an object enters the area
        /// </summary>
        public List<ObjectTriggerBase> GetTriggerTargetNodesOnEnter()
        {
             return GetTriggerTargetNodes(true);
        }
        /// <summary>
        /// Gets the trigger target nodes when an object leaves the area
        /// </summary>
        public List<ObjectTriggerBase> GetTriggerTargetNodesOnLeave()
        {
             return GetTriggerTargetNodes(false);
        }

        /// <summary>
        /// Both public getters funnel here, and the flag only chooses which target-list property is
        /// read.
        /// </summary>
        private List<ObjectTriggerBase> GetTriggerTargetNodes(bool onEnter)
        {
            ObjectPropertyID propID = ObjectPropertyID.ScriptAreaTriggerTargetsToActivateOnEnter;
            if (!onEnter)
            {
                propID = ObjectPropertyID.ScriptAreaTriggerTargetsToActivateOnLeave;
            }

            List<ObjectTriggerBase> targetObjects = new List<ObjectTriggerBase>();
            if (this.Properties.Exists(propID))
            {
                // The property string is parsed into object IDs. Each ID is looked up, and the
                // result keeps only live ObjectTriggerBase instances. For IDs 3 and 7, where 7 is
                // missing or not a trigger, the list holds only object 3; a missing property
                // yields an empty list.
                int[] values = Converter.StringToIntArray((string)Properties.Get(propID).Value);
                foreach (int id in values)
                {
                    ObjectData data = GameWorld.GetObjectDataByID(id);
                    if (data != null)
                    {
                        if (data is ObjectTriggerBase && !data.IsDisposed)
                        {
                            targetObjects.Add((ObjectTriggerBase)data);
                        }
                    }
                }
            }

            return targetObjects;
        }

        //Sensor events
        public override void SensorBeginContact(Contact contact, Fixture fixture, Fixture otherFixture)
        {
            // Contacts whose other fixture has no user data are ignored, and a client never tracks
            // overlap, so only the non-client side queues events.
            if (otherFixture != null && otherFixture.GetUserData() != null && GameOwner != GameOwnerEnum.Client)
            {
                ObjectData data = SFD.ObjectData.Read(otherFixture);

                if (data != null)
                {
                    if (m_currentOverlappingObjects == null)
                    {
                        m_currentOverlappingObjects = new Dictionary<ObjectData, int>();
                    }
                    // The first fixture of an object registers it with count 1. The count is kept
                    // even when the trigger is disabled, so the matching end contacts stay
                    // balanced.
                    if (!m_currentOverlappingObjects.ContainsKey(data))
                    {
                        //An object has entered the area
                        m_currentOverlappingObjects.Add(data, 1);

                        if (!IsEnabled)
                        {
                            return;
                        }
                        
                        //Check if it's a valid object
                        ObjectAreaTrigger.EnabledObjects enabledObjects = GetEnabledTriggerObjects();
                        // A player needs the Players bit and any other object needs the Objects
                        // bit. With the value Players (1), a crate gives 1 & 2 = 0, so it is not
                        // queued, while a player is.
                        if (((data.IsPlayer  && (enabledObjects & ObjectAreaTrigger.EnabledObjects.Players) == ObjectAreaTrigger.EnabledObjects.Players) ||
                             (!data.IsPlayer && (enabledObjects & ObjectAreaTrigger.EnabledObjects.Objects) == ObjectAreaTrigger.EnabledObjects.Objects)))
                        {
                            //To avoid "dynamic tree has moved" we do everything in update
                            if (m_beginOverlapObjects == null)
                            {
                                m_beginOverlapObjects = new Queue<ObjectData>();
                            }
                            // The object is only queued here; its scripts and targets run later in
                            // UpdateObjectBeforeBox2DStep, outside the contact callback.
                            m_beginOverlapObjects.Enqueue(data);
                        }
                    }
                    else
                    {
                        //Multiple fixtures are overlapping...
                        m_currentOverlappingObjects[data]++;
                    }
                }
            }
        }

        public override void SensorEndContact(Contact contact, Fixture fixture, Fixture otherFixture)
        {
            if (otherFixture != null && otherFixture.GetUserData() != null && GameOwner != GameOwnerEnum.Client)
            {
                ObjectData data = SFD.ObjectData.Read(otherFixture);

                if (data != null)
                {
                    // An end contact for an object that was never counted, such as after Dispose
                    // cleared the map, is ignored.
                    if (m_currentOverlappingObjects != null && m_currentOverlappingObjects.ContainsKey(data))
                    {
                        m_currentOverlappingObjects[data]--;

                        // The leave event fires only when the last overlapping fixture separates.
                        // An object with two fixtures goes 1, 2 on entry, then 1 with no event,
                        // then 0, which queues the leave.
                        if (m_currentOverlappingObjects[data] <= 0)
                        {
                            //Object has left the area
                            m_currentOverlappingObjects.Remove(data);

                            if (!IsEnabled)
                            {
                                return;
                            }

                            //Check if it's a valid object
                            ObjectAreaTrigger.EnabledObjects enabledObjects = GetEnabledTriggerObjects();
                            if (((data.IsPlayer && (enabledObjects & ObjectAreaTrigger.EnabledObjects.Players) == ObjectAreaTrigger.EnabledObjects.Players) ||
                                 (!data.IsPlayer && (enabledObjects & ObjectAreaTrigger.EnabledObjects.Objects) == ObjectAreaTrigger.EnabledObjects.Objects)))
                            {
                                //To avoid "dynamic tree has moved" we do everything in update
                                if (m_endOverlapObjects == null)
                                {
                                    m_endOverlapObjects = new Queue<ObjectData>();
                                }
                                m_endOverlapObjects.Enqueue(data);
                            }
                        }
                    }
                }
            }
        }
        
        public override void UpdateObjectBeforeBox2DStep(float timestep)
        {
            if (GameOwner != GameOwnerEnum.Client)
            {
                // Events queued since the last step are handled before the physics step. Enter
                // events are all handled first, then leave events, so an object that entered and
                // left in the same step fires enter before leave.
                while (m_beginOverlapObjects.Count > 0)
                {
                    ObjectData data = m_beginOverlapObjects.Dequeue();
                    // The object may have been destroyed between the contact and this update; such
                    // entries are dropped without firing.
                    if (!data.TerminationInitiated && !data.IsDisposed)
                    {
                        // Each enter fires two independent checks: the on-enter method with the
                        // on-enter targets, then the general method with the general targets.
                        // Either pair can run without the other.
                        if (CheckScriptTriggerMethodToRunOK(ScriptBridge, data.GetScriptBridge(), ObjectPropertyID.ScriptAreaTriggerMethodToRunOnEnter))
                        {
                            TriggerTargetNodes(ScriptBridge, ObjectPropertyID.ScriptAreaTriggerTargetsToActivateOnEnter);
                        }
                        if (CheckScriptTriggerMethodToRunOK(ScriptBridge, data.GetScriptBridge()))
                        {
                            TriggerTargetNodes(ScriptBridge);
                        }
                    }
                }
                while (m_endOverlapObjects.Count > 0)
                {
                    ObjectData data = m_endOverlapObjects.Dequeue();
                    if (!data.TerminationInitiated && !data.IsDisposed)
                    {
                        // Same two-stage firing as on entry, using the on-leave method and targets
                        // followed by the general pair.
                        if (CheckScriptTriggerMethodToRunOK(ScriptBridge, data.GetScriptBridge(), ObjectPropertyID.ScriptAreaTriggerMethodToRunOnLeave))
                        {
                            TriggerTargetNodes(ScriptBridge, ObjectPropertyID.ScriptAreaTriggerTargetsToActivateOnLeave);
                        }
                        if (CheckScriptTriggerMethodToRunOK(ScriptBridge, data.GetScriptBridge()))
                        {
                            TriggerTargetNodes(ScriptBridge);
                        }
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
            List<ObjectTriggerBase> targetObjects = null;
            // Enter targets are drawn with light blue arrows and leave targets with light green
            // arrows, each list resolved freshly on every edit draw.
            targetObjects = GetTriggerTargetNodes(ObjectPropertyID.ScriptAreaTriggerTargetsToActivateOnEnter);
            for (int i = 0; i < targetObjects.Count; i++)
            {
                this.GameWorld.DrawEditArrowLine(spriteBatch, this, targetObjects[i], Microsoft.Xna.Framework.Color.LightBlue, 1.5f, 3f);
            }
            targetObjects = GetTriggerTargetNodes(ObjectPropertyID.ScriptAreaTriggerTargetsToActivateOnLeave);
            for (int i = 0; i < targetObjects.Count; i++)
            {
                this.GameWorld.DrawEditArrowLine(spriteBatch, this, targetObjects[i], Microsoft.Xna.Framework.Color.LightGreen, 1.5f, 3f);
            }
        }


        public override void Dispose()
        {
            // The collections are cleared and nulled only on the first Dispose; the base disposal
            // still runs on every call.
            if (!IsDisposed)
            {
                if (m_beginOverlapObjects != null)
                {
                    m_beginOverlapObjects.Clear();
                    m_beginOverlapObjects = null;
                }
                if (m_endOverlapObjects != null)
                {
                    m_endOverlapObjects.Clear();
                    m_endOverlapObjects = null;
                }
                if (m_currentOverlappingObjects != null)
                {
                    m_currentOverlappingObjects.Clear();
                    m_currentOverlappingObjects = null;
                }
            }
            base.Dispose();
        }
    }
}
