/*
 * Builds a Box2D pulley joint from a chain of linked objects. This object's TargetObjectJoint and
 * PulleyEndJoint properties name two objects; the end joint names a second helper through its own
 * TargetObjectJoint, and each helper's JointBodyA names the body that hangs from the pulley. When
 * the links change, UpdateJointExtraData works out the pulley geometry from current positions and
 * stores it as thirteen floats in ExtraData. RecreateJoint then tears down the old joint, and
 * CreateJoint rebuilds it from that string alone. Outside edit mode the pulley attaches to
 * collision-free dynamic copies welded to the real bodies, and the per-tick update destroys the
 * whole pulley once either hung object is disposed or terminating.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.Objects
{
    public class ObjectPulleyJoint : ObjectTransparent
    {
        /// <summary>
        /// Rope texture used by Draw; null means plain lines are drawn. RecreateJoint sets it from
        /// the JointLineVisual property.
        /// </summary>
        private Texture2D m_lineTexture = null;

        /* Objetcs we want to use or destroy automatically later */
        private List<ObjectData> m_helperObjects = null;

        /// <summary>
        /// The live pulley joint. It is null when the links are incomplete, the data could not be
        /// parsed, or the joint was destroyed. Draw also clears it once Box2D reports it removed.
        /// </summary>
        private Box2D.XNA.PulleyJoint m_currentJoint = null;

        /// <summary>
        /// Pairs each hung object with its welded dynamic copy. UpdateObject watches the first item
        /// and ClearWeldedDynamicObjects destroys the second. It stays null in edit mode, where no
        /// copies are made.
        /// </summary>
        private List<Tuple<ObjectData, Box2D.XNA.Body>> m_weldedDynamicBodies = null;

        public ObjectPulleyJoint(ObjectDataStartParams startParams)
            : base(startParams, 0.5f)
        {
            // The new bridge is built around the inherited one, so scripts get pulley-specific
            // calls in addition to the base ones.
            ScriptBridge = new ObjectPulleyJointScriptBridge(this, (ObjectDataScriptBridge)ScriptBridge);
            Use2XTexture();

            m_helperObjects = new List<ObjectData>();
        }

        public override void Initialize()
        {
            // During play the object is moved to another render layer; in edit mode it keeps the
            // layer it already has.
            if (!GameWorld.EditMode)
            {
                RemoveFromRenderLayer();
                AddToRenderLayer(0, 3);
            }

            // The rope lines run between anchors far from this object's own position, so culling
            // by its bounds could hide them while they are on screen.
            DrawOutsideCameraArea = DrawOutsideEnum.Always;

            // The body is left out of body sync. The joint is rebuilt on each side from the
            // ExtraData property, which clients never recompute.
            GameWorld.RemoveBodyToSync(BodyData);

            // Only non-client owners run UpdateObject, so only they destroy the pulley when a hung
            // object goes away.
            if (GameOwner != GameOwnerEnum.Client)
            {
                EnableUpdateObject();
            }
        }

        public override void SetProperties()
        {
            Properties.Remove(ObjectPropertyID.Object_BodyType);

            Properties.Add(ObjectPropertyID.PulleyEndJoint, ObjectPropertyID.NONE);
            Properties.Add(ObjectPropertyID.TargetObjectJoint, ObjectPropertyID.NONE);
            Properties.Add(ObjectPropertyID.JointRatio, ObjectPropertyID.NONE);
            Properties.Add(ObjectPropertyID.JointLineVisual, ObjectPropertyID.NONE);
            Properties.Add(ObjectPropertyID.ExtraData, ObjectPropertyID.NONE);

            // Attaching this handler makes ratio values pass through the clamp below before they
            // are stored. Dispose detaches it.
            Properties.Get(ObjectPropertyID.JointRatio).ObjectPropertyInstanceValueChangingEvent += ObjectPulleyJoint_RatioValueChangingEvent;
        }

        /// <summary>
        /// Clamps the ratio into [0.1, 10]. For example, 0.05 becomes 0.1, 25 becomes 10, and 3.5
        /// passes through unchanged.
        /// </summary>
        private void ObjectPulleyJoint_RatioValueChangingEvent(ObjectPropertyInstanceValueChangingEventArgs args)
        {
            float newvalue = (float)args.NewValue;

            if (newvalue < 0.1f)
            {
                args.NewValue = 0.1f;
            }
            else if (newvalue > 10)
            {
                args.NewValue = 10f;
            }
        }

        public float GetPulleyRatio()
        {
            return (float)Properties.Get(ObjectPropertyID.JointRatio).Value;
        }

        public void SetPulleyRatio(float value)
        {
            Properties.Get(ObjectPropertyID.JointRatio).Value = value;
        }

        public void SetLineVisual(LineVisual lineVisual)
        {
            // The visual is stored as its string name. RecreateJoint later resolves that name to a
            // texture, with "NONE" meaning no texture.
            Properties.Get(ObjectPropertyID.JointLineVisual).Value = ObjectProperties.GetLineVisual(lineVisual);
        }

        public LineVisual GetLineVisual()
        {
            return ObjectProperties.GetLineVisual((string)Properties.Get(ObjectPropertyID.JointLineVisual).Value);
        }
        /// <summary>
        /// Only a change of either link recomputes ExtraData. Any other property change, including
        /// the ratio, rebuilds the joint from the ExtraData already stored.
        /// </summary>
        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
        {
            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.TargetObjectJoint ||
                propertyChanged.Base.PropertyID == (int)ObjectPropertyID.PulleyEndJoint)
            {
                UpdateJointExtraData();
            }

            RecreateJoint();
        }

        /// <summary>
        /// The texture is resolved first so that Draw follows the new setting. The destroy step
        /// also removes the welded copies, so repeated calls do not pile up extra bodies.
        /// </summary>
        private void RecreateJoint()
        {
            string lineVisual = (string)Properties.Get(ObjectPropertyID.JointLineVisual).Value;

            if (lineVisual == "NONE")
            {
                m_lineTexture = null;
            }
            else
            {
                m_lineTexture = Tiles.Textures.GetTexture(lineVisual);
            }

            DestroyJoint();
            CreateJoint();
        }

        /// <summary>
        /// Follows two chains. The first runs from this object through TargetObjectJoint to a
        /// helper, then through its JointBodyA to object1. The second runs from this object through
        /// PulleyEndJoint, then the end joint's TargetObjectJoint, then that helper's JointBodyA to
        /// object2. A missing link, a missing property or an id of 0 anywhere means nothing is
        /// created. The geometry is taken only from ExtraData, not from current positions.
        /// </summary>
        private void CreateJoint()
        {
            ObjectData thisObjectJoint = GetConnectedObjectJoint();
            ObjectData thisEndJoint = GetConnectedEndJoint();

            if (thisObjectJoint != null && thisEndJoint != null)
            {
                // An end-joint object without a TargetObjectJoint property cannot complete the
                // second chain.
                if (thisEndJoint.Properties.Exists(ObjectPropertyID.TargetObjectJoint))
                {
                    int odtargetID = (int)thisEndJoint.Properties.Get(ObjectPropertyID.TargetObjectJoint).Value;
                    ObjectData odTarget = odtargetID != 0 ? this.GameWorld.GetObjectDataByID(odtargetID) : null;
                    if (odTarget != null)
                    {
                        int object1ID = (int)thisObjectJoint.Properties.Get(ObjectPropertyID.JointBodyA).Value;
                        int object2ID = (int)odTarget.Properties.Get(ObjectPropertyID.JointBodyA).Value;

                        ObjectData object1 = object1ID != 0 ? this.GameWorld.GetObjectDataByID(object1ID) : null;
                        ObjectData object2 = object2ID != 0 ? this.GameWorld.GetObjectDataByID(object2ID) : null;

                        if (object1 != null && object2 != null)
                        {
                            Vector2 localAnchorA = Vector2.Zero;
                            Vector2 localAnchorB = Vector2.Zero;

                            Vector2 groundAnchorA = Vector2.Zero;
                            Vector2 groundAnchorB = Vector2.Zero;

                            float maxLengthA = 0;
                            float maxLengthB = 0;

                            float lengthA = 0;
                            float lengthB = 0;
                            float ratio = 2;

                            string stringData = (string)this.Properties.Get(ObjectPropertyID.ExtraData).Value;
                            // These must be the 13 values written by UpdateJointExtraData, in the
                            // same order. That order is ground anchors A and B, local anchors A
                            // and B (x then y for each), max lengths A and B, lengths A and B,
                            // then the ratio.
                            float[] floatData = Converter.StringToFloatArray(stringData);

                            if (floatData.Length == 13)
                            {
                                groundAnchorA.X = floatData[0];
                                groundAnchorA.Y = floatData[1];

                                groundAnchorB.X = floatData[2];
                                groundAnchorB.Y = floatData[3];

                                localAnchorA.X = floatData[4];
                                localAnchorA.Y = floatData[5];

                                localAnchorB.X = floatData[6];
                                localAnchorB.Y = floatData[7];

                                maxLengthA = floatData[8];
                                maxLengthB = floatData[9];

                                lengthA = floatData[10];
                                lengthB = floatData[11];
                                ratio = floatData[12];

                                Box2D.XNA.PulleyJointDef pulleyJointDef = new Box2D.XNA.PulleyJointDef();
                                // Body A is the object hanging from this pulley's helper, and body
                                // B the one hanging from the end joint's helper. In edit mode
                                // these are the real bodies, not copies.
                                pulleyJointDef.bodyA = CreateWeldedDynamicObjectBetween(thisObjectJoint, object2, object1);
                                pulleyJointDef.bodyB = CreateWeldedDynamicObjectBetween(odTarget, object1, object2);
                                pulleyJointDef.groundAnchorA = groundAnchorA;
                                pulleyJointDef.groundAnchorB = groundAnchorB;
                                pulleyJointDef.localAnchorA = localAnchorA;
                                pulleyJointDef.localAnchorB = localAnchorB;
                                pulleyJointDef.lengthA = lengthA;
                                pulleyJointDef.lengthB = lengthB;
                                pulleyJointDef.maxLengthA = maxLengthA;
                                pulleyJointDef.maxLengthB = maxLengthB;
                                pulleyJointDef.ratio = ratio;
                                // Kept so that Draw can read the anchors and DestroyJoint can
                                // remove it.
                                this.m_currentJoint = (Box2D.XNA.PulleyJoint)this.Body.GetWorld().CreateJoint(pulleyJointDef);
                            }
                            else
                            {
                                // An empty string is what UpdateJointExtraData writes when links
                                // are incomplete, so only non-empty data of the wrong length is
                                // reported.
                                if (!string.IsNullOrEmpty(stringData))
                                    ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "PulleyJoint could not parse data '" + stringData + "'");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In edit mode this returns od's own body. Otherwise it builds a dynamic body with od's
        /// position, angle, velocities, active state and fixed-rotation flag, and copies od's
        /// fixtures without any collision. It then welds the copy to od's body and records the
        /// pair. The pulley acts on the copy, and the weld passes that pull on to od.
        /// </summary>
        private Box2D.XNA.Body CreateWeldedDynamicObjectBetween(ObjectData odPulley, ObjectData odOther, ObjectData od)
        {
            Box2D.XNA.Body helperBody = od.Body;

            if (this.GameWorld.EditMode)
            {
                return helperBody;
            }

            // Created on first use; ClearWeldedDynamicObjects sets it back to null.
            if (m_weldedDynamicBodies == null)
            {
                m_weldedDynamicBodies = new List<Tuple<ObjectData, Box2D.XNA.Body>>();
            }

            Box2D.XNA.BodyDef bodyDef = new Box2D.XNA.BodyDef();

            bodyDef.type = Box2D.XNA.BodyType.Dynamic;
            bodyDef.position = helperBody.GetPosition();
            bodyDef.angle = helperBody.GetAngle();
            bodyDef.angularVelocity = helperBody.GetAngularVelocity();
            bodyDef.linearVelocity = helperBody.GetLinearVelocity();

            bodyDef.active = helperBody.IsActive();
            bodyDef.fixedRotation = helperBody.IsFixedRotation();

            Box2D.XNA.Body newBody = helperBody.GetWorld().CreateBody(bodyDef);

            // The copy gets object data with od's map object ID and tile. Explosion, fire and
            // impact hits, updates, destruction and kicking are all turned off, so the copy takes
            // no part in gameplay.
            ObjectData objectData = this.GameWorld.IDCounter.NextLocalObjectData(od.MapObjectID);
            objectData.SetTile(od.Tile);
            objectData.DoExplosionHit = false;
            objectData.DoFireHit = false;
            objectData.DoImpactHit = false;
            objectData.DoUpdateObject = false;
            objectData.Destructable = false;
            objectData.Kickable = false;
            // Tracked so that ClearWeldedDynamicObjects disposes it.
            m_helperObjects.Add(objectData);

            // This body data ties the new body to the new object's ID.
            BodyData bodyDataForEditmode = new BodyData(objectData.ObjectID);
            //Make sure it don't sync!
            this.GameWorld.RemoveBodyToSync(bodyDataForEditmode);
            bodyDataForEditmode.SetOwner(newBody);
            newBody.SetUserData(bodyDataForEditmode);

            // Each fixture of the original is copied. Density is kept, so the copy's mass follows
            // the original's shapes. Zero category and mask bits make the copy collide with
            // nothing.
            for (Box2D.XNA.Fixture fixture = helperBody.GetFixtureList(); fixture != null; fixture = fixture.GetNext())
            {
                Box2D.XNA.FixtureDef fixtureDef = new Box2D.XNA.FixtureDef();
                fixtureDef.density = fixture.GetDensity();
                fixtureDef.filter.categoryBits = 0x0000;
                fixtureDef.filter.maskBits = 0x0000;
                fixtureDef.filter.kickable = false;
                fixtureDef.filter.kickableTop = false;
                fixtureDef.filter.punchable = false;
                fixtureDef.filter.blockMelee = false;

                switch (fixture.GetShape().ShapeType)
                {
                    case Box2D.XNA.ShapeType.Circle:
                        {
                            Box2D.XNA.CircleShape circle = new Box2D.XNA.CircleShape();
                            Box2D.XNA.CircleShape original = (Box2D.XNA.CircleShape)fixture.GetShape();
                            circle._p = original._p;
                            circle._radius = original._radius;
                            fixtureDef.shape = circle;
                        }
                        break;

                    case Box2D.XNA.ShapeType.Polygon:
                        {
                            Box2D.XNA.PolygonShape polygon = new Box2D.XNA.PolygonShape();
                            Vector2[] polyVertsBox2DUnits = ((Box2D.XNA.PolygonShape)fixture.GetShape()).GetVerticesArray();
                            polygon.Set(polyVertsBox2DUnits, polyVertsBox2DUnits.Length);
                            fixtureDef.shape = polygon;
                        }
                        break;
                    default:
                        // Only circle and polygon shapes can be copied; any other shape type on
                        // the hung body throws here, part way through building the copy.
                        throw new NotImplementedException("");
                }

                Box2D.XNA.Fixture fix = newBody.CreateFixture(fixtureDef);
                fix.SetSpecialValues(false, false, 0);

                fix.SetUserData(objectData);
                objectData.AddOwner(fix);
            }
            // Recomputes mass and inertia from all the copied fixtures.
            newBody.ResetMassData();

            objectData.SetGameWorld(this.GameWorld);

            Box2D.XNA.WeldJointDef jointDef = new Box2D.XNA.WeldJointDef();
            // The weld anchor is the copy's own position, which equals the original's, so the two
            // start locked together with no offset.
            jointDef.Initialize(helperBody, newBody, bodyDef.position);
            jointDef.collideConnected = false;
            helperBody.GetWorld().CreateJoint(jointDef);

            // Keyed by the original object so that UpdateObject can detect when it is removed.
            m_weldedDynamicBodies.Add(new Tuple<ObjectData, Box2D.XNA.Body>(od, newBody));
            return newBody;
        }

        /// <summary>
        /// If any hung object is disposed or being terminated, the pulley destroys itself. The
        /// return leaves the loop right after Destroy.
        /// </summary>
        public override void UpdateObject(float ms)
        {
            if (m_weldedDynamicBodies != null)
            {
                foreach (Tuple<ObjectData, Box2D.XNA.Body> pair in m_weldedDynamicBodies)
                {
                    if (pair.Item1.IsDisposed == true || pair.Item1.TerminationInitiated == true)
                    {
                        DisableUpdateObject();
                        Destroy();
                        return;
                    }
                }
            }
        }

        public override void OnDestroyObject()
        {
            DestroyJoint();
        }

        /// <summary>
        /// Destroys each copy body; in Box2D this also removes the weld joints attached to it. It
        /// then disposes the helper object data. The welded list is reset to null so the next
        /// creation starts with a fresh list.
        /// </summary>
        private void ClearWeldedDynamicObjects()
        {
            if (m_weldedDynamicBodies != null)
            {
                foreach (Tuple<ObjectData, Box2D.XNA.Body> pair in m_weldedDynamicBodies)
                {
                    pair.Item2.GetWorld().DestroyBody(pair.Item2);
                }
                m_weldedDynamicBodies.Clear();
                m_weldedDynamicBodies = null;
            }

            foreach (ObjectData od in m_helperObjects)
            {
                od.Dispose();
            }
            m_helperObjects.Clear();
        }

        /// <summary>
        /// The pulley joint is removed before the copy bodies. IsRemoved is checked because Box2D
        /// may already have removed the joint together with one of its bodies, and destroying it
        /// twice has to be avoided.
        /// </summary>
        private void DestroyJoint()
        {
            if (m_currentJoint != null)
            {
                if (!m_currentJoint.IsRemoved)
                {
                    this.Body.GetWorld().DestroyJoint(m_currentJoint);
                }
                m_currentJoint = null;
            }

            ClearWeldedDynamicObjects();
        }

        /// <summary>
        /// Runs once all properties are loaded. It rebuilds both the stored geometry and the joint,
        /// so ExtraData reflects positions at that moment.
        /// </summary>
        public override void FinalizeProperties()
        {
            UpdateJointExtraData();
            RecreateJoint();
        }

        /// <summary>
        /// Clients return at once and keep the ExtraData they hold. Otherwise
        /// PulleyJointDef.Initialize derives the local anchors, lengths and max lengths from
        /// positions. Ground anchor A is this object's position and ground anchor B is the end
        /// joint's; the body anchors are the two helpers' positions. If any link is missing,
        /// ExtraData becomes an empty string and CreateJoint builds nothing.
        /// </summary>
        private void UpdateJointExtraData()
        {
            if (this.GameOwner == GameOwnerEnum.Client)
            {
                return;
            }

            ObjectData thisObjectJoint = GetConnectedObjectJoint();
            ObjectData thisEndJoint = GetConnectedEndJoint();
            ObjectData thisPulleyJoint = this;

            string data = "";
            if (thisObjectJoint != null && thisEndJoint != null)
            {
                if (thisEndJoint.Properties.Exists(ObjectPropertyID.TargetObjectJoint))
                {
                    int odtargetID = (int)thisEndJoint.Properties.Get(ObjectPropertyID.TargetObjectJoint).Value;
                    ObjectData odTarget = odtargetID != 0 ? this.GameWorld.GetObjectDataByID(odtargetID) : null;
                    if (odTarget != null)
                    {
                        int object1ID = (int)thisObjectJoint.Properties.Get(ObjectPropertyID.JointBodyA).Value;
                        int object2ID = (int)odTarget.Properties.Get(ObjectPropertyID.JointBodyA).Value;

                        ObjectData object1 = object1ID != 0 ? this.GameWorld.GetObjectDataByID(object1ID) : null;
                        ObjectData object2 = object2ID != 0 ? this.GameWorld.GetObjectDataByID(object2ID) : null;

                        if (object1 != null && object2 != null)
                        {
                            Box2D.XNA.PulleyJointDef pulleyJointDef = new Box2D.XNA.PulleyJointDef();
                            pulleyJointDef.Initialize(
                                                object1.Body,
                                                object2.Body,
                                                thisPulleyJoint.Body.GetPosition(),
                                                thisEndJoint.Body.GetPosition(),
                                                thisObjectJoint.Body.GetPosition(),
                                                odTarget.Body.GetPosition(),
                                                (float)Properties.Get(ObjectPropertyID.JointRatio).Value);

                            // Each value is rounded to five decimals before being serialized. The
                            // order here must match the reads in CreateJoint.
                            data = Converter.FloatArrayToString(new float[] {
                                            (float)Math.Round(pulleyJointDef.groundAnchorA.X, 5), (float)Math.Round(pulleyJointDef.groundAnchorA.Y, 5),
                                            (float)Math.Round(pulleyJointDef.groundAnchorB.X, 5), (float)Math.Round(pulleyJointDef.groundAnchorB.Y, 5),
                                            (float)Math.Round(pulleyJointDef.localAnchorA.X, 5), (float)Math.Round(pulleyJointDef.localAnchorA.Y, 5),
                                            (float)Math.Round(pulleyJointDef.localAnchorB.X, 5), (float)Math.Round(pulleyJointDef.localAnchorB.Y, 5),
                                            (float)Math.Round(pulleyJointDef.maxLengthA, 5),  (float)Math.Round(pulleyJointDef.maxLengthB, 5),
                                            (float)Math.Round(pulleyJointDef.lengthA, 5),  (float)Math.Round(pulleyJointDef.lengthB, 5),
                                            (float)Math.Round(pulleyJointDef.ratio, 5)});
                        }
                    }
                }
            }
            Properties.Get(ObjectPropertyID.ExtraData).Value = data;
        }

        /// <summary>
        /// Returns the object named by PulleyEndJoint, or null when the id is 0 or no object has
        /// that id.
        /// </summary>
        private ObjectData GetConnectedEndJoint()
        {
            int odID = (int)Properties.Get(ObjectPropertyID.PulleyEndJoint).Value;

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

        /// <summary>
        /// Returns the object named by TargetObjectJoint, or null when the id is 0 or no object has
        /// that id.
        /// </summary>
        private ObjectData GetConnectedObjectJoint()
        {
            int odID = (int)Properties.Get(ObjectPropertyID.TargetObjectJoint).Value;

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

        /// <summary>
        /// Editor-only guide lines: light blue to the end joint, orange to the helper this pulley
        /// hangs from.
        /// </summary>
        internal override void EditDrawExtraData(SpriteBatch spriteBatch)
        {
            ObjectData pulleyEndJoint = GetConnectedEndJoint();
            if (pulleyEndJoint != null)
            {
                GameWorld.DrawLine(spriteBatch, this.GetWorldCenterPosition(), pulleyEndJoint.GetWorldCenterPosition(), Color.LightBlue, 1.5f);
            }

            ObjectData objectJoint = GetConnectedObjectJoint();
            if (objectJoint != null)
            {
                GameWorld.DrawLine(spriteBatch, this.GetWorldCenterPosition(), objectJoint.GetWorldCenterPosition(), Color.Orange, 1.5f);
            }
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            if (m_currentJoint != null)
            {
                // Box2D can remove a joint on its own, for example together with a destroyed body,
                // so the stale reference is dropped. With a texture, the top span also receives
                // length 1 converted to world units.
                if (m_currentJoint.IsRemoved)
                {
                    m_currentJoint = null;
                }
                else if (m_lineTexture != null)
                {
                    //ad1
                    this.GameWorld.DrawLineTexture(spriteBatch,
                                    Converter.Box2DToWorld(m_currentJoint.GetGroundAnchorB()),
                                    Converter.Box2DToWorld(m_currentJoint.GetGroundAnchorA()),
                                    Color.Gray, m_lineTexture, Converter.Box2DToWorld(m_currentJoint.GetLength1()));
                    //ad2
                    this.GameWorld.DrawLineTexture(spriteBatch,
                                    Converter.Box2DToWorld(m_currentJoint.GetAnchorA()),
                                    Converter.Box2DToWorld(m_currentJoint.GetGroundAnchorA()),
                                    Color.Gray, m_lineTexture);
                    // Second hanging segment, from body B's anchor up to ground anchor B.
                    this.GameWorld.DrawLineTexture(spriteBatch,
                                    Converter.Box2DToWorld(m_currentJoint.GetAnchorB()),
                                    Converter.Box2DToWorld(m_currentJoint.GetGroundAnchorB()),
                                    Color.Gray, m_lineTexture);
                }
                else
                {
                    //ad1
                    this.GameWorld.DrawLine(spriteBatch,
                                    Converter.Box2DToWorld(m_currentJoint.GetAnchorA()),
                                    Converter.Box2DToWorld(m_currentJoint.GetGroundAnchorA()),
                                    Color.Gray);
                    // Hanging segment for body B.
                    this.GameWorld.DrawLine(spriteBatch,
                                    Converter.Box2DToWorld(m_currentJoint.GetAnchorB()),
                                    Converter.Box2DToWorld(m_currentJoint.GetGroundAnchorB()),
                                    Color.Gray);
                    // The span across the top, between the two ground anchors.
                    this.GameWorld.DrawLine(spriteBatch,
                                    Converter.Box2DToWorld(m_currentJoint.GetGroundAnchorA()),
                                    Converter.Box2DToWorld(m_currentJoint.GetGroundAnchorB()),
                                    Color.Gray);
                }
            }

            // The pulley's own sprite is shown only in the editor; during play only the rope lines
            // are drawn.
            if (this.GameWorld.EditMode)
            {
                base.Draw(spriteBatch, ms);
            }
        }

        /// <summary>
        /// The IsDisposed guard limits this teardown to the first call. It detaches the ratio
        /// handler, then destroys the joint and the copies before releasing the fields.
        /// </summary>
        public override void Dispose()
        {
            if (!IsDisposed)
            {
                Properties.Get(ObjectPropertyID.JointRatio).ObjectPropertyInstanceValueChangingEvent -= ObjectPulleyJoint_RatioValueChangingEvent;

                DestroyJoint();

                m_lineTexture = null;
                m_helperObjects = null;
            }
            base.Dispose();
        }
    }
}
