/*
 * Serves as an attachment point for other joints. It welds its own body to the object named by
 * JointBodyA so it moves with that object, and makes its body static when there is no such object.
 * Distance, pulley, pulley-end, pull and rail joints point at it through their TargetObjectJoint
 * property. When this object's target changes, each of those joints is finalized again so derived
 * data, such as a pulley's stored geometry, is recomputed. In the editor it draws guide lines to
 * those joints and its target, from a list cached for up to a second.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.Objects
{
    public class ObjectTargetObjectJoint : ObjectTransparent
    {
        /// <summary>
        /// Weld between this body and the target's body; null while there is no target.
        /// </summary>
        private Box2D.XNA.WeldJoint m_helperToBodiesWeldJoint = null;

        /// <summary>
        /// The last list returned by GetConnectedJoints. The field below holds when it was built,
        /// and both are used only for cached lookups in edit mode.
        /// </summary>
        private List<ObjectData> m_lastConnectedObjectJoint = null;

        private DateTime m_lastConnectedObjectJointTime = DateTime.MinValue;

        /// <summary>
        /// Map object IDs of the joint types scanned for a TargetObjectJoint that points here. The
        /// scan reads that property from every object of these types.
        /// </summary>
        private static string[] JointsUsingThis = new string[]
        {
            "DISTANCEJOINT",
            "PULLEYJOINT",
            "PULLEYENDJOINT",
            "PULLJOINT",
            "RAILJOINT",
        };

        public ObjectTargetObjectJoint(ObjectDataStartParams startParams)
            : base(startParams, 0.5f)
        {
            ScriptBridge = new ObjectTargetObjectJointScriptBridge(this, (ObjectDataScriptBridge)ScriptBridge);
            Use2XTexture();
        }

        public override void Initialize()
        {
            // Its position is not sent through body sync.
            GameWorld.RemoveBodyToSync(BodyData);

            if (GameWorld.EditMode)
            {
                DoDraw = true;
            }
            else
            {
                DoDraw = false;
            }
        }

        public override void SetProperties()
        {
            Properties.Remove(ObjectPropertyID.Object_BodyType);

            Properties.Add(ObjectPropertyID.JointBodyA, ObjectPropertyID.NONE);
        }

        public ObjectData GetTargetObject()
        {
            int objectID = (int)Properties.Get(ObjectPropertyID.JointBodyA).Value;
            if (objectID == 0)
            {
                return null;
            }

            return GameWorld.GetObjectDataByID(objectID);
        }

        public void SetTargetObject(int objectID)
        {
            Properties.Get(ObjectPropertyID.JointBodyA).Value = objectID;
        }

        /// <summary>
        /// After the rebuild, the joints that refer to this object are finalized again with the
        /// cache bypassed, so a joint added within the last second is not missed.
        /// </summary>
        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
        {
            //If the targeted objectID == this ObjectID => Automatically return 0
            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.JointBodyA)
            {
                int newTargetedObject = (int)propertyChanged.Value;
                if(newTargetedObject == this.ObjectID)
                {
                    propertyChanged.BaseSetValue(0);
                }
            }

            // This runs after the self-target check, so a target reset to 0 leaves the body static
            // with no weld.
            RecreateJoint();

            // Update the extra data of pulley joints when the target object changes
            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.JointBodyA)
            {
                foreach (ObjectData o in GetConnectedJoints(false))
                {
                    o.FinalizeProperties();
                }
            }
        }

        public override void FinalizeProperties()
        {
            RecreateJoint();
        }

        private void RecreateJoint()
        {
            AttachHelperToBodies();
        }

        /// <summary>
        /// If JointBodyA is 0 or names no object, the body becomes static with no weld. A valid ID
        /// makes the body dynamic and welds it at its current position, so it keeps its offset from
        /// the target as the target moves.
        /// </summary>
        private void AttachHelperToBodies()
        {
            DestroyHelperJoint();
            int destinyID = (int)Properties.Get(ObjectPropertyID.JointBodyA).Value;
            ObjectData od = destinyID != 0 ? this.GameWorld.GetObjectDataByID(destinyID) : null;
            Box2D.XNA.Body toBody = od != null ? od.Body : null;

            if ((object)toBody == null)
            {
                this.Body.SetType(Box2D.XNA.BodyType.Static);
                return;
            }
            else
            {
                this.Body.SetType(Box2D.XNA.BodyType.Dynamic);
            }

            Box2D.XNA.WeldJointDef weldJointDef = new Box2D.XNA.WeldJointDef();
            weldJointDef.Initialize(this.Body, toBody, this.Body.GetPosition());
            m_helperToBodiesWeldJoint = (Box2D.XNA.WeldJoint)this.Body.GetWorld().CreateJoint(weldJointDef);
        }

        private void DestroyHelperJoint()
        {
            if (m_helperToBodiesWeldJoint != null)
            {
                // IsRemoved avoids destroying a joint that Box2D has already removed, for example
                // together with the target's body.
                if (!m_helperToBodiesWeldJoint.IsRemoved)
                {
                    this.Body.GetWorld().DestroyJoint(m_helperToBodiesWeldJoint);
                }

                m_helperToBodiesWeldJoint = null;
            }
        }

        /// <summary>
        /// Removes the joint when this object is removed
        /// </summary>
        public override void OnRemoveObject()
        {
            DestroyHelperJoint();
        }

        /// <summary>
        /// Outside edit mode, or when allowCache is false, this always scans. The cached list is
        /// reused only if it is less than one second old and none of its entries is disposed. Every
        /// scan replaces the cache, including scans made with allowCache false.
        /// </summary>
        private List<ObjectData> GetConnectedJoints(bool allowCache)
        {
            if (GameWorld.EditMode)
            {
                if (allowCache)
                {
                    // Return the last returned list if it was built less than a second ago
                    if ((DateTime.Now.Subtract(m_lastConnectedObjectJointTime).TotalSeconds < 1) && m_lastConnectedObjectJoint != null)
                    {
                        // Sanity check - make sure no object in the cached list has been disposed - if not return the cached list
                        bool cacheValid = true;
                        foreach (ObjectData o in m_lastConnectedObjectJoint)
                        {
                            if (o.IsDisposed)
                            {
                                cacheValid = false;
                                break;
                            }
                        }
                        if (cacheValid)
                        {
                            return m_lastConnectedObjectJoint;
                        }
                    }
                }
            }

            List<ObjectData> joints = new List<ObjectData>();

            // A joint counts as connected when its TargetObjectJoint value equals this object's
            // ObjectID.
            foreach (ObjectData od in this.GameWorld.GetObjectDataByMapObjectID(JointsUsingThis))
            {
                int targetID = (int)od.Properties.Get(ObjectPropertyID.TargetObjectJoint).Value;
                if (targetID == this.ObjectID)
                {
                    joints.Add(od);
                }
            }

            m_lastConnectedObjectJoint = joints;
            m_lastConnectedObjectJointTime = DateTime.Now;
            return joints;
        }

        public ObjectData GetConnectedObject()
        {
            int odID = (int)Properties.Get(ObjectPropertyID.JointBodyA).Value;

            if (odID != 0)
            {
                ObjectData od = this.GameWorld.GetObjectDataByID(odID);
                if (od != null)
                {
                    return od;
                }
            }

            return null;
        }

        internal override void EditDrawExtraData(SpriteBatch spriteBatch)
        {
            foreach (ObjectData connectedJoint in GetConnectedJoints(true))
            {
                GameWorld.DrawLine(spriteBatch, this.GetWorldCenterPosition(), connectedJoint.GetWorldCenterPosition(), Color.LightBlue, 1.5f);
            }

            ObjectData otherBody = GetConnectedObject();
            if (otherBody != null)
            {
                GameWorld.DrawLine(spriteBatch, this.GetWorldCenterPosition(), otherBody.GetWorldCenterPosition(), Color.Orange, 1.5f);
                // Highlights the target object in the editor on this pass only.
                this.GameWorld.EditHighlightObjectsOnce.Add(otherBody);
            }
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            // The marker sprite appears only in the editor; Initialize also turns drawing off
            // during play.
            if (this.GameWorld.EditMode)
            {
                base.Draw(spriteBatch, ms);
            }
        }
    }
}
