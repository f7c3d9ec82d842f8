/*
 * Moves a bound object along the rail between an elevator path joint and the next one. It does
 * this with a motorised Box2D prismatic joint attached to the world's ground body. Off the client,
 * UpdateJointExtraData projects this marker onto the rail and stores the joint's anchors, axis,
 * angle and limits as nine floats in ExtraData. CreateJoint rebuilds the joint only from that
 * string, so the string must be updated before RecreateJoint runs. A weld joint keeps this marker
 * on the bound body. Before each physics step the motor is eased near both limits. Off the client,
 * reaching a limit fires node triggers, waits the node's delay and then retargets the next or
 * previous node, while stalled travel reverses the motor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.Objects
{
	public class ObjectElevatorAttachmentJoint : ObjectTriggerBaseHelper
	{
		/// <summary>
		/// Smallest motor speed magnitude while easing is on: the joint starts at ±0.2, and the
		/// blend in UpdateObjectBeforeBox2DStep falls back toward this value near either limit.
		/// </summary>
		const float MinSpeedWithAcceleration = 0.2f;

		/// <summary>
		/// localAnchorA from the first joint definition built for m_lastAnchorObject, reused while
		/// that object stays bound.
		/// </summary>
		private Vector2 m_lastAnchorObjectValue = Vector2.Zero;

		/// <summary>
		/// Set after an end node is reached or the path joint is lost. From then on the step method
		/// only eases speed and skips all node, delay and stuck handling until
		/// SetTargetElevatorPathJoint clears it.
		/// </summary>
		private bool m_controlSpeed;

		private float m_currentMotorSpeed;
		/// <summary>
		/// Delay property of the next path joint; m_currentDelayTime counts down from it at a
		/// limit, and while the two are equal the arrival has not yet been announced.
		/// </summary>
		private float m_targetDelayTime;
		private float m_currentDelayTime;

		/// <summary>
		/// World units, read from an int property; the two translations below are the Box2D-unit
		/// thresholds past which easing applies.
		/// </summary>
		private float m_accelerationDistance;
		private float m_accelerationDistanceLowerTranslation;
		private float m_accelerationDistanceUpperTranslation;

		/// <summary>
		/// Bound object whose mass CreateJoint raised, with its earlier mass, so RevertMassChange
		/// can restore it.
		/// </summary>
		private ObjectData m_originalMassElevatorObject;
		private float m_originalMass;

		private ObjectData m_lastAnchorObject;
		private PrismaticJoint m_currentJoint;
		private WeldJoint m_helperJoint;
		private float m_lastTranslation;
		/// <summary>
		/// Time spent at no progress or moving backward; m_elevatorUnstuckStuckTime measures
		/// progress after a stall before both are cleared.
		/// </summary>
		private float m_elevatorStuckTime;
		private float m_elevatorUnstuckStuckTime;

		public ObjectElevatorAttachmentJoint(ObjectDataStartParams startParams)
			: base(startParams)
		{
			ScriptBridge = new ObjectElevatorAttachmentJointScriptBridge(this, (ObjectDataScriptBridge)ScriptBridge);
			Use2XTexture();
		}

		public override void Initialize()
		{
			GameWorld.RemoveBodyToSync(BodyData);
			EnableUpdateObject();
			m_controlSpeed = false;
			DoDraw = GameWorld.EditMode;
		}

		public override void SetProperties()
		{
			Properties.Remove(ObjectPropertyID.Object_BodyType);
			Properties.Add(ObjectPropertyID.TargetElevatorPathJoint, ObjectPropertyID.NONE);
			Properties.Add(ObjectPropertyID.JointBodyA, ObjectPropertyID.NONE);
			Properties.Add(ObjectPropertyID.JointMotorSpeed, ObjectPropertyID.NONE);
			Properties.Add(ObjectPropertyID.JointMaxMotorTorque, ObjectPropertyID.NONE);
			Properties.Add(ObjectPropertyID.ElevatorAccelerationDistance, ObjectPropertyID.NONE);
			Properties.Add(ObjectPropertyID.ExtraData, ObjectPropertyID.NONE);
			Properties.Add(ObjectPropertyID.ScriptEleAttachJointTriggersToActivateOnEnterPathNode, ObjectPropertyID.NONE);
			Properties.Add(ObjectPropertyID.ScriptEleAttachJointMethodToRunOnEnterPathNode, ObjectPropertyID.NONE);

			Properties.Get(ObjectPropertyID.JointMaxMotorTorque).ObjectPropertyInstanceValueChangingEvent +=
				new ObjectPropertyInstanceValueChangingEvent(ObjectElevatorAttachmentJoint_ObjectPropertyInstanceValueChangingEvent);
			Properties.Get(ObjectPropertyID.ElevatorAccelerationDistance).ObjectPropertyInstanceValueChangingEvent +=
				new ObjectPropertyInstanceValueChangingEvent(ObjectElevatorAttachmentJoint_ObjectPropertyInstanceValueChangingEvent);
		}

		public string GetOnDestinationReachedMethod()
		{
			return (string)Properties.Get(ObjectPropertyID.ScriptEleAttachJointMethodToRunOnEnterPathNode).Value;
		}

		public void SetOnDestinationReachedMethod(string method)
		{
			Properties.Get(ObjectPropertyID.ScriptEleAttachJointMethodToRunOnEnterPathNode).Value = method;
		}

		public override bool TriggerNode(SFDGameScriptInterface.BaseObject sender)
		{
			throw new NotSupportedException("ObjectElevatorAttachmentJoint can't be triggered");
		}

		/// <summary>
		/// Keeps the hooked properties non-negative before they are stored. Acceleration distance
		/// arrives as a boxed int and max torque as a float, so both casts are handled; -5 becomes
		/// 0.
		/// </summary>
		private void ObjectElevatorAttachmentJoint_ObjectPropertyInstanceValueChangingEvent(ObjectPropertyInstanceValueChangingEventArgs args)
		{
			if (args.NewValue is int)
			{
				if ((int)args.NewValue < 0)
				{
					args.NewValue = 0;
				}
			}
			else
			{
				if ((float)args.NewValue < 0)
				{
					args.NewValue = 0.0f;
				}
			}
		}

		/// <summary>
		/// Mass is reverted first when the bound object changes, so the old object gets its mass
		/// back before CreateJoint records the new one's. ExtraData is recomputed before
		/// RecreateJoint because CreateJoint reads only that string.
		/// </summary>
		public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
		{
			if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.JointBodyA)
			{
				RevertMassChange();
			}

			if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.ElevatorAccelerationDistance ||
				propertyChanged.Base.PropertyID == (int)ObjectPropertyID.JointMotorSpeed ||
				propertyChanged.Base.PropertyID == (int)ObjectPropertyID.JointMaxMotorTorque ||
				propertyChanged.Base.PropertyID == (int)ObjectPropertyID.JointBodyA ||
				propertyChanged.Base.PropertyID == (int)ObjectPropertyID.TargetElevatorPathJoint)
			{
				UpdateJointExtraData();
			}

			RecreateJoint();
		}

		/// <summary>
		/// Clearing the field after the synced SetMass stops a second call from reverting again.
		/// </summary>
		private void RevertMassChange()
		{
			if (m_originalMassElevatorObject != null && !m_originalMassElevatorObject.IsDisposed)
			{
				m_originalMassElevatorObject.SyncedMethod(
					new ObjectDataSyncedMethod(
						ObjectDataSyncedMethod.Methods.SetMass, 
						GameWorld.ElapsedTotalTime, 
						new object[]{ m_originalMass }));
				m_originalMassElevatorObject = null;
			}
		}

		private void CreateJoint()
		{
			// Translation thresholds are reset before any lookup, so an early return leaves no
			// stale easing bounds.
			m_accelerationDistance = (int)Properties.Get(ObjectPropertyID.ElevatorAccelerationDistance).Value;
			m_accelerationDistanceLowerTranslation = 0;
			m_accelerationDistanceUpperTranslation = 0;

			m_currentMotorSpeed = (float)Properties.Get(ObjectPropertyID.JointMotorSpeed).Value;
			m_targetDelayTime = 0;
			m_currentDelayTime = m_targetDelayTime;

			ObjectData boundObject = GetConnectedObject();
			if (boundObject != null)
			{
				ObjectElevatorPathJoint pathJoint = GetElevatorPathJoint();
				if (pathJoint != null)
				{
					ObjectElevatorPathJoint nextPathJoint = pathJoint.GetNextPathJoint();
					if (nextPathJoint != null)
					{
						// The delay comes from the node being travelled toward, not from the
						// current one.
						m_targetDelayTime = (int)nextPathJoint.Properties.Get(ObjectPropertyID.Delay).Value;
						m_currentDelayTime = m_targetDelayTime;

						Tuple<Vector2, Vector2> railLine = pathJoint.GetRailLine();
						if (railLine != null)
						{
							Vector2 localAnchorA = Vector2.Zero;
							Vector2 localAnchorB = Vector2.Zero;
							Vector2 localAxis = Vector2.Zero;
							float referenceAngle = 0.0f;
							float upperTranslation = 0.0f;
							float lowerTranslation = 0.0f;
							string extraData = (string)Properties.Get(ObjectPropertyID.ExtraData).Value;
							float[] splitData = Converter.StringToFloatArray(extraData);
							// Indices follow the order written by UpdateJointExtraData, where 7 is
							// the lower limit and 8 the upper.
							if (splitData.Length == 9)
							{
								localAnchorA.X = splitData[0];
								localAnchorA.Y = splitData[1];
								localAnchorB.X = splitData[2];
								localAnchorB.Y = splitData[3];
								localAxis.X = splitData[4];
								localAxis.Y = splitData[5];
								referenceAngle = splitData[6];
								upperTranslation = splitData[8];
								lowerTranslation = splitData[7];
							}
							else
							{
								// An empty string is what UpdateJointExtraData writes when no rail
								// could be found, so only non-empty unparsable data warns. In both
								// cases no joint is created.
								if (String.IsNullOrEmpty(extraData) == false)
								{
									ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "ElevatorAttachmentJoint could not parse data '" + extraData + "'");
								}
								return;
							}

							PrismaticJointDef prismaticJointDef = new PrismaticJointDef();
							// The bound body must stay awake or the motor would stop driving it
							// once it came to rest.
							boundObject.Body.AllowSleeping(false);
							
							if (GameWorld.EditMode == false)
							{
								// Example: welded bodies weighing 0.1 in total raise the floor to
								// 0.14. A bound body of mass 0.05 is then set to 0.14, and one of
								// 0.2 is left alone.
								float elevatorMinimumMass = 0.08f;
								m_originalMass = boundObject.Body.GetMass();

								List<Body> connectedBodies = boundObject.Body.GetConnectedWeldedBodies();
								if (connectedBodies != null)
								{
									float moreMass = 0;
									foreach (var body in connectedBodies)
									{
										moreMass += body.GetMass();
									}
									if (moreMass + 0.04f > elevatorMinimumMass)
									{
										elevatorMinimumMass = moreMass + 0.04f;
									}
								}

								if (m_originalMass < elevatorMinimumMass)
								{
									m_originalMassElevatorObject = boundObject;
									boundObject.SyncedMethod(
										new ObjectDataSyncedMethod(
											ObjectDataSyncedMethod.Methods.SetMass, 
											GameWorld.ElapsedTotalTime, 
											new object[]{elevatorMinimumMass}));
								}
							}

							Body.AllowSleeping(false);

							prismaticJointDef.bodyA = boundObject.Body;
							// Joining to the ground body measures translation along a fixed rail
							// in world space.
							prismaticJointDef.bodyB = boundObject.Body.GetWorld().GroundBody;
							prismaticJointDef.localAnchorA = localAnchorA;
							prismaticJointDef.localAnchorB = localAnchorB;
							prismaticJointDef.localAxis1 = localAxis;
							prismaticJointDef.referenceAngle = referenceAngle;
							prismaticJointDef.enableLimit = true;
							prismaticJointDef.upperTranslation = upperTranslation;
							prismaticJointDef.lowerTranslation = lowerTranslation;
							// Example: limits -3 and 7 with an acceleration distance of 1 in Box2D
							// units give easing below -2 and above 6.
							m_accelerationDistanceLowerTranslation = lowerTranslation + Converter.WorldToBox2D(m_accelerationDistance);
							m_accelerationDistanceUpperTranslation = upperTranslation - Converter.WorldToBox2D(m_accelerationDistance);
							prismaticJointDef.enableMotor = true;
							prismaticJointDef.maxMotorForce = (float)Properties.Get(ObjectPropertyID.JointMaxMotorTorque).Value;
							prismaticJointDef.motorSpeed = (float)Properties.Get(ObjectPropertyID.JointMotorSpeed).Value;
							if (m_accelerationDistance > 0)
							{
								// The sign keeps the configured direction; a motor speed of 0
								// stays 0.
								prismaticJointDef.motorSpeed = ((int)Math.Sign(prismaticJointDef.motorSpeed)) * MinSpeedWithAcceleration;
							}
							m_currentJoint = (PrismaticJoint)Body.GetWorld().CreateJoint(prismaticJointDef);
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds the joint definition with Box2D's Initialize at the point of the rail closest to
		/// this marker. The limits are set so that translation 0 is that point, and the result is
		/// saved as rounded text. Clients return early and keep their current ExtraData. Any
		/// missing bound object, path joint, next joint or rail line leaves ExtraData empty.
		/// </summary>
		private void UpdateJointExtraData()
		{
			if (GameOwner == GameOwnerEnum.Client) return;

			string extraDataValue = "";
			ObjectData boundObject = GetConnectedObject();
			if (boundObject != null)
			{
				ObjectElevatorPathJoint pathJoint = GetElevatorPathJoint();
				if (pathJoint != null)
				{
					ObjectElevatorPathJoint nextPathJoint = pathJoint.GetNextPathJoint();
					if (nextPathJoint != null)
					{
						Tuple<Vector2, Vector2> railLine = pathJoint.GetRailLine();
						if (railLine != null)
						{
							Vector2 anchor = Converter.WorldToBox2D(SFDMath.GetClosestPointOnLineSegment(railLine.Item1, railLine.Item2, GetWorldPosition()));
							// The axis points from Item2 to Item1; when IsValid rejects the
							// difference, UnitX is used instead.
							Vector2 axis = railLine.Item1 - railLine.Item2;
							if (MathUtils.IsValid(axis))
							{
								axis.Normalize();
							}
							else
							{
								axis = Vector2.UnitX;
							}

							PrismaticJointDef prismaticJointDef = new PrismaticJointDef();
							prismaticJointDef.Initialize(boundObject.Body, boundObject.Body.GetWorld().GroundBody, anchor, axis);
							//if box2d selects a different body for the joint axis that localAnchorA is in the reference to,
							//we get an exception when our joint changes the joint motor speed due to the new axis not being in line with localAnchorA.
							if (m_lastAnchorObject != boundObject)
							{
								m_lastAnchorObject = boundObject;
								m_lastAnchorObjectValue = prismaticJointDef.localAnchorA;
							}
							else
							{
								prismaticJointDef.localAnchorA = m_lastAnchorObjectValue;
							}

							float distance = Vector2.Distance(pathJoint.Body.GetPosition(), nextPathJoint.Body.GetPosition());
							// Example: nodes 10 apart with the anchor 3 from pathJoint give
							// percent 0.3, lower -3 and upper 7.
							float percent = Vector2.Distance(pathJoint.Body.GetPosition(), anchor) / distance;
							prismaticJointDef.enableLimit = true;
							prismaticJointDef.lowerTranslation = -distance * percent;
							prismaticJointDef.upperTranslation = distance * (1.0f - percent);

							prismaticJointDef.motorSpeed = (float)Properties.Get(ObjectPropertyID.JointMotorSpeed).Value;
							prismaticJointDef.maxMotorForce = (float)Properties.Get(ObjectPropertyID.JointMaxMotorTorque).Value;
							prismaticJointDef.enableMotor = true;

							// Rounding to five decimals keeps the stored string short; CreateJoint
							// reads back these rounded values.
							float[] extraData = new float[]
							{
								(float)System.Math.Round(prismaticJointDef.localAnchorA.X, 5),
								(float)System.Math.Round(prismaticJointDef.localAnchorA.Y, 5),
								(float)System.Math.Round(prismaticJointDef.localAnchorB.X, 5),
								(float)System.Math.Round(prismaticJointDef.localAnchorB.Y, 5),
								(float)System.Math.Round(prismaticJointDef.localAxis1.X, 5),
								(float)System.Math.Round(prismaticJointDef.localAxis1.Y, 5),
								(float)System.Math.Round(prismaticJointDef.referenceAngle, 5),
								(float)System.Math.Round(prismaticJointDef.lowerTranslation, 5),
								(float)System.Math.Round(prismaticJointDef.upperTranslation, 5),
							};

							extraDataValue = Converter.FloatArrayToString(extraData);
						}
					}
				}
			}

			Properties.Get(ObjectPropertyID.ExtraData).Value = extraDataValue;
		}

		/// <summary>
		/// The old joint is destroyed first so that two prismatic joints never coexist. The helper
		/// weld is then rebuilt against the current bound body.
		/// </summary>
		private void RecreateJoint()
		{
			DestroyJoint();
			CreateJoint();
			AttachHelperToBodies();
		}

		private void DestroyJoint()
		{
			if (m_currentJoint != null)
			{
				if(m_currentJoint.IsRemoved == false)
					Body.GetWorld().DestroyJoint(m_currentJoint);
				m_currentJoint = null;
			}
		}

		public override void FinalizeProperties()
		{
			// Snapping comes first so that the anchor computed next is already on the rail.
			FinilizePosition();

			UpdateJointExtraData();

			RecreateJoint();
		}

		/// <summary>
		/// Only in play mode does this move the marker's body onto the nearest rail point; the
		/// editor keeps the placed position.
		/// </summary>
		private void FinilizePosition()
		{
			if (GameWorld.EditMode == false)
			{
				ObjectElevatorPathJoint pathJoint = GetElevatorPathJoint();
				if (pathJoint != null)
				{
					Tuple<Vector2, Vector2> railLine = pathJoint.GetRailLine();

					if (railLine != null)
					{
						Vector2 fixedPos = SFDMath.GetClosestPointOnLineSegment(railLine.Item1, railLine.Item2, GetWorldPosition());
						Body.SetTransform(Converter.ConvertWorldToBox2D(fixedPos), Body.GetAngle());
					}
				}
			}
		}

		public void SetTargetElevatorPathJoint(ObjectData od)
		{
			// Passing null clears the target, and an object that isn't a path joint leaves the
			// property unchanged. Either way per-step updates resume and m_controlSpeed is
			// cleared.
			if(od == null){
				Properties.Get(ObjectPropertyID.TargetElevatorPathJoint).Value = 0;
			} else 	if (od is ObjectElevatorPathJoint)
			{
				Properties.Get(ObjectPropertyID.TargetElevatorPathJoint).Value = od.ObjectID;
			}

			EnableUpdateObject();
			m_controlSpeed = false;
		}

		/// <summary>
		/// With no bound body the marker becomes static. Otherwise it becomes dynamic and is welded
		/// at its current position, so it rides along with the bound body.
		/// </summary>
		private void AttachHelperToBodies()
		{
			DestroyHelperJoint();

			ObjectData conObj = GetConnectedObject();
			Body conBody = (conObj != null) ? conObj.Body : null;

			if (conBody == null)
			{
				Body.SetType(BodyType.Static);
				return;
			}
			Body.SetType(BodyType.Dynamic);

			WeldJointDef weldJointDef = new WeldJointDef();
			weldJointDef.Initialize(Body, conBody, Body.GetPosition());
			m_helperJoint = (WeldJoint)Body.GetWorld().CreateJoint(weldJointDef);
		}

		private void DestroyHelperJoint()
		{
			if (m_helperJoint != null)
			{
				if(m_helperJoint.IsRemoved == false)
					Body.GetWorld().DestroyJoint(m_helperJoint);
				m_helperJoint = null;
			}
		}

		/// <summary>
		/// Restores the raised mass and removes both joints this object created.
		/// </summary>
		public override void OnRemoveObject()
		{
			RevertMassChange();
			DestroyHelperJoint();
			DestroyJoint();
		}

		public void SetConnectedObject(int objectID)
		{
			Properties.Get(ObjectPropertyID.JointBodyA).Value = objectID;
		}

		public ObjectData GetConnectedObject()
		{
			// An ID of 0 means unbound, and an unknown ID also yields null.
			int boundObjectID = (int)Properties.Get(ObjectPropertyID.JointBodyA).Value;
			if (boundObjectID != 0)
			{
				ObjectData boundObject = GameWorld.GetObjectDataByID(boundObjectID);
				if (boundObject != null)
					return boundObject;
			}
			return null;
		}

		public ObjectElevatorPathJoint GetElevatorPathJoint()
		{
			// Returns null for 0, unknown IDs, or objects that aren't path joints.
			int pathJointID = (int)Properties.Get(ObjectPropertyID.TargetElevatorPathJoint).Value;
			ObjectData od = GameWorld.GetObjectDataByID(pathJointID);
			if(od is ObjectElevatorPathJoint){
				return (ObjectElevatorPathJoint)od;
			}
			return null;
		}

		public override void UpdateObjectBeforeBox2DStep(float timestep)
		{
			if (m_currentJoint != null && m_currentJoint.IsRemoved == false)
			{
				// Scaled by 1000 before being subtracted from the delay and added to the stuck
				// timers, so the 500 thresholds below are in these scaled units.
				timestep *= 1000.0f;
				float currentTranslation = m_currentJoint.GetJointTranslation();
				float motorSpeedToSet = m_currentMotorSpeed;

				// Each ratio is 1 inside the band and falls toward 0 at its limit. Example: limits
				// -3 and 7, threshold 6, translation 6.5 gives higherSpeed 0.5. A speed of 4 then
				// becomes 0.5*4 + 0.5*0.2 = 2.1.
				if (m_accelerationDistance > 0)
				{
					//Set lower bound of the accelerator
					float lowerSpeed = ((currentTranslation > m_accelerationDistanceLowerTranslation) ? 1.0f : (m_currentJoint.GetLowerLimit() - currentTranslation) / (m_currentJoint.GetLowerLimit() - m_accelerationDistanceLowerTranslation));
					//Set upper bound of the accelerator
					float higherSpeed = ((currentTranslation < m_accelerationDistanceUpperTranslation) ? 1.0f : (m_currentJoint.GetUpperLimit() - currentTranslation) / (m_currentJoint.GetUpperLimit() - m_accelerationDistanceUpperTranslation));

					if (m_controlSpeed == false)
					{
						float percent = Math.Max(Math.Min(higherSpeed, lowerSpeed), 0.0f);
						float newMotorSpeed = (percent * motorSpeedToSet) + ((1.0f - percent) * ((int)Math.Sign(motorSpeedToSet)) * MinSpeedWithAcceleration);
						m_currentJoint.SetMotorSpeed(newMotorSpeed);
					}
					else
					{
						// Here percent is left unclamped, unlike the branch above.
						float percent = Math.Min(higherSpeed, lowerSpeed);
						float newMotorSpeed = (percent * motorSpeedToSet) + ((1.0f - percent) * ((int)Math.Sign(motorSpeedToSet)) * MinSpeedWithAcceleration);
						m_currentJoint.SetMotorSpeed(newMotorSpeed);
					}
				}

				if (m_controlSpeed) return;

				// Easing above runs everywhere, but node arrival, delays and stall handling run
				// only off the client.
				if (GameOwner != GameOwnerEnum.Client)
				{
					// Counts only the limit in the direction of travel; touching the other limit
					// falls through to the stall check.
					if (motorSpeedToSet < 0 && currentTranslation <= m_currentJoint.GetLowerLimit() || motorSpeedToSet > 0 && currentTranslation >= m_currentJoint.GetUpperLimit())
					{
						if (m_targetDelayTime == m_currentDelayTime)
						{
							ObjectElevatorPathJoint currentPathJoint = GetElevatorPathJoint();
							ObjectElevatorPathJoint nextPathJoint = null;
							// Positive speed is treated as arriving at the next node and negative
							// speed as arriving at the current node, with the current node as a
							// fallback.
							if (motorSpeedToSet >= 0)
							{
								if (currentPathJoint != null)
								{
									nextPathJoint = currentPathJoint.GetNextPathJoint();
								}
							}
							else if (motorSpeedToSet < 0)
							{
								nextPathJoint = currentPathJoint;
							}
							if (nextPathJoint == null)
							{
								nextPathJoint = currentPathJoint;
							}

							// Triggers fire only when CheckScriptTriggerMethodToRunOK accepts this
							// bridge together with the reached node's bridge.
							if (CheckScriptTriggerMethodToRunOK(ScriptBridge, (nextPathJoint != null ? nextPathJoint.ScriptBridge : null), ObjectPropertyID.ScriptEleAttachJointMethodToRunOnEnterPathNode, null))
							{
								TriggerTargetNodes(ScriptBridge, ObjectPropertyID.ScriptEleAttachJointTriggersToActivateOnEnterPathNode);
							}

							if (nextPathJoint != null)
							{
								nextPathJoint.OnElevatorAttachmentReached(this);
							}
						}

						if (m_currentDelayTime > 0)
						{
							// Once counting starts, the delay no longer equals its target, so the
							// arrival block above runs once per arrival.
							m_currentDelayTime -= timestep;
						}

						m_elevatorStuckTime = 0;

						if (m_currentDelayTime <= 0)
						{
							ObjectElevatorPathJoint currentPathJoint = GetElevatorPathJoint();
							if (currentPathJoint != null)
							{
								ObjectElevatorPathJoint newTargetPathJoint = null;
								// Example with nodes A→B→C. Moving forward from target A retargets
								// to B. From target B, C has no next node, so movement stops.
								// Moving backward from B retargets to A, and backward from A stops
								// because there is no previous node.
								if (motorSpeedToSet >= 0)
								{
									newTargetPathJoint = currentPathJoint.GetNextPathJoint();
								}
								else if (motorSpeedToSet < 0)
								{
									newTargetPathJoint = currentPathJoint.GetPrevPathJoint();
								}

								if (newTargetPathJoint != null)
								{
									if (newTargetPathJoint.GetNextPathJoint() != null)
									{
										//Had next and prev... normal target change, avoids end nodes.
										Properties.Get(ObjectPropertyID.TargetElevatorPathJoint).Value = newTargetPathJoint.ObjectID;
									}
									else
									{
										m_controlSpeed = true;
									}
								}
								else
								{
									m_controlSpeed = true;
								}
							}
							else
							{
								m_controlSpeed = true;
							}
						}
					}
					else if (motorSpeedToSet != 0) //Else we should handle stuck elevators
					{
						// A stall is no change in translation, or a change against the motor's
						// sign.
						if (currentTranslation == m_lastTranslation || (currentTranslation > m_lastTranslation && motorSpeedToSet < 0) || (currentTranslation < m_lastTranslation && motorSpeedToSet > 0))
						{
							m_elevatorUnstuckStuckTime = 0;
							m_elevatorStuckTime += timestep;

							if (m_elevatorStuckTime > 500)
							{
								m_elevatorStuckTime = 0;
								//Swap direction
								Properties.Get(ObjectPropertyID.JointMotorSpeed).Value = (-motorSpeedToSet);
							}
						}
						else if (m_elevatorStuckTime > 0)
						{
							// After a stall, stuck time is cleared only after more than 500 units
							// of continuous progress.
							m_elevatorUnstuckStuckTime += timestep;

							if (m_elevatorUnstuckStuckTime > 500)
							{
								m_elevatorStuckTime = 0;
								m_elevatorUnstuckStuckTime = 0;
							}
						}
					}

					// Updated only off the client, at a limit or not, so the next stall check
					// compares consecutive steps.
					m_lastTranslation = currentTranslation;
				}
			}
		}

		internal override void EditDrawExtraData(SpriteBatch spriteBatch)
		{
			ObjectElevatorPathJoint pathJoint = GetElevatorPathJoint();
			if (pathJoint != null)
			{
				pathJoint.EditDrawExtraData(spriteBatch);
				Tuple<Vector2, Vector2> railLine = pathJoint.GetRailLine();
				if (railLine != null)
				{
					Vector2 fixedPos = SFDMath.GetClosestPointOnLineSegment(railLine.Item1, railLine.Item2, GetWorldPosition());
					GameWorld.DrawLine(spriteBatch, fixedPos, GetWorldPosition(), Color.LightBlue, 1.5f);

					// Ghosts each decal at 30% grey on the snapped rail point, showing where play
					// mode will place the marker.
					foreach (ObjectDecal decal in m_objectDecals)
					{
						spriteBatch.Draw(decal.Texture, Camera.ConvertWorldToScreen(fixedPos), null, new Color(0.3f, 0.3f, 0.3f, 0.3f), 0.0f, decal.TextureOrigin, Camera.Zoom, m_faceDirectionSpriteEffect, 0.0f);
					}
				}
			}

			ObjectData boundObject = GetConnectedObject();
			if (boundObject != null)
			{
				GameWorld.DrawLine(spriteBatch, GetWorldCenterPosition(), boundObject.GetWorldCenterPosition(), Color.LightBlue, 1.5f);
				GameWorld.EditHighlightObjectsOnce.Add(boundObject);
			}

			EditDrawExtraData(spriteBatch, ObjectPropertyID.ScriptEleAttachJointTriggersToActivateOnEnterPathNode);
		}

		public override void Draw(SpriteBatch spriteBatch, float ms)
		{
			if (GameWorld.EditMode)
				base.Draw(spriteBatch, ms);
		}

		public override void Dispose()
		{
			// Removing with new delegate instances works because delegates with the same target
			// and method compare equal. The guard skips this on repeated Dispose.
			if (!IsDisposed)
			{
				Properties.Get(ObjectPropertyID.JointMaxMotorTorque).ObjectPropertyInstanceValueChangingEvent -=
					new ObjectPropertyInstanceValueChangingEvent(ObjectElevatorAttachmentJoint_ObjectPropertyInstanceValueChangingEvent);
				Properties.Get(ObjectPropertyID.ElevatorAccelerationDistance).ObjectPropertyInstanceValueChangingEvent -=
					new ObjectPropertyInstanceValueChangingEvent(ObjectElevatorAttachmentJoint_ObjectPropertyInstanceValueChangingEvent);
			}

			base.Dispose();
		}
	}
}
