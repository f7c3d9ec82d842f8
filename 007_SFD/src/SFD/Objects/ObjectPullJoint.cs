/*
 * Pulls two physics bodies toward each other with a pair of Box2D mouse joints, each anchored to
 * the world's ground body. The pull runs between the body named by JointBodyA and the body named
 * by the target object's own JointBodyA property. Property changes and FinalizeProperties go
 * through RecreateJoint, which rebuilds the mouse joints from the four-float ExtraData string and
 * welds this object to body A. UpdateObject then moves each joint's target to the other body's
 * anchor every frame and can raise the force with distance. Draw renders a line along the first
 * joint.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Tiles;
using Box2D.XNA;

namespace SFD.Objects
{
    public class ObjectPullJoint : ObjectTransparent
    {
        /// <summary>
        /// Anchor in m_targetObjectA's local coordinates, taken from ExtraData entries 0 and 1;
        /// joint 0 holds A here, and joint 1 is aimed at its world position.
        /// </summary>
        Vector2 m_localAnchorA = Vector2.Zero;
        /// <summary>
        /// Anchor in m_targetObjectB's local coordinates, taken from ExtraData entries 2 and 3;
        /// joint 1 holds B here, and joint 0 is aimed at its world position.
        /// </summary>
        Vector2 m_localAnchorB = Vector2.Zero;

        /// <summary>
        /// Null means Draw falls back to a plain two-pixel line.
        /// </summary>
        Texture2D m_lineTexture = null;

        /// <summary>
        /// Cached Force property value, used as the base max force in UpdateObject.
        /// </summary>
        float m_currentForce = 0.0f;
        float m_currentForcePerDistance = 0.0f;

        /// <summary>
        /// Bodies held by joint 0 (A) and joint 1 (B); UpdateObject tears the joints down once
        /// either is disposed.
        /// </summary>
        ObjectData m_targetObjectA = null;
        ObjectData m_targetObjectB = null;

        /// <summary>
        /// Always holds joint 0 (pulls A) then joint 1 (pulls B); null until the first successful
        /// CreateJoint, and emptied rather than nulled by DestroyJoint.
        /// </summary>
        List<MouseJoint> m_currentMouseJoints = null;

        /// <summary>
        /// Extra force from the previous update, stored after the 10% boost; UpdateObject compares
        /// against it.
        /// </summary>
        float m_lastExtraForce = 0.0f;

        /// <summary>
        /// Weld that keeps this object's own body fixed to body A, or to the ground when A is
        /// missing.
        /// </summary>
        WeldJoint m_helperToBodiesWeldJoint = null;

        public ObjectPullJoint(ObjectDataStartParams startParams)
            : base(startParams, 0.5f)
        {
            this.ScriptBridge = new ObjectPullJointScriptBridge(this, (ObjectDataScriptBridge)base.ScriptBridge);
            this.Use2XTexture();
        }

        public override void Initialize()
        {
            if (!GameWorld.EditMode)
            {
                this.RemoveFromRenderLayer();
                this.AddToRenderLayer(0, 3);
            }
            GameWorld.RemoveBodyToSync(this.BodyData);
        }

        /// <summary>
        /// The two validators clamp negative Force and ForcePerDistance values to zero before they
        /// are stored; Dispose detaches them.
        /// </summary>
        public override void SetProperties()
        {
            this.Properties.Remove(ObjectPropertyID.Object_BodyType);
            this.Properties.Add(ObjectPropertyID.JointBodyA, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.TargetObjectJoint, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.Force, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.ForcePerDistance, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.JointLineVisual, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.ExtraData, ObjectPropertyID.NONE);
            Properties.Get(ObjectPropertyID.Force).ObjectPropertyInstanceValueChangingEvent += new ObjectPropertyInstanceValueChangingEvent(ObjectPullJoint_PropertyForceValidator);
            Properties.Get(ObjectPropertyID.ForcePerDistance).ObjectPropertyInstanceValueChangingEvent += new ObjectPropertyInstanceValueChangingEvent(ObjectPullJoint_PropertyForceValidator);
        }

        /// <summary>
        /// For example, an incoming value of -5 is replaced by 0, while 0 and positive values pass
        /// unchanged.
        /// </summary>
        private void ObjectPullJoint_PropertyForceValidator(ObjectPropertyInstanceValueChangingEventArgs args)
        {
            if ((float)args.NewValue < 0f)
            {
                args.NewValue = 0f;
            }
        }

        
        /// <summary>
        /// A JointLineVisual change only swaps the texture and returns. Any other property,
        /// including ExtraData itself, falls through to a full RecreateJoint. Changing either body
        /// id first recomputes the ExtraData anchors.
        /// </summary>
        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
        {
            if(propertyChanged.Base.PropertyID == (int)ObjectPropertyID.JointLineVisual)
            {
                this.UpdateLineTexture();
                return;
            }
            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.ForcePerDistance)
            {
                m_currentForcePerDistance = (float)propertyChanged.Value;
            }
            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.Force)
            {
                m_currentForce = (float)propertyChanged.Value;
            }
            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.JointBodyA || propertyChanged.Base.PropertyID == (int)ObjectPropertyID.TargetObjectJoint)
            {
                UpdateJointExtraData();
            }
            RecreateJoint();
        }

        /// <summary>
        /// The literal "NONE" clears the texture; any other name is looked up in Textures.
        /// </summary>
        void UpdateLineTexture()
        {
            string textureName = (string)Properties.Get(ObjectPropertyID.JointLineVisual).Value;
            if (textureName == "NONE")
            {
                m_lineTexture = null;
                return;
            }
            m_lineTexture = Textures.GetTexture(textureName);
        }

        public void SetLineVisual(LineVisual lineVisual)
        {
            Properties.Get(ObjectPropertyID.JointLineVisual).Value = ObjectProperties.GetLineVisual(lineVisual);
        }
        public LineVisual GetLineVisual()
        {
            return ObjectProperties.GetLineVisual((string)Properties.Get(ObjectPropertyID.JointLineVisual).Value);
        }
        public float GetForce()
        {
            return (float)this.Properties.Get(ObjectPropertyID.Force).Value;
        }
        /// <summary>
        /// Clamps the same way as the property validator, so callers can pass negative values
        /// without an error.
        /// </summary>
        public void SetForce(float value)
        {
            if (value < 0f)
            {
                value = 0f;
            }
            this.Properties.Get(ObjectPropertyID.Force).Value = value;
        }
        public float GetForcePerDistance()
        {
            return (float)this.Properties.Get(ObjectPropertyID.ForcePerDistance).Value;
        }
        public void SetForcePerDistance(float value)
        {
            if (value < 0f)
            {
                value = 0f;
            }
            this.Properties.Get(ObjectPropertyID.ForcePerDistance).Value = value;
        }

        /// <summary>
        /// RecreateJoint destroys the joints before creating new ones so two pairs never act at
        /// once. The weld is rebuilt last, and AttachHelperToBodies removes the old weld itself.
        /// </summary>
        void RecreateJoint()
        {
            this.UpdateLineTexture();
            this.DestroyJoint();
            this.CreateJoint();
            this.AttachHelperToBodies();
        }
        /// <summary>
        /// Updates are switched off first, so that every early return leaves the object idle. They
        /// are switched back on only after both mouse joints exist. This needs both ids to be
        /// nonzero and resolvable, the target's own JointBodyA to resolve, and ExtraData to parse
        /// to exactly four floats.
        /// </summary>
        void CreateJoint()
        {
            this.DisableUpdateObject();
            int ObjectA = (int)Properties.Get(ObjectPropertyID.JointBodyA).Value;
            int ObjectB = (int)Properties.Get(ObjectPropertyID.TargetObjectJoint).Value;
            ObjectData objA = ObjectA == 0 ? null : GameWorld.GetObjectDataByID(ObjectA);
            ObjectData objB = ObjectB == 0 ? null : GameWorld.GetObjectDataByID(ObjectB);
            if (objA != null && objB != null)
            {
                // The second pulled body is not the target object itself but the object that the
                // target names in its own JointBodyA.
                ObjectData tmpObj = GameWorld.GetObjectDataByID((int)objB.Properties.Get(ObjectPropertyID.JointBodyA).Value);
                if (tmpObj != null)
                {
                    string data = (string)Properties.Get(ObjectPropertyID.ExtraData).Value;
                    float[] joinData = Converter.StringToFloatArray(data);
                    if (joinData.Length == 4)
                    {
                        m_localAnchorA.X = joinData[0];
                        m_localAnchorA.Y = joinData[1];
                        m_localAnchorB.X = joinData[2];
                        m_localAnchorB.Y = joinData[3];
                    }
                    else
                    {
                        // An empty ExtraData (as written when objects were missing) aborts
                        // silently; any other length logs a warning.
                        if (!string.IsNullOrEmpty(data))
                        {
                            ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "PullJoint failed to parse extraData " + data);
                        }
                        return;
                    }

                    if (m_currentMouseJoints == null)
                    {
                        m_currentMouseJoints = new List<MouseJoint>();
                    }

                    // Joint 0 drags A's anchor point toward its target. That target starts at the
                    // target object's position and is replaced by B's anchor on the first
                    // UpdateObject.
                    MouseJointDef def = new MouseJointDef();
                    def.target = objB.Body.GetPosition();
                    def.localAnchor = m_localAnchorA;
                    // Only the flat Force value here; the distance-based term is added per frame
                    // in UpdateObject when ForcePerDistance is above zero.
                    def.maxForce = (float)Properties.Get(ObjectPropertyID.Force).Value;
                    def.dampingRatio = 1;
                    def.frequencyHz = 20;
                    def.collideConnected = true;
                    def.bodyA = Body.GetWorld().GroundBody; //We must specify a body, as bodyA and bodyB cannot be the same, just supply the world.
                    def.bodyB = objA.Body;//This is the body that the joint function is attached to.
                    m_currentMouseJoints.Add((MouseJoint)Body.GetWorld().CreateJoint(def));
                    m_targetObjectA = objA;

                    // Joint 1 mirrors joint 0. It drags B's anchor toward this object's position
                    // until UpdateObject retargets it to A's anchor.
                    MouseJointDef def2 = new MouseJointDef();
                    def2.target = this.Body.GetPosition();
                    def2.localAnchor = m_localAnchorB;
                    def2.maxForce = (float)Properties.Get(ObjectPropertyID.Force).Value;
                    def2.dampingRatio = 1;
                    def2.frequencyHz = 20;
                    def2.collideConnected = true;
                    def2.bodyA = Body.GetWorld().GroundBody; //We must specify a body, as bodyA and bodyB cannot be the same, just supply the world.
                    def2.bodyB = tmpObj.Body;//This is the body that the joint function is attached to.
                    m_currentMouseJoints.Add((MouseJoint)Body.GetWorld().CreateJoint(def2));
                    m_targetObjectB = tmpObj;

                    EnableUpdateObject();
                }
            }
        }
        /// <summary>
        /// Each frame the two joints are aimed at each other's anchors, so A and B converge.
        /// Distance is measured between body origins, not anchors. Example: Force 10,
        /// ForcePerDistance 2, distance 5 gives an extra of 10. If the last extra was 8, that
        /// becomes 11 and the max force is 21. The next frame at the same distance sees 10 not
        /// above 11, so the max force drops to 20.
        /// </summary>
        public override void UpdateObject(float ms)
        {
            if (m_currentMouseJoints != null && m_currentMouseJoints.Count > 0)
            {
                // Stops the pull and per-frame updates when either body is gone, since the stored
                // anchors refer to it.
                if (m_targetObjectA.IsDisposed || m_targetObjectB.IsDisposed)
                {
                    this.DestroyJoint();
                    this.DisableUpdateObject();
                    return;
                }

                m_currentMouseJoints[0].SetTarget(m_targetObjectB.Body.GetWorldPoint(m_localAnchorB));
                m_currentMouseJoints[1].SetTarget(m_targetObjectA.Body.GetWorldPoint(m_localAnchorA));

                if (m_currentForcePerDistance > 0)
                {
                    float extraForce = (Vector2.Distance(m_targetObjectA.Body.GetPosition(), m_targetObjectB.Body.GetPosition()) * m_currentForcePerDistance);
                    //Snap to extraforce
                    if(m_lastExtraForce < extraForce)
                    {
                        extraForce *= 1.1f;
                    }
                    m_currentMouseJoints[0].SetMaxForce(m_currentForce + extraForce);
                    m_currentMouseJoints[1].SetMaxForce(m_currentForce + extraForce);
                    m_lastExtraForce = extraForce;
                }
            }
        }

        /// <summary>
        /// Joints the world has already removed, for example with a destroyed body, are skipped to
        /// avoid destroying them twice. The list is cleared but kept for reuse.
        /// </summary>
        void DestroyJoint()
        {
            if (m_currentMouseJoints != null)
            {
                foreach (Joint m_joint in m_currentMouseJoints)
                {
                    if (!m_joint.IsRemoved)
                    {
                        Body.GetWorld().DestroyJoint(m_joint);
                    }
                }
                m_currentMouseJoints.Clear();
            }
        }

        /// <summary>
        /// Client-side objects leave ExtraData as it is. Otherwise this stores this object's
        /// position in A's local frame and the target object's position in B's local frame as four
        /// floats. Any missing object writes an empty string, which CreateJoint treats as "no
        /// joint" without warning.
        /// </summary>
        void UpdateJointExtraData()
        {
            if (this.GameOwner == GameOwnerEnum.Client)
                return;

            int objectA = (int)Properties.Get(ObjectPropertyID.JointBodyA).Value;
            int objectB = (int)Properties.Get(ObjectPropertyID.TargetObjectJoint).Value;
            ObjectData objA = objectA == 0 ? null : GameWorld.GetObjectDataByID(objectA);
            ObjectData objB = objectB == 0 ? null : GameWorld.GetObjectDataByID(objectB);
            string value = "";

            if (objA != null && objB != null)
            {
                ObjectData tmpObj = GameWorld.GetObjectDataByID((int)objB.Properties.Get(ObjectPropertyID.JointBodyA).Value);
                if (tmpObj != null)
                {
                    float[] jointData = new float[4];
                    Vector2 point;
                    point = objA.Body.GetLocalPoint(Body.GetPosition());
                    jointData[0] = point.X; jointData[1] = point.Y;
                    point = tmpObj.Body.GetLocalPoint(objB.Body.GetPosition());
                    jointData[2] = point.X; jointData[3] = point.Y;
                    value = Converter.FloatArrayToString(jointData);
                }
            }

            Properties.Get(ObjectPropertyID.ExtraData).Value = value;
        }

        /// <summary>
        /// The weld is created at this object's position even when the mouse joints were not built,
        /// and falls back to the ground body if A is unset or missing.
        /// </summary>
        void AttachHelperToBodies()
        {
            DestroyHelperJoint();
            int ObjectA = (int)Properties.Get(ObjectPropertyID.JointBodyA).Value;
            ObjectData objA = ObjectA == 0 ? null : GameWorld.GetObjectDataByID(ObjectA);
            Box2D.XNA.Body bodyA = objA != null ? objA.Body : null;
            if (bodyA == null)
            {
                bodyA = Body.GetWorld().GroundBody;
            }
            WeldJointDef def = new WeldJointDef();
            def.Initialize(Body, bodyA, Body.GetPosition());
            m_helperToBodiesWeldJoint = (WeldJoint)Body.GetWorld().CreateJoint(def);
        }
        /// <summary>
        /// Always clears the field, even when the world had already removed the weld.
        /// </summary>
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
        /// Both joint kinds must go when the object leaves the world, or they would keep acting on
        /// A and B.
        /// </summary>
        public override void OnRemoveObject()
        {
            this.DestroyJoint();
            this.DestroyHelperJoint();
        }

        /// <summary>
        /// Anchors are derived from the current placement first, because CreateJoint only reads
        /// ExtraData.
        /// </summary>
        public override void FinalizeProperties()
        {
            this.UpdateJointExtraData();
            this.RecreateJoint();
        }

        /// <summary>
        /// Edit-mode guides: a light blue line to the target object, and an orange line to body A,
        /// which is also highlighted.
        /// </summary>
        internal override void EditDrawExtraData(SpriteBatch spriteBatch)
        {
            ObjectData td = GameWorld.GetObjectDataByID((int)Properties.Get(ObjectPropertyID.TargetObjectJoint).Value);
            if (td != null)
            {
                GameWorld.DrawLine(spriteBatch, this.GetWorldCenterPosition(), td.GetWorldCenterPosition(), Color.LightBlue, 1.5f);
            }

            td = GameWorld.GetObjectDataByID((int)Properties.Get(ObjectPropertyID.JointBodyA).Value);
            if (td != null)
            {
                GameWorld.DrawLine(spriteBatch, this.GetWorldCenterPosition(), td.GetWorldCenterPosition(), Color.Orange, 1.5f);
                GameWorld.EditHighlightObjectsOnce.Add(td);
            }
        }

        /// <summary>
        /// Draws along joint 0 between its two anchor points, converted from Box2D to world units.
        /// Nothing is drawn when no joint exists or joint 0 was removed.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            if (m_currentMouseJoints != null && m_currentMouseJoints.Count > 0 && !m_currentMouseJoints[0].IsRemoved)
            {
                Vector2 anchorA = m_currentMouseJoints[0].GetAnchorA();
                Vector2 anchorB = m_currentMouseJoints[0].GetAnchorB();
                if (m_lineTexture != null)
                {
                    GameWorld.DrawLineTexture(spriteBatch, Converter.Box2DToWorld(anchorA), Converter.Box2DToWorld(anchorB), Color.Gray, m_lineTexture, Converter.Box2DToWorld((anchorA - anchorB).Length() * 0.5f));
                }
                else
                {
                    GameWorld.DrawLine(spriteBatch, Converter.Box2DToWorld(anchorA), Converter.Box2DToWorld(anchorB), Color.Gray, 2f);
                }
            }

            if (this.GameWorld.EditMode)
            {
                base.Draw(spriteBatch, ms);
            }
        }

        /// <summary>
        /// New delegate instances for the same method and target compare equal, so these lines
        /// detach the handlers added in SetProperties. The IsDisposed check keeps it to a single
        /// pass.
        /// </summary>
        public override void Dispose()
        {
            if (!IsDisposed)
            {
                Properties.Get(ObjectPropertyID.Force).ObjectPropertyInstanceValueChangingEvent -= new ObjectPropertyInstanceValueChangingEvent(this.ObjectPullJoint_PropertyForceValidator);
                Properties.Get(ObjectPropertyID.ForcePerDistance).ObjectPropertyInstanceValueChangingEvent -= new ObjectPropertyInstanceValueChangingEvent(this.ObjectPullJoint_PropertyForceValidator);
                m_lineTexture = null;
            }
            base.Dispose();
        }
    }
}
