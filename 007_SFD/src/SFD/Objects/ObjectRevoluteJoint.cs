/*
 * Hinges two bodies with a Box2D revolute joint placed at this object's position. When only one of
 * JointBodyA/JointBodyB resolves, the world's ground body is used for the other. ExtraData stores
 * five rounded floats (both local anchors and the reference angle), computed from current
 * placement by UpdateJointExtraData except on clients. CreateJoint combines that string with the
 * limit and motor properties. Every property change goes through RecreateJoint, which also welds
 * this object to A, else B, else the ground. Before each physics step, CheckWrapBodyAngle rebuilds
 * this joint and connected weld joints once the object's angle has drifted far enough.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Box2D.XNA;

namespace SFD.Objects
{
    public class ObjectRevoluteJoint : ObjectTransparent
    {
        /// <summary>
        /// Null whenever no joint could be built; DestroyJoint resets it.
        /// </summary>
        RevoluteJoint m_currentRevoluteJoint = null;
        /// <summary>
        /// Keeps this object's own body attached to one of the hinged bodies or the ground.
        /// </summary>
        WeldJoint m_helperToBodiesWeldJoint = null;

        /// <summary>
        /// This body's angle at the last wrap rebuild; starts at zero and is compared against in
        /// CheckWrapBodyAngle.
        /// </summary>
        float m_lastAngle = 0f;

        public ObjectRevoluteJoint(ObjectDataStartParams startParams)
            : base(startParams, 0.5f)
        {
            this.ScriptBridge = new ObjectRevoluteJointScriptBridge(this, (ObjectDataScriptBridge)base.ScriptBridge);
            this.Use2XTexture();
        }
        /// <summary>
        /// The object is drawn only in edit mode. Updates are enabled so the pre-step angle check
        /// runs.
        /// </summary>
        public override void Initialize()
        {
            GameWorld.RemoveBodyToSync(this.BodyData);
            DoDraw = GameWorld.EditMode;
            this.EnableUpdateObject();
        }
        public override void SetProperties()
        {
            this.Properties.Remove(ObjectPropertyID.Object_BodyType);
            this.Properties.Add(ObjectPropertyID.JointBodyA, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.JointBodyB, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.JointEnableLimit, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.JointUpperAngle, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.JointLowerAngle, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.JointEnableMotor, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.JointMotorSpeed, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.JointMaxMotorTorque, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.ExtraData, ObjectPropertyID.NONE);
        }

        /// <summary>
        /// Setting either body id to this object's own id resets it to 0, so the object is never
        /// one of its own bodies. A body id change also recomputes the anchors. Every property
        /// change ends in a full rebuild.
        /// </summary>
        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
        {
            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.JointBodyA || propertyChanged.Base.PropertyID == (int)ObjectPropertyID.JointBodyB)
            {
                int value = (int)propertyChanged.Value;
                if (value == this.ObjectID)
                {
                    propertyChanged.BaseSetValue(0);
                }
                this.UpdateJointExtraData();
            }
            RecreateJoint();
        }

        /// <summary>
        /// Both joints are removed before any are created, so the old hinge and the new one never
        /// coexist.
        /// </summary>
        void RecreateJoint()
        {
            this.DestroyJoint();
            this.DestroyHelperJoint();
            this.CreateJoint();
            this.AttachHelperToBodies();
        }

        /// <summary>
        /// Id 0 means unset and yields null; an id that no longer resolves also returns whatever
        /// the lookup gives.
        /// </summary>
        public ObjectData GetTargetObjectA()
        {
            int val = (int)base.Properties.Get(ObjectPropertyID.JointBodyA).Value;
            if (val != 0)
            {
                return base.GameWorld.GetObjectDataByID(val);
            }
            return null;
        }

        public ObjectData GetTargetObjectB()
        {
            int val = (int)base.Properties.Get(ObjectPropertyID.JointBodyB).Value;
            if (val != 0)
            {
                return base.GameWorld.GetObjectDataByID(val);
            }
            return null;
        }

        public void SetTargetObjectA(int objectID)
        {
            base.Properties.Get(ObjectPropertyID.JointBodyA).Value = objectID;
        }

        public void SetTargetObjectB(int objectID)
        {
            base.Properties.Get(ObjectPropertyID.JointBodyB).Value = objectID;
        }

        /// <summary>
        /// Ground substitution example: A = 0 and B = 12 gives bodyA = ground and bodyB = object
        /// 12's body. If neither resolves, or both name the same body, no joint is built. Without
        /// exactly five ExtraData values it returns, warning only for a non-empty string.
        /// </summary>
        void CreateJoint()
        {
            int ObjectA = (int)Properties.Get(ObjectPropertyID.JointBodyA).Value;
            int ObjectB = (int)Properties.Get(ObjectPropertyID.JointBodyB).Value;
            ObjectData objA = ObjectA == 0 ? null : GameWorld.GetObjectDataByID(ObjectA);
            ObjectData objB = ObjectB == 0 ? null : GameWorld.GetObjectDataByID(ObjectB);
            Box2D.XNA.Body bodyA = objA != null ? objA.Body : null;
            Box2D.XNA.Body bodyB = objB != null ? objB.Body : null;
            if (bodyA == null && bodyB != null)
            {
                bodyA = Body.GetWorld().GroundBody;
            }
            else if (bodyB == null && bodyA != null)
            {
                bodyB = Body.GetWorld().GroundBody;
            }

            if (bodyA != null && bodyB != null && bodyA != bodyB)
            {
                Vector2 localAnchorA = Vector2.Zero;
                Vector2 localAnchorB = Vector2.Zero;
                float referenceAngle = 0f;

                string data = (string)Properties.Get(ObjectPropertyID.ExtraData).Value;
                float[] jointData = Converter.StringToFloatArray(data);
                if (jointData.Length == 5)
                {
                    localAnchorA.X = jointData[0];
                    localAnchorA.Y = jointData[1];
                    localAnchorB.X = jointData[2];
                    localAnchorB.Y = jointData[3];
                    referenceAngle = jointData[4];
                }
                else
                {
                    if (!string.IsNullOrEmpty(data))
                    {
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "RevoluteJoint could not parse data '" + data + "'");
                    }
                    return;
                }

                RevoluteJointDef def = new RevoluteJointDef();
                // Hinged bodies do not collide with each other.
                def.collideConnected = false;
                def.bodyA = bodyA;
                def.bodyB = bodyB;
                def.localAnchorA = localAnchorA;
                def.localAnchorB = localAnchorB;
                def.referenceAngle = referenceAngle;
                def.enableMotor = (bool)Properties.Get(ObjectPropertyID.JointEnableMotor).Value;
                def.motorSpeed = (float)Properties.Get(ObjectPropertyID.JointMotorSpeed).Value;
                def.maxMotorTorque = (float)Properties.Get(ObjectPropertyID.JointMaxMotorTorque).Value;
                def.enableLimit = (bool)Properties.Get(ObjectPropertyID.JointEnableLimit).Value;
                // The angle properties are in degrees; for example 90 becomes π/2 radians for
                // Box2D.
                def.lowerAngle = MathHelper.ToRadians((float)Properties.Get(ObjectPropertyID.JointLowerAngle).Value);
                def.upperAngle = MathHelper.ToRadians((float)Properties.Get(ObjectPropertyID.JointUpperAngle).Value);
                m_currentRevoluteJoint = (RevoluteJoint)Body.GetWorld().CreateJoint(def);
            }
        }
        void DestroyJoint()
        {
            if (m_currentRevoluteJoint != null)
            {
                if (!m_currentRevoluteJoint.IsRemoved)
                {
                    Body.GetWorld().DestroyJoint(m_currentRevoluteJoint);
                }
                m_currentRevoluteJoint = null;
            }
        }
        /// <summary>
        /// RevoluteJointDef.Initialize converts this object's current world position into each
        /// body's local frame. It also sets the reference angle from the two bodies' current
        /// angles. Values are rounded to five decimals before being stored. Any body that cannot be
        /// resolved, with no ground fallback possible, writes an empty string.
        /// </summary>
        void UpdateJointExtraData()
        {
            if (this.GameOwner == GameOwnerEnum.Client)
                return;

            int ObjectA = (int)Properties.Get(ObjectPropertyID.JointBodyA).Value;
            int ObjectB = (int)Properties.Get(ObjectPropertyID.JointBodyB).Value;
            ObjectData objA = ObjectA == 0 ? null : GameWorld.GetObjectDataByID(ObjectA);
            ObjectData objB = ObjectB == 0 ? null : GameWorld.GetObjectDataByID(ObjectB);
            Box2D.XNA.Body bodyA = objA != null ? objA.Body : null;
            Box2D.XNA.Body bodyB = objB != null ? objB.Body : null;
            if (bodyA == null && bodyB != null)
            {
                bodyA = Body.GetWorld().GroundBody;
            }
            else if (bodyB == null && bodyA != null)
            {
                bodyB = Body.GetWorld().GroundBody;
            }

            string value = "";

            if (bodyA != null && bodyB != null)
            {
                RevoluteJointDef def = new RevoluteJointDef();
                def.Initialize(bodyA, bodyB, Body.GetPosition());
                value = Converter.FloatArrayToString(new float[] { 
                    (float)Math.Round(def.localAnchorA.X, 5), 
                    (float)Math.Round(def.localAnchorA.Y, 5), 
                    (float)Math.Round(def.localAnchorB.X, 5),
                    (float)Math.Round(def.localAnchorB.Y, 5),
					(float)Math.Round(def.referenceAngle, 5)});
            }

            Properties.Get(ObjectPropertyID.ExtraData).Value = value;
        }
        /// <summary>
        /// Prefers body A, then body B, then the ground, so the helper weld exists in every case.
        /// </summary>
        void AttachHelperToBodies()
        {
            DestroyHelperJoint();
            int ObjectA = (int)Properties.Get(ObjectPropertyID.JointBodyA).Value;
            int ObjectB = (int)Properties.Get(ObjectPropertyID.JointBodyB).Value;
            ObjectData objA = ObjectA == 0 ? null : GameWorld.GetObjectDataByID(ObjectA);
            ObjectData objB = ObjectB == 0 ? null : GameWorld.GetObjectDataByID(ObjectB);
            Box2D.XNA.Body bodyA = objA != null ? objA.Body : objB != null ? objB.Body : null;
            if (bodyA == null)
            {
                bodyA = Body.GetWorld().GroundBody;
            }
            WeldJointDef def = new WeldJointDef();
            def.Initialize(Body, bodyA, Body.GetPosition());
            m_helperToBodiesWeldJoint = (WeldJoint)Body.GetWorld().CreateJoint(def);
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
        /// Skipped once termination has started, to avoid rebuilding joints on an object being
        /// removed.
        /// </summary>
        public override void UpdateObjectBeforeBox2DStep(float timestep)
        {
            if (!this.TerminationInitiated)
            {
                CheckWrapBodyAngle(this.Body);
            }
        }

        /// <summary>
        /// The threshold is 5π (about 15.71 rad). For example, with m_lastAngle 0 and a body angle
        /// of 16, |0 - 16| exceeds it and a rebuild runs. m_lastAngle is updated before the
        /// connectivity check, so later checks measure from the new angle even when no rebuild
        /// happens.
        /// </summary>
        void CheckWrapBodyAngle(Box2D.XNA.Body body)
        {
            float delta = m_lastAngle - body.GetAngle();
            if (Math.Abs(delta) > MathHelper.Pi * 5f)
            {
                m_lastAngle = body.GetAngle();
                HashSet<JointType> jointTypes = new HashSet<JointType>();
                jointTypes.Add(JointType.WeldJoint);
                jointTypes.Add(JointType.RevoluteJoint);
                // Collects dynamic bodies linked to this one through weld or revolute joints; the
                // call's other arguments are used as they stand.
                List<Box2D.XNA.Body> joined = body.GetConnectedJointBodies(BodyType.Dynamic, BodyFilter.Default, 80, new HashSet<Box2D.XNA.Body>(), jointTypes, false);
                // If nothing besides this body is connected, there is nothing to rebuild.
                if (joined == null || joined.Count <= 1)
                {
                    return;
                }
                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, this.GameOwner.ToString() + " Wrapping revolute joint: " + this.ObjectID.ToString());
                this.DestroyJoint();
                this.DestroyHelperJoint();
                if (joined != null)
                {
                    // Connected weld joint objects are rebuilt before this hinge is recreated from
                    // its stored ExtraData.
                    foreach (Box2D.XNA.Body bodyJoined in joined)
                    {
                        if (bodyJoined.GetUserData() != null)
                        {
                            ObjectData objectData = ObjectData.Read(bodyJoined);
                            if (objectData is ObjectWeldJoint)
                            {
                                ObjectWeldJoint jsat = (ObjectWeldJoint)objectData;
                                jsat.RecreateJoint();
                            }
                        }
                    }
                }
                this.RecreateJoint();
            }
        }

        public override void OnRemoveObject()
        {
            this.DestroyJoint();
            this.DestroyHelperJoint();
        }

        /// <summary>
        /// Anchors come from current placement first, because CreateJoint only reads ExtraData.
        /// </summary>
        public override void FinalizeProperties()
        {
            this.UpdateJointExtraData();
            this.RecreateJoint();
        }

        /// <summary>
        /// Orange lines run to each resolved body, which is highlighted. When limits are on, red
        /// (upper) and blue (lower) rays of length 8 are drawn. Each starts as the unit Y vector
        /// rotated by the negated angle, so an upper angle of 90 degrees is turned by -π/2.
        /// </summary>
        internal override void EditDrawExtraData(SpriteBatch spriteBatch)
        {
            Color lineColor = Color.Orange;
            int ObjectA = (int)Properties.Get(ObjectPropertyID.JointBodyA).Value;
            int ObjectB = (int)Properties.Get(ObjectPropertyID.JointBodyB).Value;
            ObjectData objA = ObjectA == 0 ? null : GameWorld.GetObjectDataByID(ObjectA);
            ObjectData objB = ObjectB == 0 ? null : GameWorld.GetObjectDataByID(ObjectB);

            if (objA != null)
            {
                GameWorld.DrawLine(spriteBatch, this.GetWorldPosition(), objA.GetWorldCenterPosition(), lineColor, 1.5f);
                GameWorld.EditHighlightObjectsOnce.Add(objA);
            }
            if (objB != null)
            {
                GameWorld.DrawLine(spriteBatch, this.GetWorldPosition(), objB.GetWorldCenterPosition(), lineColor, 1.5f);
                GameWorld.EditHighlightObjectsOnce.Add(objB);
            }

            if ((bool)Properties.Get(ObjectPropertyID.JointEnableLimit).Value)
            {
                float upperLimitAngle = (float)Properties.Get(ObjectPropertyID.JointUpperAngle).Value;
                float lowerLimitAngle = (float)Properties.Get(ObjectPropertyID.JointLowerAngle).Value;
                Vector2 upperLimitV = Vector2.UnitY;
                Vector2 lowerLimitV = Vector2.UnitY;
                SFDMath.RotatePosition(ref upperLimitV, -MathHelper.ToRadians(upperLimitAngle), out upperLimitV);
                SFDMath.RotatePosition(ref lowerLimitV, -MathHelper.ToRadians(lowerLimitAngle), out lowerLimitV);
                GameWorld.DrawLine(spriteBatch, this.GetWorldCenterPosition(), this.GetWorldCenterPosition() + upperLimitV * 8, Color.Red, 2f);
                GameWorld.DrawLine(spriteBatch, this.GetWorldCenterPosition(), this.GetWorldCenterPosition() + lowerLimitV * 8, Color.Blue, 2f);
            }
        }

        /// <summary>
        /// Outside edit mode nothing is drawn, matching DoDraw set in Initialize.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            if (this.GameWorld.EditMode)
            {
                base.Draw(spriteBatch, ms);
            }
        }
    }
}
