/*
 * Marks one node of an elevator path, linked forward through NextElevatorPathJoint to the next
 * node, so a run of nodes forms a rail. When an elevator attachment reaches it,
 * OnElevatorAttachmentReached fires the node's target triggers if the script-method check passes.
 * Backward links are found by scanning every object of the same map object type; in the editor
 * that scan result is cached for one second. Editor drawing walks the chain both ways, using a
 * per-object flag that Draw clears, and in game a textured line is drawn to the cached next node.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Tiles;
using Box2D.XNA;
using SFDGameScriptInterface;
using Color = Microsoft.Xna.Framework.Color;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace SFD.Objects
{
    public class ObjectElevatorPathJoint : ObjectTriggerBaseHelper
    {
        Texture2D m_lineTexture;
        public ObjectElevatorPathJoint(ObjectDataStartParams startParams) : base(startParams)
        {
            // Swaps in a path-joint script bridge that wraps the one the base constructor created.
            ScriptBridge = new ObjectElevatorPathJointScriptBridge(this, (ObjectDataScriptBridge)ScriptBridge);
            Use2XTexture();
        }

        public override void Initialize()
        {
            if (!GameWorld.EditMode)
            {
                RemoveFromRenderLayer();
                AddToRenderLayer(0, 3);
            }

            DrawOutsideCameraArea = DrawOutsideEnum.Always;
            //This property should always just remove the body
            GameWorld.RemoveBodyToSync(BodyData);
        }

        public override void SetProperties()
        {
            Properties.Remove(ObjectPropertyID.Object_BodyType);
            Properties.Add(ObjectPropertyID.NextElevatorPathJoint, ObjectPropertyID.NONE);
            Properties.Add(ObjectPropertyID.Delay, ObjectPropertyID.NONE);
            Properties.Add(ObjectPropertyID.JointLineVisual, ObjectPropertyID.NONE);
            Properties.Add(ObjectPropertyID.ScriptElePathJointTriggersToActivateOnEnterPathNode, ObjectPropertyID.NONE);
            Properties.Add(ObjectPropertyID.ScriptElePathJointMethodToRunOnEnterPathNode, ObjectPropertyID.NONE);

            //Event handlers
            Properties.Get(ObjectPropertyID.Delay).ObjectPropertyInstanceValueChangingEvent += ObjectElevatorAttachmentJoint_ObjectPropertyInstanceValueChangingEvent;
        }

        public override bool TriggerNode(BaseObject sender)
        {
            // Path joints are reached by elevators rather than triggered, so a trigger call throws
            // NotSupportedException.
            throw new NotSupportedException("ObjectElevatorPathJoint can't be triggered");
        }

        public void OnElevatorAttachmentReached(ObjectElevatorAttachmentJoint elevatorAttachmentJoint)
        {
            //Activate further await nodes
            if (CheckScriptTriggerMethodToRunOK(ScriptBridge, elevatorAttachmentJoint != null ? elevatorAttachmentJoint.ScriptBridge : null, ObjectPropertyID.ScriptElePathJointMethodToRunOnEnterPathNode))
            {
                TriggerTargetNodes(ScriptBridge, ObjectPropertyID.ScriptElePathJointTriggersToActivateOnEnterPathNode);
            }
        }

        void ObjectElevatorAttachmentJoint_ObjectPropertyInstanceValueChangingEvent(ObjectPropertyInstanceValueChangingEventArgs args)
        {
            if (args.NewValue is int)
            {
                int intVal = (int)args.NewValue;
                // Negative values become 0 of the same type, e.g. -3 becomes 0 and -1.5f becomes
                // 0.0f; values that are not int are treated as float.
                if (intVal < 0)
                {
                    args.NewValue = 0;
                }
            }
            else
            {
                float floatVal = (float)args.NewValue;
                if (floatVal < 0)
                {
                    args.NewValue = 0.0f;
                }
            }
        }

        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
        {
            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.JointLineVisual)
            {
                // Only the line visual is handled here; other property changes are left alone.
                UpdateLineTexture();
            }
            
        }

        public string GetOnElevatorReachedMethod()
        {
            return (string)Properties.Get(ObjectPropertyID.ScriptElePathJointMethodToRunOnEnterPathNode).Value;
        }

        public void SetOnElevatorReachedMethod(string method)
        {
            Properties.Get(ObjectPropertyID.ScriptElePathJointMethodToRunOnEnterPathNode).Value = method;
        }

        public void SetLineVisual(LineVisual lineVisual)
        {
            Properties.Get(ObjectPropertyID.JointLineVisual).Value = ObjectProperties.GetLineVisual(lineVisual);
        }

        public LineVisual GetLineVisual()
        {
            return ObjectProperties.GetLineVisual((string)Properties.Get(ObjectPropertyID.JointLineVisual).Value);
        }

        void UpdateLineTexture()
        {
            string lineVisual = (string)Properties.Get(ObjectPropertyID.JointLineVisual).Value;
            // Both "NONE" and "MagentaPixel" mean no line is drawn.
            if (lineVisual == "NONE" || lineVisual == "MagentaPixel")
            {
                m_lineTexture = null;
            }
            else
            {
                m_lineTexture = Textures.GetTexture(lineVisual);
            }

            // The next node used by Draw is cached here, so it is refreshed only when the line
            // visual changes or on finalize.
            m_drawNextPathJoint = GetNextPathJoint();
        }

        public override void FinalizeProperties()
        {
            //Inform all connected ObjectElevatorAttachmentJoints that this has been finalized
            foreach (ObjectData objectData in GameWorld.GetObjectDataByMapObjectID("ELEVATORATTACHMENTJOINT"))
            {
                if (objectData.Properties.Exists(ObjectPropertyID.TargetElevatorPathJoint) && (int)objectData.Properties.Get(ObjectPropertyID.TargetElevatorPathJoint).Value == ObjectID)
                {
                    objectData.FinalizeProperties();
                }
            }
            UpdateLineTexture();
        }

        public ObjectElevatorPathJoint GetNextPathJoint()
        {
            int id = (int)Properties.Get(ObjectPropertyID.NextElevatorPathJoint).Value;
            if (id != 0)
            {
                ObjectData data = GameWorld.GetObjectDataByID(id);
                // An id that no longer resolves to a path joint returns null, which ends the
                // chain.
                if (data != null && data is ObjectElevatorPathJoint)
                {
                    return (ObjectElevatorPathJoint)data;
                }
            }
            return null;
        }

        public ObjectElevatorPathJoint GetPrevPathJoint()
        {
            List<ObjectElevatorPathJoint> parentObjectsInChain = GetParentObjectInChain();
            if (parentObjectsInChain.Count > 0)
            {
                // When several nodes point here, only the first one found by the scan is returned.
                return parentObjectsInChain[0];
            }
            return null;
        }

        /// <summary>
        /// Gets path joints who points to this path joint - Slow function
        /// </summary>
        /// <returns></returns>
        List<ObjectElevatorPathJoint> m_parentObjectsInChain;
        DateTime m_parentObjectsInChainCacheTime = DateTime.MinValue;
        /// <summary>
        /// Returns one shared list that is cleared and refilled on each refresh, so callers should
        /// not keep it between calls.
        /// </summary>
        List<ObjectElevatorPathJoint> GetParentObjectInChain()
        {
            if (m_parentObjectsInChain == null)
            {
                m_parentObjectsInChain = new List<ObjectElevatorPathJoint>();
            }

            // Outside the editor the scan runs on every call; in the editor it runs at most once a
            // second and otherwise returns the cached list.
            if ((DateTime.Now - m_parentObjectsInChainCacheTime).TotalSeconds > 1.0 || !GameWorld.EditMode)
            {
                m_parentObjectsInChain.Clear();

                foreach (ObjectData data in GameWorld.GetObjectDataByMapObjectID(MapObjectID))
                {
                    if (data is ObjectElevatorPathJoint)
                    {
                        ObjectElevatorPathJoint nextJoint = ((ObjectElevatorPathJoint)data).GetNextPathJoint();
                        if (nextJoint == this)
                        {
                            m_parentObjectsInChain.Add((ObjectElevatorPathJoint)data);
                        }
                    }
                }

                m_parentObjectsInChainCacheTime = DateTime.Now;
            }

            return m_parentObjectsInChain;

        }

        internal Tuple<Vector2,Vector2> GetRailLine()
        {
            ObjectData nextJoint = GetNextPathJoint();
            if (nextJoint != null)
            {
                // Returns the pair of positions from this node to the next one, or null at the end
                // of the chain.
                return new Tuple<Vector2, Vector2>(this.GetWorldPosition(), nextJoint.GetWorldPosition());
            }
            return null;
        }


        bool m_drawnAlready;
        ObjectElevatorPathJoint m_drawNextPathJoint;
        internal override void EditDrawExtraData(SpriteBatch spriteBatch)
        {
            // The flag stops the recursion through parents and next nodes from looping when the
            // chain forms a cycle.
            if (m_drawnAlready)
            {
                //Avoid infinite recursion
                return;
            }

            m_drawnAlready = true;
            List<ObjectElevatorPathJoint> scanOnce = GetParentObjectInChain();

            foreach (ObjectElevatorPathJoint data in scanOnce)
            {
                if (!data.m_drawnAlready)
                {
                    // Parents are drawn first, so the whole chain is drawn whichever node is
                    // selected.
                    data.EditDrawExtraData(spriteBatch);
                }
            }

            ObjectElevatorPathJoint nextJoint = GetNextPathJoint();
            if (nextJoint != null)
            {
                GameWorld.DrawEditArrowLine(spriteBatch, this, nextJoint, Color.LightBlue, 1.5f, 3.0f);
                nextJoint.EditDrawExtraData(spriteBatch);
            }

            // Also draws this node's links to the trigger nodes it activates on enter.
            this.EditDrawExtraData(spriteBatch, ObjectPropertyID.ScriptElePathJointTriggersToActivateOnEnterPathNode);
        }


        public override void Draw(SpriteBatch spriteBatch,float ms)
        {
            if (GameWorld.EditMode == true)
            {
                base.Draw(spriteBatch, ms);
                // Clearing the flag in edit mode lets the chain be drawn again on a later pass.
                m_drawnAlready = false;
            }

            // The line is skipped if the cached next node has been disposed.
            if (m_lineTexture != null && m_drawNextPathJoint != null && !m_drawNextPathJoint.IsDisposed)
            {
                Vector2 p1 = GetWorldPosition();
                Vector2 p2 = m_drawNextPathJoint.GetWorldPosition();
                GameWorld.DrawLineTexture(spriteBatch, p1, p2, Color.Gray, m_lineTexture);
            }
        }

        public override void Dispose()
        {
            // The handler is removed only on the first Dispose, so Properties is not touched again
            // on repeat calls.
            if (!IsDisposed)
            {
                Properties.Get(ObjectPropertyID.Delay).ObjectPropertyInstanceValueChangingEvent -= ObjectElevatorAttachmentJoint_ObjectPropertyInstanceValueChangingEvent;
            }
            base.Dispose();
        }
    }
}
