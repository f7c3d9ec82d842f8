/*
 * An editor helper that welds a set of bodies, itself included, into one rigid group with Box2D
 * weld joints. When the joint-body list changes, a non-client records in ExtraData the helper
 * position and each body's position and angle. Every property change then sets the helper's body
 * type, destroys the old joints and builds one joint for each pair of objects from that recorded
 * snapshot. The helper is hidden outside edit mode; in edit mode it draws orange lines to its
 * targets and highlights them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Box2D.XNA;
using System.Runtime.CompilerServices;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace SFD.Objects
{
    public class ObjectWeldJoint : ObjectTransparent
    {
        private List<WeldJoint> m_currentWeldJoints;

        public ObjectWeldJoint(ObjectDataStartParams startParams)
            : base(startParams, 0.5f)
        {
            // Wraps the bridge set up by the base constructor in a weld-joint bridge, so the base
            // one must already exist at this line.
            this.ScriptBridge = new ObjectWeldJointScriptBridge(this, (ObjectDataScriptBridge)this.ScriptBridge);
            this.Use2XTexture();
        }

        public override void Initialize()
        {
            // The helper body is left out of body syncing.
            this.GameWorld.RemoveBodyToSync(this.BodyData);
            this.DoDraw = this.GameWorld.EditMode;
        }

        public override void SetProperties()
        {
            this.Properties.Remove(ObjectPropertyID.Object_BodyType);
            this.Properties.Add(ObjectPropertyID.JointBodies, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.PlatformCollision, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.ExtraData, ObjectPropertyID.NONE);
        }

        /// <summary>
        /// Stored as an int property in which 0 means true and any other value means false.
        /// </summary>
        public bool ContinousPlatformCollision
        {
            get
            {
                return (int)this.Properties.Get(ObjectPropertyID.PlatformCollision).Value == 0;
            }
            set
            {
                this.Properties.Get(ObjectPropertyID.PlatformCollision).Value = value ? 0 : 1;
            }
        }

        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
        {
            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.JointBodies)
            {
                // The snapshot is refreshed only when the body list changes; other changes rebuild
                // the joints from the existing snapshot.
                this.UpdateJointExtraData();
            }

            this.RecreateJoint();
        }

        /// <summary>
        /// The body type is set before rebuilding, so the helper is dynamic whenever it has
        /// targets. Old joints are always removed before new ones are made, so joints are not
        /// doubled.
        /// </summary>
        internal void RecreateJoint()
        {
            this.AttachHelperToBodies();
            this.DestroyJoint();
            this.CreateJoint();
        }

        private void CreateJoint()
        {
            List<ObjectData> jointedObjects = this.GetObjectsFromProperty(ObjectPropertyID.JointBodies);

            // Fewer than two target bodies builds nothing, and the list stays empty after
            // DestroyJoint.
            if (jointedObjects.Count > 1)
            {
                // The helper joins the group as the last object, which matches the order in which
                // UpdateJointExtraData writes.
                jointedObjects.Add(this);

                Vector2 anchor = Vector2.Zero;
                Vector2 localAnchorA = Vector2.Zero;
                Vector2 localAnchorB = Vector2.Zero;
                float referenceAngle = 0f;

                //Calculate a good spot to pivot from
                string extraData = (string)this.Properties.Get(ObjectPropertyID.ExtraData).Value;
                float[] pivotData = Converter.StringToFloatArray(extraData);
                // ExtraData must hold 2 helper floats plus x, y and angle for each object. Two
                // targets plus the helper need 2 + 3 * 3 = 11 floats.
                if ((pivotData.Length - 2) == (jointedObjects.Count * 3))
                {
                    anchor.X = pivotData[0];
                    anchor.Y = pivotData[1];
                }
                else
                {
                    // A malformed string gives a warning. An empty string, or a well-formed one
                    // for a different object count, quietly builds no joints.
                    if (string.IsNullOrEmpty(extraData) == false)
                    {
                        if (pivotData.Length <= 2 || (pivotData.Length - 2) % 3 != 0)
                        {
                            ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "WeldJoint could not parse data '" + extraData + "'");
                        }
                    }
                    return;
                }

                if (this.m_currentWeldJoints == null)
                {
                    this.m_currentWeldJoints = new List<WeldJoint>();
                }

                //Calculate a good spot to pivot over
                Transform transform;
                transform = transform = default(Transform);
                transform.SetIdentity();
                // Maps each ObjectID to its recorded position and angle; duplicate IDs in the list
                // make Dictionary.Add throw.
                Dictionary<int, Tuple<Vector2, float>> dictJointedBodyTransform = new Dictionary<int, Tuple<Vector2, float>>();

                int i;
                float posX;
                float posY;
                float angle;
                for (i = 0; i < jointedObjects.Count; i++)
                {
                    posX = pivotData[2 + i * 3];
                    posY = pivotData[2 + i * 3 + 1];
                    angle = pivotData[2 + i * 3 + 2];

                    dictJointedBodyTransform.Add(jointedObjects[i].ObjectID, new Tuple<Vector2, float>(new Vector2(posX, posY), angle));
                }

                bool platformCollision = (int)this.Properties.Get(ObjectPropertyID.PlatformCollision).Value == 0;

                // Every pair gets its own joint, so n objects give n(n-1)/2 joints, for example 3
                // joints for two targets plus the helper.
                for (int i2 = 0; i2 < jointedObjects.Count; i2++)
                {
                    for (int j = i2 + 1; j < jointedObjects.Count; j++)
                    {
                        ObjectData bodyOne = jointedObjects[i2];
                        ObjectData bodyTwo = jointedObjects[j];

                        Tuple<Vector2, float> bodyOneTransform = dictJointedBodyTransform[bodyOne.ObjectID];
                        Tuple<Vector2, float> bodyTwoTransform = dictJointedBodyTransform[bodyTwo.ObjectID];

                        // The weld point is the midpoint of the two recorded positions, so (0,0)
                        // and (2,4) give (1,2).
                        anchor = bodyOneTransform.Item1 + (bodyTwoTransform.Item1 - bodyOneTransform.Item1) * 0.5f;

                        transform.Set(bodyOneTransform.Item1, bodyOneTransform.Item2);
                        // MultiplyT applies the inverse of the recorded transform. This turns the
                        // world anchor into each body's local frame as it stood when the snapshot
                        // was taken, not as it stands now.
                        localAnchorA = MathUtils.MultiplyT(ref transform, anchor);

                        transform.Set(bodyTwoTransform.Item1, bodyTwoTransform.Item2);
                        localAnchorB = MathUtils.MultiplyT(ref transform, anchor);

                        //Calculate the relative angle between the bodies
                        referenceAngle = bodyTwoTransform.Item2 - bodyOneTransform.Item2;

                        // The reference angle is the recorded angle of body two minus that of body
                        // one, so the pair keeps that relative rotation.
                        WeldJointDef jointDef = new WeldJointDef();
                        jointDef.collideConnected = false;
                        jointDef.bodyA = bodyOne.Body;
                        jointDef.bodyB = bodyTwo.Body;
                        jointDef.localAnchorA = localAnchorA;
                        jointDef.localAnchorB = localAnchorB;
                        jointDef.referenceAngle = referenceAngle;

                        WeldJoint createdJoint = (WeldJoint)this.Body.GetWorld().CreateJoint(jointDef);
                        // Each joint carries the platform-collision flag, which is read once
                        // before the loop.
                        createdJoint.ContinousCloudCollision = platformCollision;

                        this.m_currentWeldJoints.Add(createdJoint);
                    }
                }

            }
        }

        private void DestroyJoint()
        {
            if (this.m_currentWeldJoints != null)
            {
                foreach (Joint joint in this.m_currentWeldJoints)
                {
                    // Joints already removed from the world are skipped, and the list is emptied
                    // afterwards.
                    if (!joint.IsRemoved)
                    {
                        this.Body.GetWorld().DestroyJoint(joint);
                    }
                }
                this.m_currentWeldJoints.Clear();
            }
        }

        private void UpdateJointExtraData()
        {
            // Clients return without touching ExtraData.
            if (this.GameOwner == GameOwnerEnum.Client)
            {
                return;
            }
            List<ObjectData> jointedObjects = this.GetObjectsFromProperty(ObjectPropertyID.JointBodies);
            // With fewer than two targets ExtraData becomes empty, which CreateJoint treats as
            // nothing to build.
            string newExtraData = "";
            
            if (jointedObjects.Count > 1)
            {
                jointedObjects.Add(this);

                List<float> data = new List<float>();
                // Writes the helper position first, then x, y and angle for each target and
                // finally for the helper, using the bodies' current positions.
                Vector2 bodyPosition = this.Body.GetPosition();
                data.Add(bodyPosition.X);
                data.Add(bodyPosition.Y);
                foreach (ObjectData od in jointedObjects)
                {
                    bodyPosition = od.Body.GetPosition();
                    data.Add(bodyPosition.X);
                    data.Add(bodyPosition.Y);
                    data.Add(od.GetAngle());
                }
                newExtraData = Converter.FloatArrayToString(data.ToArray());
            }

            this.Properties.Get(ObjectPropertyID.ExtraData).Value = newExtraData;
        }

        private ObjectData GetFirstBestJointObject()
        {
            List<ObjectData> jointedObjects = this.GetObjectsFromProperty(ObjectPropertyID.JointBodies);
            if (jointedObjects.Count > 0)
            {
                return jointedObjects[0];
            }

            return null;
        }

        private void AttachHelperToBodies()
        {
            if (this.GetFirstBestJointObject() == null)
            {
                // With no target the helper stays static; with any target it is dynamic, so it can
                // move with the welded group.
                this.Body.SetType(BodyType.Static);
            }
            else
            {
                this.Body.SetType(BodyType.Dynamic);
            }
        }

        public override void OnRemoveObject()
        {
            this.DestroyJoint();
        }

        public override void FinalizeProperties()
        {
            // The final property pass records a fresh snapshot and builds the joints from it.
            this.UpdateJointExtraData();
            this.RecreateJoint();
        }

        private string m_lastJointBodiesValue = "";
        private int[] m_lastJointTargets = null;
        internal override void EditDrawExtraData(SpriteBatch spriteBatch)
        {
            // The ID list is parsed only when the property string changes, and the cached array is
            // reused on other frames.
            if (this.m_lastJointBodiesValue != (string)this.Properties.Get(ObjectPropertyID.JointBodies).Value)
            {
                this.m_lastJointBodiesValue = (string)this.Properties.Get(ObjectPropertyID.JointBodies).Value;
                this.m_lastJointTargets = Converter.StringToIntArray(m_lastJointBodiesValue);
            }

            Vector2 worldPosition = this.GetWorldPosition();
            if (this.m_lastJointTargets != null)
            {
                ObjectData targetObject;
                foreach (int targetObjectID in this.m_lastJointTargets)
                {
                    // ID 0 and IDs with no live object are skipped.
                    targetObject = (targetObjectID != 0) ? this.GameWorld.GetObjectDataByID(targetObjectID) : null;
                    if (targetObject != null)
                    {
						this.GameWorld.DrawLine(spriteBatch, worldPosition, targetObject.GetWorldCenterPosition(), Color.Orange, 1.5f);
                        this.GameWorld.EditHighlightObjectsOnce.Add(targetObject);
                    }
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            if (this.GameWorld.EditMode)
            {
                base.Draw(spriteBatch, ms);
            }
        }
    }
}
