// Stand-in for Box2D.XNA joints (revolute, weld, distance, max distance, prismatic, pulley, mouse): plain replacement written for this project from the game's calls, not Box2D.
using System;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    public class JointDef
    {
        public JointType type = JointType.Unknown;
        public object userData;
        public Body bodyA;
        public Body bodyB;
        public bool collideConnected;
    }

    /// <summary>Links a body to one of its joints (a body's joints form a list).</summary>
    public class JointEdge
    {
        public Body Other;
        public Joint Joint;
        public JointEdge Prev;
        public JointEdge Next;
    }

    public abstract class Joint
    {
        internal JointType m_type;
        internal Body m_bodyA;
        internal Body m_bodyB;
        internal bool m_collideConnected;
        internal object m_userData;
        internal JointEdge m_edgeA = new JointEdge();
        internal JointEdge m_edgeB = new JointEdge();

        /// <summary>True once the joint was destroyed.</summary>
        public bool IsRemoved;

        protected Joint(JointDef def)
        {
            m_type = def.type;
            m_bodyA = def.bodyA;
            m_bodyB = def.bodyB;
            m_collideConnected = def.collideConnected;
            m_userData = def.userData;
        }

        public JointType JointType
        {
            get { return m_type; }
        }

        public Body GetBodyA()
        {
            return m_bodyA;
        }

        public Body GetBodyB()
        {
            return m_bodyB;
        }

        public abstract Vector2 GetAnchorA();

        public abstract Vector2 GetAnchorB();

        public object GetUserData()
        {
            return m_userData;
        }

        public void SetUserData(object data)
        {
            m_userData = data;
        }

        internal virtual void InitVelocityConstraints(float dt)
        {
        }

        internal abstract void SolveVelocityConstraints(float dt);

        /// <summary>Moves the bodies toward satisfying the joint; true when already close enough.</summary>
        internal abstract bool SolvePositionConstraints();

        #region Helpers

        /// <summary>Anchor offset from the body's centre of mass, in world axes.</summary>
        protected static Vector2 Arm(Body body, Vector2 localAnchor)
        {
            return body.m_xf.RotateToWorld(localAnchor - body.m_localCenter);
        }

        protected static Vector2 PointVelocity(Body body, Vector2 r)
        {
            return body.m_v + MathUtils.Cross(body.m_w, r);
        }

        protected static void ApplyPointImpulse(Body a, Body b, Vector2 P, Vector2 rA, Vector2 rB)
        {
            a.m_v -= a.m_invMass * P;
            a.m_w -= a.m_invI * MathUtils.Cross(rA, P);
            b.m_v += b.m_invMass * P;
            b.m_w += b.m_invI * MathUtils.Cross(rB, P);
        }

        /// <summary>Solves K x = rhs for the 2x2 point-to-point mass matrix.</summary>
        protected static Vector2 SolvePointMatrix(Body a, Body b, Vector2 rA, Vector2 rB, Vector2 rhs)
        {
            float mA = a.m_invMass, mB = b.m_invMass, iA = a.m_invI, iB = b.m_invI;
            float k11 = mA + mB + iA * rA.Y * rA.Y + iB * rB.Y * rB.Y;
            float k12 = -iA * rA.X * rA.Y - iB * rB.X * rB.Y;
            float k22 = mA + mB + iA * rA.X * rA.X + iB * rB.X * rB.X;
            float det = k11 * k22 - k12 * k12;
            if (Math.Abs(det) < 1e-12f)
            {
                return Vector2.Zero;
            }
            det = 1f / det;
            return new Vector2(det * (k22 * rhs.X - k12 * rhs.Y), det * (k11 * rhs.Y - k12 * rhs.X));
        }

        /// <summary>Velocity step keeping two anchor points together.</summary>
        protected static void SolvePointVelocity(Body a, Body b, Vector2 localAnchorA, Vector2 localAnchorB)
        {
            Vector2 rA = Arm(a, localAnchorA);
            Vector2 rB = Arm(b, localAnchorB);
            Vector2 cdot = PointVelocity(b, rB) - PointVelocity(a, rA);
            Vector2 impulse = SolvePointMatrix(a, b, rA, rB, -cdot);
            ApplyPointImpulse(a, b, impulse, rA, rB);
        }

        /// <summary>Position step pulling two anchor points together; returns the remaining gap.</summary>
        protected static float SolvePointPosition(Body a, Body b, Vector2 localAnchorA, Vector2 localAnchorB)
        {
            Vector2 rA = Arm(a, localAnchorA);
            Vector2 rB = Arm(b, localAnchorB);
            Vector2 C = b.m_c + rB - a.m_c - rA;
            float error = C.Length();
            Vector2 impulse = SolvePointMatrix(a, b, rA, rB, -C);
            a.m_c -= a.m_invMass * impulse;
            a.m_a -= a.m_invI * MathUtils.Cross(rA, impulse);
            b.m_c += b.m_invMass * impulse;
            b.m_a += b.m_invI * MathUtils.Cross(rB, impulse);
            a.SynchronizeTransform();
            b.SynchronizeTransform();
            return error;
        }

        protected static float AngularMass(Body a, Body b)
        {
            float k = a.m_invI + b.m_invI;
            return k > 0f ? 1f / k : 0f;
        }

        protected static void ApplyAngularImpulse(Body a, Body b, float impulse)
        {
            a.m_w -= a.m_invI * impulse;
            b.m_w += b.m_invI * impulse;
        }

        protected static void ApplyAngularPosition(Body a, Body b, float impulse)
        {
            a.m_a -= a.m_invI * impulse;
            b.m_a += b.m_invI * impulse;
            a.SynchronizeTransform();
            b.SynchronizeTransform();
        }

        /// <summary>Velocity of a 1D constraint along dir with angular arms s1 (body A) and s2 (body B).</summary>
        protected static float LineVelocity(Body a, Body b, Vector2 dir, float s1, float s2)
        {
            return MathUtils.Dot(dir, b.m_v - a.m_v) + s2 * b.m_w - s1 * a.m_w;
        }

        protected static float LineMass(Body a, Body b, float s1, float s2)
        {
            float k = a.m_invMass + b.m_invMass + a.m_invI * s1 * s1 + b.m_invI * s2 * s2;
            return k > 0f ? 1f / k : 0f;
        }

        protected static void ApplyLineImpulse(Body a, Body b, Vector2 dir, float s1, float s2, float lambda)
        {
            a.m_v -= a.m_invMass * lambda * dir;
            a.m_w -= a.m_invI * lambda * s1;
            b.m_v += b.m_invMass * lambda * dir;
            b.m_w += b.m_invI * lambda * s2;
        }

        protected static void ApplyLinePosition(Body a, Body b, Vector2 dir, float s1, float s2, float lambda)
        {
            a.m_c -= a.m_invMass * lambda * dir;
            a.m_a -= a.m_invI * lambda * s1;
            b.m_c += b.m_invMass * lambda * dir;
            b.m_a += b.m_invI * lambda * s2;
            a.SynchronizeTransform();
            b.SynchronizeTransform();
        }

        #endregion
    }

    #region Revolute

    public class RevoluteJointDef : JointDef
    {
        public Vector2 localAnchorA;
        public Vector2 localAnchorB;
        public float referenceAngle;
        public bool enableLimit;
        public float lowerAngle;
        public float upperAngle;
        public bool enableMotor;
        public float motorSpeed;
        public float maxMotorTorque;

        public RevoluteJointDef()
        {
            type = JointType.Revolute;
        }

        public void Initialize(Body bA, Body bB, Vector2 anchor)
        {
            bodyA = bA;
            bodyB = bB;
            localAnchorA = bA.GetLocalPoint(anchor);
            localAnchorB = bB.GetLocalPoint(anchor);
            referenceAngle = bB.GetAngle() - bA.GetAngle();
        }
    }

    public class RevoluteJoint : Joint
    {
        internal Vector2 m_localAnchorA;
        internal Vector2 m_localAnchorB;
        internal float m_referenceAngle;
        internal bool m_enableLimit;
        internal float m_lowerAngle;
        internal float m_upperAngle;
        internal bool m_enableMotor;
        internal float m_motorSpeed;
        internal float m_maxMotorTorque;
        private float m_motorImpulse;
        private float m_limitImpulse;

        internal RevoluteJoint(RevoluteJointDef def)
            : base(def)
        {
            m_localAnchorA = def.localAnchorA;
            m_localAnchorB = def.localAnchorB;
            m_referenceAngle = def.referenceAngle;
            m_enableLimit = def.enableLimit;
            m_lowerAngle = def.lowerAngle;
            m_upperAngle = def.upperAngle;
            m_enableMotor = def.enableMotor;
            m_motorSpeed = def.motorSpeed;
            m_maxMotorTorque = def.maxMotorTorque;
        }

        public override Vector2 GetAnchorA()
        {
            return m_bodyA.GetWorldPoint(m_localAnchorA);
        }

        public override Vector2 GetAnchorB()
        {
            return m_bodyB.GetWorldPoint(m_localAnchorB);
        }

        public float GetJointAngle()
        {
            return m_bodyB.m_a - m_bodyA.m_a - m_referenceAngle;
        }

        public void SetMotorSpeed(float speed)
        {
            m_bodyA.SetAwake(true);
            m_bodyB.SetAwake(true);
            m_motorSpeed = speed;
        }

        public void SetMaxMotorTorque(float torque)
        {
            m_bodyA.SetAwake(true);
            m_bodyB.SetAwake(true);
            m_maxMotorTorque = torque;
        }

        internal override void InitVelocityConstraints(float dt)
        {
            // Accumulated impulses restart from zero on every step. Box2D warm starts its joints
            // instead: it carries these impulses over from the last step, scales them by the step
            // ratio, and applies them before the velocity iterations.
            m_motorImpulse = 0f;
            m_limitImpulse = 0f;
        }

        internal override void SolveVelocityConstraints(float dt)
        {
            Body a = m_bodyA, b = m_bodyB;
            float angularMass = AngularMass(a, b);
            if (m_enableMotor && angularMass > 0f)
            {
                float cdot = b.m_w - a.m_w - m_motorSpeed;
                float impulse = -angularMass * cdot;
                float old = m_motorImpulse;
                float max = m_maxMotorTorque * dt;
                m_motorImpulse = MathUtils.Clamp(old + impulse, -max, max);
                ApplyAngularImpulse(a, b, m_motorImpulse - old);
            }
            if (m_enableLimit && angularMass > 0f)
            {
                float angle = GetJointAngle();
                float cdot = b.m_w - a.m_w;
                if (angle <= m_lowerAngle || angle >= m_upperAngle)
                {
                    float impulse = -angularMass * cdot;
                    float old = m_limitImpulse;
                    if (m_upperAngle - m_lowerAngle < 2f * Settings.b2_angularSleepTolerance)
                    {
                        m_limitImpulse = old + impulse;
                    }
                    else if (angle <= m_lowerAngle)
                    {
                        m_limitImpulse = Math.Max(old + impulse, 0f);
                    }
                    else
                    {
                        m_limitImpulse = Math.Min(old + impulse, 0f);
                    }
                    ApplyAngularImpulse(a, b, m_limitImpulse - old);
                }
            }
            SolvePointVelocity(a, b, m_localAnchorA, m_localAnchorB);
        }

        internal override bool SolvePositionConstraints()
        {
            Body a = m_bodyA, b = m_bodyB;
            float angularError = 0f;
            if (m_enableLimit)
            {
                float angularMass = AngularMass(a, b);
                float angle = GetJointAngle();
                float C = 0f;
                if (angle < m_lowerAngle)
                {
                    C = angle - m_lowerAngle;
                }
                else if (angle > m_upperAngle)
                {
                    C = angle - m_upperAngle;
                }
                C = MathUtils.Clamp(C, -Settings.b2_maxRotation, Settings.b2_maxRotation);
                angularError = Math.Abs(C);
                ApplyAngularPosition(a, b, -angularMass * C);
            }
            float linearError = SolvePointPosition(a, b, m_localAnchorA, m_localAnchorB);
            return linearError <= Settings.b2_linearSlop && angularError <= Settings.b2_angularSleepTolerance;
        }
    }

    #endregion

    #region Weld

    public class WeldJointDef : JointDef
    {
        public Vector2 localAnchorA;
        public Vector2 localAnchorB;
        public float referenceAngle;

        public WeldJointDef()
        {
            type = JointType.Weld;
        }

        public void Initialize(Body bA, Body bB, Vector2 anchor)
        {
            bodyA = bA;
            bodyB = bB;
            localAnchorA = bA.GetLocalPoint(anchor);
            localAnchorB = bB.GetLocalPoint(anchor);
            referenceAngle = bB.GetAngle() - bA.GetAngle();
        }
    }

    public class WeldJoint : Joint
    {
        internal Vector2 m_localAnchorA;
        internal Vector2 m_localAnchorB;
        internal float m_referenceAngle;

        /// <summary>The game's flag: welded bodies count as one when meeting cloud platforms.</summary>
        public bool ContinousCloudCollision;

        internal WeldJoint(WeldJointDef def)
            : base(def)
        {
            m_localAnchorA = def.localAnchorA;
            m_localAnchorB = def.localAnchorB;
            m_referenceAngle = def.referenceAngle;
        }

        public override Vector2 GetAnchorA()
        {
            return m_bodyA.GetWorldPoint(m_localAnchorA);
        }

        public override Vector2 GetAnchorB()
        {
            return m_bodyB.GetWorldPoint(m_localAnchorB);
        }

        /// <summary>
        /// Box2D's weld joint solves its point and angle rows together as one 3x3 block. Here the
        /// angular row is solved first and the point rows afterwards, one after the other.
        /// </summary>
        internal override void SolveVelocityConstraints(float dt)
        {
            Body a = m_bodyA, b = m_bodyB;
            ApplyAngularImpulse(a, b, -AngularMass(a, b) * (b.m_w - a.m_w));
            SolvePointVelocity(a, b, m_localAnchorA, m_localAnchorB);
        }

        internal override bool SolvePositionConstraints()
        {
            Body a = m_bodyA, b = m_bodyB;
            float C = MathUtils.Clamp(b.m_a - a.m_a - m_referenceAngle, -Settings.b2_maxRotation, Settings.b2_maxRotation);
            ApplyAngularPosition(a, b, -AngularMass(a, b) * C);
            float linearError = SolvePointPosition(a, b, m_localAnchorA, m_localAnchorB);
            return linearError <= Settings.b2_linearSlop && Math.Abs(C) <= Settings.b2_angularSleepTolerance;
        }
    }

    #endregion

    #region Distance

    public class DistanceJointDef : JointDef
    {
        public Vector2 localAnchorA;
        public Vector2 localAnchorB;
        public float length = 1f;
        public float frequencyHz;
        public float dampingRatio;

        public DistanceJointDef()
        {
            type = JointType.Distance;
        }

        public void Initialize(Body bA, Body bB, Vector2 anchorA, Vector2 anchorB)
        {
            bodyA = bA;
            bodyB = bB;
            localAnchorA = bA.GetLocalPoint(anchorA);
            localAnchorB = bB.GetLocalPoint(anchorB);
            length = (anchorB - anchorA).Length();
        }
    }

    /// <summary>Keeps the anchors at a length apart (a spring when frequencyHz is set).</summary>
    public class DistanceJoint : Joint
    {
        internal Vector2 m_localAnchorA;
        internal Vector2 m_localAnchorB;
        internal float m_length;
        internal float m_frequencyHz;
        internal float m_dampingRatio;
        /// <summary>Only pulls (a rope): the joint acts when the anchors are further apart than the length.</summary>
        internal bool m_ropeOnly;
        private float m_gamma;
        private float m_bias;
        private float m_impulse;

        internal DistanceJoint(DistanceJointDef def)
            : base(def)
        {
            m_localAnchorA = def.localAnchorA;
            m_localAnchorB = def.localAnchorB;
            m_length = def.length;
            m_frequencyHz = def.frequencyHz;
            m_dampingRatio = def.dampingRatio;
        }

        internal DistanceJoint(MaxDistanceJointDef def)
            : base(def)
        {
            m_localAnchorA = def.localAnchorA;
            m_localAnchorB = def.localAnchorB;
            m_length = def.length;
            m_frequencyHz = def.frequencyHz;
            m_dampingRatio = def.dampingRatio;
            m_ropeOnly = true;
        }

        public override Vector2 GetAnchorA()
        {
            return m_bodyA.GetWorldPoint(m_localAnchorA);
        }

        public override Vector2 GetAnchorB()
        {
            return m_bodyB.GetWorldPoint(m_localAnchorB);
        }

        public float GetLength()
        {
            return m_length;
        }

        public void SetLength(float length)
        {
            m_length = length;
        }

        private void Geometry(out Vector2 u, out float current, out float s1, out float s2, out Vector2 rA, out Vector2 rB)
        {
            rA = Arm(m_bodyA, m_localAnchorA);
            rB = Arm(m_bodyB, m_localAnchorB);
            Vector2 d = m_bodyB.m_c + rB - m_bodyA.m_c - rA;
            current = d.Length();
            u = current > Settings.b2_linearSlop ? d / current : Vector2.Zero;
            s1 = MathUtils.Cross(rA, u);
            s2 = MathUtils.Cross(rB, u);
        }

        internal override void InitVelocityConstraints(float dt)
        {
            // As in the revolute joint, the impulse starts at zero on every step, whereas Box2D
            // warm starts it from the previous step.
            m_impulse = 0f;
            m_gamma = 0f;
            m_bias = 0f;
            if (m_frequencyHz > 0f)
            {
                Vector2 u, rA, rB;
                float current, s1, s2;
                Geometry(out u, out current, out s1, out s2, out rA, out rB);
                float mass = LineMass(m_bodyA, m_bodyB, s1, s2);
                float omega = 2f * (float)Math.PI * m_frequencyHz;
                float damping = 2f * mass * m_dampingRatio * omega;
                float stiffness = mass * omega * omega;
                m_gamma = dt * (damping + dt * stiffness);
                m_gamma = m_gamma != 0f ? 1f / m_gamma : 0f;
                m_bias = (current - m_length) * dt * stiffness * m_gamma;
            }
        }

        internal override void SolveVelocityConstraints(float dt)
        {
            Vector2 u, rA, rB;
            float current, s1, s2;
            Geometry(out u, out current, out s1, out s2, out rA, out rB);
            if (u == Vector2.Zero || (m_ropeOnly && current < m_length))
            {
                return;
            }
            float k = m_bodyA.m_invMass + m_bodyB.m_invMass + m_bodyA.m_invI * s1 * s1 + m_bodyB.m_invI * s2 * s2 + m_gamma;
            if (k <= 0f)
            {
                return;
            }
            float cdot = LineVelocity(m_bodyA, m_bodyB, u, s1, s2);
            float impulse = -(cdot + m_bias + m_gamma * m_impulse) / k;
            if (m_ropeOnly)
            {
                float old = m_impulse;
                m_impulse = Math.Min(old + impulse, 0f);
                impulse = m_impulse - old;
            }
            else
            {
                m_impulse += impulse;
            }
            ApplyLineImpulse(m_bodyA, m_bodyB, u, s1, s2, impulse);
        }

        internal override bool SolvePositionConstraints()
        {
            if (m_frequencyHz > 0f)
            {
                return true;
            }
            Vector2 u, rA, rB;
            float current, s1, s2;
            Geometry(out u, out current, out s1, out s2, out rA, out rB);
            if (u == Vector2.Zero)
            {
                return true;
            }
            float C = current - m_length;
            if (m_ropeOnly && C < 0f)
            {
                return true;
            }
            C = MathUtils.Clamp(C, -Settings.b2_maxLinearCorrection, Settings.b2_maxLinearCorrection);
            ApplyLinePosition(m_bodyA, m_bodyB, u, s1, s2, -LineMass(m_bodyA, m_bodyB, s1, s2) * C);
            return Math.Abs(C) < Settings.b2_linearSlop;
        }
    }

    public class MaxDistanceJointDef : JointDef
    {
        public Vector2 localAnchorA;
        public Vector2 localAnchorB;
        public float length = 1f;
        public float frequencyHz;
        public float dampingRatio;

        public MaxDistanceJointDef()
        {
            type = JointType.MaxDistance;
        }
    }

    /// <summary>A rope: keeps the anchors at most a length apart.</summary>
    public class MaxDistanceJoint : DistanceJoint
    {
        internal MaxDistanceJoint(MaxDistanceJointDef def)
            : base(def)
        {
        }
    }

    #endregion

    #region Prismatic

    public class PrismaticJointDef : JointDef
    {
        public Vector2 localAnchorA;
        public Vector2 localAnchorB;
        public Vector2 localAxis1 = new Vector2(1f, 0f);
        public float referenceAngle;
        public bool enableLimit;
        public float lowerTranslation;
        public float upperTranslation;
        public bool enableMotor;
        public float maxMotorForce;
        public float motorSpeed;

        public PrismaticJointDef()
        {
            type = JointType.Prismatic;
        }

        public void Initialize(Body bA, Body bB, Vector2 anchor, Vector2 axis)
        {
            bodyA = bA;
            bodyB = bB;
            localAnchorA = bA.GetLocalPoint(anchor);
            localAnchorB = bB.GetLocalPoint(anchor);
            localAxis1 = bA.GetLocalVector(axis);
            referenceAngle = bB.GetAngle() - bA.GetAngle();
        }
    }

    /// <summary>Body B slides along an axis fixed in body A, without turning.</summary>
    public class PrismaticJoint : Joint
    {
        internal Vector2 m_localAnchorA;
        internal Vector2 m_localAnchorB;
        internal Vector2 m_localAxis;
        internal float m_referenceAngle;
        internal bool m_enableLimit;
        internal float m_lowerTranslation;
        internal float m_upperTranslation;
        internal bool m_enableMotor;
        internal float m_maxMotorForce;
        internal float m_motorSpeed;
        private float m_motorImpulse;
        private float m_limitImpulse;

        internal PrismaticJoint(PrismaticJointDef def)
            : base(def)
        {
            m_localAnchorA = def.localAnchorA;
            m_localAnchorB = def.localAnchorB;
            m_localAxis = MathUtils.SafeNormalize(def.localAxis1, Vector2.UnitX);
            m_referenceAngle = def.referenceAngle;
            m_enableLimit = def.enableLimit;
            m_lowerTranslation = def.lowerTranslation;
            m_upperTranslation = def.upperTranslation;
            m_enableMotor = def.enableMotor;
            m_maxMotorForce = def.maxMotorForce;
            m_motorSpeed = def.motorSpeed;
        }

        public override Vector2 GetAnchorA()
        {
            return m_bodyA.GetWorldPoint(m_localAnchorA);
        }

        public override Vector2 GetAnchorB()
        {
            return m_bodyB.GetWorldPoint(m_localAnchorB);
        }

        public float GetJointTranslation()
        {
            Vector2 axis = m_bodyA.GetWorldVector(m_localAxis);
            return MathUtils.Dot(axis, GetAnchorB() - GetAnchorA());
        }

        public float GetLowerLimit()
        {
            return m_lowerTranslation;
        }

        public float GetUpperLimit()
        {
            return m_upperTranslation;
        }

        public void SetMotorSpeed(float speed)
        {
            m_bodyA.SetAwake(true);
            m_bodyB.SetAwake(true);
            m_motorSpeed = speed;
        }

        private void Geometry(Vector2 dir, out Vector2 d, out float s1, out float s2)
        {
            Vector2 rA = Arm(m_bodyA, m_localAnchorA);
            Vector2 rB = Arm(m_bodyB, m_localAnchorB);
            d = m_bodyB.m_c + rB - m_bodyA.m_c - rA;
            s1 = MathUtils.Cross(d + rA, dir);
            s2 = MathUtils.Cross(rB, dir);
        }

        internal override void InitVelocityConstraints(float dt)
        {
            // The motor and limit impulses restart at zero on every step, unlike Box2D, which warm
            // starts them.
            m_motorImpulse = 0f;
            m_limitImpulse = 0f;
        }

        /// <summary>
        /// Each row is solved on its own, one after another: motor, limit, angle, then the
        /// perpendicular row. Box2D's prismatic joint solves the perpendicular and angular rows,
        /// and an active limit, together as one block.
        /// </summary>
        internal override void SolveVelocityConstraints(float dt)
        {
            Body a = m_bodyA, b = m_bodyB;
            Vector2 axis = a.m_xf.RotateToWorld(m_localAxis);
            Vector2 perp = new Vector2(-axis.Y, axis.X);
            Vector2 d;
            float s1, s2;

            Geometry(axis, out d, out s1, out s2);
            float axialMass = LineMass(a, b, s1, s2);
            if (m_enableMotor)
            {
                float cdot = LineVelocity(a, b, axis, s1, s2) - m_motorSpeed;
                float old = m_motorImpulse;
                float max = m_maxMotorForce * dt;
                m_motorImpulse = MathUtils.Clamp(old - axialMass * cdot, -max, max);
                ApplyLineImpulse(a, b, axis, s1, s2, m_motorImpulse - old);
            }
            if (m_enableLimit)
            {
                float translation = MathUtils.Dot(axis, d);
                if (translation <= m_lowerTranslation || translation >= m_upperTranslation)
                {
                    float cdot = LineVelocity(a, b, axis, s1, s2);
                    float old = m_limitImpulse;
                    if (m_upperTranslation - m_lowerTranslation < 2f * Settings.b2_linearSlop)
                    {
                        m_limitImpulse = old - axialMass * cdot;
                    }
                    else if (translation <= m_lowerTranslation)
                    {
                        m_limitImpulse = Math.Max(old - axialMass * cdot, 0f);
                    }
                    else
                    {
                        m_limitImpulse = Math.Min(old - axialMass * cdot, 0f);
                    }
                    ApplyLineImpulse(a, b, axis, s1, s2, m_limitImpulse - old);
                }
            }

            ApplyAngularImpulse(a, b, -AngularMass(a, b) * (b.m_w - a.m_w));

            Geometry(perp, out d, out s1, out s2);
            float perpCdot = LineVelocity(a, b, perp, s1, s2);
            ApplyLineImpulse(a, b, perp, s1, s2, -LineMass(a, b, s1, s2) * perpCdot);
        }

        internal override bool SolvePositionConstraints()
        {
            Body a = m_bodyA, b = m_bodyB;
            float angleC = MathUtils.Clamp(b.m_a - a.m_a - m_referenceAngle, -Settings.b2_maxRotation, Settings.b2_maxRotation);
            ApplyAngularPosition(a, b, -AngularMass(a, b) * angleC);

            Vector2 axis = a.m_xf.RotateToWorld(m_localAxis);
            Vector2 perp = new Vector2(-axis.Y, axis.X);
            Vector2 d;
            float s1, s2;
            Geometry(perp, out d, out s1, out s2);
            float perpC = MathUtils.Clamp(MathUtils.Dot(perp, d), -Settings.b2_maxLinearCorrection, Settings.b2_maxLinearCorrection);
            ApplyLinePosition(a, b, perp, s1, s2, -LineMass(a, b, s1, s2) * perpC);

            float axialC = 0f;
            if (m_enableLimit)
            {
                Geometry(axis, out d, out s1, out s2);
                float translation = MathUtils.Dot(axis, d);
                if (translation < m_lowerTranslation)
                {
                    axialC = translation - m_lowerTranslation;
                }
                else if (translation > m_upperTranslation)
                {
                    axialC = translation - m_upperTranslation;
                }
                axialC = MathUtils.Clamp(axialC, -Settings.b2_maxLinearCorrection, Settings.b2_maxLinearCorrection);
                ApplyLinePosition(a, b, axis, s1, s2, -LineMass(a, b, s1, s2) * axialC);
            }
            return Math.Abs(perpC) <= Settings.b2_linearSlop && Math.Abs(axialC) <= Settings.b2_linearSlop && Math.Abs(angleC) <= Settings.b2_angularSleepTolerance;
        }
    }

    #endregion

    #region Pulley

    public class PulleyJointDef : JointDef
    {
        public Vector2 groundAnchorA = new Vector2(-1f, 1f);
        public Vector2 groundAnchorB = new Vector2(1f, 1f);
        public Vector2 localAnchorA = new Vector2(-1f, 0f);
        public Vector2 localAnchorB = new Vector2(1f, 0f);
        public float lengthA;
        public float maxLengthA;
        public float lengthB;
        public float maxLengthB;
        public float ratio = 1f;

        public PulleyJointDef()
        {
            type = JointType.Pulley;
            collideConnected = true;
        }

        public void Initialize(Body bA, Body bB, Vector2 groundA, Vector2 groundB, Vector2 anchorA, Vector2 anchorB, float r)
        {
            bodyA = bA;
            bodyB = bB;
            groundAnchorA = groundA;
            groundAnchorB = groundB;
            localAnchorA = bA.GetLocalPoint(anchorA);
            localAnchorB = bB.GetLocalPoint(anchorB);
            lengthA = (anchorA - groundA).Length();
            lengthB = (anchorB - groundB).Length();
            ratio = r;
            float total = lengthA + ratio * lengthB;
            // Box2D reserves b2_minPulleyLength (2 units) for the other side here. This stub
            // reserves only b2_linearSlop, so either side can pull its rope almost to zero length.
            // Box2D also asserts a positive ratio, where this stub falls back to total for
            // maxLengthB.
            maxLengthA = total - ratio * Settings.b2_linearSlop;
            maxLengthB = ratio > 0f ? (total - Settings.b2_linearSlop) / ratio : total;
        }
    }

    /// <summary>A rope over two fixed points: length A + ratio * length B never grows past its start, each side within its max length.</summary>
    public class PulleyJoint : Joint
    {
        internal Vector2 m_groundAnchorA;
        internal Vector2 m_groundAnchorB;
        internal Vector2 m_localAnchorA;
        internal Vector2 m_localAnchorB;
        internal float m_constant;
        internal float m_maxLengthA;
        internal float m_maxLengthB;
        internal float m_ratio;
        private float m_impulse;
        private float m_limitImpulseA;
        private float m_limitImpulseB;

        internal PulleyJoint(PulleyJointDef def)
            : base(def)
        {
            m_groundAnchorA = def.groundAnchorA;
            m_groundAnchorB = def.groundAnchorB;
            m_localAnchorA = def.localAnchorA;
            m_localAnchorB = def.localAnchorB;
            m_ratio = def.ratio;
            m_constant = def.lengthA + def.ratio * def.lengthB;
            // Box2D caps these maxima at m_constant minus the minimum pulley length (scaled by the
            // ratio on side A). This stub caps them at the whole constant (divided by the ratio on
            // side B).
            m_maxLengthA = Math.Min(def.maxLengthA, m_constant);
            m_maxLengthB = def.ratio > 0f ? Math.Min(def.maxLengthB, m_constant / def.ratio) : def.maxLengthB;
        }

        public override Vector2 GetAnchorA()
        {
            return m_bodyA.GetWorldPoint(m_localAnchorA);
        }

        public override Vector2 GetAnchorB()
        {
            return m_bodyB.GetWorldPoint(m_localAnchorB);
        }

        public Vector2 GetGroundAnchorA()
        {
            return m_groundAnchorA;
        }

        public Vector2 GetGroundAnchorB()
        {
            return m_groundAnchorB;
        }

        public float GetLength1()
        {
            return (GetAnchorA() - m_groundAnchorA).Length();
        }

        public float GetLength2()
        {
            return (GetAnchorB() - m_groundAnchorB).Length();
        }

        public float GetRatio()
        {
            return m_ratio;
        }

        private void Side(Body body, Vector2 localAnchor, Vector2 ground, out Vector2 u, out float length, out float s)
        {
            Vector2 r = Arm(body, localAnchor);
            Vector2 d = body.m_c + r - ground;
            length = d.Length();
            u = length > Settings.b2_linearSlop ? d / length : Vector2.Zero;
            s = MathUtils.Cross(r, u);
        }

        private static float SideVelocity(Body body, Vector2 u, float s)
        {
            return MathUtils.Dot(u, body.m_v) + s * body.m_w;
        }

        private static void ApplySide(Body body, Vector2 u, float s, float lambda)
        {
            body.m_v += body.m_invMass * lambda * u;
            body.m_w += body.m_invI * lambda * s;
        }

        private static void ApplySidePosition(Body body, Vector2 u, float s, float lambda)
        {
            body.m_c += body.m_invMass * lambda * u;
            body.m_a += body.m_invI * lambda * s;
            body.SynchronizeTransform();
        }

        private static float SideK(Body body, float s)
        {
            return body.m_invMass + body.m_invI * s * s;
        }

        internal override void InitVelocityConstraints(float dt)
        {
            // All three impulses restart at zero on every step; Box2D warm starts the pulley's
            // impulses.
            m_impulse = 0f;
            m_limitImpulseA = 0f;
            m_limitImpulseB = 0f;
        }

        internal override void SolveVelocityConstraints(float dt)
        {
            Vector2 uA, uB;
            float lenA, lenB, sA, sB;
            Side(m_bodyA, m_localAnchorA, m_groundAnchorA, out uA, out lenA, out sA);
            Side(m_bodyB, m_localAnchorB, m_groundAnchorB, out uB, out lenB, out sB);

            if (lenA + m_ratio * lenB > m_constant - Settings.b2_linearSlop)
            {
                float k = SideK(m_bodyA, sA) + m_ratio * m_ratio * SideK(m_bodyB, sB);
                if (k > 0f)
                {
                    float cdot = SideVelocity(m_bodyA, uA, sA) + m_ratio * SideVelocity(m_bodyB, uB, sB);
                    float old = m_impulse;
                    m_impulse = Math.Min(old - cdot / k, 0f);
                    float lambda = m_impulse - old;
                    ApplySide(m_bodyA, uA, sA, lambda);
                    ApplySide(m_bodyB, uB, sB, m_ratio * lambda);
                }
            }
            if (lenA > m_maxLengthA - Settings.b2_linearSlop)
            {
                float k = SideK(m_bodyA, sA);
                if (k > 0f)
                {
                    float old = m_limitImpulseA;
                    m_limitImpulseA = Math.Min(old - SideVelocity(m_bodyA, uA, sA) / k, 0f);
                    ApplySide(m_bodyA, uA, sA, m_limitImpulseA - old);
                }
            }
            if (lenB > m_maxLengthB - Settings.b2_linearSlop)
            {
                float k = SideK(m_bodyB, sB);
                if (k > 0f)
                {
                    float old = m_limitImpulseB;
                    m_limitImpulseB = Math.Min(old - SideVelocity(m_bodyB, uB, sB) / k, 0f);
                    ApplySide(m_bodyB, uB, sB, m_limitImpulseB - old);
                }
            }
        }

        internal override bool SolvePositionConstraints()
        {
            Vector2 uA, uB;
            float lenA, lenB, sA, sB;
            Side(m_bodyA, m_localAnchorA, m_groundAnchorA, out uA, out lenA, out sA);
            Side(m_bodyB, m_localAnchorB, m_groundAnchorB, out uB, out lenB, out sB);
            float error = 0f;
            float C = lenA + m_ratio * lenB - m_constant;
            if (C > 0f)
            {
                float k = SideK(m_bodyA, sA) + m_ratio * m_ratio * SideK(m_bodyB, sB);
                if (k > 0f)
                {
                    C = Math.Min(C, Settings.b2_maxLinearCorrection);
                    float lambda = -C / k;
                    ApplySidePosition(m_bodyA, uA, sA, lambda);
                    ApplySidePosition(m_bodyB, uB, sB, m_ratio * lambda);
                    error = C;
                }
            }
            float CA = lenA - m_maxLengthA;
            if (CA > 0f && SideK(m_bodyA, sA) > 0f)
            {
                CA = Math.Min(CA, Settings.b2_maxLinearCorrection);
                ApplySidePosition(m_bodyA, uA, sA, -CA / SideK(m_bodyA, sA));
                error = Math.Max(error, CA);
            }
            float CB = lenB - m_maxLengthB;
            if (CB > 0f && SideK(m_bodyB, sB) > 0f)
            {
                CB = Math.Min(CB, Settings.b2_maxLinearCorrection);
                ApplySidePosition(m_bodyB, uB, sB, -CB / SideK(m_bodyB, sB));
                error = Math.Max(error, CB);
            }
            return error < Settings.b2_linearSlop;
        }
    }

    #endregion

    #region Mouse

    public class MouseJointDef : JointDef
    {
        public Vector2 target;
        public float maxForce;
        public float frequencyHz = 5f;
        public float dampingRatio = 0.7f;
        /// <summary>The point of body B that is pulled (body B's frame); when unset, the point of body B at the target.</summary>
        public Vector2? localAnchor;

        public MouseJointDef()
        {
            type = JointType.Mouse;
        }
    }

    /// <summary>Pulls a point of body B toward a target with a soft spring of limited force.</summary>
    public class MouseJoint : Joint
    {
        internal Vector2 m_localAnchor;
        internal Vector2 m_target;
        internal float m_maxForce;
        internal float m_frequencyHz;
        internal float m_dampingRatio;
        private Vector2 m_impulse;
        private float m_gamma;
        private float m_beta;

        internal MouseJoint(MouseJointDef def)
            : base(def)
        {
            m_target = def.target;
            // Box2D's MouseJointDef has no such field. Its joint always takes the anchor as the
            // point of body B at the target.
            m_localAnchor = def.localAnchor.HasValue ? def.localAnchor.Value : def.bodyB.GetLocalPoint(def.target);
            m_maxForce = def.maxForce;
            m_frequencyHz = def.frequencyHz;
            m_dampingRatio = def.dampingRatio;
        }

        public override Vector2 GetAnchorA()
        {
            return m_target;
        }

        public override Vector2 GetAnchorB()
        {
            return m_bodyB.GetWorldPoint(m_localAnchor);
        }

        public Vector2 GetTarget()
        {
            return m_target;
        }

        public void SetTarget(Vector2 target)
        {
            m_bodyB.SetAwake(true);
            m_target = target;
        }

        public void SetMaxForce(float force)
        {
            m_maxForce = force;
        }

        internal override void InitVelocityConstraints(float dt)
        {
            // Box2D's mouse joint also multiplies body B's angular velocity by 0.98 at this point,
            // and it warm starts m_impulse. This stub does neither: it leaves the spin as it is
            // and clears the impulse.
            Body b = m_bodyB;
            float mass = b.GetMass();
            float omega = 2f * (float)Math.PI * m_frequencyHz;
            float damping = 2f * mass * m_dampingRatio * omega;
            float stiffness = mass * omega * omega;
            m_gamma = dt * (damping + dt * stiffness);
            m_gamma = m_gamma != 0f ? 1f / m_gamma : 0f;
            m_beta = dt * stiffness * m_gamma;
            m_impulse = Vector2.Zero;
        }

        internal override void SolveVelocityConstraints(float dt)
        {
            Body b = m_bodyB;
            Vector2 rB = Arm(b, m_localAnchor);
            Vector2 C = b.m_c + rB - m_target;
            Vector2 cdot = PointVelocity(b, rB);
            float mB = b.m_invMass, iB = b.m_invI;
            float k11 = mB + iB * rB.Y * rB.Y + m_gamma;
            float k12 = -iB * rB.X * rB.Y;
            float k22 = mB + iB * rB.X * rB.X + m_gamma;
            float det = k11 * k22 - k12 * k12;
            if (Math.Abs(det) < 1e-12f)
            {
                return;
            }
            Vector2 rhs = -(cdot + m_beta * C + m_gamma * m_impulse);
            Vector2 impulse = new Vector2((k22 * rhs.X - k12 * rhs.Y) / det, (k11 * rhs.Y - k12 * rhs.X) / det);
            Vector2 old = m_impulse;
            m_impulse += impulse;
            float max = m_maxForce * dt;
            if (m_impulse.LengthSquared() > max * max)
            {
                m_impulse *= max / m_impulse.Length();
            }
            impulse = m_impulse - old;
            b.m_v += mB * impulse;
            b.m_w += iB * MathUtils.Cross(rB, impulse);
        }

        internal override bool SolvePositionConstraints()
        {
            return true;
        }
    }

    #endregion
}
