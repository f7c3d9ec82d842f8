/*
 * Attaches an object to a rail so it can only slide along it. It does this with a Box2D prismatic
 * joint between the object named by JointBodyA and the body the rail's far end is attached to, or
 * the world ground body. On non-client instances UpdateJointExtraData works out anchors, axis,
 * reference angle and translation limits, then stores them as nine rounded numbers in the
 * ExtraData property. CreateJoint builds the joint only from that string, so an instance that
 * skips the calculation still builds the joint from the stored data. Property changes and
 * finalization refresh the data, rebuild the joint, reweld the marker and enable per-step updates
 * only when script reactions are set. Those updates fire scripts and triggers when the marker
 * reaches either rail end.
 */
using System;
using System.Collections.Generic;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SFD.Tiles;
using SFDScript;
using SFDGameScriptInterface;
using BodyType = Box2D.XNA.BodyType;
using Color = Microsoft.Xna.Framework.Color;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace SFD.Objects
{
	public class ObjectRailAttachmentJoint : ObjectTriggerBaseHelper
	{
		/// <summary>
		/// The prismatic joint now in the world; null when a link is missing or ExtraData could not
		/// be parsed.
		/// </summary>
		private PrismaticJoint m_currentJoint;
        /// <summary>
        /// Last side, +1 or -1, on which the marker was seen relative to each rail end along the
        /// rail direction. 0 means no sample yet, and the first update adopts the current sign.
        /// </summary>
        private int m_jointLowerLastSign = 0;
        private int m_jointUpperLastSign = 0;
        /// <summary>
        /// Rail ends captured when the joint was created and read by the per-step end detection.
        /// </summary>
        private ObjectData m_jointLowerObject;
        private ObjectData m_jointUpperObject;
        /// <summary>
        /// Position of the far end at creation, in Box2D units. It is used in place of that end's
        /// live position whenever the near end's body is static.
        /// </summary>
        private Vector2 m_jointUpperObjectCreationPosition = Vector2.Zero;
        /// <summary>
        /// Set once joint geometry has been computed. Together with m_lastRailConnectedBody it
        /// limits recomputation to the first call and to a change of the body on the far side.
        /// </summary>
        private bool m_jointInitialized = false;
        /// <summary>
        /// Latches that allow one trigger per arrival at an end; each resets once the marker is
        /// away from that end again.
        /// </summary>
        private bool m_canTriggerLower = true;
        private bool m_canTriggerUpper = true;
        /// <summary>
        /// Joint geometry from the last computation, written into ExtraData and kept between calls
        /// so later movement of the objects does not change it.
        /// </summary>
        private float m_referenceAngle = 0.0f;
        private float m_lowerTranslation = 0.0f;
        private float m_upperTranslation = 0.0f;
        private Vector2 m_localAnchorA = Vector2.Zero;
        private Vector2 m_localAnchorB = Vector2.Zero;
        private Vector2 m_localAxis = Vector2.Zero;

        private Body m_lastRailConnectedBody = null;
        /// <summary>
        /// Weld joint holding this marker to the JointBodyA object.
        /// </summary>
        private WeldJoint m_helperJoint;

		public ObjectRailAttachmentJoint(ObjectDataStartParams startParams) : base(startParams)
		{
            ScriptBridge = new ObjectRailAttachmentJointScriptBridge(this, ScriptBridge as ObjectDataScriptBridge);
			Use2XTexture();
		}

		public override void Initialize()
		{
			// The marker's body is taken off the sync list, and it is drawn only while editing.
			GameWorld.RemoveBodyToSync(BodyData);
			DoDraw = GameWorld.EditMode;
		}

		public override void SetProperties()
		{
            Properties.Remove(ObjectPropertyID.Object_BodyType);

            Properties.Add(ObjectPropertyID.RailJoint, ObjectPropertyID.NONE);
            Properties.Add(ObjectPropertyID.JointBodyA, ObjectPropertyID.NONE);
            Properties.Add(ObjectPropertyID.JointEnableMotor, ObjectPropertyID.NONE);
            Properties.Add(ObjectPropertyID.JointMotorSpeed, ObjectPropertyID.NONE);
            Properties.Add(ObjectPropertyID.JointMaxMotorTorque, ObjectPropertyID.NONE);
            Properties.Add(ObjectPropertyID.ExtraData, ObjectPropertyID.NONE);
            Properties.Add(ObjectPropertyID.ScriptEleAttachJointMethodToRunOnEnterPathNode, ObjectPropertyID.NONE);
            Properties.Add(ObjectPropertyID.ScriptEleAttachJointTriggersToActivateOnEnterPathNode, ObjectPropertyID.NONE);
		}

        public override bool TriggerNode(BaseObject sender)                         
        {
            // The marker starts triggers when it reaches rail ends, but it cannot itself be
            // triggered.
            throw new NotSupportedException("ObjectRailAttachmentJoint can't be triggered");
        }

        public string GetOnDestinationReachedMethod()                               
        {
            // Name of the script method run when either rail end is reached.
            return (string)Properties.Get(ObjectPropertyID.ScriptEleAttachJointMethodToRunOnEnterPathNode).Value;   
        }

        public void SetOnDestinationReachedMethod(string method)                    
        {
            Properties.Get(ObjectPropertyID.ScriptEleAttachJointMethodToRunOnEnterPathNode).Value = method;  
        }


        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
        {
            // Only the joined body, motor settings or rail can alter the stored geometry, so only
            // they recompute ExtraData. Every change still rebuilds the joint.
            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.JointBodyA ||
                propertyChanged.Base.PropertyID == (int)ObjectPropertyID.JointEnableMotor ||
                propertyChanged.Base.PropertyID == (int)ObjectPropertyID.JointMaxMotorTorque ||
                propertyChanged.Base.PropertyID == (int)ObjectPropertyID.JointMotorSpeed ||
                propertyChanged.Base.PropertyID == (int)ObjectPropertyID.RailJoint)
            {
                UpdateJointExtraData();
            }

            RecreateJoint();
            EnableUpdateIfNeeded();
        }

        private void RecreateJoint()
        {
            // The old joint is destroyed before a new one is created, so only one prismatic joint
            // from this marker exists at a time.
            DestroyJoint();
            CreateJoint();
            AttachHelperToBodies();
        }

        private void CreateJoint()
        {
            // The joint needs the rail joint, its far end and the joined object; if any of them is
            // missing, nothing is built.
            ObjectRailJoint jointLower = GetConnectedRailJoint();
            if (jointLower != null)
            {
                ObjectTargetObjectJoint jointUpper = jointLower.GetConnectedJoint();
                if (jointUpper != null)
                {
                    ObjectData jointA = GetConnectedObject(); //A
                    if (jointA != null)
                    {
                        Tuple<Vector2, Vector2, bool> railLine = jointLower.GetRailLine();
                        if (railLine != null)
                        {
                            Vector2 localAnchorA = Vector2.Zero;
                            Vector2 localAnchorB = Vector2.Zero;
                            Vector2 localAxis = Vector2.Zero;
                            float referenceAngle = 0;
                            float upperTranslation = 0;
                            float lowerTranslation = 0;

                            string data = (string)Properties.Get(ObjectPropertyID.ExtraData).Value;
                            float[] extraDataValues = Converter.StringToFloatArray(data);
                            // ExtraData must hold exactly nine numbers, in the order
                            // UpdateJointExtraData writes them. An empty string gives up silently;
                            // any other wrong count logs a warning first.
                            if (extraDataValues.Length == 9)
                            {
                                localAnchorA.X = extraDataValues[0];
                                localAnchorA.Y = extraDataValues[1];
                                localAnchorB.X = extraDataValues[2];
                                localAnchorB.Y = extraDataValues[3];
                                localAxis.X = extraDataValues[4];
                                localAxis.Y = extraDataValues[5];
                                referenceAngle = extraDataValues[6];
                                lowerTranslation = extraDataValues[7];
                                upperTranslation = extraDataValues[8];
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(data))
                                {
                                    ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "RailAttachmentJoint could not parse data '" + data + "'");
                                }

                                return;
                            }

                            ObjectData jointB = jointUpper.GetConnectedObject(); //B
                            // With no object on the far end, body A slides relative to the ground
                            // body.
                            Body bodyB = jointB != null ? jointB.Body : Body.GetWorld().GroundBody;

                            m_jointLowerObject = jointLower;
                            m_jointUpperObject = jointUpper;
                            // Stored in Box2D units, matching the Body.GetPosition values compared
                            // in the per-step update.
                            m_jointUpperObjectCreationPosition = jointUpper.Body.GetPosition();

                            PrismaticJointDef jointDef = new PrismaticJointDef();
                            // Body A is prevented from sleeping, so it keeps being simulated while
                            // at rest on the rail.
                            jointA.Body.AllowSleeping(false);
                            jointDef.bodyA = jointA.Body;
                            jointDef.bodyB = bodyB;
                            jointDef.localAnchorA = localAnchorA;
                            jointDef.localAnchorB = localAnchorB;
                            jointDef.localAxis1 = localAxis;
                            jointDef.referenceAngle = referenceAngle;
                            // The limit switch comes from the rail's current setting, while the
                            // limit values come from ExtraData.
                            jointDef.enableLimit = railLine.Item3;
                            jointDef.upperTranslation = upperTranslation;
                            jointDef.lowerTranslation = lowerTranslation;
                            jointDef.enableMotor = (bool)Properties.Get(ObjectPropertyID.JointEnableMotor).Value;
                            // The torque property is used as the joint's maximum motor force.
                            jointDef.maxMotorForce = (float)Properties.Get(ObjectPropertyID.JointMaxMotorTorque).Value;
                            jointDef.motorSpeed = (float)Properties.Get(ObjectPropertyID.JointMotorSpeed).Value;

                            m_currentJoint = Body.GetWorld().CreateJoint(jointDef) as PrismaticJoint;
                        }
                    }
                }
            }
        }

        private void DestroyJoint()
        {
            if (m_currentJoint != null)
            {
                // The joint is destroyed in the world only if it is still live; the field is
                // cleared either way.
                if (!m_currentJoint.IsRemoved)
                {
                    Body.GetWorld().DestroyJoint(m_currentJoint);
                }
                m_currentJoint = null;
            }
        }

        public override void FinalizeProperties()
        {
            UpdateJointExtraData();
            RecreateJoint();
            EnableUpdateIfNeeded();
        }

        public void EnableUpdateIfNeeded()
        {
            if (ShouldEnableUpdate())
            {
                EnableUpdateObject();
            }
            else
            {
                DisableUpdateObject();
            }
        }

        public override void UpdateObjectBeforeBox2DStep(float timestep)
        {
            // End detection runs only on non-client instances.
            if (GameOwner != GameOwnerEnum.Client)
            {
                if (m_currentJoint != null && !m_currentJoint.IsRemoved)
                {
                    // Distance along the rail, in Box2D units, within which the marker counts as
                    // being at an end.
                    float distanceThreshold = 0.01f;
                    Vector2 currentWorldPos = Body.GetPosition();
                    
                    // Stops updating when the near end is gone, or when the near end is dynamic
                    // and the far end is gone. With a static near end, the far end's stored
                    // creation position is enough.
                    if (m_jointLowerObject.IsDisposed || m_jointLowerObject.Body == null || (m_jointLowerObject.Body.GetType() != BodyType.Static && (m_jointUpperObject.IsDisposed || m_jointUpperObject.Body == null)))
                    {
                        DisableUpdateObject();
                        return;
                    }

                    Vector2 positionB = m_jointLowerObject.Body.GetType() == BodyType.Static ? m_jointUpperObjectCreationPosition : m_jointUpperObject.Body.GetPosition();
                    
                    // dir points from the far end to the near end. If the ends coincide it cannot
                    // be normalized, and the step is skipped.
                    Vector2 dir = m_jointLowerObject.Body.GetPosition() - positionB;
                    dir.Normalize();

                    if (!MathUtils.IsValid(dir))
                    {
                        return;
                    }

                    // Displacements from the marker to each end; they are projected on dir below
                    // so only distance along the rail counts.
                    Vector2 displacementLower = m_jointLowerObject.Body.GetPosition() - Body.GetPosition();
                    Vector2 displacementUpper = positionB - Body.GetPosition();
                    Vector2 uDisplacementLower = Vector2.Zero;
                    Vector2 uDisplacementUpper = Vector2.Zero;

                    //If for some reason the object is right at the current position a tiny distance needs to be simulated to get a normalized vector
                    SFDMath.ProjectUonV(ref displacementLower, ref dir, out displacementLower);
                    if (!MathUtils.IsValid(displacementLower))
                    {
                        displacementLower = dir * distanceThreshold * 0.1f;
                    }
                    uDisplacementLower = displacementLower;
                    uDisplacementLower.Normalize();

                    // The sign is +1 while the near end still lies ahead along dir and -1 once the
                    // marker has passed it. Example: near end at (0,0) and far end at (10,0) give
                    // dir (-1,0). A marker at (3,0) gives displacement (-3,0) and sign +1. A
                    // marker at (-1,0) gives (1,0) and sign -1.
                    int sign = Math.Sign(Vector2.Dot(uDisplacementLower, dir));
                    
                    //First run
                    if (m_jointLowerLastSign == 0)
                    {
                        m_jointLowerLastSign = sign;
                    }

                    // Fires on arrival within the threshold or on a sign change between steps, so
                    // a body that skips past the end in one step still triggers.
                    if (displacementLower.Length() < distanceThreshold || sign != m_jointLowerLastSign)
                    {
                        if (m_canTriggerLower)
                        {
                            m_canTriggerLower = false;
                            // The near end's script bridge is passed to the method check, and the
                            // triggers run only if that check passes.
                            if (CheckScriptTriggerMethodToRunOK(ScriptBridge, m_jointLowerObject.ScriptBridge, ObjectPropertyID.ScriptEleAttachJointMethodToRunOnEnterPathNode, null))
                            {
                                TriggerTargetNodes(ScriptBridge, ObjectPropertyID.ScriptEleAttachJointTriggersToActivateOnEnterPathNode);
                            }
                        }
                    }
                    else
                    {
                        m_canTriggerLower = true;
                    }
                    // Stored after the check so the next step compares against this one.
                    m_jointLowerLastSign = sign;

                    //Get other distance and direction
                    SFDMath.ProjectUonV(ref displacementUpper, ref dir, out displacementUpper);
                    if (!MathUtils.IsValid(displacementUpper))
                    {
                        displacementUpper = dir * distanceThreshold * 0.1f;
                    }
                    uDisplacementUpper = displacementUpper;
                    uDisplacementUpper.Normalize();

                    // For the far end the sign is -1 between the ends and +1 once passed, so a
                    // change again marks a crossing.
                    int sign2 = Math.Sign(Vector2.Dot(uDisplacementUpper, dir));

                    //First run
                    if (m_jointUpperLastSign == 0)
                    {
                        m_jointUpperLastSign = sign2;
                    }

                    if (displacementUpper.Length() < distanceThreshold || sign2 != m_jointUpperLastSign)
                    {
                        if (m_canTriggerUpper)
                        {
                            m_canTriggerUpper = false;
                            // The far end may already be disposed when the near end is static, so
                            // a null bridge is passed in that case.
                            if (CheckScriptTriggerMethodToRunOK(ScriptBridge, m_jointUpperObject.IsDisposed ? null : m_jointUpperObject.ScriptBridge, ObjectPropertyID.ScriptEleAttachJointMethodToRunOnEnterPathNode, null))
                            {
                                TriggerTargetNodes(ScriptBridge, ObjectPropertyID.ScriptEleAttachJointTriggersToActivateOnEnterPathNode);
                            }
                        }
                    }
                    else
                    {
                        m_canTriggerUpper = true;
                    }
                    m_jointUpperLastSign = sign2;
                }
                else
                {
                    // With no live joint there is nothing to watch, so updates stop until
                    // EnableUpdateIfNeeded runs again.
                    DisableUpdateObject();
                }
            }
        }

        private bool ShouldEnableUpdate()
        {
            // Updates are enabled only on non-client instances that have a script method or a
            // trigger list set.
            return GameOwner != GameOwnerEnum.Client &&
                (!string.IsNullOrWhiteSpace((string)Properties.Get(ObjectPropertyID.ScriptEleAttachJointMethodToRunOnEnterPathNode).Value) ||
                !string.IsNullOrWhiteSpace((string)Properties.Get(ObjectPropertyID.ScriptEleAttachJointTriggersToActivateOnEnterPathNode).Value));
        }


        private void UpdateJointExtraData()
        {
            // Clients leave the ExtraData value as it is.
            if(GameOwner == GameOwnerEnum.Client)
            {
                return;
            }
            
            // Stays empty if any link is missing. That clears ExtraData, which makes CreateJoint
            // build no joint.
            string data = "";

            ObjectRailJoint jointLower = GetConnectedRailJoint();
            if (jointLower != null)
            {
                ObjectTargetObjectJoint jointUpper = jointLower.GetConnectedJoint();
                if (jointUpper != null)
                {
                    ObjectData jointA = GetConnectedObject(); //A
                    if (jointA != null)
                    {
                        ObjectData jointB = jointUpper.GetConnectedObject(); //B
                        Body bodyB = jointB != null ? jointB.Body : Body.GetWorld().GroundBody;

                        // Recomputes only the first time or when the far-side body has changed;
                        // otherwise the cached values are written out again unchanged.
                        if (m_jointInitialized == false || m_lastRailConnectedBody != bodyB)
                        {
                            Tuple<Vector2, Vector2, bool> railLine = jointLower.GetRailLine();
                            if (railLine != null)
                            {
                                //Closest connection point
                                Vector2 connectionPoint = Converter.WorldToBox2D(SFDMath.GetClosestPointOnLineSegment(railLine.Item1, railLine.Item2, GetWorldPosition(), !railLine.Item3));
                                // The axis runs from the far end toward the near end, falling back
                                // to the X axis when it cannot be normalized.
                                Vector2 axis = jointLower.Body.GetPosition() - jointUpper.Body.GetPosition();
                                if (MathUtils.IsValid(axis))
                                {
                                    axis.Normalize();
                                }
                                else
                                {
                                    axis = Vector2.UnitX;
                                }

                                PrismaticJointDef jointDef = new PrismaticJointDef();
                                // Initialize derives the local anchors, local axis and reference
                                // angle from the two bodies' current poses.
                                jointDef.Initialize(jointA.Body, bodyB, connectionPoint, axis);

                                //Set new Lower and Upper Translation limits
                                if (railLine.Item3)
                                {
                                    // The limits keep the whole rail reachable from the current
                                    // point. For a rail 10 long with the point 3 from the near
                                    // end, currentLengthPercent is 0.3, lowerTranslation is -3 and
                                    // upperTranslation is 7.
                                    float totalLength = Vector2.Distance(jointLower.Body.GetPosition(), jointUpper.Body.GetPosition());
                                    float currentLengthPercent = Vector2.Distance(jointLower.Body.GetPosition(), connectionPoint) / totalLength;
                                    jointDef.enableLimit = true;
                                    jointDef.lowerTranslation = -totalLength * currentLengthPercent;
                                    jointDef.upperTranslation = totalLength * (1f - currentLengthPercent);
                                }

                                // Remembering this body lets the next call detect a change of
                                // object on the far side.
                                m_lastRailConnectedBody = bodyB;

                                m_localAnchorA = jointDef.localAnchorA;
                                m_localAnchorB = jointDef.localAnchorB;
                                m_localAxis = jointDef.localAxis1;
                                m_referenceAngle = jointDef.referenceAngle;
                                m_lowerTranslation = jointDef.lowerTranslation;
                                m_upperTranslation = jointDef.upperTranslation;
                                jointDef.enableMotor = (bool)Properties.Get(ObjectPropertyID.JointEnableMotor).Value;
                                jointDef.maxMotorForce = (float)Properties.Get(ObjectPropertyID.JointMaxMotorTorque).Value;
                                jointDef.motorSpeed = (float)Properties.Get(ObjectPropertyID.JointMotorSpeed).Value;

                                m_jointInitialized = true;
                            }
                        }

                        // Each value is rounded to five decimals and joined in the order
                        // CreateJoint reads them.
                        data = Converter.FloatArrayToString(new float[]{(float)Math.Round(m_localAnchorA.X, 5),
                                                                        (float)Math.Round(m_localAnchorA.Y, 5),
                                                                        (float)Math.Round(m_localAnchorB.X, 5),
                                                                        (float)Math.Round(m_localAnchorB.Y, 5),
                                                                        (float)Math.Round(m_localAxis.X, 5),
                                                                        (float)Math.Round(m_localAxis.Y, 5),
                                                                        (float)Math.Round(m_referenceAngle, 5),
                                                                        (float)Math.Round(m_lowerTranslation, 5),
                                                                        (float)Math.Round(m_upperTranslation, 5)});
                    }
                }
            }

            Properties.Get(ObjectPropertyID.ExtraData).Value = data;
        }

        private void AttachHelperToBodies()
        {
            // Any earlier weld is removed before a new one is made.
            DestroyHelperJoint();

            ObjectData connectedObject = GetConnectedObject();
            Body connectedBody = connectedObject != null ? connectedObject.Body : null;
            if (connectedBody == null)
            {
                // Without a joined object, the marker stays static where it is.
                Body.SetType(BodyType.Static);
                return;
            }

            Body.SetType(BodyType.Dynamic);
            WeldJointDef weldJointDef = new WeldJointDef();
            // Welded at its current position so the marker moves with the joined object, which
            // lets the end detection follow that object along the rail.
            weldJointDef.Initialize(Body, connectedBody, Body.GetPosition());
            m_helperJoint = Body.GetWorld().CreateJoint(weldJointDef) as WeldJoint;
        }

        private void DestroyHelperJoint()
        {
            if (m_helperJoint != null)
            {
                if (!m_helperJoint.IsRemoved)
                {
                    Body.GetWorld().DestroyJoint(m_helperJoint);
                }
                m_helperJoint = null;
            }
        }

		public override void OnRemoveObject()
		{
			DestroyHelperJoint();
		}

        private ObjectRailJoint GetConnectedRailJoint()
        {
            int connectedID = (int)Properties.Get(ObjectPropertyID.RailJoint).Value;
            if(connectedID != 0)
            { 
                ObjectData connectedObject = GameWorld.GetObjectDataByID(connectedID);
                // Only an ObjectRailJoint counts as a rail; any other object gives null.
                if(connectedObject != null && connectedObject is ObjectRailJoint)
                {
                    return connectedObject as ObjectRailJoint;
                }
            }
            return null;
        }

        private ObjectData GetConnectedObject()
        {
            // An ID of 0 means no object is joined.
            int connectedID = (int)Properties.Get(ObjectPropertyID.JointBodyA).Value;
            if (connectedID != 0)
            {
                ObjectData connectedObject = GameWorld.GetObjectDataByID(connectedID);
                if (connectedObject != null)
                {
                    return connectedObject;
                }
            }
            return null;
        }


        internal override void EditDrawExtraData(SpriteBatch spriteBatch)
        {
            // The trigger links are drawn first through the base class overload.
            EditDrawExtraData(spriteBatch, ObjectPropertyID.ScriptEleAttachJointTriggersToActivateOnEnterPathNode);

            ObjectRailJoint rJ = GetConnectedRailJoint();
            if (rJ != null)
            {
                // The rail line itself is drawn by the rail joint.
                rJ.EditDrawExtraData(spriteBatch);
            
                Tuple<Vector2, Vector2, bool> railLine = rJ.GetRailLine();
                if (railLine != null)
                {
                    // Uses the same nearest-point rule as UpdateJointExtraData, but in world
                    // units.
                    Vector2 connectionPoint = SFDMath.GetClosestPointOnLineSegment(railLine.Item1, railLine.Item2, GetWorldPosition(), !railLine.Item3);
                    GameWorld.DrawLine(spriteBatch, connectionPoint, GetWorldPosition(), Color.LightBlue, 1.5f);
                    foreach (ObjectDecal od in m_objectDecals)
                    {
                        // Faint copies of the marker's decals at the attach point preview where it
                        // joins the rail.
                        spriteBatch.Draw(od.Texture, Camera.ConvertWorldToScreen(connectionPoint), null, new Color(0.3f, 0.3f, 0.3f, 0.3f), 0.0f, od.TextureOrigin, Camera.Zoom, m_faceDirectionSpriteEffect, 0.0f);
                    }
                }
            }

            ObjectData jointA = GetConnectedObject();
            if (jointA != null)
            {
                GameWorld.DrawLine(spriteBatch, GetWorldCenterPosition(), jointA.GetWorldCenterPosition(), Color.LightBlue, 1.5f);
                GameWorld.EditHighlightObjectsOnce.Add(jointA);
            }
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            if (GameWorld.EditMode)
            {
                base.Draw(spriteBatch, ms);
            }
        }

    }
}
