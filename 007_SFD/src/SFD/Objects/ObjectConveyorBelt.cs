/*
 * Builds a conveyor belt out of a row of small dynamic circles. Each circle is pinned to the
 * belt's own body by a motorized revolute joint, so the spinning circles carry whatever rests on
 * them. CreateConveyorBelt runs after properties are finalized, on each property change and after
 * a resize. It rebuilds the circles only when the width multiplier differs from the cached one;
 * otherwise it just pushes the new motor speed and torque into the existing joints. Every circle
 * is itself an ObjectConveyorBelt that points back at its parent through m_parent, and the flags
 * m_inRecreatingConveyorBelt and m_removeParent decide whether removing a circle also destroys the
 * parent.
 */
using System;
using System.Collections.Generic;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using SFD.Effects;
using SFD.CollisionGroups;

namespace SFD.Objects
{
    public class ObjectConveyorBelt : ObjectData
    {
        /// <summary>
        /// Start, Mid and End pieces differ only in where the first circle sits and how far the row
        /// extends, as set by the switch in CreateConveyorBelt.
        /// </summary>
        public enum ConveyorBeltType
        {
            Start,
            Mid,
            End
        }

        /// <summary>
        /// Size of one tile in world units, multiplied by the fixture size multipliers to get the
        /// belt's extent.
        /// </summary>
        private int m_blockSize = 16;
        /// <summary>
        /// Width multiplier the current circles were built for. Zero forces the next
        /// CreateConveyorBelt call to rebuild.
        /// </summary>
        private int m_lastSizeXModifier;
        private ConveyorBeltType m_conveyorBeltType;
        /// <summary>
        /// Circle bodies paired with the joints tying them to this belt's body. Stays null until
        /// the first CreateConveyorBelt call that passes the ObjectID check, and
        /// GetConveyorBeltWheels reports that null.
        /// </summary>
        private List<Tuple<Body, RevoluteJoint>> m_circles;

        /// <summary>
        /// True only while CreateConveyorBelt runs, so circles removed as part of a rebuild are
        /// told not to take the parent down with them.
        /// </summary>
        private bool m_inRecreatingConveyorBelt;
        /// <summary>
        /// Used on circle objects: when true, removing this circle also destroys m_parent. It is
        /// set true at creation and overwritten by DestroyConveyorBelt just before the circle is
        /// removed.
        /// </summary>
        private bool m_removeParent;
        /// <summary>
        /// The belt this object is a circle of. It is null on the belt itself and is cleared on
        /// Dispose.
        /// </summary>
        private ObjectConveyorBelt m_parent;

        /// <summary>
        /// The previous script bridge is kept inside the conveyor belt bridge, so general object
        /// calls still reach it.
        /// </summary>
        public ObjectConveyorBelt(ObjectDataStartParams startParams, ConveyorBeltType type) : base(startParams)
        {
            this.m_conveyorBeltType = type;

            //Set special script bridge
            this.ScriptBridge = new ObjectConveyorBeltScriptBridge(this, (ObjectDataScriptBridge)this.ScriptBridge);
        }

        /// <summary>
        /// Registers the two properties that CreateConveyorBelt reads for the joint motors.
        /// </summary>
        public override void SetProperties()
        {
            this.Properties.Add(ObjectPropertyID.JointMotorSpeed, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.JointMaxMotorTorque, ObjectPropertyID.NONE);
        }

        public override void Initialize()
        {
        }

        /// <summary>
        /// Any property change re-runs the whole setup. With an unchanged width it only updates
        /// motor speed, torque and animation timing.
        /// </summary>
        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
        {
            CreateConveyorBelt();
        }
        public override void FinalizeProperties()
        {
            CreateConveyorBelt();
        }

        /// <summary>
        /// Removing the belt tears down its circles. Removing a circle whose m_removeParent is
        /// still set also destroys the parent belt, unless the parent is already disposed or
        /// terminating.
        /// </summary>
        public override void OnRemoveObject()
        {
            this.DestroyConveyorBelt();
            if (this.m_removeParent)
            {
                if (this.m_parent != null && !this.m_parent.IsDisposed && !this.m_parent.TerminationInitiated)
                {
                    this.m_parent.Destroy();
                }
            }
        }

        /// <summary>
        /// Clearing the cached width makes a resize that keeps the width still rebuild, which is
        /// how the circle radius follows a new height.
        /// </summary>
        public override void AfterResizeFixture()
        {
            m_lastSizeXModifier = 0;
            CreateConveyorBelt();
        }

