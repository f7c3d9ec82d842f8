/*
 * Turns a helper object into a Box2D distance joint between the body named by its own JointBodyA
 * (or the world ground body) and the body named by the JointBodyA of a linked
 * ObjectTargetObjectJoint. On the non-client side, UpdateJointExtraData measures local anchors and
 * rest length from the two helpers' current positions and stores them as five floats in ExtraData.
 * CreateJoint rebuilds the joint only from that stored string, so both sides build the same joint
 * from the same numbers. Each property change or finalize runs RecreateJoint, which tears down and
 * rebuilds both the distance joint and a weld that pins the helper to body A.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Tiles;
using Box2D.XNA;

namespace SFD.Objects
{
    public class ObjectDistanceJoint : ObjectTransparent
    {
        /// <summary>
        /// Swaps in a joint-specific script bridge that wraps the one the base constructor created.
        /// </summary>
        public ObjectDistanceJoint(ObjectDataStartParams startParams) : base(startParams, 0.5f)
        {
            ScriptBridge = new ObjectDistanceJointScriptBridge(this, (ObjectDataScriptBridge)ScriptBridge);
            Use2XTexture();
        }

        public override void Initialize()
        {
            // Outside the editor the helper moves to render layer 0,3 so the rope line it draws
            // sits in that layer.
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
            // NONE as the second argument is how every added property here is registered;
            // TargetObjectJoint holds an object id, 0 meaning unset.
            Properties.Add(ObjectPropertyID.TargetObjectJoint, ObjectPropertyID.NONE);
            Properties.Add(ObjectPropertyID.JointBodyA, ObjectPropertyID.NONE);
            Properties.Add(ObjectPropertyID.JointLineVisual, ObjectPropertyID.NONE);
            Properties.Add(ObjectPropertyID.DistanceJointLengthType, ObjectPropertyID.NONE);
            Properties.Add(ObjectPropertyID.ExtraData, ObjectPropertyID.NONE);
        }

        public void SetDistanceJointLengthType(DistanceJointLengthType value)
        {
            Properties.Get(ObjectPropertyID.DistanceJointLengthType).Value = value.ToString();
        }

        public DistanceJointLengthType GetDistanceJointLengthType()
        {
            // Fixed is the fallback when the stored string is empty or matches no enum name.
            DistanceJointLengthType type = DistanceJointLengthType.Fixed;
            string val = (string)Properties.Get(ObjectPropertyID.DistanceJointLengthType).Value;

            foreach (DistanceJointLengthType item in EnumUtil.GetValues<DistanceJointLengthType>())
            {
                // Matching is by exact, case-sensitive enum name, the same form
                // SetDistanceJointLengthType writes.
                if (item.ToString() == val)
                {
                    type = item;
                    break;
                }
            }

            return type;
        }

        public void SetLineVisual(LineVisual lineVisual)
        {
            Properties.Get(ObjectPropertyID.JointLineVisual).Value = ObjectProperties.GetLineVisual(lineVisual);
        }

        public LineVisual GetLineVisual()
        {
            return ObjectProperties.GetLineVisual((string)Properties.Get(ObjectPropertyID.JointLineVisual).Value);
        }

        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
        {
            // A line visual change only swaps the texture and returns early, so the physics joint
            // is not rebuilt for it.
            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.JointLineVisual)
            {
                UpdateLineTexture();
                return;
            }


            //Prevent Joint from attatching self
            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.TargetJoint)
            {
                int id = (int)propertyChanged.Value;
                if (id == ObjectID)
                {
                    // An id equal to this object's own id is reset to 0, so the helper can never
                    // target itself.
                    propertyChanged.BaseSetValue(0);
                }
            }

            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.TargetJoint ||
                propertyChanged.Base.PropertyID == (int)ObjectPropertyID.JointBodyA)
            {
                // Anchors and length are remeasured only when one of the two connection ids
                // changes; any other property change rebuilds the joint from the ExtraData already
                // stored.
                UpdateJointExtraData();
            }

            RecreateJoint();
        }


        Texture2D m_lineTexture;
        void UpdateLineTexture()
        {
            string lineVisual = (string)Properties.Get(ObjectPropertyID.JointLineVisual).Value;
            // The string "NONE" means no line is drawn; any other value is looked up as a texture
            // name.
            if (lineVisual == "NONE")
            {
                m_lineTexture = null;
                return;
            }
            else
            {
                m_lineTexture = Textures.GetTexture(lineVisual);
            }
        }

        Joint m_currentDistanceJoint;
        ObjectTargetObjectJoint m_currentTargetObjectJoint;
        /// <summary>
        /// Order matters: the old distance joint must be destroyed before a new one is created so
        /// two never coexist, and the helper weld is rebuilt last.
        /// </summary>
        void RecreateJoint()
        {
            UpdateLineTexture();
            DestroyJoint();
            CreateJoint();
            AttachHelperToBodies();
        }

        public enum DistanceJointLengthType
        {
            Fixed,
            Elastic
        }

        void CreateJoint()
        {
            // The target is cached in this field even if no joint ends up being created below.
            m_currentTargetObjectJoint = GetConnectedTargetObjectJoint();
            ObjectData targetData = m_currentTargetObjectJoint;
            if (targetData != null)
            {
                int id1 = (int)Properties.Get(ObjectPropertyID.JointBodyA).Value;
                int id2 = (int)targetData.Properties.Get(ObjectPropertyID.JointBodyA).Value;

                ObjectData data1 = id1 != 0 ? GameWorld.GetObjectDataByID(id1) : null;
                ObjectData data2 = id2 != 0 ? GameWorld.GetObjectDataByID(id2) : null;
                Body body1 = data1 != null ? data1.Body : null;
                Body body2 = data2 != null ? data2.Body : null;

                // If JointBodyA names an object that is gone or has no body, no joint is made;
                // only an id of 0 falls back to the ground body. The target's own JointBodyA must
                // resolve to a body, and the two bodies must differ.
                if ((id1 == 0 && body1 == null) || (id1 != 0 && body1 != null))
                {
                    if (body1 == null)
                    {
                        body1 = Body.GetWorld().GroundBody;
                    }
                    if (body1 != null && body2 != null && body1 != body2)
                    {
                        Vector2 p1 = Vector2.Zero;
                        Vector2 p2 = Vector2.Zero;
                        float length = 0.0f;

                        string extraData = (string)Properties.Get(ObjectPropertyID.ExtraData).Value;
                        float[] points = Converter.StringToFloatArray(extraData);
                        // ExtraData layout is anchorA.x, anchorA.y, anchorB.x, anchorB.y, length,
                        // e.g. "0,0,0,0,5" gives zero local anchors and a rest length of 5.
                        if (points.Length == 5)
                        {
                            p1.X = points[0];
                            p1.Y = points[1];
                            p2.X = points[2];
                            p2.Y = points[3];
                            length = points[4];
                        }
                        else
                        {
                            // An empty string is the normal "no joint" value written by
                            // UpdateJointExtraData, so it returns quietly; only malformed
                            // non-empty data logs a warning.
                            if (string.IsNullOrEmpty(extraData) == false)
                            {
                                ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "DistanceJoint could not parse data '" + extraData + "'");
                            }
                            return;
                        }

                        DistanceJointLengthType lengthType = GetDistanceJointLengthType();
                        if (lengthType == DistanceJointLengthType.Elastic)
                        {
                            // Both branches use 20 Hz and 0.95 damping; they differ only in the
                            // joint type, MaxDistanceJointDef for Elastic and DistanceJointDef for
                            // Fixed.
                            MaxDistanceJointDef jointDef = new MaxDistanceJointDef();
                            jointDef.bodyA = body1;
                            jointDef.bodyB = body2;
                            jointDef.localAnchorA = p1;
                            jointDef.localAnchorB = p2;
                            jointDef.length = length;
                            jointDef.frequencyHz = 20.0f;
                            jointDef.dampingRatio = 0.95f;
                            m_currentDistanceJoint = Body.GetWorld().CreateJoint(jointDef);
                        }
                        else
                        {
                            DistanceJointDef jointDef = new DistanceJointDef();
                            jointDef.bodyA = body1;
                            jointDef.bodyB = body2;
                            jointDef.localAnchorA = p1;
                            jointDef.localAnchorB = p2;
                            jointDef.length = length;
                            jointDef.frequencyHz = 20.0f;
                            jointDef.dampingRatio = 0.95f;
                            m_currentDistanceJoint = Body.GetWorld().CreateJoint(jointDef);
                        }
                    }
                }
            }
        }


        void DestroyJoint()
        {
            if (m_currentDistanceJoint != null)
            {
                // A joint the world has already removed is not destroyed a second time; the
                // reference is cleared either way.
                if (!m_currentDistanceJoint.IsRemoved)
                {
                    Body.GetWorld().DestroyJoint(m_currentDistanceJoint);
                }
                m_currentDistanceJoint = null;
            }
        }

        WeldJoint m_helperToBodiesWeldJoint;
        /// <summary>
        /// Welds the helper's own body to body A, or to the ground body when JointBodyA is 0 or
        /// unresolved, anchored at the helper's current position, so the helper stays fixed
        /// relative to that body.
        /// </summary>
        void AttachHelperToBodies()
        {
            DestroyHelperJoint();
            int id1 = (int)Properties.Get(ObjectPropertyID.JointBodyA).Value;
            ObjectData data1 = id1 != 0 ? GameWorld.GetObjectDataByID(id1) : null;
            Body body1 = data1 != null ? data1.Body : null;
            if (body1 == null)
            {
                body1 = Body.GetWorld().GroundBody;
            }

            WeldJointDef jointDef = new WeldJointDef();
            jointDef.Initialize(Body, body1, Body.GetPosition());
            m_helperToBodiesWeldJoint = (WeldJoint)Body.GetWorld().CreateJoint(jointDef);
        }

        void DestroyHelperJoint()
        {
            if (m_helperToBodiesWeldJoint != null)
            {
                if (!m_helperToBodiesWeldJoint.IsRemoved)
                {
                    Body.GetWorld().DestroyJoint(m_helperToBodiesWeldJoint);
                }
                m_helperToBodiesWeldJoint = null;
            }
        }

        /// <summary>
        /// Destroying the object tears down both joints, while removal below drops only the weld
        /// and leaves the distance joint in place.
        /// </summary>
        public override void OnDestroyObject()
        {
            DestroyJoint();
            DestroyHelperJoint();
        }

        public override void OnRemoveObject()
        {
            DestroyHelperJoint();
        }


        public override void FinalizeProperties()
        {
            // ExtraData must be recomputed before RecreateJoint, because CreateJoint reads anchors
            // and length only from that string.
            UpdateJointExtraData();
            RecreateJoint();
        }

        void UpdateJointExtraData()
        {
            // Clients keep the ExtraData they already hold and never remeasure, so their joint
            // uses the same numbers as the other side.
            if (GameOwner == GameOwnerEnum.Client)
            {
                return;
            }

            // Stays empty when the target or bodies don't resolve, which makes CreateJoint skip
            // the joint.
            string extraData = "";

            ObjectData targetData = GetConnectedTargetObjectJoint();
            if (targetData != null)
            {
                int id1 = (int)Properties.Get(ObjectPropertyID.JointBodyA).Value;
                int id2 = (int)targetData.Properties.Get(ObjectPropertyID.JointBodyA).Value;

                ObjectData data1 = id1 != 0 ? GameWorld.GetObjectDataByID(id1) : null;
                ObjectData data2 = id2 != 0 ? GameWorld.GetObjectDataByID(id2) : null;
                Body body1 = data1 != null ? data1.Body : null;
                Body body2 = data2 != null ? data2.Body : null;

                if ((id1 == 0 && body1 == null) || (id1 != 0 && body1 != null))
                {
                    if (body1 == null)
                    {
                        body1 = Body.GetWorld().GroundBody;
                    }

                    if (body1 != null && body2 != null && body1 != body2)
                    {
                        DistanceJointDef jointDef = new DistanceJointDef();
                        // World anchors are this helper's position and the target helper's
                        // position; Initialize converts them to local anchors on each body and
                        // sets length to their distance, e.g. helpers at (2,0) and (5,4) give a
                        // length of 5.
                        jointDef.Initialize(body1, body2, Body.GetPosition(), targetData.Body.GetPosition());

                        // Anchors are rounded to five decimals before storing; the length is
                        // stored unrounded.
                        extraData = Converter.FloatArrayToString(new float[]
                        {
                            (float)Math.Round(jointDef.localAnchorA.X,5),
                            (float)Math.Round(jointDef.localAnchorA.Y,5),
                            (float)Math.Round(jointDef.localAnchorB.X,5),
                            (float)Math.Round(jointDef.localAnchorB.Y,5),
                            jointDef.length
                        });
                    }
                }
            }

            Properties.Get(ObjectPropertyID.ExtraData).Value = extraData;
        }

        public void SetConnectedTargetObjectJoint(int objectID)
        {
            ObjectData data = GameWorld.GetObjectDataByID(objectID);
            // Any id that doesn't resolve to an ObjectTargetObjectJoint is stored as 0.
            if (data != null && data is ObjectTargetObjectJoint)
            {
                Properties.Get(ObjectPropertyID.TargetObjectJoint).Value = objectID;
            }
            else
            {
                Properties.Get(ObjectPropertyID.TargetObjectJoint).Value = 0;
            }
        }

        public ObjectTargetObjectJoint GetConnectedTargetObjectJoint()
        {
            int id = (int)Properties.Get(ObjectPropertyID.TargetObjectJoint).Value;
            if (id != 0)
            {
                ObjectData data = GameWorld.GetObjectDataByID(id);
                // The type is checked again on read, because the stored id may later point at a
                // removed or different object.
                if (data != null && data is ObjectTargetObjectJoint)
                {
                    return (ObjectTargetObjectJoint)data;
                }
            }
            return null;
        }


        public void SetTargetObject(int objectID)
        {
            Properties.Get(ObjectPropertyID.JointBodyA).Value = objectID;
        }

        public ObjectData GetTargetObject()
        {
            int id = (int)Properties.Get(ObjectPropertyID.JointBodyA).Value;
            if (id != 0)
            {
                return GameWorld.GetObjectDataByID(id);
            }
            return null;
        }

        internal override void EditDrawExtraData(SpriteBatch spriteBatch)
        {
            ObjectData targetData = GetConnectedTargetObjectJoint();
            if (targetData != null)
            {
                // In the editor, a light blue line marks the link to the target joint and an
                // orange line marks the link to body A, which is also highlighted.
                GameWorld.DrawLine(spriteBatch, this.GetWorldCenterPosition(), targetData.GetWorldCenterPosition(), Color.LightBlue, 1.5f);
            }

            targetData = GetTargetObject();
            if (targetData != null)
            {
                GameWorld.DrawLine(spriteBatch, this.GetWorldCenterPosition(), targetData.GetWorldCenterPosition(), Color.Orange, 1.5f);
                GameWorld.EditHighlightObjectsOnce.Add(targetData);
            }
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            if (m_currentDistanceJoint != null)
            {
                if (m_lineTexture != null)
                {
                    // Each anchor is pushed forward by its body's velocity times the leftover
                    // timestep, so the line follows the bodies between physics steps.
                    GameWorld.DrawLineTexture(spriteBatch,
                    Converter.Box2DToWorld(m_currentDistanceJoint.GetAnchorA() + m_currentDistanceJoint.GetBodyA().GetLinearVelocity() * GameWorld.DrawingBox2DSimulationTimestepOver),
                    Converter.Box2DToWorld(m_currentDistanceJoint.GetAnchorB() + m_currentDistanceJoint.GetBodyB().GetLinearVelocity() * GameWorld.DrawingBox2DSimulationTimestepOver),
                        Color.Gray,
                        m_lineTexture);
                }

                // Clears the reference when the world has removed the joint, so later frames skip
                // drawing it.
                if (m_currentDistanceJoint.IsRemoved)
                {
                    m_currentDistanceJoint = null;
                }
            }

            // The helper's own sprite is drawn only in the editor; in game only the line is
            // visible.
            if (GameWorld.EditMode == true)
            {
                base.Draw(spriteBatch, ms);
            }
        }

        public override void Dispose()
        {
            m_lineTexture = null;
            base.Dispose();
        }
    }
}