        private void CreateConveyorBelt()
        {
            //Do not create conveyor belt if object is new
            if (this.ObjectID <= 0) { return; }

            if (m_circles == null)
            {
                m_circles = new List<Tuple<Body, RevoluteJoint>>();
            }

            // The speed property is negated before use. It then drives both the joint motors and,
            // further down, the animation direction.
            float speed = -(float)(this.Properties.Get(ObjectPropertyID.JointMotorSpeed).Value);
            float torque = (float)(this.Properties.Get(ObjectPropertyID.JointMaxMotorTorque).Value);

            // Must be set before DestroyConveyorBelt runs in the rebuild branch, so the old
            // circles are removed without destroying this belt.
            m_inRecreatingConveyorBelt = true;

            if (m_lastSizeXModifier != this.FixtureSizeXMultiplier)
            {
                //Destroy any previously created circles
                DestroyConveyorBelt();

                // The circle radius is half the belt height. For example, a Y multiplier of 1
                // gives a height of 16 and a radius of 8 before Box2D conversion.
                int height = m_blockSize * FixtureSizeYMultiplier;
                float blockSizeB2       = Converter.ConvertWorldToBox2D(m_blockSize);
                float heightSizeB2      = Converter.ConvertWorldToBox2D(height * 0.5f);
                float offset            = 0.0f;
                float widthSizeFactor   = (float)(this.FixtureSizeXMultiplier) - 0.99f; //We want the center of the last circle to be close to the width but still inside it in case of fixture size changes

                //Modify width and offset based on ConveyorBelt type
                switch (m_conveyorBeltType)
                {
                    // Circles are spaced a quarter tile apart. With an X multiplier of 2, a Start
                    // piece runs from 0 up to just below 1.76, which gives 8 circles at 0 to 1.75
                    // tiles. Mid starts at -0.25 and gives 9. End starts at -0.25 and stops below
                    // 1.01, which gives 6.
                    case ConveyorBeltType.Start:
                        widthSizeFactor += 0.5f;
                        widthSizeFactor += 0.25f;
                        break;
                    case ConveyorBeltType.Mid:
                        offset -= 0.25f;
                        widthSizeFactor += 0.5f;
                        widthSizeFactor += 0.25f;
                        break;
                    case ConveyorBeltType.End:
                        offset -= 0.25f;
                        break;
                }

                //Create circles at a quarter-fractioned position
                for (float i = offset; i < widthSizeFactor; i += 0.25f)
                {
                    // Each circle is centred i tiles along the body's local X axis, on its centre
                    // line.
                    m_circles.Add(CreateTreadmillCircle(new Vector2(i * blockSizeB2, 0), heightSizeB2, speed, torque));
                }

                // Cached so that later calls with the same width skip the rebuild.
                m_lastSizeXModifier = this.FixtureSizeXMultiplier;
            }
            else
            {
                //Set speed and torque only
                for (int i = 0; i < m_circles.Count; i++)
                {
                    // The motors are updated in place; no bodies are created or destroyed in this
                    // branch.
                    m_circles[i].Item2.SetMotorSpeed(speed);
                    m_circles[i].Item2.SetMaxMotorTorque(torque);
                }
            }

            if (this.CurrentAnimation != null)
            {
                // Frame time is inversely proportional to speed: a speed magnitude of 2 gives 75,
                // and 0.5 gives 300. Playback runs backwards when the negated speed is positive,
                // that is when the property value is negative.
                this.CurrentAnimation.SetFrameTimes((int)(1f / Math.Abs(speed) * 150.0f));
                this.CurrentAnimation.PlayBackwards = (speed > 0);
            }

            m_inRecreatingConveyorBelt = false;

        }

        /// <summary>
        /// Destroys each joint not yet removed, then removes each circle object that is not already
        /// disposed or being removed, and empties the list. A circle removed during a rebuild gets
        /// m_removeParent false; one removed at any other time gets true.
        /// </summary>
        private void DestroyConveyorBelt()
        {
            if (m_circles != null)
            {
                for (int i = 0; i < m_circles.Count; i++)
                {
                    if (!m_circles[i].Item2.IsRemoved)
                    {
                        this.Body.GetWorld().DestroyJoint(m_circles[i].Item2);
                    }

                    Body circleBody = m_circles[i].Item1;
                    // Circles whose body carries no user data are not removed as objects, though
                    // their joint is still handled above.
                    if (circleBody.GetUserData() != null)
                    {
                        ObjectConveyorBelt conveyorBeltObject = (ObjectConveyorBelt)ObjectData.Read(circleBody);

                        if (!conveyorBeltObject.IsDisposed && !conveyorBeltObject.RemovalInitiated)
                        {
                            conveyorBeltObject.m_removeParent = !this.m_inRecreatingConveyorBelt;
                            conveyorBeltObject.Remove();
                        }
                    }
                }
                m_circles.Clear();
            }
        }

        /// <summary>
        /// Builds one circle at a body-local point. It is a dynamic, never-sleeping body with one
        /// circle fixture, its own ObjectConveyorBelt object sharing this belt's tile, and a
        /// motorized revolute joint at its centre.
        /// </summary>
        private Tuple<Body, RevoluteJoint> CreateTreadmillCircle(Vector2 localPoint, float radius, float speed, float torque)
        {
            CollisionGroup barrier = CollisionGroupDatabase.Get("static_ground");
            CircleShape circleShape = new CircleShape();
            circleShape._p = Vector2.Zero;
            circleShape._radius = radius;

            FixtureDef fixtureDef = new FixtureDef();
            fixtureDef.shape = circleShape;
            barrier.ApplyToFilter(ref fixtureDef.filter);
            fixtureDef.filter.categoryBits = 0; //No category, so no entitites will interact or collide with this circle
            fixtureDef.filter.maskBits = 65535; //Should collide/interact with all categories
            fixtureDef.friction = 1.0f; //This is important, seeing as up to 4 shapes is colliding with the object on top
            fixtureDef.filter.blockFire = false;

            BodyDef bodyDef = new BodyDef();
            bodyDef.allowSleep = false;
            bodyDef.type = BodyType.Dynamic;
            // The circle starts at the world position of the local point, so the joint anchor
            // below lands on the circle centre.
            bodyDef.position = Body.GetWorldPoint(localPoint);

            Body body = this.Body.GetWorld().CreateBody(bodyDef);
            // Taken from the same map object ID, so the circle is also an ObjectConveyorBelt. It
            // is made inert to explosions, fire, impacts, updates and kicks, and cannot be
            // destroyed.
            ObjectConveyorBelt conveyorBeltCircle = (ObjectConveyorBelt)this.GameWorld.IDCounter.NextLocalObjectData(this.MapObjectID);
            conveyorBeltCircle.SetTile(this.Tile);
            conveyorBeltCircle.DoExplosionHit = false;
            conveyorBeltCircle.DoFireHit = false;
            conveyorBeltCircle.DoImpactHit = false;
            conveyorBeltCircle.DoUpdateObject = false;
            conveyorBeltCircle.Destructable = false;
            conveyorBeltCircle.Kickable = false;

            // Links the circle back to this belt. With m_removeParent true, removing the circle on
            // its own destroys the belt.
            conveyorBeltCircle.m_parent = this;
            conveyorBeltCircle.m_removeParent = true;
            conveyorBeltCircle.IgnoreBounceChecks = true;
            
            BodyData circleBodyData = new BodyData(conveyorBeltCircle.ObjectID);
            this.GameWorld.RemoveBodyToSync(circleBodyData);
            circleBodyData.SetOwner(body);
            body.SetUserData(circleBodyData);

            Fixture fixture = body.CreateFixture(fixtureDef);
            fixture.SetMass(Converter.ConvertMassKGToBox2D(10));
            fixture.SetSpecialValues(false, false, 0);
            fixture.SetUserData(conveyorBeltCircle);
            fixture.TileFixtureIndex = 255;
            conveyorBeltCircle.AddOwner(fixture);

            // Mass data is recomputed after the fixture and its explicit 10 kg mass are in place.
            body.ResetMassData();
            conveyorBeltCircle.SetGameWorld(this.GameWorld);

            //Make joints
            RevoluteJointDef revoluteJointDef = new RevoluteJointDef();
            // The anchor is the circle centre. collideConnected false keeps the circle from
            // colliding with the belt body it is jointed to.
            revoluteJointDef.Initialize(this.Body, body, bodyDef.position);
            revoluteJointDef.collideConnected = false;
            revoluteJointDef.enableLimit = false;
            revoluteJointDef.enableMotor = true;
            revoluteJointDef.motorSpeed = speed;
            revoluteJointDef.maxMotorTorque = torque;
            // Motor speed and torque come from the current properties. Later changes reach the
            // joint through the update branch of CreateConveyorBelt.
            RevoluteJoint joint = (RevoluteJoint)this.Body.GetWorld().CreateJoint(revoluteJointDef);

            return new Tuple<Body, RevoluteJoint>(body, joint);
        }

        /// <summary>
        /// Returns the objects read from each circle body. The list is empty after a teardown, and
        /// the method returns null if no circles were ever created.
        /// </summary>
        internal List<ObjectData> GetConveyorBeltWheels()
        {
            if (m_circles != null)
            {
                List<ObjectData> objectDataList = new List<ObjectData>();

                for (int i = 0; i < m_circles.Count; i++)
                {
                    objectDataList.Add(ObjectData.Read(m_circles[i].Item1));
                }

                return objectDataList;
            }

            return null;
        }

        /// <summary>
        /// Circles are torn down only on the first Dispose. m_inRecreatingConveyorBelt is false at
        /// that point, so the removed circles are flagged to destroy their parent.
        /// </summary>
        public override void Dispose()
        {
            if (!IsDisposed)
            {
                DestroyConveyorBelt();

                m_parent = null;
            }
            base.Dispose();
        }
    }
}
